/*
 * Shows one node of a flow trace, bound to its data row. The Loaded handler sets the DataContext,
 * builds a tooltip grid of the node's settings and colours the node by NODE_TYPE. Flow_TraceSource
 * creates these nodes and reads the row back through DataContext when a node is clicked.
 */
namespace Dorsavo.FlowDesigner {
    using System.Data;
    using Dorsavo.DataSource;
    using Dorsavo.Controls;
    using System.Windows.Controls;
    using System.Windows;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media;

    public partial class Flow_TraceNode : UserControl {
        private bool _isHideRule;
        private DataRowView _nodeRow;
        public Flow_TraceNode(DataRowView nodeRow, bool isHideRule = false) {
            InitializeComponent();
            this._isHideRule = isHideRule;
            this._nodeRow = nodeRow;
            this.Loaded += Flow_TraceNode_Loaded;
        }
        void Flow_TraceNode_Loaded(object sender, RoutedEventArgs e) {
            // Detached first so the setup runs only once, even if the control is unloaded and
            // loaded again.
            this.Loaded -= Flow_TraceNode_Loaded;
            this.DataContext = this._nodeRow;
            this.SetNodeToolTip();
            try {
                int nodeType = _nodeRow["NODE_TYPE"].ToInt32(0);
                // Uses exact comparison, so a type combining several flags gets the default blue.
                // If anything in this block throws, the node is white.
                switch (nodeType) {
                    case (int)FlowNodeType.First:
                        this.gsColor.Color = Colors.Green;
                        break;
                    case (int)FlowNodeType.Last:
                        this.gsColor.Color = Colors.Red;
                        break;
                    case (int)FlowNodeType.IsMust:
                        this.gsColor.Color = Colors.Purple;
                        break;
                    default:
                        this.gsColor.Color = Colors.Blue;
                        break;
                }
            } catch {
                this.gsColor.Color = Colors.White;
            }
        }
        private void SetNodeToolTip() {
            // The two arrays are parallel, and the formatting branches below select by index, so
            // entries must keep this order. Hiding rules drops the last two entries, CAN_SETRULE
            // and REMARK_TYPE.
            string[] paramTexts = new string[] { "节点ID", "节点类型", "允许打回", "允许作废", "可设条件", "转发意见" };
            string[] paramKeys = new string[] { "NODE_ID", "NODE_TYPE", "CAN_BACK", "CAN_CANCEL", "CAN_SETRULE", "REMARK_TYPE" };
            Grid tipGrid = new Grid();
            tipGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            tipGrid.ColumnDefinitions.Add(new ColumnDefinition());

            int leftRow = 0;
            int limit = paramTexts.Length;
            if (this._isHideRule) limit -= 2;
            // Each pass adds one grid row with a right-aligned label and a blue value; leftRow
            // always equals i here.
            for (int i = 0; i < limit; i++) {
                tipGrid.RowDefinitions.Add(new RowDefinition());

                TextBlock tb = new TextBlock();
                tb.FontFamily = new FontFamily("Simsun");
                tb.FontSize = 12;
                tb.Text = paramTexts[i] + "：";
                tb.Margin = new Thickness(0, 2, 2, 2);
                tb.HorizontalAlignment = HorizontalAlignment.Right;
                Grid.SetColumn(tb, 0);
                Grid.SetRow(tb, leftRow);
                tipGrid.Children.Add(tb);

                tb = new TextBlock();
                tb.FontFamily = new FontFamily("Simsun");
                tb.FontSize = 12;
                tb.Foreground = new SolidColorBrush(Colors.Blue);
                // Index 1 shows the node type name, index 2 reads a boolean, indexes 3 to 5
                // compare with 1, and the rest show the raw text. A field that is missing or
                // cannot be read shows "<空>" instead of breaking the tooltip.
                try {
                    if (i == 1) {
                        tb.Text = NodeTypeToNameConverter.GetNameById(this._nodeRow[paramKeys[i]]);
                    } else if (i == 2) {
                        tb.Text = this._nodeRow[paramKeys[i]].ToBoolean(false) ? "允许" : "不允许";
                    } else if (i == 3) {
                        tb.Text = (this._nodeRow[paramKeys[i]].ToInt32(0) == 1) ? "允许" : "不允许";
                    } else if (i == 4) {
                        tb.Text = (this._nodeRow[paramKeys[i]].ToInt32(0) == 1) ? "可设置" : "不可设置";
                    } else if (i == 5) {
                        tb.Text = this._nodeRow[paramKeys[i]].ToInt32(0) == 1 ? "必须有" : "可没有";
                    } else {
                        tb.Text = this._nodeRow[paramKeys[i]].ToString();
                    }
                } catch {
                    tb.Text = "<空>";
                }
                Grid.SetColumn(tb, 1);
                Grid.SetRow(tb, leftRow);
                tipGrid.Children.Add(tb);
                leftRow++;
            }
            ToolTipService.SetToolTip(this, tipGrid);
        }
    }
}
