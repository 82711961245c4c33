/*
 * Charge management page: on load it styles a two-level charge-type tree, wires tree clicks to
 * dialog launchers, and fills a list of overdue, unregistered charges from the app service. Each
 * tree item's integer Tag picks the action: -1 opens batch registration, -2 opens oil/gas
 * recharge, and any other non-zero value opens a single registration for that charge type. When a
 * launched dialog closes with a true result, the overdue list is reloaded so it shows what was
 * just recorded.
 */
using System;
using Dorsavo.Windows;
using System.Windows;
using Dorsavo.DataSource;
using Dorsavo.CarSteward.Services;
using Dorsavo.Common;
using Dorsavo.DataEntity;
using System.Data;
using Dorsavo.Controls;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorsavo.CarSteward.Business.Pages
{
    /// <summary>
    /// 收支管理
    /// </summary>
    public partial class Tellera3101 : PageBase
    {
        public Tellera3101()
        {
            InitializeComponent();
        }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            // The foreach casts every item at both levels to TelleraTreeViewItem. Top-level items
            // get the larger font and both collapsed and expanded icons, their direct children get
            // a smaller font and only the collapsed icon, and deeper levels are left unchanged.
            foreach (TelleraTreeViewItem item in tvChargeTypeTree.Items)
            {
                item.FontSize = 16;
                item.IconUri = new Uri("/Dorsavo.CarSteward.Business;component/Images/closelist.png", UriKind.Relative);
                item.IconExpandedUri = new Uri("/Dorsavo.CarSteward.Business;component/Images/expandlist.png", UriKind.Relative);

                foreach (TelleraTreeViewItem item1 in item.Items)
                {
                    item1.FontSize = 14;
                    item1.IconUri = new Uri("/Dorsavo.CarSteward.Business;component/Images/closelist.png", UriKind.Relative);
                }
            }

            tvChargeTypeTree.ItemClick += TvChargeTypeTree_ItemClick;
            //加载已超时未登记的交费
            RefreshLateList();
        }

        private void TvChargeTypeTree_ItemClick(TelleraTreeViewItem item, MouseButtonEventArgs e)
        {
            // The second argument is the fallback used when Tag cannot be converted. A value of 0
            // marks an item with no action, and the next line ignores it.
            int tag = DbValueConvert.ToInt32(item.Tag, 0);
            if (tag == 0) return;

            if (tag == -1)
            {
                BatchRecord();
            }
            else if (tag == -2)
            {
                OilRecharge();
            }
            else
            {
                // Any other tag is passed on as the charge type together with id 0. For example, a
                // Tag of 3 opens Tellera3101_Edit(3, 0), whereas the list double-click passes an
                // existing CHARGE_ID.
                ChargeAdd(tag);
            }
        }

        /// <summary>
        /// 加载已超时未登记的交费
        /// </summary>
        private void RefreshLateList()
        {
            // The first callback runs the service query and hands its table through ee.Result, and
            // the second callback binds that table to ChargeListView.
            ShowWaitPromptAsync("加载中...", ee =>
            {
                TelleraDataTable dt = ECS_AppService.QueryLateChargeDetail(LoginUserInfo.Current.EntCode, 20);
                ee.Result = dt;

            }, ee =>
            {
                DataTable dt = ee.Result as DataTable;
                ChargeListView.ItemsSource = dt.DefaultView;

            }, null);
        }

        /// <summary>
        /// 登记
        /// </summary>
        private void ChargeAdd(int chargeType)
        {
            try
            {
                var wind = new Tellera3101_Edit(chargeType, 0);
                // ShowDialog returns bool?, so a null or false result skips the reload.
                if (wind.ShowDialog() == true)
                {
                    RefreshLateList();
                }
            }
            catch (Exception err)
            {
                ShowWarning(err.Message);
            }
        }

        /// <summary>
        /// 油气充值
        /// </summary>
        private void OilRecharge()
        {
            try
            {
                var wind = new Tellera3101_OilRecharge(0);
                if (wind.ShowDialog() == true)
                {
                    RefreshLateList();
                }
            }
            catch (Exception err)
            {
                ShowWarning(err.Message);
            }
        }

        /// <summary>
        /// 批量登记
        /// </summary>
        private void BatchRecord()
        {
            var wind = new Tellera3101_Batch();
            if (wind.ShowDialog() == true)
            {
                RefreshLateList();
            }
        }

        private void ChargeListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DataRowView view = ChargeListView.SelectedItem as DataRowView;
            if (view == null) return;
            int charge_type = DbValueConvert.ToInt32(view["CHARGE_TYPE"], 0);
            long charge_id = DbValueConvert.ToInt64(view["CHARGE_ID"], 0);
            Tellera3101_Edit edit = new Tellera3101_Edit(charge_type, charge_id);
            edit.ShowDialog();
        }
    }
}
