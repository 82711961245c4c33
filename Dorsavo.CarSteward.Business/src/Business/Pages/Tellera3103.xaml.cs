/*
 * A two-tab statistics page that sums charges over a date range, one tab grouped by driver and one
 * by car, each with its own date pickers and filter text. On load both ranges cover the last seven
 * days, the first tab is selected and the driver query runs. The first tab change runs the car
 * query once; after that each grid refreshes only from its query button. Export chooses the grid,
 * the Excel template and the values for the template's `&` keys from the selected tab's Tag. It
 * then writes out the rows that grid already holds.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Dorsavo.CarSteward.Services;
using Dorsavo.Controls;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.CarSteward.Utils;
using Dorsavo.Common;
using Dorsavo.Utils;
using Dorsavo.Windows;

namespace Dorsavo.CarSteward.Business.Pages
{
    public partial class Tellera3103 : PageBase
    {
        public Tellera3103()
        {
            InitializeComponent();
        }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            // Opening the page at time T gives a range from T minus seven days to T, time of day
            // included, for both tabs.
            dpDriverBeginTime.Value = DateTime.Now.AddDays(-7);
            dpDriverEndTime.Value = DateTime.Now;
            dpCarBeginTime.Value = DateTime.Now.AddDays(-7);
            dpCarEndTime.Value = DateTime.Now;

            // The index is set before the handler is attached, so this assignment cannot start the
            // car query.
            tabControl.SelectedIndex = 0;
            tabControl.SelectionChanged += TabControl_SelectionChanged;

            // The sender and args are unused by the query method, so null is passed for both.
            btnDriverQuery_Click(null, null);
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The handler detaches itself, so only the first selection change loads the car grid
            // automatically.
            tabControl.SelectionChanged -= TabControl_SelectionChanged;

            btnCarQuery_Click(null, null);
        }

        /// <summary>
        /// Validates the range, reads the filters into locals, then runs StatisticChargeByDriver_V2
        /// behind a wait prompt. The work delegate hands the table to the completion delegate
        /// through ee.Result, and the completion delegate binds it to the grid. An empty name box
        /// is sent as an empty string.
        /// </summary>
        private void btnDriverQuery_Click(object sender, RoutedEventArgs e)
        {
            #region 数据验证

            if (dpDriverBeginTime.Value == null)
            {
                ShowWarning("请输入查询开始时间！");
                return;
            }
            if (dpDriverEndTime.Value == null)
            {
                ShowWarning("请输入查询结束时间！");
                return;
            }

            #endregion

            DateTime beginTime = dpDriverBeginTime.Value.Value;
            DateTime endTime = dpDriverEndTime.Value.Value;
            string driverName = edtDriverName.Text.Trim();

            ShowWaitPromptAsync("查询中...", ee =>
                                                 {
                                                     ee.Result =
                                                         ECS_AppService.StatisticChargeByDriver_V2(
                                                             LoginUserInfo.Current.EntCode, beginTime, endTime,
                                                             driverName);
                                                 }, ee =>
                                                        {
                                                            // Assumes the service returns an TelleraDataTable; any
                                                            // other result makes table null and DefaultView
                                                            // throws here.
                                                            var table = ee.Result as TelleraDataTable;
                                                            dgDriverCharges.ItemsSource = table.DefaultView;
                                                        });
        }

        /// <summary>
        /// Same flow as the driver query, using the car tab's pickers and the plate text with
        /// StatisticChargeByCar_V2.
        /// </summary>
        private void btnCarQuery_Click(object sender, RoutedEventArgs e)
        {
            #region 数据验证

            if (dpCarBeginTime.Value == null)
            {
                ShowWarning("请输入查询开始时间！");
                return;
            }
            if (dpCarEndTime.Value == null)
            {
                ShowWarning("请输入查询结束时间！");
                return;
            }

            #endregion

            DateTime beginTime = dpCarBeginTime.Value.Value;
            DateTime endTime = dpCarEndTime.Value.Value;
            string plateNumber = edtCarName.Text.Trim();

            ShowWaitPromptAsync("查询中...", ee =>
                                                 {
                                                     ee.Result = ECS_AppService.StatisticChargeByCar_V2(
                                                         LoginUserInfo.Current.EntCode, beginTime, endTime,
                                                         plateNumber);
                                                 }, ee =>
                                                        {
                                                            var table = ee.Result as TelleraDataTable;
                                                            dgCarCharges.ItemsSource = table.DefaultView;
                                                        });
        }

        //导出
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            // A Tag of 1 selects the driver branch; any other value falls to the car branch.
            int type = DbValueConvert.ToInt32((tabControl.SelectedItem as TelleraTabItem).Tag);
            DataGrid dataGrid;
            string templateFileName;
            // Maps each `&`-prefixed name to text taken from the current query inputs;
            // ExportGridToExcelByTemplate receives it.
            var dict = new System.Collections.Generic.Dictionary<string, string>();
            if (type == 1)//按司机统计
            {
                #region 数据验证

                // The pickers are checked again because export reads their current values. If they
                // changed after the last query, the exported dates can differ from the range the
                // grid rows came from.
                if (dpDriverBeginTime.Value == null)
                {
                    ShowWarning("请输入查询开始时间！");
                    return;
                }
                if (dpDriverEndTime.Value == null)
                {
                    ShowWarning("请输入查询结束时间！");
                    return;
                }

                #endregion

                dataGrid = dgDriverCharges;
                templateFileName = "司机出勤费用报表.xls";

                dict["&QueryDate1"] = DateUtils.DateToStr(dpDriverBeginTime.Value.Value);
                // The end date is written one day later than picked, so picking day D exports D+1
                // as QueryDate2.
                dict["&QueryDate2"] = DateUtils.DateToStr(dpDriverEndTime.Value.Value.AddDays(1));
                dict["&DriverName"] = edtDriverName.Text.Trim(); //司机姓名
            }
            else
            {
                #region 数据验证

                if (dpCarBeginTime.Value == null)
                {
                    ShowWarning("请输入查询开始时间！");
                    return;
                }
                if (dpCarEndTime.Value == null)
                {
                    ShowWarning("请输入查询结束时间！");
                    return;
                }

                #endregion

                dataGrid = dgCarCharges;
                templateFileName = "车辆出勤费用报表.xls";

                dict["&CarName"] = edtCarName.Text.Trim(); //车牌号
                dict["&QueryDate1"] = DateUtils.DateToStr(dpCarBeginTime.Value.Value);
                dict["&QueryDate2"] = DateUtils.DateToStr(dpCarEndTime.Value.Value.AddDays(1));
            }

            // Exports the rows the grid holds from its last query; no new query is made here.
            ExportUtils.ExportGridToExcelByTemplate(this, dataGrid, templateFileName, 3, 0, null, dict);
        }
    }
}
