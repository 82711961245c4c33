/*
 * Lays out the rows of a WPF DataGrid whose ItemsSource is a DataView onto printable pages, then
 * shows them in a preview window or sends them to a PrintDialog. Each page is a Border holding a
 * four-row Grid: title, header labels, the data table and footer labels. PrepareBuild must run
 * first: it resets the shared counters _totalRowNum and _pageNo and computes _pageCount. After
 * that, each PreparePage call consumes the next batch of rows and advances those counters, and
 * SetMacroVariable reads them to fill bracketed macro names. Settings are exposed as
 * change-notifying properties and can be saved in a fixed field order by WriteToStream and
 * ReadFromStream, or stored through a service by id and user. The preview's adjust hooks copy the
 * columns into a template grid and feed the user's edits back into ColumnPrints and
 * AdjustColumnWidths.
 */
using Dorsavo.AppService;
using Dorsavo.Serializers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Dorsavo.Controls
{
    /// <summary>
    /// 数据表格打印输出器。
    /// </summary>
    public partial class DataGridPrinter : INotifyPropertyChanged, IDisposable
    {
        #region 字段

        /// <summary>
        /// 表格的缺省字体名。
        /// </summary>
        private static readonly string DefaultFontFamily = "宋体";
        /// <summary>
        /// 表格的缺省字体大小。
        /// </summary>
        private static readonly double DefaultFontSize = 12;
        /// <summary>
        /// 数据表格的缺省数据行高度。
        /// </summary>
        private static readonly double DefaultDataRowHeight = 21;
        /// <summary>
        /// 屏幕X分辨率。
        /// </summary>
        private static readonly double ScreenXDPI;
        /// <summary>
        /// 屏幕Y分辨率。
        /// </summary>
        private static readonly double ScreenYDPI;

        /// <summary>
        /// 页面尺寸。
        /// </summary>
        private Size _pageSize;
        /// <summary>
        /// 页边距。
        /// </summary>
        private Thickness _pageMargins;
        /// <summary>
        /// 字体。
        /// </summary>
        private FontFamily _fontFamily;
        /// <summary>
        /// 字号。
        /// </summary>
        private double _fontSize;
        /// <summary>
        /// 抬头高度。
        /// </summary>
        private double _titleHeight;
        /// <summary>
        /// 表头高度。
        /// </summary>
        private double _headerHeight;
        /// <summary>
        /// 网格线颜色。
        /// </summary>
        private SolidColorBrush _dataLineColor;
        /// <summary>
        /// 数据行的高度。
        /// </summary>
        private double _dataRowHeight;
        /// <summary>
        /// 是否填充空数据行。
        /// </summary>
        private bool _isFillEmptyRow;
        /// <summary>
        /// 数值列类型。
        /// </summary>
        private NumColumnType _numColumnType;
        /// <summary>
        /// 数据表格。
        /// </summary>
        private DataGrid _dataGrid;
        /// <summary>
        /// 列打印类型。
        /// </summary>
        private ColumnPrintType _columnType;
        /// <summary>
        /// 现有列同打印列的映射集合。
        /// </summary>
        private List<DataGridColumn> _columnPrints;
        /// <summary>
        /// 用户调整宽度的列集合。
        /// </summary>
        private Dictionary<DataGridColumn, double> _adjustColumnWidths;
        /// <summary>
        /// 底注高度。
        /// </summary>
        private double _footerHeight;

        /// <summary>
        /// 准备打印当前行数。
        /// </summary>
        private int _currentRowNum;
        /// <summary>
        /// 准备打印的总行数。
        /// </summary>
        private int _totalRowNum;
        /// <summary>
        /// 控制源的行总和。
        /// </summary>
        private int _totalRowCount;
        /// <summary>
        /// 当前页序号。
        /// </summary>
        private int _pageNo;
        /// <summary>
        /// 表格总页数。
        /// </summary>
        private int _pageCount;
        /// <summary>
        /// 是否正在后台输出。
        /// </summary>
        private bool _isPrinting;

        /// <summary>
        /// 预览窗口。
        /// </summary>
        private VisualPrintViewer _previewViewer;

        /// <summary>
        /// 系统打印设置对话框。
        /// </summary>
        private PrintDialog _printDialog = new PrintDialog();
        /// <summary>
        /// 纸张尺寸设置之前的临时尺寸。
        /// </summary>
        private Size _tempPageSize;
        /// <summary>
        /// 横向网格线条的宽度。
        /// </summary>
        private int _horizontalLine;
        /// <summary>
        /// 纵向网格线条的宽度。
        /// </summary>
        private int _verticalLine;
        #endregion

        #region 构造方法

        /// <summary>
        /// Reads the screen resolution once for the whole process; every millimetre/pixel
        /// conversion below, and so every default size set by Reset, depends on these two values.
        /// </summary>
        static DataGridPrinter()
        {
            // A Graphics object for a null window handle gives the desktop's DPI; it is disposed
            // as soon as both values are read.
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
            {
                ScreenXDPI = g.DpiX;
                ScreenYDPI = g.DpiY;
            }
        }

        /// <summary>
        /// 构造方法。
        /// </summary>
        public DataGridPrinter() : this(null) { }
        /// <summary>
        /// 构造方法。
        /// </summary>
        /// <param name="dataGrid">控制源表格。</param>
        public DataGridPrinter(DataGrid dataGrid)
        {
            // Version 1 is also the value WriteToStream always writes in front of the saved
            // settings.
            this.Version = 1;
            // Each label and settings object is constructed with this printer as its owner.
            this.Writermark = new TitleTextLabel(this);
            this.TitleBlock = new TitleTextLabel(this);
            this.DataTitleSetting = new TextBlockSetting(this);
            this.DataCellSetting = new TextBlockSetting(this);
            this.ColumnPrints = new List<DataGridColumn>();
            this.AdjustColumnWidths = new Dictionary<DataGridColumn, double>();
            this.HeaderBlocks = new GridTextLabelCollection(this);
            this.FooterBlocks = new GridTextLabelCollection(this);
            // The grid is assigned before Reset, and Reset never touches it.
            this.DataGrid = dataGrid;
            // Reset runs without raising ResetSetting, because no handler can be attached while
            // the constructor is still running.
            this.Reset(false);
        }
        /// <summary>
        /// 重置为原始值。
        /// </summary>
        /// <param name="isRaiseEvent"></param>
        internal void Reset(bool isRaiseEvent)
        {
            // The defaults are an A4 sheet (210 × 297 mm) with 10 mm margins, in screen pixels. At
            // 96 DPI these round up to 794 × 1123 px with 38 px margins.
            var w = MMToXPixel(210);
            var h = MMToYPixel(297);
            var x = MMToXPixel(10);
            var y = MMToYPixel(10);
            this.PageSize = new Size(w, h);
            this.PageMargins = new System.Windows.Thickness(x, y, x, y);
            this.FontFamily = new FontFamily(DefaultFontFamily);
            this.FontSize = DefaultFontSize;

            // The watermark text is prepared but stays collapsed, so PreparePage draws it only
            // after a caller makes it visible.
            this.Writermark.FontSize = 40D;
            this.Writermark.Text = "样本数据";
            this.Writermark.Visibility = System.Windows.Visibility.Collapsed;

            // A 10 mm title band, which is 38 px at 96 DPI.
            this.TitleHeight = MMToYPixel(10);
            this.TitleBlock.FontSize = 16;
            this.TitleBlock.Text = "无标题";
            this.TitleBlock.FontWeight = System.Windows.FontWeights.Bold;
            this.TitleBlock.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;

            this.DataTitleSetting.FontWeight = System.Windows.FontWeights.Bold;
            this.DataTitleSetting.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            this.DataTitleSetting.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            // Cell text that does not fit its column ends in an ellipsis at a word boundary.
            this.DataCellSetting.TextTrimming = System.Windows.TextTrimming.WordEllipsis;
            this.DataLineColor = new SolidColorBrush(Colors.Black);
            this.DataRowHeight = DefaultDataRowHeight;
            this.IsFillEmptyRow = true;
            this.NumColumnType = NumColumnType.None;
            // Only the print column list is cleared here; ColumnType, AdjustColumnWidths,
            // HeaderHeight and FooterHeight keep their current values.
            this.ColumnPrints.Clear();

            this.HeaderBlocks.Clear();
            this.FooterBlocks.Clear();

            // ResetSetting is raised only when the caller asks for it, after all defaults are in
            // place.
            if (isRaiseEvent)
                this.OnResetSetting(this);
        }

        /// <summary>
        /// 毫米转屏幕点。
        /// </summary>
        /// <param name="mm"></param>
        /// <returns></returns>
        public static double MMToXPixel(double mm)
        {
            // Dividing mm × 10 by 254 turns millimetres into inches (25.4 mm per inch); the result
            // is then scaled by the DPI and rounded up. At 96 DPI, 10 mm gives 37.8, which becomes
            // 38 px.
            return Math.Ceiling(mm * 10 * ScreenXDPI / 254);
        }
        /// <summary>
        /// 毫米转屏幕点。
        /// </summary>
        /// <param name="mm"></param>
        /// <returns></returns>
        public static double MMToYPixel(double mm)
        {
            // Same conversion as MMToXPixel, using the vertical DPI.
            return Math.Ceiling(mm * 10 * ScreenYDPI / 254);
        }
        /// <summary>
        /// 屏幕点转毫米。
        /// </summary>
        /// <param name="pixel"></param>
        /// <returns></returns>
        public static double XPixelToMM(double pixel)
        {
            // Inverse of MMToXPixel, rounded down. At 96 DPI, 38 px gives 9652 / 960 = 10.05,
            // which becomes 10 mm, so a millimetre value survives the round trip.
            return Math.Floor(pixel * 254 / (ScreenXDPI * 10));
        }
        /// <summary>
        /// 屏幕点转毫米。
        /// </summary>
        /// <param name="pixel"></param>
        /// <returns></returns>
        public static double YPixelToMM(double pixel)
        {
            // Inverse of MMToYPixel, rounded down the same way.
            return Math.Floor(pixel * 254 / (ScreenYDPI * 10));
        }
        #endregion

        #region 外部属性

        /// <summary>
        /// 页面尺寸。
        /// </summary>
        public Size PageSize
        {
            get { return this._pageSize; }
            set
            {
                // PropertyChanged is raised only when the value really changes; the other settable
                // properties follow the same pattern.
                if (this._pageSize != value)
                {
                    this._pageSize = value;
                    this.OnPropertyChanged("PageSize");
                }
            }
        }
        /// <summary>
        /// 页边距。
        /// </summary>
        public Thickness PageMargins
        {
            get { return this._pageMargins; }
            set
            {
                if (this._pageMargins != value)
                {
                    this._pageMargins = value;
                    this.OnPropertyChanged("PageMargins");
                }
            }
        }
        /// <summary>
        /// 字体。
        /// </summary>
        public FontFamily FontFamily
        {
            get { return this._fontFamily; }
            set
            {
                if (this._fontFamily != value)
                {
                    this._fontFamily = value;
                    this.OnPropertyChanged("FontFamily");
                }
            }
        }
        /// <summary>
        /// 字号。
        /// </summary>
        public double FontSize
        {
            get { return this._fontSize; }
            set
            {
                if (this._fontSize != value)
                {
                    this._fontSize = value;
                    this.OnPropertyChanged("FontSize");
                }
            }
        }
        /// <summary>
        /// 水印。
        /// </summary>
        public TitleTextLabel Writermark { get; private set; }
        /// <summary>
        /// 抬头高度。
        /// </summary>
        public double TitleHeight
        {
            get { return this._titleHeight; }
            set
            {
                if (this._titleHeight != value)
                {
                    // The clamp runs after the change test, so setting a negative value stores 0
                    // and still raises the event when the old value was not 0.
                    if (value < 0)
                        value = 0;
                    this._titleHeight = value;
                    this.OnPropertyChanged("TitleHeight");
                }
            }
        }
        /// <summary>
        /// 抬头。
        /// </summary>
        public TitleTextLabel TitleBlock { get; private set; }
        /// <summary>
        /// 表头高度。
        /// </summary>
        public double HeaderHeight
        {
            get { return this._headerHeight; }
            set
            {
                if (this._headerHeight != value)
                {
                    // Negative header heights are stored as 0, so the page row reserved for header
                    // labels is never negative.
                    if (value < 0)
                        value = 0;
                    this._headerHeight = value;
                    this.OnPropertyChanged("HeaderHeight");
                }
            }
        }
        /// <summary>
        /// 表头集合。
        /// </summary>
        public GridTextLabelCollection HeaderBlocks { get; private set; }
        /// <summary>
        /// 数据标题单元格设置项。
        /// </summary>
        public TextBlockSetting DataTitleSetting { get; private set; }
        /// <summary>
        /// 数据单元格设置项。
        /// </summary>
        public TextBlockSetting DataCellSetting { get; private set; }
        /// <summary>
        /// 网格线颜色。
        /// </summary>
        public SolidColorBrush DataLineColor
        {
            get { return this._dataLineColor; }
            set
            {
                if (this._dataLineColor != value)
                {
                    // A null brush is replaced by black, so WriteToStream can always read the
                    // colour channels.
                    if (value == null)
                        value = new SolidColorBrush(Colors.Black);
                    this._dataLineColor = value;
                    this.OnPropertyChanged("DataLineColor");
                }
            }
        }
        /// <summary>
        /// 数据行的高度。
        /// </summary>
        public double DataRowHeight
        {
            get
            {
                // Any stored value that is not positive (0, negative, or NaN) reads back as the
                // default 21. This also covers a 0 loaded by ReadFromStream, which writes the
                // field directly.
                if (!(this._dataRowHeight > 0))
                    return DefaultDataRowHeight;
                return this._dataRowHeight;
            }
            set
            {
                if (this._dataRowHeight != value)
                {
                    // Non-positive input is stored as the default, so the getter's fallback and
                    // the setter agree.
                    if (value <= 0)
                        value = DefaultDataRowHeight;
                    this._dataRowHeight = value;
                    this.OnPropertyChanged("DataRowHeight");
                }
            }
        }
        /// <summary>
        /// 是否填充空数据行。
        /// </summary>
        public bool IsFillEmptyRow
        {
            get { return this._isFillEmptyRow; }
            set
            {
                if (this._isFillEmptyRow != value)
                {
                    this._isFillEmptyRow = value;
                    this.OnPropertyChanged("IsFillEmptyRow");
                }
            }
        }
        /// <summary>
        /// 数值列类型。
        /// </summary>
        public NumColumnType NumColumnType
        {
            get { return this._numColumnType; }
            set
            {
                if (this._numColumnType != value)
                {
                    this._numColumnType = value;
                    this.OnPropertyChanged("NumColumnType");
                }
            }
        }
        /// <summary>
        /// 控制源数据表格。
        /// </summary>
        public DataGrid DataGrid
        {
            get { return this._dataGrid; }
            set
            {
                if (this._dataGrid != value)
                {
                    this._dataGrid = value;
                    this.OnPropertyChanged("DataGrid");
                }
            }
        }
        /// <summary>
        /// 列打印类型。
        /// </summary>
        public ColumnPrintType ColumnType
        {
            // None prints the visible columns, Include prints only the columns in ColumnPrints,
            // and Exclude prints every column not in ColumnPrints; CreateGridSection and the
            // preview adjust handlers use these rules.
            get { return this._columnType; }
            set
            {
                if (this._columnType != value)
                {
                    this._columnType = value;
                    this.OnPropertyChanged("ColumnType");
                }
            }
        }
        /// <summary>
        /// 现有列同打印列的映射集合。
        /// </summary>
        public List<DataGridColumn> ColumnPrints
        {
            // The list holds source column objects; the stream form records them by DisplayIndex
            // and ReadFromStream rebuilds them by matching that index.
            get { return this._columnPrints; }
            private set { this._columnPrints = value; }
        }
        /// <summary>
        /// 用户调整宽度的列集合。
        /// </summary>
        internal Dictionary<DataGridColumn, double> AdjustColumnWidths
        {
            // Keyed by source column objects; these widths take precedence over a column's
            // ActualWidth in saving, in the template grid and in page layout.
            get { return this._adjustColumnWidths; }
            private set { this._adjustColumnWidths = value; }
        }
        /// <summary>
        /// 底注高度。
        /// </summary>
        public double FooterHeight
        {
            get { return this._footerHeight; }
            set
            {
                if (this._footerHeight != value)
                {
                    // Negative footer heights are stored as 0, the same way as the title and
                    // header heights.
                    if (value < 0)
                        value = 0;
                    this._footerHeight = value;
                    this.OnPropertyChanged("FooterHeight");
                }
            }
        }
        /// <summary>
        /// 底注集合。
        /// </summary>
        public GridTextLabelCollection FooterBlocks { get; private set; }
        /// <summary>
        /// 准备打印当前行数。
        /// </summary>
        public int CurrentRowNum { get { return this._currentRowNum; } }
        /// <summary>
        /// 准备打印的总行数。
        /// </summary>
        private int TotalRowNum { get { return this._totalRowNum; } }
        /// <summary>
        /// 控制源的行总和。
        /// </summary>
        private int TotalRowCount { get { return this._totalRowCount; } }
        /// <summary>
        /// 当前页序号。
        /// </summary>
        public int PageNo { get { return this._pageNo; } }
        /// <summary>
        /// 表格总页数。
        /// </summary>
        public int PageCount { get { return this._pageCount; } }
        /// <summary>
        /// 是否正在后台输出。
        /// </summary>
        public bool IsPrinting
        {
            get { return this._isPrinting; }
            private set
            {
                // The flag is mirrored to the preview viewer whenever one exists, keeping both in
                // step during Print.
                this._isPrinting = value;
                if (this._previewViewer != null)
                    this._previewViewer.IsPrinting = value;
            }
        }
        /// <summary>
        /// 序列化输出流版本。
        /// </summary>
        internal byte Version { get; set; }
        #endregion

        #region 可供继承的方法与事件

        /// <summary>
        /// 新页面Grid准备就绪事件。
        /// </summary>
        public event EventHandler PageBuilding;
        /// <summary>
        /// 页面准备就绪事件触发器。
        /// </summary>
        protected virtual void OnPageBuilding()
        {
            // Copying the delegate to a local first means a handler removed between the null test
            // and the call cannot cause a null invocation; the other raisers do the same.
            var eve = this.PageBuilding;
            if (eve != null)
                eve(this, EventArgs.Empty);
        }
        /// <summary>
        /// 新页面Grid组织完成事件。
        /// </summary>
        public event EventHandler PageBuilded;
        /// <summary>
        /// 页面组织完成事件触发器。
        /// </summary>
        protected virtual void OnPageBuilded()
        {
            var eve = this.PageBuilded;
            if (eve != null)
                eve(this, EventArgs.Empty);
        }
        /// <summary>
        /// 当TextBlock即将加载到区域前，对应该触发的事件。
        /// </summary>
        public event EventHandler<TextBlockCreateEventArgs> TextBlockBuilding;
        /// <summary>
        /// TextBlock即将加载到区域触发器。
        /// </summary>
        /// <param name="textType"></param>
        /// <param name="textBlock"></param>
        protected virtual void OnTextBlockBuilding(TextBlockType textType, TextBlock textBlock)
        {
            var eve = this.TextBlockBuilding;
            if (eve != null)
            {
                // Event arguments are created only when at least one handler is attached.
                var e = new TextBlockCreateEventArgs(textType, textBlock);
                eve(this, e);
            }
        }
        /// <summary>
        /// 数据标题行TextBlock即将加载到区域前，对应该触发的事件。
        /// </summary>
        public event EventHandler<DataTitleCreateEventArgs> DataTitleBuilding;
        /// <summary>
        /// 数据标题行TextBlock即将加载到区域触发器。
        /// </summary>
        /// <param name="column"></param>
        /// <param name="title"></param>
        protected virtual void OnDataTitleBuilding(DataGridColumn column, Border title)
        {
            var eve = this.DataTitleBuilding;
            if (eve != null)
            {
                // Handlers receive the column and the finished title Border after the
                // DataTitleSetting styles are applied, so they can restyle or replace its content.
                var e = new DataTitleCreateEventArgs(column, title);
                eve(this, e);
            }
        }
        /// <summary>
        /// 数据行TextBlock即将加载到区域前，对应该触发的事件。
        /// </summary>
        public event EventHandler<DataCellCreateEventArgs> DataCellBuilding;
        /// <summary>
        /// 数据行TextBlock即将加载到区域触发器。
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="column"></param>
        /// <param name="cell"></param>
        protected virtual void OnDataCellBuilding(object dataItem, DataGridColumn column, Border cell)
        {
            var eve = this.DataCellBuilding;
            if (eve != null)
            {
                // The dataItem is null for the blank filler rows that FillEmptyRows adds, which
                // lets handlers tell those rows apart from data rows.
                var e = new DataCellCreateEventArgs(dataItem, column, cell);
                eve(this, e);
            }
        }
        /// <summary>
        /// 用户决定进行打印预览或直接打印前，即将准备当前DataGridPrinter对象与DataGrid数据的合并时触发的事件。
        /// </summary>
        public event EventHandler ApplySetting;
        internal void OnApplySetting()
        {
            // Raised by PreviewRefresh only when the caller asked for the settings to be kept.
            var eve = this.ApplySetting;
            if (eve != null)
                eve(this, EventArgs.Empty);
        }
        /// <summary>
        /// DataGridPrinter对象重置当前对象的为原始配置时触发的事件。
        /// </summary>
        public event Action<DataGridPrinter> ResetSetting;
        internal void OnResetSetting(DataGridPrinter printer)
        {
            // Passes on the printer given by the caller rather than this instance.
            var eve = this.ResetSetting;
            if (eve != null)
                eve(printer);
        }
        /// <summary>
        /// DataGridPrinter对象涉及对当前配置保存为缺省方案时触发的事件。
        /// </summary>
        public event Action<DataGridPrinter> SaveDefault;
        internal void OnSaveDefault(DataGridPrinter printer)
        {
            var eve = this.SaveDefault;
            if (eve != null)
                eve(printer);
        }
        #endregion

        #region 方法

        /// <summary>
        /// 配置信息写入到流。
        /// </summary>
        /// <param name="stream"></param>
        public void WriteToStream(Stream stream)
        {
            // Fields are written in a fixed order that ReadFromStream reads back field for field,
            // so any change here must be mirrored there.
            this.Version = 1;
            StoreBase.WriteByte(stream, this.Version);
            // Written as text; ReadFromStream splits it on commas to recover width and height, and
            // the margins on the next line the same way into four values.
            StoreBase.WriteString(stream, this._pageSize.ToString());
            StoreBase.WriteString(stream, this._pageMargins.ToString());
            StoreBase.WriteString(stream, this._fontFamily.Source);
            StoreBase.WriteDouble(stream, this._fontSize);
            this.Writermark.WriteToStream(stream);
            StoreBase.WriteDouble(stream, this._titleHeight);
            this.TitleBlock.WriteToStream(stream);
            StoreBase.WriteDouble(stream, this._headerHeight);
            this.HeaderBlocks.WriteToStream(stream);
            this.DataTitleSetting.WriteToStream(stream);
            this.DataCellSetting.WriteToStream(stream);
            // The line colour is written as four bytes in A, R, G, B order.
            StoreBase.WriteByte(stream, this._dataLineColor.Color.A);
            StoreBase.WriteByte(stream, this._dataLineColor.Color.R);
            StoreBase.WriteByte(stream, this._dataLineColor.Color.G);
            StoreBase.WriteByte(stream, this._dataLineColor.Color.B);
            StoreBase.WriteDouble(stream, this._dataRowHeight);
            StoreBase.WriteBool(stream, this._isFillEmptyRow);
            StoreBase.WriteInt(stream, (int)this._numColumnType);
            // A flag says whether a width string follows, so the reader knows whether to consume
            // one.
            StoreBase.WriteBool(stream, this._dataGrid != null && this._dataGrid.Columns.Count > 0);
            if (this._dataGrid != null && this._dataGrid.Columns.Count > 0)
            {
                // Widths are listed in column collection order, each taken from AdjustColumnWidths
                // when present and from ActualWidth otherwise, then joined with '|'. For example,
                // three columns of 80, 120.5 and 60 give "80|120.5|60".
                double width;
                if (!this._adjustColumnWidths.TryGetValue(this._dataGrid.Columns[0], out width))
                    width = this._dataGrid.Columns[0].ActualWidth;
                string allWidth = width.ToString();
                for (int i = 1; i < this._dataGrid.Columns.Count; i++)
                {
                    if (!this._adjustColumnWidths.TryGetValue(this._dataGrid.Columns[i], out width))
                        width = this._dataGrid.Columns[i].ActualWidth;
                    allWidth += "|" + width.ToString();
                }
                StoreBase.WriteString(stream, allWidth);
            }
            // Unlike the widths, the chosen print columns are recorded by DisplayIndex, for
            // example "0|2|5", behind a presence flag.
            StoreBase.WriteInt(stream, (int)this._columnType);
            StoreBase.WriteBool(stream, this._columnPrints != null && this._columnPrints.Count > 0);
            if (this._columnPrints != null && this._columnPrints.Count > 0)
            {
                var columnIndexes = this._columnPrints[0].DisplayIndex.ToString();
                for (int i = 1; i < this._columnPrints.Count; i++)
                {
                    columnIndexes = columnIndexes + "|" + this._columnPrints[i].DisplayIndex.ToString();
                }
                StoreBase.WriteString(stream, columnIndexes);
            }
            StoreBase.WriteDouble(stream, this._footerHeight);
            this.FooterBlocks.WriteToStream(stream);
            // The print ticket is written last and read last; ReadFromStream builds it from the
            // rest of the stream.
            this._printDialog.PrintTicket.SaveTo(stream);
        }
        /// <summary>
        /// 以当前配置写入到数据库作为缺省配置，若已有缺省配置则覆盖。
        /// </summary>
        /// <param name="id">该配置关联的唯一标识。</param>
        /// <param name="isDefault">提示是否标为缺省配置。</param>
        /// <returns></returns>
        public bool WriteToDatabase(string id, bool isDefault)
        {
            // The settings are serialized into memory, and the bytes are passed with the id, the
            // current user's id and the default flag. The method returns true only when the
            // service call returns a positive count.
            byte[] buf;
            using (MemoryStream stream = new MemoryStream())
            {
                this.WriteToStream(stream);
                buf = stream.ToArray();
            }

            return ClientLibraryServices.DataGridPrinter_WriteToDatabase(id, Common.LoginUserInfo.Current.UserId, isDefault, buf) > 0;
        }
        /// <summary>
        /// 从流读取打印设置。
        /// </summary>
        /// <param name="stream"></param>
        public void ReadFromStream(Stream stream)
        {
            // The version byte is stored, but the layout read below is the same for every version.
            // Fields are assigned directly, so no PropertyChanged is raised and the setters'
            // clamps and null checks are skipped.
            this.Version = StoreBase.ReadByte(stream);
            string value = StoreBase.ReadString(stream);
            string[] values = value.Split(new char[] { ',' });
            this._pageSize = new Size(double.Parse(values[0]), double.Parse(values[1]));
            value = StoreBase.ReadString(stream);
            values = value.Split(new char[] { ',' });
            this._pageMargins = new Thickness(double.Parse(values[0]), double.Parse(values[1]), double.Parse(values[2]), double.Parse(values[3]));
            value = StoreBase.ReadString(stream);
            this._fontFamily = new FontFamily(value);
            this._fontSize = StoreBase.ReadDouble(stream);
            this.Writermark.ReadFromStream(stream);
            this._titleHeight = StoreBase.ReadDouble(stream);
            this.TitleBlock.ReadFromStream(stream);
            this._headerHeight = StoreBase.ReadDouble(stream);
            this.HeaderBlocks.ReadFromStream(stream);
            this.DataTitleSetting.ReadFromStream(stream);
            this.DataCellSetting.ReadFromStream(stream);
            byte a = StoreBase.ReadByte(stream);
            byte r = StoreBase.ReadByte(stream);
            byte g = StoreBase.ReadByte(stream);
            byte b = StoreBase.ReadByte(stream);
            // The stored colour is applied only when at least one of R, G or B is non-zero. A
            // stored pure black therefore leaves the current brush as it is, whatever its colour.
            if (r != 0 || g != 0 || b != 0)
            {
                this._dataLineColor = new SolidColorBrush();
                this._dataLineColor.Color = Color.FromArgb(a, r, g, b);
            }
            this._dataRowHeight = StoreBase.ReadDouble(stream);
            this._isFillEmptyRow = StoreBase.ReadBool(stream);
            this._numColumnType = (NumColumnType)StoreBase.ReadInt(stream);
            // When the flag is set, the width string is always read, even without a grid, so the
            // stream stays positioned at the next field.
            if (StoreBase.ReadBool(stream))
            {
                value = StoreBase.ReadString(stream);
                if (this._dataGrid != null && this._dataGrid.Columns.Count > 0)
                {
                    // Widths are paired with columns by collection index. Extra widths are
                    // ignored, and with fewer widths than columns the remaining columns get no
                    // entry and fall back to ActualWidth.
                    values = value.Split(new char[] { '|' });
                    this._adjustColumnWidths.Clear();
                    for (int i = 0; i < this._dataGrid.Columns.Count; i++)
                    {
                        if (i == values.Length)
                            break;
                        double width = double.Parse(values[i]);
                        this._adjustColumnWidths.Add(this._dataGrid.Columns[i], width);
                    }
                }
            }
            this._columnType = (ColumnPrintType)StoreBase.ReadInt(stream);
            // As with the widths, the index string is read whenever flagged, and the list is
            // rebuilt only when a grid with columns is attached.
            if (StoreBase.ReadBool(stream))
            {
                value = StoreBase.ReadString(stream);
                if (this._dataGrid != null && this._dataGrid.Columns.Count > 0)
                {
                    if (this._columnPrints == null)
                        this._columnPrints = new List<DataGridColumn>();
                    else
                        this._columnPrints.Clear();
                    values = value.Split(new char[] { '|' });
                    for (int i = 0; i < values.Length; i++)
                    {
                        // Each stored DisplayIndex adds the first column currently showing that
                        // index; an index that matches no column is skipped.
                        var displayIndex = int.Parse(values[i]);
                        foreach (var col in this._dataGrid.Columns)
                        {
                            if (col.DisplayIndex == displayIndex)
                            {
                                this._columnPrints.Add(col);
                                break;
                            }
                        }
                    }
                }
            }
            this._footerHeight = StoreBase.ReadDouble(stream);
            this.FooterBlocks.ReadFromStream(stream);
            // The print ticket is rebuilt from the remaining bytes, so it affects the shared
            // dialog used by both Preview and Print.
            this._printDialog.PrintTicket = new PrintTicket(stream);
        }
        /// <summary>
        /// 从数据库获取打印配置并直接读入到当前配置。
        /// </summary>
        /// <param name="id"></param>
        ///  <param name="isDefault"></param>
        /// <returns></returns>
        public bool ReadFromDatabase(string id, bool isDefault)
        {
            // Any failure while fetching or parsing returns false. Fields that ReadFromStream had
            // already assigned before the failure keep their new values.
            try
            {
                byte[] buf = ClientLibraryServices.DataGridPrinter_ReadFromDatabase(id, Common.LoginUserInfo.Current.UserId, isDefault);
                // A null or DBNull result means no configuration is stored for this id and user.
                if (DataSource.DbValueConvert.IsNullOrDbNull(buf)) return false;
                using (MemoryStream stream = new MemoryStream(buf))
                {
                    this.ReadFromStream(stream);
                }
                return true;
            }
            catch { return false; }
        }
        /// <summary>
        /// 默认输出到预览窗口。
        /// </summary>
        /// <returns>是否执行了预览操作。</returns>
        public bool Preview()
        {
            // Without a grid, without a source or with no printable rows, no window is opened and
            // the method returns false.
            bool b = this.PrepareBuild();
            if (!b) return b;

            // A new viewer is made for each call but shares this printer's PrintDialog, so its
            // settings and ticket carry over.
            this._previewViewer = new VisualPrintViewer(this._printDialog);
            this._previewViewer.IsShowSetting = true;
            this._previewViewer.IsShowAdjust = true;

            this._previewViewer.PrintSetting += PreviewViewer_PrintSetting;
            this._previewViewer.AdjustGridBegining += PreviewViewer_AdjustGridBegining;
            this._previewViewer.AdjustGridEnded += PreviewViewer_AdjustGridEnded;
            this._previewViewer.Printing += PreviewViewer_Printing;

            this._previewViewer.DocumentName = this.TitleBlock.Text;

            // Every PreparePage call consumes at least one row, so the loop ends once all counted
            // rows are on pages.
            while (this._totalRowNum < this._totalRowCount)
            {
                this._previewViewer.AllPrintPages.Add(PreparePage());
            }
            // ShowDialog blocks until the preview window is closed.
            this._previewViewer.ShowDialog();
            return true;
        }
        /// <summary>
        /// Fills the viewer's template grid with plain text columns that mirror the source columns
        /// in collection order, after an optional number column. Columns that would not print get
        /// width 20, which PreviewViewer_AdjustGridEnded reads as hidden.
        /// </summary>
        void PreviewViewer_AdjustGridBegining(VisualPrintViewer viewer, DataGrid templateGrid)
        {
            templateGrid.AutoGenerateColumns = false;
            templateGrid.Columns.Clear();
            if (this.NumColumnType != NumColumnType.None)
                templateGrid.Columns.Add(new DataGridTextColumn { Header = this.NumColumnType == NumColumnType.RowNum ? "行序号" : "总序号" });
            foreach (var column in this._dataGrid.Columns)
            {
                bool printed = (this.ColumnType == ColumnPrintType.None && column.Visibility == Visibility.Visible)
                    || (this.ColumnType == ColumnPrintType.Include && this._columnPrints.Contains(column))
                    || (this.ColumnType == ColumnPrintType.Exclude && !this._columnPrints.Contains(column));
                double width;
                if (!this._adjustColumnWidths.TryGetValue(column, out width))
                    width = column.ActualWidth;
                var col = new DataGridTextColumn { Header = column.Header, Width = printed ? width : 20 };
                var bound = column as DataGridBoundColumn;
                // Copying the binding lets the template show the same values as the source column;
                // columns that are not bound stay empty.
                if (bound != null)
                    col.Binding = bound.Binding;
                templateGrid.Columns.Add(col);
            }
            templateGrid.ItemsSource = this._dataGrid.ItemsSource;
        }
        void PreviewViewer_AdjustGridEnded(VisualPrintViewer viewer, DataGrid templateGrid)
        {
            viewer.Cursor = Cursors.Arrow;
            try
            {
                // The number column is dropped first so that template column c lines up with
                // source column c, which is the order AdjustGridBegining added them in.
                if (this.NumColumnType != NumColumnType.None)
                    templateGrid.Columns.RemoveAt(0);
                for (int c = 0; c < templateGrid.Columns.Count; c++)
                {
                    var column = this._dataGrid.Columns[c];
                    // A collapsed column, or one at most 20 wide, counts as hidden. Under None the
                    // mode switches to Exclude so the hidden column can be recorded. Source
                    // columns that were already invisible also arrive here at width 20, so they
                    // stay out of print after the switch.
                    if (templateGrid.Columns[c].Visibility == Visibility.Collapsed || templateGrid.Columns[c].ActualWidth <= 20)
                    {
                        if (this.ColumnType == ColumnPrintType.None)
                            this.ColumnType = ColumnPrintType.Exclude;
                        if (this.ColumnType == ColumnPrintType.Exclude && !this.ColumnPrints.Contains(column))
                            this.ColumnPrints.Add(column);
                        else if (this.ColumnType == ColumnPrintType.Include && this.ColumnPrints.Contains(column))
                            this.ColumnPrints.Remove(column);
                        continue;
                    }
                    else
                    {
                        // A shown column is brought back into print and its new width is recorded;
                        // hidden columns keep their earlier width entry.
                        if (this.ColumnType == ColumnPrintType.Exclude && this.ColumnPrints.Contains(column))
                            this.ColumnPrints.Remove(column);
                        else if (this.ColumnType == ColumnPrintType.Include && !this.ColumnPrints.Contains(column))
                            this.ColumnPrints.Add(column);
                        this._adjustColumnWidths[column] = templateGrid.Columns[c].ActualWidth;
                    }
                }
            }
            catch (Exception ex)
            {
                WpfCtrlUtils.ShowWarning(null, "结束调整错误：" + ex.Message, "", System.Windows.MessageBoxButton.OK);
            }
            finally { viewer.Cursor = Cursors.Hand; }
            // The pages are rebuilt whatever the answer; a Yes also raises ApplySetting so the
            // settings can be stored.
            var result = WpfCtrlUtils.ShowQuestion(null, "本次调整设置需要保存吗？", "", System.Windows.MessageBoxButton.YesNo);
            this.PreviewRefresh(viewer, result == System.Windows.MessageBoxResult.Yes);
        }
        void PreviewViewer_PrintSetting(VisualPrintViewer viewer)
        {
            // Opens the configuration window for this printer and rebuilds the preview only when
            // that window reports true.
            bool r = Dorsavo.Windows.WindowBase.ShowDialog<Controls.DataGridPrinters.GridPrintConfig>(null, this);
            if (r)
                this.PreviewRefresh(viewer, true);
        }
        private void PreviewRefresh(VisualPrintViewer viewer, bool isSaveToDb)
        {
            // The hand cursor shows while pages rebuild; the finally block restores the arrow,
            // even when PrepareBuild fails and returns early.
            viewer.Cursor = Cursors.Hand;
            try
            {
                bool b = this.PrepareBuild();
                if (!b) return;
                viewer.AllPrintPages.Clear();
                viewer.DocumentName = this.TitleBlock.Text;
                // PrepareBuild has just reset _totalRowNum to 0 and guaranteed at least one row,
                // so the first page is always needed before the loop test.
                viewer.AllPrintPages.Add(PreparePage());
                while (this._totalRowNum < this._totalRowCount)
                {
                    viewer.AllPrintPages.Add(PreparePage());
                }
                // The viewer returns to the first page because the old pages were replaced.
                viewer.GoFirst();

                if (isSaveToDb)
                    this.OnApplySetting();
            }
            finally { viewer.Cursor = Cursors.Arrow; }
        }
        void PreviewViewer_Printing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The viewer's own printing is cancelled and the job is sent through Print(false)
            // instead, so the pages are rebuilt at the printer's printable size.
            e.Cancel = true;
            // The lock together with the IsPrinting test stops a second request from starting a
            // print while one is already marked in progress.
            lock (this)
            {
                if (!this.IsPrinting)
                    this.Print(false);
            }
        }
        /// <summary>
        /// 指定或直接输出打印队列。
        /// </summary>
        /// <param name="isShowDialog"></param>
        /// <returns>是否执行了打印操作。</returns>
        public bool Print(bool isShowDialog = false)
        {
            bool b = this.PrepareBuild();
            if (!b) return b;
            if (isShowDialog)
            {
                // ShowDialog returns a nullable bool; any result other than true (cancel or
                // closed) ends the call without printing.
                var r = this._printDialog.ShowDialog();
                if (r != true)
                    return false;
            }
            this.IsPrinting = true;
            // PageSize is swapped for the printer's printable area so that row counts and column
            // widths are computed for the device, then restored after the last page. Each swap
            // raises PropertyChanged.
            this._tempPageSize = this.PageSize;
            this._printDialog.PageRangeSelection = PageRangeSelection.AllPages;
            this.PageSize = new Size(this._printDialog.PrintableAreaWidth, this._printDialog.PrintableAreaHeight);
            // PrepareBuild ran with the old PageSize, so _pageCount may not match the number of
            // pages produced at the printable size; the loop follows the rows, not the page count.
            while (this._totalRowNum < this._totalRowCount)
            {
                var page = PreparePage();
                // Each page goes to its own PrintVisual call, named after the title text.
                this._printDialog.PrintVisual(page, this.TitleBlock.Text);
            }
            this.PageSize = this._tempPageSize;
            this.IsPrinting = false;
            return true;
        }
        /// <summary>
        /// 为打印准备基础值。
        /// </summary>
        /// <returns>输出信息是否有效。</returns>
        private bool PrepareBuild()
        {
            // Nothing can be printed without a grid and a source, and in that case the counters
            // are left untouched.
            if (this._dataGrid == null || this._dataGrid.ItemsSource == null)
                return false;
            // Line widths follow the source grid's GridLinesVisibility: 1 pixel when shown, 0
            // otherwise. They set the border thickness of every cell.
            this._horizontalLine = 0;
            this._verticalLine = 0;
            if (this._dataGrid.GridLinesVisibility == DataGridGridLinesVisibility.All || this._dataGrid.GridLinesVisibility == DataGridGridLinesVisibility.Horizontal)
                this._horizontalLine = 1;
            if (this._dataGrid.GridLinesVisibility == DataGridGridLinesVisibility.All || this._dataGrid.GridLinesVisibility == DataGridGridLinesVisibility.Vertical)
                this._verticalLine = 1;
            // ItemsSource must be a DataView; any other source type makes this cast throw.
            this._totalRowCount = GetDataRowCount((DataView)this._dataGrid.ItemsSource);
            // A source with no printable rows yields false, so Preview and Print do nothing.
            if (this._totalRowCount == 0) return false;
            // Height one page offers to data rows, as CreateGridSection computes it: page height
            // less both margins, title, header labels, the column title row, and the footer.
            double h = this.PageSize.Height - (this.PageMargins.Top + this.TitleHeight + this.HeaderHeight + this.DataRowHeight + this.FooterHeight + this.PageMargins.Bottom);
            // Each page takes as many rows as fit in h, and at least one. With defaults at 96 DPI,
            // h = 988, so a page holds 47 rows and 94 rows make 2 pages.
            this._pageCount = (int)Math.Ceiling(this._totalRowCount / Math.Max(1, Math.Floor(h / this.DataRowHeight)));
            // These resets let the next PreparePage start at the first printed row on page 1.
            this._totalRowNum = 0;
            this._pageNo = 1;
            return true;
        }
        /// <summary>
        /// 获取将要打印的数据行数。
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        private static int GetDataRowCount(DataView source)
        {
            // Only rows accepted by IsRowPrinted are counted. For example, five rows tagged null,
            // true, false, "x" and null count as 3.
            int count = 0;
            foreach (DataRowView rowView in source)
            {
                if (IsRowPrinted(rowView))
                    count++;
            }
            return count;
        }

        /// <summary>
        /// A row is printed when its LocalTag is null or true; any other tag value leaves it out.
        /// </summary>
        private static bool IsRowPrinted(DataRowView rowView)
        {
            // Rows must be TelleraDataRow; for other row types the as cast yields null and reading
            // LocalTag throws. A boxed false or the string "true" leaves the row out.
            var firstRow = rowView.Row as DataEntity.TelleraDataRow;
            return firstRow.LocalTag == null || (firstRow.LocalTag is bool b && b);
        }
        /// <summary>
        /// 组织当前页面Grid。
        /// </summary>
        /// <returns></returns>
        private Border PreparePage()
        {
            // The per-page row counter restarts here, so RowNum numbering and data-cell row
            // indexes begin at 1 on every page.
            this._currentRowNum = 0;

            // 页边距
            this.OnPageBuilding();
            // Margins are applied as the outer Border's margin, so PageSize describes the whole
            // sheet including the margins.
            Border pageContainer = new Border { Margin = this.PageMargins };
            // 页面Grid，可容纳：抬头、表头、明细表格、底注
            Grid pagePanle = new Grid();
            // The page Grid has row 0 for the title, row 1 for the header labels, row 2 sized to
            // the data table, and row 3 for the footer.
            pageContainer.Child = pagePanle;

            #region 行定义
            // 抬头
            pagePanle.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(this.TitleHeight) });
            // 表头
            pagePanle.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(this.HeaderHeight) });
            // 明细表格
            pagePanle.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            // 底注
            pagePanle.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(this.FooterHeight) });
            #endregion
            #region 显示水印
            // The watermark is drawn first, so it sits under the other sections, which are added
            // after it.
            if (this.Writermark.Visibility == Visibility.Visible)
            {
                CreateWritermarks(pagePanle);
            }
            #endregion
            #region 显示抬头
            if (this.TitleBlock != null)
            {
                var title = this.TitleBlock.ToTextBlock();
                this.OnTextBlockBuilding(TextBlockType.PageTitle, title);
                pagePanle.Children.Add(title);
            }
            #endregion
            #region 显示表头
            // The header labels go into page row 1 and are raised to handlers as PageHeaderLabel.
            this.CreateLabelSection(1, this.HeaderBlocks, pagePanle);
            #endregion
            #region 显示列表
            // This call consumes the rows for this page and advances _currentRowNum and
            // _totalRowNum.
            this.CreateGridSection(2, this.DataGrid, pagePanle);
            #endregion
            #region 显示底注
            this.CreateLabelSection(3, this.FooterBlocks, pagePanle);
            #endregion
            // Raised after all sections exist, so handlers see the complete page.
            this.OnPageBuilded();

            // The page number moves on only after this page is built, and it stops at _pageCount.
            // With 2 pages it reads 1, then 2, and stays 2.
            if (this._pageNo < this._pageCount) this._pageNo++;
            return pageContainer;
        }

        private void CreateWritermarks(Grid pageGrid)
        {
            // Six copies of the watermark are placed: left and right, each at the top, centre and
            // bottom.
            CreateWritermark(pageGrid, HorizontalAlignment.Left, VerticalAlignment.Top);
            CreateWritermark(pageGrid, HorizontalAlignment.Left, VerticalAlignment.Center);
            CreateWritermark(pageGrid, HorizontalAlignment.Left, VerticalAlignment.Bottom);
            CreateWritermark(pageGrid, HorizontalAlignment.Right, VerticalAlignment.Top);
            CreateWritermark(pageGrid, HorizontalAlignment.Right, VerticalAlignment.Center);
            CreateWritermark(pageGrid, HorizontalAlignment.Right, VerticalAlignment.Bottom);
        }
        private void CreateWritermark(Grid pageGrid, HorizontalAlignment horizontal, VerticalAlignment vertical)
        {
            var title = this.Writermark.ToTextBlock();
            title.Opacity = 0.5;
            title.OpacityMask = new SolidColorBrush(Colors.Gray);
            title.HorizontalAlignment = horizontal;
            title.VerticalAlignment = vertical;
            // Handlers see the watermark before it is rotated and added to the page.
            this.OnTextBlockBuilding(TextBlockType.Writermark, title);
            // A -45° angle turns the text 45° counterclockwise.
            var rt = new RotateTransform() { Angle = -45 };
            rt.CenterX = title.ActualWidth / 2;
            rt.CenterY = title.ActualHeight / 2;
            title.RenderTransform = rt;
            // Spanning every page row lets the watermark overlay the whole page.
            Grid.SetRowSpan(title, pageGrid.RowDefinitions.Count);
            pageGrid.Children.Add(title);
        }
        /// <summary>
        /// 创建表头或底注区域。
        /// </summary>
        /// <param name="sectionRow"></param>
        /// <param name="sectionlabels"></param>
        /// <param name="pageGrid"></param>
        private void CreateLabelSection(int sectionRow, GridTextLabelCollection sectionlabels, Grid pageGrid)
        {
            // 表头Grid
            Grid sectionGrid = new Grid();
            Grid.SetRow(sectionGrid, sectionRow);
            // The label grid is sized from the largest Row and Column among the labels, plus one.
            // Labels at (0,0) and (1,2) give 2 rows and 3 columns, all of equal star size; with no
            // labels there are no definitions at all.
            int maxColumn = 0, maxRow = 0;
            foreach (GridTextLabel item in sectionlabels)
            {
                if (item.Column >= maxColumn)
                    maxColumn = item.Column + 1;
                if (item.Row >= maxRow)
                    maxRow = item.Row + 1;
            }
            for (int i = 0; i < maxColumn; i++)
            {
                sectionGrid.ColumnDefinitions.Add(new ColumnDefinition());
            }
            for (int i = 0; i < maxRow; i++)
            {
                sectionGrid.RowDefinitions.Add(new RowDefinition());
            }
            // Row 1 marks the header labels; any other section row is treated as the footer.
            var type = sectionRow == 1 ? TextBlockType.PageHeaderLabel : TextBlockType.PageFooterLabel;
            foreach (GridTextLabel item in sectionlabels)
            {
                var label = item.ToTextBlock();
                this.OnTextBlockBuilding(type, label);
                sectionGrid.Children.Add(label);
            }
            pageGrid.Children.Add(sectionGrid);
        }
        /// <summary>
        /// 创建明细表格区域。
        /// </summary>
        /// <param name="sectionRow"></param>
        /// <param name="dataGrid"></param>
        /// <param name="pageGrid"></param>
        private void CreateGridSection(int sectionRow, DataGrid dataGrid, Grid pageGrid)
        {
            // 表头Grid
            Grid sectionGrid = new Grid();
            Grid.SetRow(sectionGrid, sectionRow);
            pageGrid.Children.Add(sectionGrid);

            #region 制表行
            // Cells draw only their left and bottom lines, so this one-pixel Border, aligned right
            // in the page's data row, supplies the table's right edge.
            if (this._verticalLine > 0)
            {
                Border vertical = new Border();
                vertical.Width = this._verticalLine;
                vertical.BorderThickness = new Thickness(0, 0, this._verticalLine, 0);
                vertical.BorderBrush = this.DataLineColor;
                vertical.HorizontalAlignment = HorizontalAlignment.Right;
                Grid.SetRow(vertical, sectionRow);
                pageGrid.Children.Add(vertical);
            }
            #endregion
            // Columns are filtered by the ColumnType rules and sorted by DisplayIndex, so print
            // order follows the on-screen order.
            var printColumns = dataGrid.Columns.Where(col =>
            {
                if (this.ColumnType == ColumnPrintType.None && col.Visibility == Visibility.Visible)
                    return true;
                if (this.ColumnType == ColumnPrintType.Include && this._columnPrints.Contains(col))
                    return true;
                if (this.ColumnType == ColumnPrintType.Exclude && !this._columnPrints.Contains(col))
                    return true;
                return false;
            }).OrderBy(col => col.DisplayIndex).ToList();

            #region 按比例计算列宽
            // The width to share out is the page width less the left and right margins.
            double allWidth = this.PageSize.Width - (this.PageMargins.Left + this.PageMargins.Right);
            double columnAllWidth = 0;
            // The total is taken before the number column is inserted, so only data columns share
            // the page width; the number column is sized Auto.
            foreach (var col in printColumns)
            {
                double width;
                if (this._adjustColumnWidths.TryGetValue(col, out width))
                    columnAllWidth += width;
                else
                    columnAllWidth += col.ActualWidth;
            }
            if (this.NumColumnType == NumColumnType.RowNum)
                printColumns.Insert(0, new DataGridTextColumn { Header = "行序号", Width = DataGridLength.Auto });
            else if (this.NumColumnType == NumColumnType.TotalNum)
                printColumns.Insert(0, new DataGridTextColumn { Header = "总序号", Width = DataGridLength.Auto });
            for (int i = 0; i < printColumns.Count; i++)
            {
                if (i == 0 && this.NumColumnType != NumColumnType.None)
                {
                    sectionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    continue;
                }
                double width;
                if (!this._adjustColumnWidths.TryGetValue(printColumns[i], out width))
                    width = printColumns[i].ActualWidth;
                // Each column gets its share of the page width, rounded up. With 718 px to share
                // and columns of 100 and 300, the results are ceil(179.5) = 180 and ceil(538.5) =
                // 539. Rounding can push the total one pixel per column past the available width.
                var w = Math.Ceiling(allWidth * width / columnAllWidth);
                sectionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(w) });
            }
            #endregion

            #region 表头行
            // Row 0 holds the column titles at DataRowHeight, the same height that PrepareBuild
            // and the usable-height sum below subtract for it.
            var rd = new RowDefinition();
            rd.Height = new GridLength(this.DataRowHeight);
            sectionGrid.RowDefinitions.Add(rd);
            for (int i = 0; i < printColumns.Count; i++)
            {
                var title = new Border();
                // Title cells draw their left, top and bottom lines; the right edge comes from the
                // Border added above.
                title.BorderThickness = new Thickness(this._verticalLine, this._horizontalLine, 0, this._horizontalLine);
                title.BorderBrush = this.DataLineColor;
                Grid.SetColumn(title, i);
                var t = new TextBlock();
                // A column with no header prints an empty title.
                t.Text = (printColumns[i].Header ?? string.Empty).ToString();
                this.DataTitleSetting.SettingToTextBlock(t);
                title.Child = t;
                this.OnDataTitleBuilding(printColumns[i], title);
                sectionGrid.Children.Add(title);
                // Text width is estimated as font size × character count, and when it exceeds the
                // column width the font shrinks by one point, once. For example, 10 characters at
                // 12 give 120 > 100, so the font becomes 11. For the Auto number column
                // Width.Value is 1, so its title is always reduced.
                if (this.DataTitleSetting.TextWrapping == TextWrapping.Wrap)
                {
                    double titleWidth = t.FontSize * t.Text.Length;
                    if (titleWidth > sectionGrid.ColumnDefinitions[i].Width.Value)
                        t.FontSize = t.FontSize - 1;
                }
            }
            #endregion

            #region 行数据明细行
            double pageHeight = this.PageSize.Height;
            var margins = this.PageMargins;
            // Same space calculation as PrepareBuild: whatever height remains after the fixed
            // sections and the column title row.
            double usableHeight = pageHeight - (margins.Top + this.TitleHeight + this.HeaderHeight + this.DataRowHeight + this.FooterHeight + margins.Bottom);
            int pageRows = 0;
            bool isDynamicEntity = false;
            // Only the first item is checked to decide whether the items are IDynamicEntity; an
            // empty source leaves the flag false.
            foreach (var row in dataGrid.ItemsSource)
            {
                isDynamicEntity = row is DataEntity.IDynamicEntity;
                break;
            }
            // Each item is cast to DataRowView, so a non-DataView source throws here just as it
            // does in PrepareBuild.
            foreach (DataRowView rowView in dataGrid.ItemsSource)
            {
                if (isDynamicEntity)
                {
                    var row = rowView as DataEntity.IDynamicEntity;
                    if (row.Tag is bool b && !b)
                        continue;
                }
                // The rows GetDataRowCount counts are the ones printed.
                if (!IsRowPrinted(rowView))
                    continue;
                // pageRows counts the printed rows seen so far. Rows placed on earlier pages are
                // skipped, so with _totalRowNum at 47 this page starts with the 48th printed row.
                if (pageRows++ < this._totalRowNum) continue;
                this._currentRowNum++;
                this._totalRowNum++;
                var rd1 = new RowDefinition();
                rd1.Height = new GridLength(this.DataRowHeight);
                sectionGrid.RowDefinitions.Add(rd1);
                for (int i = 0; i < printColumns.Count; i++)
                {
                    var cell = new Border();
                    cell.BorderThickness = new Thickness(this._verticalLine, 0, 0, this._horizontalLine);
                    cell.BorderBrush = this.DataLineColor;
                    Grid.SetColumn(cell, i);
                    // Data rows start at grid row 1 because row 0 holds the column titles.
                    Grid.SetRow(cell, this._currentRowNum);
                    if (printColumns[i] is DataGridTextColumn textCol)
                    {
                        TextBlock item;
                        // The number column shows the per-page or the overall counter. On page 2
                        // with 47 rows per page, the first row shows 1 under RowNum and 48 under
                        // TotalNum.
                        if (i == 0 && this.NumColumnType != NumColumnType.None)
                        {
                            if (this.NumColumnType == NumColumnType.RowNum)
                                item = new TextBlock() { Text = this._currentRowNum.ToString() };
                            else
                                item = new TextBlock() { Text = this._totalRowNum.ToString() };
                        }
                        else
                        {
                            // Other text columns copy the value shown in the source grid, or read
                            // it through the column binding.
                            item = CloneTextBlock(rowView, textCol);
                        }
                        this.DataCellSetting.SettingToTextBlock(item);
                        cell.Child = item;
                    }
                    else if (printColumns[i] is DataGridCheckBoxColumn checkBoxCol)
                    {
                        var checkBox = CloneCheckBox(rowView, checkBoxCol);
                        cell.Child = checkBox;
                    }
                    // Handlers get the row view, the column and the finished cell, after
                    // DataCellSetting has been applied to text cells.
                    this.OnDataCellBuilding(rowView, printColumns[i], cell);
                    sectionGrid.Children.Add(cell);
                    // Same one-point shrink heuristic as the title row, applied only when the cell
                    // holds a TextBlock.
                    if (this.DataCellSetting.TextWrapping == TextWrapping.Wrap)
                    {
                        var t = cell.Child as TextBlock;
                        if (t != null)
                        {
                            double cellWidth = t.FontSize * t.Text.Length;
                            if (cellWidth > sectionGrid.ColumnDefinitions[i].Width.Value)
                                t.FontSize = t.FontSize - 1;
                        }
                    }
                }
                // The page stops once less than one row height remains. With 988 px free at 21 px
                // per row, 47 rows leave 1 px and the loop breaks.
                usableHeight = usableHeight - this.DataRowHeight;
                if (usableHeight < this.DataRowHeight)
                    break;
            }
            #endregion
            // Blank filler rows are added only on the last page, when every counted row has been
            // placed, and only if IsFillEmptyRow is set.
            if (this._totalRowNum == this._totalRowCount && this.IsFillEmptyRow)
            {
                // 末页 且要求用空行填充
                FillEmptyRows(usableHeight, sectionGrid, printColumns, pageGrid);
            }
        }
        private void FillEmptyRows(double usableHeight, Grid sectionGrid, List<DataGridColumn> printColumns, Grid pageGrid)
        {
            // A blank row is added for every full row height left. A last page with 10 rows out of
            // 988 px leaves 778 px, which takes 37 blank rows (777 px).
            while (usableHeight >= this.DataRowHeight)
            {
                this._currentRowNum++;
                // The counters also advance for blank rows, so _totalRowNum ends above
                // _totalRowCount; the page loops in Preview, Print and PreviewRefresh test with
                // "<" and still stop.
                this._totalRowNum++;
                sectionGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(this.DataRowHeight) });
                for (int i = 0; i < printColumns.Count; i++)
                {
                    var cell = new Border();
                    cell.BorderThickness = new Thickness(this._verticalLine, 0, 0, this._horizontalLine);
                    cell.BorderBrush = this.DataLineColor;
                    Grid.SetColumn(cell, i);
                    Grid.SetRow(cell, this._currentRowNum);
                    // A null data item tells DataCellBuilding handlers that the cell is filler.
                    this.OnDataCellBuilding(null, printColumns[i], cell);
                    sectionGrid.Children.Add(cell);
                }
                usableHeight = usableHeight - this.DataRowHeight;
            }
        }
        private static TextBlock CloneTextBlock(DataRowView item, DataGridTextColumn col)
        {
            // GetCellContent returns the cell element only for rows that have a generated
            // container; for other rows the value is read through the column binding instead.
            var t = col.GetCellContent(item) as TextBlock;
            var tb = new TextBlock();
            if (t == null)
            {
                var binding = col.Binding as System.Windows.Data.Binding;
                if (item == null || binding == null)
                    return tb;
                try
                {
                    // The binding path is used as a column name in the DataRowView indexer, and
                    // any converter is called with a null target type and culture. Any exception
                    // leaves the text empty.
                    string path = binding.Path.Path;
                    object val = item[path];
                    if (binding.Converter == null)
                        tb.Text = (val ?? string.Empty).ToString();
                    else
                        tb.Text = (binding.Converter.Convert(val, null, binding.ConverterParameter, null) ?? string.Empty).ToString();
                }
                catch { }
                return tb;
            }
            // Only the text, the foreground brush and the two alignments are copied from the
            // displayed cell.
            tb.Text = t.Text;
            tb.Foreground = t.Foreground;
            tb.HorizontalAlignment = t.HorizontalAlignment;
            tb.VerticalAlignment = t.VerticalAlignment;
            return tb;
        }
        private static CheckBox CloneCheckBox(DataRowView item, DataGridCheckBoxColumn col)
        {
            var t = col.GetCellContent(item) as CheckBox;
            var tb = new CheckBox();
            if (t == null)
            {
                var binding = col.Binding as System.Windows.Data.Binding;
                if (item == null || binding == null)
                    return tb;
                try
                {
                    string path = binding.Path.Path;
                    object val = item[path];
                    if (binding.Converter == null)
                        tb.IsChecked = (bool?)(val ?? false);
                    else
                        tb.IsChecked = (bool?)(binding.Converter.Convert(val, null, binding.ConverterParameter, null) ?? false);
                }
                catch { }
                return tb;
            }
            // Only the checked state and the alignments are copied from the displayed check box.
            tb.IsChecked = t.IsChecked;
            tb.HorizontalAlignment = t.HorizontalAlignment;
            tb.VerticalAlignment = t.VerticalAlignment;
            return tb;
        }
        /// <summary>
        /// 弹出宏變量提示窗口。
        /// </summary>
        public static void ShowMacroVariableWindow()
        {
            // A read-only text box, white on black, lists the macro names that SetMacroVariable
            // replaces; Show opens it without blocking the caller.
            var win = new Windows.WindowBase() { Title = "可用宏变量", Width = 500, Height = 260 };
            RichTextBox editor = new RichTextBox();
            editor.IsReadOnly = true;
            editor.Background = new SolidColorBrush(Colors.Black);
            editor.Foreground = new SolidColorBrush(Colors.White);
            editor.AppendText("\n[CurrentRowNum]： 当前行在当前页的行序号\n" +
                "[TotalRowNum]：   当前行在所有页中的序号\n" +
                "[TotalRowCount]： 总行数\n" +
                "[PageNo]：        当前页号\n" +
                "[PageCount]：     总页数\n" +
                "[DateTime]：      当前日期时间\n" +
                "[Date]：          当前日期\n" +
                "[UserName]：      当前登录人员姓名\n");
            win.Content = editor;
            win.Show();
        }
        /// <summary>
        /// 将输入的字符替换为内部变量值。
        /// </summary>
        /// <param name="strValue"></param>
        /// <returns></returns>
        internal static string SetMacroVariable(string strValue, DataGridPrinter owner)
        {
            // Each macro is replaced by an ordinal, case-sensitive Replace, using the printer's
            // counters as they stand at the moment of the call. On page 2 of 5,
            // "[PageNo]/[PageCount]" becomes "2/5".
            strValue = strValue.Replace("[CurrentRowNum]", owner.CurrentRowNum.ToString());
            strValue = strValue.Replace("[TotalRowNum]", owner.TotalRowNum.ToString());
            strValue = strValue.Replace("[TotalRowCount]", owner.TotalRowCount.ToString());
            strValue = strValue.Replace("[PageNo]", owner.PageNo.ToString());
            strValue = strValue.Replace("[PageCount]", owner.PageCount.ToString());
            strValue = strValue.Replace("[DateTime]", Utils.DateUtils.GetStrDateTime());
            strValue = strValue.Replace("[Date]", Utils.DateUtils.GetStrDate());
            // The user name is read from the current login when the macro is expanded.
            strValue = strValue.Replace("[UserName]", Common.LoginUserInfo.Current.UserName);
            return strValue;
        }

        public void Dispose()
        {
            // Clearing the pages before closing releases the page visuals held by the viewer.
            if (this._previewViewer != null)
            {
                this._previewViewer.AllPrintPages.Clear();
                this._previewViewer.Close();
            }
            this._previewViewer = null;
            // Clearing the grid raises PropertyChanged. A second Dispose finds the viewer and the
            // grid already null and changes nothing.
            this.DataGrid = null;
        }
        #endregion

        #region INotifyPropertyChanged 成员

        /// <summary>
        /// 属性改变事件。
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// 引发属性改变事件。
        /// </summary>
        /// <param name="propertyName">属性名称。</param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The delegate is copied to a local before the null test, as in the other raisers, so
            // a handler removed in between cannot cause a null call.
            var eve = this.PropertyChanged;
            if (eve != null)
            {
                var e = new PropertyChangedEventArgs(propertyName);
                eve(this, e);
            }
        }
        #endregion
    }
}
