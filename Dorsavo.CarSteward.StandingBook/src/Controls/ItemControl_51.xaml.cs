/*
 * Shows repair-cost statistics on two tabs: the first tab covers one car for a year, and the
 * second covers all plates for a year and month. The constructor fills the year and month lists,
 * and the second tab loads only the first time it is selected. RefreshData stores the page and car
 * row, then reloads whichever tab is showing. The re-count buttons, hidden without authorization,
 * rebuild one year's statistics on the server and then reload the tab whose button was pressed;
 * the button's Tag tells the tabs apart.
 */
using Dorsavo.CarSteward.Services;
using Dorsavo.CarSteward.Utils;
using Dorsavo.Common;
using Dorsavo.Controls;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.Utils;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;


namespace Dorsavo.CarSteward.StandingBook.Controls
{
    /// <summary>
    /// 3.3维修费用统计
    /// </summary>
    public partial class ItemControl_51 : UserControl, ItemControlIntf
    {
        protected IPageBaseIntf _page;
        /// <summary>
        /// Car row from the host; when it is null the user enters a plate in pnlPlateNumber
        /// instead.
        /// </summary>
        protected DataRow _carDataRow;

        public ItemControl_51()
        {
            InitializeComponent();
            SelfInit();
        }

        private void SelfInit()
        {
            if (!LoginUserInfo.Current.HasAuthorize)
            {
                btnReState.Visibility = Visibility.Collapsed;
                btnReState2.Visibility = Visibility.Collapsed;
            }

            int curYear;

            // For example, in 2024 this gives 2019, the loop adds 2020 to 2024, and selecting the
            // current year below always finds the last entry.
            DateTime now = DateTime.Now.AddYears(-5);
            curYear = now.Year;
            for (int i = 1; i <= 5; i++)
            {
                cmbYear.Items.Add(curYear + i);
                cmbYear2.Items.Add(curYear + i);
            }

            cmbYear.SelectedItem = DateTime.Now.Year;
            cmbYear2.SelectedItem = DateTime.Now.Year;

            // "All" sits at index 0 with value 0, so month i lands at index i; SelectedIndex =
            // Month picks the current month, for example index 3 for March.
            cmbMonth2.Items.Add(new TextValueItem<int>("<全部>", 0));
            for (int i = 1; i <= 12; i++)
            {
                cmbMonth2.Items.Add(new TextValueItem<int>(string.Format("{0}月份", i), i));
            }

            cmbMonth2.SelectedIndex = DateTime.Now.Month;

            // Removing the handler before adding it prevents a double subscription.
            tabControl.SelectionChanged -= TabControl_SelectionChanged;
            tabControl.SelectionChanged += TabControl_SelectionChanged;
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any index above 0 is the second tab. The handler unsubscribes itself, so only this
            // first visit loads automatically; later loads come from the button or RefreshData.
            if (tabControl.SelectedIndex > 0)
            {
                tabControl.SelectionChanged -= TabControl_SelectionChanged;
                btnState2_Click(null, null);
            }
        }

        public int ItemId
        {
            get { return 51; }
        }

        public virtual void RefreshData(IPageBaseIntf page, DataRow carDataRow)
        {
            _page = page;
            _carDataRow = carDataRow;
            if (carDataRow == null)
            {
                pnlPlateNumber.Visibility = Visibility.Visible;
            }
            else
            {
                pnlPlateNumber.Visibility = Visibility.Collapsed;
            }

            // A SelectedIndex of -1 (no tab selected) is treated as the first tab.
            if (tabControl.SelectedIndex <= 0)
            {
                btnState_Click(null, null);
            }
            else
            {
                btnState2_Click(null, null);
            }
        }

        private void btnState_Click(object sender, RoutedEventArgs e)
        {
            // A plate from the car row takes precedence over a typed plate; a missing value
            // becomes "".
            var carNum = DbValueConvert.ToString(
                _carDataRow != null ? _carDataRow["CAR_NUM"] : pnlPlateNumber.CarNum, "");
            var year = DbValueConvert.ToInt32(cmbYear.SelectedItem, 0);

            _page.ShowWaitPromptAsync("",
                ee =>
                {
                    ee.Result = ECS_StandingBook_Service.QueryChargeStatTable(LoginUserInfo.Current.EntCode, carNum, year);
                },
                ee =>
                {
                    TelleraDataTable data = ee.Result as TelleraDataTable;
                    dgList.ItemsSource = data.DefaultView;
                });
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            if (!(dgList.ItemsSource is DataView))
            {
                return;
            }

            // The tab header text becomes the export title.
            ExportUtils.ExportGridToExcel(_page, dgList, tabItem.Header as string, null, null);
        }

        private void btnState2_Click(object sender, RoutedEventArgs e)
        {
            var year = DbValueConvert.ToInt32(cmbYear2.SelectedItem, 0);
            var month = DbValueConvert.ToInt32(cmbMonth2.SelectedValue, 0);

            _page.ShowWaitPromptAsync("",
                ee =>
                {
                    ee.Result = ECS_StandingBook_Service.QueryChargeStatTableByPlate(LoginUserInfo.Current.EntCode, year, month);
                },
                ee =>
                {
                    TelleraDataTable data = ee.Result as TelleraDataTable;
                    dgList2.ItemsSource = data.DefaultView;
                });
        }

        private void btnExport2_Click(object sender, RoutedEventArgs e)
        {
            if (!(dgList2.ItemsSource is DataView))
            {
                return;
            }

            ExportUtils.ExportGridToExcel(_page, dgList2, tabItem2.Header as string, null, null);
        }

        private void btnReState_Click(object sender, RoutedEventArgs e)
        {
            int year = 0;
            // A Tag of 0 takes the first tab's year; any other value takes the second tab's year.
            var idx = DbValueConvert.ToInt32((sender as Button).Tag, 0);
            if (idx == 0)
            {
                year = DbValueConvert.ToInt32(cmbYear.SelectedItem, 0);
            }
            else
            {
                year = DbValueConvert.ToInt32(cmbYear2.SelectedItem, 0);
            }

            string msg = string.Format("将重新统计 {0} 年数据，确定要继续吗？", year);
            if (_page.ShowWarning(msg, "", MessageBoxButton.YesNo) == MessageBoxResult.No)
            {
                return;
            }

            _page.ShowWaitPromptAsync("",
                ee =>
                {
                    // Only the year is sent, so the month selection does not limit the re-count.
                    ECS_StandingBook_Service.RefreshCarChargeStat(LoginUserInfo.Current.EntCode, year);
                },
                ee =>
                {
                    // The same idx chooses which tab reloads afterwards.
                    if (idx == 0)
                    {
                        btnState_Click(null, null);
                    }
                    else
                    {
                        btnState2_Click(null, null);
                    }
                });
        }
    }
}
