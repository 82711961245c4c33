/*
 * Each test builds a table with the same four columns, writes it with DataTableExporter into a
 * temporary folder and then checks the file. Some tests read the file back into a fresh table with
 * DataTableImporter and compare values and types. Others open the file directly with NPOI or as
 * text lines. The Excel files carry a title row above the data, which is why every import sets
 * IncludeTitle. xUnit makes a new instance for each test, so each test gets its own folder, and
 * Dispose removes it.
 */
using System;
using System.Data;
using System.IO;
using Dorsavo.Business;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Xunit;

namespace Dorsavo.Tests.ClientLibrary
{
    public class DataTableTransferTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so parallel or repeated runs never
        /// share a folder.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "transfer-" + Guid.NewGuid().ToString("N"));

        public DataTableTransferTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            // The recursive delete also removes every exported file in the folder.
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// The source and target of a round trip share this layout, so ItemArray comparisons line
        /// up column for column. qtyType lets a test export QTY as text and then import it into an
        /// int column.
        /// </summary>
        private static DataTable NewTable(Type qtyType)
        {
            var table = new DataTable("ITEMS");
            table.Columns.Add("NAME", typeof(string));
            table.Columns.Add("QTY", qtyType);
            table.Columns.Add("ACTIVE", typeof(bool));
            table.Columns.Add("CREATED", typeof(DateTime));
            return table;
        }

        private string Export(DataTable table, string file, ExportFileType type)
        {
            string path = Path.Combine(_dir, file);
            // A failed export stops the test here, not later at the import.
            Assert.True(new DataTableExporter(table).Export(path, type));
            return path;
        }

        [Fact]
        public void ExcelExportIsReadBackRowForRow()
        {
            var source = NewTable(typeof(int));
            // The non-ASCII name and the time of day check that Unicode text and full date-times
            // survive the .xls cells.
            source.Rows.Add("螺丝", 12, true, new DateTime(2024, 3, 5, 14, 20, 0));
            // Zero and false are the values most easily read back as empty or missing.
            source.Rows.Add("Nut", 0, false, new DateTime(2023, 12, 31, 23, 59, 59));
            string path = Export(source, "items.xls", ExportFileType.Excel);

            var target = NewTable(typeof(int));
            // IncludeTitle makes the first sheet row count as titles rather than data, so two data
            // rows come back.
            var importer = new DataTableImporter(target) { IncludeTitle = true };
            Assert.True(importer.Import(path, ImportFileType.Excel));

            Assert.Equal(2, target.Rows.Count);
            for (int r = 0; r < 2; r++)
                Assert.Equal(source.Rows[r].ItemArray, target.Rows[r].ItemArray);
        }

        [Fact]
        public void ExcelExportOfAnUnnamedTableKeepsNumbersAsNumbers()
        {
            var source = NewTable(typeof(int));
            // With an empty table name, the QTY cell must still be written as a number, not text.
            source.TableName = "";
            source.Rows.Add("A", 12, true, new DateTime(2024, 1, 2));
            string path = Export(source, "unnamed.xls", ExportFileType.Excel);

            using (var stream = File.OpenRead(path))
            {
                // Row 0 of the sheet holds the titles, so row 1, cell 1 is the QTY of the first
                // data row.
                var cell = new HSSFWorkbook(stream).GetSheetAt(0).GetRow(1).GetCell(1);
                Assert.Equal(CellType.Numeric, cell.CellType);
                Assert.Equal(12d, cell.NumericCellValue);
            }
        }

        [Fact]
        public void CsvExportIsReadBackWithTheSameSeparator()
        {
            var source = NewTable(typeof(int));
            source.Rows.Add("A", 3, true, new DateTime(2024, 1, 2, 3, 4, 5));
            // A tab replaces the default separator, so the importer must be given the same
            // separator to split the fields.
            var exporter = new DataTableExporter(source) { CsvSeparator = '\t' };
            string path = Path.Combine(_dir, "items.csv");
            Assert.True(exporter.Export(path, ExportFileType.CSV));

            var target = NewTable(typeof(int));
            // Copying the exporter's CsvEncoding makes the importer decode the bytes as they were
            // written.
            var importer = new DataTableImporter(target) { IncludeTitle = true, CsvSeparator = '\t', CsvEncoding = exporter.CsvEncoding };
            Assert.True(importer.Import(path, ImportFileType.CSV));

            Assert.Single(target.Rows);
            Assert.Equal(source.Rows[0].ItemArray, target.Rows[0].ItemArray);
        }

        [Fact]
        public void CsvExportQuotesAFieldThatHoldsTheSeparatorOrAQuote()
        {
            var source = NewTable(typeof(int));
            // The expected lines show ';' as the default separator, so this field must be quoted.
            source.Rows.Add("M8;M10", 3, true, new DateTime(2024, 1, 2));
            source.Rows.Add("6\" nail", 4, false, new DateTime(2024, 1, 2));
            string path = Export(source, "quoted.csv", ExportFileType.CSV);

            // lines[0] is the title row, so the data rows start at lines[1].
            string[] lines = File.ReadAllLines(path, new DataTableExporter(source).CsvEncoding);
            Assert.StartsWith("\"M8;M10\";3;", lines[1]);
            // The inner quote is doubled and the whole field wrapped: 6" nail becomes "6"" nail".
            Assert.StartsWith("\"6\"\" nail\";4;", lines[2]);
        }

        [Fact]
        public void SheetWithOnlyTheTitleRowIsRefused()
        {
            string path = Export(NewTable(typeof(int)), "empty.xls", ExportFileType.Excel);

            var importer = new DataTableImporter(NewTable(typeof(int))) { IncludeTitle = true };
            // A sheet with no data rows throws instead of returning false.
            Assert.Throws<NoNullAllowedException>(() => importer.Import(path, ImportFileType.Excel));
        }

        [Fact]
        public void ValueThatDoesNotFitItsColumnLeavesTheTargetUnchanged()
        {
            // QTY is exported as text so that "five" can reach an int column on import.
            var source = NewTable(typeof(string));
            source.Rows.Add("A", "5", true, DateTime.Today);
            source.Rows.Add("B", "five", true, DateTime.Today);
            string path = Export(source, "bad.xls", ExportFileType.Excel);

            var target = NewTable(typeof(int));
            var importer = new DataTableImporter(target) { IncludeTitle = true };
            // The first row ("5") would convert, yet the target stays empty, so a failing row adds
            // no rows at all.
            Assert.ThrowsAny<ArgumentException>(() => importer.Import(path, ImportFileType.Excel));
            Assert.Empty(target.Rows);
        }

        [Fact]
        public void MappedImportFillsOnlyTheMappedColumns()
        {
            var source = NewTable(typeof(int));
            source.Rows.Add("A", 7, true, new DateTime(2024, 1, 2));
            string path = Export(source, "mapped.xls", ExportFileType.Excel);

            var target = new DataTable("T");
            target.Columns.Add("COUNT", typeof(int));
            target.Columns.Add("TITLE", typeof(string));
            var importer = new DataTableImporter(target) { IncludeTitle = true, ImportType = ImportColumnType.ByMapping };
            // The keys are file column indexes: column 1 (QTY) fills COUNT and column 0 (NAME)
            // fills TITLE, in the reverse order of the target's columns.
            importer.MappingColumns[1] = target.Columns["COUNT"];
            importer.MappingColumns[0] = target.Columns["TITLE"];
            Assert.True(importer.Import(path, ImportFileType.Excel));

            // The boxed value must be an int 7; a double 7 would not be equal.
            Assert.Equal(7, target.Rows[0]["COUNT"]);
            Assert.Equal("A", target.Rows[0]["TITLE"]);
        }
    }
}
