/*
 * Reads an .xls sheet through NPOI, or a separator-delimited text file, into a staging copy of
 * DataTable's schema. The staged rows are merged into DataTable only when at least one row was
 * read. When ImportType is Sequence, columns are matched by position; otherwise they are matched
 * through MappingColumns, whose keys are zero-based file column indexes. For each source row,
 * RowImporting fires, then CellImporting for each mapped cell, then RowImported, all before the
 * row joins the staging table. Handlers can therefore set defaults, convert values, or abort the
 * import by throwing. ImportCellEventArgs carries the column, row and file column index to
 * CellImporting handlers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows.Forms;
using System.Text;

using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace Dorsavo.Business
{
    /// <summary>
    /// DataTable导入器。
    /// </summary>
    public class DataTableImporter
    {
        /// <summary>
        /// 构造函数。
        /// </summary>
        /// <param name="dataTable">数据表对象。</param>
        public DataTableImporter(DataTable dataTable)
        {
            DataTable = dataTable;
            MappingColumns = new Dictionary<int, DataColumn>();
            // CSV text is decoded with Microsoft.Scripting's StringUtils.DefaultEncoding unless
            // changed. The semicolon separator matches the exporter's default.
            CsvEncoding = Microsoft.Scripting.Utils.StringUtils.DefaultEncoding;
            CsvSeparator = ';';
        }

        /// <summary>
        /// 获取要导入的数据表。
        /// </summary>
        public DataTable DataTable { get; private set; }

        /// <summary>
        /// 获取或设置是否包含标题（不设置时自动判断）。
        /// </summary>
        public bool IncludeTitle { get; set; }

        /// <summary>
        /// 获取或设置字段映射类型（默认自动顺序映射）。
        /// </summary>
        public ImportColumnType ImportType { get; set; }

        /// <summary>
        /// 获取字段映射列集合（导入文件列的顺序与列的Key对应）。
        /// </summary>
        public Dictionary<int, DataColumn> MappingColumns { get; private set; }

        /// <summary>
        /// 获取或设置导入的Excel工作表名称。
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
        /// 导入行数据前触发的事件（例如可以额外修改行数据）。
        /// </summary>
        public event Action<DataRow> RowImporting;
        /// <summary>
        /// 导入行数据前触发的事件。
        /// </summary>
        /// <param name="row">行。</param>
        protected virtual void OnRowImporting(DataRow row)
        {
            // Raised on a fresh row before any cell is set, so values a handler writes here can be
            // overwritten by mapped cells.
            if (RowImporting != null)
            {
                RowImporting(row);
            }
        }

        /// <summary>
        /// 导入单元格数据前触发的事件（例如可以修改显示内容）。
        /// </summary>
        public event EventHandler<ImportCellEventArgs> CellImporting;
        /// <summary>
        /// 导入单元格数据前触发的事件。
        /// </summary>
        /// <param name="col">列。</param>
        /// <param name="row">行。</param>
        /// <param name="index">列的顺序。</param>
        /// <param name="value">导入数据。</param>
        protected virtual void OnCellImporting(DataColumn col, DataRow row, int index, ref object value)
        {
            // Lets handlers replace a cell's value, for example converting text to the column's
            // type, before it is stored in the row.
            if (CellImporting != null)
            {
                var e = new ImportCellEventArgs(col, row, index);
                e.Value = value;

                CellImporting(this, e);

                value = e.Value;
            }
        }

        /// <summary>
        /// 导入行数据后触发的事件（一般用户导入行数据验证）。
        /// </summary>
        public event Action<DataRow> RowImported;
        /// <summary>
        /// 导入行数据后触发的事件。
        /// </summary>
        /// <param name="row">行。</param>
        protected virtual void OnRowImported(DataRow row)
        {
            // Raised after all mapped cells are set but before the row joins the staging table. A
            // handler that throws stops the whole import and leaves DataTable unchanged.
            if (RowImported != null)
            {
                RowImported(row);
            }
        }

        /// <summary>
        /// 弹出文件打开对话框导入数据。
        /// </summary>
        /// <returns>导入成功返回true，导入失败返回false。</returns>
        public bool Import()
        {
            using (OpenFileDialog dlgOpenFile = new OpenFileDialog())
            {
                dlgOpenFile.AddExtension = true;
                dlgOpenFile.AutoUpgradeEnabled = true;
                dlgOpenFile.CheckFileExists = true;
                dlgOpenFile.CheckPathExists = true;
                dlgOpenFile.DefaultExt = ".xls";
                dlgOpenFile.Filter = "EXCEL 文件(*.xls)|*.xls|CSV 文件(*.csv)|*.csv";
                dlgOpenFile.Multiselect = false;
                dlgOpenFile.Title = "导入数据文件";
                dlgOpenFile.ValidateNames = true;
                if (dlgOpenFile.ShowDialog() == DialogResult.OK)
                {
                    var fileType = ImportFileType.Excel;
                    // As in the exporter, only a .csv extension, in any case, selects CSV; every
                    // other file is read as Excel.
                    if (Path.GetExtension(dlgOpenFile.FileName).ToUpper() == ".CSV")
                    {
                        fileType = ImportFileType.CSV;
                    }

                    return Import(dlgOpenFile.FileName, fileType);
                }
            }

            return false;
        }

        /// <summary>
        /// 导入数据。
        /// </summary>
        /// <param name="filePath">文件路径。</param>
        /// <param name="fileType">文件类型。</param>
        /// <returns>导入成功返回true，导入失败返回false。</returns>
        public bool Import(string filePath, ImportFileType fileType)
        {
            // Any type other than Excel is read as CSV.
            if (fileType == ImportFileType.Excel)
            {
                return ImportFromExcel(filePath);
            }
            else
            {
                return ImportFromCSV(filePath);
            }
        }

        /// <summary>
        /// 从Excel工作簿中导入数据。
        /// </summary>
        /// <param name="filePath">文件路径。</param>
        /// <returns>导入成功返回true，导入失败返回false。</returns>
        private bool ImportFromExcel(string filePath)
        {
            HSSFWorkbook hssfWorkbook;

            // 打开Excel
            using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                // The whole workbook is loaded into memory, so the file stream can be closed right
                // after.
                hssfWorkbook = new HSSFWorkbook(stream);
            }

            // 打开工作表
            ISheet sheet;

            if (string.IsNullOrWhiteSpace(SheetName))
            {
                // A blank SheetName picks the first sheet; otherwise the sheet is looked up by
                // name.
                sheet = hssfWorkbook.GetSheetAt(0);
            }
            else
            {
                sheet = hssfWorkbook.GetSheet(SheetName);
            }

            // 获取记录数
            int rowCount = sheet.LastRowNum;
            // LastRowNum is the zero-based index of the last row, so this check rejects any sheet
            // with no rows past row 0. The read loop below includes rowCount itself.
            if (rowCount == 0)
            {
                throw new NoNullAllowedException("没有可导入的数据行！");
            }

            // 默认标题行
            int titleRowCount = 0;

            // 是否包含标题行
            if (IncludeTitle)
            {
                // Only a true IncludeTitle skips row 0. When it is false, row 0 is imported as
                // data.
                titleRowCount++;
            }

            // 复制结构
            DataTable dataTable = DataTable.Clone();
            // Rows are staged in a schema copy and merged at the end, so a failure midway leaves
            // DataTable unchanged.
            dataTable.Rows.Clear();

            // 建立列名称映射
            var mapping = new Dictionary<int, DataColumn>();

            if (ImportType == ImportColumnType.Sequence)
            {
                // Positional mapping pairs file column i with table column i from 0 upward. It is
                // bounded by row 0's LastCellNum and stops once the table's columns run out.
                int cellCount = sheet.GetRow(0).LastCellNum;
                for (int i = 0; i <= cellCount; i++)
                {
                    if (i == dataTable.Columns.Count)
                    {
                        break;
                    }

                    mapping.Add(i, dataTable.Columns[i]);
                }
            }
            else
            {
                foreach (KeyValuePair<int, DataColumn> kvp in MappingColumns)
                {
                    // MappingColumns may hold DataTable's own columns. Each one is looked up by
                    // name in the copy, because the staged row must be filled through the copy's
                    // columns.
                    mapping[kvp.Key] = dataTable.Columns[kvp.Value.ColumnName];
                }
            }

            // 读取行数据
            for (int i = titleRowCount; i <= rowCount; i++)
            {
                IRow row = sheet.GetRow(i);

                // Rows absent from the sheet come back null and are skipped rather than becoming
                // empty records.
                if (row != null)
                {
                    DataRow drow = dataTable.NewRow();

                    OnRowImporting(drow);

                    // 读取单元格
                    foreach (var kvp in mapping)
                    {
                        ICell cell = row.GetCell(kvp.Key);

                        // A missing cell is skipped, so that field keeps the new row's default
                        // value for the column.
                        if (cell != null)
                        {
                            object value = GetCellValue(cell);
                            OnCellImporting(kvp.Value, drow, kvp.Key, ref value);
                            // The value must fit the column's type; a value the row cannot store
                            // throws out of the import.
                            drow[kvp.Value] = value;
                        }
                    }

                    OnRowImported(drow);

                    dataTable.Rows.Add(drow);
                }
            }

            if (dataTable.Rows.Count > 0)
            {
                // With preserveChanges false, incoming rows are added. Where DataTable has a
                // primary key, they overwrite the matching rows instead.
                DataTable.Merge(dataTable, false);
                return true;
            }

            // When nothing was read, DataTable is left as it was and false is returned.
            return false;
        }

        /// <summary>
        /// 获取单元格数据。
        /// </summary>
        /// <param name="cell">单元格。</param>
        /// <returns>返回数字、日期或字符串。</returns>
        private object GetCellValue(ICell cell)
        {
            // Date-formatted numeric cells become DateTime and other numeric cells become double.
            // Error cells return their error code, and blank or formula cells fall back to the
            // cell's ToString text.
            switch (cell.CellType)
            {
                case CellType.Numeric:
                    if (DateUtil.IsCellDateFormatted(cell))
                    {
                        return cell.DateCellValue;
                    }

                    return cell.NumericCellValue;

                case CellType.String:
                    return cell.StringCellValue;

                case CellType.Boolean:
                    return cell.BooleanCellValue;

                case CellType.Error:
                    return cell.ErrorCellValue;

                default:
                    return cell.ToString();
            }
        }

        /// <summary>
        /// 从CSV文件中导入数据。
        /// </summary>
        /// <param name="filePath">文件路径。</param>
        /// <returns>导入成功返回true，导入失败返回false。</returns>
        private bool ImportFromCSV(string filePath)
        {
            using (StreamReader sr = new StreamReader(filePath, CsvEncoding))
            {
                // 默认标题行
                string line = sr.ReadLine();
                // An empty file throws. Otherwise this first line sizes the positional mapping and
                // is then either skipped as a title or parsed as data.
                if (line == null)
                {
                    throw new NoNullAllowedException("没有可导入的数据行！");
                }

                // 复制结构
                DataTable newTable = DataTable.Clone();
                newTable.Rows.Clear();

                // 建立列名称映射
                var mapping = new Dictionary<int, DataColumn>();

                if (ImportType == ImportColumnType.Sequence)
                {
                    // The first line's field count bounds the positional mapping: a first line
                    // a;b;c maps file columns 0 to 2 if the table has at least three columns.
                    int cellCount = line.Split(CsvSeparator).Length;
                    for (int i = 0; i < cellCount; i++)
                    {
                        if (i == newTable.Columns.Count)
                        {
                            break;
                        }

                        mapping.Add(i, newTable.Columns[i]);
                    }
                }
                else
                {
                    foreach (KeyValuePair<int, DataColumn> kvp in MappingColumns)
                    {
                        mapping[kvp.Key] = newTable.Columns[kvp.Value.ColumnName];
                    }
                }

                // 是否包含标题行
                if (IncludeTitle)
                {
                    // Reading the next line here drops the first line as a title. When
                    // IncludeTitle is false, the loop starts on the first line itself.
                    line = sr.ReadLine();
                }

                while (line != null)
                {
                    // Each line is cut at every separator character, and quote characters stay in
                    // the field text. A line with fewer fields than a mapped index makes
                    // cells[kvp.Key] throw.
                    var cells = line.Split(CsvSeparator);

                    DataRow drow = newTable.NewRow();

                    OnRowImporting(drow);

                    // 读取单元格
                    foreach (var kvp in mapping)
                    {
                        // Fields are passed on as strings, so CellImporting handlers see the raw
                        // text before it is stored.
                        object value = cells[kvp.Key];
                        OnCellImporting(kvp.Value, drow, kvp.Key, ref value);
                        drow[kvp.Value] = value;
                    }

                    OnRowImported(drow);

                    newTable.Rows.Add(drow);

                    line = sr.ReadLine();
                }

                if (newTable.Rows.Count > 0)
                {
                    // This is the same merge as the Excel path. A file holding only a title line
                    // leaves DataTable unchanged and returns false.
                    DataTable.Merge(newTable, false);
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// 导入单元格事件参数。
    /// </summary>
    public class ImportCellEventArgs : EventArgs
    {
        /// <summary>
        /// 构造函数。
        /// </summary>
        /// <param name="col">列。</param>
        /// <param name="row">行。</param>
        /// <param name="index">列的顺序。</param>
        public ImportCellEventArgs(DataColumn col, DataRow row, int index)
        {
            // Index here is the zero-based file column index from the mapping, unlike the
            // exporter's 1-based position.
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
        /// 导入数据。
        /// </summary>
        public object Value { get; set; }
    }
}
