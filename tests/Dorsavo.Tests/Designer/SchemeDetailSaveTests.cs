/*
 * Saves a table to the test app server after deleting one row, changing the key of another and
 * adding a row that reuses the freed key value, then checks that nothing is left pending.
 */
using System.Data;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.HotService;
using Dorsavo.Tests.Comm;
using Xunit;

namespace Dorsavo.Tests.Designer
{
    /// <summary>The designers (Tellera401/402) save their tables with SaveToRemoteDb; a saved row must not be
    /// sent again by the next save.</summary>
    [Collection("AppServer")]
    public class SchemeDetailSaveTests
    {
        public SchemeDetailSaveTests(AppServerFixture server)
        {
            HSCommClient.CommHeadParams["Address"] = "127.0.0.1";
            HSCommClient.CommHeadParams["Port"] = server.Port.ToString();
        }

        [Fact]
        public void SavedRowsAreLeftSaved()
        {
            var table = new TelleraDataTable("SYS_QUERYCOLUMNS");
            table.Columns.Add("ORDERNO", typeof(int));
            table.Columns.Add("FIELDNAME", typeof(string));
            table.Rows.Add(1, "A");
            table.Rows.Add(2, "B");
            // Both rows count as saved from here, so the next edits make one delete, one modify
            // and one add.
            table.AcceptChanges();
            table.Rows[0].Delete();
            table.Rows[1]["ORDERNO"] = 1;
            table.Rows.Add(2, "C");
            table.SetPrimaryKey("ORDERNO");

            new TelleraDataSet { table }.SaveToRemoteDb();

            // No pending changes means the save accepted them all; the deleted row is gone,
            // leaving B and C.
            Assert.Null(table.GetChanges());
            Assert.Equal(2, table.Rows.Count);
        }
    }
}
