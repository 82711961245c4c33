/*
 * Checks the DataTable extensions that turn a table and row into OQL query trees and parameter
 * collections. Key columns come from the table's PrimaryKey; the parameter forms use
 * ParameterQueryProperty named after the columns, while the ByValue forms embed the row's values
 * as constants. Key conditions use the row's saved values, so an edited or deleted row still
 * matches its stored record. Each test starts from the same one-row table with a two-column key.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dorsavo.DataSource;
using Dorsavo.Query;
using Dorsavo.Serializers;
using Xunit;

namespace Dorsavo.Tests.Query
{
    public class DataTableOqlTests
    {
        // ORDER_LINE (ORDER_ID, LINE_NO) key, identity ID, and two plain columns; one saved row.
        static DataTable OrderLines(out DataRow row)
        {
            var table = new DataTable("ORDER_LINE");
            // An AutoIncrement column counts as identity and must be left out of INSERT.
            table.Columns.Add("ID", typeof(int)).AutoIncrement = true;
            table.Columns.Add("ORDER_ID", typeof(string));
            table.Columns.Add("LINE_NO", typeof(int));
            table.Columns.Add("QTY", typeof(int));
            table.Columns.Add("NOTE", typeof(string));
            table.PrimaryKey = new[] { table.Columns["ORDER_ID"], table.Columns["LINE_NO"] };
            // Null for ID lets the auto-increment supply the value.
            row = table.Rows.Add(null, "A01", 2, 5, "first");
            // The row becomes unchanged here, so later edits show as changes and the original
            // values stay readable.
            table.AcceptChanges();
            return table;
        }

        /// <summary>
        /// Reads the two parameter names from a key group of the shape (first condition AND second
        /// condition).
        /// </summary>
        static string[] KeyParameterNames(QueryConditionGroup where)
        {
            return new[] { where.Left, where.Right }
                .Select(c => ((ParameterQueryProperty)((QueryCondition)c).Right).Name).ToArray();
        }

        [Fact]
        public void BuildsSelectInsertUpdateDeleteOfATwoColumnKeyWithTheirParameters()
        {
            DataRow row;
            var table = OrderLines(out row);
            row["QTY"] = 7;

            // Trees are chains walked backwards through Previous: the Where node, then From, then
            // Select.
            var select = (WhereNode)table.GetSelectNode(row);
            Assert.Equal(new[] { "ORDER_ID", "LINE_NO" }, KeyParameterNames(select.Conditions));
            Assert.Equal("ORDER_LINE", ((AllQueryProperty)((SelectNode)select.Previous.Previous).Properties[0]).EntityName);

            var delete = (WhereNode)table.GetDeleteNode();
            Assert.Equal("ORDER_LINE", ((DeleteNode)delete.Previous).Source.Name);
            Assert.Equal(new[] { "ORDER_ID", "LINE_NO" }, KeyParameterNames(delete.Conditions));

            // INSERT leaves out the identity column; its values are parameters named after the columns.
            var insert = (InsertValuesNode)table.GetInsertNode();
            var columns = ((InsertNode)insert.Previous).Properties.Select(p => ((SimpleQueryProperty)p).Name).ToArray();
            Assert.Equal(new[] { "ORDER_ID", "LINE_NO", "QTY", "NOTE" }, columns);
            Assert.Equal(columns, insert.Values.Select(v => ((ParameterQueryProperty)v).Name).ToArray());
            ParameterCollection insertParameters = table.GetInsertParameters(row);
            Assert.Equal(columns, insertParameters.Select(p => p.Name).ToArray());
            // Insert parameters take the current value, 7, not the saved 5.
            Assert.Equal(7, insertParameters["QTY"].Value);

            // Only the changed column is set; the key parameters follow the SET parameters.
            var update = (WhereNode)table.GetUpdateNode(row, true);
            var set = ((UpdateNode)update.Previous).Items.Single();
            Assert.Equal("QTY", ((SimpleQueryProperty)set.Property).Name);
            Assert.Equal("QTY", ((ParameterQueryProperty)set.Value).Name);
            Assert.Equal(new[] { "ORDER_ID", "LINE_NO" }, KeyParameterNames(update.Conditions));
            ParameterCollection updateParameters = table.GetUpdateParameters(row, true);
            Assert.Equal(new[] { "QTY", "ORDER_ID", "LINE_NO" }, updateParameters.Select(p => p.Name).ToArray());
            // The key parameters hold the row's saved key, A01 and 2.
            Assert.Equal(new object[] { 7, "A01", 2 }, updateParameters.Select(p => p.Value).ToArray());

            // The collection goes to the service as one stream and reads back as the same pairs.
            var sent = (List<EDbParameter>)StoreBase.FromStream(ParameterCollection.SerializeObject(updateParameters));
            Assert.All(sent, p => Assert.IsType<Parameter>(p));
            Assert.Equal(new object[] { 7, "A01", 2 }, sent.Select(p => p.Value).ToArray());
            Assert.Equal(new[] { "QTY", "ORDER_ID", "LINE_NO" }, sent.Select(p => p.Name).ToArray());
        }

        [Fact]
        public void ValueFormsEmbedTheRowAndASingleKeyGivesOneCondition()
        {
            DataRow row;
            var table = OrderLines(out row);
            // Setting NOTE to DBNull makes it the one changed column, and the value form turns
            // DBNull into a null constant.
            row["NOTE"] = DBNull.Value;

            var update = (WhereNode)table.GetUpdateNodeByValue(row, true);
            var set = ((UpdateNode)update.Previous).Items.Single();
            Assert.Null(((ConstantQueryProperty)set.Value).Value);
            var keys = new[] { update.Conditions.Left, update.Conditions.Right }
                .Select(c => ((ConstantQueryProperty)((QueryCondition)c).Right).Value).ToArray();
            Assert.Equal(new object[] { "A01", 2 }, keys);

            // With one key column the WHERE holds a single Condition and the Conditions group
            // stays null.
            table.PrimaryKey = new[] { table.Columns["ORDER_ID"] };
            var select = (WhereNode)table.GetSelectNodeByValue(row);
            Assert.Null(select.Conditions);
            Assert.Equal("A01", ((ConstantQueryProperty)select.Condition.Right).Value);
            // The constant is typed String, matching the string ORDER_ID column.
            Assert.Equal(GeneralDbType.String, ((ConstantQueryProperty)select.Condition.Right).DbType);
        }

        [Fact]
        public void KeyConditionsUseTheSavedKeyOfAnEditedOrDeletedRow()
        {
            DataRow row;
            var table = OrderLines(out row);
            // The key column itself is edited, yet the key parameters still carry the saved 2, not
            // the new 3.
            row["LINE_NO"] = 3;
            Assert.Equal(new object[] { "A01", 2 }, table.GetKeyParameters(row).Select(p => p.Value).ToArray());

            // A deleted row has no current values, so the delete can only use the original ones.
            row.Delete();
            var delete = (WhereNode)table.GetDeleteNodeByValue(row);
            var keys = new[] { delete.Conditions.Left, delete.Conditions.Right }
                .Select(c => ((ConstantQueryProperty)((QueryCondition)c).Right).Value).ToArray();
            Assert.Equal(new object[] { "A01", 2 }, keys);
        }

        [Fact]
        public void RefusesATableWithoutKeyAndAnUpdateWithoutChanges()
        {
            DataRow row;
            var table = OrderLines(out row);
            // The row is unchanged after AcceptChanges, so an update would set nothing and is
            // refused.
            Assert.Throws<TelleraException>(() => table.GetUpdateNode(row, true));
            // With an empty key no row can be identified, so even DELETE is refused.
            table.PrimaryKey = new DataColumn[0];
            Assert.Throws<TelleraException>(() => table.GetDeleteNode());
        }
    }
}
