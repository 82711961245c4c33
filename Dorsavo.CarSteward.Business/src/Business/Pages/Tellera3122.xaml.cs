/*
 * Vehicle-usage statistics page: it shows a summary list of statistic rows for a date range, plus
 * department and vehicle detail grids for whichever summary row is selected. A query checks the
 * date pickers and calls CarUseStatistic_V2 with 1 as its second argument and the radio-chosen
 * statistic type. On completion it records the range in _beginTime/_endTime and selects the first
 * row. That selection raises lbStatList_SelectionChanged, which calls the same service twice with
 * 2 as its second argument for that row's STAT_DATE. Export fetches a ready-made spreadsheet as
 * bytes and writes it to a path the user chooses.
 */
using System;
using System.Collections.Generic;
using Dorsavo.Windows;
using System.Windows;
using System.Windows.Controls;
using Dorsavo.DataSource;
using Dorsavo.CarSteward.Services;
using Dorsavo.Common;
using Dorsavo.DataEntity;
using System.Data;
using Dorsavo.Controls;
using Dorsavo.Utils;

namespace Dorsavo.CarSteward.Business.Pages
{
    public partial class Tellera3122 : PageBase
    {
        public Tellera3122()
        {
            InitializeComponent();
        }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            // The default range is the year ending now, and both values keep the current time of
            // day, not just the date.
            dpBeginTime.Value = DateTime.Now.AddYears(-1);
            dpEndTime.Value = DateTime.Now;
            rbState1.IsChecked = true;
            // Runs the first query directly with a null sender, since btnQuery_Click never reads
            // its arguments.
            btnQuery_Click(null, e);
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            btnQuery_Click(sender, e);
        }

        /// <summary>
        /// Holds the range of the last completed query. The drill-down reads these fields rather
        /// than the pickers, so the details match the summary list even if the pickers have been
        /// edited since.
        /// </summary>
        private DateTime _beginTime, _endTime;
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            int statType = 1;
            if (rbState2.IsChecked == true)
            {
                statType = 2;
            }
            else if (rbState3.IsChecked == true)
            {
                statType = 3;
            }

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

            DateTime beginTime = dpBeginTime.Value.Value;
            DateTime endTime = dpEndTime.Value.Value;

            // Equal dates pass, and only a begin date after the end date is rejected.
            if (beginTime > endTime)
            {
                ShowWarning("查询的开始日期必须小于结束日期！");
                return;
            }

            ShowWaitPromptAsync("", ee =>
            {
                // statType, beginTime and endTime are locals captured by this callback, so picker
                // changes made while it runs do not affect the query.
                TelleraDataTable dt = ECS_AppService.CarUseStatistic_V2(LoginUserInfo.Current.EntCode, 1, statType, beginTime, endTime, "");
                ee.Result = dt;

            }, ee =>
            {
                DataTable dt = ee.Result as DataTable;
                // Stored only after results arrive, and before SelectedIndex below raises the
                // drill-down that reads them.
                _beginTime = beginTime;
                _endTime = endTime;
                lbStatList.ItemsSource = dt.DefaultView;
                if (dt.Rows.Count > 0)
                {
                    // Selecting the first row triggers lbStatList_SelectionChanged, which loads
                    // both detail grids for that row.
                    lbStatList.SelectedIndex = 0;
                }
                else
                {
                    // With no summary rows there is no selection to drive the detail grids, so
                    // they are cleared instead of keeping the previous query's details.
                    dgOrganList.ItemsSource = null;
                    dgCarList.ItemsSource = null;
                }
            }, null);
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag picks the report. A value of 1 names the file as the department
            // report and any other value as the vehicle report, and the same number is passed to
            // QueryExportCarStat.
            int type = DbValueConvert.ToInt32((sender as TelleraToolButton).Tag, 0);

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

            string fileName = type == 1 ? "部门统计报表.xls" : "车辆统计报表.xls";
            string filePath = FileUtils.SaveFilePath("导出到 EXCEL", "(Excel文件)*.xls|*.xls", fileName);
            if (string.IsNullOrWhiteSpace(filePath)) return;

            // Export reads the pickers directly, not _beginTime/_endTime, so it uses whatever
            // range the pickers show even if no query has been run for it.
            DateTime beginDate = dpBeginTime.Value.Value;
            DateTime endDate = dpEndTime.Value.Value;

            ShowWaitPromptAsync("导出中...", ee =>
            {
                byte[] data = ECS_AppService.QueryExportCarStat(LoginUserInfo.Current.EntCode, type, beginDate, endDate);
                ee.Result = data;
            }, ee =>
            {
                byte[] data = ee.Result as byte[];
                System.IO.File.WriteAllBytes(filePath, data);

                //询问是否打开文件
                if (ShowQuestion("导出成功，是否打开？") == MessageBoxResult.Yes)
                {
                    string err_msg = "";
                    // StartProcess reports failure through its return value and fills err_msg,
                    // which is then shown as a warning.
                    if (!FileUtils.StartProcess(filePath, "", false, ref err_msg))
                    {
                        ShowWarning(err_msg);
                    }
                }
            });
        }

        private void lbStatList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lbStatList.SelectedItem == null) return;

            DataRowView rv = lbStatList.SelectedItem as DataRowView;
            string statDate = DbValueConvert.ToString(rv["STAT_DATE"]);

            ShowWaitPromptAsync("", ee =>
            {
                // Both calls share every argument except the third: 1 supplies the department grid
                // and 2 supplies the vehicle grid.
                TelleraDataTable dtOrganStat = ECS_AppService.CarUseStatistic_V2(LoginUserInfo.Current.EntCode, 2, 1, _beginTime, _endTime, statDate);
                TelleraDataTable dtCarStat = ECS_AppService.CarUseStatistic_V2(LoginUserInfo.Current.EntCode, 2, 2, _beginTime, _endTime, statDate);
                // List order matters, because the completion callback binds index 0 to dgOrganList
                // and index 1 to dgCarList.
                ee.Result = new List<DataTable> { dtOrganStat, dtCarStat };

            }, ee =>
            {
                List<DataTable> list = ee.Result as List<DataTable>;
                dgOrganList.ItemsSource = list[0].DefaultView;
                dgOrganList.SelectedIndex = 0;

                dgCarList.ItemsSource = list[1].DefaultView;
                dgCarList.SelectedIndex = 0;
            }, null);
        }
    }
}
