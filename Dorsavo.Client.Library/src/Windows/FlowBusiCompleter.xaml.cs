/*
 * Runs a modal dialog in which the user picks where a workflow instance goes next and who receives
 * the task, then passes that choice back to the caller. SelfInit fills the header labels from the
 * instance row. PageLoaded looks up the target node for the routing mode, loads the users allowed
 * on that node into dgUserList and keeps the current selection in _selectedUserRow. A remark can
 * be typed or taken from a menu of stock statements. ShowForm calls the callback only when
 * btnSubmitClick has set DialogResult to true, passing the node row, user row and remark text.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Dorsavo.Controls;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.Utils;
using Dorsavo.AppService;
using System.Data;
using Dorsavo.Common;

namespace Dorsavo.Windows
{
    public sealed partial class FlowBusiCompleter : DialogWindow
    {
        private DataRow _instRow;
        private DataTable _taskDataTable;
        private FlowRoutingMode _operType;
        /// <summary>
        /// Starts as the row given to ShowForm. GetRoutingNodeRow overwrites it for Forward, Assign
        /// and Backward, and keeps the passed value for any other mode. Null means there is no next
        /// node, and then submit skips every check.
        /// </summary>
        private DataRow _routingNodeRow;
        /// <summary>
        /// Follows the dgUserList selection. Null blocks submit whenever a routing node exists.
        /// </summary>
        private DataRow _selectedUserRow;

        public static void ShowForm(Window owner, DataRow instRow, DataTable taskDataTable, FlowRoutingMode operType,
                Action<DataRow, DataRow, string> routingCallback, DataRow routingNodeRow = null)
        {
            FlowBusiCompleter aForm = new FlowBusiCompleter(instRow, taskDataTable, operType, routingNodeRow);
            // The callback runs only on a true result. It therefore sees the fields as PageLoaded
            // and the selection handler left them, not the original arguments.
            if (aForm.ShowDialog(owner))
            {
                routingCallback(aForm._routingNodeRow, aForm._selectedUserRow, aForm.edtRemerk.Text);
            }
        }

        internal FlowBusiCompleter(DataRow instRow, DataTable taskDataTable, FlowRoutingMode operType, DataRow routingNodeRow)
        {
            InitializeComponent();
            // Only the labels are filled here. The task grid, routing node and user list are
            // filled later in PageLoaded, once the page has loaded.
            SelfInit(instRow, taskDataTable, operType, routingNodeRow);
        }

        private void SelfInit(DataRow instRow, DataTable taskDataTable, FlowRoutingMode operType, DataRow routingNodeRow)
        {
            _instRow = instRow;
            _operType = operType;
            _taskDataTable = taskDataTable;
            _routingNodeRow = routingNodeRow;  // 下一步节点

            ShowTitle();
            ShowInstanceInfo();
            ShowTaskInfo();
        }

        private void ShowTitle()
        {
            // The title combines the enum description of the routing mode with the instance's
            // current node name.
            string instTypeName = ReflectUtils.GetEnumDescription(_operType);
            string currNodeName = DbValueConvert.ToString(_instRow["CURR_NODE_NAME"], "");
            this.Title = String.Format("当前操作 - {0}[{1}]", instTypeName, currNodeName);
        }

        private void ShowInstanceInfo()
        {
            lblInstId2.Text = DbValueConvert.ToString(_instRow["INST_ID"], "");
            lblBusiType2.Text = DbValueConvert.ToString(_instRow["BUSI_NAME"], "");
            lblOperUserName2.Text = DbValueConvert.ToString(_instRow["CREATE_USER_NAME"], "");
            lblEntityId2.Text = DbValueConvert.ToString(_instRow["ENTITY_ID"], "");
        }

        private void ShowTaskInfo()
        {
            // 填写上步、下步节点信息
            lblCurrentNode2.Text = DbValueConvert.ToString(_instRow["CURR_NODE_NAME"], "");
            // Left blank until GetRoutingNodeRow fills it during page load.
            lblNextNode2.Text = String.Empty;

            // 指派时,接收人由指派人指定，不用选择后续节点.
            if (_operType == FlowRoutingMode.Assign)
            {
                // An assignment stays on the current node, because GetRoutingNodeRow uses
                // GetInstanceCurrentNode for Assign. The next-node row is therefore collapsed to
                // zero height.
                rdNextNode.Height = new GridLength(0);
            }

            // 清空任务接收人
            lblTaskReceiver2.Text = String.Empty;
        }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            // The lookup runs under a wait prompt. If it throws, the second delegate shows the
            // message and closes the dialog, so the submit path that calls the callback is never
            // reached.
            ShowWaitPrompt(String.Empty,
                delegate()
                {
                    dgTaskList.ItemsSource = _taskDataTable.DefaultView;
                    GetRoutingNodeRow();
                    if (_routingNodeRow != null)
                    {
                        string instId = DbValueConvert.ToString(_instRow["INST_ID"], "");
                        // A null WF_ID or NODE_ID becomes 0 before being passed to the user
                        // lookup.
                        int wfId = DbValueConvert.ToInt32(_routingNodeRow["WF_ID"], 0);
                        int nodeId = DbValueConvert.ToInt32(_routingNodeRow["NODE_ID"], 0);
                        TelleraDataTable alotUserTable = WorkflowEngineService.GetWorkflowNodeUsers(
                            LoginUserInfo.Current.EntCode, instId, wfId, nodeId);
                        // 指派时，不能指派自己
                        if (_operType == FlowRoutingMode.Assign)
                        {
                            // Only the first row whose USER_ID equals the logged-in user is
                            // removed, and the loop stops right after it. AcceptChanges then
                            // commits the table's pending changes.
                            foreach (DataRow aRow in alotUserTable.Rows)
                            {
                                if (DbValueConvert.ToString(aRow["USER_ID"], "") == LoginUserInfo.Current.UserId)
                                {
                                    alotUserTable.Rows.Remove(aRow);
                                    alotUserTable.AcceptChanges();
                                    break;
                                }
                            }
                        }
                        dgUserList.ItemsSource = alotUserTable.DefaultView;
                        // Selecting the first user lets dgUserList_SelectionChanged fill
                        // _selectedUserRow. An empty list leaves it null, so submit will warn.
                        if (alotUserTable.Rows.Count > 0)
                        {
                            dgUserList.SelectedIndex = 0;
                        }
                    }
                },
                delegate(System.Exception ex)
                {
                    base.ShowWarning(ex.Message, "", MessageBoxButton.OK);
                    this.Close();
                }
            );
        }


        // 获取接下来将要执行的流程节点
        private void GetRoutingNodeRow()
        {
            string instId = DbValueConvert.ToString(_instRow["INST_ID"], "");
            // Forward asks for the next node, Assign for the current one and Backward for the
            // previous one. OverstepBackward and any unlisted mode keep whatever row ShowForm
            // received.
            switch (_operType)
            {
                case FlowRoutingMode.Forward:
                    _routingNodeRow = GetInstanceNextNode(instId);
                    break;
                case FlowRoutingMode.Assign:
                    _routingNodeRow = GetInstanceCurrentNode(instId);
                    break;
                case FlowRoutingMode.Backward:
                    _routingNodeRow = GetInstanceBackNode(instId);
                    break;
                case FlowRoutingMode.OverstepBackward:
                    break;
            }
            if (_routingNodeRow != null)
            {
                lblNextNode2.Text = DbValueConvert.ToString(_routingNodeRow["NODE_NAME"], "");
            }
            else
            {
                // A null node is shown as the end of the flow. In that case btnSubmitClick accepts
                // without a receiver.
                lblNextNode2.Text = "<流程结束>";
            }
        }

        private void dgUserList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the selection also clears the label and the stored row, so a stale user
            // cannot be submitted.
            if (dgUserList.SelectedDataRow == null)
            {
                lblTaskReceiver2.Text = String.Empty;
                _selectedUserRow = null;
            }
            else
            {
                _selectedUserRow = dgUserList.SelectedDataRow;
                lblTaskReceiver2.Text = DbValueConvert.ToString(_selectedUserRow["USER_NAME"], "");
            }
        }


        #region 常用语按钮
        private void btnSelTemplate_Click(object sender, RoutedEventArgs e)
        {
            // 加载常用语，如果已加载过无需再加载
            if (cmTemplateItems.Tag == null)
            {
                // The statements are keyed by the instance's business id and its current node, not
                // by the routing target.
                int busiId = DbValueConvert.ToInt32(_instRow["BUSI_ID"], 0);
                int nodeId = DbValueConvert.ToInt32(_instRow["CURR_NODE_ID"], 0);
                AuditInputer.LoadStatementItems(busiId, nodeId, String.Empty,
                    cmTemplateItems, StatementItem_Click);
            }

            // 显示菜单
            cmTemplateItems.Tag = btnSelTemplate;
            cmTemplateItems.IsOpen = true;
        }

        private void btnEditTemplate_Click(object sender, RoutedEventArgs e)
        {
            int busiId = DbValueConvert.ToInt32(_instRow["BUSI_ID"], 0);
            int nodeId = DbValueConvert.ToInt32(_instRow["CURR_NODE_ID"], 0);
            AuditInputer_Edit aFrm = new AuditInputer_Edit(busiId, nodeId);
            // The menu is reloaded only when the edit dialog returns true.
            if (aFrm.ShowDialog() == true)
            {
                AuditInputer.LoadStatementItems(busiId, nodeId, String.Empty,
                    cmTemplateItems, StatementItem_Click);
            }
        }

        private void StatementItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem clickMenuItem = sender as MenuItem;
            // The menu item's Tag holds the statement text. Choosing an item replaces the remark
            // rather than appending to it.
            edtRemerk.Text = DbValueConvert.ToString(clickMenuItem.Tag);
        }
        #endregion

        /// <summary>
        /// The checks run in order: a receiver must be chosen, the receiver may not be the current
        /// user in Assign mode, and a remark is required when the node's REMARK_TYPE is 1. The
        /// second check repeats the filter in PageLoaded, because the user list is built outside
        /// this method.
        /// </summary>
        protected override void btnSubmitClick()
        {
            if (_routingNodeRow != null)
            {
                if (_selectedUserRow == null)
                {
                    ShowWarning("请先选择任务接收人！", String.Empty, MessageBoxButton.OK);
                    return;
                }
                if (_operType == FlowRoutingMode.Assign 
                    && DbValueConvert.ToString(_selectedUserRow["USER_ID"], "") == LoginUserInfo.Current.UserId)
                {
                    ShowWarning("接收人不可选择自己，请重新选择！", String.Empty, MessageBoxButton.OK);
                    return;
                }
                if (DbValueConvert.ToInt32(_routingNodeRow["REMARK_TYPE"], 0) == 1 && String.IsNullOrWhiteSpace(edtRemerk.Text))
                {
                    ShowWarning("意见必须输入，请先输入！", String.Empty, MessageBoxButton.OK);
                    return;
                }
            }
            this.DialogResult = true;
        }



        #region BPM接口

        /// <summary>
        /// Each BPM helper below returns the first row of the service result, or null when the
        /// result is null or empty.
        /// </summary>
        internal static DataRow GetInstanceNextNode(string instId)
        {
            TelleraDataTable table = WorkflowEngineService.GetInstanceNextNode(instId);
            if (table == null || table.Rows.Count == 0)
            {
                return null;
            }
            return table.Rows[0];
        }

        internal static DataRow GetInstanceCurrentNode(string instId)
        {
            TelleraDataTable table = WorkflowEngineService.GetInstanceCurrentNode(instId);
            if (table == null || table.Rows.Count == 0)
            {
                return null;
            }
            return table.Rows[0];
        }

        internal static DataRow GetInstanceBackNode(string instId)
        {
            TelleraDataTable table = WorkflowEngineService.GetInstanceBackNode(instId);
            if (table == null || table.Rows.Count == 0)
            {
                return null;
            }
            return table.Rows[0];
        }

        /// <summary>
        /// The table is returned whole. Null stays null and an empty table is returned as it is.
        /// </summary>
        internal static DataTable GetInstancePassNodes(string instId)
        {
            TelleraDataTable table = WorkflowEngineService.GetInstancePassNodes(instId);
            if (table == null)
            {
                return null;
            }
            return table;
        }

        #endregion
    }
}
