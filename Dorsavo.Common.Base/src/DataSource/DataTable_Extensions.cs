/*
 * Extension methods for System.Data tables and rows. They set and read a table's primary key, read
 * a row's key values, copy rows or whole tables by column name, test whether a column holds a
 * value by comparing text, drop rows whose column value repeats, and turn a row into a dictionary.
 * The table-level CopyTo clears the destination and hands each row to the row-level CopyTo, which
 * writes only the columns present in both tables. Exists compares cells as strings through
 * DbValueConvert.ToString, while Distinct compares them as values converted to T. No state is kept
 * between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

namespace Dorsavo.DataSource
{
    /// <summary>
    /// DataTable扩展类
    /// </summary>
    public static class DataTable_Extensions
    {
        /// <summary>
        /// 设置表主键
        /// </summary>
        /// <param name="dataTable"></param>
        /// <param name="primaryKeyName"></param>
        public static void SetPrimaryKey(this DataTable dataTable, params string[] primaryKeyName)
        {
            // The key array is filled in the order of primaryKeyName, so the column order of a
            // composite key follows the arguments. An empty argument list assigns an empty key.
            var primaryKeys = new DataColumn[primaryKeyName.Length];
            for (int i = 0; i < primaryKeys.Length; i++)
            {
                string keyName = primaryKeyName[i];
                // IndexOf is checked first, so a missing column raises a TelleraException naming
                // the table and the column. Because PrimaryKey is only assigned after the loop, a
                // failure leaves the table's existing key unchanged.
                int index = dataTable.Columns.IndexOf(keyName);
                if (index == -1)
                {
                    throw new TelleraException(string.Format(@"设置主键:表""{0}""列""{1}""不存在！", dataTable.TableName, keyName));
                }
                primaryKeys[i] = dataTable.Columns[keyName];
            }
            dataTable.PrimaryKey = primaryKeys;
        }

        /// <summary>
        /// 获取表主键列的名称集合
        /// </summary>
        /// <param name="dataTable"></param>
        /// <returns></returns>
        public static string[] GetPrimaryKey(this DataTable dataTable)
        {
            // Column names come back in key order. A table without a key yields an empty array,
            // since DataTable.PrimaryKey returns an empty array when no key is set.
            string[] keys = new string[dataTable.PrimaryKey.Length];
            for (int i = 0; i < keys.Length; i++)
            {
                keys[i] = dataTable.PrimaryKey[i].ColumnName;
            }
            return keys;
        }

        /// <summary>
        /// 获取表中指定行的主键值
        /// </summary>
        /// <param name="dataTable"></param>
        /// <param name="row"></param>
        /// <returns></returns>
        public static object[] GetKeyValues(this DataTable dataTable, DataRow row)
        {
            // With no key defined the caller gets null, not an empty array, so callers must check
            // for null before indexing the result.
            if (dataTable.PrimaryKey == null || dataTable.PrimaryKey.Length == 0)
            {
                return null;
            }
            object[] result = new object[dataTable.PrimaryKey.Length];
            for (int i = 0; i < dataTable.PrimaryKey.Length; i++)
            {
                // Values are read from the given row by column name, in key order. For a key (Id,
                // Line) and a row with Id=5 and Line=2, the result is {5, 2}.
                result[i] = row[dataTable.PrimaryKey[i].ColumnName];
            }
            return result;
        }

        /// <summary>
        /// 复制二维表
        /// </summary>
        /// <param name="source">待复制的源表</param>
        /// <param name="dest">目标表</param>
        /// <param name="ignoreColumns">忽略的列名</param>
        public static void CopyTo(this DataTable source, DataTable dest, params string[] ignoreColumns)
        {
            // Existing destination rows are removed first, so afterwards dest holds exactly one
            // row per source row, in source order.
            dest.Rows.Clear();
            foreach (DataRow row in source.Rows)
            {
                DataRow destRow = dest.NewRow();
                // Each new row starts with dest's column defaults. Columns that are missing from
                // the source or named in ignoreColumns keep those defaults.
                CopyTo(row, destRow, ignoreColumns);
                dest.Rows.Add(destRow);
            }
        }

        /// <summary>
        /// 获取数据表的指定列中是否包含指定的值
        /// </summary>
        /// <param name="table"></param>
        /// <param name="columnName"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool Exists(this DataTable table, string columnName, object value)
        {
            // Each cell is turned into text by DbValueConvert.ToString with an empty default. That
            // text is compared with value.ToString() case-sensitively under the current culture,
            // and a null value counts as an empty string.
            foreach (DataRow row in table.Rows)
            {
                var obj = row[columnName];
                var objString = DbValueConvert.ToString(obj, "");
                // When the cell is DBNull and value is null or DBNull, the text comparison is
                // skipped and the row matches at once. Otherwise a cell holding 5 matches the
                // value "5" as long as both sides produce the same text.
                if (obj != DBNull.Value || (value != null && value != DBNull.Value))
                {
                    if (string.Compare(objString ?? string.Empty, (value ?? string.Empty).ToString(), false) != 0)
                    {
                        continue;
                    }
                }
                // Reached only on a match, so the first matching row ends the scan and later rows
                // are not read.
                return true;
            }
            return false;
        }

        /// <summary>
        /// 获取数据表的指定列中是否包含指定的值
        /// </summary>
        /// <param name="table"></param>
        /// <param name="columnName"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public static bool Exists(this DataTable table, string columnName, string[] values)
        {
            foreach (DataRow row in table.Rows)
            {
                var obj = row[columnName];
                var objString = DbValueConvert.ToString(obj, "");
                // A DBNull cell matches straight away when values is null or empty. Any other cell
                // matches only if its text equals one of the values under ordinal, case-sensitive
                // comparison.
                if (obj != DBNull.Value || (values != null && values.Length != 0))
                {
                    if (!values.Contains(objString ?? string.Empty,StringComparer.Ordinal))
                    {
                        continue;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// 行复制
        /// </summary>
        /// <param name="source"></param>
        /// <param name="dest"></param>
        /// <param name="ignoreColumns"></param>
        public static void CopyTo(this DataRow source, DataRow dest, params string[] ignoreColumns)
        {
            // Columns are matched by name, not position, so source and dest may differ in layout.
            // Each value is assigned as it is.
            foreach (DataColumn column in source.Table.Columns)
            {
                if (dest.Table.Columns.Contains(column.ColumnName))
                {
                    // ignoreColumns is checked by exact string equality against the source column
                    // name; a null array skips nothing.
                    if (ignoreColumns == null || !ignoreColumns.Contains(column.ColumnName))
                    {
                        dest[column.ColumnName] = source[column];
                    }
                }
            }
        }

        /// <summary>
        /// 行克隆
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static DataRow Clone(this DataRow source)
        {
            // The clone is created by the source's table but not added to it, so it stays detached
            // until the caller adds it somewhere.
            DataRow dest = source.Table.NewRow();
            foreach (DataColumn column in source.Table.Columns)
            {
                dest[column] = source[column];
            }
            return dest;
        }

        /// <summary>
        /// 去重栏位
        /// </summary>
        /// <param name="columnName"></param>
        /// <typeparam name="T">任意可比较的类型</typeparam>
        public static void Distinct<T>(this DataTable table, string columnName)
        {
            // Tables with zero or one row cannot hold duplicates.
            if(table.Rows.Count<2)
            {
                return;
            }
            List<int> duplicationRowIndex = new List<int>();  //记录要去重的行
            // Every pair (i, j) with i < j is compared after converting both cells to T through
            // DbValueConvert.ToValue. The first occurrence of each value is kept and every later
            // equal row is marked. The number of comparisons grows with the square of the row
            // count.
            for (int i = 0; i < table.Rows.Count - 1; i++)
            {
                T v1 = DbValueConvert.ToValue<T>(table.Rows[i][columnName]);
                for (int j = i + 1; j < table.Rows.Count; j++)
                {
                    var v2 = DbValueConvert.ToValue<T>(table.Rows[j][columnName]);
                    // The Contains check keeps a later row from being recorded twice when it
                    // equals several earlier rows. For example, the values A, B, A, A mark indexes
                    // 2 and 3 once each.
                    if(object.Equals(v1,v2) && !duplicationRowIndex.Contains(j))
                    {
                        duplicationRowIndex.Add(j);
                    }
                }
            }

            //执行去重
            if (duplicationRowIndex.Count > 0)
            {
                // Rows are removed from the highest index down, so lower indexes stay valid while
                // rows shift. With marks 2 and 3, row 3 is removed first, then row 2.
                duplicationRowIndex.Sort();
                for (int i = duplicationRowIndex.Count - 1; i >= 0; i--)
                {
                    table.Rows.RemoveAt(duplicationRowIndex[i]);
                }
                // AcceptChanges also marks every remaining row as Unchanged, so any edits made
                // before this call stop being tracked as pending.
                table.AcceptChanges();
            }
        }

        /// <summary>
        /// 转成字典类型
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static Dictionary<string, object> ToDictionary(this DataRow source)
        {
            // Keys are compared case-insensitively under the current culture, so "ID" and "id"
            // reach the same column. DBNull values are stored as DBNull, not as null.
            Dictionary<string, object> result = new Dictionary<string, object>(StringComparer.CurrentCultureIgnoreCase);
            foreach (DataColumn col in source.Table.Columns)
            {
                result[col.ColumnName] = source[col];
            }
            return result;
        }

        /// <summary>
        /// 转成字典类型
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static Dictionary<string, object> ToDictionary(this DataRowView source)
        {
            return ToDictionary(source.Row);
        }
    }
}
