// Part of the application server stand-in (see Program.cs): the answers of ServiceNo 1100 calls
// that AppServices does not serve by name. Queries (QueryService, DbRemoteExecutor) answer tables
// with the columns they select; an OQL select of a table that has a data file beside SYS_USER.txt
// (<TABLE>.txt, tab-separated, first line the columns) answers that file's rows; a statement run
// answers one row. Any other call answers a value from a "Service.Method=value" line of settings.txt,
// or the table of a data file named after it (<Service>.<Method>.txt; <Service>.<Method>.<i>.txt for
// table i of a data set), else the empty value of the type that the client's proxy method returns
// (see ClientCode); a list of values holds the items its callers read. Nothing is stored.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Dorsavo.DataEntity;
using Dorsavo.Query;

namespace Dorsavo.Stubs.AppServer
{
    partial class AppServices
    {
        internal object Answer(string service, string method, string[] argTypes, object[] args)
        {
            List<MethodInfo> proxies = _client.FindProxies(service, method, argTypes);
            Type type = proxies.Count > 0 ? proxies[0].ReturnType : typeof(void);
            if (service == "QueryService" && (ClientCode.ReturnsTables(type) || method == "ExecuteScalar")
                && args.Any(a => a is MemoryStream || a is IList<MemoryStream>))
            {
                var set = new TelleraDataSet();
                foreach (MemoryStream stream in args.OfType<IList<MemoryStream>>().FirstOrDefault() ?? new[] { args.OfType<MemoryStream>().First() })
                {
                    stream.Position = 0;
                    set.Add(Select((QueryNode)SerializeBase.DeserializeObject(stream), proxies));
                }
                if (method.StartsWith("DataPager")) return new List<object> { set[0].Rows.Count, set[0] };
                if (method == "ExecuteScalar") return set[0].Rows.Count > 0 && set[0].Columns.Count > 0 && set[0].Rows[0][0] != DBNull.Value ? set[0].Rows[0][0] : null;
                return args.Any(a => a is IList<MemoryStream>) ? (object)set : set[0];
            }
            if (service == "QueryService" && method == "ExecuteNonQuery")
            {
                // One row for each statement (a list of them answers one count each).
                var nodes = args.OfType<IList<MemoryStream>>().FirstOrDefault();
                return nodes == null ? (object)1 : Enumerable.Repeat(1, nodes.Count).ToArray();
            }
            if (service == "DbRemoteExecutor" && method == "Execute")
            {
                // The stored procedure of a user's menu rights answers the menus of SYS_MENUS.txt,
                // which every user's menu tree gets.
                string sql = Convert.ToString(args[5]);
                TelleraDataTable table = Regex.IsMatch(sql, @"^\s*EXEC\s+SP_SYS_MENURIGHT_QUERY\b", RegexOptions.IgnoreCase)
                    ? (TelleraDataTable)RowsOf(SqlTable("SELECT MENU_ID, MENU_SITE, MENU_NAME FROM SYS_MENUS"), "SYS_MENUS") : SqlTable(sql);
                return new List<object> { 0, new TelleraDataSet { table } };
            }

            string setting = ReadSetting(service + "." + method);
            if (setting != null && type != typeof(void)) return Convert.ChangeType(setting, type);
            if (type == typeof(void) || type == typeof(string) || type == typeof(byte[]))
                return null;
            if (type.IsValueType) return Activator.CreateInstance(type);
            if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
            if (ClientCode.ReturnsTables(type))
                return Tables(type, _client.GetTableUse(proxies, null), service + "." + method);
            if (type == typeof(List<object>))
            {
                // The items the callers read, e.g. [total count, page table]: each of the type it
                // is cast to, null where it is cast to none.
                TableUse use = _client.GetTableUse(proxies, null);
                var list = new List<object>();
                for (int i = 0; use.Items.Count > 0 && i <= use.Items.Keys.Max(); i++)
                {
                    string name;
                    Type item = use.Items.TryGetValue(i, out name) && name != null ? Type.GetType(name) ?? typeof(DataTable).Assembly.GetType(name) ?? typeof(TelleraDataTable).Assembly.GetType(name) : null;
                    list.Add(item == null ? null : ClientCode.ReturnsTables(item) ? Tables(item, use, service + "." + method)
                        : item.IsValueType ? Activator.CreateInstance(item) : null);
                }
                return list;
            }
            if ((typeof(IList).IsAssignableFrom(type) || typeof(IDictionary).IsAssignableFrom(type)) && type.GetConstructor(Type.EmptyTypes) != null)
                return Activator.CreateInstance(type);
            return null;
        }

        /// <summary>The answer's table filled with the rows of a table's data file whose columns hold the
        /// given values (column, value, ...; all rows for none), in the answer's columns, typed as the
        /// data file's.</summary>
        DataTable RowsOf(object answer, string tableName, params object[] columnsAndValues)
        {
            var table = (DataTable)answer;
            DataTable data = DataFile(tableName);
            table.Rows.Clear();
            foreach (DataColumn column in table.Columns)
                if (data.Columns.Contains(column.ColumnName)) column.DataType = data.Columns[column.ColumnName].DataType;
            for (int r = 0; r < data.Rows.Count; r++)
            {
                bool meets = true;
                for (int i = 0; i < columnsAndValues.Length; i += 2)
                    meets &= Convert.ToString(data.Rows[r][(string)columnsAndValues[i]]) == Convert.ToString(columnsAndValues[i + 1]);
                if (!meets) continue;
                DataRow row = table.NewRow();
                foreach (DataColumn column in table.Columns)
                    if (data.Columns.Contains(column.ColumnName)) row[column] = data.Rows[r][column.ColumnName];
                table.Rows.Add(row);
            }
            table.AcceptChanges();
            return table;
        }

        /// <summary>A table (the data file's, if the call has one) or a data set with the tables
        /// and columns that the callers use.</summary>
        object Tables(Type type, TableUse use, string dataFile)
        {
            TelleraDataTable data = DataFile(dataFile);
            if (data != null) AddColumns(data, use, 0);
            if (typeof(DataTable).IsAssignableFrom(type)) return data ?? EmptyTable("Table", use, 0);
            var set = new TelleraDataSet();
            int count = Math.Max(1, use.Tables);
            while (File.Exists(Path.Combine(_dataDir, dataFile + "." + count + ".txt"))) count++;
            for (int i = 0; i < count; i++)
            {
                // Table i of a set has the columns of the data file <Service>.<Method>.<i>.txt, if any.
                TelleraDataTable table = DataFile(dataFile + "." + i) ?? new TelleraDataTable("Table" + i);
                AddColumns(table, use, i);
                set.Add(table);
            }
            return set;
        }

        static TelleraDataTable EmptyTable(string name, TableUse use, int index)
        {
            var table = new TelleraDataTable(name);
            AddColumns(table, use, index);
            return table;
        }

        /// <summary>Adds the columns the callers name (as text) and, when the table (index in its
        /// set) has no rows and every caller reads its first row without asking for the count, one
        /// row with no values.</summary>
        static void AddColumns(TelleraDataTable table, TableUse use, int index)
        {
            foreach (string column in use.Columns.Where(c => !table.Columns.Contains(c)))
                table.Columns.Add(column, typeof(string));
            if (table.Rows.Count == 0 && use.FirstRows.Contains(index)) table.Rows.Add(table.NewRow());
            table.AcceptChanges();
        }

        /// <summary>The select's columns (the data file's for "*"), and the rows of the data file of
        /// the table it reads from, if there is one, that meet its "column = constant" conditions.</summary>
        TelleraDataTable Select(QueryNode node, List<MethodInfo> proxies)
        {
            FromNode from = Nodes(node).OfType<FromNode>().FirstOrDefault();
            SelectNode select = Nodes(node).OfType<SelectNode>().FirstOrDefault();
            WhereNode where = Nodes(node).OfType<WhereNode>().FirstOrDefault();
            string tableName = from == null ? null : from.Entity.Name;
            DataTable data = tableName == null ? null : DataFile(tableName);

            var table = new TelleraDataTable(tableName ?? "Table");
            foreach (QueryProperty property in select == null ? new List<QueryProperty> { new AllQueryProperty(tableName ?? "") } : select.Properties)
            {
                var names = new List<string>();
                if (property is AllQueryProperty && data != null) names.AddRange(data.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
                else if (!string.IsNullOrEmpty(property.Alias)) names.Add(property.Alias);
                else if (property is SimpleQueryProperty) names.Add(((SimpleQueryProperty)property).Name.Split('.').Last());
                foreach (string name in names.Where(n => !table.Columns.Contains(n)))
                    table.Columns.Add(name, data != null && data.Columns.Contains(name) ? data.Columns[name].DataType : typeof(string));
            }
            if (data != null)
            {
                ExpressionBase condition = where == null ? null : (ExpressionBase)where.Condition ?? where.Conditions;
                foreach (DataRow row in data.Rows.Cast<DataRow>().Where(r => Meets(condition, r)))
                {
                    DataRow newRow = table.NewRow();
                    foreach (DataColumn column in table.Columns)
                        if (data.Columns.Contains(column.ColumnName)) newRow[column] = row[column.ColumnName];
                    table.Rows.Add(newRow);
                }
            }
            // The car-use application that the flow form (ECSFlowPageBase.BusiShow) opens by its number right
            // after 新建 has made it: the stand-in keeps none, so one row of that number, its other fields empty.
            if (tableName == "ECS_USE_MASTER" && table.Rows.Count == 0 && where != null && where.Condition is QueryCondition
                && where.Condition.Property is SimpleQueryProperty && ((SimpleQueryProperty)where.Condition.Property).Name.Split('.').Last() == "USE_NUM"
                && where.Condition.Right is ConstantQueryProperty)
            {
                DataRow opened = table.NewRow();
                opened["USE_NUM"] = ((ConstantQueryProperty)where.Condition.Right).Value;
                table.Rows.Add(opened);
            }
            AddColumns(table, _client.GetTableUse(proxies, tableName), 0);
            return table;
        }

        /// <summary>The table of the data file name.txt beside SYS_USER.txt, or null.</summary>
        TelleraDataTable DataFile(string name)
        {
            if (!File.Exists(Path.Combine(_dataDir, name + ".txt"))) return null;
            var table = new TelleraDataTable(name);
            table.Merge(ReadTable(name + ".txt", name, true));
            return table;
        }

        static IEnumerable<QueryNode> Nodes(QueryNode node)
        {
            for (; node != null; node = node.Previous) yield return node;
        }

        /// <summary>Only "column = constant" and "column IN (constants)" conditions on the data file's
        /// columns, joined by AND or OR, are checked; any other condition (an IN of a select too) is
        /// taken as met.</summary>
        static bool Meets(ExpressionBase condition, DataRow row)
        {
            var group = condition as QueryConditionGroup;
            if (group != null)
                return group.Logic == LogicalOperator.And ? Meets(group.Left, row) && Meets(group.Right, row) : Meets(group.Left, row) || Meets(group.Right, row);
            // (QueryCondition and QueryProperty define their own ==, hence "is".)
            var test = condition as QueryCondition;
            if (!(condition is QueryCondition) || !(test.Property is SimpleQueryProperty))
                return true;
            ExpressionBase[] values = test.Operator == CompareOperator.Equal ? new[] { test.Right }
                : test.Operator == CompareOperator.In ? test.Values ?? new ExpressionBase[0] : new ExpressionBase[0];
            if (values.Length == 0 || !values.All(v => v is ConstantQueryProperty))
                return true;
            string column = ((SimpleQueryProperty)test.Property).Name.Split('.').Last();
            return !row.Table.Columns.Contains(column)
                || values.Any(v => Convert.ToString(row[column]) == Convert.ToString(((ConstantQueryProperty)v).Value));
        }

        /// <summary>The columns of a SQL text's SELECT list (each item's alias or column name, made
        /// unique as a data adapter does; for * the columns of the FROM table's data file, or of the
        /// inner select of FROM (...) T); no rows, as the stand-in runs no SQL, except the one row of a
        /// SELECT without FROM, where GETDATE() is the stand-in's clock.</summary>
        TelleraDataTable SqlTable(string sql)
        {
            var table = new TelleraDataTable();
            Match head = Regex.Match(sql, @"^\s*SELECT\s+(?:TOP\s+\d+\s+|DISTINCT\s+)*", RegexOptions.IgnoreCase);
            if (!head.Success) return table;
            // The list ends at the first FROM outside parentheses and quotes; its items end at the
            // commas outside them.
            var items = new List<string>();
            int depth = 0, start = head.Length, end = sql.Length;
            bool quoted = false;
            for (int i = start; i < sql.Length && end == sql.Length; i++)
            {
                char c = sql[i];
                if (c == '\'') quoted = !quoted;
                if (quoted) continue;
                if (c == '(') depth++;
                if (c == ')') depth--;
                if (depth == 0 && c == ',')
                {
                    items.Add(sql.Substring(start, i - start));
                    start = i + 1;
                }
                if (depth == 0 && char.IsWhiteSpace(c) && Regex.IsMatch(sql.Substring(i), @"^\sFROM\s", RegexOptions.IgnoreCase))
                    end = i;
            }
            items.Add(sql.Substring(start, end - start));
            string from = sql.Substring(end);
            Match inner = Regex.Match(from, @"^\s+FROM\s*\((.*)\)\s*(?:AS\s+)?\w+\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            Match fromTable = Regex.Match(from, @"^\s+FROM\s+\[?(\w+)", RegexOptions.IgnoreCase);
            DataTable all = inner.Success ? SqlTable(inner.Groups[1].Value) : fromTable.Success ? DataFile(fromTable.Groups[1].Value) : null;
            var values = new List<object>();
            foreach (string item in items)
            {
                bool isNow = Regex.IsMatch(item, @"^\s*GETDATE\(\)", RegexOptions.IgnoreCase);
                Match name = Regex.Match(item, @"(\w+|\*)[\]'""]?\s*$");
                var names = new List<string>();
                if (name.Groups[1].Value == "*" && all != null) names.AddRange(all.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
                else if (name.Groups[1].Value != "*") names.Add(name.Success ? name.Groups[1].Value : null);
                foreach (string column in names)
                {
                    string unique = column;
                    for (int n = 1; unique != null && table.Columns.Contains(unique); n++) unique = column + n;
                    table.Columns.Add(unique, isNow ? typeof(DateTime) : typeof(string));
                    values.Add(isNow ? (object)DateTime.Now : DBNull.Value);
                }
            }
            if (from.Length == 0) table.Rows.Add(values.ToArray());
            table.AcceptChanges();
            return table;
        }
    }
}
