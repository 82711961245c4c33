/*
 * Loads a thumbnail for a stored file path. values[0] is the path with leading backslashes
 * removed, and the optional values[1] is a size passed to FileFtpService.LoadImageFilePath, whose
 * returned path is loaded as a bitmap.
 */
using System;
using System.Windows.Data;
using Dorsavo.DataSource;
using Dorsavo.HotService;
using Dorsavo.Utils;

namespace Dorsavo.Converter {
    public class PathSizeToImageConverter : IMultiValueConverter {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // An empty path, or any exception while fetching or loading, falls back to the
            // parameter as a relative image URI, or to null when no parameter is given. A failed
            // download therefore shows a placeholder instead of raising an error.
            try {
                string path = values[0].ToString("").TrimStart('\\');
                if (!string.IsNullOrEmpty(path)) {
                    //size
                    int size = values.Length > 1 ? values[1].ToInt32(0) : 0;
                    string imgPath = FileFtpService.LoadImageFilePath(path, true, size);
                    return ImageUtils.LoadBitmapImage(imgPath);
                }
                if (parameter.IsNullOrDbNullOrStrEmpty() == false) {
                    return ImageUtils.CreateBitmapImage(parameter.ToString(""), UriKind.Relative);
                }
                return null;
            } catch {
                if (parameter.IsNullOrDbNullOrStrEmpty() == false) {
                    return ImageUtils.CreateBitmapImage(parameter.ToString(""), UriKind.Relative);
                }
                return null;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
