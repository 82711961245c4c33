/*
 * Shows an element only when the bound value is null, DBNull or an empty string. Unlike
 * NotNullToVisibleConverter, "0" counts as a value here and collapses the element.
 */
using System;
using System.Windows.Data;
using System.Windows;
using Dorsavo.DataSource;

namespace Dorsavo.Converter {
    public class NullToVisibleConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            if (value.IsNullOrDbNullOrStrEmpty()) {
                return Visibility.Visible;
            } else {
                return Visibility.Collapsed;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            return value;
        }
    }
}
