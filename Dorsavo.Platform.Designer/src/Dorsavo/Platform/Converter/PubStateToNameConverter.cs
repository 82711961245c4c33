/*
 * Maps a publish-state value to a display label for WPF bindings; converting back is unsupported.
 */
using System;
using System.Windows.Data;
using Dorsavo.DataSource;

namespace Dorsavo.Platform.Converter
{
    public class PubStateToNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Values that cannot be read as an integer fall back to 0, so only a value of 1 shows
            // the published label and every other value shows draft.
            var val = DbValueConvert.ToInt32(value, 0);

            return val == 1 ? "已发布" : "草稿";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
