/*
 * Shows enterprise-wide GPS mileage statistics for a chosen year and month, with export to Excel.
 * The constructor fills the last five years and all twelve months and defaults the selection to
 * the previous month. RefreshData stores the page and car row and then runs the query, and the
 * empty-list panel follows the row count of each result.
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
    /// 3.2GPS里程统计
    /// </summary>
    public partial class ItemControl_52 : UserControl, ItemControlIntf
    {
        protected IPageBaseIntf _page;
        protected DataRow _carDataRow;

        public ItemControl_52()
        {
            InitializeComponent();
            SelfInit();
        }

        private void SelfInit()
        {
            // Stays hidden until a query returns no rows.
            pnlNoInfo.Visibility = Visibility.Collapsed;

            int curYear;

            DateTime now = DateTime.Now.AddYears(-5);
            curYear = now.Year;
            // The current year is the last entry, so the previous-month default always has a
            // matching year.
            for (int i = 1; i <= 5; i++)
            {
                cmbYear.Items.Add(curYear + i);
            }

            for (int i = 1; i <= 12; i++)
            {
                cmbMonth.Items.Add(new TextValueItem<int>(string.Format("{0}月份", i), i));
            }

            //为统一起始默认窗口状态 
            now = DateTime.Now;
            int curYear2 = now.Year;
            now = DateTime.Now;
            int curMonth2 = now.Month;
            // January rolls back to December of the prior year; for example, January 2025 selects
            // 2024 and month 12.
            if (curMonth2 == 1)
            {
                curYear2--;
                curMonth2 = 12;
            }
            else
            {
                curMonth2--;
            }

            cmbYear.SelectedItem = curYear2;
            cmbMonth.SelectedValue = curMonth2;
        }

        public int ItemId
        {
            get { return 52; }
        }

        public virtual void RefreshData(IPageBaseIntf page, DataRow carDataRow)
        {
            _page = page;
            // The stored car row is not passed to the query.
            _carDataRow = carDataRow;
            btnState_Click(null, null);
        }

        private void btnState_Click(object sender, RoutedEventArgs e)
        {
            var year = DbValueConvert.ToInt32(cmbYear.SelectedItem, 0);
            var month = DbValueConvert.ToInt32(cmbMonth.SelectedValue, 0);

            _page.ShowWaitPromptAsync("",
                ee =>
                {
                    ee.Result = ECS_StandingBook_Service.QueryGpsMieageStatTable(LoginUserInfo.Current.EntCode, year, month);
                },
                ee =>
                {
                    TelleraDataTable data = ee.Result as TelleraDataTable;
                    dgList.ItemsSource = data.DefaultView;

                    // The panel is set once per load, because this grid's rows are never removed
                    // locally.
                    if (data.Rows.Count == 0)
                    {
                        pnlNoInfo.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        pnlNoInfo.Visibility = Visibility.Collapsed;
                    }

                });
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            if (!(dgList.ItemsSource is DataView))
            {
                return;
            }

            // A fixed title is used here instead of a tab header.
            ExportUtils.ExportGridToExcel(_page, dgList, "车辆GPS里程统计", null, null);
        }
    }

}
