/*
 * A dialog for moving a region under a different parent region in a tree. The constructor stores
 * the region id and table and fills the tree. On load it expands and selects the region's current
 * parent and shows the region's name. Confirm rejects invalid parents, builds a new code under the
 * chosen parent from the second code rule, and sends the old and new codes to the service.
 */
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Dorsavo.Controls;
using Dorsavo.DataSource;
using Dorsavo.Utils;
using Dorsavo.Windows;
using Dorsavo.Platform.SysMng.Services;

namespace Dorsavo.Platform.SysMng
{
    /// <summary>
    /// 编码管理--设置区域父区域
    /// </summary>
    public partial class Tellera103_SetParent : DialogWindow
    {
        private long _cityId;
        private DataTable _cityTable;
        /// <summary>
        /// TreeId of the current parent; it stays null for a top-level region.
        /// </summary>
        private string _parentId;

        public Tellera103_SetParent(long cityId, DataTable cityTable)
        {
            InitializeComponent();
            InitData(cityId, cityTable);
        }

        /// <summary>
        /// 页面初始化
        /// </summary>
        /// <param name="cityId"></param>
        /// <param name="cityTable"></param>
        private void InitData(long cityId, DataTable cityTable)
        {
            HasBottom = false;
            _cityId = cityId;
            _cityTable = cityTable;
            DbUtils.ShowCityTree(tvParentCity, cityTable, 0, false);
        }

        /// <summary>
        /// 页面加载
        /// </summary>
        /// <param name="e"></param>
        protected override void PageLoaded(RoutedEventArgs e)
        {
            //选中要设置的区域的父区域
            TelleraTreeViewItem item = tvParentCity.GetNodeByTreeId(_cityId.ToString());
            // A top-level region has no parent node, so nothing is preselected.
            if (item.ParentItem != null)
            {
                _parentId = item.ParentItem.TreeId;
                item.ParentItem.IsExpanded = true;
                tvParentCity.SetSelectedItem(_parentId);
            }
            lblCityName.Text = DbValueConvert.ToString(item.Header);
        }

        /// <summary>
        /// 确定
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            TelleraTreeViewItem newItem = tvParentCity.SelectedItem;
            if (newItem == null) { return; }
            // This check only matters when a parent exists, because a null _parentId never matches
            // a selected TreeId.
            if (newItem.TreeId == _parentId)
            {
                WpfCtrlUtils.ShowWarning(this, "新的父区域不能为选择区域的当前父区域！");
                return;
            }
            if (newItem.TreeId == _cityId.ToString())
            {
                WpfCtrlUtils.ShowWarning(this, "新的父区域不能为选择的区域本身！");
                return;
            }
            // Rejecting the region's own descendants keeps the tree from forming a cycle.
            if (DbUtils.IsChildFormNode(newItem, tvParentCity.GetNodeByTreeId(_cityId.ToString())))
            {
                WpfCtrlUtils.ShowWarning(this, "新的父区域不能为选择的区域本身的子区域！");
                return;
            }
            // The enterprise code is read from the first row only, so an empty table throws here.
            string entCode = DbValueConvert.ToString(_cityTable.Rows[0]["ENT_CODE"]);
            TelleraTreeViewItem item = tvParentCity.GetNodeByTreeId(_cityId.ToString());
            string currCode = item.TreeCode;
            // The new code is computed from the tree's current state before the service call runs.
            string newCode = DbUtils.GetTreeNextCode(
                DbUtils.CodeRules[1].CodeRule, DbUtils.CodeRules[1].CodeSeed, DbUtils.CodeRules[1].CodeInc,
                tvParentCity, newItem, false);
            ShowWaitPrompt("", () =>
            {
                SysMngMiscService.Tellera103_SetParent_btnYes(entCode, currCode.Length, currCode, newCode);
                // The dialog closes as successful only after the service call returns inside the
                // wait prompt.
                DialogResult = true;
            });
        }

        /// <summary>
        /// 取消
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
