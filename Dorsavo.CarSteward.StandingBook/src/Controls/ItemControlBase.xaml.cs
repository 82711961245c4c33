/*
 * Base for a WPF user control that lists records of one item kind for a vehicle or for the whole
 * enterprise, and manages their draft, submit and archive workflow. RefreshData binds the control
 * to a page and an optional vehicle row, adjusts the toolbar and panels, then runs a query whose
 * filters are snapshotted into fields so "load more" can fetch following batches with the same
 * criteria. Subclasses supply the grid through CreateDataGrid, which the lazy dgList property
 * calls on first access, and the edit dialog through CreateEditWindow. Add, edit, delete, submit,
 * archive and audit handlers check the row's STATE and owner before calling the service on a
 * background worker, then update the local row.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Dorsavo.CarSteward.Controls;
using Dorsavo.CarSteward.Converter;
using Dorsavo.CarSteward.Services;
using Dorsavo.CarSteward.Utils;
using Dorsavo.Common;
using Dorsavo.Controls;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.Utils;
using Xceed.Wpf.Toolkit;

namespace Dorsavo.CarSteward.StandingBook.Controls
{
    /// <summary>
    /// ItemControlBase.xaml 的交互逻辑
    /// </summary>
    public abstract partial class ItemControlBase : UserControl, ItemControlIntf
    {
        #region 字段

        /// <summary>
        /// Backing field for dgList; stays null until that property first builds the grid, and
        /// DefaultView_ListChanged reads it directly, so it must only run after a query has bound
        /// the grid.
        /// </summary>
        private TelleraDataGrid _dgList;
        /// <summary>
        /// Car number or plate number captured at query time; _paramType says which one it holds.
        /// </summary>
        private string _carNumOrPlateNumber = "";
        /// <summary>
        /// Comma-separated state filter taken from the combo's Value, e.g. "0,1" or "10", or empty
        /// for all.
        /// </summary>
        private string _stateStr = "";
        internal IPageBaseIntf _page;
        /// <summary>
        /// Vehicle row the control is bound to; null means the control lists records for all
        /// vehicles and shows its own plate and state filters.
        /// </summary>
        protected DataRow _carDataRow;

        /// <summary>
        /// RECORD_ID of the last row loaded, passed back to the service so the next batch starts
        /// after it; 0 before any row is loaded, which makes "load more" do nothing.
        /// </summary>
        private long _lastRecordId;

        /// <summary>
        /// 0-车辆编号，1-车牌号
        /// </summary>
        private int _paramType;

        /// <summary>
        /// Query date range snapshotted when the query runs, so later batches reuse the same range
        /// even if the pickers change; DateUtils.DbMinValue when a picker is empty.
        /// </summary>
        private DateTime _beginTime;
        private DateTime _endTime;
        #endregion

        #region 属性
        /// <summary>
        /// 标示对应哪个台账项
        /// </summary>
        public abstract int ItemId { get; }

        /// <summary>
        /// 原始记录名称
        /// </summary>
        public abstract string RecordTitle { get; }

        /// <summary>
        /// Subclass builds its grid, assigns it to dgList through the ref parameter and returns the
        /// element to place in the layout, which may be the grid or a container around it.
        /// </summary>
        protected abstract FrameworkElement CreateDataGrid(ref TelleraDataGrid dgList);

        /// <summary>
        /// Subclass returns the dialog for the given edit type (new, update or view) bound to the
        /// row; callers treat a ShowDialog result of true as a saved change.
        /// </summary>
        public abstract ItemControlBase_Edit CreateEditWindow(int editType, DataRow row);
        #endregion

        /// <summary>
        /// The XAML must be loaded before SelfInit, since SelfInit fills cmbState and the date
        /// pickers.
        /// </summary>
        public ItemControlBase()
        {
            InitializeComponent();
            SelfInit();
        }

        /// <summary>
        /// 自身初始化
        /// </summary>
        private void SelfInit()
        {
            // Each item's Value is the state filter sent to the query: empty for all, "0,1" for
            // unarchived (states 0 and 1), "10" for archived.
            cmbState.Items.Add(new TextValueItem("<全部>", ""));
            cmbState.Items.Add(new TextValueItem("未存档", "0,1"));
            cmbState.Items.Add(new TextValueItem("已存档", "10"));
            cmbState.DisplayMemberPath = "Text";
            cmbState.SelectedValuePath = "Value";
            cmbState.SelectedIndex = 0;

            // Default range covers the past year up to now.
            dpBeginTime.Value = DateTime.Now.AddYears(-1);
            dpEndTime.Value = DateTime.Now;
        }

        /// <summary>
        /// 是否能显示“记录为空”
        /// </summary>
        protected virtual bool IsCanShowNoInfo
        {
            get { return false; }
        }

        /// <summary>
        /// Shows one workflow per ArchiveMode: mode 0 archives directly with btnArchive; mode 1
        /// uses btnSubmit plus the audit panel. RefreshData calls this before narrowing pnlAudit
        /// further by audit right.
        /// </summary>
        protected virtual void InitControl()
        {
            btnArchive.Visibility = Tellera3250.ArchiveMode == 0 ? Visibility.Visible : Visibility.Collapsed;
            btnSubmit.Visibility = Tellera3250.ArchiveMode == 1 ? Visibility.Visible : Visibility.Collapsed;
            pnlAudit.Visibility = Tellera3250.ArchiveMode == 1 ? Visibility.Visible : Visibility.Collapsed;
        }

        #region ItemControlIntf 接口

        /// <summary>
        /// 控制用户控件根节点的显示隐藏。
        /// </summary>
        Visibility ItemControlIntf.Visibility
        {
            get { return this.Visibility; }
            set { this.Visibility = value; }
        }

        #endregion

        /// <summary>
        /// 在切换控件时重新加载
        /// </summary>
        /// <param name="page"></param>
        /// <param name="carDataRow"></param>
        public virtual void RefreshData(IPageBaseIntf page, DataRow carDataRow)
        {
            // The page must be set before btnQuery_Click at the end, which needs it for the wait
            // prompt; the vehicle row must be set before dgList is first built, because the
            // builder hides the first column when a vehicle is bound.
            _page = page;
            _carDataRow = carDataRow;
            InitControl();
            // Without a vehicle the user needs the plate and state filters, and the toolbar stays
            // a separate bar with a top border.
            if (carDataRow == null)
            {
                pnlPlateNumber.Visibility = Visibility.Visible;
                pnlState.Visibility = Visibility.Visible;
                bdrSep1.Visibility = Visibility.Collapsed;
                tbToolBar.Visibility = Visibility.Visible;
                tbToolBar.BorderThickness = new Thickness(0, 1, 0, 0);
            }
            else
            {
                pnlPlateNumber.Visibility = Visibility.Collapsed;
                pnlState.Visibility = Visibility.Collapsed;
                bdrSep1.Visibility = Visibility.Visible;
                // Toolbar items are copied into an array first because the loop removes them from
                // the collection it would otherwise be enumerating; each is then moved into
                // pnlToolBar.
                UIElement[] items = new UIElement[tbToolBar.Items.Count];
                tbToolBar.Items.CopyTo(items, 0);
                foreach (UIElement item in items)
                {
                    tbToolBar.Items.Remove(item);
                    pnlToolBar.Children.Add(item);
                }
                tbToolBar.Visibility = Visibility.Collapsed;
            }
            // pnlAudit is visible here only when InitControl chose ArchiveMode 1, so the audit
            // panel shows only in that mode and only for users with audit right.
            if (pnlAudit.Visibility == Visibility.Visible && Tellera3250.HasAuditRight)
            {
                pnlAudit.Visibility = Visibility.Visible;
            }
            else
            {
                pnlAudit.Visibility = Visibility.Collapsed;
            }
            // Always reloads from the first batch, discarding any rows loaded earlier.
            btnQuery_Click(null, null);
        }

        /// <summary>
        /// Runs once per query after the grid is bound: updates the empty notice now and then
        /// whenever the new table's view changes, for example after add, delete or merge.
        /// </summary>
        protected virtual void OnQueryed(TelleraDataTable table)
        {
            DefaultView_ListChanged(null, null);
            table.DefaultView.ListChanged += DefaultView_ListChanged;
        }

        private void DefaultView_ListChanged(object sender, ListChangedEventArgs e)
        {
            // The grid shows the "no records" panel only when its bound view has no rows; before
            // any binding there is nothing to judge, so the panel is left alone.
            DataView dv = _dgList.ItemsSource as DataView;
            if (dv == null)
            {
                return;
            }
            pnlNoInfo.Visibility = (dv.Count == 0) ? Visibility.Visible : Visibility.Collapsed;
        }

        internal void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            // Resets paging so the service returns the first batch.
            _lastRecordId = 0;
            _paramType = 0;
            // A bound vehicle fixes the search to its CAR_NUM; otherwise the filter panel's car
            // number is used, and if that is empty the plate number is used with _paramType 1.
            _carNumOrPlateNumber = _carDataRow == null ? "" : DbValueConvert.ToString(_carDataRow["CAR_NUM"]);
            if (string.IsNullOrEmpty(_carNumOrPlateNumber))
            {
                string carNumOrPlate = pnlPlateNumber.CarNum;
                if (string.IsNullOrEmpty(carNumOrPlate))
                {
                    _paramType = 1; //如果车辆编号为空则按车牌号查询
                    carNumOrPlate = pnlPlateNumber.PlateNumber;
                }
                _carNumOrPlateNumber = carNumOrPlate;
            }
            // Converts the combo's Value (e.g. "0,1") into the state filter string.
            _stateStr = DbValueConvert.ToString(cmbState.SelectedValue);
            _beginTime = DateUtils.DbMinValue;
            if (dpBeginTime.Value.HasValue)
            {
                _beginTime = dpBeginTime.Value.Value;
            }
            _endTime = DateUtils.DbMinValue;
            if (dpEndTime.Value.HasValue)
            {
                _endTime = dpEndTime.Value.Value;
            }
            // The service call runs in the worker delegate and the grid is updated in the
            // completion delegate; all query arguments come from fields set just above.
            _page.ShowWaitPromptAsync("", delegate(DoWorkEventArgs ee)
            {
                ee.Result = ECS_StandingBook_Service.QueryCarRecordTable(20, _lastRecordId, ItemId,
                                                                         LoginUserInfo.Current.EntCode,
                                                                         _paramType, _carNumOrPlateNumber, _stateStr,
                                                                         _beginTime, _endTime);
            }, delegate(RunWorkerCompletedEventArgs ee)
            {
                // Remembers the last row's RECORD_ID for "load more"; if the batch is empty it
                // stays 0 and "load more" is disabled in effect.
                var table = ee.Result as TelleraDataTable;
                if (table.Rows.Count > 0)
                {
                    _lastRecordId = DbValueConvert.ToInt64(table.Rows[table.Rows.Count - 1]["RECORD_ID"]);
                }
                lblTotalCount.Text = "当前共加载：" + table.Rows.Count + " 条";
                dgList.ItemsSource = table.DefaultView;
                // Selecting the first row raises SelectionChanged to set the buttons; with no rows
                // there is no selection change, so the handler is called directly to disable them.
                if (table.Rows.Count > 0)
                {
                    dgList.SelectedIndex = 0;
                }
                else
                {
                    dgList_SelectionChanged(null, null);
                }
                OnQueryed(table);
            });
        }

        /// <summary>
        /// Loads the next batch after _lastRecordId with the filters snapshotted by the last query
        /// and merges it into the current table.
        /// </summary>
        private void lnkQueryMore_Click(object sender, RoutedEventArgs e)
        {
            var dv = dgList.ItemsSource as DataView;
            if (dv == null || dv.Count == 0)
            {
                return;
            }
            // 0 means the last query returned nothing, so there is no position to continue from.
            if (_lastRecordId == 0)
            {
                return;
            }
            _page.ShowWaitPromptAsync("", delegate(DoWorkEventArgs ee)
            {
                ee.Result = ECS_StandingBook_Service.QueryCarRecordTable(20, _lastRecordId, ItemId,
                                                                         LoginUserInfo.Current.EntCode,
                                                                         _paramType, _carNumOrPlateNumber, _stateStr,
                                                                         _beginTime, _endTime);
            }, delegate(RunWorkerCompletedEventArgs ee)
            {
                // Scrolls to what was the last row before the merge, so new rows appear just below
                // the visible area.
                dgList.ScrollIntoView(dv[dv.Count - 1]);
                var table = ee.Result as DataTable;
                // An empty batch leaves _lastRecordId as is, so another click asks for the same
                // position again.
                if (table.Rows.Count == 0)
                {
                    _page.ShowWarning("已没有更多数据！");
                    return;
                }
                _lastRecordId = DbValueConvert.ToInt64(table.Rows[table.Rows.Count - 1]["RECORD_ID"]);
                // DataTable.Merge adds the new rows to the bound table, matching rows by primary
                // key, so the grid updates through the same view; the count is read from the view
                // after the merge.
                dv.Table.Merge(table);
                lblTotalCount.Text = "当前共加载：" + dv.Count + " 条";
            });
        }

        /// <summary>
        /// Builds the grid on first access: asks the subclass for it, hides its first column when
        /// bound to a vehicle, wires selection and double-click, and places the returned element in
        /// row 2 of LayoutRoot.
        /// </summary>
        protected TelleraDataGrid dgList
        {
            get
            {
                if (_dgList == null)
                {
                    FrameworkElement dgParent = CreateDataGrid(ref _dgList);
                    if (_carDataRow != null)
                    {
                        _dgList.Columns[0].Visibility = Visibility.Collapsed;
                    }

                    _dgList.SelectionChanged += dgList_SelectionChanged;
                    _dgList.MouseDoubleClick += dgList_MouseDoubleClick;
                    Grid.SetRow(dgParent, 2);
                    LayoutRoot.Children.Add(dgParent);
                }
                return _dgList;
            }
        }

        /// <summary>
        /// Prepares a new row with defaults and only adds it to the table if the edit dialog
        /// reports success; cancelling discards it.
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            var dv = dgList.ItemsSource as DataView;
            if (dv == null)
            {
                return;
            }
            DataRow row = dv.Table.NewRow();
            // Primary key 0 marks the row as new; STATE 0 below makes it a draft.
            row[dv.Table.PrimaryKey[0]] = 0;
            row["CREATE_TIME"] = DateTime.Now;
            row["OPER_USERID"] = LoginUserInfo.Current.UserId;
            row["OPER_USERNAME"] = LoginUserInfo.Current.UserName;
            row["ENT_CODE"] = LoginUserInfo.Current.EntCode;
            if (_carDataRow != null)
            {
                row["CAR_NUM"] = _carDataRow["CAR_NUM"];
                row["PLATE_NUMBER"] = _carDataRow["PLATE_NUMBER"];
            }
            else
            {
                row["CAR_NUM"] = "";
                row["PLATE_NUMBER"] = "";
            }
            row["STATE"] = 0;
            row["BEGIN_DATE"] = DateTime.Now;
            if (CreateEditWindow(ItemControlBase_Edit.Const_EditType_New, row).ShowDialog() == true)
            {
                // The new row goes to the top, and AcceptChanges marks it unchanged so the table
                // does not hold it as pending. Selecting index 0 then refreshes the buttons for
                // it.
                dv.Table.Rows.InsertAt(row, 0);
                row.AcceptChanges();
                dgList.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Only drafts (STATE 0) created by the current user may be edited; a saved dialog leaves
        /// the row's changes accepted locally.
        /// </summary>
        protected virtual void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            var dataRowView = dgList.SelectedItem as DataRowView;
            if (dataRowView == null)
            {
                return;
            }
            int state = DbValueConvert.ToInt32(dataRowView["STATE"]);
            string operUserId = DbValueConvert.ToString(dataRowView["OPER_USERID"]);
            if (state != 0)
            {
                _page.ShowWarning("只能修改草稿状态的记录！");
                return;
            }
            if (operUserId != LoginUserInfo.Current.UserId)
            {
                _page.ShowWarning("只能修改自己添加的记录！");
                return;

            }
            if (CreateEditWindow(ItemControlBase_Edit.Const_EditType_Update, dataRowView.Row).ShowDialog() == true)
            {
                dataRowView.Row.AcceptChanges();
            }
        }

        /// <summary>
        /// Archived rows (10) are never deletable. Otherwise deletion is allowed for the owner's
        /// draft, or for a submitted row (1) when the user has audit right; e.g. another user's
        /// state 0 row is refused even with audit right.
        /// </summary>
        protected virtual void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            var row = dgList.SelectedItem as DataRowView;
            if (row == null)
            {
                return;
            }
            int state = DbValueConvert.ToInt32(row["STATE"]);
            string operUserId = DbValueConvert.ToString(row["OPER_USERID"]);
            if (state == 10)
            {
                _page.ShowWarning("已存档记录不能删除！");
                return;
            }
            if (state != 0 || operUserId != LoginUserInfo.Current.UserId)
            {
                if (state != 1 || !Tellera3250.HasAuditRight)
                {
                    _page.ShowWarning("只能删除自己添加的记录或有审核权限才能删除！");
                    return;
                }
            }
            if (_page.ShowWarning("确定要删除当前记录吗？", "", MessageBoxButton.YesNo) == MessageBoxResult.No)
            {
                return;
            }
            // Table name, key column and key value are read on the UI thread before the worker
            // starts, and the service deletes the row by them.
            string tableName = row.Row.Table.TableName;
            string primaryKey = row.Row.Table.GetPrimaryKey()[0];
            long keyId = DbValueConvert.ToInt64(row[primaryKey]);
            _page.ShowWaitPromptAsync("", delegate(DoWorkEventArgs ee)
            {
                ECS_StandingBook_Service.DeleteTableRecord(tableName, primaryKey, keyId);

            }, delegate(RunWorkerCompletedEventArgs ee)
            {
                // The local row is removed only after the service call completes, then the buttons
                // are recomputed since the selection is gone.
                row.Row.Table.Rows.Remove(row.Row);
                dgList_SelectionChanged(null, null);
            });
        }

        /// <summary>
        /// Direct archive used in ArchiveMode 0: any non-archived row owned by the current user is
        /// set to state 10 on the server and then locally.
        /// </summary>
        protected virtual void btnArchive_Click(object sender, RoutedEventArgs e)
        {
            DataRowView row = dgList.SelectedItem as DataRowView;
            if (row == null)
            {
                return;
            }
            int state = DbValueConvert.ToInt32(row["STATE"]);
            string operUserId = DbValueConvert.ToString(row["OPER_USERID"]);
            if (state == 10)
            {
                _page.ShowWarning("记录已存档！");
                return;
            }
            if (operUserId != LoginUserInfo.Current.UserId)
            {
                _page.ShowWarning("只能存档自己添加的记录！");
                return;
            }
            if (_page.ShowWarning("存档后不能再修改或删除，确定要存档吗？", "", MessageBoxButton.YesNo) == MessageBoxResult.No)
            {
                return;
            }
            string tableName = row.Row.Table.TableName;
            string primaryKey = row.Row.Table.GetPrimaryKey()[0];
            long keyId = DbValueConvert.ToInt64(row[primaryKey]);
            _page.ShowWaitPromptAsync("", delegate(DoWorkEventArgs ee)
            {
                ECS_StandingBook_Service.DataSubmitOrAudit(tableName, primaryKey, keyId, 10);

            }, delegate(RunWorkerCompletedEventArgs ee)
            {
                // AcceptChanges after setting STATE keeps the row unmodified locally, matching
                // what the server now holds; the button states are then recomputed for the new
                // state.
                row["STATE"] = 10;
                row.Row.AcceptChanges();
                dgList_SelectionChanged(null, null);
            });
        }

        /// <summary>
        /// Submit used in ArchiveMode 1: moves the owner's draft (0) to submitted (1), after which
        /// only an auditor can archive or delete it.
        /// </summary>
        protected virtual void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            DataRowView row = dgList.SelectedItem as DataRowView;
            if (row == null)
            {
                return;
            }
            int state = DbValueConvert.ToInt32(row["STATE"]);
            string operUserId = DbValueConvert.ToString(row["OPER_USERID"]);
            if (state != 0)
            {
                _page.ShowWarning("记录已提交或已存档！");
                return;
            }
            if (operUserId != LoginUserInfo.Current.UserId)
            {
                _page.ShowWarning("只能提交自己添加的记录！");
                return;
            }
            if (_page.ShowWarning("确定要提交当前记录吗？", "", MessageBoxButton.YesNo) == MessageBoxResult.No)
            {
                return;
            }
            string tableName = row.Row.Table.TableName;
            string primaryKey = row.Row.Table.GetPrimaryKey()[0];
            long keyId = DbValueConvert.ToInt64(row[primaryKey]);
            _page.ShowWaitPromptAsync("", delegate(DoWorkEventArgs ee)
            {
                ECS_StandingBook_Service.DataSubmitOrAudit(tableName, primaryKey, keyId, 1);

            }, delegate(RunWorkerCompletedEventArgs ee)
            {
                row["STATE"] = 1;
                row.Row.AcceptChanges();
                dgList_SelectionChanged(null, null);
            });
        }

        /// <summary>
        /// Audit archives a submitted row (1) to state 10 and needs audit right; ownership is not
        /// checked.
        /// </summary>
        private void btnAudit_Click(object sender, RoutedEventArgs e)
        {
            DataRowView row = dgList.SelectedItem as DataRowView;
            if (row == null)
            {
                return;
            }
            if (!Tellera3250.HasAuditRight)
            {
                _page.ShowWarning("您没有审核权限！");
                return;
            }
            int state = DbValueConvert.ToInt32(row["STATE"]);
            if (state != 1)
            {
                _page.ShowWarning("记录未提交或已存档！");
                return;
            }
            if (_page.ShowWarning("存档后不能再修改或删除，确定要存档吗？", "", MessageBoxButton.YesNo) == MessageBoxResult.No)
            {
                return;
            }
            string tableName = row.Row.Table.TableName;
            string primaryKey = row.Row.Table.GetPrimaryKey()[0];
            long keyId = DbValueConvert.ToInt64(row[primaryKey]);
            _page.ShowWaitPromptAsync("", delegate(DoWorkEventArgs ee)
            {
                ECS_StandingBook_Service.DataSubmitOrAudit(tableName, primaryKey, keyId, 10);

            }, delegate(RunWorkerCompletedEventArgs ee)
            {
                row["STATE"] = 10;
                row.Row.AcceptChanges();
                dgList_SelectionChanged(null, null);
            });
        }

        /// <summary>
        /// Exports the grid through ExportUtils; the callback returns null for columns exported as
        /// shown and a template for the "状态" column so its values come from STATE through a
        /// converter.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            DataView dv = dgList.ItemsSource as DataView;
            if (dv == null || dv.Count == 0)
            {
                return;
            }
            ExportUtils.ExportGridToExcel(_page, dgList, RecordTitle, null,
                delegate(DataGridColumn col)
                {
                    if (DbValueConvert.ToString(col.Header) == "状态")
                    {
                        // ItemId 10 uses CarUseStateConverter for its state column, every other
                        // item uses RecordStateConverter.
                        return new ExportTemplateInfo {
                            ColumnName = "STATE",
                            Converter = ItemId == 10
                                            ? (IValueConverter) new CarUseStateConverter()
                                            : new RecordStateConverter()
                        };
                    }
                    return null;
                });
        }

        /// <summary>
        /// Recomputes every action button from the selected row's STATE and owner, repeating the
        /// checks the handlers make. With no row, state is -1 so edit, submit and audit are off.
        /// Example: a state 1 row by another user, viewed by an auditor, enables delete and audit
        /// only.
        /// </summary>
        protected virtual void dgList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DataRowView row = dgList.SelectedItem as DataRowView;
            string operUserId = row == null ? "" : DbValueConvert.ToString(row["OPER_USERID"]);
            int state = row == null ? -1 : DbValueConvert.ToInt32(row["STATE"]);
            btnEdit.IsEnabled = state == 0 && operUserId == LoginUserInfo.Current.UserId;
            // Delete follows btnDelete_Click: the owner's draft, or a submitted row for an
            // auditor.
            btnDelete.IsEnabled = btnEdit.IsEnabled || (state == 1 && Tellera3250.HasAuditRight);
            btnArchive.IsEnabled = state != 10 && operUserId == LoginUserInfo.Current.UserId;
            btnSubmit.IsEnabled = btnEdit.IsEnabled;
            btnAudit.IsEnabled = state == 1 && Tellera3250.HasAuditRight;
        }

        /// <summary>
        /// Double-click opens the selected row in view mode; the dialog result is ignored because
        /// nothing is saved.
        /// </summary>
        private void dgList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var dataRowView = dgList.SelectedItem as DataRowView;
            if (dataRowView == null)
            {
                return;
            }
            CreateEditWindow(ItemControlBase_Edit.Const_EditType_View, dataRowView.Row).ShowDialog();
        }
    }
}
