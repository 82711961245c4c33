/*
 * Runs a dialog that edits a working copy of a DataGridPrinter and passes the result back only on
 * OK. The copy is made by writing the source printer's settings to a memory stream and reading
 * them into a new printer bound to the same grid; OK copies them back into the source the same
 * way. Lengths are shown in millimetres and stored in pixels, converted with the printer's static
 * helpers. CheckApplyValue moves every control value into the copy and runs before both OK and
 * save-as-default; the column widths it applies go straight onto the shared grid's columns.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using Dorsavo.Utils;
using Dorsavo.Windows;

namespace Dorsavo.Controls.DataGridPrinters
{
    public partial class GridPrintConfig : WindowBase
    {

        /// <summary>
        /// The printer the dialog was opened for; it receives the copy on OK and gets the reset and
        /// save-default notifications.
        /// </summary>
        private DataGridPrinter _source;
        /// <summary>
        /// The working copy that all controls read from and write to.
        /// </summary>
        private DataGridPrinter _printer;
        /// <summary>
        /// One row per grid column, bound to dgColumnPrints; each row's parent is this same
        /// collection.
        /// </summary>
        private ObservableCollection<ColumnPrintClass> _columns;

        public GridPrintConfig (DataGridPrinter source)
        {
            InitializeComponent();
            // Uses each family name as both text and value, so PageLoaded can match it against the
            // printer's FontFamily.Source.
            foreach (var family in Fonts.SystemFontFamilies)
                this.cmbFontFamily.Items.Add(new TextValueItem<string>(family.Source, family.Source));
            this.SelfInit(source);
        }

        private void SelfInit (DataGridPrinter source)
        {
            _source = source;

            _printer = new DataGridPrinter();
            // The copy shares the source's DataGrid instance, and it is set before the stream is
            // read.
            _printer.DataGrid = source.DataGrid;

            using (var ms = new MemoryStream())
            {
                source.WriteToStream(ms);
                // Rewinds so that reading starts at the first byte written.
                ms.Position = 0;
                _printer.ReadFromStream(ms);
            }


            _columns = new ObservableCollection<ColumnPrintClass>();
            this.SelfInit();
        }

        private void SelfInit ()
        {
            // Goes back to the first tab each time the rows are rebuilt, including after a reset.
            this.tabControl.SelectedIndex = 0;

            _columns.Clear();
            foreach (var column in _printer.DataGrid.Columns)
            {
                var item = new ColumnPrintClass(_columns);

                double width;
                // A width stored in AdjustColumnWidths takes priority over the grid's rendered
                // width; either one is in pixels and is shown in millimetres.
                if (!_printer.AdjustColumnWidths.TryGetValue(column, out width))
                {
                    width = column.ActualWidth;
                }

                item.ColumnWidth = DataGridPrinter.XPixelToMM(width);
                item.ColumnName = (column.Header ?? string.Empty).ToString();

                // A column is ticked when ColumnPrints holds the same column instance.
                foreach (var c in _printer.ColumnPrints)
                {
                    if (c == column)
                    {
                        item.IsSelect = true;
                        break;
                    }
                }

                // Set after width and selection so that those setters do not recompute shares over
                // a half-built list; the single CalcPrecWidths call below covers every row.
                item.Column = column;

                _columns.Add(item);
            }

            // Shares are computed over the whole collection, so any row can make the call; with no
            // columns there is no row to call it on.
            if (_columns.Count > 0)
            {
                _columns[0].CalcPrecWidths();
            }
        }

        protected override void PageLoaded (RoutedEventArgs e)
        {
            // Margins are shown and saved as a single value: the left margin is read here, and
            // CheckApplyValue applies it to all four sides.
            this.edtPageSizeWidth.Text = DataGridPrinter.XPixelToMM(_printer.PageSize.Width).ToString();
            this.edtPageSizeHeight.Text = DataGridPrinter.YPixelToMM(_printer.PageSize.Height).ToString();
            this.edtPageMargin.Text = DataGridPrinter.XPixelToMM(_printer.PageMargins.Left).ToString();
            // Falls back to the first font when the printer's family is not in the system list.
            this.cmbFontFamily.SelectedIndex = 0;
            foreach (TextValueItem<string> item in this.cmbFontFamily.Items)
            {
                if (item.Value == _printer.FontFamily.Source)
                {
                    this.cmbFontFamily.SelectedItem = item;
                    break;
                }
            }
            this.cmbFontSize.Text = _printer.FontSize.ToString();
            // A height of 0 or less shows as an empty box, which CheckApplyValue turns back into
            // 0.
            if (_printer.TitleHeight > 0)
            {
                this.edtTitleHeight.Text = DataGridPrinter.YPixelToMM(_printer.TitleHeight).ToString();
            }
            else
            {
                this.edtTitleHeight.Text = string.Empty;
            }
            this.titleConfig.ShowToInterface(_printer.TitleBlock);

            if (_printer.DataRowHeight > 0)
            {
                this.edtDataRowHeight.Text = DataGridPrinter.YPixelToMM(_printer.DataRowHeight).ToString();
            }
            else
            {
                this.edtDataRowHeight.Text = string.Empty;
            }
            this.cbIsFillEmptyRow.IsChecked = _printer.IsFillEmptyRow;
            // The combo index is the enum value cast to int, so the items in each combo must
            // follow the enum's order.
            this.cmbNumColumnType.SelectedIndex = (int)_printer.NumColumnType;
            this.cmbColumnType.SelectedIndex = (int)_printer.ColumnType;
            this.dgColumnPrints.ItemsSource = _columns;

            if (_printer.HeaderHeight > 0)
            {
                this.edtHeaderHeight.Text = DataGridPrinter.YPixelToMM(_printer.HeaderHeight).ToString();
            }
            else
            {
                this.edtHeaderHeight.Text = string.Empty;
            }
            this.dgHeaders.ItemsSource = _printer.HeaderBlocks;

            if (_printer.FooterHeight > 0)
            {
                this.edtFooterHeight.Text = DataGridPrinter.YPixelToMM(_printer.FooterHeight).ToString();
            }
            else
            {
                this.edtFooterHeight.Text = string.Empty;
            }
            this.dgFooters.ItemsSource = _printer.FooterBlocks;

            this.writermarkConfig.ShowToInterface(_printer.Writermark);
        }

        /// <summary>
        /// Resets the copy and passes the reset copy to the source, then rebuilds the rows before
        /// refilling the controls, since PageLoaded rebinds that collection. PageLoaded never reads
        /// its argument, so null is passed.
        /// </summary>
        private void ResetDefaultButton_Click (Object sender, RoutedEventArgs e)
        {
            _printer.Reset(false);
            _source.OnResetSetting(_printer);
            this.SelfInit();
            this.PageLoaded(null);
        }

        /// <summary>
        /// Applies the controls to the copy first, so the saved default matches what is on screen;
        /// nothing is sent when validation fails.
        /// </summary>
        private void SaveDefaultButton_Click (Object sender, RoutedEventArgs e)
        {
            if (!this.CheckApplyValue())
            {
                return;
            }

            _source.OnSaveDefault(_printer);
        }

        /// <summary>
        /// Returns false only when the page size is blank or not above 0, and that check comes
        /// first, so a rejected input leaves the copy untouched. Every other field is written even
        /// when blank: a blank length becomes 0 and a blank margin becomes a zero Thickness.
        /// </summary>
        private bool CheckApplyValue ()
        {
            // check pagesize adjust columns
            if (string.IsNullOrWhiteSpace(this.edtPageSizeWidth.Text)
                || string.IsNullOrWhiteSpace(this.edtPageSizeHeight.Text))
            {
                ShowWarning("请输入页面大小！", "", MessageBoxButton.OK);
                return false;
            }

            // Millimetres are converted to pixels before the check, so a size of 0 mm or less is
            // rejected.
            var w = DataGridPrinter.MMToXPixel(this.edtPageSizeWidth.AsDouble);
            var h = DataGridPrinter.MMToYPixel(this.edtPageSizeHeight.AsDouble);
            if (w <= 0 || h <= 0)
            {
                ShowWarning("页面大小不能小于 0，请重新输入！", "", MessageBoxButton.OK);
                return false;
            }
            _printer.PageSize = new Size(w, h);

            if (!string.IsNullOrWhiteSpace(this.edtPageMargin.Text))
            {
                _printer.PageMargins = new Thickness(DataGridPrinter.MMToXPixel(this.edtPageMargin.AsDouble));
            }
            else
            {
                _printer.PageMargins = new Thickness(0);
            }

            _printer.FontFamily = new FontFamily(((TextValueItem<string>)this.cmbFontFamily.SelectedItem).Value);
            // The size box is editable; text that is not a number keeps the current size.
            if (Double.TryParse(this.cmbFontSize.Text, out double fontSize)) _printer.FontSize = fontSize;

            if (!string.IsNullOrWhiteSpace(this.edtTitleHeight.Text))
            {
                _printer.TitleHeight = DataGridPrinter.MMToYPixel(this.edtTitleHeight.AsDouble);
            }
            else
            {
                _printer.TitleHeight = 0;
            }
            this.titleConfig.SaveToSetting(_printer.TitleBlock);

            if (!string.IsNullOrWhiteSpace(this.edtDataRowHeight.Text))
            {
                _printer.DataRowHeight = DataGridPrinter.MMToYPixel(this.edtDataRowHeight.AsDouble);
            }
            else
            {
                _printer.DataRowHeight = 0;
            }
            _printer.IsFillEmptyRow = this.cbIsFillEmptyRow.IsChecked ?? false;
            _printer.NumColumnType = (NumColumnType)this.cmbNumColumnType.SelectedIndex;
            _printer.ColumnType = (ColumnPrintType)this.cmbColumnType.SelectedIndex;

            // ColumnPrints is rebuilt from the ticked rows, in grid column order.
            _printer.ColumnPrints.Clear();
            foreach (var column in _columns)
            {
                if (column.IsSelect)
                {
                    _printer.ColumnPrints.Add(column.Column);
                }

                // Each row's width, ticked or not, becomes a fixed pixel width on the real grid
                // column and is recorded in AdjustColumnWidths, where SelfInit reads it back next
                // time.
                column.Column.Width = new DataGridLength(DataGridPrinter.MMToXPixel(column.ColumnWidth));
                _printer.AdjustColumnWidths[column.Column] = column.Column.Width.Value;
            }

            if (!string.IsNullOrWhiteSpace(this.edtHeaderHeight.Text))
            {
                _printer.HeaderHeight = DataGridPrinter.MMToYPixel(this.edtHeaderHeight.AsDouble);
            }
            else
            {
                _printer.HeaderHeight = 0;
            }

            if (!string.IsNullOrWhiteSpace(this.edtFooterHeight.Text))
            {
                _printer.FooterHeight = DataGridPrinter.MMToYPixel(this.edtFooterHeight.AsDouble);
            }
            else
            {
                _printer.FooterHeight = 0;
            }
            this.writermarkConfig.SaveToSetting(_printer.Writermark);
            return true;
        }

        /// <summary>
        /// If validation fails, the dialog stays open. Otherwise the copy is serialized and read
        /// back into the source, and setting DialogResult closes the dialog.
        /// </summary>
        private void OKButton_Click (Object sender, RoutedEventArgs e)
        {
            if (!this.CheckApplyValue())
            {
                return;
            }

            using (var ms = new MemoryStream())
            {
                _printer.WriteToStream(ms);
                ms.Position = 0;

                _source.ReadFromStream(ms);
            }

            this.DialogResult = true;
        }

        /// <summary>
        /// Discards the working copy; column widths that a save-as-default already applied to the
        /// grid are not undone here.
        /// </summary>
        private void CancelButton_Click (Object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void btnDataTitleSet_Click (Object sender, RoutedEventArgs e)
        {
            // Edits the data title settings in a pop-up; they are written back only when the
            // pop-up closes with OK.
            var config = new TextLabelConfig();
            config.ShowToInterface(_printer.DataTitleSetting);

            this.ShowConfigWindow("数据标题设置", 510, 240, config, (ret) =>
            {
                if (ret)
                {
                    config.SaveToSetting(_printer.DataTitleSetting);
                }
                return;
            });
        }

        private void btnDataRowSet_Click (Object sender, RoutedEventArgs e)
        {
            // As with the title, the row settings change only on OK.
            var config = new TextLabelConfig();
            config.ShowToInterface(_printer.DataCellSetting);

            this.ShowConfigWindow("数据行设置", 510, 240, config, (ret) =>
            {
                if (ret)
                {
                    config.SaveToSetting(_printer.DataCellSetting);
                }
                return;
            });
        }

        /// <summary>
        /// The new block joins HeaderBlocks and is selected before its editor opens, so cancelling
        /// the editor still leaves a block with default settings in the list.
        /// </summary>
        private void btnHeaderAdd_Click (Object sender, RoutedEventArgs e)
        {
            var item = new GridTextLabel(_printer);
            _printer.HeaderBlocks.Add(item);
            this.dgHeaders.SelectedItem = item;
            this.btnHeaderSet_Click(sender, e);
        }

        /// <summary>
        /// Does nothing when no block is selected.
        /// </summary>
        private void btnHeaderDel_Click (Object sender, RoutedEventArgs e)
        {
            var item = this.dgHeaders.SelectedItem as GridTextLabel;
            if (item != null)
            {
                _printer.HeaderBlocks.Remove(item);
            }
        }

        /// <summary>
        /// Edits the selected block in a modal GridLabelConfig window and saves it only when that
        /// window closes with OK.
        /// </summary>
        private void btnHeaderSet_Click (Object sender, RoutedEventArgs e)
        {
            var item = this.dgHeaders.SelectedItem as GridTextLabel;
            if (item != null)
            {
                var config = new GridLabelConfig();
                config.ShowToInterface(item);

                this.ShowConfigWindow("页头设置", 520, 320, config, (ret) =>
                {
                    if (ret)
                    {
                        config.SaveToSetting(item);
                    }
                    return;
                });
            }
        }

        /// <summary>
        /// Follows the same flow as adding a header: the block stays in FooterBlocks even if its
        /// editor is cancelled.
        /// </summary>
        private void btnFooterAdd_Click (Object sender, RoutedEventArgs e)
        {
            var item = new GridTextLabel(_printer);
            _printer.FooterBlocks.Add(item);
            this.dgFooters.SelectedItem = item;
            this.btnFooterSet_Click(sender, e);
        }

        private void btnFooterDel_Click (Object sender, RoutedEventArgs e)
        {
            var item = this.dgFooters.SelectedItem as GridTextLabel;
            if (item != null)
            {
                _printer.FooterBlocks.Remove(item);
            }
        }

        /// <summary>
        /// Does nothing without a selection; otherwise the block is saved only on OK.
        /// </summary>
        private void btnFooterSet_Click (Object sender, RoutedEventArgs e)
        {
            var item = this.dgFooters.SelectedItem as GridTextLabel;
            if (item != null)
            {
                var config = new GridLabelConfig();
                config.ShowToInterface(item);

                this.ShowConfigWindow("页脚设置", 520, 320, config, (ret) =>
                {
                    if (ret)
                    {
                        config.SaveToSetting(item);
                    }
                    return;
                });
            }
        }

        /// <summary>
        /// Builds a modal window around content, which fills the top row above a 30-pixel bar
        /// holding OK and Cancel. Each button sets DialogResult, and that closes the modal window;
        /// the Closed handler passes the result to closeCallback, with false when the window closes
        /// any other way. ShowDialog blocks until the window closes.
        /// </summary>
        private void ShowConfigWindow (string title, int width, int height, UserControl content, Action<bool> closeCallback)
        {
            var grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(30, GridUnitType.Pixel), });
            grid.Children.Add(content);

            var border = new TelleraButtonBorder();
            Grid.SetRow(border, 1);
            grid.Children.Add(border);

            var spl = new StackPanel() { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, };
            border.Child = spl;

            var window = new WindowBase();
            window.Title = title;
            window.Width = width;
            window.Height = height;
            window.Content = grid;
            window.Closed += (win, ee) =>
            {
                var wnd = win as WindowBase;
                var ret = wnd.DialogResult ?? false;
                closeCallback(ret);
                return;
            };

            var OKButton = new TelleraToolButton();
            OKButton.Content = "确定";
            OKButton.Width = 70;
            OKButton.Height = 24;
            OKButton.IconType = TelleraIconType.Confirm;
            OKButton.HorizontalAlignment = HorizontalAlignment.Right;
            OKButton.Margin = new Thickness(0, 4, 10, 4);
            OKButton.Click += (ss, ee) =>
            {
                window.DialogResult = true;
                return;
            };
            Grid.SetRow(OKButton, 1);
            spl.Children.Add(OKButton);

            var CancelButton = new TelleraToolButton();
            CancelButton.Content = "取消";
            CancelButton.Width = 70;
            CancelButton.Height = 24;
            CancelButton.IconType = TelleraIconType.Cancel;
            CancelButton.HorizontalAlignment = HorizontalAlignment.Right;
            CancelButton.Margin = new Thickness(0, 4, 20, 4);
            CancelButton.Click += (ss, ee) =>
            {
                window.DialogResult = false;
                return;
            };
            Grid.SetRow(CancelButton, 1);
            spl.Children.Add(CancelButton);

            window.ShowDialog();
        }

    }
}
