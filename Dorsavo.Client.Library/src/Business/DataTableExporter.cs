/*
 * Writes the rows of a DataTable either to an .xls workbook through NPOI or to a
 * separator-delimited text file. The target is chosen by a save dialog or by an explicit path and
 * type. The dialog and path overloads converge on Export(path, type, count), which resolves the
 * column set from ExportType and ExportColumns and hands it to the Excel or CSV writer. Both
 * writers pass each caption and value through GetTitleValue and GetFieldValue, which raise
 * TitleExporting and CellExporting so handlers can replace the text or value before it is written.
 * A negative count means all rows and also forces the title row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows.Forms;
using System.Text;

using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

using Dorsavo.Utils;

namespace Dorsavo.Business
{
    /// <summary>
    /// DataTable导出器。
    /// </summary>
    public class DataTableExporter
    {
        /// <summary>
        /// 构造函数。
        /// </summary>
        /// <param name="dataTable">数据表对象。</param>
        public DataTableExporter(DataTable dataTable)
        {
            DataTable = dataTable;
            ExportColumns = new List<DataColumn>();
            // The encoding and the semicolon separator can be changed before exporting, and they
            // apply only to CSV output.
            CsvEncoding = StringUtils.DefaultEncoding;
            CsvSeparator = ';';
        }

        /// <summary>
        /// 获取要导出的数据表。
        /// </summary>
        public DataTable DataTable { get; private set; }

        /// <summary>
        /// 获取或设置是否包含标题。
        /// </summary>
        public bool IncludeTitle { get; set; }

        /// <summary>
        /// 获取或设置导出列的类型（默认导出全部列）。
        /// </summary>
        public ExportColumnType ExportType { get; set; }

        /// <summary>
        /// 获取导出（或排除）的列集合。
        /// </summary>
        public List<DataColumn> ExportColumns { get; private set; }

        /// <summary>
        /// 获取或设置导出的Excel工作表名称。
        /// </summary>
        public string SheetName { get; set; }

        /// <summary>
        /// 获取或设置CSV文件的文本编码。
        /// </summary>
        public Encoding CsvEncoding { get; set; }

        /// <summary>
        /// 获取或设置CSV文件的分隔符。
        /// </summary>
        public char CsvSeparator { get; set; }

        /// <summary>
        /// 导出标题前触发的事件（例如可以修改标题文本）。
        /// </summary>
        public event EventHandler<ExportTitleEventArgs> TitleExporting;
        /// <summary>
        /// 导出标题前触发的事件。
        /// </summary>
        /// <param name="col">列。</param>
        /// <param name="index">列的顺序。</param>
        /// <param name="title">标题文本。</param>
        protected virtual void OnTitleExporting(DataColumn col, int index, ref string title)
        {
            // Without subscribers the caption is kept as it is. With subscribers, whatever the
            // last handler left in e.Title is written back through the ref parameter.
            if (TitleExporting != null)
            {
                var e = new ExportTitleEventArgs(col, index);
                e.Title = title;

                TitleExporting(this, e);

                title = e.Title;
            }
        }

        /// <summary>
        /// 导出单元格数据前触发的事件（例如可以修改显示内容）。
        /// </summary>
        public event EventHandler<ExportCellEventArgs> CellExporting;
        /// <summary>
        /// 导出单元格数据前触发的事件。
        /// </summary>
        /// <param name="col">列。</param>
        /// <param name="row">行。</param>
        /// <param name="index">列的顺序。</param>
        /// <param name="value">导出数据。</param>
        protected virtual void OnCellExporting(DataColumn col, DataRow row, int index, ref object value)
        {
            // Handlers may also change the value's type, and that type decides the Excel cell type
            // chosen in SetCellValue.
            if (CellExporting != null)
            {
                var e = new ExportCellEventArgs(col, row, index);
                e.Value = value;

                CellExporting(this, e);

                value = e.Value;
            }
        }

        /// <summary>
        /// 弹出文件保存对话框导出全部数据。
        /// </summary>
        /// <returns>导出成功返回true，导出失败返回false。</returns>
        public bool Export()
        {
            // -1 stands for all rows. Being negative, it also makes both writers emit the title
            // row regardless of IncludeTitle.
            return Export(-1);
        }

        /// <summary>
        /// 弹出文件保存对话框导出数据。
        /// </summary>
        /// <param name="exportCount">导出的记录数（小于0时导出全部）。</param>
        /// <returns>导出成功返回true，导出失败返回false。</returns>
        public bool Export(int exportCount)
        {
            using (SaveFileDialog dlgSaveFile = new SaveFileDialog())
            {
                dlgSaveFile.AddExtension = true;
                dlgSaveFile.AutoUpgradeEnabled = true;
                dlgSaveFile.CheckPathExists = true;
                dlgSaveFile.DefaultExt = ".xls";
                dlgSaveFile.Filter = "EXCEL 文件(*.xls)|*.xls|CSV 文件(*.csv)|*.csv";
                dlgSaveFile.OverwritePrompt = true;
                dlgSaveFile.Title = "导出数据到文件";
                dlgSaveFile.ValidateNames = true;
                // Cancelling the dialog skips the export and falls through to return false.
                if (dlgSaveFile.ShowDialog() == DialogResult.OK)
                {
                    var fileType = ExportFileType.Excel;
                    // The extension is compared upper-cased, so report.csv and REPORT.CSV both go
                    // to CSV. Every other extension, including .xls, goes to Excel.
                    if (Path.GetExtension(dlgSaveFile.FileName).ToUpper() == ".CSV")
                    {
                        fileType = ExportFileType.CSV;
                    }

                    return Export(dlgSaveFile.FileName, fileType, exportCount);
                }
            }

            return false;
        }

        /// <summary>
        /// 导出全部数据。
        /// </summary>
        /// <param name="filePath">文件路径。</param>
        /// <param name="fileType">文件类型。</param>
        /// <returns>导出成功返回true，导出失败返回false。</returns>
        public bool Export(string filePath, ExportFileType fileType)
        {
            return Export(filePath, fileType, -1);
        }

        /// <summary>
        /// 导出数据。
        /// </summary>
        /// <param name="filePath">文件路径。</param>
        /// <param name="fileType">文件类型。</param>
        /// <param name="exportCount">导出的记录数（小于0时导出全部）。</param>
        /// <returns>导出成功返回true，导出失败返回false。</returns>
        public bool Export(string filePath, ExportFileType fileType, int exportCount)
        {
            IList columns = GetExportColumns();
            // An empty column set throws NoNullAllowedException instead of returning false;
            // neither writer returns false on its own.
            if (columns.Count == 0)
            {
                throw new NoNullAllowedException("没有可导出的数据列！");
            }

            // Any file type other than Excel is written as CSV.
            if (fileType == ExportFileType.Excel)
            {
                return ExportToExcel(columns, filePath, exportCount);
            }
            else
            {
                return ExportToCSV(columns, filePath, exportCount);
            }
        }

        /// <summary>
        /// 获取要导出的列。
        /// </summary>
        /// <returns>返回列集合。</returns>
        private IList GetExportColumns()
        {
            // All returns a fresh array of the table's columns in table order.
            if (ExportType == ExportColumnType.All)
            {
                DataColumn[] allColumns = new DataColumn[DataTable.Columns.Count];
                DataTable.Columns.CopyTo(allColumns, 0);
                return allColumns;
            }

            // Include uses ExportColumns in the order it was filled, so columns can be reordered.
            // Each column must belong to DataTable, because GetFieldValue reads row[col] by
            // column.
            if (ExportType == ExportColumnType.Include)
            {
                return ExportColumns;
            }

            // 排除指定的列
            var columns = new List<DataColumn>();
            // Any other ExportType excludes the listed columns and keeps table order: with columns
            // A, B, C and ExportColumns holding B, the result is A, C.
            foreach (DataColumn col in DataTable.Columns)
            {
                if (!ExportColumns.Contains(col))
                {
                    columns.Add(col);
                }
            }

            return columns;
        }

        /// <summary>
        /// 导出数据到Excel工作簿。
        /// </summary>
        /// <param name="columns">导出的列。</param>
        /// <param name="filePath">文件路径。</param>
        /// <param name="exportCount">导出的记录数。</param>
        /// <returns>导出成功返回true。</returns>
        private bool ExportToExcel(IList columns, string filePath, int exportCount)
        {
            HSSFWorkbook hssfWorkbook = new HSSFWorkbook();

            // 创建工作表
            string sheetName = SheetName;
            // The sheet name falls back from SheetName to the table name, and then to NPOI's
            // default name when both are empty.
            if (string.IsNullOrWhiteSpace(sheetName))
            {
                sheetName = DataTable.TableName;
            }

            ISheet sheet = string.IsNullOrEmpty(sheetName) ? hssfWorkbook.CreateSheet() : hssfWorkbook.CreateSheet(sheetName);

            int rowIndex = 0;
            int cellIndex = 0;

            // 写入标题行
            if (exportCount < 0 || IncludeTitle)
            {
                // The title row is written when all rows are exported or when IncludeTitle is set.
                // Export() always gets a title, while Export(10) gets one only with IncludeTitle
                // true.
                IRow titleRow = sheet.CreateRow(rowIndex++);
                cellIndex = 0;
                foreach (DataColumn col in columns)
                {
                    // cellIndex is incremented before GetTitleValue runs, so handlers see 1-based
                    // positions: the first exported column gets 1, the second gets 2.
                    ICell cell = titleRow.CreateCell(cellIndex++);
                    string title = GetTitleValue(col, cellIndex);
                    SetCellValue(cell, title);
                }
            }

            if (exportCount < 0)
            {
                // From here a negative count means no limit. A count of 0 writes no data rows,
                // leaving at most the title row.
                exportCount = int.MaxValue;
            }

            // 写入行数据
            if (exportCount > 0)
            {
                int count = 0;
                foreach (DataRow drow in DataTable.Rows)
                {
                    IRow row = sheet.CreateRow(rowIndex++);
                    cellIndex = 0;
                    foreach (DataColumn col in columns)
                    {
                        ICell cell = row.CreateCell(cellIndex++);
                        // CellExporting receives the same 1-based position as the title handlers.
                        object value = GetFieldValue(col, drow, cellIndex);
                        SetCellValue(cell, value);
                    }

                    count++;
                    // Stops after exactly exportCount rows: with 5 rows and exportCount 2, only
                    // rows 0 and 1 are written.
                    if (count == exportCount)
                    {
                        break;
                    }
                }
            }

            // 自动调整列宽
            for (int i = 0; i < columns.Count; i++)
            {
                // Widths are fitted only over the exported columns, indexes 0 to columns.Count -
                // 1, after every row is in place so the data cells count.
                sheet.AutoSizeColumn(i);
            }

            // 保存文件
            using (FileStream stream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            {
                // The file is opened only after the workbook is fully built, and FileMode.Create
                // replaces any existing file. An exception while building therefore leaves an
                // existing file untouched.
                hssfWorkbook.Write(stream);
            }

            return true;
        }

        /// <summary>
        /// 设置单元格数据。
        /// </summary>
        /// <param name="cell">单元格。</param>
        /// <param name="value">数据。</param>
        private static void SetCellValue(ICell cell, object value)
        {
            // Null and DBNull both become blank cells.
            if (value == null || value == DBNull.Value)
            {
                cell.SetCellType(CellType.Blank);
                cell.SetCellValue("");
                return;
            }

            if (value is bool)
            {
                cell.SetCellType(CellType.Boolean);
                cell.SetCellValue((bool)value);
                return;
            }

            if (value is DateTime)
            {
                cell.SetCellType(CellType.String);
                // Dates are stored as text formatted by DateUtils.DateTimeToStr, not as Excel date
                // numbers.
                cell.SetCellValue(DateUtils.DateTimeToStr((DateTime)value));
                return;
            }

            // Only these five numeric types become numeric cells, converted to double. Short, byte
            // and other numeric types fall through to text.
            if (value is double || value is float || value is decimal || value is int || value is long)
            {
                cell.SetCellType(CellType.Numeric);
                cell.SetCellValue(Convert.ToDouble(value));
                return;
            }

            cell.SetCellType(CellType.String);
            // Strings and every remaining type are stored as their ToString text.
            cell.SetCellValue(value.ToString());
        }

        /// <summary>
        /// 导出数据到CSV文件。
        /// </summary>
        /// <param name="columns">导出的列。</param>
        /// <param name="filePath">文件路径。</param>
        /// <param name="exportCount">导出的记录数。</param>
        /// <returns>导出成功返回true。</returns>
        private bool ExportToCSV(IList columns, string filePath, int exportCount)
        {
            // The StreamWriter disposes the FileStream it wraps, and FileMode.Create replaces any
            // existing file before anything is written.
            using (StreamWriter sw = new StreamWriter(new FileStream(filePath, FileMode.Create, FileAccess.Write), CsvEncoding))
            {
                // 写入标题行
                if (exportCount < 0 || IncludeTitle)
                {
                    int cellIndex = 0;
                    foreach (DataColumn col in columns)
                    {
                        // The separator goes before every field except the first. After the
                        // increment, cellIndex is the 1-based position handed to the events.
                        if (cellIndex++ > 0)
                        {
                            sw.Write(CsvSeparator);
                        }

                        string title = GetTitleValue(col, cellIndex);
                        sw.Write(ToCsvField(title));
                    }

                    // The title line gets its line break only when data rows exist, because each
                    // data row writes its break before itself, never after.
                    if (DataTable.Rows.Count > 0)
                    {
                        sw.WriteLine();
                    }
                }

                if (exportCount < 0)
                {
                    exportCount = int.MaxValue;
                }

                // 写入行数据
                if (exportCount > 0)
                {
                    for (int i = 0; i < DataTable.Rows.Count; i++)
                    {
                        // Breaks go only between rows, so the file has no trailing line break: two
                        // rows give row one, a break, then row two.
                        if (i > 0)
                        {
                            sw.WriteLine();
                        }

                        int cellIndex = 0;
                        foreach (DataColumn col in columns)
                        {
                            if (cellIndex++ > 0)
                            {
                                sw.Write(CsvSeparator);
                            }

                            object value = GetFieldValue(col, DataTable.Rows[i], cellIndex);
                            // Values are written as their text form. DBNull writes as empty text.
                            sw.Write(ToCsvField(value));
                        }

                        // At this point i + 1 rows have been written, so exportCount 3 ends the
                        // loop after rows 0, 1 and 2.
                        if (i + 1 == exportCount)
                        {
                            break;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// A field holding the separator, a quote or a line break is quoted, with its quotes
        /// doubled, so that it stays one field; any other field is written as it is.
        /// </summary>
        private string ToCsvField(object value)
        {
            // Convert.ToString gives an empty string for null and formats numbers and dates with
            // the current culture. With separator ';', the value a;"b" becomes "a;""b""" in the
            // file.
            string text = Convert.ToString(value);
            if (text.IndexOfAny(new char[] { CsvSeparator, '"', '\r', '\n' }) < 0) return text;
            return "\"" + text.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// 获取列的标题文本。
        /// </summary>
        /// <param name="col">列。</param>
        /// <param name="index">列的顺序。</param>
        /// <returns>返回标题文本。</returns>
        private string GetTitleValue(DataColumn col, int index)
        {
            // Starts from the column's Caption and lets TitleExporting handlers replace it.
            string title = col.Caption;
            OnTitleExporting(col, index, ref title);
            return title;
        }

        /// <summary>
        /// 获取字段数据。
        /// </summary>
        /// <param name="col">列。</param>
        /// <param name="row">行。</param>
        /// <param name="index">列的顺序。</param>
        /// <returns>返回字段数据。</returns>
        private object GetFieldValue(DataColumn col, DataRow row, int index)
        {
            // The value is read by DataColumn, so the column must belong to the row's table.
            // CellExporting handlers may then replace it.
            object value = row[col];
            OnCellExporting(col, row, index, ref value);
            return value;
        }
    }

    /// <summary>
    /// 导出标题事件参数。
    /// </summary>
    public class ExportTitleEventArgs : EventArgs
    {
        /// <summary>
        /// 构造函数。
        /// </summary>
        /// <param name="col">列。</param>
        /// <param name="index">列的顺序。</param>
        public ExportTitleEventArgs(DataColumn col, int index)
        {
            // Index is the 1-based position the exporter passes, counted among the exported
            // columns, not among the table's columns.
            Column = col;
            Index = index;
        }

        /// <summary>
        /// 列。
        /// </summary>
        public DataColumn Column { get; private set; }

        /// <summary>
        /// 列的顺序。
        /// </summary>
        public int Index { get; private set; }

        /// <summary>
        /// 标题文本。
        /// </summary>
        public string Title { get; set; }
    }

    /// <summary>
    /// 导出单元格事件参数。
    /// </summary>
    public class ExportCellEventArgs : EventArgs
    {
        /// <summary>
        /// 构造函数。
        /// </summary>
        /// <param name="col">列。</param>
        /// <param name="row">行。</param>
        /// <param name="index">列的顺序。</param>
        public ExportCellEventArgs(DataColumn col, DataRow row, int index)
        {
            // Column, DataRow and Index are read-only to handlers. Only Value is settable, and it
            // is read back after the event.
            Column = col;
            DataRow = row;
            Index = index;
        }

        /// <summary>
        /// 列。
        /// </summary>
        public DataColumn Column { get; private set; }

        /// <summary>
        /// 行。
        /// </summary>
        public DataRow DataRow { get; private set; }

        /// <summary>
        /// 列的顺序。
        /// </summary>
        public int Index { get; private set; }

        /// <summary>
        /// 导出数据。
        /// </summary>
        public object Value { get; set; }
    }
}
