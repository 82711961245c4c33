/*
 * Shows charge statistics for the car picked in cmbCarList over a date range, grouped by day, week
 * or month, with a paged detail grid for the selected statistics row and an Excel export of charge
 * details. A query fetches the summary rows in the background and resets the paging state;
 * selecting the first summary row raises lbStatList_SelectionChanged, which loads the first 40
 * detail rows. lnkQueryMore_Click then fetches further pages and merges them into the same table.
 * The handlers share _lastCarNum, _statDate and _lastChargeId, so detail queries follow the last
 * completed summary query.
 */
using Dorsavo.CarSteward.Services;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.Utils;
using Dorsavo.Windows;
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using Dorsavo.Common;

namespace Dorsavo.CarSteward.Business.Pages
{
    public partial class Tellera3102 : PageBase
    {
        public Tellera3102()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 最后一次加载的充电记录ID
        /// </summary>
        private long _lastChargeId = 0;

        /// <summary>
        /// 最后一次加载的车牌号
        /// </summary>
        private string _lastCarNum = "";

        /// <summary>
        /// 最后一次加载的统计日期
        /// </summary>
        private string _statDate = "";

        /// <summary>
        /// Defaults to a one-year window ending now with daily grouping, then runs the query itself
        /// so the page opens with data.
        /// </summary>
        protected override void PageLoaded(RoutedEventArgs e)
        {
            dpBeginTime.Value = DateTime.Now.AddYears(-1);
            dpEndTime.Value = DateTime.Now;
            rbState1.IsChecked = true;
            btnQuery_Click(null, e);
        }

        /// <summary>
        /// Changing the grouping radio button re-runs the summary query with the new statistics
        /// type.
        /// </summary>
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            btnQuery_Click(sender, e);
        }

        //查询统计结果
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            //统计类型 1-按日统计 2-按周统计 3-按月统计
            string carNum = cmbCarList.CarNum;
            // Stays 1 (daily) unless rbState2 or rbState3 is checked, e.g. with rbState3 checked
            // the service receives 3.
            int statType = 1;
            if (rbState2.IsChecked == true)
                statType = 2;
            else if (rbState3.IsChecked == true)
                statType = 3;

            if (dpBeginTime.Value == null)
            {
                ShowWarning("请选择要查询的开始日期！");
                return;
            }

            if (dpEndTime.Value == null)
            {
                ShowWarning("请选择要查询的结束日期！");
                return;
            }

            // Both pickers were checked for null above, so these casts cannot fail.
            DateTime beginTime = (DateTime)dpBeginTime.Value;
            DateTime endTime = (DateTime)dpEndTime.Value;

            // Equal begin and end dates pass this check.
            if (beginTime > endTime)
            {
                ShowWarning("查询的开始日期必须小于结束日期！");
                return;
            }

            // The service call runs in the work delegate, and only the completion delegate touches
            // controls.
            this.ShowWaitPromptAsync("", delegate(DoWorkEventArgs ee)
            {
                TelleraDataTable carTable = ECS_AppService.ChargeStatistic_V2(LoginUserInfo.Current.EntCode, carNum, 0, beginTime, endTime, statType);
                ee.Result = carTable;
            }, delegate(RunWorkerCompletedEventArgs ee)
            {
                // carNum was read when the button was clicked, and it is stored only on
                // completion, so detail queries use the car from the last finished query rather
                // than the current combo value.
                _lastCarNum = carNum;
                // Resets the detail paging, so no stale cursor or period from an earlier query is
                // reused.
                _lastChargeId = 0;
                _statDate = "";

                // Shows zero loaded details until a detail page arrives.
                lblTotalCount.Text = "当前共加载：" + 0;

                DataTable result = ee.Result as DataTable;
                lbStatList.ItemsSource = result.DefaultView;
                if (result.Rows.Count > 0)
                {
                    // Selecting the first row raises lbStatList_SelectionChanged, which loads that
                    // row's details; with no rows the detail grid is cleared instead.
                    lbStatList.SelectedIndex = 0;
                }
                else
                {
                    dgChargeDetsil.ItemsSource = null;
                }
            });
        }

        //导出报表
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            // Export reads plate and car number straight from the combo, not from the last query's
            // state.
            string plateNumber = cmbCarList.PlateNumber;
            string carNum = cmbCarList.CarNum;

            if (dpBeginTime.Value == null)
            {
                ShowWarning("请选择要查询的开始日期！");
                return;
            }

            if (dpEndTime.Value == null)
            {
                ShowWarning("请选择要查询的结束日期！");
                return;
            }

            string dftFileName = "费用明细清单.xls";
            string filePath = FileUtils.SaveFilePath("导出到 EXCEL", "(Excel文件)*.xls|*.xls", dftFileName);
            // A blank path ends the export before any service call.
            if (String.IsNullOrWhiteSpace(filePath))
                return;


            DateTime beginDate = (DateTime)dpBeginTime.Value;
            DateTime endDate = (DateTime)dpEndTime.Value;

            this.ShowWaitPromptAsync("导出中...", delegate(DoWorkEventArgs ee)
            {
                byte[] byteArray = ECS_AppService.QueryExportChargeDetail(LoginUserInfo.Current.EntCode, plateNumber, carNum, beginDate, endDate);
                ee.Result = byteArray;
            }, delegate(RunWorkerCompletedEventArgs ee)
            {
                byte[] byteArray = ee.Result as byte[];
                // Writes the service's bytes unchanged, and File.WriteAllBytes replaces any
                // existing file at the path.
                File.WriteAllBytes(filePath, byteArray);

                if (ShowQuestion("导出成功，是否打开？") == MessageBoxResult.Yes)
                {
                    string errDesc = "";
                    // On failure StartProcess returns false and fills errDesc through the ref
                    // argument, which is then shown.
                    if (!FileUtils.StartProcess(filePath, "", false, ref errDesc, null))
                    {
                        ShowWarning(errDesc);
                    }
                }
            }, null);
        }

        //查询统计明细数据
        private void lbStatList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Nothing is loaded when no summary row is selected.
            if (lbStatList.SelectedItem == null)
                return;
            DataRowView drv = lbStatList.SelectedItem as DataRowView;

            // The cursor goes back to 0 so the first detail page starts fresh, and STAT_DATE of
            // the chosen row fixes the period for this and later pages.
            this._lastChargeId = 0;
            this._statDate = DbValueConvert.ToString(drv["STAT_DATE"], "");

            this.ShowWaitPromptAsync("查询中...", delegate(DoWorkEventArgs ee)
            {
                // The same call is repeated by lnkQueryMore_Click with the advanced _lastChargeId,
                // so 40 is the size of each page.
                TelleraDataTable dataTable = ECS_AppService.QueryChargeDetail(_lastChargeId, 40, LoginUserInfo.Current.EntCode, _lastCarNum, CE_CHARGE_FLAG.UNKONW, _statDate);
                ee.Result = dataTable;
            }, delegate(RunWorkerCompletedEventArgs ee)
            {
                DataTable result = ee.Result as DataTable;
                dgChargeDetsil.ItemsSource = result.DefaultView;
                dgChargeDetsil.SelectedIndex = 0;

                // The last row's CHARGE_ID becomes the cursor; e.g. a page ending with CHARGE_ID
                // 5120 makes the next request pass 5120.
                _lastChargeId = DbValueConvert.ToInt64(result.Rows[result.Rows.Count - 1]["CHARGE_ID"], 0);

                lblTotalCount.Text = "当前共加载：" + result.Rows.Count + " 条";
            });
        }

        //加载更多结果
        private void lnkQueryMore_Click(object sender, RoutedEventArgs e)
        {
            DataView view = dgChargeDetsil.ItemsSource as DataView;
            if (view == null || view.Count == 0)
                return;
            // Paging needs an earlier detail load that set both the cursor and the period.
            if (_lastChargeId == 0 || _statDate == "")
                return;

            this.ShowWaitPromptAsync("查询中...", delegate(DoWorkEventArgs ee)
            {
                TelleraDataTable dataTable = ECS_AppService.QueryChargeDetail(_lastChargeId, 40, LoginUserInfo.Current.EntCode, _lastCarNum, CE_CHARGE_FLAG.UNKONW, _statDate);
                ee.Result = dataTable;
            }, delegate(RunWorkerCompletedEventArgs ee)
            {
                // Scrolls to the last row loaded before this page, since the merge has not
                // happened yet.
                dgChargeDetsil.ScrollIntoView(view[view.Count - 1]);

                DataTable result = ee.Result as DataTable;
                // An empty page leaves the cursor and the grid unchanged.
                if (result.Rows.Count == 0)
                {
                    ShowWarning("已没有更多明细数据！");
                    return;
                }

                _lastChargeId = DbValueConvert.ToInt64(result.Rows[result.Rows.Count - 1]["CHARGE_ID"], 0);
                // Merge adds the new rows to the table behind the grid's view, so the grid grows
                // without being rebound.
                view.Table.Merge(result);

                // Counts every row loaded so far, e.g. two pages of 40 show 80.
                lblTotalCount.Text = "当前共加载：" + view.Count + " 条";
            });
        }

        //双击打开修改窗口
        private void dgChargeDetsil_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DataRowView drv = dgChargeDetsil.SelectedItem as DataRowView;
            if (drv == null)
                return;

            // Missing values become 0, and the grid is not reloaded after the edit dialog closes.
            int chargeType = DbValueConvert.ToInt32(drv["CHARGE_TYPE"], 0);
            long chargeId = DbValueConvert.ToInt64(drv["CHARGE_ID"], 0);

            Tellera3101_Edit editPage = new Tellera3101_Edit(chargeType, chargeId);
            editPage.ShowDialog();
        }
    }
}
