using System;
using System.ComponentModel;

using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Dorsavo.Controls
{
    /// <summary>
    /// Turns a node's nesting level into a left margin. For example, level 2 gives a 38-unit
    /// margin. The value must be a boxed int, or the cast throws.
    /// </summary>
    internal class LevelToIndentConverter : System.Windows.Data.IValueConverter
    {
        private const double IndentSize = 19.0;

        public object Convert(object value, Type type, object parameter, System.Globalization.CultureInfo culture)
        {
            return new Thickness((int)value * IndentSize, 0, 0, 0);
        }

        public object ConvertBack(object value, Type type, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    internal class CanExpandConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Hidden, not Collapsed, keeps the expander's space, so rows at the same level stay
        /// aligned whether or not they can expand.
        /// </summary>
        public object Convert(object value, Type type, object parameter, System.Globalization.CultureInfo culture)
        {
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
            // Raises PropertyChanged so bindings on Node refresh when the node is reassigned from
            // inside the assembly.
            internal set { _node = value; OnPropertyChanged("Node"); }
        }

        /// <summary>
        /// Right expands a collapsed node, or moves to its first child if it is already expanded.
        /// Left collapses an expanded, expandable node, or otherwise moves to the parent. Add and
        /// Subtract only set the expansion and keep focus on the node.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (this.Node != null)
            {
                switch (e.Key)
                {
                    case Key.Right:
                        e.Handled = true;
                        if (!this.Node.IsExpanded)
                        {
                            this.Node.IsExpanded = true;
                            ChangeFocus(this.Node);
                        }
                        else
                            if (this.Node.Children.Count > 0)
                                ChangeFocus(this.Node.Children[0]);
                        break;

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

            // Only keys not handled above reach the ListViewItem, so the list's own arrow-key
            // navigation does not also run.
            if (!e.Handled) base.OnKeyDown(e);
        }

        private void ChangeFocus(TreeListNode node)
        {
            TreeList tree = node.TreeList;
            if (tree != null)
            {
                // The container may not exist yet, for example for children that were just
                // expanded. In that case the node is kept in PendingFocusNode instead of being
                // focused now.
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
}
