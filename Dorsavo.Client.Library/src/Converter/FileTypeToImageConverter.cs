/*
 * Maps a file name to its shell icon for display and caches one image per extension. Both
 * converters share IconList, owned by FileTypeToImageConverterEx, whose static constructor seeds a
 * folder image under "" and an unknown-file image under ".". Any other extension is fetched once
 * through WindowsApi.GetFileIconByExt, turned into a BitmapSource and stored. The multi-value form
 * also takes a directory flag and gives names without an extension the unknown-file image.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using Dorsavo.Utils;
using Dorsavo.Windows;
using Dorsavo.HotService;
using Dorsavo.DataSource;

namespace Dorsavo.Converter {
    public class FileTypeToImageConverter : IValueConverter {
        public static BitmapSource GetFileImageByExt(string fileName) {
            string ext = System.IO.Path.GetExtension(fileName);
            BitmapSource fileImage;
            // Reading IconList first runs FileTypeToImageConverterEx's static constructor, so the
            // two seeded entries exist on the very first lookup.
            if (FileTypeToImageConverterEx.IconList.TryGetValue(ext, out fileImage)) {
                return fileImage;
            }
            string iconPath;
            fileImage = ImageUtils.IconToImageSource(WindowsApi.GetFileIconByExt(fileName, false, out iconPath));
            // The icon of the first file seen with an extension is reused for every later file
            // with that extension.
            FileTypeToImageConverterEx.IconList[ext] = fileImage;
            return fileImage;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            //file name
            string fileName = value.ToString("").TrimStart('\\');
            return GetFileImageByExt(fileName);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            throw new NotSupportedException();
        }
    }

    public class FileTypeToImageConverterEx : IMultiValueConverter {
        internal static Dictionary<string, BitmapSource> IconList;
        static FileTypeToImageConverterEx() {
            // Keys ignore case, so ".TXT" and ".txt" share one cached icon.
            IconList = new Dictionary<string, BitmapSource>(StringComparer.CurrentCultureIgnoreCase);
            //文件夹对应""
            BitmapImage image = new BitmapImage(new Uri(@"/Dorsavo.Client.Library;component/Images/folder_close.png", UriKind.Relative));
            IconList.Add("", image);
            //未知对应"."
            image = new BitmapImage(new Uri(@"/Dorsavo.Client.Library;component/Images/UnkonowFile.png", UriKind.Relative));
            IconList.Add(".", image);
        }
        public static BitmapSource GetFileImageByExt(string fileName, bool isDir) {
            if (isDir) {
                return IconList[""];
            }
            string ext = System.IO.Path.GetExtension(fileName);
            if (string.IsNullOrEmpty(ext)) {
                return IconList["."];
            }
            BitmapSource fileImage;
            if (IconList.TryGetValue(ext, out fileImage)) {
                return fileImage;
            }
            string iconPath;
            fileImage = ImageUtils.IconToImageSource(WindowsApi.GetFileIconByExt(fileName, false, out iconPath));
            IconList[ext] = fileImage;
            return fileImage;
        }
        /// <summary>
        /// values[0] is the file name and values[1] is an optional directory flag; with only one
        /// value the item counts as a file.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            //file name
            string fileName = values[0].ToString("").TrimStart('\\');
            //file isDir
            bool isDir = values.Length > 1 && values[1].ToBoolean(false);
            return GetFileImageByExt(fileName, isDir);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
