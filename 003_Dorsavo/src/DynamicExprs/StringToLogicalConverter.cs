namespace Dorsavo.DynamicExprs
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    public class StringToLogicalConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value is treated as "False".
            string strValue = (value ?? LogicalValue.False.ToString()).ToString();
            LogicalValue logicalValue = LogicalValue.False;
            // Text that does not parse gives False, so the combo always gets a valid enum value.
            Enum.TryParse<LogicalValue>(strValue, out logicalValue);
            return logicalValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value is returned unchanged, so the source receives the enum value itself and
            // not its string.
            return value;
        }
    }
}
