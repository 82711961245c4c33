/*
 * Maps Visibility.Visible to true and any other Visibility to false; ConvertBack maps true to
 * Visible and false to Collapsed. Both methods cast value directly.
 */
using System;
using System.Windows;


namespace Dorsavo.Controls.DataGridPrinters
{
    public class VisibilityConverter : System.Windows.Data.IValueConverter
    {
        public object Convert (Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            return ((Visibility)value) == Visibility.Visible;
        }

        public object ConvertBack (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (((bool)value) ? Visibility.Visible : Visibility.Collapsed);
        }
    }
}
