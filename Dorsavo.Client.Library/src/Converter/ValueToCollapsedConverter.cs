/*
 * Collapses an element when the bound value's text, ignoring case, is in the parameter's list
 * split on ';' or ','; otherwise it shows the element.
 */
using System;
using System.Linq;
using System.Windows.Data;
using System.Windows;

namespace Dorsavo.Converter {
    public class ValueToCollapsedConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // With the default list "0;false", a null or empty value is read as "0" and collapses.
            // With parameter "2;4", a value of 2 collapses and 3 stays visible.
            string[] texts = (parameter ?? "0;false").ToString().Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
            string val = "0";
            if (Dorsavo.DataSource.DbValueConvert.IsNullOrDbNullOrStrEmpty(value) == false) {
                val = value.ToString();
            }
            if (texts.Contains(val, StringComparer.CurrentCultureIgnoreCase)) {
                return Visibility.Collapsed;
            } else {
                return Visibility.Visible;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            return value;
        }
    }
}
