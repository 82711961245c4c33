/*
 * Quick usage summary module that fills five count displays from one statistic table, type 1, for
 * the current enterprise. A null sender from the link button loads through the asynchronous wait
 * prompt; any other sender loads synchronously with errors swallowed. Rows are matched to displays
 * purely by position.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Dorsavo.Utils;
using Dorsavo.HomeModule;
using Dorsavo.CarSteward.Services;
using Dorsavo.Windows;
using Dorsavo.DataEntity;
using Dorsavo.Common;
using Dorsavo.DataSource;

namespace Dorsavo.CarSteward.ChartModule
{
    /// <summary>
    /// 用车统计快速统计
    /// </summary>
    public partial class ECS_UseStat : TelleraTitleModule
    {
        public ECS_UseStat()
        {
            InitializeComponent();
        }

        public ECS_UseStat(ModuleContainer container, int moduleNum)
            : base(container, moduleNum)
        {
            InitializeComponent();

            // Labels the inherited link button as refresh; clicking it calls DataRefresh with a
            // null sender.
            this.LinkButton1Content = "刷新";
        }
        public override void ModuleLoad(TelleraContext paramContext)
        {
            this.LinkButton1Visible = Visibility.Visible;

            base.ModuleLoad(paramContext);
        }

        protected override void LinkButton1_Click(object sender, RoutedEventArgs e)
        {
            this.DataRefresh(null, e);
        }
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Runs after the base template setup, so the title grid is shrunk to 24 only when the
            // template supplied one.
            if (this.TitleGrid != null)
            {
                this.TitleGrid.Height = 24;
            }
        }


        protected override void DataRefresh(object sender, EventArgs e)
        {
            // Skipped while the container is in edit mode.
            if (base.Container.IsEditMode) return;

            //统计数据
            if (sender == null)
            {
                base.Container.ParentPage.ShowWaitPromptAsync("",
                    (ee) =>
                    {
                        var t1 = ECS_AppService.CarUseChartStatistic_V2(LoginUserInfo.Current.EntCode, 1);
                        ee.Result = t1;
                    },
                    (ee) =>
                    {
                        var dt = ee.Result as TelleraDataTable;
                        ShowDataToIntf(dt);
                    },
                    (ex) => { }
                );
            }
            else
            {
                try
                {
                    var t1 = ECS_AppService.CarUseChartStatistic_V2(LoginUserInfo.Current.EntCode, 1);
                    ShowDataToIntf(t1);
                }
                catch { }
            }

        }

        /// <summary>
        /// 用车统计页面显示
        /// </summary>
        /// <param name="dataTable"></param>
        private void ShowDataToIntf(TelleraDataTable dataTable)
        {
            // Rows 0 to 4 map by position to the today, yesterday, week, month and cumulative
            // displays; fewer than five rows throws here.
            this.useToday.UseCount = dataTable.Rows[0]["USE_COUNT"].ToInt32(0);
            this.useYesterday.UseCount = dataTable.Rows[1]["USE_COUNT"].ToInt32(0);
            this.useWeek.UseCount = dataTable.Rows[2]["USE_COUNT"].ToInt32(0);
            this.useMonth.UseCount = dataTable.Rows[3]["USE_COUNT"].ToInt32(0);
            this.useAddup.UseCount = dataTable.Rows[4]["USE_COUNT"].ToInt32(0);
        }
    }
}
