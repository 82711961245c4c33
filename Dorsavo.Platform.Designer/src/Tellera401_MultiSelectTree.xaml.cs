/*
 * Lets the user tick items in a tree and, on OK, writes the checked items' ids as a
 * comma-separated string into a text box supplied by the caller. PageLoaded hooks the check
 * handler and expands the ancestors of items already checked. While the sync box is ticked, the
 * handler copies a parent's check state to its direct children.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Dorsavo.Controls;
using Dorsavo.Windows;

namespace Dorsavo.Platform.Designer
{
    /// <summary>
    /// 多选树窗口
    /// </summary>
    public sealed partial class Tellera401_MultiSelectTree : WindowBase
    {
        /// <summary>
        /// Supplied by the caller and only written in btnOK_Click; it is never read here.
        /// </summary>
        TextBox _idControl;
        public Tellera401_MultiSelectTree(TextBox idControl)
        {
            InitializeComponent();
            _idControl = idControl;
            // Child syncing starts on, so ticking a parent ticks its children until the user
            // clears the box.
            cbSyncChild.IsChecked = true;
        }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            tvItemTree.ItemCheckChanged += TvItemTree_ItemCheckChanged;
            //初始节点必须展开CHECKTRUE的节点
            var items = tvItemTree.GetAllChecked();
            foreach (var item in items) {
                // Walks up the ParentItem chain to the root so every checked item is visible when
                // the window opens.
                var pItem = item.ParentItem;
                while (pItem != null) {
                    pItem.IsExpanded = true;
                    pItem = pItem.ParentItem;
                }
            }
        }

        private void TvItemTree_ItemCheckChanged(TelleraTreeViewItem item, EventArgs e)
        {
            if (cbSyncChild.IsChecked ?? false) {
                // Only the item's direct children are set here; this handler does not walk further
                // down the tree.
                foreach (TelleraTreeViewItem childItem in item.Items) {
                    childItem.IsChecked = item.IsChecked;
                }
            }
        }

        private void btnClearAll_Click(object sender, RoutedEventArgs e)
        {
            var items = tvItemTree.GetAllChecked();
            foreach (var item in items) {
                item.IsChecked = false;
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            var checkedItems = tvItemTree.GetAllChecked();
            // Items with a null or empty TreeId are skipped, and a comma goes only before the
            // second and later ids. Checked ids "A", "" and "B" give "A,B"; no checked ids give an
            // empty string.
            string ids = string.Empty;
            foreach (var item in checkedItems) {
                if (string.IsNullOrEmpty(item.TreeId)) continue;
                if (ids != string.Empty) ids += ",";
                ids += item.TreeId;
            }
            _idControl.Text = ids;
            DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
