/*
 * Looks up a display name for an ID in a configurable DataTable, given the names of its ID and
 * name columns.
 */
using System;
using System.Windows.Data;
using System.Data;
using Dorsavo.DataSource;

namespace Dorsavo.Converter {
    public class IdToNameConverter : IValueConverter {
        /// <summary>
        /// DataTable数据源
        /// </summary>
        public DataTable DataTable = null;
        /// <summary>
        /// DataTable中获取ID的字段
        /// </summary>
        public string IdField = null;
        /// <summary>
        /// DataTable中获取Name的字段
        /// </summary>
        public string NameField = null;

        /// <summary>
        /// Returns the value unchanged while the table or either column name is unset. Otherwise it
        /// compares by string form, so 5 and "5" match, and returns the raw name cell of the first
        /// matching row, or an empty string if no row matches.
        /// </summary>
        public object GetNameById(object value) {
            if (this.DataTable == null || string.IsNullOrEmpty(IdField) || string.IsNullOrEmpty(NameField)) {
                return value;
            }
            string id = value.ToString("");
            foreach (DataRow row in DataTable.Rows) {
                if (row[IdField].ToString("") == id) {
                    return row[NameField];
                }
            }
            return "";
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            return GetNameById(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            return value;
        }
    }
}
