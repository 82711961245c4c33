using System.Data;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.HotService;
using Dorsavo.Tests.Comm;
using Xunit;

namespace Dorsavo.Tests.Designer
{
    /// <summary>The query scheme designer (Tellera401) is a WPF page, so its save is followed here on a
    /// detail table through the library it rests on: renumbered live rows, the key set afterwards, a
    /// deleted row that keeps its stored number, and one remote save to the server stand-in.</summary>
    [Collection("AppServer")]
    public class SchemeDetailSaveTests
    {
        public SchemeDetailSaveTests(AppServerFixture server)
        {
            HSCommClient.CommHeadParams["Address"] = "127.0.0.1";
            HSCommClient.CommHeadParams["Port"] = server.Port.ToString();
        }

        [Fact]
        public void RenumberedRowsWithADeletedRowAreSavedOnceAndLeftSaved()
        {
            var table = new TelleraDataTable("SYS_QUERYCOLUMNS");
            table.Columns.Add("MENU_ID", typeof(int));
            table.Columns.Add("SUB_ID", typeof(int));
            table.Columns.Add("ORDERNO", typeof(int));
            table.Columns.Add("FIELDNAME", typeof(string));
            foreach (var name in new[] { "A", "B", "C" })
                table.Rows.Add(1203, 0, table.Rows.Count + 1, name);
            table.AcceptChanges();

            table.Rows[0].Delete();
            // Move down swaps the contents of B and C; insert puts D above them with the next number.
            DataRow b = table.Rows[1], c = table.Rows[2], temp = b.Clone();
            c.CopyTo(b);
            temp.CopyTo(c);
            DataRow inserted = table.NewRow();
            inserted.ItemArray = new object[] { 1203, 0, 4, "D" };
            table.Rows.InsertAt(inserted, 1);

            int orderNo = 1;
            foreach (DataRow row in table.Rows)
            {
                if (row.RowState == DataRowState.Deleted) continue;
                row["ORDERNO"] = orderNo++;
            }
            table.SetPrimaryKey("MENU_ID", "SUB_ID", "ORDERNO");
            table.InsertAsUpdate = true;
            table.KeyAllowZeroValue = true;

            new TelleraDataSet { table }.SaveToRemoteDb();

            // Nothing is left to send again, and the deleted row is gone.
            Assert.Null(table.GetChanges());
            Assert.Equal(3, table.Rows.Count);
            Assert.Equal("D,C,B", string.Join(",", new[] { table.Rows[0]["FIELDNAME"], table.Rows[1]["FIELDNAME"], table.Rows[2]["FIELDNAME"] }));
            Assert.Equal(new object[] { 1, 2, 3 }, new[] { table.Rows[0]["ORDERNO"], table.Rows[1]["ORDERNO"], table.Rows[2]["ORDERNO"] });
        }
    }
}
