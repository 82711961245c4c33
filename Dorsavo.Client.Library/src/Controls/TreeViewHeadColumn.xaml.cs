/*
 * Builds the cell for a tree list's first column: an indented horizontal row with an expand
 * toggle, an icon and a text block, each bound to the Node of the enclosing TreeListItem. The
 * constructor installs this template with the default node text. TreeList also calls
 * CreateCellTemplate to convert an existing first column, passing that column's display binding as
 * the text.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

namespace Dorsavo.Controls
{
    /// <summary>
    /// TreeViewHeadColumn.xaml 的交互逻辑
    /// </summary>
    public partial class TreeViewHeadColumn : TreeViewColumn
    {
        public TreeViewHeadColumn()
        {
            InitializeComponent();
            // Passing null selects the default Node.Text binding for the text.
            CellTemplate = CreateCellTemplate(null);
        }

        /// <summary>
        /// 树节点单元格：按层级缩进，展开按钮、图标与文字（textBinding为空时显示模型的节点文字）
        /// </summary>
        internal static DataTemplate CreateCellTemplate(BindingBase textBinding)
        {
            // The cell's DataContext is the data item, not the node, so node properties are read
            // from the nearest TreeListItem ancestor instead.
            var source = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(TreeListItem), 1);
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            // The converter multiplies Level by 19, so a level 3 node gets a 57-unit left margin.
            panel.SetBinding(FrameworkElement.MarginProperty, new Binding("Node.Level") { RelativeSource = source, Converter = new LevelToIndentConverter() });

            var expander = new FrameworkElementFactory(typeof(ToggleButton));
            expander.SetValue(FrameworkElement.WidthProperty, 16.0);
            expander.SetValue(FrameworkElement.HeightProperty, 16.0);
            expander.SetValue(ContentControl.ContentProperty, "+");
            expander.SetValue(Control.PaddingProperty, new Thickness(0));
            // TwoWay makes a click on the toggle write back to Node.IsExpanded instead of only
            // showing its state.
            expander.SetBinding(ToggleButton.IsCheckedProperty, new Binding("Node.IsExpanded") { RelativeSource = source, Mode = BindingMode.TwoWay });
            expander.SetBinding(UIElement.VisibilityProperty, new Binding("Node.IsExpandable") { RelativeSource = source, Converter = new CanExpandConverter() });
            panel.AppendChild(expander);

            var icon = new FrameworkElementFactory(typeof(Image));
            icon.SetValue(FrameworkElement.WidthProperty, 16.0);
            icon.SetValue(FrameworkElement.MarginProperty, new Thickness(3, 0, 3, 0));
            icon.SetBinding(Image.SourceProperty, new Binding("Node.IconUrl") { RelativeSource = source, TargetNullValue = null });
            panel.AppendChild(icon);

            var text = new FrameworkElementFactory(typeof(TextBlock));
            // A supplied binding, such as a converted column's DisplayMemberBinding, resolves
            // against the data item. The default binding reads Node.Text through the row
            // container.
            text.SetBinding(TextBlock.TextProperty, textBinding ?? new Binding("Node.Text") { RelativeSource = source });
            panel.AppendChild(text);

            return new DataTemplate { VisualTree = panel };
        }

        /// <summary>
        /// Hides the inherited binding property: reads always give null, and assignments through
        /// this type are discarded.
        /// </summary>
        public BindingBase DisplayMemberBinding
        {
            get { return null; }
            set { }
        }
    }
}
