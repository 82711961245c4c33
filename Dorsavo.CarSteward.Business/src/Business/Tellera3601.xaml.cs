/*
 * Hosts the office page: four flow-instance lists on tabs, plus one start button per flow
 * configuration. Each list is loaded the first time its tab is selected, and its Tag is set to
 * mark it as loaded. Each list also gets InstChangeEvent as a callback, and the page calls it
 * itself after a new application is submitted. InstChangeEvent refreshes only lists whose Tag is
 * set, so lists that were never opened are not refreshed.
 */
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using Dorsavo.CarSteward.Business.Pages.OAFlow;
using Dorsavo.CarSteward.ChartModule;
using Dorsavo.CarSteward.Services;
using Dorsavo.Common;
using Dorsavo.Controls;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.Utils;
using Dorsavo.Windows;
using Xceed.Wpf.Toolkit;

namespace Dorsavo.CarSteward.Business
{
    /// <summary>
    /// 我的办公
    /// </summary>
    public partial class Tellera3601 : PageBase
    {
        public Tellera3601()
        {
            InitializeComponent();
        }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            // The numbers passed here are the intfType values that InstChangeEvent later switches
            // on.
            listMyApproving.SetIntfType(1, this.InstChangeEvent);
            listMyApproved.SetIntfType(2, this.InstChangeEvent);
            listMyApply.SetIntfType(3, this.InstChangeEvent);
            listCCToMy.SetIntfType(4, this.InstChangeEvent);

            tcControl.SelectedIndex = 0;
            // The handler is attached after SelectedIndex is set, so setting index 0 here does not
            // run it.
            tcControl.SelectionChanged += TcControl_SelectionChanged;

            LoadFlowConfigs();
        }

        private void LoadFlowConfigs()
        {
            TelleraDataTable configTable = ECS_OAFlow_Service.AppQueryFlowConfigs(true);
            // Clearing first lets a repeated call rebuild the buttons without duplicates.
            pnlFlowPanels.Children.Clear();
            foreach (DataRow dr in configTable.Rows)
            {
                ECS_HomeButton btn = new ECS_HomeButton();
                btn.Margin = new Thickness(40, 0, 0, 0);
                btn.Click += new RoutedEventHandler(FlowButton_Click);
                // The flow id is kept in Tag for FlowButton_Click to read back; a missing FLOW_ID
                // becomes 0.
                btn.Tag = DbValueConvert.ToInt32(dr["FLOW_ID"], 0);
                btn.ButtonText = DbValueConvert.ToString(dr["FLOW_NAME"], "");
                btn.ButtonMemo = DbValueConvert.ToString(dr["MEMO"], "");
                // The image path is built from the raw FLOW_ICON value; for example, icon 5 gives
                // FlowIcon/5.png in this assembly's resources.
                btn.ButtonImage = string.Format("/Dorsavo.CarSteward.Business;component/Images/FlowIcon/{0}.png", dr["FLOW_ICON"]);
                btn.ToolTip = DbValueConvert.ToString(dr["MEMO"], "");
                pnlFlowPanels.Children.Add(btn);
            }
            // The prompt label shows only when no flow is configured, in place of an empty button
            // panel.
            if (configTable.Rows.Count == 0)
            {
                lblPrompt.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                lblPrompt.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private void FlowButton_Click(object sender, RoutedEventArgs e)
        {
            int flowId = DbValueConvert.ToInt32((sender as FrameworkElement).Tag, 0);

            Tellera3601_Apply wndPage = new Tellera3601_Apply(flowId);
            bool? isOk = wndPage.ShowDialog();
            // A dialog closed by any means other than DialogResult true returns false or null, and
            // both skip the refresh.
            if (isOk ?? false)
            {
                // Passing type 1 makes InstChangeEvent refresh the list of the user's own
                // applications, provided that list has already been loaded.
                this.InstChangeEvent(1, wndPage.InstId);
            }
        }

        /// <summary>
        /// 流程实例发生变化时刷新对应列表
        /// </summary>
        private void InstChangeEvent(int intfType, long instId)
        {
            // Types 1 and 4 refresh only listMyApply; types 2 and 3 refresh both approval lists;
            // any other value does nothing.
            switch (intfType)
            {
                case 1:
                case 4:
                    if (this.listMyApply.Tag != null)
                    {
                        listMyApply.RefreshList(instId);
                    }
                    break;
                case 2:
                case 3:
                    if (this.listMyApproving.Tag != null)
                    {
                        listMyApproving.RefreshList(instId);
                    }
                    if (this.listMyApproved.Tag != null)
                    {
                        listMyApproved.RefreshList(instId);
                    }
                    break;
            }
        }

        private void TcControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // If the selected tab's content is not an instance list, the cast gives null and
            // nothing is loaded.
            Tellera3601_InstList listControl = (tcControl.SelectedItem as TelleraTabItem).Content as Tellera3601_InstList;
            if (listControl != null && listControl.Tag == null) //延时加载
            {
                // Tag is set before PageLoaded, so selecting the tab again does not reload the
                // list.
                listControl.Tag = true;
                listControl.PageLoaded(this);
            }
        }
    }
}
