/*
 * Builds a keyed table whose rows cover the Unchanged, Modified, Deleted and Added row states. It
 * sends the table through the byte helpers and through the XML helpers. The same checks then
 * require each state to survive, along with current and original values, the DateTime with its
 * time and, for XML, the key and column types.
 */
using System;
using System.Data;
using System.Text;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.Utils;
using Xunit;

namespace Dorsavo.Tests.Core
{
    public class DataTableBytesXmlTests
    {
        static TelleraDataTable TableWithEveryRowState()
        {
            var table = new TelleraDataTable("CAR");
            table.Columns.Add("ID", typeof(int));
            table.Columns.Add("NAME", typeof(string));
            table.Columns.Add("BUY_DATE", typeof(DateTime));
            table.SetPrimaryKey(new[] { "ID" });
            table.Rows.Add(1, "保留", new DateTime(2020, 5, 6, 7, 8, 9));
            table.Rows.Add(2, "修改", new DateTime(2021, 1, 2));
            table.Rows.Add(3, "删除", new DateTime(2022, 3, 4));
            // Accepting here makes rows 1 to 3 Unchanged, so the edit below gives Modified and the
            // delete gives Deleted. Without it, deleting a newly added row would remove it from
            // the table outright.
            table.AcceptChanges();
            table.Rows[1]["NAME"] = "已修改";
            table.Rows[2].Delete();
            // Row 4 is added after the accept, so it stays Added.
            table.Rows.Add(4, "新增", new DateTime(2023, 12, 31));
            return table;
        }

        static void AssertSameRows(TelleraDataTable back)
        {
            // The count of 4 includes the deleted row, which stays in Rows until changes are
            // accepted.
            Assert.Equal(4, back.Rows.Count);
            Assert.Equal(DataRowState.Unchanged, back.Rows.Find(1).RowState);
            Assert.Equal(DataRowState.Modified, back.Rows.Find(2).RowState);
            Assert.Equal("已修改", back.Rows.Find(2)["NAME"]);
            Assert.Equal(DataRowState.Added, back.Rows.Find(4).RowState);
            Assert.Equal(new DateTime(2020, 5, 6, 7, 8, 9), back.Rows.Find(1)["BUY_DATE"]);
            // If Find does not return a deleted row, the scan below finds it by its original key.
            DataRow deleted = back.Rows.Find(3) ?? FindDeleted(back, 3);
            Assert.Equal(DataRowState.Deleted, deleted.RowState);
            // A deleted row's current values cannot be read, so NAME is read from the Original
            // version.
            Assert.Equal("删除", deleted["NAME", DataRowVersion.Original]);
        }

        static DataRow FindDeleted(DataTable table, int id)
        {
            foreach (DataRow row in table.Rows)
            {
                // The ID is read from the Original version too, because reading a deleted row's
                // current value throws.
                if (row.RowState == DataRowState.Deleted && (int)row["ID", DataRowVersion.Original] == id)
                {
                    return row;
                }
            }
            return null;
        }

        /// <summary>
        /// Only the cases with both flags false and both flags true are run.
        /// </summary>
        [Theory]
        [InlineData(false, false)]
        [InlineData(true, true)]
        public void BytesRoundTripKeepsRowStates(bool isFullType, bool dateIsStr)
        {
            byte[] bytes = DataToBytesHelper.DataTableToBytes(TableWithEveryRowState(), isFullType, dateIsStr);

            AssertSameRows(DataFromBytesHelper.BytesToDataTable(bytes, isFullType, dateIsStr));
        }

        [Fact]
        public void XmlRoundTripKeepsColumnsRowsAndMimeColumns()
        {
            // "NAME" is passed as the helper's mime-column argument; NAME's values must still come
            // back as they were.
            string xml = DataToXmlHelper.DataTableToXml(TableWithEveryRowState(), Encoding.UTF8, "NAME");

            TelleraDataTable back = DataFromXmlHelper.XmlToDataTable(xml, Encoding.UTF8);

            // The key and the DateTime column type must come through the XML text, not only the
            // row values.
            Assert.Equal(new[] { "ID" }, Array.ConvertAll(back.PrimaryKey, c => c.ColumnName));
            Assert.Equal(typeof(DateTime), back.Columns["BUY_DATE"].DataType);
            AssertSameRows(back);
        }
    }
}
