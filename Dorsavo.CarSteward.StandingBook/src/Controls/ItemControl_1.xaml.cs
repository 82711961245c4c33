/*
 * Shows the enterprise's vehicle register as either a list box or a data grid, with a tab control
 * of detail pages for the selected car. RefreshData loads the register, the tab definitions and
 * the management-panel right on a background call, then binds one DataView to both lists. Only the
 * visible list drives selection, and its index is mirrored to the hidden one so CurrCarRow, which
 * reads whichever list is visible, stays consistent. Tab pages are created by reflection and
 * loaded lazily: their Tag marks "already refreshed for the current car" and is cleared whenever
 * the selected car changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Dorsavo.Common;
using Dorsavo.CarSteward.Business;
using Dorsavo.CarSteward.Services;
using Dorsavo.CarSteward.Utils;
using Dorsavo.Controls;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.Utils;
using System.Data;

namespace Dorsavo.CarSteward.StandingBook.Controls
{
	/// <summary>
	/// 台账控制项(车辆清册)
	/// </summary>
	public partial class ItemControl_1 : UserControl, ItemControlIntf
	{
        /// <summary>
        /// 页面接口
        /// </summary>
        Dorsavo.Controls.IPageBaseIntf _page;

        /// <summary>
        /// 相关字典表
        /// </summary>
        TelleraDataSet _dictDataSet;

        /// <summary>
        /// 详细项区域的高度
        /// </summary>
        double _detailsHeight = 300;

        //==============================
        //
        //  构造方法
        //
        //==============================
        
        /// <summary>
        /// 构造方法
        /// </summary>
        public ItemControl_1()
		{
			// The null sender makes miViewMode_Click restore the saved list mode from user options
			// instead of reading a clicked menu item.
			this.InitializeComponent();

            miViewMode_Click(null, null);
        }

        /// <summary>
        /// Matches the ITEM_ID of this control's own catalog entry, so RefreshTab skips id 1 rather
        /// than nesting this control in its own tab strip.
        /// </summary>
        public int ItemId
        {
            get { return 1; }
        }

        /// <summary>
        /// 刷新数据
        /// </summary>
        /// <param name="page">页面接口</param>
        /// <param name="carDataRow">车辆行（不使用）</param>
        public void RefreshData(Dorsavo.Controls.IPageBaseIntf page, DataRow carDataRow)
        {
            // Menu rights are re-evaluated on every call, before the early return below, so they
            // track the current login even when the data is not reloaded.
            miConfig.IsEnabled = LoginUserInfo.Current.IsAdmin || LoginUserInfo.Current.HasAuthorize;
            miSetLogo.IsEnabled = LoginUserInfo.Current.IsAdmin || LoginUserInfo.Current.HasAuthorize;

            _page = page;

            //已加载的，不刷新
            if (tcDetails.Items.Count > 0)
            { return; }

            // The first delegate queries on a background worker and packs [management right, data
            // set] into ee.Result; the second unpacks them in that order and updates the controls.
            _page.ShowWaitPromptAsync("", (ee) =>
            {
                bool isAdmin = ECS_UserRightService.HasUseRight(LoginUserInfo.Current.UserId, LoginUserInfo.Current.EntCode, 1);
                TelleraDataSet ds = ECS_StandingBook_Service.QueryCarListTables(LoginUserInfo.Current.EntCode);

                ee.Result = new List<object>() { isAdmin, ds };
            },
            (ee) =>
            {
                List<object> rr = ee.Result as List<object>;
                if (DbValueConvert.ToBoolean(rr[0], false))
                { pnlMng.Visibility = System.Windows.Visibility.Visible; }
                else
                { pnlMng.Visibility = System.Windows.Visibility.Collapsed; }
                  
                TelleraDataSet ds = rr[1] as TelleraDataSet;
                // Table 0 holds the catalog items used to build the detail tabs; table 1 is the
                // car list.
                RefreshTab(ds[0]);

                // Both lists share the same DataView, so sorting and the plate-number filter
                // applied through either one affect both.
                lbList.ItemsSource = ds[1].DefaultView;
                dgList.ItemsSource = ds[1].DefaultView;

                if (ds[1].Rows.Count > 0)
                {
                    if (lbList.Visibility == Visibility.Visible)
                    {
                        lbList.SelectedIndex = 0;
                        lbList.Focus();
                    }
                    else
                    {
                        dgList.SelectedIndex = 0;
                        dgList.Focus();
                    }
                }

                // Called once directly so the "no information" panel matches the initial row
                // count, then subscribed so later filtering or adding keeps it current.
                DefaultView_ListChanged(null,null);
                ds[1].DefaultView.ListChanged += new ListChangedEventHandler(DefaultView_ListChanged);
            }
            );
        }

        /// <summary>
        /// Reads the grid's source, which is the same view as the list box's, and shows the
        /// empty-state panel only when the view has zero visible rows.
        /// </summary>
        private void DefaultView_ListChanged(object sender, ListChangedEventArgs e)
        {
            DataView view = dgList.ItemsSource as DataView;
            if (view == null) return;
            pnlNoInfo.Visibility = view.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// 设置列表的排序方式
        /// </summary>
        private void miListOrder_Click(object sender, RoutedEventArgs e)
        {
            DataView view = lbList.ItemsSource as DataView;
            if (view == null) return;

            // Menu tags 0 to 4 choose the primary sort column, each tie-broken by CAR_NUM; any
            // other tag clears the sort. For example tag 2 sorts by insurance date, then car
            // number.
            int tag = DbValueConvert.ToInt32((sender as MenuItem).Tag, 0);
            if (tag == 0)
            { view.Sort = "CAR_STATE,CAR_NUM"; }
            else if (tag == 1)
            { view.Sort = "USE_STATE,CAR_NUM"; }
            else if (tag == 2)
            { view.Sort = "INSURANCE_LASTTIME,CAR_NUM"; }
            else if (tag == 3)
            { view.Sort = "AUDIT_LASTTIME,CAR_NUM"; }
            else if (tag == 4)
            { view.Sort = "REPAIR_LASTTIME,CAR_NUM"; }
            else
            { view.Sort = ""; }

            // Re-selects the first row of the list box after re-sorting.
            lbList.SelectedIndex = 0;
        }

        /// <summary>
        /// 刷新tab项
        /// </summary>
        public void RefreshTab(TelleraDataTable itemTable)
        {
            // Clears existing pages first, so calling this again rebuilds the tabs rather than
            // appending duplicates.
            tcDetails.Items.Clear();
            foreach (DataRow row in itemTable.Rows)
            {
                int itemId = DbValueConvert.ToInt32(row["ITEM_ID"], 0);
                Type itemControlType;
                // A row becomes a tab only if its id is not this control's own id, is below 50 and
                // has a control type registered in Tellera3250.ItemControlTypes; other rows are
                // silently skipped.
                if (itemId != 1 && itemId < 50 && Tellera3250.ItemControlTypes.TryGetValue(itemId, out itemControlType))
                {
                    //根据反射机制，创建控件
                    TelleraTabItem tabItem = new TelleraTabItem();
                    tabItem.MinWidth = 100;
                    tabItem.Header = DbValueConvert.ToString(row["ITEM_NAME"], "");

                    // The registered type must be a UIElement with a parameterless constructor,
                    // and tcDetails_SelectionChanged later casts it to ItemControlIntf.
                    UIElement ctl = (UIElement)Activator.CreateInstance(itemControlType);
                    tabItem.Content = ctl;

                    tcDetails.Items.Add(tabItem);
                }
            }
        }

        /// <summary>
        /// 显示选项菜单
        /// </summary>
        private void btnOptions_Click(object sender, RoutedEventArgs e)
        {
            btnOptions.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Handles both the constructor's restore call (null sender) and real menu clicks; a click
        /// saves the chosen mode, a restore reads it with default 1. Mode 1 shows the list box, any
        /// other mode shows the grid.
        /// </summary>
        private void miViewMode_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi;
            int mode;
            if (sender == null)
            {
                mode = ClientStorage.GetUserOptionValue("TELLERA3205_LISTMODE", 1);
                if (mode == 1)
                { mi = miViewMode1; }
                else
                { mi = miViewMode2; }
            }
            else
            {
                mi = sender as MenuItem;
                mode = DbValueConvert.ToInt32(mi.Tag, 0);
                ClientStorage.SetUserOptionValue("TELLERA3205_LISTMODE", mode);
            }

            // The two menu items act as a radio pair: checking one unchecks the other.
            mi.IsChecked = true;
            if (mi == miViewMode1)
            { miViewMode2.IsChecked = false; }
            else
            { miViewMode1.IsChecked = false; }

            if (mode == 1)
            {
                lbList.Visibility = System.Windows.Visibility.Visible;
                dgList.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                lbList.Visibility = System.Windows.Visibility.Collapsed;
                dgList.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// 台账参数设置
        /// </summary>
        private void miConfig_Click(object sender, RoutedEventArgs e)
        {
            // Repeats the check made when the menu was enabled in RefreshData.
            if (!LoginUserInfo.Current.IsAdmin && !LoginUserInfo.Current.HasAuthorize)
            { _page.ShowWarning("只有管理员才可设置！", "", MessageBoxButton.OK); return; }

            Tellera3250_Option dlg = new Tellera3250_Option();
            dlg.ShowDialog();
            // Config and catalogs are reloaded only when the dialog reports changes, and only when
            // the hosting page is a Tellera3250.
            if (dlg.IsDataChanged)
            {
                Tellera3250 p = _page as Tellera3250;
                if (p != null)
                {
                    Tellera3250.LoadConfig();
                    p.LoadCatalogs();
                }
            }
        }

        /// <summary>
        /// 设置企业logo
        /// </summary>
        private void miSetLogo_Click(object sender, RoutedEventArgs e)
        {
            if (!LoginUserInfo.Current.IsAdmin && !LoginUserInfo.Current.HasAuthorize)
            { _page.ShowWarning("只有管理员才可设置！", "", MessageBoxButton.OK); return; }

            ItemControl_1_SetLogo dlg = new ItemControl_1_SetLogo();
            dlg.ShowDialog();
        }

        /// <summary>
        /// 当前所选车辆
        /// </summary>
        DataRowView CurrCarRow
        {
            // Takes the selection from whichever list is visible; selection on the hidden list is
            // a mirrored copy.
            get
            {
                DataRowView row = null;
                if (lbList.Visibility == Visibility.Visible)
                {
                    row = lbList.SelectedItem as DataRowView;
                }
                else
                {
                    row = dgList.SelectedItem as DataRowView;
                }
                return row;
            }
        }

        /// <summary>
        /// 查看车辆
        /// </summary>
        private void dgList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DataRowView rowSRC = CurrCarRow;
            if (rowSRC == null) return;

            // Dictionary tables are loaded lazily on the worker the first time any car dialog is
            // opened and reused afterwards.
            _page.ShowWaitPromptAsync("", (ee) =>
            {
                if (_dictDataSet == null)
                {
                    LoadDictTables();
                }

                string carNum = DbValueConvert.ToString(rowSRC["CAR_NUM"], "");
                ee.Result = ECS_AppService.QueryCarInfo(LoginUserInfo.Current.EntCode, carNum);
            },
            (ee) =>
            {
                TelleraDataTable carTable = ee.Result as TelleraDataTable;

                // Opens the edit dialog with edit type 0 for the first row returned for the car's
                // CAR_NUM; nothing is written back to the list after it closes.
                Tellera3201_Edit dlg = new Tellera3201_Edit(null, 0, carTable.DefaultView[0], _dictDataSet[0], _dictDataSet[1]);
                dlg.ShowDialog();
            }
            );
        }

        /// <summary>
        /// 加载字典数据
        /// </summary>
        void LoadDictTables()
        {
            // Both dictionary tables get fixed names and primary keys on CATEGORY_ID and LEVEL_ID
            // before they are handed to Tellera3201_Edit.
            _dictDataSet = ECS_AppService.QueryCarDictTables(LoginUserInfo.Current.EntCode);

            _dictDataSet[0].TableName = "ECS_CAR_CATEGORY";
            _dictDataSet[0].SetPrimaryKey("CATEGORY_ID");
            _dictDataSet[1].TableName = "ECS_CAR_LEVEL";
            _dictDataSet[1].SetPrimaryKey("LEVEL_ID");
        }

        private void edtPlateNumber_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Marking the key handled stops Return from also reaching other handlers before
                // the search runs.
                e.Handled = true;
                btnFind_Click(sender, e);
            }
        }

        /// <summary>
        /// 查找车辆
        /// </summary>
        private void btnFind_Click(object sender, RoutedEventArgs e)
        {
            DataView view = lbList.ItemsSource as DataView;
            if (view == null) return;

            string filter = edtPlateNumber.Text.Trim();
            // An empty or whitespace-only entry clears the filter and shows all cars again.
            if (filter == "")
            {
                view.RowFilter = "";
                return;
            }

            // Single quotes are doubled to stay valid inside the DataView filter literal, e.g.
            // input O'B becomes PLATE_NUMBER LIKE '%O''B%', a substring match.
            view.RowFilter = string.Format("PLATE_NUMBER LIKE '%{0}%'", filter.Replace("'", "''"));
        }

        /// <summary>
        /// 添加车辆
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            DataView view = lbList.ItemsSource as DataView;
            if (view == null) return;

            // LoadNextCarNum also ensures the dictionary tables are loaded, so _dictDataSet is set
            // before the dialog below uses it.
            _page.ShowWaitPromptAsync("", (ee) =>
            {
                LoadNextCarNum(ee);
            },
            (ee) =>
            {
                TelleraDataTable carTable = ee.Result as TelleraDataTable;

                Tellera3201_Edit dlg = new Tellera3201_Edit(null, EDIT_TYPE.INSERT, carTable.DefaultView[0], _dictDataSet[0], _dictDataSet[1]);
                if (dlg.ShowDialog() == true)
                {
                    // Dictionary data is reloaded after every successful save so the next dialog
                    // receives fresh values.
                    LoadDictTables();
                    
                    //显示新添加的Row
                    string carNum = (string)carTable.Rows[0]["CAR_NUM"];
                    // The car number is read back from the dialog's row, because the template row
                    // started with an empty CAR_NUM, then the register row is re-queried by that
                    // number.
                    carTable = ECS_StandingBook_Service.QueryCarTable(LoginUserInfo.Current.EntCode, carNum);
                    DataRow newRow = view.Table.NewRow();
                    // ROW_NUM is excluded from the copy so the display number is assigned locally
                    // below.
                    carTable.Rows[0].CopyTo(newRow, "ROW_NUM");
                    view.Table.Rows.Add(newRow);

                    // The number is the view's count after the add: with 12 cars visible, the new
                    // row gets 13. AcceptChanges then marks the row unchanged so it is not seen as
                    // a pending insert.
                    newRow["ROW_NUM"] = view.Count;
                    newRow.AcceptChanges();

                    // Scrolls the visible list to the last position in the view so the new car
                    // comes into sight.
                    if (dgList.Visibility == Visibility.Visible)
                    {
                        dgList.ScrollIntoView(view[view.Count - 1]);
                    }
                    else
                    {
                        lbList.ScrollIntoView(view[view.Count - 1]);
                    }
                }
            });
        }

        /// <summary>
        /// 生成新车辆编号
        /// </summary>
        void LoadNextCarNum(DoWorkEventArgs ee)
        {
            if (_dictDataSet == null)
            {
                LoadDictTables();
            }

            // Returns a table whose schema serves as the template for the new car row appended
            // below.
            TelleraDataTable carTable = ECS_AppService.Tellera3201_QueryCarTableV2(LoginUserInfo.Current.EntCode, "0");//0表示重新生成
            DataRow row = carTable.NewRow();
            row["CAR_NUM"] = "";
            row["SEAT_COUNT"] = 5;//默认5座
            row["BUY_DATE"] = DateTime.Now;
            row["CAR_STATE"] = ECS_CAR_STATE.USE_NORMALL;
            row["USE_STATE"] = ECS_USE_STATE.NOT_IN_USE;
            row["MEMO"] = "";
            carTable.Rows.Add(row);

            // The dialog in btnAdd_Click edits row 0 of this table through DefaultView[0], so the
            // table is expected to contain only this new row.
            ee.Result = carTable;
        }

        /// <summary>
        /// 编辑车辆
        /// </summary>
        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            // Works in either view mode because the grid's selection is mirrored into the list
            // box. This handler runs its queries on the UI thread, not through the wait prompt.
            DataRowView row = lbList.SelectedItem as DataRowView;
            if (row == null) return;

            if (_dictDataSet == null)
            {
                LoadDictTables();
            }

            string carNum = DbValueConvert.ToString(row["CAR_NUM"], "");
            TelleraDataTable carTable = ECS_AppService.Tellera3201_QueryCarTableV2(LoginUserInfo.Current.EntCode, carNum);

            Tellera3201_Edit dlg = new Tellera3201_Edit(null, EDIT_TYPE.UPDATE, carTable.DefaultView[0], _dictDataSet[0], _dictDataSet[1]);
            if (dlg.ShowDialog() == true)
            {
                LoadDictTables();

                carTable = ECS_StandingBook_Service.QueryCarTable(LoginUserInfo.Current.EntCode, carNum);
                // Refreshed values are copied into the existing bound row, keeping its ROW_NUM,
                // and AcceptChanges clears the modified state so the row appears unchanged.
                carTable.Rows[0].CopyTo(row.Row, "ROW_NUM");

                row.Row.AcceptChanges();
            }
        }

        /// <summary>
        /// 导出清单
        /// </summary>
        private void btnExportList_Click(object sender, RoutedEventArgs e)
        {
            DataView view = dgList.ItemsSource as DataView;
            // Nothing is exported when the view is empty, including when a filter hides every row.
            if (view == null || view.Count == 0) return;

            ExportUtils.ExportGridToExcel(_page, dgList, "车辆清册", null, null);
        }

        /// <summary>
        /// 打印台账
        /// </summary>
        private void btnPrintBook_Click(object sender, RoutedEventArgs e)
        {
            DataRowView row = lbList.SelectedItem as DataRowView;
            if (row == null) return;

            string plateNumber = DbValueConvert.ToString(row["PLATE_NUMBER"],"");
            ItemControl_1_PrintDate win = new ItemControl_1_PrintDate(plateNumber);
            // The report is built only if the date dialog is confirmed.
            if (win.ShowDialog() == true)
            {
                _page.ShowWaitPromptAsync("", (ee) =>
                {
                    TelleraDataTable itemTable = ECS_StandingBook_Service.QueryCatalogItemTable(LoginUserInfo.Current.EntCode);
                    string itemIds = "";
                    // Builds a pipe-delimited id list with leading and trailing pipes, e.g. items
                    // 2 and 5 give "|2|5|". If the catalog has no items, the worker returns before
                    // writing the logo or setting a result.
                    foreach (DataRow row1 in itemTable.Rows)
                    {
                        if (itemIds == "") itemIds = "|";
                        itemIds += DbValueConvert.ToString(row1["ITEM_ID"], "") + "|";
                    }
                    if (itemIds == "")
                    {
                        return;
                    }

                    //保存Logo图片
                    Byte[] img = ECS_StandingBook_Service.GetEntLogo(LoginUserInfo.Current.EntCode);
                    string imgPath = StringUtils.PathCombine(ClientEntry.TempDir, "Ent_Logo.jpg");
                    // The logo bytes are written to a fixed temp file that is overwritten on each
                    // print, and its path is passed to the report.
                    File.WriteAllBytes(imgPath, img);

                    Dictionary<string, object> ps = new Dictionary<string, object>();
                    ps["LIC_TYPE"] = LoginUserInfo.Current.EntInfo.LicType;
                    ps["ITEM_IDS"] = itemIds;
                    ps["FILE_PATH"] = imgPath;
                    ps["ENT_CODE"] = LoginUserInfo.Current.EntCode;
                    ps["ENT_NAME"] = LoginUserInfo.Current.EntInfo.EntName;
                    ps["CAR_NUM"] = DbValueConvert.ToString(row["CAR_NUM"],"");
                    ps["PLATE_NUMBER"] = plateNumber;

                    ps["BEGIN_DATE1"] = DateUtils.DateToStr(win.BeginDate.Date);
                    // The end parameter is the day after the chosen end date at midnight, so a
                    // whole-day range can be compared as less-than: ending on day D gives D+1.
                    ps["BEGIN_DATE2"] = DateUtils.DateToStr(win.EndDate.Date.AddDays(1));
                    ps["YEAR"] = win.BeginDate.Year;

                    ps["IS_TEMPLATE"] = win.IsPrintTemplate ? 1 : 0;

                    ee.Result = ps;
                },
                (ee) =>
                {
                    Dictionary<string, object> ps = ee.Result as Dictionary<string, object>;
                    ReportPrinter.PreviewReport(_page, "车辆台账",4,
                        "ecs\\车辆管理台账.ert", ps, true, false,true);
                },null);
            }
        }

        /// <summary>
        /// 选择项发生变化
        /// </summary>
        private void dgList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The list box and the grid share this handler. Events from the hidden list are
            // ignored, so mirroring the index into it does not bounce back and loop.
            FrameworkElement list = sender as FrameworkElement;
            if (list.Visibility == System.Windows.Visibility.Collapsed) return;

            if (list == lbList)
            {
                dgList.SelectedIndex = lbList.SelectedIndex;
            }
            else
            {
                lbList.SelectedIndex = dgList.SelectedIndex;
            }

            if (CurrCarRow == null)
            {
                // The current detail-row height is saved before collapsing, so reselecting a car
                // restores the height the user last had instead of the 300 default.
                _detailsHeight = LayoutRoot.RowDefinitions[2].Height.Value;

                sptDetails.Visibility = System.Windows.Visibility.Collapsed;
                tcDetails.Visibility = System.Windows.Visibility.Collapsed;
                LayoutRoot.RowDefinitions[2].Height = new GridLength(0);
            }
            else
            {
                sptDetails.Visibility = System.Windows.Visibility.Visible;
                tcDetails.Visibility = System.Windows.Visibility.Visible;
                // The height is restored only when the row is fully collapsed, so a
                // splitter-adjusted height is kept between car changes.
                if (LayoutRoot.RowDefinitions[2].Height.Value == 0)
                {
                    LayoutRoot.RowDefinitions[2].Height = new GridLength(_detailsHeight);
                }

                // Clearing every tab's Tag marks all pages stale for the new car; only the
                // selected page refreshes now, and the others refresh when first opened.
                foreach (TelleraTabItem item in tcDetails.Items)
                {
                    item.Tag = null;
                }
                tcDetails_SelectionChanged(null, null);
            }
        }

        /// <summary>
        /// 刷新页签
        /// </summary>
        private void tcDetails_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Both null checks allow this to run safely from the list handler before any tab or
            // car is selected.
            if (tcDetails.SelectedItem == null) return;

            DataRowView row = CurrCarRow;
            if (row == null) return;

            TelleraTabItem tabItem = tcDetails.SelectedItem as TelleraTabItem;
            // A non-null Tag means this page has already loaded the current car, so switching back
            // to it does not query again.
            if (tabItem.Tag != null) return;

            tabItem.Tag = true;

            ItemControlIntf ctl = tabItem.Content as ItemControlIntf;
            ctl.RefreshData(_page, row.Row);
        }
	}
}
