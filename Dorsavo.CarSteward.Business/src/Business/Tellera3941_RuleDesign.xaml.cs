/*
 * Lets a user edit the ordered list of approval nodes of one flow and, for each node, its receiver
 * and copy-to user lists, then save them together. On load the node rows are fetched into
 * _nodeTable and shown as controls in lbNodeList between a fixed start marker and an end marker.
 * Each node control keeps its DataRowView in NodeRow and caches its two user tables in RecvUserTag
 * and CCUserTag. Adding, deleting, dragging and selecting nodes all act on the list box and the
 * shared table, and the list box order becomes NODE_NUM values only on submit. Closing without a
 * successful submit rolls the node table back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Dorsavo.Common;
using Dorsavo.Controls;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.Platform.Controls;
using Dorsavo.Windows;
using Dorsavo.CarSteward.Business.Pages.OAFlow;
using Dorsavo.CarSteward.Services;

namespace Dorsavo.CarSteward.Business
{
    public partial class Tellera3941_RuleDesign : DialogWindow
    {
        /// <summary>
        /// Id of the flow being edited; it stays 0 until resolved, and in that case PageLoaded
        /// reads it from the context.
        /// </summary>
        int _flowId;
        /// <summary>
        /// Node rows of the flow. Every middle control in lbNodeList holds a view of one of these
        /// rows, and the table's change tracking is what the save and the rollback on close rely
        /// on.
        /// </summary>
        TelleraDataTable _nodeTable;

        public Tellera3941_RuleDesign(int flowId)
        {
            InitializeComponent();
            // A nonzero flowId is kept as is; PageLoaded falls back to the context value only when
            // this is 0.
            _flowId = flowId;
        }

        /// <summary>
        /// Opened from the menu: the flow is the FLOW_ID parameter of the menu's url.
        /// </summary>
        public Tellera3941_RuleDesign()
            : this(0)
        {
        }

        /// <summary>
        /// Runs once the window is shown. It resolves the flow id, picks which user panel admins
        /// and other users see, loads the nodes, then builds the list.
        /// </summary>
        protected override void PageLoaded(RoutedEventArgs e)
        {
            if (_flowId == 0)
            {
                // A missing or unconvertible value gives 0 here.
                _flowId = DbValueConvert.ToInt32(TelleraContext["FLOW_ID"], 0);
            }
            // Admins get the prompt panel in place of the user tabs; SelectionChanged also keeps
            // the tabs disabled for them and never loads their user lists.
            if (LoginUserInfo.Current.IsAdmin)
            {
                this.tcUsers.Visibility = System.Windows.Visibility.Hidden;
                this.pnlNoRecvPrompt.Visibility = Visibility.Visible;
            }
            else
            {
                this.tcUsers.Visibility = System.Windows.Visibility.Visible;
                this.pnlNoRecvPrompt.Visibility = Visibility.Hidden;
            }
            _nodeTable = ECS_OAFlow_Service.QueryFlowNodes(_flowId);
            // Hooked before the list is built, so any later add, delete or committed edit of a row
            // through the view marks the dialog as modified. Reordering by drag does not touch the
            // table and so does not raise this.
            _nodeTable.DefaultView.ListChanged += new ListChangedEventHandler(DefaultView_ListChanged);
            ShowControlToIntf();
        }

        /// <summary>
        /// Only flags the change; the rollback itself happens in OnClosing.
        /// </summary>
        void DefaultView_ListChanged(object sender, ListChangedEventArgs e)
        {
            this.IsDataModified = true;
        }

        /// <summary>
        /// Rebuilds lbNodeList in view order, with the start marker at index 0 and the end marker
        /// last. With three rows the controls sit at index 0 (start), 1 to 3 (nodes) and 4 (end).
        /// </summary>
        void ShowControlToIntf()
        {
            this.lbNodeList.Items.Clear();
            AddNodeToIntf(null, 0, 0);
            int currIndex = 0;
            foreach (DataRowView row in _nodeTable.DefaultView)
            {
                AddNodeToIntf(row, 1, ++currIndex);
            }
            AddNodeToIntf(null, 2, ++currIndex);
            this.lbNodeList.SelectedIndex = 0;
        }

        /// <summary>
        /// Creates the control for one list entry and inserts it at index. nodeType 0 is the start
        /// marker, 1 is a real node with its row, and any other value is the end marker, which is
        /// shorter (60 against 100).
        /// </summary>
        void AddNodeToIntf(DataRowView row, int nodeType, int index)
        {
            Tellera3941_Node nodeCtrl = new Tellera3941_Node();
            nodeCtrl.NodeType = nodeType;
            nodeCtrl.NodeRow = row;
            if (nodeType == 0)
            {
                nodeCtrl.NodeName = "开始";
                nodeCtrl.Height = 100;
            }
            else if (nodeType == 1)
            {
                nodeCtrl.Height = 100;
            }
            else
            {
                nodeCtrl.NodeName = "结束";
                nodeCtrl.Height = 60;
            }
            nodeCtrl.Width = 300;
            // Every control reports its operations back to Node_ClickEvent, passing its own
            // reference.
            nodeCtrl.ClickEvent += new Action<Tellera3941_Node, int>(Node_ClickEvent);
            this.lbNodeList.Items.Insert(index, nodeCtrl);
        }

        /// <summary>
        /// opType 0 deletes the clicked node. Any other value asks the service for a new node and
        /// inserts it right after the clicked control.
        /// </summary>
        void Node_ClickEvent(Tellera3941_Node nodeCtrl, int opType)
        {
            int index = this.lbNodeList.Items.IndexOf(nodeCtrl);
            if (opType == 0)    //删除当前节点
            {
                // Start and end markers have no row and cannot be deleted.
                if (nodeCtrl.NodeRow == null)
                {
                    return;
                }
                // Three entries means start, one node and end, so the last real node is kept.
                if (this.lbNodeList.Items.Count == 3)
                {
                    ShowWarning("必须最少要有一个节点！");
                    return;
                }
                DataRowView selRowView = nodeCtrl.NodeRow;
                // The cached user tables are replaced with the node id text before the control
                // leaves the list.
                nodeCtrl.RecvUserTag = DbValueConvert.ToString(selRowView["NODE_ID"], "");
                nodeCtrl.CCUserTag = DbValueConvert.ToString(selRowView["NODE_ID"], "");

                this.lbNodeList.Items.Remove(nodeCtrl);
                // Rows loaded or added here have accepted changes, so Delete only marks the row as
                // deleted in _nodeTable and the deletion stays visible to SaveFlowNodeAndUsers. It
                // also drops the row from the view and raises ListChanged.
                selRowView.Delete();
            }
            else
            {
                // The new node is placed after this number; clicking the start marker gives 0.
                int currNodeNum = 0;
                if (nodeCtrl.NodeRow != null)
                {
                    currNodeNum = DbValueConvert.ToInt32(nodeCtrl.NodeRow["NODE_NUM"], 0);
                }
                // Rows.Count still includes rows marked deleted. With two loaded nodes and one of
                // them deleted, the default name ends in 3.
                string nodeName = string.Format("审批{0}", _nodeTable.Rows.Count + 1);
                // The service call runs in the background; the second delegate then updates the
                // table and the list.
                ShowWaitPromptAsync("", delegate(DoWorkEventArgs ee)
                {
                    TelleraDataTable insertNodeTable = ECS_OAFlow_Service.AddFlowNode(_flowId, currNodeNum, nodeName);
                    ee.Result = insertNodeTable;
                }, delegate(RunWorkerCompletedEventArgs ee)
                {
                    TelleraDataTable insertNodeTable = ee.Result as TelleraDataTable;
                    DataRow newRow = _nodeTable.NewRow();
                    // The first returned row is copied into a fresh row of _nodeTable and its
                    // changes are accepted. At save time it therefore counts as an existing row,
                    // not a pending insert.
                    insertNodeTable.Rows[0].CopyTo(newRow);
                    _nodeTable.Rows.Add(newRow);
                    newRow.AcceptChanges();
                    // The appended row is taken as the last entry of the default view.
                    DataRowView row = _nodeTable.DefaultView[_nodeTable.DefaultView.Count - 1];
                    // index is the clicked control's position, captured before the call. The new
                    // control goes one past it and is selected, which runs SelectionChanged for
                    // it.
                    AddNodeToIntf(row, 1, ++index);
                    this.lbNodeList.SelectedIndex = index;
                }, null);
            }
        }

        /// <summary>
        /// Starts a drag only when the left button is held over the already selected real node.
        /// Presses on its tool buttons are not turned into drags.
        /// </summary>
        void lbNodeList_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // 根据OriginalSource判断是否subbutton
                if (e.OriginalSource is TelleraToolButton)
                {
                    return;
                }

                // 得到鼠标的位置   
                Point p = e.GetPosition(this.lbNodeList);

                // 得到鼠标下的控件集合   
                HitTestResult hit = VisualTreeHelper.HitTest(this.lbNodeList, p);
                if (hit == null)
                {
                    return;
                }
                // 得到行容器   
                ListBoxItem container = WpfCtrlUtils.GetParent<ListBoxItem>(hit.VisualHit);
                // Because the hovered item must be the selected one, a press first selects a node
                // and only a move over that same node drags it.
                if (container == null || container.Content != this.lbNodeList.SelectedItem)
                {
                    return;
                }

                Tellera3941_Node nodeCtrl = container.Content as Tellera3941_Node;
                if (nodeCtrl.NodeType != 1)
                {
                    return;
                }

                DataObject data = new DataObject(nodeCtrl);

                // Blocks until the drop or cancel completes; lbNodeList_Drop does the actual move.
                DragDrop.DoDragDrop(this.lbNodeList, data, DragDropEffects.Move);
            }
        }

        /// <summary>
        /// Moves the dragged node control in front of the real node it is dropped on. Markers and
        /// the dragged node itself are refused as targets.
        /// </summary>
        void lbNodeList_Drop(object sender, DragEventArgs e)
        {
            // 得到鼠标的位置   
            Point p = e.GetPosition(this.lbNodeList);

            // 得到鼠标下的控件集合   
            HitTestResult hit = VisualTreeHelper.HitTest(this.lbNodeList, p);
            if (hit == null)
            {
                return;
            }

            Tellera3941_Node nodeCtrl = e.Data.GetData(typeof(Tellera3941_Node)) as Tellera3941_Node;
            if (nodeCtrl == null)
            {
                return;
            }

            // 得到行容器   
            ListBoxItem targetItem = WpfCtrlUtils.GetParent<ListBoxItem>(hit.VisualHit);
            if (targetItem == null)
            {
                return;
            }

            Tellera3941_Node targetCtrl = targetItem.Content as Tellera3941_Node;
            if (targetCtrl.NodeType != 1 || targetCtrl == nodeCtrl)
            {
                return;
            }

            this.lbNodeList.Items.Remove(nodeCtrl);
            
            // The target index is read after the removal. In [start, A, B, C, end], dropping A on
            // C gives [start, B, A, C, end], and dropping C on A gives [start, C, A, B, end].
            this.lbNodeList.Items.Insert(this.lbNodeList.Items.IndexOf(targetCtrl), nodeCtrl);
        }

        /// <summary>
        /// Binds grdNode to the selected node's row and fills the two user grids. A marker or no
        /// selection disables and clears all of them.
        /// </summary>
        private void lbNodeList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Tellera3941_Node currNodeCtrl = this.lbNodeList.SelectedItem as Tellera3941_Node;
            if (currNodeCtrl == null || currNodeCtrl.NodeType != 1)
            {
                grdNode.IsEnabled = false;
                grdNode.DataContext = null;
                this.tcUsers.IsEnabled = false;
                dgRecvUserList.ItemsSource = null;
                dgCCUserList.ItemsSource = null;
                return;
            }
            this.grdNode.IsEnabled = true;
            grdNode.DataContext = currNodeCtrl.NodeRow;

            TelleraDataTable recvUserTable = currNodeCtrl.RecvUserTag as TelleraDataTable;
            TelleraDataTable ccUserTable = currNodeCtrl.CCUserTag as TelleraDataTable;
            // Both tags null means this node's users were never loaded. Once loaded, the cached
            // tables are reused, so unsaved user edits survive switching between nodes.
            if (recvUserTable == null && ccUserTable == null)
            {
                // Admins never load user lists, so their tags stay null.
                if (LoginUserInfo.Current.IsAdmin)
                {
                    this.tcUsers.IsEnabled = false;
                    return;
                }
                int nodeId = DbValueConvert.ToInt32(currNodeCtrl.NodeRow["NODE_ID"], 0);
                // nodeId is read before the background call. The result set holds receivers at
                // index 0 and copy-to users at index 1.
                ShowWaitPromptAsync("", (ee) =>
                {
                    TelleraDataSet userSet = ECS_OAFlow_Service.QueryFlowNodeUsers(nodeId);
                    ee.Result = userSet;
                }, (ee) =>
                {
                    TelleraDataSet userSet = ee.Result as TelleraDataSet;
                    currNodeCtrl.RecvUserTag = userSet[0];
                    currNodeCtrl.CCUserTag = userSet[1];
                    this.dgRecvUserList.ItemsSource = userSet[0].DefaultView;
                    this.dgCCUserList.ItemsSource = userSet[1].DefaultView;
                    this.tcUsers.IsEnabled = true;
                }, null);
            }
            else
            {
                this.dgRecvUserList.ItemsSource = recvUserTable.DefaultView;
                this.dgCCUserList.ItemsSource = ccUserTable.DefaultView;
                this.tcUsers.IsEnabled = true;
            }
        }

        /// <summary>
        /// Appends each user picked in the selector as a new receiver row of the selected node's
        /// cached table, tagged with the flow and node ids. The grid shows the new rows through its
        /// bound view.
        /// </summary>
        private void btnRecvSelect_Click(object sender, RoutedEventArgs e)
        {
            Tellera3941_Node currNodeCtrl = this.lbNodeList.SelectedItem as Tellera3941_Node;
            if (currNodeCtrl == null || currNodeCtrl.NodeType != 1)
            {
                return;
            }
            List<DataRow> selRows;
            if (UserSelecterTextBox.ShowUserSelecter(false, false, out selRows))
            {
                TelleraDataTable recvUserTable = currNodeCtrl.RecvUserTag as TelleraDataTable;
                foreach (DataRow userRow in selRows)
                {
                    DataRow recvRow = recvUserTable.NewRow();
                    recvRow["FLOW_ID"] = _flowId;
                    // NODE_ID comes from the node row, which ties the receiver to that node when
                    // saved.
                    recvRow["NODE_ID"] = currNodeCtrl.NodeRow["NODE_ID"];
                    recvRow["RECV_USERID"] = userRow["USER_ID"];
                    recvRow["RECV_USERNAME"] = userRow["USER_NAME"];
                    recvRow["MOBILEPHONE"] = userRow["MOBILEPHONE"];
                    recvRow["ORGAN_NAME"] = userRow["ORGAN_NAME"];
                    recvRow["HEADSHIP_NAME"] = userRow["HEADSHIP_NAME"];
                    recvUserTable.Rows.Add(recvRow);
                }
              
            }
        }

        /// <summary>
        /// Deletes the receiver row chosen in the grid from the cached table; with no selection a
        /// warning is shown instead.
        /// </summary>
        private void btnRecvRemove_Click(object sender, RoutedEventArgs e)
        {
            Tellera3941_Node currNodeCtrl = this.lbNodeList.SelectedItem as Tellera3941_Node;
            if (currNodeCtrl == null || currNodeCtrl.NodeType != 1)
            {
                return;
            }
            DataRowView selRowView = this.dgRecvUserList.SelectedItem as DataRowView;
            if (selRowView == null)
            {
                ShowWarning("请先选择需要移除的人员！");
                return;
            }
            DataTable recvUserTable = selRowView.Row.Table;
            // A loaded row is only marked deleted, so the save can remove it; a row added in this
            // session is dropped outright.
            selRowView.Delete();
        }

        /// <summary>
        /// Same as btnRecvSelect_Click, but fills the copy-to table using the CC_ column names.
        /// </summary>
        private void btnCCSelect_Click(object sender, RoutedEventArgs e)
        {
            Tellera3941_Node currNodeCtrl = this.lbNodeList.SelectedItem as Tellera3941_Node;
            if (currNodeCtrl == null || currNodeCtrl.NodeType != 1)
            {
                return;
            }
            List<DataRow> selRows;
            if (UserSelecterTextBox.ShowUserSelecter(false, false, out selRows))
            {
                TelleraDataTable ccUserTable = currNodeCtrl.CCUserTag as TelleraDataTable;
                foreach (DataRow userRow in selRows)
                {
                    DataRow recvRow = ccUserTable.NewRow();
                    recvRow["FLOW_ID"] = _flowId;
                    recvRow["NODE_ID"] = currNodeCtrl.NodeRow["NODE_ID"];
                    recvRow["CC_USERID"] = userRow["USER_ID"];
                    recvRow["CC_USERNAME"] = userRow["USER_NAME"];
                    recvRow["MOBILEPHONE"] = userRow["MOBILEPHONE"];
                    recvRow["ORGAN_NAME"] = userRow["ORGAN_NAME"];
                    recvRow["HEADSHIP_NAME"] = userRow["HEADSHIP_NAME"];
                    ccUserTable.Rows.Add(recvRow);
                }
            }
        }

        /// <summary>
        /// Same as btnRecvRemove_Click, for the copy-to grid.
        /// </summary>
        private void btnCCRemove_Click(object sender, RoutedEventArgs e)
        {
            Tellera3941_Node currNodeCtrl = this.lbNodeList.SelectedItem as Tellera3941_Node;
            if (currNodeCtrl == null || currNodeCtrl.NodeType != 1)
            {
                return;
            }
            DataRowView selRowView = this.dgCCUserList.SelectedItem as DataRowView;
            if (selRowView == null)
            {
                ShowWarning("请先选择需要移除的人员！");
                return;
            }
            DataTable recvUserTable = selRowView.Row.Table;
            selRowView.Delete();
        }

        /// <summary>
        /// The base class decides on cancelling first. If the close goes ahead with changes
        /// flagged, the node table is reverted, so adds, deletes and field edits made here are
        /// undone in memory.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (!e.Cancel && IsDataModified)
            {
                _nodeTable.RejectChanges();
            }
        }

        /// <summary>
        /// Writes the display order into NODE_NUM, then saves the node table together with each
        /// node's user tables in that same order.
        /// </summary>
        protected override void btnSubmitClick()
        {
            int nodeSort = 0;
            List<object> recvUserTables = new List<object>();
            List<object> ccUserTables = new List<object>();
            for (int i = 0; i < this.lbNodeList.Items.Count; i++)
            {
                Tellera3941_Node nodeCtrl = this.lbNodeList.Items[i] as Tellera3941_Node;
                if (nodeCtrl.NodeRow != null)
                {
                    // Markers are skipped, so in [start, B, A, end] B gets 1 and A gets 2. The
                    // receiver and copy-to lists get entries in this order, null for nodes whose
                    // users were never loaded.
                    nodeCtrl.NodeRow["NODE_NUM"] = ++nodeSort;
                    recvUserTables.Add(nodeCtrl.RecvUserTag);
                    ccUserTables.Add(nodeCtrl.CCUserTag);
                }
            }
            // Runs the save in the background; the completion delegate then commits the local
            // state.
            ShowWaitPromptAsync("", ee =>
            {
                ECS_OAFlow_Service.SaveFlowNodeAndUsers(_flowId, _nodeTable, recvUserTables, ccUserTables);
            }, delegate(RunWorkerCompletedEventArgs ee)
            {
                // Accepting changes clears the inserted, deleted and modified marks, so a later
                // save would not repeat them.
                _nodeTable.AcceptChanges();
                // Indexes 1 to Count - 2 cover the nodes between the start and end markers.
                for (int i = 1; i < this.lbNodeList.Items.Count - 1; i++)
                {
                    Tellera3941_Node nodeCtrl = this.lbNodeList.Items[i] as Tellera3941_Node;
                    TelleraDataTable userTable = nodeCtrl.RecvUserTag as TelleraDataTable;
                    if (userTable != null)
                    {
                        userTable.AcceptChanges();
                    }
                    else
                    {
                        nodeCtrl.RecvUserTag = null;
                    }
                }
                // Cleared before DialogResult is set, which closes the window, so OnClosing does
                // not reject the node table that was just saved.
                IsDataModified = false;
                this.DialogResult = true;
            }, null);
        }

        /// <summary>
        /// Closing this way goes through OnClosing, which rolls back the node table if anything was
        /// changed.
        /// </summary>
        protected override void btnCnacelClick()
        {
            this.DialogResult = false;
        }
    }
}
