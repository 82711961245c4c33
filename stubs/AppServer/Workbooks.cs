// Part of the application server stand-in (see Program.cs): the exports, answered with the bytes of an
// Excel workbook (.xls, made with NPOI) of the table the client sends, or of a query's result, which
// has no rows here. The server's report templates are not here: a filled template is the same workbook
// from the given sheet, start row and column.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace Dorsavo.Stubs.AppServer
{
    partial class AppServices
    {
        /// <summary>A header row of the columns' captions at startRow, then the rows; the columns are
        /// those named (all when none are), from startColumn on.</summary>
        static byte[] Workbook(DataTable table, string sheetName, int sheetIndex, int startRow, int startColumn, IList<string> columns)
        {
            var book = new HSSFWorkbook();
            ISheet sheet = null;
            for (int i = 0; i <= sheetIndex; i++)
                sheet = book.CreateSheet(i == sheetIndex && !string.IsNullOrEmpty(sheetName) ? WorkbookUtil.CreateSafeSheetName(sheetName) : "Sheet" + (i + 1));
            IList<string> names = columns != null && columns.Count > 0 ? columns : table.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToList();
            IRow header = sheet.CreateRow(startRow);
            for (int c = 0; c < names.Count; c++)
                header.CreateCell(startColumn + c).SetCellValue(table.Columns[names[c]].Caption);
            for (int r = 0; r < table.Rows.Count; r++)
            {
                IRow row = sheet.CreateRow(startRow + 1 + r);
                for (int c = 0; c < names.Count; c++)
                    row.CreateCell(startColumn + c).SetCellValue(Convert.ToString(table.Rows[r][names[c]]));
            }
            using (var stream = new MemoryStream())
            {
                book.Write(stream);
                return stream.ToArray();
            }
        }
    }
}
