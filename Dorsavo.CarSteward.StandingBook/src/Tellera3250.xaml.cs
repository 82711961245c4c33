/*
 * The vehicle ledger page. On load it reads the archive mode and the user's audit right in the
 * background, then loads the catalog of ledger items and selects the first one. Selecting an item
 * creates its control from ItemControlTypes the first time, keeps it in _itemControls, shows only
 * that control and refreshes its data. Reloading the catalog empties both the panel and the cache,
 * so the controls are created again. ArchiveMode and HasAuditRight are static, so every instance
 * sees what the last LoadConfig call read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;

using Dorsavo.AppService;
using Dorsavo.CarSteward.Services;
using Dorsavo.CarSteward.StandingBook.Controls;
using Dorsavo.Common;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.Windows;

namespace Dorsavo.CarSteward.StandingBook
{
    /// <summary>
    /// 车辆台帐：左侧为台账项目录，右侧显示所选台账项的控件
    /// </summary>
    public partial class Tellera3250 : PageBase
    {
        /// <summary>
        /// 台账项 ITEM_ID 对应的控件类型
        /// </summary>
        public static readonly Dictionary<int, Type> ItemControlTypes = new Dictionary<int, Type>
        {
            { 1, typeof(ItemControl_1) },
            { 10, typeof(ItemControl_10) },
            { 11, typeof(ItemControl_11) },
            { 12, typeof(ItemControl_12) },
            { 20, typeof(ItemControl_20) },
            { 21, typeof(ItemControl_21) },
            { 22, typeof(ItemControl_22) },
            { 30, typeof(ItemControl_30) },
            { 31, typeof(ItemControl_31) },
            { 50, typeof(ItemControl_50) },
            { 51, typeof(ItemControl_51) },
            { 52, typeof(ItemControl_52) },
            { 100, typeof(ItemControl_100) }
        };

        /// <summary>
        /// 存档方式（配置项 3207）：0-直接存档，1-提交后由审核人存档
        /// </summary>
        public static int ArchiveMode { get; private set; }

        /// <summary>
        /// 当前用户是否有审核权限
        /// </summary>
        public static bool HasAuditRight { get; private set; }

        /// <summary>
        /// 审核权限的权限类型，与 Tellera3250_Option 设置的相同
        /// </summary>
        private const int AuditRightType = 40;

        /// <summary>
        /// 已创建的台账项控件
        /// </summary>
        private Dictionary<int, ItemControlIntf> _itemControls = new Dictionary<int, ItemControlIntf>();

        public Tellera3250()
        {
            InitializeComponent();
        }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            ShowWaitPromptAsync("",
                (ee) =>
                {
                    LoadConfig();
                },
                (ee) =>
                {
                    LoadCatalogs();
                });
        }

        /// <summary>
        /// 读取存档方式和当前用户的审核权限
        /// </summary>
        public static void LoadConfig()
        {
            string entCode = LoginUserInfo.Current.EntCode;
            // Element 1 of the config result is read as an integer, defaulting to 0, which is
            // direct archiving.
            ArchiveMode = DbValueConvert.ToInt32(GlobalService.GetConfigValue(3207, entCode, "0")[1], 0);
            HasAuditRight = ECS_UserRightService.HasUseRight(LoginUserInfo.Current.UserId, entCode, AuditRightType);
        }

        /// <summary>
        /// 重新加载台账项目录；已创建的控件丢弃，按当前设置重新创建
        /// </summary>
        public void LoadCatalogs()
        {
            ShowWaitPromptAsync("",
                (ee) =>
                {
                    ee.Result = ECS_StandingBook_Service.QueryCatalogItemTable(LoginUserInfo.Current.EntCode);
                },
                (ee) =>
                {
                    TelleraDataTable itemTable = ee.Result as TelleraDataTable;

                    // Panel and cache are emptied before the new rows are bound, because selecting
                    // a row below creates that item's control afresh.
                    pnlItems.Children.Clear();
                    _itemControls.Clear();

                    // Only items that have a control are listed.
                    itemTable.DefaultView.RowFilter = string.Format("ITEM_ID IN ({0})", string.Join(",", ItemControlTypes.Keys));
                    lbCatalog.ItemsSource = itemTable.DefaultView;
                    if (itemTable.DefaultView.Count > 0)
                    {
                        // Setting SelectedIndex raises SelectionChanged, which shows and loads the
                        // first item. An empty list selects nothing.
                        lbCatalog.SelectedIndex = 0;
                    }
                });
        }

        /// <summary>
        /// 显示所选台账项，并重新加载它的数据
        /// </summary>
        private void lbCatalog_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DataRowView row = lbCatalog.SelectedItem as DataRowView;
            if (row == null) return;

            int itemId = DbValueConvert.ToInt32(row["ITEM_ID"], 0);
            ItemControlIntf ctl;
            if (!_itemControls.TryGetValue(itemId, out ctl))
            {
                // Each item's control is created once per catalog load and reused when the item is
                // selected again.
                ctl = (ItemControlIntf)Activator.CreateInstance(ItemControlTypes[itemId]);
                _itemControls[itemId] = ctl;
                pnlItems.Children.Add((UIElement)ctl);
            }

            // Other controls are collapsed rather than removed, so they keep their state for the
            // next time they are shown.
            foreach (ItemControlIntf item in _itemControls.Values)
            {
                item.Visibility = item == ctl ? Visibility.Visible : Visibility.Collapsed;
            }
            // Data is refreshed on every selection, including a return to a control that already
            // exists.
            ctl.RefreshData(this, null);
        }
    }
}
