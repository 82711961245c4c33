/*
 * Builds OQL query trees for SELECT, DELETE, INSERT and UPDATE from a DataTable's schema and a
 * DataRow, plus the parameter lists that go with them. Each statement comes in two kinds: a
 * parameterized one whose placeholders are named after the columns and whose values come from
 * GetKeyParameters, GetInsertParameters or GetUpdateParameters, and a by-value one that embeds
 * constants built by GetValue. Key columns are compared with Equal and joined with AND, using the
 * row's original values when it has them. Every builder filters columns the same way: it skips
 * ignored columns, falling back to TelleraDataTable.IgnoreColumns when none are passed, and
 * auto-increment columns, and UPDATE also skips key columns and, optionally, unchanged ones. A
 * node and its parameter list match only when both are built with the same table, row state,
 * ignore list and isOnlyModified flag.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dorsavo.Query;
using Dorsavo.Utils;

namespace Dorsavo.DataSource
{
    /// <summary>
    /// 数据表扩展方法
    /// </summary>
    public static class DataTable_ExtensionsOQL
    {
        #region 主键条件

        /// <summary>
        /// 主键的WHERE表达式(参数化)
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        public static ExpressionBase GetKeyWhereCondition(this DataTable table)
        {
            // DataTable.PrimaryKey is an empty array when no key is set, so a table without a key
            // always ends here and no statement can be built for it.
            if (table.PrimaryKey == null || table.PrimaryKey.Length == 0)
            {
                throw new TelleraException("数据表主键为空！");
            }
            // c holds the first key condition and gp is only created once a second key column
            // arrives. One key column returns a plain QueryCondition, and two or more return a
            // QueryConditionGroup; for keys Id and Ver the result is (Id = parameter Id) & (Ver =
            // parameter Ver).
            QueryConditionGroup gp = null;
            QueryCondition c = null;
            foreach (var item in table.PrimaryKey)
            {
                // The placeholder takes the column name, which is the same name GetKeyParameters
                // gives the value, so the two line up by name.
                ParameterQueryProperty p = OQL.Parameter(item.ColumnName);
                QueryCondition keyCondition = new QueryCondition(OQL.Property(item.ColumnName), p, CompareOperator.Equal);
                if (c != null)
                {
                    if (gp == null)
                    {
                        gp = new QueryConditionGroup();
                        gp = c & keyCondition;
                    }
                    else
                    {
                        gp &= keyCondition;
                    }
                }
                else
                {
                    c = keyCondition;
                }
            }
            // The return type depends on the key count, which is why every caller tests for
            // QueryCondition before casting.
            if(gp != null)
            {
                return gp;
            }
            return c;
        }

        /// <summary>
        /// 主键的WHERE表达式(值化)
        /// </summary>
        /// <param name="table"></param>
        /// <param name="row"></param>
        /// <returns></returns>
        public static ExpressionBase GetKeyWhereConditionByValue(this DataTable table,DataRow row)
        {
            if (table.PrimaryKey == null || table.PrimaryKey.Length == 0)
            {
                throw new TelleraException("数据表主键为空！");
            }
            QueryConditionGroup gp = null;
            QueryCondition c = null;
            foreach (var item in table.PrimaryKey)
            {
                // The constant comes from the row's original value when it has one, and a DBNull
                // key value turns into OQL.Null instead of a typed constant.
                ConstantQueryProperty p = GetValue(item, row, KeyVersion(row));
                QueryCondition keyCondition = new QueryCondition(OQL.Property(item.ColumnName), p, CompareOperator.Equal);
                if (c != null)
                {
                    if (gp == null)
                    {
                        gp = new QueryConditionGroup();
                        gp = c & keyCondition;
                    }
                    else
                    {
                        gp &= keyCondition;
                    }
                }
                else
                {
                    c = keyCondition;
                }
            }
            if (gp != null)
            {
                return gp;
            }
            return c;
        }

        /// <summary>
        /// 主键的参数列表
        /// </summary>
        /// <param name="table"></param>
        /// <param name="row"></param>
        /// <returns></returns>
        public static Parameter[] GetKeyParameters(this DataTable table, DataRow row)
        {
            if (table.PrimaryKey == null || table.PrimaryKey.Length == 0)
            {
                throw new TelleraException("数据表主键为空！");
            }
            // Parameters follow the order of table.PrimaryKey, the same order the WHERE conditions
            // are built in.
            List<Parameter> PList = new List<Parameter>();
            foreach (var item in table.PrimaryKey)
            {
                // Each parameter takes the row's original value when one exists, so a key edited
                // in memory is matched by its original value.
                PList.Add(GetParameter(item, row, KeyVersion(row)));
            }
            return PList.ToArray();
        }

        #endregion

        #region SELECT

        /// <summary>
        /// 查询：按主键查询(参数化)
        /// </summary>
        /// <param name="table"></param>
        /// <param name="row"></param>
        /// <returns></returns>
        public static QueryNode GetSelectNode(this DataTable table,DataRow row)
        {
            ExpressionBase where = table.GetKeyWhereCondition();
            var selectNode = OQL.Select(OQL.AllProperty(table.TableName)).From(table.TableName);
            // The two casts pick the matching Where overload; the WHERE condition has no row
            // values, so row is not read here.
            if(where is QueryCondition)
            {
                return selectNode.Where((QueryCondition)where);
            }
            return selectNode.Where((QueryConditionGroup)where);
        }

        /// <summary>
        /// 按主键查询(值化)
        /// </summary>
        /// <param name="table"></param>
        /// <param name="row"></param>
        /// <returns></returns>
        public static QueryNode GetSelectNodeByValue(this DataTable table, DataRow row)
        {
            ExpressionBase where = table.GetKeyWhereConditionByValue(row);
            var selectNode = OQL.Select(OQL.AllProperty(table.TableName)).From(table.TableName);
            if (where is QueryCondition)
            {
                return selectNode.Where((QueryCondition)where);
            }
            return selectNode.Where((QueryConditionGroup)where);
        }

        #endregion

        #region DELETE

        /// <summary>
        /// 删除:按主键删除(参数化)
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        public static QueryNode GetDeleteNode(this DataTable table)
        {
            // The DELETE node carries only the key WHERE; its parameter values come from
            // GetKeyParameters(row).
            ExpressionBase where = table.GetKeyWhereCondition();
            var delNode = OQL.Delete(table.TableName);
            if (where is QueryCondition)
            {
                return delNode.Where((QueryCondition)where);
            }
            return delNode.Where((QueryConditionGroup)where);
        }

        /// <summary>
        /// 删除:按主键删除(值化)
        /// </summary>
        /// <param name="table"></param>
        /// <param name="row"></param>
        /// <returns></returns>
        public static QueryNode GetDeleteNodeByValue(this DataTable table,DataRow row)
        {
            // Because the key values come from the original version, a row already marked Deleted
            // still yields its key here.
            ExpressionBase where = table.GetKeyWhereConditionByValue(row);
            var delNode = OQL.Delete(table.TableName);
            if (where is QueryCondition)
            {
                return delNode.Where((QueryCondition)where);
            }
            return delNode.Where((QueryConditionGroup)where);
        }

        #endregion

        #region INSERT

        /// <summary>
        /// 新增节点：所有列(参数化)
        /// </summary>
        /// <param name="table"></param>
        /// <param name="ignoreColumns"></param>
        /// <returns></returns>
        public static QueryNode GetInsertNode(this DataTable table,params string[] ignoreColumns)
        {
            DataColumn incrementCol = null;
            // The auto-increment column reported by the private overload is thrown away.
            return GetInsertNode(table,out incrementCol,ignoreColumns);
        }

        /// <summary>
        /// incrementCol ends as the last AutoIncrement column met in column order, or null when
        /// there is none or it is in the ignore list, since the ignore check runs first.
        /// </summary>
        private static QueryNode GetInsertNode(this DataTable table,out DataColumn incrementCol,params string[] ignoreColumns)
        {
            //初始化
            incrementCol = null;
            // The table's own ignore list is used only when the caller passes none; a non-empty
            // list passed in replaces it and is not merged with it.
            if((ignoreColumns == null || ignoreColumns.Length == 0) && table is DataEntity.TelleraDataTable)
            {
                ignoreColumns = ((DataEntity.TelleraDataTable)table).IgnoreColumns;
            }
            string colStr = "";
            List<ParameterQueryProperty> PList = new List<ParameterQueryProperty>();
            int i = 0;
            foreach (DataColumn item in table.Columns)
            {
                if (ignoreColumns != null)
                {
                    // Ignored names match case-insensitively under the current culture, so "name"
                    // also skips the column "Name".
                    if (ignoreColumns.Contains(item.ColumnName, StringComparer.CurrentCultureIgnoreCase))
                    {
                        continue;
                    }
                }
                if (item.AutoIncrement)
                {
                    incrementCol = item;
                    continue;
                }
                // i counts the columns kept, so every name but the first gets a leading comma.
                // With Id (auto-increment), Name and Age, colStr becomes "Name,Age" and splits
                // back into ["Name","Age"], paired with the parameters Name and Age.
                if (i++ > 0) colStr += ",";
                colStr += item.ColumnName;
                PList.Add(OQL.Parameter(item.ColumnName));
            }
            // Column names and values share one order, because both lists grow in the same loop
            // pass.
            return OQL.Insert(table.TableName, colStr.Split(',')).Values(PList.ToArray());
        }

        /// <summary>
        /// 新增节点：所有列(参数化)
        /// </summary>
        /// <param name="table"></param>
        /// <param name="row"></param>
        /// <param name="ignoreColumns"></param>
        /// <returns></returns>
        public static ParameterCollection GetInsertParameters(this DataTable table,DataRow row,params string[] ignoreColumns)
        {
            //初始化
            if ((ignoreColumns == null || ignoreColumns.Length == 0) && table is DataEntity.TelleraDataTable)
            {
                // This must apply the same filter as GetInsertNode so that the names here match
                // that node's placeholders one for one.
                ignoreColumns = ((DataEntity.TelleraDataTable)table).IgnoreColumns;
            }
            ParameterCollection PList = new ParameterCollection();
            foreach (DataColumn item in table.Columns)
            {
                if (ignoreColumns != null)
                {
                    if (ignoreColumns.Contains(item.ColumnName, StringComparer.CurrentCultureIgnoreCase))
                    {
                        continue;
                    }
                }
                if (item.AutoIncrement)
                {
                    continue;
                }
                // Insert values come from the row's current version.
                PList.Add(GetParameter(item, row));
            }
            return PList;
        }
        /// <summary>
        /// 新增节点：所有列(值化)
        /// </summary>
        /// <param name="table"></param>
        /// <param name="row"></param>
        /// <param name="ignoreColumns"></param>
        /// <returns></returns>
        public static QueryNode GetInsertNodeByValue(this DataTable table,DataRow row, params string[] ignoreColumns)
        {
            DataColumn incrementCol = null;
            return GetInsertNodeByValue(table,row,out incrementCol,ignoreColumns);
        }
        /// <summary>
        /// Same as the private GetInsertNode but with constant values, and it exposes the
        /// auto-increment column to callers.
        /// </summary>
        public static QueryNode GetInsertNodeByValue(this DataTable table,DataRow row, out DataColumn incrementCol, params string[] ignoreColumns)
        {
            //初始化
            incrementCol = null;
            if ((ignoreColumns == null || ignoreColumns.Length == 0) && table is DataEntity.TelleraDataTable)
            {
                ignoreColumns = ((DataEntity.TelleraDataTable)table).IgnoreColumns;
            }
            string colStr = "";
            List<QueryProperty> PList = new List<QueryProperty>();
            int i = 0;
            foreach (DataColumn item in table.Columns)
            {
                if (ignoreColumns != null)
                {
                    if (ignoreColumns.Contains(item.ColumnName, StringComparer.CurrentCultureIgnoreCase))
                    {
                        continue;
                    }
                }
                if (item.AutoIncrement)
                {
                    incrementCol = item;
                    continue;
                }
                if (i++ > 0) colStr += ",";
                colStr += item.ColumnName;
                // A DBNull cell becomes OQL.Null; any other value becomes a constant typed from
                // the column's DataType.
                ConstantQueryProperty p = GetValue(item, row);
                PList.Add(p);
            }
            return OQL.Insert(table.TableName, colStr.Split(',')).Values(PList.ToArray());
        }

        #endregion

        #region UPDATE

        /// <summary>
        /// 更新节点：修改了列(参数化)
        /// </summary>
        /// <param name="table"></param>
        /// <param name="row"></param>
        /// <param name="isOnlyModified"></param>
        /// <param name="ignoreColumns"></param>
        /// <returns></returns>
        public static QueryNode GetUpdateNode(this DataTable table, DataRow row, bool isOnlyModified = false, params string[] ignoreColumns)
        {
            //初始化
            if ((ignoreColumns == null || ignoreColumns.Length == 0) && table is DataEntity.TelleraDataTable)
            {
                ignoreColumns = ((DataEntity.TelleraDataTable)table).IgnoreColumns;
            }
            // Each SetItem pairs a column with its new value for the SET clause.
            List<SetItem> setList = new List<SetItem>();
            //SET Item
            foreach (DataColumn item in table.Columns)
            {
                if (ignoreColumns != null)
                {
                    if (ignoreColumns.Contains(item.ColumnName, StringComparer.CurrentCultureIgnoreCase))
                    {
                        continue;
                    }
                }
                // Key columns are never set, because they find the row in the WHERE clause.
                if (table.PrimaryKey.Contains(item))
                {
                    continue;
                }
                if (item.AutoIncrement)
                {
                    continue;
                }
                // The unchanged check runs only when the row has an original version; an Added row
                // has none, so every eligible column is sent. object.Equals compares the boxed
                // values by value: Name changing from "A" to "B" is kept, Age staying 5 is
                // skipped, and DBNull against DBNull counts as equal.
                if (isOnlyModified && row.HasVersion(DataRowVersion.Original))
                {
                    var o = row[item, DataRowVersion.Original];
                    var c = row[item, DataRowVersion.Current];
                    if (object.Equals(o, c))
                    {
                        continue;
                    }
                }
                ParameterQueryProperty pro = OQL.Parameter(item.ColumnName);
                setList.Add(new SetItem(OQL.Property(item.ColumnName),pro));
            }
            // This also throws when every column is a key, ignored or auto-increment, not only
            // when nothing changed.
            if (setList.Count == 0)
            {
                throw new TelleraException("数据无变化，不需要保存！");
            }
            //Where
            var where = table.GetKeyWhereCondition();
            // The WHERE uses key placeholders, so its values come from GetKeyParameters, which
            // GetUpdateParameters appends.
            var update = OQL.Update(table.TableName, setList.ToArray());
            if(where is QueryCondition)
            {
                return update.Where((QueryCondition)where);
            }
            return update.Where((QueryConditionGroup)where);
        }

        /// <summary>
        /// 更新节点：修改了列(值化)
        /// </summary>
        /// <param name="table"></param>
        /// <param name="row"></param>
        /// <param name="isOnlyModified"></param>
        /// <param name="ignoreColumns"></param>
        /// <returns></returns>
        public static QueryNode GetUpdateNodeByValue(this DataTable table,DataRow row,bool isOnlyModified = false,params string[] ignoreColumns)
        {
            //初始化
            if ((ignoreColumns == null || ignoreColumns.Length == 0) && table is DataEntity.TelleraDataTable)
            {
                ignoreColumns = ((DataEntity.TelleraDataTable)table).IgnoreColumns;
            }
            List<SetItem> setList = new List<SetItem>();
            //SET Item
            foreach (DataColumn item in table.Columns)
            {
                if (ignoreColumns != null)
                {
                    if (ignoreColumns.Contains(item.ColumnName, StringComparer.CurrentCultureIgnoreCase))
                    {
                        continue;
                    }
                }
                if (table.PrimaryKey.Contains(item))
                {
                    continue;
                }
                if (item.AutoIncrement)
                {
                    continue;
                }
                if (isOnlyModified && row.HasVersion(DataRowVersion.Original))
                {
                    var o = row[item, DataRowVersion.Original];
                    var c = row[item, DataRowVersion.Current];
                    if (object.Equals(o, c))
                    {
                        continue;
                    }
                }
                // SET values come from the current version, while the WHERE below uses the
                // original key values.
                ConstantQueryProperty pro = GetValue(item, row);
                setList.Add(new SetItem(OQL.Property(item.ColumnName), pro));
            }
            if (setList.Count == 0)
            {
                throw new TelleraException("数据没有变化，不需要保存！");
            }
            //Where
            var where = table.GetKeyWhereConditionByValue(row);
            var update = OQL.Update(table.TableName, setList.ToArray());
            if (where is QueryCondition)
            {
                return update.Where((QueryCondition)where);
            }
            return update.Where((QueryConditionGroup)where);
        }

        /// <summary>
        /// 更新参数：修改了列
        /// </summary>
        /// <param name="table"></param>
        /// <param name="row"></param>
        /// <param name="isOnlyModified"></param>
        /// <param name="ignoreColumns"></param>
        /// <returns></returns>
        public static ParameterCollection GetUpdateParameters(this DataTable table,DataRow row,bool isOnlyModified = false,params string[] ignoreColumns)
        {
            //初始化
            if ((ignoreColumns == null || ignoreColumns.Length == 0) && table is DataEntity.TelleraDataTable)
            {
                ignoreColumns = ((DataEntity.TelleraDataTable)table).IgnoreColumns;
            }
            // The parameter order matches GetUpdateNode: the SET values first, in column order,
            // then the key values.
            ParameterCollection PList = new ParameterCollection();
            //SET Item
            foreach (DataColumn item in table.Columns)
            {
                if (ignoreColumns != null)
                {
                    if (ignoreColumns.Contains(item.ColumnName, StringComparer.CurrentCultureIgnoreCase))
                    {
                        continue;
                    }
                }
                if (table.PrimaryKey.Contains(item))
                {
                    continue;
                }
                if (item.AutoIncrement)
                {
                    continue;
                }
                // The same row, flag and ignore list as the matching GetUpdateNode call must be
                // used here, or the parameters and the SET placeholders go out of step.
                if (isOnlyModified && row.HasVersion(DataRowVersion.Original))
                {
                    var o = row[item, DataRowVersion.Original];
                    var c = row[item, DataRowVersion.Current];
                    if (object.Equals(o, c))
                    {
                        continue;
                    }
                }
                PList.Add(GetParameter(item, row));
            }
            //where key
            foreach (var p in table.GetKeyParameters(row))
            {
                // Key parameters come last and carry the original key values; key columns never
                // reach the SET list, so no name appears twice.
                PList.Add(p);
            }
            return PList;
        }

        #endregion

        #region Utils-GetParameter/GetValue

        private static Parameter GetParameter(DataColumn col, DataRow row, DataRowVersion version = DataRowVersion.Default)
        {
            // Uses the row's value of that version (its current one by default) and may pass
            // DBNull.Value unchanged.
            return new Parameter(col.ColumnName, row[col, version]);
        }

        /// <summary>
        /// SystemTypeConvert maps the column's CLR type to a GeneralDbType so that the constant
        /// keeps its database type.
        /// </summary>
        private static ConstantQueryProperty GetValue(DataColumn col, DataRow row, DataRowVersion version = DataRowVersion.Default)
        {
            ConstantQueryProperty result = OQL.Null;
            if (row[col, version] != DBNull.Value)
            {
                GeneralDbType dbType = SystemTypeConvert.ToGeneralDbType(col.DataType);
                result = OQL.Constant(row[col, version], dbType);
            }
            return result;
        }

        /// <summary>
        /// A key is matched by its saved value: the original one when the row has it, so a key
        /// edited in memory and a deleted row are still found.
        /// </summary>
        private static DataRowVersion KeyVersion(DataRow row)
        {
            // An Added row has no original version, so its current values are used.
            return row.HasVersion(DataRowVersion.Original) ? DataRowVersion.Original : DataRowVersion.Default;
        }

        #endregion
    }
}
