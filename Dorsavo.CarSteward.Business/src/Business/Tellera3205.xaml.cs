/*
 * Drives a page with a car list and a violation search tab. On load it fills dgList from the car
 * service, and each selected car fetches its violation details through ShowWaitPromptAsync: the
 * work delegate makes the service call and stores the table in Result, and the completion delegate
 * binds it. A plate filter on the grid's shared DataView narrows the list, and SetPromptShow
 * recomputes the points, money and unhandled totals from whatever rows that view shows. The search
 * tab runs its first query only when it is first opened, and marking a violation handled patches
 * the local rows instead of reloading them.
 */
using Dorsavo.CarSteward.Business.Services;
using Dorsavo.Common;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.Windows;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Dorsavo.CarSteward.Business
{
    public partial class Tellera3205 : PageBase
    {
        public Tellera3205()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sets the violation search window to the three months ending now, hooks the tab handler,
        /// then loads the enterprise's cars. Setting SelectedIndex to 0 raises
        /// dgList_SelectionChanged, so the first car's details load at once.
        /// </summary>
        protected override void PageLoaded(RoutedEventArgs e)
        {
            //查询日期
            dpWZBeginDate.Value = DateTime.Now.AddMonths(-3);
            dpWZEndDate.Value = DateTime.Now;

            tcTabControl.SelectionChanged += new SelectionChangedEventHandler(TcTabControl_SelectionChanged);
            // The second argument is empty here; TelleraLinkLabel_Click passes a car number in the
            // same slot and reads back the first row of the result.
            TelleraDataTable carTable = ECS_CarIntf_Service.WZCX_QueryCarTable(LoginUserInfo.Current.EntCode, "");
            dgList.ItemsSource = carTable.DefaultView;
            if (carTable.Rows.Count > 0)
            {
                dgList.SelectedIndex = 0;
            }
            SetPromptShow(carTable.DefaultView);
        }

        /// <summary>
        /// Runs the violation search the first time the second tab is selected, then detaches
        /// itself, so later tab switches keep the last results instead of querying again. Removing
        /// a newly created delegate works because delegates compare equal by target and method.
        /// </summary>
        private void TcTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged is a routed event, so selection changes in grids inside the tabs
            // also arrive here; only the tab's own SelectedIndex is checked.
            if (tcTabControl.SelectedIndex == 1)
            {
                tcTabControl.SelectionChanged -= new SelectionChangedEventHandler(TcTabControl_SelectionChanged);
                btnWZQuery_Click(null, null);
            }
        }

        /// <summary>
        /// Switches between the grid and the no-car panel, then sums over the rows the view
        /// currently exposes, so a plate filter also narrows the totals. Example: two visible rows
        /// with points 3 and null give a total of 3, drawn in red; a total of 0 is drawn in black.
        /// </summary>
        void SetPromptShow(DataView view)
        {
            if (view.Count > 0)
            {
                grdList.Visibility = Visibility.Visible;
                pnlNoCarInfo.Visibility = Visibility.Collapsed;
            }
            else
            {
                grdList.Visibility = Visibility.Collapsed;
                pnlNoCarInfo.Visibility = Visibility.Visible;
            }

            int totalFen = 0;
            double totalMoney = 0;
            int totalCount = 0;
            foreach (DataRowView item in view)
            {
                // A null cell counts as 0, so missing data never stops the totals.
                totalFen += DbValueConvert.ToInt32(item["WZ_DEAL_FEN"], 0);
                totalMoney += DbValueConvert.ToDouble(item["WZ_PAY_MONEY"], 0);
                totalCount += DbValueConvert.ToInt32(item["UNHANDLE_COUNT"], 0);
            }

            lblTotalFen.Text = totalFen.ToString();
            if (totalFen > 0)
            {
                lblTotalFen.Foreground = new SolidColorBrush(Colors.Red);
            }
            else
            {
                lblTotalFen.Foreground = new SolidColorBrush(Colors.Black);
            }

            lblTotalMoney.Text = totalMoney.ToString();
            if (totalMoney > 0)
            {
                lblTotalMoney.Foreground = new SolidColorBrush(Colors.Red);
            }
            else
            {
                lblTotalMoney.Foreground = new SolidColorBrush(Colors.Black);
            }

            lblTotalCount.Text = totalCount.ToString();
            if (totalCount > 0)
            {
                lblTotalCount.Foreground = new SolidColorBrush(Colors.Red);
            }
            else
            {
                lblTotalCount.Foreground = new SolidColorBrush(Colors.Black);
            }
        }

        private void edtFind_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btnFind_Click(null, null);
            }
        }

        /// <summary>
        /// Filters the car grid in place through its DataView, so the grid and the totals follow
        /// the same filtered rows; an empty box clears the filter.
        /// </summary>
        private void btnFind_Click(object sender, RoutedEventArgs e)
        {
            DataView carView = dgList.ItemsSource as DataView;
            if (carView == null)
            {
                return;
            }

            string findText = edtFind.Text.Trim();
            if (findText == "")
            {
                carView.RowFilter = "";
            }
            else
            {
                // The text is escaped so it matches literally inside the LIKE pattern; typing 12%'
                // gives PLATE_NUMBER LIKE '%12[%]''%'.
                carView.RowFilter = string.Format("PLATE_NUMBER LIKE '%{0}%'", EscapeLikeValue(findText));
            }

            SetPromptShow(carView);
        }

        /// <summary>
        /// Prepares a value for a DataView RowFilter LIKE pattern: the wildcards * and % and the
        /// brackets themselves are each wrapped in brackets so they match literally, and a single
        /// quote is doubled so it stays inside the quoted literal. Other characters pass through
        /// unchanged.
        /// </summary>
        static string EscapeLikeValue(string value)
        {
            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                if (c == '*' || c == '%' || c == '[' || c == ']')
                {
                    sb.Append('[').Append(c).Append(']');
                }
                else if (c == '\'')
                {
                    sb.Append("''");
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        private void btnSetQueryCyc_Click(object sender, RoutedEventArgs e)
        {
            Tellera3205_QueryCyc dlg = new Tellera3205_QueryCyc();
            dlg.ShowDialog();
        }

        /// <summary>
        /// Loads the city table only once. Any failure is swallowed and ItemsSource stays null, so
        /// the popup opens empty and the next click tries again.
        /// </summary>
        private void btnViewCanQuery_Click(object sender, RoutedEventArgs e)
        {
            if (dgCitys.ItemsSource == null)
            {
                try
                {
                    TelleraDataTable cityTable = ECS_CarIntf_Service.WZCX_QueryCityTable();
                    dgCitys.ItemsSource = cityTable.DefaultView;
                }
                catch { }
            }
            popCitys.IsOpen = true;
        }

        private void edtCityFind_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Marking the key handled stops the Return press from travelling further up the
                // element tree.
                e.Handled = true;
                DataView cityView = dgCitys.ItemsSource as DataView;
                if (cityView == null)
                {
                    return;
                }

                string findText = edtCityFind.Text.Trim();
                if (findText == "")
                {
                    cityView.RowFilter = "";
                }
                else
                {
                    // ABBR must match exactly, so only quotes are doubled there, while PROVINCE
                    // and CITY_NAME match by prefix with the LIKE-escaped text; input AB gives
                    // ABBR = 'AB' OR PROVINCE LIKE 'AB%' OR CITY_NAME LIKE 'AB%'.
                    cityView.RowFilter = string.Format("ABBR = '{0}' OR PROVINCE LIKE '{1}%' OR CITY_NAME LIKE '{1}%'", findText.Replace("'", "''"), EscapeLikeValue(findText));
                }

                if (cityView.Count == 0)
                {
                    pnlNoCityInfo.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    pnlNoCityInfo.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Clears the cards and detail grid when nothing is selected, as when a filter removes the
        /// selected row. Otherwise the car number is read on the UI thread, and the cards are bound
        /// only in the completion delegate, so they change together with the detail grid.
        /// </summary>
        private void dgList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DataRowView row = dgList.SelectedItem as DataRowView;
            if (row == null)
            {
                bdrCarInfo1.DataContext = null;
                bdrCarInfo2.DataContext = null;
                dgDetail.ItemsSource = null;
                return;
            }
            string carNum = DbValueConvert.ToString(row["CAR_NUM"], "");
            ShowWaitPromptAsync("", new Action<DoWorkEventArgs>((ee) =>
            {
                TelleraDataTable wzTable = ECS_CarIntf_Service.WZCX_QueryCarWZDatas(carNum);
                ee.Result = wzTable;
            }), new Action<RunWorkerCompletedEventArgs>((ee) =>
            {
                bdrCarInfo1.DataContext = row;
                bdrCarInfo2.DataContext = row;

                TelleraDataTable wzTable = ee.Result as TelleraDataTable;
                dgDetail.ItemsSource = wzTable.DefaultView;
            }), null);
        }

        /// <summary>
        /// A positive count from the violation service reloads this car's row through
        /// WZCX_QueryCarTable. Zero or less leaves Result null, which the completion delegate
        /// reports as no records.
        /// </summary>
        private void TelleraLinkLabel_Click(object sender, RoutedEventArgs e)
        {
            DataRowView row = (sender as FrameworkElement).DataContext as DataRowView;
            string carNum = DbValueConvert.ToString(row["CAR_NUM"], "");
            ShowWaitPromptAsync("", new Action<DoWorkEventArgs>((ee) =>
            {
                if (ECS_CarIntf_Service.WZCX_API_QueryInfos(carNum) > 0)
                {
                    ee.Result = ECS_CarIntf_Service.WZCX_QueryCarTable(LoginUserInfo.Current.EntCode, carNum);
                }
                else
                {
                    ee.Result = null;
                }
            }), new Action<RunWorkerCompletedEventArgs>((ee) =>
            {
                bdrCarInfo1.DataContext = row;
                bdrCarInfo2.DataContext = row;

                TelleraDataTable infoTable = ee.Result as TelleraDataTable;
                if (infoTable == null)
                {
                    ShowInformation("没有查询到违章记录！");
                    return;
                }
                // The first refreshed row is passed to CopyTo with the grid's own row.
                // AcceptChanges then clears its modified state, so the list shows the new counts
                // without a reload.
                infoTable.Rows[0].CopyTo(row.Row);
                row.Row.AcceptChanges();

                ShowInformation(string.Format("有违章记录：{0}条。", infoTable.Rows[0]["UNHANDLE_COUNT"]));
            }), null);
        }

        private void lnkUseInfo_Click(object sender, RoutedEventArgs e)
        {
            DataRowView row = (sender as FrameworkElement).DataContext as DataRowView;
            string useNum = DbValueConvert.ToString(row["USE_NUM"], "");
            FlowBusiViewer.ShowViewer(useNum);
        }

        /// <summary>
        /// Reads the plate and dates on the UI thread before the work delegate runs; an empty date
        /// box is sent as DateTime.MinValue.
        /// </summary>
        private void btnWZQuery_Click(object sender, RoutedEventArgs e)
        {
            string plateNumber = edtPlateNumber.Text.Trim();
            DateTime wzBeginDate = dpWZBeginDate.Value.HasValue ? dpWZBeginDate.Value.Value : DateTime.MinValue;
            DateTime wzEndDate = dpWZEndDate.Value.HasValue ? dpWZEndDate.Value.Value : DateTime.MinValue;
            ShowWaitPromptAsync("", new Action<DoWorkEventArgs>((ee) =>
            {
                TelleraDataTable wzTable = ECS_CarIntf_Service.WZCX_QueryWZDataBySearch(plateNumber, wzBeginDate, wzEndDate);
                ee.Result = wzTable;
            }), new Action<RunWorkerCompletedEventArgs>((ee) =>
            {
                TelleraDataTable wzTable = ee.Result as TelleraDataTable;
                dgWZList.ItemsSource = wzTable.DefaultView;
                if (wzTable.Rows.Count == 0)
                {
                    pnlNoWZInfo.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    pnlNoWZInfo.Visibility = System.Windows.Visibility.Collapsed;
                }
            }), null);
        }

        /// <summary>
        /// After a Yes, sends this car number and KEY_ID to the service, then patches local state:
        /// the violation row gets WZ_HANDLED true, and the car selected in dgList when the call
        /// completes moves one count from unhandled to handled. For example, 2 handled and 3
        /// unhandled become 3 and 2.
        /// </summary>
        private void btnWZHandled_Click(object sender, RoutedEventArgs e)
        {
            if (ShowWarning("确定标记此条违章已处理？", "", MessageBoxButton.YesNo) == MessageBoxResult.No)
            {
                return;
            }

            FrameworkElement btnHandled = sender as FrameworkElement;
            DataRowView row = btnHandled.DataContext as DataRowView;
            string carNum = DbValueConvert.ToString(row["CAR_NUM"], "");
            long keyId = DbValueConvert.ToInt64(row["KEY_ID"], 0);
          
            ShowWaitPromptAsync("", new Action<DoWorkEventArgs>((ee) =>
            {
                ECS_CarIntf_Service.WZCX_SetWZHandled(carNum, keyId);
            }), new Action<RunWorkerCompletedEventArgs>((ee) =>
            {
                row["WZ_HANDLED"] = true;
                row.Row.AcceptChanges();

                DataRowView selectRow = dgList.SelectedItem as DataRowView;
                selectRow["HANDLED_COUNT"] = DbValueConvert.ToInt32(selectRow["HANDLED_COUNT"], 0) + 1;
                selectRow["UNHANDLE_COUNT"] = DbValueConvert.ToInt32(selectRow["UNHANDLE_COUNT"], 0) - 1;
                selectRow.Row.AcceptChanges();
            }), null);
        }

        private void btnClosePrompt_Click(object sender, RoutedEventArgs e)
        {
            bdrWZPrompt.Visibility = Visibility.Collapsed;
        }
    }
}
