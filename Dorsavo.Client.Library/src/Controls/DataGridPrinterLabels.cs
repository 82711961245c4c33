/*
 * Holds per-label text formatting for printed grids and applies it to WPF TextBlocks. Each style
 * value sits beside a flag that says whether it overrides the owning DataGridPrinter, and the
 * settings are written and read as a flat binary record through StoreBase. TextBlockSetting
 * carries the style, TitleTextLabel adds text, size, visibility and macro expansion, and
 * GridTextLabel adds a grid cell position. Each subclass's stream methods call the base first, so
 * base fields always come first in the stream. GridTextLabelCollection writes a count and then its
 * labels, and points every inserted label at the collection's printer. The event argument classes
 * hand the created TextBlock, header Border or cell Border to handlers.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Dorsavo.Controls;
using Dorsavo.Serializers;

namespace Dorsavo.Controls
{
    /// <summary>
    /// 打印文字样式
    /// </summary>
    public class TextBlockSetting : INotifyPropertyChanged
    {
        /// <summary>
        /// Printer whose FontFamily and FontSize are the fallback when this setting has no value of
        /// its own. It is internal so GridTextLabelCollection can reassign it when a label is
        /// inserted. The FontFamily and FontSize setters dereference it.
        /// </summary>
        internal DataGridPrinter _owner;
        /// <summary>
        /// Each _hasX flag records whether the matching field overrides the default. WriteToStream
        /// writes a value only when its flag is set, and SettingToTextBlock otherwise leaves the
        /// TextBlock's own value, or uses the printer's for font and size.
        /// </summary>
        private bool _hasFontFamily;
        private FontFamily _fontFamily;
        private bool _hasFontSize;
        /// <summary>
        /// 小于等于0为不设置，使用表格字体大小
        /// </summary>
        private double _fontSize;
        private bool _hasFontStretch;
        private FontStretch _fontStretch;
        private bool _hasFontStyle;
        private FontStyle _fontStyle;
        private bool _hasFontWeight;
        private FontWeight _fontWeight;
        private bool _hasForeground;
        private SolidColorBrush _foreground;
        private bool _hasTextTrimming;
        private TextTrimming _textTrimming;
        private bool _hasTextWrapping;
        private TextWrapping _textWrapping;
        private bool _hasHorizontal;
        private HorizontalAlignment _horizontal;
        private bool _hasMargin;
        private Thickness _margin;
        private bool _hasVertical;
        private VerticalAlignment _vertical;
        
        /// <summary>
        /// Version starts at 1 and is the first byte WriteToStream emits.
        /// </summary>
        public TextBlockSetting(DataGridPrinter owner)
        {
            _owner = owner;

            Version = 1;
        }

        /// <summary>
        /// 字体，如果为null或者相同则设置为不设置，默认为表格字体
        /// </summary>
        public FontFamily FontFamily
        {
            // Returns null when no override is set, not the printer's font.
            get => _fontFamily;
            set
            {
                // This compares FontFamily instances by reference, so a new instance with the same
                // name passes here and is then caught by the Source comparison below.
                if (_fontFamily != value)
                {
                    // 和表格设置相同，则不需要单独设置
                    if (value == null || value.Source == _owner.FontFamily.Source)
                    {
                        // Clearing returns before OnPropertyChanged, so switching back to the
                        // default raises no notification.
                        _hasFontFamily = false;
                        _fontFamily = null;
                        return;
                    }
                    _fontFamily = value;
                    _hasFontFamily = true;
                    OnPropertyChanged(nameof(FontFamily));
                }
            }
        }
        /// <summary>
        /// 字体大小，小于等于0或者相同则设置为不设置，默认为表格字体
        /// </summary>
        public double FontSize
        {
            // Returns 0 when no override is set, not the printer's size.
            get => _fontSize;
            set
            {
                if (_fontSize != value)
                {
                    // 和表格设置相同，则不需要单独设置
                    if (value <= 0 || value == _owner.FontSize)
                    {
                        // Example with the printer at 12: assigning 12 or -1 lands here, leaving
                        // FontSize 0 and no override, while 14 skips this branch and is kept with
                        // the flag set.
                        _fontSize = 0;
                        _hasFontSize = false;
                        return;
                    }
                    _fontSize = value;
                    _hasFontSize = true;
                    OnPropertyChanged(nameof(FontSize));
                }
            }
        }

        /// <summary>
        /// This and the remaining style setters mark the value as an override once it differs from
        /// the field, even when it equals the WPF default. Within this class only ReadFromStream
        /// resets these flags.
        /// </summary>
        public FontStretch FontStretch
        {
            get => _fontStretch;
            set
            {
                if (_fontStretch != value)
                {
                    _fontStretch = value;
                    _hasFontStretch = true;
                    OnPropertyChanged(nameof(FontStretch));
                }
            }
        }

        public FontStyle FontStyle
        {
            get => _fontStyle;
            set
            {
                if (_fontStyle != value)
                {
                    _fontStyle = value;
                    _hasFontStyle = true;
                    OnPropertyChanged(nameof(FontStyle));
                }
            }
        }

        public FontWeight FontWeight
        {
            get => _fontWeight;
            set
            {
                if (_fontWeight != value)
                {
                    _fontWeight = value;
                    _hasFontWeight = true;
                    OnPropertyChanged(nameof(FontWeight));
                }
            }
        }

        /// <summary>
        /// A null brush still sets the flag; WriteToStream and SettingToTextBlock each test for
        /// null separately.
        /// </summary>
        public SolidColorBrush Foreground
        {
            get => _foreground;
            set
            {
                if (_foreground != value)
                {
                    _foreground = value;
                    _hasForeground = true;
                    OnPropertyChanged(nameof(Foreground));
                }
            }
        }

        public TextTrimming TextTrimming
        {
            get => _textTrimming;
            set
            {
                if (_textTrimming != value)
                {
                    _textTrimming = value;
                    _hasTextTrimming = true;
                    OnPropertyChanged(nameof(TextTrimming));
                }
            }
        }

        public TextWrapping TextWrapping
        {
            get => _textWrapping;
            set
            {
                if (_textWrapping != value)
                {
                    _textWrapping = value;
                    _hasTextWrapping = true;
                    OnPropertyChanged(nameof(TextWrapping));
                }
            }
        }
        public HorizontalAlignment HorizontalAlignment
        {
            get => _horizontal;
            set
            {
                if (_horizontal != value)
                {
                    _horizontal = value;
                    _hasHorizontal = true;
                    OnPropertyChanged(nameof(HorizontalAlignment));
                }
            }
        }

        public Thickness Margin
        {
            get => _margin;
            set
            {
                if (_margin != value)
                {
                    _margin = value;
                    _hasMargin = true;
                    OnPropertyChanged(nameof(Margin));
                }
            }
        }

        public VerticalAlignment VerticalAlignment
        {
            get => _vertical;
            set
            {
                if (_vertical != value)
                {
                    _vertical = value;
                    _hasVertical = true;
                    OnPropertyChanged(nameof(VerticalAlignment));
                }
            }
        }

        
        /// <summary>
        /// Protected, so subclasses may set it before writing; ReadFromStream overwrites it with
        /// the byte found in the stream.
        /// </summary>
        protected byte Version { get; set; }

        /// <summary>
        /// Writes each setting as a bool flag followed, only when the flag is set, by its value, in
        /// a fixed order that ReadFromStream must mirror exactly. Adding or reordering fields
        /// changes the layout of every stored record.
        /// </summary>
        public virtual void WriteToStream(System.IO.Stream stream)
        {
            StoreBase.WriteByte(stream, Version);

            // 字体
            StoreBase.WriteBool(stream, _hasFontFamily);
            if (_hasFontFamily) StoreBase.WriteString(stream, _fontFamily.Source);
            // 字体大小
            StoreBase.WriteBool(stream, _hasFontSize);
            if (_hasFontSize) StoreBase.WriteDouble(stream, _fontSize);
            // 字体伸缩
            StoreBase.WriteBool(stream, _hasFontStretch);
            // Stretch, style and weight are each stored as a single int: 0 for Normal and 1 for
            // anything else. On reading, any non-Normal stretch therefore becomes Expanded, style
            // becomes Italic and weight becomes Bold.
            if (_hasFontStretch) StoreBase.WriteInt(stream, _fontStretch.Equals(FontStretches.Normal) ? 0 : 1);
            // 字体风格
            StoreBase.WriteBool(stream, _hasFontStyle);
            if (_hasFontStyle) StoreBase.WriteInt(stream, _fontStyle.Equals(FontStyles.Normal) ? 0 : 1);
            // 字体粗度
            StoreBase.WriteBool(stream, _hasFontWeight);
            if (_hasFontWeight) StoreBase.WriteInt(stream, _fontWeight.Equals(FontWeights.Normal) ? 0 : 1);
            // 字体颜色
            StoreBase.WriteBool(stream, _hasForeground && _foreground != null);
            if (_hasForeground && _foreground != null)
            {
                // Colour is four bytes in A, R, G, B order, matching the read order in
                // ReadFromStream.
                StoreBase.WriteByte(stream, _foreground.Color.A);
                StoreBase.WriteByte(stream, _foreground.Color.R);
                StoreBase.WriteByte(stream, _foreground.Color.G);
                StoreBase.WriteByte(stream, _foreground.Color.B);
            }
            // 截断
            StoreBase.WriteBool(stream, _hasTextTrimming);
            // Trimming, wrapping and alignment enums are stored by their underlying int value and
            // cast back on read.
            if (_hasTextTrimming) StoreBase.WriteInt(stream, (int)_textTrimming);
            // 换行
            StoreBase.WriteBool(stream, _hasTextWrapping);
            if (_hasTextWrapping) StoreBase.WriteInt(stream, (int)_textWrapping);
            StoreBase.WriteBool(stream, _hasHorizontal);
            if (_hasHorizontal) StoreBase.WriteInt(stream, (int)_horizontal);
            StoreBase.WriteBool(stream, _hasMargin);
            // Margin is stored as its ToString text, which ReadFromStream splits on commas into
            // left, top, right and bottom numbers.
            if (_hasMargin) StoreBase.WriteString(stream, _margin.ToString());
            StoreBase.WriteBool(stream, _hasVertical);
            if (_hasVertical) StoreBase.WriteInt(stream, (int)_vertical);
        }

        /// <summary>
        /// Restores fields in the same order WriteToStream wrote them. A field whose flag is false
        /// keeps whatever value the object already had, since nothing is read for it.
        /// </summary>
        public virtual void ReadFromStream(System.IO.Stream stream)
        {
            Version = StoreBase.ReadByte(stream);

            _hasFontFamily = StoreBase.ReadBool(stream);
            if (_hasFontFamily)
            {
                var family = StoreBase.ReadString(stream);
                // The stored name is rebuilt into a new FontFamily without comparing it to the
                // printer's font, so the override flag stays set even if the names match.
                _fontFamily = new FontFamily(family);
            }

            _hasFontSize = StoreBase.ReadBool(stream);
            if (_hasFontSize) _fontSize = StoreBase.ReadDouble(stream);
            _hasFontStretch = StoreBase.ReadBool(stream);
            if (_hasFontStretch) _fontStretch = StoreBase.ReadInt(stream) == 0 ? FontStretches.Normal : FontStretches.Expanded;
            _hasFontStyle = StoreBase.ReadBool(stream);
            if (_hasFontStyle) _fontStyle = StoreBase.ReadInt(stream) == 0 ? FontStyles.Normal : FontStyles.Italic;
            _hasFontWeight = StoreBase.ReadBool(stream);
            if (_hasFontWeight) _fontWeight = StoreBase.ReadInt(stream) == 0 ? FontWeights.Normal : FontWeights.Bold;
            _hasForeground = StoreBase.ReadBool(stream);
            if (_hasForeground)
            {
                var a = StoreBase.ReadByte(stream);
                var r = StoreBase.ReadByte(stream);
                var g = StoreBase.ReadByte(stream);
                var b = StoreBase.ReadByte(stream);
                // When R, G and B are all zero the brush is not rebuilt, so _foreground stays as
                // it was while _hasForeground is true. For example, bytes FF 00 00 00 leave the
                // previous brush, or null, in place.
                if (r != 0 || g != 0 || b != 0)
                {
                    _foreground = new SolidColorBrush();
                    _foreground.Color = Color.FromArgb(a, r, g, b);
                }
            }

            _hasTextTrimming = StoreBase.ReadBool(stream);
            if (_hasTextTrimming) _textTrimming = (TextTrimming)StoreBase.ReadInt(stream);
            _hasTextWrapping = StoreBase.ReadBool(stream);
            if (_hasTextWrapping) _textWrapping = (TextWrapping)StoreBase.ReadInt(stream);
            _hasHorizontal = StoreBase.ReadBool(stream);
            if (_hasHorizontal) _horizontal = (HorizontalAlignment)StoreBase.ReadInt(stream);
            _hasMargin = StoreBase.ReadBool(stream);
            if (_hasMargin)
            {
                var strMagin = StoreBase.ReadString(stream);
                var strs = strMagin.Split(',');
                _margin = new Thickness(double.Parse(strs[0]), double.Parse(strs[1]), double.Parse(strs[2]), double.Parse(strs[3]));
            }
            _hasVertical = StoreBase.ReadBool(stream);
            if (_hasVertical) _vertical = (VerticalAlignment)StoreBase.ReadInt(stream);
        }

        /// <summary>
        /// Copies the overriding settings onto dest. Font family and size fall back to the
        /// printer's values and the margin falls back to 1 on every side. Other properties without
        /// an override are left as dest already has them, and a null dest is ignored.
        /// </summary>
        public void SettingToTextBlock(TextBlock dest)
        {
            if (dest == null) return;

            if (_hasFontFamily && _fontFamily != null) dest.FontFamily = FontFamily;
            else dest.FontFamily = _owner.FontFamily;
            if (_hasFontSize && _fontSize > 0) dest.FontSize = FontSize;
            else dest.FontSize = _owner.FontSize;
            if (_hasFontStretch) dest.FontStretch = FontStretch;
            if (_hasFontStyle) dest.FontStyle = FontStyle;
            if (_hasFontWeight) dest.FontWeight = FontWeight;
            if (_hasForeground && _foreground != null) dest.Foreground = Foreground;
            if (_hasTextTrimming) dest.TextTrimming = TextTrimming;
            if (_hasTextWrapping) dest.TextWrapping = TextWrapping;
            if (_hasHorizontal) dest.HorizontalAlignment = HorizontalAlignment;
            if(_hasMargin) dest.Margin = Margin;
            else dest.Margin = new Thickness(1);
            if (_hasVertical) dest.VerticalAlignment = VerticalAlignment;
        }

        #region INotifyPropertyChanged ----------

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name; the setters call it only after storing a new
        /// value.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChangedEventArgs e = new PropertyChangedEventArgs(propertyName);
                PropertyChanged(this, e);
            }
        }
        #endregion
    }

    /// <summary>
    /// Adds to the style the label text, an optional fixed size, an optional visibility and a flag
    /// that runs the text through the printer's macro substitution when the block is built.
    /// </summary>
    public class TitleTextLabel : TextBlockSetting
    {
        private string _text;
        private double _height;
        private bool _hasHeight;
        private double _width;
        private bool _hasWidth;
        private Visibility _visibility;
        private bool _hasVisibility;
        private bool _isExpression;

        public TitleTextLabel(DataGridPrinter owner)
            : base(owner)
        { }

        public string Text
        {
            get => _text;
            set
            {
                if (_text != value)
                {
                    _text = value;
                    OnPropertyChanged(nameof(Text));
                }
            }
        }

        /// <summary>
        /// Non-positive values clear the override and store 0 without a notification; for example,
        /// -5 leaves Height at 0 and the built TextBlock's height unset.
        /// </summary>
        public double Height
        {
            get => _height;
            set
            {
                if (_height != value)
                {
                    if (value <= 0)
                    {
                        _height = 0;
                        _hasHeight = false;
                        return;
                    }
                    _height = value;
                    _hasHeight = true;
                    OnPropertyChanged(nameof(Height));
                }
            }
        }

        public double Width
        {
            get => _width;
            set
            {
                if (_width != value)
                {
                    if (value <= 0)
                    {
                        _width = 0;
                        _hasWidth = false;
                        return;
                    }
                    _width = value;
                    _hasWidth = true;
                    OnPropertyChanged(nameof(Width));
                }
            }
        }

        /// <summary>
        /// 是否显示
        /// </summary>
        public Visibility Visibility
        {
            get => _visibility;
            set
            {
                if (_visibility != value)
                {
                    _visibility = value;
                    _hasVisibility = true;
                    OnPropertyChanged(nameof(Visibility));
                }
            }
        }

        /// <summary>
        /// 是否为表达式替换
        /// </summary>
        public bool IsExpression
        {
            get => _isExpression;
            set
            {
                if (_isExpression != value)
                {
                    _isExpression = value;
                    OnPropertyChanged(nameof(IsExpression));
                }
            }
        }

        /// <summary>
        /// Appends this class's fields after the base record. The text is written with no presence
        /// flag, so ReadFromStream reads it unconditionally.
        /// </summary>
        public override void WriteToStream(System.IO.Stream stream)
        {
            base.WriteToStream(stream);

            StoreBase.WriteString(stream, _text);
            StoreBase.WriteBool(stream, _hasHeight);
            if (_hasHeight)
                StoreBase.WriteDouble(stream, _height);
            StoreBase.WriteBool(stream, _hasWidth);
            if (_hasWidth)
                StoreBase.WriteDouble(stream, _width);
            StoreBase.WriteBool(stream, _hasVisibility);
            if (_hasVisibility)
                StoreBase.WriteInt(stream, (int)_visibility);
            // IsExpression has no presence flag and is always written as a plain bool.
            StoreBase.WriteBool(stream, _isExpression);
        }

        /// <summary>
        /// Base fields must be read first because WriteToStream wrote them first.
        /// </summary>
        public override void ReadFromStream(System.IO.Stream stream)
        {
            base.ReadFromStream(stream);
            _text = StoreBase.ReadString(stream);

            _hasHeight = StoreBase.ReadBool(stream);
            if (_hasHeight)
                _height = StoreBase.ReadDouble(stream);
            _hasWidth = StoreBase.ReadBool(stream);
            if (_hasWidth)
                _width = StoreBase.ReadDouble(stream);
            _hasVisibility = StoreBase.ReadBool(stream);
            if (_hasVisibility)
                _visibility = (Visibility)StoreBase.ReadInt(stream);
            _isExpression = StoreBase.ReadBool(stream);
        }

        /// <summary>
        /// Builds a new TextBlock on each call. It applies the base style, then the text, size and
        /// visibility overrides, and last replaces the text with DataGridPrinter.SetMacroVariable's
        /// result when IsExpression is set.
        /// </summary>
        internal virtual TextBlock ToTextBlock()
        {
            TextBlock block = new TextBlock();
            SettingToTextBlock(block);
            block.Text = Text;
            if (_hasHeight && _height > 0)
                block.Height = Height;
            if (_hasWidth && _width > 0)
                block.Width = Width;
            if (_hasVisibility)
                block.Visibility = Visibility;

            // Expansion works on block.Text, which at this point is the raw Text.
            if (IsExpression)
            {
                block.Text = DataGridPrinter.SetMacroVariable(block.Text, _owner);
            }
            return block;
        }
    }

    /// <summary>
    /// Positions the label in a Grid cell given by Column and Row, on top of the title label's
    /// settings.
    /// </summary>
    public class GridTextLabel : TitleTextLabel
    {
        private int _column;
        private int _row;

        public GridTextLabel(DataGridPrinter owner)
            : base(owner)
        { }

        /// <summary>
        /// 列
        /// </summary>
        public int Column
        {
            get => _column;
            set
            {
                if (_column != value)
                {
                    _column = value;
                    OnPropertyChanged(nameof(Column));
                }
            }
        }

        /// <summary>
        /// 行
        /// </summary>
        public int Row
        {
            get => _row;
            set
            {
                if (_row != value)
                {
                    _row = value;
                    OnPropertyChanged(nameof(Row));
                }
            }
        }

        /// <summary>
        /// Column and row go after all TitleTextLabel fields through StoreBase.WriteValue, and
        /// ReadFromStream reads them back with 0 as the default.
        /// </summary>
        public override void WriteToStream(System.IO.Stream stream)
        {
            base.WriteToStream(stream);
            StoreBase.WriteValue(stream, _column);
            StoreBase.WriteValue(stream, _row);
        }

        public override void ReadFromStream(System.IO.Stream stream)
        {
            base.ReadFromStream(stream);
            _column = StoreBase.ReadValue(stream, 0);
            _row = StoreBase.ReadValue(stream, 0);
        }

        /// <summary>
        /// Grid.Column and Grid.Row take effect only once the block is placed inside a Grid.
        /// </summary>
        internal override TextBlock ToTextBlock()
        {
            TextBlock block = base.ToTextBlock();
            Grid.SetColumn(block, Column);
            Grid.SetRow(block, Row);
            return block;
        }
    }

    /// <summary>
    /// Label list that keeps each member's _owner pointed at this collection's printer. It is
    /// written as a count followed by each label's record.
    /// </summary>
    public class GridTextLabelCollection : System.Collections.ObjectModel.ObservableCollection<GridTextLabel>
    {
        private DataGridPrinter _owner;
        public GridTextLabelCollection(DataGridPrinter owner)
        {
            _owner = owner;
        }

        public void WriteToStream(System.IO.Stream stream)
        {
            // The count comes first so ReadFromStream knows how many label records follow; an
            // empty collection writes only 0.
            StoreBase.WriteValue(stream, Count);
            foreach (var item in Items)
            {
                item.WriteToStream(stream);
            }
        }

        /// <summary>
        /// Clears the existing labels first, so reading replaces rather than appends. Each label is
        /// created with this collection's printer before its record is read, so ToTextBlock has a
        /// printer to use.
        /// </summary>
        public void ReadFromStream(System.IO.Stream stream)
        {
            Clear();
            var count = StoreBase.ReadValue(stream, 0);
            for (int i = 0; i < count; i++)
            {
                var item = new GridTextLabel(_owner);
                item.ReadFromStream(stream);
                Add(item);
            }
        }

        /// <summary>
        /// Creates a label bound to this printer, adds it and returns it so the caller can fill in
        /// its properties.
        /// </summary>
        public GridTextLabel Add()
        {
            var model = new GridTextLabel(_owner);
            Add(model);
            return model;
        }

        /// <summary>
        /// Reassigns the item's _owner after insertion, so a label built for another printer
        /// follows this collection's printer. Add, Insert and ReadFromStream all reach this method.
        /// </summary>
        protected override void InsertItem(int index, GridTextLabel item)
        {
            base.InsertItem(index, item);
            item._owner = _owner;
        }

        /// <summary>
        /// Indexer assignment goes through SetItem, so replaced labels are re-owned too.
        /// </summary>
        protected override void SetItem(int index, GridTextLabel item)
        {
            base.SetItem(index, item);
            item._owner = _owner;
        }
    }
}

namespace Dorsavo.Controls
{
    /// <summary>
    /// 创建文字在打印时
    /// </summary>
    public class TextBlockCreateEventArgs : EventArgs
    {
        /// <summary>
        /// Carries the kind of text and the TextBlock created for it, so a handler can adjust the
        /// block before it is printed.
        /// </summary>
        public TextBlockCreateEventArgs(TextBlockType textType, TextBlock textBlock)
        {
            this.TextType = textType;
            this.TextBlock = textBlock;
        }
        /// <summary>
        /// 文本类型
        /// </summary>
        public TextBlockType TextType { get; private set; }
        /// <summary>
        /// 文本框
        /// </summary>
        public TextBlock TextBlock { get; private set; }
    }
    /// <summary>
    /// 创建表头时
    /// </summary>
    public class DataTitleCreateEventArgs : EventArgs
    {
        /// <summary>
        /// Carries the grid column and the Border built as its header.
        /// </summary>
        public DataTitleCreateEventArgs(DataGridColumn column, Border title)
        {
            this.Column = column;
            this.Title = title;
        }
        /// <summary>
        /// 数据列
        /// </summary>
        public DataGridColumn Column { get; private set; }
        /// <summary>
        /// 标题控件
        /// </summary>
        public Border Title { get; private set; }
    }
    /// <summary>
    /// 创建单元格时
    /// </summary>
    public class DataCellCreateEventArgs : EventArgs
    {
        /// <summary>
        /// Carries the row's data item, the column and the Border built for that cell.
        /// </summary>
        public DataCellCreateEventArgs(object dataItem, DataGridColumn column, Border cell)
        {
            this.DataItem = dataItem;
            this.Column = column;
            this.Cell = cell;
        }
        /// <summary>
        /// 区数据项
        /// </summary>
        public object DataItem { get; private set; }
        /// <summary>
        /// 数据列
        /// </summary>
        public DataGridColumn Column { get; private set; }
        /// <summary>
        /// 单元格控件
        /// </summary>
        public Border Cell { get; private set; }
    }
}
