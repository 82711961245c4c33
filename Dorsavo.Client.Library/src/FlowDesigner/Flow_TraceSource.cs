/*
 * Lays out a flow's nodes on a canvas in a snake pattern and connects them with trace lines.
 * LoadFlowData clears the canvas for a null or empty table; otherwise it calls ShowTraceFlow.
 * ShowTraceFlow places a Flow_TraceNode for rows of the table's default view and grows the canvas
 * to fit. Node clicks are forwarded through NodeSelectChanged.
 */
namespace Dorsavo.FlowDesigner {
    using System.Windows;
    using System.Windows.Controls;
    using System;
    using Dorsavo.DataSource;
    using Dorsavo.DataEntity;
    using System.Windows.Input;
    using System.Data;

    public partial class Flow_TraceSource : UserControl {
        public event EventHandler NodeSelectChanged;
        private bool _isHideRule;
        public Flow_TraceSource() {
            InitializeComponent();
        }
        public void LoadFlowData(TelleraDataTable flowNodeTable, bool isHideRule = false) {
            this._isHideRule = isHideRule;
            if (flowNodeTable == null || flowNodeTable.Rows.Count == 0) {
                this.Reset();
                return;
            }
            ShowTraceFlow(flowNodeTable);
        }
        public void Reset() {
            this.cvsTraceFlow.Children.Clear();
            this.cvsTraceFlow.Width = 10;
            this.cvsTraceFlow.Height = 10;
        }

        void ShowTraceFlow(TelleraDataTable flowNodeTable) {
            this.Reset();
            double left = 50;
            double top = 50;
            // Nodes per row, one per 200 units of available width. A width under 200 gives 0, and
            // IEEERemainder with 0 yields NaN, so the row never wraps and every node goes on one
            // line.
            int rowCount = (int)Math.Floor(this.LayoutRoot.ActualWidth / 200);
            bool reverse = true;
            Point formPoint = new Point();
            Point toPoint = new Point();
            DataView flowNodeView = flowNodeTable.DefaultView;
            for (int i = 0; i < flowNodeView.Count; i++) {
                DataRowView row = flowNodeView[i];
                bool isEnabled = DbValueConvert.ToBoolean(row["IS_ENABLED"], false);
                if (this.IsEnabled == false) continue;
                Flow_TraceNode node = new Flow_TraceNode(row, this._isHideRule);
                node.MouseLeftButtonUp += new MouseButtonEventHandler(Node_MouseLeftButtonUp);
                Canvas.SetLeft(node, left); Canvas.SetTop(node, top);
                this.cvsTraceFlow.Children.Add(node);
                // The connector was computed at the end of the previous pass and is drawn only
                // once the next node exists.
                if (i > 0) {
                    Flow_TraceLine line = new Flow_TraceLine(this.cvsTraceFlow, formPoint, toPoint);
                    this.cvsTraceFlow.Children.Add(line);
                }
                // With rowCount 3, nodes sit at left 50, 250 and 450. After the third node the
                // direction flips, a vertical connector runs from (510,170) to (510,250), top
                // moves to 250, and the next nodes go back to 450 and then 250.
                if (Math.IEEERemainder(i + 1, rowCount) == 0) {
                    if (reverse) {
                        reverse = false;
                    } else {
                        reverse = true;
                    }
                    formPoint = new Point(left + 60, top + 120);
                    top += 200;
                    toPoint = new Point(left + 60, top);
                } else if (reverse) {
                    left += 120;
                    formPoint = new Point(left - 20, top + 60 - 20);
                    left += 80;
                    toPoint = new Point(left, top + 60 - 20);
                } else {
                    formPoint = new Point(left, top + 60 - 20); ;
                    left -= 80;
                    toPoint = new Point(left - 20, top + 60 - 20);
                    left -= 120;
                }
                // The canvas grows but never shrinks during one layout, so its size covers every
                // placed node for scrolling.
                if (left + 120 + 50 > this.cvsTraceFlow.Width)
                    this.cvsTraceFlow.Width = left + 120 + 50;
                if (top + 120 + 200d / 6 > this.cvsTraceFlow.Height)
                    this.cvsTraceFlow.Height = top + 120 + 200d / 6;
            }
        }

        void Node_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            // The event sender is the node's DataRowView, not the control.
            var nodeRow = (sender as Flow_TraceNode).DataContext;
            if (NodeSelectChanged != null) {
                NodeSelectChanged(nodeRow, e);
            }
        }
    }
}
