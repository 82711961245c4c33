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
            // The source is a string property, so the chosen enum value goes back as its name.
            return value == null ? null : value.ToString();
        }
    }
}
