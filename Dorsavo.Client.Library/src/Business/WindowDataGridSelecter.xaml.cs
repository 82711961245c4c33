/*
 * A dialog that lets the user pick one or more rows from the table held by a DataGridSelecter and
 * writes the picks into its SelectedRows. On load it builds a label and an input for each filter,
 * then either runs the selecter's query with the filter values as parameters or binds the table
 * that was already supplied. The filter button re-queries when this dialog fetched the data, and
 * otherwise narrows the bound DataView with a RowFilter expression. Single-select returns the
 * highlighted row. Multi-select adds a boolean "_SELECTED" column, which the grid shows as an
 * editable first column, and returns every row in view where it is true.
 */
using System;
using System.Linq;
using System.Data;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.ComponentModel;
using Dorsavo.Query;
using Dorsavo.DataSource;
using Dorsavo.Utils;
using Dorsavo.Controls;
using Dorsavo.Windows;
using Dorsavo.AppService;

namespace Dorsavo.Business
{
    /// <summary>
    /// WindowDataGridSelecter.xaml 的交互逻辑
    /// </summary>
    public partial class WindowDataGridSelecter : DialogWindow
    {
        private DataGridSelecter _selecter;
        /// <summary>
        /// True when the table was supplied before load, false when this dialog queried it;
        /// btnFilter_Click uses it to choose between re-querying and local filtering, and it stays
        /// false after a query fills DataTable.
        /// </summary>
        private bool _hasDataTable;
        /// <summary>
        /// The view bound to the grid; local filtering sets its RowFilter, and multi-select submit
        /// enumerates it, so rows hidden by the current filter are never returned.
        /// </summary>
        private DataView _dynamicTable;

        internal WindowDataGridSelecter(DataGridSelecter selecter)
        {
            InitializeComponent();
            SelfInit(selecter);
        }

        private void SelfInit(DataGridSelecter selecter)
        {
            _selecter = selecter;

            this.dgDatas.AutoGenerateColumns = true;
            this.dgDatas.AutoGeneratingColumn += DgDatas_AutoGeneratingColumn;
            this.dgDatas.MouseDoubleClick += dgData_MouseDoubleClick;
        }

        private void DgDatas_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            // Hidden column names are matched case-insensitively, and those columns are cancelled
            // before any header or read-only handling.
            if (_selecter.HideColumns != null && _selecter.HideColumns.Length > 0 &&
                _selecter.HideColumns.Contains(e.PropertyName, StringComparer.CurrentCultureIgnoreCase))
            {
                e.Cancel = true;
                return;
            }

            // Every column except _SELECTED is read-only and uses the DataColumn Caption as its
            // header, falling back to the column name when the caption is blank; _SELECTED stays
            // editable so its ticks can be toggled, and it is moved to the first position.
            if (string.Compare(e.PropertyName, "_SELECTED", true) != 0)
            {
                e.Column.IsReadOnly = true;

                // The lookup by name works because ItemsSource is this same table's DefaultView,
                // so each generated property is one of its columns.
                string caption = _selecter.DataTable.Columns[e.PropertyName].Caption;
                if (string.IsNullOrWhiteSpace(caption))
                {
                    caption = e.PropertyName;
                }
                e.Column.Header = caption;
            }
            else
            {
                e.Column.DisplayIndex = 0;
                e.Column.Header = "选择";
                e.Column.IsReadOnly = false;
            }
        }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            this.Title = _selecter.FormTitle;

            // The filter panel and the grid columns are rebuilt from scratch on each load, so
            // controls and columns from an earlier load don't pile up.
            this.pnlFilters.Children.Clear();
            if (_selecter.Filters.Count > 0)
            {
                CreateFilterControls();
            }
            else
            {
                this.grdFilters.Visibility = Visibility.Collapsed;
            }

            this.dgDatas.Columns.Clear();
            // A null table means the data has to come from the selecter's query node.
            if (_selecter.DataTable == null)
            {
                _hasDataTable = false;
                QueryAndShow(true);
            }
            else
            {
                _hasDataTable = true;
                BindAndShow(true);
            }
        }

        /// <summary>
        /// Each input's Tag holds its FilterControlInfo, and the filter code later finds inputs by
        /// that Tag alone, so the untagged labels and the filter button are skipped.
        /// </summary>
        private void CreateFilterControls()
        {
            this.grdFilters.Visibility = Visibility.Visible;

            TextBlock lb;
            foreach (FilterControlInfo filter in _selecter.Filters)
            {
                lb = new TextBlock();
                lb.Text = filter.LabelText;
                lb.VerticalAlignment = VerticalAlignment.Center;
                lb.Margin = new Thickness(10, 0, 0, 0);
                this.pnlFilters.Children.Add(lb);
                // A filter whose control type matches neither case gets a label but no input.
                switch (filter.ControlType)
                {
                    case FilterControlType.TextBox:
                        TelleraTextBox edt = new TelleraTextBox();
                        edt.Height = 25;
                        edt.Width = filter.CtrlWidth;
                        edt.Text = (string)filter.InitValue;
                        edt.Tag = filter;
                        this.pnlFilters.Children.Add(edt);
                        break;
                    case FilterControlType.DatePicker:
                        TelleraDatePicker dtp = new TelleraDatePicker();
                        dtp.Width = filter.CtrlWidth;
                        dtp.Height = 25;
                        dtp.Value = (DateTime)filter.InitValue;
                        dtp.Tag = filter;
                        this.pnlFilters.Children.Add(dtp);
                        break;
                }
            }

            TelleraToolButton btn = new TelleraToolButton();
            btn.Content = "过滤";
            btn.Margin = new Thickness(6, 2, 6, 2);
            btn.IconType = TelleraIconType.Filter;
            btn.Height = 25;
            btn.Padding = new Thickness(5, 0, 5, 0);
            btn.Click += btnFilter_Click;
            this.pnlFilters.Children.Add(btn);
        }

        /// <summary>
        /// Makes one Parameter per tagged input, named by ParameterName and carrying the raw text
        /// or date. The value is not trimmed, and it stays null for an element of any other kind.
        /// </summary>
        private void QueryAndShow(bool isFirst)
        {
            ParameterCollection ps = new ParameterCollection();
            foreach (FrameworkElement element in this.pnlFilters.Children)
            {
                FilterControlInfo info = element.Tag as FilterControlInfo;
                if (info == null) { continue; }

                object parValue = null;
                if (element is TextBox)
                {
                    parValue = ((TextBox)element).Text;
                }
                else if (element is TelleraDatePicker)
                {
                    parValue = ((TelleraDatePicker)element).Value;
                }

                Parameter par = new Parameter(info.ParameterName, parValue);
                ps.Add(par);
            }

            // The query result replaces the selecter's DataTable in the first callback, and
            // binding runs in the second, which reads that stored table.
            this.ShowWaitPromptAsync(string.Empty,
                a =>
                {
                    _selecter.DataTable = QueryService.ExecuteSelect(_selecter.QueryNode, ps);
                },
                a =>
                {
                    this.BindAndShow(isFirst);
                });
        }

        private void BindAndShow(bool isFist)
        {
            // _SELECTED is added only once per table, so a rebind after re-querying the same table
            // doesn't try to add it again.
            if (_selecter.IsMultiSelect && !_selecter.DataTable.Columns.Contains("_SELECTED"))
            {
                _selecter.DataTable.Columns.Add("_SELECTED", typeof(bool)).DefaultValue = false;
            }

            _dynamicTable = _selecter.DataTable.DefaultView;
            this.dgDatas.ItemsSource = _dynamicTable;

            // Preselection runs only on the first bind, so a re-query from the filter button
            // doesn't reapply IdValues. Each match becomes SelectedItem in turn, so the last match
            // in view order ends up highlighted; in multi-select every match is also ticked.
            if (isFist && _selecter.IdValues != null)
            {
                string value;
                foreach (DataRowView drv in _dynamicTable)
                {
                    // Ids are compared as strings, and a null id becomes an empty string.
                    value = DbValueConvert.ToString(drv[_selecter.IdField], string.Empty);
                    if (_selecter.IdValues.Contains(value))
                    {
                        this.dgDatas.SelectedItem = drv;
                        if (_selecter.IsMultiSelect)
                        {
                            drv["_SELECTED"] = true;
                        }
                    }
                }
            }
        }

        private void btnFilter_Click(object sender, EventArgs e)
        {
            if (!_hasDataTable)
            {
                QueryAndShow(false);
                return;
            }

            if (_dynamicTable != null)
            {
                // Each clause starts with " AND ". For example, " AND NAME LIKE '%ab%' AND CODE =
                // '01'" loses its first four characters and becomes " NAME LIKE '%ab%' AND CODE =
                // '01'".
                string filter = string.Empty;
                foreach (FrameworkElement element in this.pnlFilters.Children)
                {
                    FilterControlInfo info = element.Tag as FilterControlInfo;
                    if (info != null)
                    {
                        if (element is TextBox)
                        {
                            string text = ((TextBox)element).Text.Trim();
                            if (text != "")
                            {
                                if (info.ParameterType == GeneralDbType.AnsiString)
                                {
                                    // Text filters on AnsiString parameters become substring LIKE
                                    // matches; any other type is compared with "=" against the
                                    // quoted text.
                                    filter += string.Format(" AND {0} LIKE '%{1}%'", info.ParameterName, EscapeLikeValue(text));
                                }
                                else
                                {
                                    // Single quotes are doubled so the text stays inside the
                                    // quoted literal of the filter expression.
                                    filter += string.Format(" AND {0} = '{1}'", info.ParameterName, text.Replace("'", "''"));
                                }
                            }
                        }
                        else if (element is TelleraDatePicker)
                        {
                            // A date filter is a lower bound from the start of the picked day,
                            // written in the format DateUtils.DateToStr produces; an empty picker
                            // adds no clause.
                            if (((TelleraDatePicker)element).Value.HasValue)
                            {
                                filter += string.Format(" AND {0} >= '{1}'",
                                    info.ParameterName, DateUtils.DateToStr(((TelleraDatePicker)element).Value.Value.Date));
                            }
                        }
                    }
                }

                // An empty filter clears any earlier RowFilter, so all rows show again.
                if (filter == string.Empty)
                {
                    _dynamicTable.RowFilter = string.Empty;
                }
                else
                {
                    _dynamicTable.RowFilter = filter.Substring(4);
                }
            }
        }

        /// <summary>
        /// Makes text safe inside a DataView LIKE pattern. The wildcard and bracket characters are
        /// wrapped in brackets so they match literally, and apostrophes are doubled: "50%" becomes
        /// "50[%]", and "O'Neil" becomes "O''Neil".
        /// </summary>
        private static string EscapeLikeValue(string value)
        {
            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                switch (c)
                {
                    case '[':
                    case ']':
                    case '*':
                    case '%':
                        sb.Append('[').Append(c).Append(']');
                        break;
                    case '\'':
                        sb.Append("''");
                        break;
                    default:
                        sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }

        private void dgData_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Double-click completes only single-select; in multi-select rows are chosen through
            // the _SELECTED ticks instead.
            if (this.dgDatas.SelectedItem != null &&
                !_selecter.IsMultiSelect)
            {
                _selecter.SelectedRows.Clear();
                DataRow addedRow = (this.dgDatas.SelectedItem as DataRowView).Row;
                _selecter.SelectedRows.Add(addedRow);
                // Setting DialogResult ends the dialog with a positive result.
                this.DialogResult = true;
            }
        }

        protected override void btnSubmitClick()
        {
            if (!_selecter.IsMultiSelect)
            {
                DataRowView drv = this.dgDatas.SelectedItem as DataRowView;
                // With no highlighted row, a warning is shown and the dialog stays open.
                if (drv == null)
                {
                    this.ShowWarning("请先选择数据行！", "", MessageBoxButton.OK);
                    return;
                }

                _selecter.SelectedRows.Clear();
                DataRow addedRow = drv.Row;
                _selecter.SelectedRows.Add(addedRow);
            }
            else
            {
                // In multi-select SelectedRows can end up empty when nothing is ticked, and the
                // dialog still closes with true.
                _selecter.SelectedRows.Clear();
                foreach (DataRowView drv in _dynamicTable)
                {
                    // The converter falls back to false when a cell can't be read as a boolean.
                    if (DbValueConvert.ToBoolean(drv["_SELECTED"], false))
                    {
                        _selecter.SelectedRows.Add(drv.Row);
                    }
                }
            }

            this.DialogResult = true;
        }

        protected override void btnCnacelClick()
        {
            // Cancel leaves SelectedRows as it was.
            this.DialogResult = false;
        }
    }
}
