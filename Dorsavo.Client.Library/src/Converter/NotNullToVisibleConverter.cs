/*
 * Shows an element only for a meaningful value. Null, DBNull, an empty string, or a value whose
 * text is "0" collapses it; anything else makes it visible. ConvertBack passes the value through.
 */
using System;
using System.Windows.Data;
using System.Windows;
using Dorsavo.DataSource;

namespace Dorsavo.Converter {
    public class NotNullToVisibleConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            if (value.IsNullOrDbNullOrStrEmpty() == false) {
                if (value.ToString("") == "0") {
                    return Visibility.Collapsed;
                } else {
                    return Visibility.Visible;
                }
            } else {
                return Visibility.Collapsed;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            return value;
        }
    }
}
