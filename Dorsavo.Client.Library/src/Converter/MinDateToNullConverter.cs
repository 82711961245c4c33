/*
 * Hides placeholder dates. Null, DBNull, empty strings and any date at or before
 * DateUtils.DbMinValue become null; other dates pass through as DateTime.
 */
using System;
using System.Windows.Data;
using Dorsavo.DataSource;
using Dorsavo.Utils;

namespace Dorsavo.Converter {
    public class MinDateToNullConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            if (value.IsNullOrDbNullOrStrEmpty()) return null;
            DateTime date;
            if (value is DateTime) {
                date = (DateTime)value;
            } else if (value is DateTime?) {
                DateTime? d2 = (DateTime?)value;
                if (d2.HasValue == false) return null;
                date = d2.Value;
            } else {
                // If the conversion uses the default given here, which is the smallest DateTime,
                // the check below returns null because no date is earlier.
                date = value.ToDateTime(new DateTime());
            }
            if (date <= DateUtils.DbMinValue) return null;
            return date;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            return value;
        }
    }
}
