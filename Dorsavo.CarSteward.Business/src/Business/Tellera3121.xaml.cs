/*
 * Queries vehicle-usage records through a paged grid filtered by organization, car level, date
 * range and car, driver and operator text, and can draw the selected record's driving track on a
 * map in an embedded browser. PageLoaded fills the filters, loads the map page, wires the pager's
 * two events and runs the first query. The querying handler reads the filters and calls the
 * service in the background; the queried handler binds the grid. Selecting a row loads that trip's
 * positions and draws them through page script. The full-screen button moves the map container
 * into a modal window and puts it back once that window closes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;

using Dorsavo.AppService;
using Dorsavo.CarSteward.Services;
using Dorsavo.CarSteward.Business.Services;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.Common;
using Dorsavo.Utils;
using Dorsavo.Windows;
using Dorsavo.Controls;
using Dorsavo.CarSteward.Utils;

namespace Dorsavo.CarSteward.Business
{
    /// <summary>
    /// 用车记录查询
    /// </summary>
    [ComVisible(true)]
    public partial class Tellera3121 : PageBase
    {
        /// <summary>
        /// Set only while the full-screen dialog is open; btnMapFullScreen_Click uses it to decide
        /// whether a click opens or closes that dialog.
        /// </summary>
        MaxShowWindow _maxWin;

        /// <summary>
        /// Total row count from the last query result, sent back to the service with each page
        /// request; btnQuery_Click resets it to -1 before a fresh search, while paging keeps the
        /// stored count.
        /// </summary>
        private int _totalNum = -1;

        public Tellera3121()
        {
            InitializeComponent();
            // Lets script in the hosted map page call into this page; WebBrowser accepts only a
            // COM-visible object here, which is why the class is marked ComVisible.
            wbMapBrowser.ObjectForScripting = this;
        }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            //加载组织机构
            var dtOrgan = GlobalService.GetOrganTable(LoginUserInfo.Current.EntCode, "");
            DbUtils.AddOrganTreeToItems(cmbOrgan.Items, dtOrgan, 0, true);
            cmbOrgan.SelectedIndex = 0;   
            //加载车辆级别
            TelleraDataTable dtLevel = ECS_AppService.QueryCarLevel(LoginUserInfo.Current.EntCode);
            // Adds a row labelled all levels, with LEVEL_ID 0, at the top, which is also the value
            // the query falls back to when nothing converts.
            DataRow drAll = dtLevel.NewRow();
            drAll["LEVEL_ID"] = 0;
            drAll["LEVEL_NAME"] = "<全部>";
            dtLevel.Rows.InsertAt(drAll, 0);
            cmbLevleId.SelectedValuePath = "LEVEL_ID";
            cmbLevleId.DisplayMemberPath = "LEVEL_NAME";
            cmbLevleId.ItemsSource = dtLevel.DefaultView;
            cmbLevleId.SelectedIndex = 0;
            // The default range runs from one month ago up to now.
            edtStartTime.Value = DateTime.Now.AddMonths(-1);
            edtEndTime.Value = DateTime.Now;
            
            cbShowMap.IsChecked = false;
            // Calling the handler directly applies the unchecked state, collapsing the map panel
            // without a user click.
            cbShowMap_Click(null, null);

            // The map page loads once here, even while hidden, so its script functions already
            // exist when a track is drawn later.
            LoadMapPage(wbMapBrowser);

            //加载数据
            pcApplyList.OnExecuteQuerying += PcApplyList_OnExecuteQuerying;
            // Both handlers must be attached before ExecuteQuery, or the first query would build
            // no request and bind nothing.
            pcApplyList.OnExecuteQueryed += PcApplyList_OnExecuteQueryed;
            pcApplyList.ExecuteQuery();
        }

        private void cbShowMap_Click(object sender, RoutedEventArgs e)
        {
            if (cbShowMap.IsChecked == true)
            {
                borderMap.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                borderMap.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (cbShowMap.IsChecked == true)
            {
                dgApplyList_SelectionChanged(null, null);
            }
        }

        private void PcApplyList_OnExecuteQuerying(ExecuteQueryingEventArgs args)
        {
            string entCode = LoginUserInfo.Current.EntCode;
            // Requires the selected item to be a TextValueItem; SelectedIndex 0 set in PageLoaded
            // provides one.
            int organId = DbValueConvert.ToInt32((cmbOrgan.SelectedItem as TextValueItem).Value, 0);
            string carInfo = edtCarInfo.Text.Trim();
            // An empty date picker is sent as DateTime.MinValue.
            DateTime startTime = DateTime.MinValue;
            if (edtStartTime.Value != null)
            {
                startTime = edtStartTime.Value.Value;
            }
            DateTime endTime = DateTime.MinValue;
            if (edtEndTime.Value != null)
            {
                endTime = edtEndTime.Value.Value;
            }
            string operUserName = edtOperUserName.Text.Trim();
            long levelId = DbValueConvert.ToInt64(cmbLevleId.SelectedValue, 0);
            string driverInfo = edtDriverInfo.Text.Trim();
            // All control values are read into locals above, before the asynchronous work starts,
            // so the work delegate touches no controls.
            ShowWaitPromptAsync("加载数据...",
                (ee) =>
                {
                    var result = ECS_AppService.UseCarRecordQuery(args.PageIndex, args.PageSize, _totalNum, entCode, organId, carInfo, startTime, endTime, operUserName, levelId, driverInfo);
                    ee.Result = result;
                },
                (ee) =>
                {
                    // The service returns a list whose element 0 is the total count and element 1
                    // the page table, so [57, table] sets _totalNum to 57 and hands both to the
                    // pager.
                    var result = ee.Result as List<Object>;
                    this._totalNum = DbValueConvert.ToInt32(result[0], 0);
                    TelleraDataTable dt1 = (TelleraDataTable)result[1];
                    args.QueryedCallback(dt1, _totalNum);
                },
                null);
        }

        private void PcApplyList_OnExecuteQueryed(DataTable dt)
        {
            dgApplyList.ItemsSource = dt.DefaultView;
            // Selecting row 0 raises SelectionChanged, which loads that row's track; with no rows,
            // the handler is called directly so the map shows the no-track message.
            if (dt.Rows.Count > 0)
            {
                dgApplyList.SelectedIndex = 0;
            }
            else
            {
                dgApplyList_SelectionChanged(null, null);
            }
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            // A new search sends -1 instead of the previous total.
            this._totalNum = -1;
            pcApplyList.ExecuteQuery();
        }

        private void btnDetail_Click(object sender, RoutedEventArgs e)
        {
            DataRowView drv = dgApplyList.SelectedItem as DataRowView;
            if (drv == null)
            {
                return;
            }
            // A missing INST_ID becomes an empty string before it is passed to the viewer.
            string instId = DbValueConvert.ToString(drv["INST_ID"], "");
            FlowBusiViewer.ShowViewer(instId);
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            Dictionary<string, string> sheetParams = new Dictionary<string, string>();
            if (edtStartTime.Value.HasValue)
            {
                sheetParams["&QueryDate1"] = DateUtils.DateToStr(edtStartTime.Value.Value);
            }
            else
            {
                sheetParams["&QueryDate1"] = "";
            }
            if (edtEndTime.Value.HasValue)
            {
                // The end date is written one day later than the picked date for the export
                // header.
                sheetParams["&QueryDate2"] = DateUtils.DateToStr(edtEndTime.Value.Value.AddDays(1));
            }
            else
            {
                sheetParams["&QueryDate2"] = "";
            }
            sheetParams["&OrganName"] = (cmbOrgan.SelectedItem as TextValueItem).Text;
            sheetParams["&QueryCar"] = edtCarInfo.Text;

            // The &-prefixed keys in sheetParams are handed to the template export along with the
            // grid's rows.
            ExportUtils.ExportGridToExcelByTemplate(this, dgApplyList, "用车记录清单.xls", 3, 0, null, sheetParams);
        }

        private void dgApplyList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Nothing is loaded while the map is hidden; cbShowMap_Click calls this again when it
            // is shown.
            if (cbShowMap.IsChecked != true)
            {
                return;
            }
            //加载行车轨迹
            DataRowView drv = dgApplyList.SelectedItem as DataRowView;
            if (drv == null)
            {
                lblNoNeedTrack.Visibility = System.Windows.Visibility.Visible;
                wbMapBrowser.Visibility = System.Windows.Visibility.Collapsed;
                this.lblNoNeedTrack.Text = "没有行车轨迹";
                return;
            }
            // A record without a NEED_TRACK flag counts as false, so it shows a message instead of
            // a map.
            if (!DbValueConvert.ToBoolean(drv["NEED_TRACK"], false))
            {
                lblNoNeedTrack.Visibility = System.Windows.Visibility.Visible;
                wbMapBrowser.Visibility = System.Windows.Visibility.Collapsed;
                this.lblNoNeedTrack.Text = "当前出车未记录行车轨迹";
                return;
            }
            // USE_NUM identifies the trip whose positions are fetched.
            string useNum = DbValueConvert.ToString(drv["USE_NUM"], "");

            this.ShowWaitPromptAsync(
                "",
                (ee) =>
                {
                    TelleraDataTable dt = ECS_BusinessService.GetUsePositionTable(useNum, true, false, DateTime.MinValue);
                    ee.Result = dt;
                },
                 (ee) =>
                 {
                     //加载行车轨迹
                     System.Data.DataTable dt = ee.Result as System.Data.DataTable;
                     // A trip flagged for tracking may still have no stored points, which gets its
                     // own message.
                     if (dt.Rows.Count == 0)
                     {
                         lblNoNeedTrack.Visibility = System.Windows.Visibility.Visible;
                         wbMapBrowser.Visibility = System.Windows.Visibility.Collapsed;
                         this.lblNoNeedTrack.Text = "当前车辆还没有行车轨迹";
                     }
                     else
                     {
                         lblNoNeedTrack.Visibility = System.Windows.Visibility.Collapsed;
                         wbMapBrowser.Visibility = System.Windows.Visibility.Visible;
                         ShowMapLine(wbMapBrowser, dt);
                     }
                 },
                 null);
        }

        private void dgApplyList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click opens the same detail viewer as the detail button.
            this.btnDetail_Click(sender, null);
        }

        #region 地图处理

        /// <summary>
        /// 加载百度地图页面
        /// </summary>
        /// <param name="browser"></param>
        private void LoadMapPage(WebBrowser browser)
        {
            //加载模板
            string htmlContent = "";
            // The HTML comes from an embedded resource and contains an [appkey] placeholder that
            // is replaced before navigation.
            string resourceName = "Dorsavo.CarSteward.Business.Resources.MapDriving.html";
            using (Stream stream = this.GetType().Assembly.GetManifestResourceStream(resourceName))
            {
                using (TextReader reader = new StreamReader(stream))
                {
                    htmlContent = reader.ReadToEnd();
                }
            }
            //替换KEY
            string appkey = BaiduMapService.GetBrowserAppKey();
            htmlContent = htmlContent.Replace("[appkey]", appkey);
            // The handler is attached before navigating so script errors are suppressed for the
            // loaded document.
            browser.Navigated += Browser_Navigated;
            browser.NavigateToString(htmlContent);
        }

        private void Browser_Navigated(object sender, NavigationEventArgs e)
        {
            WpfCtrlUtils.SuppressScriptErrors(sender as WebBrowser, true);
        }

        private void ShowMapLine(WebBrowser browser, DataTable dataTable)
        {
            WpfCtrlUtils.SuppressScriptErrors(browser, true);
            //初始化地图
            browser.InvokeScript("mapInit");
            //加载线
            for (int i = 0; i < dataTable.Rows.Count; i++)
            {
                double x = DbValueConvert.ToDouble(dataTable.Rows[i]["LONGITUDE"], 0);
                double y = DbValueConvert.ToDouble(dataTable.Rows[i]["LATITUDE"], 0);
                string text = "";
                // The first row is labelled 起点 and the last 终点, with the others blank; three rows
                // give 起点, "", 终点, and a single row gets only 起点 because i == 0 is checked first.
                if (i == 0)
                {
                    text = "起点";
                }
                else if (i == dataTable.Rows.Count - 1)
                {
                    text = "终点";
                }
                browser.InvokeScript("addLinePoint", x, y, text);
            }
            try
            {
                // setViewport fits the map to the drawn line; it can throw while the page is still
                // loading, and that case is swallowed.
                browser.InvokeScript("setViewport");
            }
            catch
            {
                //地图还未加载完毕时不报错。
            }
        }
        
        #endregion

        private void btnMapFullScreen_Click(object sender, RoutedEventArgs e)
        {
            DataRowView drv = dgApplyList.SelectedItem as DataRowView;
            if (drv == null)
            {
                return;
            }

            // While the dialog is open the button reads 还原显示, and a click closes the dialog; the
            // finally block of the call that opened it does the restoring.
            if (this._maxWin != null)
            {
                this._maxWin.Close();
                return;
            }

            try
            {
                // The container is detached first, because a WPF element can have only one parent
                // and the window re-hosts grdMapContainer.
                this.borderMap.Child = null;

                this.btnMapFullScreen.Content = "还原显示";
                this._maxWin = new MaxShowWindow("行驶路线", this.grdMapContainer);
                this._maxWin.Activated += _maxWin_Activated;
                // ShowDialog blocks until the window closes; the finally block then clears
                // _maxWin, restores the button text, returns the container to borderMap and refits
                // the map.
                _maxWin.ShowDialog();
            }
            finally
            {
                this._maxWin = null;

                this.btnMapFullScreen.Content = "全屏显示";
                this.borderMap.Child = this.grdMapContainer;
                try
                {
                    wbMapBrowser.InvokeScript("setViewport");
                }
                catch
                {
                    //地图还未加载完毕时不报错。
                }
            }
        }

        private void _maxWin_Activated(object sender, EventArgs e)
        {
            // Unsubscribing keeps the refit to the first activation only, instead of every time
            // the window regains focus.
            _maxWin.Activated -= _maxWin_Activated;
            //不加载会出现map显示错误
            try
            {
                wbMapBrowser.InvokeScript("setViewport");
            }
            catch
            {
                //地图还未加载完毕时不报错。
            }
        }
    }
}
