/*
 * Turns a category ID into its display name for WPF bindings by looking it up in a per-enterprise
 * category table. The table comes from the CategoryTable field, or, when that is null, from
 * GetCategoryTable with the binding parameter as the type ID. GetCategoryTable queries
 * SYS_CATEGORY_ITEMS once per type and enterprise and keeps the result in a static cache.
 * ConvertBack is unsupported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.Data;
using Dorsavo.Query;
using Dorsavo.AppService;
using Dorsavo.Common;
using Dorsavo.DataSource;

namespace Dorsavo.Converter {
    public class CategoryIdToNameConverter : IValueConverter {
        /// <summary>
        /// Keyed as "typeId_EntCode", so type 5 for enterprise code A01 gives "5_A01". Nothing here
        /// removes or refreshes an entry, so a loaded table is reused for the life of the process.
        /// </summary>
        private static readonly Dictionary<string, DataTable> CategoryTables = new Dictionary<string, DataTable>();
        /// <summary>
        /// 类型表(含ENT_CODE和TYPE_ID字段)
        /// </summary>
        public DataTable CategoryTable = null;

        public static DataTable GetCategoryTable(int typeId) {
            string cacheKey = $"{typeId}_{LoginUserInfo.Current.EntCode}";
            DataTable resultTable;
            if (!CategoryTables.TryGetValue(cacheKey, out resultTable)) {
                resultTable = QueryService.ExecuteSelect(OQL.Select(OQL.Property("CATEGORY_ID"), OQL.Property("CATEGORY_NAME"))//字段
                    .From("SYS_CATEGORY_ITEMS")//表
                    .Where(OQL.Property("TYPE_ID") == OQL.Constant(typeId) & OQL.Property("ENT_CODE") == OQL.Constant(LoginUserInfo.Current.EntCode))
                    );
                CategoryTables[cacheKey] = resultTable;
            }
            return resultTable;
        }

        /// <summary>
        /// Scans the rows one by one. Null or DBNull gives null, and an ID with no matching row
        /// comes back as the original value rather than a name.
        /// </summary>
        public static object GetNameById(object value, DataTable categoryTable) {
            if (value == null || value == DBNull.Value) return null;
            int id = value.ToInt32(0);
            foreach (DataRow row in categoryTable.Rows) {
                if (System.Convert.ToInt32(row["CATEGORY_ID"]) == id) {
                    return System.Convert.ToString(row["CATEGORY_NAME"]);
                }
            }
            return value;
        }

        /// <summary>
        /// Prefers the CategoryTable field; only when it is null is the parameter used as the type
        /// ID for the cached lookup.
        /// </summary>
        public object GetNameById(object value, object parameter) {
            DataTable table;
            if (CategoryTable == null) {
                // A missing or non-numeric parameter falls back to 0, which takes the early return
                // below.
                int valType = parameter.ToInt32(0);
                if (valType == 0) {
                    return value;//没有固定类型且CategoryTable为空的情况下，初始化无法取得名称编号传入的bug
                }
                table = GetCategoryTable(valType);
            } else {
                table = CategoryTable;
            }
            return GetNameById(value, table);
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            return this.GetNameById(value, parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
