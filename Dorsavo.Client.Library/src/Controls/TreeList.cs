/*
 * Displays a hierarchy as a flat ListView. TreeList keeps an observable list of the visible nodes
 * as its ItemsSource, and ShowChildren and HideChildren insert or remove a node's descendants in
 * place, so the rows stay in depth-first order. Each row is a TreeListItem holding its node, while
 * its DataContext is the node's data item. Keyboard navigation defers focus through
 * PendingFocusNode when the target row has no container yet.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Dorsavo.DataEntity;

using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Dorsavo.Controls
{
    internal class LevelToIndentConverter : System.Windows.Data.IValueConverter
    {
        private const double IndentSize = 19.0;

        public object Convert(object value, Type type, object parameter, System.Globalization.CultureInfo culture)
        {
            // Indents 19 units per level; for example, level 2 gives a left margin of 38. The
            // value must be a boxed int or the cast throws.
            return new Thickness((int)value * IndentSize, 0, 0, 0);
        }

        public object ConvertBack(object value, Type type, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    internal class CanExpandConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type type, object parameter, System.Globalization.CultureInfo culture)
        {
            // Hidden rather than Collapsed keeps the expander's space, so leaf rows line up with
            // rows that have an expander.
            if ((bool)value == true)
                return Visibility.Visible;
            else
                return Visibility.Hidden;
        }

        public object ConvertBack(object value, Type type, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class TreeListItem : ListViewItem, INotifyPropertyChanged
    {
        private TreeListNode _node;

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        public TreeListItem()
        {
        }

        public TreeListNode Node
        {
            get { return _node; }
            internal set { _node = value; OnPropertyChanged("Node"); }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (this.Node != null)
            {
                switch (e.Key)
                {
                    // Right expands a collapsed node and keeps focus on it. On an already expanded
                    // node it moves focus to the first child, and does nothing when there are
                    // none.
                    case Key.Right:
                        e.Handled = true;
                        if (!this.Node.IsExpanded)
                        {
                            this.Node.IsExpanded = true;
                            ChangeFocus(this.Node);
                        }
                        else
                            if (this.Node.Nodes.Count > 0)
                                ChangeFocus(this.Node.Nodes[0]);
                        break;

                    // Left collapses only a node that is both expanded and expandable; otherwise
                    // focus moves to the parent.
                    case Key.Left:
                        e.Handled = true;
                        if (this.Node.IsExpanded && this.Node.IsExpandable)
                        {
                            this.Node.IsExpanded = false;
                            ChangeFocus(this.Node);
                        }
                        else
                            ChangeFocus(this.Node.Parent);
                        break;

                    case Key.Subtract:
                        e.Handled = true;
                        this.Node.IsExpanded = false;
                        ChangeFocus(this.Node);
                        break;

                    case Key.Add:
                        e.Handled = true;
                        this.Node.IsExpanded = true;
                        ChangeFocus(this.Node);
                        break;
                }
            }

            if (!e.Handled) base.OnKeyDown(e);
        }

        /// <summary>
        /// When the row has no container yet, as right after expanding, the node is parked on the
        /// tree and focused later by ItemContainerGenerator_StatusChanged.
        /// </summary>
        private void ChangeFocus(TreeListNode node)
        {
            TreeList tree = node.TreeList;
            if (tree != null)
            {
                TreeListItem item = tree.ItemContainerGenerator.ContainerFromItem(node) as TreeListItem;
                if (item != null)
                    item.Focus();
                else
                    tree.PendingFocusNode = node;
            }
        }
    }

    public class TreeRowExpander : Control
    {
        static TreeRowExpander()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(TreeRowExpander),
            new FrameworkPropertyMetadata(typeof(TreeRowExpander)));
        }
    }

    public class TreeViewColumn : GridViewColumn
    {
        static TreeViewColumn()
        {

        }
    }

    /// <summary>
    /// 树型列表：以ListView逐行显示模型中展开的节点，第一列带展开按钮、图标与缩进
    /// </summary>
    public class TreeList : ListView
    {
        /// <summary>
        /// Visible nodes in display order. Because this list is the ItemsSource, inserting or
        /// removing entries adds or removes rows.
        /// </summary>
        private readonly ObservableCollection<TreeListNode> _rows = new ObservableCollection<TreeListNode>();
        private ITreeListModel _model;

        public TreeList()
        {
            ItemsSource = _rows;
            ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;
        }

        /// <summary>
        /// 不可见的根节点，其子节点为最顶层
        /// </summary>
        public TreeListNode Root { get; private set; }

        /// <summary>
        /// 展开子节点后容器尚未生成时等待获得焦点的节点
        /// </summary>
        internal TreeListNode PendingFocusNode { get; set; }

        /// <summary>
        /// 数据模型，设置后重建全部节点
        /// </summary>
        public ITreeListModel Model
        {
            get { return _model; }
            set
            {
                // The old root is unloaded and the rows are cleared before a fresh invisible root
                // is built. With a null model the new root stays collapsed.
                if (Root != null) Root.Unload();
                _rows.Clear();
                _model = value;
                Root = new TreeListNode(this, null, null);
                if (value != null)
                    Root.IsExpanded = true;
            }
        }

        public TreeListNode SelectedNode
        {
            get { return SelectedItem as TreeListNode; }
        }

        /// <summary>
        /// 选中节点的数据项；设置时展开其上级并选中
        /// </summary>
        public IDynamicEntity SelectedDataItem
        {
            get { return SelectedNode == null ? null : SelectedNode.DataItem; }
            // A null item or one with no matching node sets SelectedItem to null, clearing the
            // selection.
            set
            {
                TreeListNode node = FindNode(value);
                SelectedItem = node;
                if (node != null) ScrollIntoView(node);
            }
        }

        /// <summary>
        /// Builds the ancestor chain top-down via ParentEntity, then walks it from Root, loading
        /// each level and matching children by reference. A miss directly under Root skips that
        /// ancestor, a deeper miss returns null, and each matched node below Root is expanded
        /// except the last. Example: C under B under A, with A not shown. A is skipped, B is found
        /// under Root, B is expanded and C is returned.
        /// </summary>
        private TreeListNode FindNode(IDynamicEntity item)
        {
            if (item == null || Root == null) return null;
            var chain = new List<IDynamicEntity>();
            for (var e = item; e != null; e = e.ParentEntity)
                chain.Insert(0, e);
            TreeListNode node = Root;
            foreach (var e in chain)
            {
                node.LoadNodes();
                TreeListNode found = null;
                foreach (var child in node.Nodes)
                    if (child.DataItem == e) { found = child; break; }
                if (found == null)
                {
                    // Ancestors above the top level (the model's own root) are not shown.
                    if (node == Root) continue;
                    return null;
                }
                if (node != Root) node.IsExpanded = true;
                node = found;
            }
            // If nothing in the chain matched, node is still Root, which is never a row, so null
            // is returned.
            return node == Root ? null : node;
        }

        internal void ShowChildren(TreeListNode node)
        {
            // Root's children start at row 0, and any other node's children start right after it.
            // A node that is not shown gives IndexOf -1, hence index 0, and then nothing is
            // inserted.
            int index = node == Root ? 0 : _rows.IndexOf(node) + 1;
            if (node != Root && index == 0) return;
            foreach (var child in node.Nodes)
                index = InsertRows(child, index);
        }

        /// <summary>
        /// Inserts the node and then, recursively, its expanded descendants, returning the index
        /// after the last insert. Example: a node at row 4 has an expanded child X holding X1 and
        /// X2, then a child Y. X goes to 5, X1 to 6, X2 to 7 and Y to 8.
        /// </summary>
        private int InsertRows(TreeListNode node, int index)
        {
            _rows.Insert(index++, node);
            if (node.IsExpanded)
                foreach (var child in node.Nodes)
                    index = InsertRows(child, index);
            return index;
        }

        /// <summary>
        /// Clears an expanded child's subtree before the child itself. The children keep their
        /// IsExpanded state, so a later ShowChildren restores the same rows.
        /// </summary>
        internal void HideChildren(TreeListNode node)
        {
            foreach (var child in node.Nodes)
            {
                if (child.IsExpanded) HideChildren(child);
                _rows.Remove(child);
            }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TreeListItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is TreeListItem;
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            // The DataContext assignment below must come after the base call, because base
            // preparation sets the container's DataContext to the node.
            var container = (TreeListItem)element;
            container.Node = item as TreeListNode;
            base.PrepareContainerForItemOverride(element, item);
            // Cells bind to the data item's fields, the first column reaches the node through the container.
            if (container.Node != null)
                container.DataContext = container.Node.DataItem;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Without a GridView, a default one is made with a single head column 300 wide.
            // Otherwise a plain first column gets a head-column cell template built from its
            // binding.
            var view = View as GridView;
            if (view == null)
            {
                view = new GridView();
                view.Columns.Add(new TreeViewHeadColumn { Width = 300 });
                View = view;
            }
            else if (view.Columns.Count > 0 && !(view.Columns[0] is TreeViewHeadColumn))
            {
                var first = view.Columns[0];
                first.CellTemplate = TreeViewHeadColumn.CreateCellTemplate(first.DisplayMemberBinding);
                // GridView prefers DisplayMemberBinding over CellTemplate, so the binding is
                // cleared for the new template to take effect.
                first.DisplayMemberBinding = null;
            }
        }

        private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            // The check runs after each completed generation pass, and the pending node is kept
            // until its container exists.
            if (ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated && PendingFocusNode != null)
            {
                var item = ItemContainerGenerator.ContainerFromItem(PendingFocusNode) as TreeListItem;
                if (item != null)
                {
                    item.Focus();
                    PendingFocusNode = null;
                }
            }
        }
    }
}
