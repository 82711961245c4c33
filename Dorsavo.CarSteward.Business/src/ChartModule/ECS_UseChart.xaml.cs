/*
 * Dashboard module that charts per-car usage counts and mileage and names the most and least used
 * cars. A refresh fetches statistic types 2 and 3 into one data set: the first table feeds the
 * max/min labels and both column charts, the second only the top-car labels. The link button
 * refreshes through the parent page's asynchronous wait prompt, while any non-null sender
 * refreshes synchronously. Each refresh resets the view to the usage chart.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Dorsavo.Utils;
using Dorsavo.HomeModule;
using Visifire.Charts;
using Dorsavo.CarSteward.Services;
using Dorsavo.Windows;
using Dorsavo.DataEntity;
using Dorsavo.Common;
using Dorsavo.DataSource;

namespace Dorsavo.CarSteward.ChartModule
{
    public partial class ECS_UseChart : TelleraTitleModule
    {
        public ECS_UseChart()
        {
            InitializeComponent();
        }

        public ECS_UseChart(ModuleContainer container, int moduleNum)
            : base(container, moduleNum)
        {
            InitializeComponent();

            // Labels the inherited link button as a refresh action; its click handler below calls
            // DataRefresh.
            this.LinkButton1Content = "刷新";
        }
        public override void ModuleLoad(TelleraContext paramContext)
        {
            this.LinkButton1Visible = Visibility.Visible;

            base.ModuleLoad(paramContext);
        }

        protected override void LinkButton1_Click(object sender, RoutedEventArgs e)
        {
            // Passing a null sender selects the asynchronous, wait-prompt path in DataRefresh.
            this.DataRefresh(null, e);
        }
        protected override void DataRefresh(object sender, EventArgs e)
        {
            // Nothing is loaded while the container is being edited.
            if (base.Container.IsEditMode) return;

            try
            {
                // Non-administrators get the logout button in the main window's top toolbar
                // hidden; the null check covers a toolbar without that element.
                if (!LoginUserInfo.Current.IsAdmin)
                {
                    var tb = PageBase.MainWindow.TopToolBar.FindName("tbtnLogout");
                    if (tb != null) ((FrameworkElement)tb).Visibility = Visibility.Collapsed;
                }
                // Resets the tabs to the usage chart; any exception here or above is swallowed so
                // the statistics still load.
                TelleraLinkLabel_Click(this.lblUseCount, null);
            }
            catch { }


            //统计数据
            if (sender == null)
            {
                base.Container.ParentPage.ShowWaitPromptAsync("",
                    (ee) =>
                    {
                        // Both tables are fetched for the current user's enterprise; the
                        // completion callback receives them as one data set in this order.
                        var t1 = ECS_AppService.CarUseChartStatistic_V2(LoginUserInfo.Current.EntCode, 2);
                        var t2 = ECS_AppService.CarUseChartStatistic_V2(LoginUserInfo.Current.EntCode, 3);
                        ee.Result = new TelleraDataSet() { t1, t2 };
                    },
                    (ee) =>
                    {
                        var dataSet = ee.Result as TelleraDataSet;
                        ShowDataToIntf(dataSet);
                    },
                    (ex) => { }
                );
            }
            else
            {
                // Synchronous path: any service or display error is swallowed silently.
                try
                {
                    var t1 = ECS_AppService.CarUseChartStatistic_V2(LoginUserInfo.Current.EntCode, 2);
                    var t2 = ECS_AppService.CarUseChartStatistic_V2(LoginUserInfo.Current.EntCode, 3);
                    var dataSet = new TelleraDataSet() { t1, t2 };
                    ShowDataToIntf(dataSet);
                }
                catch { }
            }
        }
        //显示数据到		
        private void ShowDataToIntf(TelleraDataSet dataSet)
        {
            // Index 0 is the per-car table used for the max/min labels and both charts; index 1
            // supplies only the top-car labels.
            this.ShowUseHeat(dataSet);
            this.InitCarUseChart(dataSet[0]);
            this.InitCarMileageChart(dataSet[0]);
        }

        private void TelleraLinkLabel_Click(object sender, RoutedEventArgs e)
        {
            // The use-count label selects column 0 and the usage chart; any other sender,
            // including null, selects column 2 and the mileage chart.
            if (sender as Dorsavo.Controls.TelleraLinkLabel == this.lblUseCount)
            {
                Grid.SetColumn(this.bdrBottom, 0);
                this.chartUse.Visibility = Visibility.Visible;
                this.chartMileage.Visibility = Visibility.Collapsed;
            }
            else
            {
                Grid.SetColumn(this.bdrBottom, 2);
                this.chartUse.Visibility = Visibility.Collapsed;
                this.chartMileage.Visibility = Visibility.Visible;
            }
        }

        private void ShowUseHeat(TelleraDataSet dataSet)
        {
            // Only the first row of the second table is read; when it is empty the labels show a
            // placeholder and a zero count.
            if (dataSet[1].Rows.Count > 0)
            {
                this.lblHeatCarName.Text = dataSet[1].Rows[0]["PLATE_NUMBER"].ToString(""); //车牌号
                this.lblHeatCarCount.Text = dataSet[1].Rows[0]["USE_COUNT"].ToString("");   //用车次数
            }
            else
            {
                this.lblHeatCarName.Text = "暂无";
                this.lblHeatCarCount.Text = "0";
            }

            ///get MaxMin Car
            int minCount = int.MaxValue;
            // Starting at the extremes makes the first row set both max and min. Strict
            // comparisons keep the first car on ties: counts 5, 8, 8, 2 give the first 8 as max
            // and the 2 as min. An empty table leaves both names as the placeholder.
            int maxCount = int.MinValue;

            string maxCarName = "暂无";
            string minCarName = "暂无";
            foreach (TelleraDataRow item in dataSet[0].Rows)
            {
                var plateNumber = item["PLATE_NUMBER"].ToString("");
                var useCount = item["USE_COUNT"].ToInt32(0);
                if (useCount > maxCount)
                {
                    maxCount = useCount;
                    maxCarName = plateNumber;
                }
                if (useCount < minCount)
                {
                    minCount = useCount;
                    minCarName = plateNumber;
                }
            }
            this.lblMaxUseCarName.Text = maxCarName;
            this.lblMinUseCarName.Text = minCarName;
        }

        private void InitCarUseChart(TelleraDataTable carUseTable)
        {
            this.chartUse.View3D = false;
            this.chartUse.AnimationEnabled = false;
            this.chartUse.DataPointWidth = 4;
            this.chartUse.Theme = "Theme2";

            DataSeries ser = new DataSeries();
            ser.LabelEnabled = true;
            ser.LabelStyle = LabelStyles.OutSide;
            ser.YValueFormatString = "0次";

            // One column per row, in table order, labelled with the plate number.
            ser.RenderAs = RenderAs.Column;
            foreach (TelleraDataRow dr in carUseTable.Rows)
            {
                DataPoint pt = new DataPoint();
                pt.AxisXLabel = dr["PLATE_NUMBER"].ToString("");
                pt.YValue = (double)dr["USE_COUNT"].ToInt32(0);
                pt.LabelFontSize = 12.0;
                pt.BorderThickness = new Thickness(0);
                ser.DataPoints.Add(pt);
            }

            //add data to SeriesSource
            this.chartUse.Series.Clear();
            // The series list was cleared just above, so repeated refreshes replace the data
            // instead of stacking series.
            this.chartUse.Series.Add(ser);
        }
        private void InitCarMileageChart(TelleraDataTable carUseTable)
        {
            this.chartMileage.View3D = false;
            this.chartMileage.AnimationEnabled = false;
            this.chartMileage.DataPointWidth = 4;
            this.chartMileage.Theme = "Theme2";

            DataSeries ser = new DataSeries();
            ser.LabelEnabled = true;
            ser.LabelStyle = LabelStyles.OutSide;
            // Mileage labels show one decimal place, unlike the whole-number usage labels.
            ser.YValueFormatString = "0.0公里";

            ser.RenderAs = RenderAs.Column;
            bool hasZero = false;
            foreach (TelleraDataRow dr in carUseTable.Rows)
            {
                DataPoint pt = new DataPoint();
                pt.AxisXLabel = dr["PLATE_NUMBER"].ToString("");
                var yValue = dr["MILEAGE"].ToDouble(0);
                pt.YValue = yValue;
                pt.LabelFontSize = 12.0;
                pt.BorderThickness = new Thickness(0);
                ser.DataPoints.Add(pt);
                // An exact zero on any row turns on the tooltip explaining that mileage comes from
                // installed GPS devices.
                if (yValue == 0)
                    hasZero = true;
            }

            //add data to SeriesSource
            this.chartMileage.Series.Clear();
            this.chartMileage.Series.Add(ser);
            this.chartMileage.Titles.Clear();
            // Without zeros the tooltip is blanked, so a note from an earlier refresh does not
            // linger.
            if (hasZero)
            {
                this.chartMileage.ToolTip = "说明：行驶里程从已安装GPS设备上取得，未安装设备的车辆无数据";
            }
            else
                this.chartMileage.ToolTip = "";
        }
    }
}
