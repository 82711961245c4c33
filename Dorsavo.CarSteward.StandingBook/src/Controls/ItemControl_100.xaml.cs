/*
 * Lists records awaiting audit for the logged-in enterprise and lets the user delete or archive
 * the selected record, or open a read-only view of it by double-clicking. RefreshData stores the
 * host page and must run before any handler, because every handler goes through _page. Each server
 * call uses _page.ShowWaitPromptAsync with two callbacks: the first calls the service and puts the
 * result in ee.Result, and the second applies it to the grid. After a delete or archive the row is
 * removed from the local table instead of reloading, and a ListChanged subscription keeps the
 * empty-list panel in step.
 */
using Dorsavo.CarSteward.Services;
using Dorsavo.CarSteward.Utils;
using Dorsavo.Common;
using Dorsavo.Controls;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace Dorsavo.CarSteward.StandingBook.Controls
{
    /// <summary>
    /// 报销单据管理
    /// </summary>
    public partial class ItemControl_100 : UserControl, ItemControlIntf
    {
        /// <summary>
        /// Host page, assigned in RefreshData; it stays null until then.
        /// </summary>
        protected IPageBaseIntf _page;

        public ItemControl_100()
        {
            InitializeComponent();
        }

        public int ItemId
        {
            get { return 100; }
        }

        /// <summary>
        /// carDataRow is not used here, because the list covers the whole enterprise rather than
        /// one car.
        /// </summary>
        public virtual void RefreshData(IPageBaseIntf page, DataRow carDataRow)
        {
            _page = page;
            // Passing null sender and args reuses the refresh button's loading path.
            btnRefresh_Click(null, null);
        }

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            _page.ShowWaitPromptAsync("",
                ee =>
                {
                    ee.Result = ECS_StandingBook_Service.QueryAuditingRecordTable(LoginUserInfo.Current.EntCode);
                },
                ee =>
                {
                    TelleraDataTable data = ee.Result as TelleraDataTable;
                    dgList.ItemsSource = data.DefaultView;
                    // Called once directly so the empty panel matches the new view; the
                    // subscription below then tracks later row removals.
                    DefaultView_ListChanged(null, null);
                    data.DefaultView.ListChanged += DefaultView_ListChanged;
                    // Selecting the first row gives delete and archive a target without a click.
                    if (data.Rows.Count > 0)
                    {
                        dgList.SelectedIndex = 0;
                    }
                });
        }

        private void DefaultView_ListChanged(object sender, ListChangedEventArgs e)
        {
            // Reads the view from the grid rather than from sender, so the direct call with null
            // arguments works.
            DataView dv = dgList.ItemsSource as DataView;
            pnlNoInfo.Visibility = dv.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            var row = dgList.SelectedItem as DataRowView;
            if (row == null)
            {
                return;
            }

            // The right is checked before the confirmation, so a user without it never gets the
            // Yes/No prompt.
            if (!Tellera3250.HasAuditRight)
            {
                _page.ShowWarning("您没有审核权限！", "", MessageBoxButton.OK);
                return;
            }

            if (_page.ShowWarning("确定要删除当前记录吗？", "", MessageBoxButton.YesNo) == MessageBoxResult.No)
            {
                return;
            }

            // Missing or unconvertible ids become 0.
            var itemId=DbValueConvert.ToInt32(row["ITEM_ID"], 0);
            var recordId = DbValueConvert.ToInt64(row["RECORD_ID"], 0);

            _page.ShowWaitPromptAsync("",
                ee =>
                {
                    ECS_StandingBook_Service.DeleteTableRecord(itemId, recordId);
                },
                ee =>
                {
                    // Removing the row from its table raises ListChanged on the view, which shows
                    // the empty panel once the last row is gone.
                    row.Row.Table.Rows.Remove(row.Row);
                });
        }

        private void btnAudit_Click(object sender, RoutedEventArgs e)
        {
            var row = dgList.SelectedItem as DataRowView;
            if (row == null)
            {
                return;
            }

            // Archiving is gated by the same audit right as deleting.
            if (!Tellera3250.HasAuditRight)
            {
                _page.ShowWarning("您没有审核权限！", "", MessageBoxButton.OK);
                return;
            }

            if (_page.ShowWarning("确定要存档吗？", "", MessageBoxButton.YesNo) == MessageBoxResult.No)
            {
                return;
            }

            var itemId = DbValueConvert.ToInt32(row["ITEM_ID"], 0);
            var recordId = DbValueConvert.ToInt64(row["RECORD_ID"], 0);

            _page.ShowWaitPromptAsync("",
                ee =>
                {
                    ECS_StandingBook_Service.DataSubmitOrAudit(itemId, recordId);
                },
                ee =>
                {
                    row.Row.Table.Rows.Remove(row.Row);
                });
        }

        /// <summary>
        /// Maps an item id to its edit window, always in view mode; for example 21 gives
        /// ItemControl_21_Edit. Any id not listed, including 100, returns null.
        /// </summary>
        public static ItemControlBase_Edit CreateEditWindow(int itemId, DataRow row)
        {
            ItemControlBase_Edit edit = null;
            switch (itemId)
            {
                case 11://保险单
                    // The first argument is Const_EditType_View for every type here.
                    edit = new ItemControl_11_Edit(ItemControlBase_Edit.Const_EditType_View, row);
                    break;
                case 12://年审单
                    edit = new ItemControl_12_Edit(ItemControlBase_Edit.Const_EditType_View, row);
                    break;
                case 20://二级维护记录单
                    edit = new ItemControl_20_Edit(ItemControlBase_Edit.Const_EditType_View, row);
                    break;
                case 21://其他维修记录单
                    edit = new ItemControl_21_Edit(ItemControlBase_Edit.Const_EditType_View, row);
                    break;
                case 22://大修记录单
                    edit = new ItemControl_22_Edit(ItemControlBase_Edit.Const_EditType_View, row);
                    break;
                case 30://违章处理记录单
                    edit = new ItemControl_30_Edit(ItemControlBase_Edit.Const_EditType_View, row);
                    break;
                case 31://保险出险记录单
                    edit = new ItemControl_31_Edit(ItemControlBase_Edit.Const_EditType_View, row);
                    break;
            }

            return edit;
        }

        private void dgList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var row = dgList.SelectedItem as DataRowView;
            if (row == null)
            {
                return;
            }

            var itemId = DbValueConvert.ToInt32(row["ITEM_ID"], 0);
            var recordId = DbValueConvert.ToInt64(row["RECORD_ID"], 0);

            _page.ShowWaitPromptAsync("",
                ee =>
                {
                    // The record is fetched again rather than taken from the grid row, so a record
                    // removed elsewhere comes back as an empty table.
                    ee.Result = ECS_StandingBook_Service.QueryCarRecord(itemId, recordId);
                },
                ee =>
                {
                    TelleraDataTable data = ee.Result as TelleraDataTable;
                    if (data.Rows.Count == 0)
                    {
                        _page.ShowWarning("记录已被删除！", "", MessageBoxButton.OK);
                        return;
                    }


                    // The freshly queried first row, not the grid row, feeds the window.
                    ItemControlBase_Edit edit = CreateEditWindow(itemId, data.Rows[0]);
                    edit.ShowDialog();
                });

        }
    }
}
