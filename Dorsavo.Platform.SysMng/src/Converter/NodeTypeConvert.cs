/*
 * WPF one-way value converters that turn a node-type integer, read through DbValueConvert.ToInt32
 * with 0 as the fallback argument, into a boolean for bindings. The first two give the same
 * result, and the third tests bit flags. ConvertBack throws in each of them.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Dorsavo.Platform.Converter
{
    public class NodeTypeCancelConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // True for every value except 1; for example, 0 or 2 gives true and 1 gives false.
            return DataSource.DbValueConvert.ToInt32(value, 0) != 1;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
    public class NodeTypeBackConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DataSource.DbValueConvert.ToInt32(value, 0) != 1;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
    public class NodeTypeEnabledConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int result = DataSource.DbValueConvert.ToInt32(value, 0);
            // Flags 1, 4 and 8 each disable. For example, 2 gives true and 16 gives true, while 5
            // (has 1) and 12 (has 4 and 8) give false.
            return !((result & 1) == 1 || (result & 4) == 4 || (result & 8) == 8);
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
