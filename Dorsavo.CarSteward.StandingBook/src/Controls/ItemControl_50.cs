/*
 * Shows vehicle-use statistics in two tabs: the first is per car for one year, and the second is
 * by plate for a year and an optional month. RefreshData stores the page and car row, then reloads
 * whichever tab is selected. Each query goes through the page's ShowWaitPromptAsync: the first
 * delegate fills ee.Result from ECS_StandingBook_Service, and the second binds the returned table
 * to a grid. The re-statistics buttons rebuild one year's data and then rerun the matching query.
 * RefreshData must run before any button handler, because the handlers use the stored page.
 */
using Dorsavo.CarSteward.Services;
using Dorsavo.Common;
using Dorsavo.Controls;
using Dorsavo.CarSteward.Controls;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace Dorsavo.CarSteward.StandingBook.Controls
{
    /// <summary>
    /// 用车情况统计
    /// </summary>
    public partial class ItemControl_50 : UserControl, ItemControlIntf
    {
        protected IPageBaseIntf _page;
        /// <summary>
        /// Car row from RefreshData. When it is null, the car number is taken from the plate number
        /// panel instead.
        /// </summary>
        protected DataRow _carDataRow;

        public ItemControl_50()
        {
            InitializeComponent();
            SelfInit();
        }

        private void SelfInit()
        {
            // Users without authorization get neither rebuild button.
            if (!LoginUserInfo.Current.HasAuthorize)
            {
                btnReState.Visibility = Visibility.Collapsed;
                btnReState2.Visibility = Visibility.Collapsed;
            }

            int currentYear;
            // Starts five years back, so the loop adds the five years ending with the current one.
            // With current year Y, the lists hold Y-4 through Y and the current year is always
            // present.
            currentYear = DateTime.Now.AddYears(-5).Year;
            for (int i = 1; i <= 5; i++)
            {
                cmbYear.Items.Add(currentYear + i);
                cmbYear2.Items.Add(currentYear + i);
            }

            cmbYear.SelectedItem = DateTime.Now.Year;
            cmbYear2.SelectedItem = DateTime.Now.Year;

            // The all-months entry carries value 0 and sits at index 0.
            cmbMonth2.Items.Add(new Dorsavo.Utils.TextValueItem<Int32>("<全部>", 0));
            for (int i = 1; i <= 12; i++)
            {
                cmbMonth2.Items.Add(new Dorsavo.Utils.TextValueItem<Int32>(string.Format("{0}月份", i), i));
            }
            // Because of the leading all-months entry, index n holds month n, so this selects the
            // current month.
            cmbMonth2.SelectedIndex = DateTime.Now.Month;

            // Removing before adding keeps a single subscription even if this runs more than once.
            tabControl.SelectionChanged -= TabControl_SelectionChanged;
            tabControl.SelectionChanged += TabControl_SelectionChanged;
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The first switch away from the first tab loads the second tab's data. The handler is
            // then unhooked, so later switches keep the existing results.
            if (tabControl.SelectedIndex > 0)
            {   //tabItem2已经被选中

                tabControl.SelectionChanged -= TabControl_SelectionChanged;
                btnState2_Click(null, null);
            }
        }

        #region ItemControlIntf

        public int ItemId { get { return 50; } }

        /// <summary>
        /// 刷新数据
        /// </summary>
        /// <param name="page">调用成员的页面</param>
        public virtual void RefreshData(IPageBaseIntf page, DataRow carDataRow)
        {
            _page = page;
            _carDataRow = carDataRow;
            // With no car row, the user enters the plate, so the plate panel is shown.
            if (carDataRow == null)
            {
                pnlPlateNumber.Visibility = Visibility.Visible;
            }
            else
            {
                pnlPlateNumber.Visibility = Visibility.Collapsed;
            }

            // Only the visible tab is queried. A SelectedIndex of -1 also counts as the first tab.
            if (tabControl.SelectedIndex <= 0)
            {   //tabItem1已经被选中
                btnState_Click(null, null);
                return;
            }
            //tabItem2已经被选中
            btnState2_Click(null, null);
        }

        Visibility ItemControlIntf.Visibility
        {
            get { return this.Visibility; }
            set { this.Visibility = value; }
        }

        #endregion ItemControlIntf

        private void btnState_Click(object sender, RoutedEventArgs e)
        {
            // The row's CAR_NUM takes precedence over the panel's value, and a null becomes an
            // empty string.
            var carNum = DbValueConvert.ToString(_carDataRow != null ? _carDataRow["CAR_NUM"] : pnlPlateNumber.CarNum, "");
            var year = DbValueConvert.ToInt32(cmbYear.SelectedItem, 0);
            _page.ShowWaitPromptAsync("", (ee) =>
            {
                ee.Result = ECS_StandingBook_Service.QueryCarUseStatTable(LoginUserInfo.Current.EntCode, carNum, year);
            },
            (ee) =>
            {
                var dt = ee.Result as TelleraDataTable;
                dgList.ItemsSource = dt.DefaultView;
            });
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            if (!(dgList.ItemsSource is DataView))
            {
                return;
            }
            Utils.ExportUtils.ExportGridToExcel(_page, dgList, (string)tabItem.Header, null, null);
        }

        private void btnState2_Click(object sender, RoutedEventArgs e)
        {
            var year = DbValueConvert.ToInt32(cmbYear2.SelectedItem, 0);
            // The all-months item yields 0, which is passed on as the month.
            var month = DbValueConvert.ToInt32(cmbMonth2.SelectedValue, 0);
            _page.ShowWaitPromptAsync("", (ee) =>
            {
                ee.Result = ECS_StandingBook_Service.QueryCarUseStatTableByPlate(LoginUserInfo.Current.EntCode, year, month);
            },
            (ee) =>
            {
                var dt = ee.Result as TelleraDataTable;
                dgList2.ItemsSource = dt.DefaultView;
            });
        }

        private void btnExport2_Click(object sender, RoutedEventArgs e)
        {
            if (!(dgList2.ItemsSource is DataView))
            {
                return;
            }
            Utils.ExportUtils.ExportGridToExcel(_page, dgList2, (string)tabItem2.Header, null, null);
        }

        private void btnReState_Click(object sender, RoutedEventArgs e)
        {
            int year = 0;

            // The button's Tag tells which tab it belongs to: 0 takes the first tab's year, and
            // anything else takes the second tab's.
            var tag = DbValueConvert.ToInt32((sender as Button).Tag, 0);
            if (tag == 0)
            {
                year = DbValueConvert.ToInt32(cmbYear.SelectedItem, 0);
            }
            else
            {
                year = DbValueConvert.ToInt32(cmbYear2.SelectedItem, 0);
            }
            var msg = string.Format("将重新统计 {0} 年数据，确定要继续吗？", year);
            // Only an explicit No cancels the rebuild.
            if (_page.ShowWarning(msg, "", MessageBoxButton.YesNo) == MessageBoxResult.No)
            {
                return;
            }
            _page.ShowWaitPromptAsync("", (ee) =>
            {
                ECS_StandingBook_Service.RefreshCarUseStat(LoginUserInfo.Current.EntCode, year);
            },
            (ee) =>
            {
                // Reruns the query of the tab whose button was pressed, so that tab's grid shows
                // the rebuilt data.
                if (tag == 0)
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
