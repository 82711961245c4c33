/*
 * Returns true when the bound value's text, ignoring case, is in the parameter's list of values
 * separated by ';' or ','. Without a parameter the list is "1;true", and an empty value counts as
 * "0". For example, parameter "2,3" with value 3 gives true.
 */
using System;
using System.Linq;
using System.Windows.Data;

namespace Dorsavo.Converter {
    public class ValueToBoolConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            string[] texts = (parameter ?? "1;true").ToString().Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
            string val = "0";
            if (Dorsavo.DataSource.DbValueConvert.IsNullOrDbNullOrStrEmpty(value) == false) {
                val = value.ToString();
            }
            return texts.Contains(val, StringComparer.CurrentCultureIgnoreCase);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            return value;
        }
    }
}
