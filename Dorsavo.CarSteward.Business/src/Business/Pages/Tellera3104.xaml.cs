/*
 * Lists charge items awaiting audit for the current enterprise. The user can tick rows to approve
 * or delete them in bulk. Each load adds a local _SELECTED column to the returned table, and the
 * grid binds its tick boxes to that column. The select-all, invert, approve and delete actions all
 * read or write that column through the grid's DataView. Approve and delete send one service call
 * per ticked charge in the background, then reload the whole list, which resets every tick.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Data;

using Dorsavo.Utils;
using Dorsavo.Windows;
using Dorsavo.Common;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;

using Dorsavo.CarSteward.Services;

namespace Dorsavo.CarSteward.Business.Pages
{
    /// <summary>
    /// 费用审核
    /// </summary>
    public partial class Tellera3104 : PageBase
    {
        public Tellera3104()
        {
            InitializeComponent();
        }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            RefreshList();
        }
        /// <summary>
        /// Reloads the list through the async wait prompt. The button handlers call it again after
        /// approving or deleting.
        /// </summary>
        private void RefreshList()
        {
            ShowWaitPromptAsync(
                "加载中...",
                ee =>
                {
                    TelleraDataTable tb = ECS_AppService.QueryChargesByAudit(Dorsavo.Common.LoginUserInfo.Current.EntCode);
                    ee.Result = tb;
                },
                ee =>
                {
                    DataTable tb = ee.Result as DataTable;
                    // The column exists only on the client and is added to every freshly fetched
                    // table. A reused table would already have it, and adding it again would fail.
                    tb.Columns.Add("_SELECTED", typeof(bool));
                    foreach (DataRow row in tb.Rows)
                    {
                        row["_SELECTED"] = false;
                    }
                    // Accepting the changes marks the default false values as unchanged, so the
                    // table starts with no pending edits.
                    tb.AcceptChanges();

                    dgCharges.ItemsSource = tb.DefaultView;

                    if (tb.Rows.Count == 0)
                    {
                        this.lblPrompt.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.lblPrompt.Visibility = Visibility.Collapsed;

                        // Selecting the first row lets View act straight away without the user
                        // clicking a row.
                        dgCharges.SelectedIndex = 0;
                    }
                },
                null);
        }

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            RefreshList();
        }

        /// <summary>
        /// 取得所选的费用项ID
        /// </summary>
        /// <returns></returns>
        List<long> GetSelectedList()
        {
            // Returns null when nothing is bound yet. Callers treat null the same as an empty
            // list.
            DataView dv = dgCharges.ItemsSource as DataView;
            if (dv == null)
            {
                return null;
            }

            List<long> retList = new List<long>();
            foreach (DataRowView row in dv)
            {
                bool selected = DbValueConvert.ToBoolean(row["_SELECTED"], false);
                if (selected)
                {
                    // A missing CHARGE_ID converts to 0, and that value is still added to the
                    // list.
                    retList.Add(DbValueConvert.ToInt64(row["CHARGE_ID"], 0));
                }
            }

            // The warning is shown here, but an empty list is still returned. Callers then return
            // quietly without a second message.
            if (retList.Count == 0)
            {
                ShowWarning("请先选择！", "", MessageBoxButton.OK);
            }

            return retList;
        }

        /// <summary>
        /// Sets the tick on every row in the bound view.
        /// </summary>
        private void btnSelAll_Click(object sender, RoutedEventArgs e)
        {
            DataView dv = dgCharges.ItemsSource as DataView;
            if (dv == null)
            {
                return;
            }

            foreach (DataRowView row in dv)
            {
                row["_SELECTED"] = true;
            }
        }

        /// <summary>
        /// Inverts each tick rather than clearing it. With 5 rows and 3 ticked, the other 2 end up
        /// ticked.
        /// </summary>
        private void btnUnSel_Click(object sender, RoutedEventArgs e)
        {
            DataView dv = dgCharges.ItemsSource as DataView;
            if (dv == null)
            {
                return;
            }

            foreach (DataRowView row in dv)
            {
                bool selected = DbValueConvert.ToBoolean(row["_SELECTED"], false);
                row["_SELECTED"] = !selected;
            }
        }

        /// <summary>
        /// Asks for confirmation and then approves the ticked charges. A list of 3 ids makes 3
        /// separate calls, in list order.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            List<long> selList = GetSelectedList();
            if (selList == null || selList.Count == 0)
            {
                return;
            }

            if (ShowQuestion("确定审核通过选择的费用项？", "", MessageBoxButton.YesNo) == MessageBoxResult.No)
            {
                return;
            }

            ShowWaitPromptAsync(
                "加载中...",
                ee =>
                {
                    foreach (long id in selList)
                    {
                        ECS_AppService.ChargeAuditByOk(id);
                    }
                },
                ee =>
                {
                    // Reloading drops approved items that are no longer pending and clears every
                    // tick.
                    RefreshList();
                },
                null);

        }

        /// <summary>
        /// Follows the same flow as approval but calls DeleteCharge for each id.
        /// </summary>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            List<long> selList = GetSelectedList();
            if (selList == null || selList.Count == 0)
            {
                return;
            }

            if (ShowQuestion("确定删除选择的费用项？", "", MessageBoxButton.YesNo) == MessageBoxResult.No)
            {
                return;
            }

            ShowWaitPromptAsync(
                "加载中...",
                ee =>
                {
                    foreach (long id in selList)
                    {
                        ECS_AppService.DeleteCharge(id);
                    }
                },
                ee =>
                {
                    RefreshList();
                },
                null);
        }

        /// <summary>
        /// Opens the charge in the edit dialog using its type and id. Nothing is reloaded when that
        /// dialog closes.
        /// </summary>
        private void btnView_Click(object sender, RoutedEventArgs e)
        {
            DataRowView rowView = dgCharges.SelectedItem as DataRowView;
            if (rowView == null)
            {
                return;
            }

            int chargeType = DbValueConvert.ToInt32(rowView["CHARGE_TYPE"], 0);
            long chargeId = DbValueConvert.ToInt64(rowView["CHARGE_ID"], 0);

            Tellera3101_Edit dlg = new Tellera3101_Edit(chargeType, chargeId);
            dlg.ShowDialog();
        }

        /// <summary>
        /// Reuses the View handler, so a double-click with no selected row does nothing.
        /// </summary>
        private void dgCharges_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            btnView_Click(sender, e);
        }
    }
}
