/*
 * Extends the WPF tree view for trees built from TelleraTreeViewItem. Generated containers are of
 * that type, items added at the top are linked to this tree and lose any parent, and removed ones
 * are unlinked. Nodes are found by TreeId or TreeCode through depth-first walks over Items,
 * selecting by TreeId expands every ancestor, and checked nodes are collected in pre-order. Items
 * report clicks, double clicks and check changes back through the internal On methods, which raise
 * the public events, and a data lock blocks mouse and key input and is reported through the hiding
 * IsEnabled.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorsavo.Controls
{
    public class TelleraTreeView : TreeView, IDataControlIntf
    {
        /// <summary>
        /// 是否只读数据
        /// </summary>
        private bool _isDataReadOnly;

        public TelleraTreeView() { }

        [Bindable(true), Category("Appearance"), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new TelleraTreeViewItem SelectedItem
        {
            // Null when the selection is not an TelleraTreeViewItem, such as a bound data object.
            get { return base.SelectedItem as TelleraTreeViewItem; }
            // Looks the node up by value.TreeId rather than by reference, so value must not be
            // null and, with duplicate ids, the first match in depth-first order is the one
            // selected; the found or not-found result is dropped.
            set { this.SetSelectedItem(value.TreeId); }
        }

        public new bool IsEnabled
        {
            // The new modifier hides the base member only for callers typed as TelleraTreeView;
            // base-typed code and bindings see base.IsEnabled alone.
            get { return base.IsEnabled && (!IsDataReadOnly); }
            set { base.IsEnabled = value; }
        }

        [Category("TelleraDataControl")]
        [DefaultValue(false)]
        public bool IsDataReadOnly
        {
            get { return _isDataReadOnly; }
            set
            {
                if (_isDataReadOnly != value)
                {
                    bool oldValue = _isDataReadOnly;
                    _isDataReadOnly = value;
                    // Raises a made-up IsEnabledProperty change through OnPropertyChanged;
                    // base.IsEnabled keeps its value, so input is blocked only by the overrides
                    // below.
                    OnPropertyChanged(new DependencyPropertyChangedEventArgs(IsEnabledProperty, oldValue, value));
                }
            }
        }

        [Category("TelleraDataControl")]
        [DefaultValue(false)]
        public bool ValidateNeed { get; set; }

        [Category("TelleraDataControl")]
        [DefaultValue(null)]
        public string ValidateMessage { get; set; }

        /// <summary>
        /// 验证数据内容是否符合要求
        /// </summary>
        /// <param name="isForce">总是验证</param>
        /// <returns></returns>
        public bool ValidateData(bool isForce)
        {
            // Unless forced, a tree with ValidateNeed off passes; on failure the tree takes focus
            // and ValidateMessage is shown as a warning.
            if (!ValidateNeed && !isForce) return true;
            // Uses the typed SelectedItem, so a selection that is not a TelleraTreeViewItem counts
            // as no selection.
            if (SelectedItem == null)
            {
                WpfCtrlUtils.SetControlFocus(this);
                WpfCtrlUtils.ShowWarning(this, ValidateMessage, string.Empty, MessageBoxButton.OK);
                return false;
            }
            return true;
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            if (_isDataReadOnly) { e.Handled = true; return; }
            base.OnMouseDown(e);
        }

        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            if (_isDataReadOnly) { e.Handled = true; return; }
            base.OnMouseRightButtonDown(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (_isDataReadOnly) { e.Handled = true; return; }
            base.OnKeyDown(e);
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            // Generated containers are TelleraTreeViewItem so they carry the tree links and raise the
            // item events.
            return new TelleraTreeViewItem();
        }

        /// <summary>
        /// Items of any other type get a generated TelleraTreeViewItem wrapped around them.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return (item is TelleraTreeViewItem);
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            // Top-level items get this tree and no parent; -1 and "" mark Level and TreeIdPath of
            // them and their descendants for recomputation on next read.
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
            {
                // NewItems holds the entries as added, so data objects that are not
                // TelleraTreeViewItem are skipped here.
                foreach (var newItem in e.NewItems)
                {
                    TelleraTreeViewItem item = newItem as TelleraTreeViewItem;
                    if (item != null)
                    {
                        item.TreeView = this;
                        item.ParentItem = null;
                        TelleraTreeViewItem.ResetSubTreeCache(item);
                    }
                }
            }

            if (e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Replace)
            {
                foreach (var oldItem in e.OldItems)
                {
                    TelleraTreeViewItem item = oldItem as TelleraTreeViewItem;
                    if (item != null)
                    {
                        // Removed top-level items drop both links and their own cached Level and
                        // TreeIdPath; their descendants keep theirs until the item is added again.
                        item.TreeView = null;
                        item.ParentItem = null;
                        item._level = -1;
                        item._treeIdPath = "";
                    }
                }
            }
        }

        /// <summary>
        /// Raised by TelleraTreeViewItem.OnMouseDown for ClickCount 1; ItemDoubleClick is raised for
        /// ClickCount 2.
        /// </summary>
        public event Action<TelleraTreeViewItem, MouseButtonEventArgs> ItemClick;

        internal void OnItemClick(TelleraTreeViewItem sender, MouseButtonEventArgs e)
        {
            if (ItemClick != null)
                ItemClick(sender, e);
        }

        /// <summary>
        /// Raised through OnItemDoubleClick when an item sees a mouse press with ClickCount 2.
        /// </summary>
        public event Action<TelleraTreeViewItem, MouseButtonEventArgs> ItemDoubleClick;

        internal void OnItemDoubleClick(TelleraTreeViewItem sender, MouseButtonEventArgs e)
        {
            if (ItemDoubleClick != null)
                ItemDoubleClick(sender, e);
        }

        /// <summary>
        /// Raised through OnItemCheckChanged from the IsChecked setter of an attached item.
        /// </summary>
        public event Action<TelleraTreeViewItem, EventArgs> ItemCheckChanged;

        internal void OnItemCheckChanged(TelleraTreeViewItem sender, EventArgs e)
        {
            if (ItemCheckChanged != null)
                ItemCheckChanged(sender, e);
        }

        /// <summary>
        /// 通过给定的节点 ID 获取对应的节点（不含虚拟根节点）
        /// </summary>
        /// <param name="treeId"></param>
        /// <returns></returns>
        public TelleraTreeViewItem GetNodeByTreeId(string treeId)
        {
            return GetNodeByTreeId(Items, treeId);
        }

        private TelleraTreeViewItem GetNodeByTreeId(ItemCollection items, string treeId)
        {
            // Depth-first, parents before children; with duplicate TreeIds the first in that order
            // wins. Entries that are not TelleraTreeViewItem are skipped together with their subtrees.
            foreach (var item in items)
            {
                TelleraTreeViewItem treeItem = item as TelleraTreeViewItem;
                if (treeItem == null) continue;
                if (treeItem.TreeId == treeId) return treeItem;
                TelleraTreeViewItem rtnItem = GetNodeByTreeId(treeItem.Items, treeId);
                if (rtnItem != null) return rtnItem;
            }
            return null;
        }

        /// <summary>
        /// 通过给定的节点代码获取对应的节点（不含虚拟根节点）
        /// </summary>
        /// <param name="treeCode"></param>
        /// <returns></returns>
        public TelleraTreeViewItem GetNodeByTreeCode(string treeCode)
        {
            return GetNodeByTreeCode(Items, treeCode);
        }

        private TelleraTreeViewItem GetNodeByTreeCode(ItemCollection items, string treeCode)
        {
            foreach (var item in items)
            {
                TelleraTreeViewItem treeItem = item as TelleraTreeViewItem;
                if (treeItem == null) continue;
                // Same walk as the TreeId search: string == is an ordinal, case-sensitive match,
                // and a null treeCode finds the first node whose TreeCode is null.
                if (treeItem.TreeCode == treeCode) return treeItem;
                TelleraTreeViewItem rtnItem = GetNodeByTreeCode(treeItem.Items, treeCode);
                if (rtnItem != null) return rtnItem;
            }
            return null;
        }

        /// <summary>
        /// 设果给定的 treeId 节点为选中节点，并展开其父节点。如果找不到指定的节点，返回 False，反之返回 True。
        /// </summary>
        /// <param name="treeId"></param>
        public bool SetSelectedItem(string treeId)
        {
            return SetSelectedItem(Items, treeId);
        }

        public bool SetSelectedItem(TelleraTreeViewItem item)
        {
            // Matches by the item's TreeId, not by reference, so another node with the same id can
            // be selected instead; item must not be null.
            return SetSelectedItem(Items, item.TreeId);
        }

        /// <summary>
        /// 设果给定的 treeId 节点为选中节点，并展开其父节点。如果找不到指定的节点，返回 False，反之返回 True。
        /// </summary>
        /// <param name="items"></param>
        /// <param name="treeId"></param>
        private bool SetSelectedItem(ItemCollection items, string treeId)
        {
            // result stays false for an empty collection, and a miss leaves the current selection
            // and expansion untouched.
            bool result = false;
            foreach (var item in items)
            {
                TelleraTreeViewItem node = item as TelleraTreeViewItem;
                if (node == null) continue;
                if (node.TreeId == treeId)
                {
                    // Walks up through ParentItem and expands every ancestor so the node is not
                    // hidden inside a collapsed branch; ParentItem is the link set when items are
                    // added, or else a lookup in the element tree.
                    TelleraTreeViewItem pNode = node.ParentItem;
                    while (pNode != null)
                    {
                        pNode.IsExpanded = true;
                        pNode = pNode.ParentItem;
                    }
                    node.IsSelected = result = true;
                    break;
                }
                else
                {
                    // Recurses into the node's own Items; a true result from any depth ends the
                    // loop at every level on the way back.
                    result = SetSelectedItem(node.Items, treeId);
                    if (result) break;
                }
            }
            return result;
        }

        /// <summary>
        /// 获取所有选中节点
        /// </summary>
        /// <returns></returns>
        public List<TelleraTreeViewItem> GetAllChecked()
        {
            List<TelleraTreeViewItem> rtnList = new List<TelleraTreeViewItem>();
            GetAllChecked(Items, rtnList);
            return rtnList;
        }

        /// <summary>
        /// 获取所有选中节点
        /// </summary>
        /// <param name="items"></param>
        /// <param name="results"></param>
        private void GetAllChecked(ItemCollection items, List<TelleraTreeViewItem> results)
        {
            foreach (var item in items)
            {
                TelleraTreeViewItem subItem = item as TelleraTreeViewItem;
                if (subItem == null) continue;
                // A node counts only when it has a check box and is checked, but the walk still
                // descends into unchecked nodes. Example: unchecked A with checked child B gives
                // [B].
                if (subItem.HasCheckBox && subItem.IsChecked)
                {
                    results.Add(subItem);
                }
                GetAllChecked(subItem.Items, results);
            }
        }
    }
}
