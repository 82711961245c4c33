/*
 * Formats a byte count as a short size string for display, dividing by 1024 for each unit step.
 */
using System;
using System.Windows.Data;
using Dorsavo.DataSource;

namespace Dorsavo.Converter {
    public class FileSizeToStrConverter : IValueConverter {
        private static string[] SizeUnit = { " 字节", " KB", " MB", " GB", "TB", "PB", "EB", "ZB", "YB", "BB", "NB", "DB" };

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            return GetSizeStr(value.ToInt64(0L));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            throw new NotSupportedException();
        }
        /// <summary>
        /// Rounds up at every step: 1,500,000 becomes 1465 after one division and 2 after the
        /// second, giving "2 MB". Exactly 1024 stays in bytes because the loop needs a strictly
        /// larger value. Negative input gives an empty string.
        /// </summary>
        public static string GetSizeStr(long byteSize) {
            if (byteSize < 0L) return "";
            int pos = 0;
            double size = (double)byteSize;
            while (size > 1024) {
                pos++;
                size = Math.Ceiling(size / 1024);
            }
            return size.ToString("N0") + SizeUnit[pos];
        }
    }
}
