/*
 * Shows the description of an enum value. The binding parameter names the enum type, which
 * ReflectUtils resolves, and Enum.ToObject turns the raw bound value into that enum before its
 * description is read. Null or DBNull shows an empty string.
 */
using System;
using System.Windows.Data;
using Dorsavo.Utils;
using Dorsavo.DataSource;

namespace Dorsavo.Converter {
    public class EnumToDescConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            if (value.IsNullOrDbNull()) return "";
            return ReflectUtils.GetEnumDescription((Enum)Enum.ToObject(ReflectUtils.GetType((string)parameter, true), value));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
