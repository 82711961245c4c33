/*
 * Shows the task rows of one workflow instance and builds the change sets that create, route and
 * cancel that instance. Task rows are held in TaskDataTable, which QueryTaskList loads from the
 * service or CreateTaskList starts empty. CreateFlow adds insert nodes for a new instance row and
 * its first task to the caller's list. RouteTask and CancelFlow first let the business form add
 * its own nodes and parameters, or set Cancel to stop. They then append task and instance update
 * nodes and send everything in a single WorkflowEngineService call, rejecting the row edits and
 * rethrowing if that call fails.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using Dorsavo.Controls;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.Common;
using Dorsavo.Query;
using System.ComponentModel;
using Dorsavo.Utils;
using Dorsavo.AppService;
using System.Data;

namespace Dorsavo.Windows
{
    public partial class FlowTaskList : PageBase
    {
        /// <summary>
        /// Null until QueryTaskList completes or CreateTaskList runs. RouteTask and CancelFlow both
        /// iterate it, so one of those must have run first.
        /// </summary>
        internal TelleraDataTable TaskDataTable;

        protected internal FlowTaskList()
        {
            InitializeComponent();
        }

        #region 初始化与界面联动


        private void dgTaskList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DataRow currentRow = dgTaskList.SelectedDataRow;
            if (currentRow != null)
            {
                edtTaskRemark.Text = DbValueConvert.ToString(currentRow["DEAL_REMARK"], "");
            }
            else
            {
                edtTaskRemark.Text = String.Empty;
            }
        }

        public void QueryTaskList(string instId)
        {
            // The service call runs in the DoWork delegate. The completed delegate treats the
            // result as a TelleraDataTable and sets the same name, TASK_ID key and ignored column
            // that CreateTaskList uses.
            ShowWaitPromptAsync("",
                delegate(DoWorkEventArgs ee)
                {
                    ee.Result = WorkflowEngineService.GetInstanceTaskList(instId);
                },
                delegate(RunWorkerCompletedEventArgs ee)
                {
                    TaskDataTable = ee.Result as TelleraDataTable;
                    TaskDataTable.TableName = "WF_TASK_LIST";
                    TaskDataTable.PrimaryKey = new DataColumn[] { TaskDataTable.Columns["TASK_ID"] };
                    TaskDataTable.IgnoreColumns = new string[] { "TASK_STATE_NAME" };
                    dgTaskList.ItemsSource = TaskDataTable.DefaultView;
                }
                );
        }

        /// <summary>
        /// The instance row comes from NewRow but is not added to _instDataTable here; it is
        /// returned to the caller. For an instance id X, the first task becomes X_001 with parent
        /// X_000.
        /// </summary>
        public DataRow CreateFlow(FlowMainPage mainForm, BusiOperateEventArgs args, string busiName,
            List<QueryNode> nodes, ParameterCollection parameters)
        {
            DataRow newInstRow = mainForm._instDataTable.NewRow();
            newInstRow["_ISSELECTED"] = false;
            newInstRow["INST_ID"] = args.InstId;
            newInstRow["CREATE_TIME"] = DbUtils.GetServerDateTime();
            newInstRow["WF_ID"] = mainForm.WorkflowId;
            newInstRow["ENT_CODE"] = LoginUserInfo.Current.EntCode;
            newInstRow["CREATE_USER_ID"] = LoginUserInfo.Current.UserId;
            newInstRow["CREATE_USER_NAME"] = LoginUserInfo.Current.UserName;

            newInstRow["CURR_NODE_ID"] = mainForm.NodeId;
            newInstRow["CURR_NODE_NAME"] = mainForm.NodeName;
            newInstRow["CURR_USER_ID"] = LoginUserInfo.Current.UserId;
            newInstRow["CURR_ENTITY_STATE"] = args.EntityState;
            newInstRow["CURR_STATE_DESC"] = args.EntityStateDesc;

            newInstRow["ENTITY_ID"] = args.EntityId;
            newInstRow["BUSI_ID"] = args.BusiId;
            newInstRow["BUSI_NAME"] = busiName;
            newInstRow["INST_STATE"] = (int)FlowInstanceStatus.Runing;  // 流程状态
            newInstRow["CURR_DEALREMARK"] = "";
            // A new 32-character hex GUID without hyphens. RouteTask later reads it from this
            // column and sends it to FlowRoute.
            newInstRow["CURR_TIMESTAMP"] = Guid.NewGuid().ToString("N");

            // The instance insert node is built with the _ISSELECTED and PARENT_TASK_STATE column
            // names passed as well.
            QueryNode node = mainForm._instDataTable.GetInsertNodeByValue(newInstRow, "_ISSELECTED", "PARENT_TASK_STATE");
            nodes.Add(node);
            // The task table is replaced with an empty one, so the step numbering in AddNewTask
            // restarts at 1.
            CreateTaskList();
            string parentTaskId = args.InstId + "_000";
            AddNewTask(mainForm, args.InstId, parentTaskId, nodes, parameters, null, null);
            return newInstRow;
        }

        /// <summary>
        /// Starts the empty task table of a new instance, set up as QueryTaskList sets up a loaded one.
        /// </summary>
        private void CreateTaskList()
        {
            TaskDataTable = new TelleraDataTable("WF_TASK_LIST");
            TaskDataTable.Columns.Add("TASK_ID", typeof(string));
            TaskDataTable.Columns.Add("CREATE_TIME", typeof(DateTime));
            TaskDataTable.Columns.Add("INST_ID", typeof(string));
            TaskDataTable.Columns.Add("STEP_NUMBER", typeof(int));
            TaskDataTable.Columns.Add("NODE_ID", typeof(int));
            TaskDataTable.Columns.Add("NODE_NAME", typeof(string));
            TaskDataTable.Columns.Add("PARENT_TASK_ID", typeof(string));
            TaskDataTable.Columns.Add("TASK_STATE", typeof(int));
            TaskDataTable.Columns.Add("TASK_STATE_NAME", typeof(string));
            TaskDataTable.Columns.Add("DEAL_USER_ID", typeof(string));
            TaskDataTable.Columns.Add("DEAL_USER_NAME", typeof(string));
            TaskDataTable.Columns.Add("DEAL_REMARK", typeof(string));
            TaskDataTable.Columns.Add("END_TIME", typeof(DateTime));
            TaskDataTable.PrimaryKey = new DataColumn[] { TaskDataTable.Columns["TASK_ID"] };
            TaskDataTable.IgnoreColumns = new string[] { "TASK_STATE_NAME" };
            dgTaskList.ItemsSource = TaskDataTable.DefaultView;
        }

        /// <summary>
        /// Adds one running task and its insert node. The step number is one above the current
        /// maximum, and the id is the instance id, an underscore and the step padded to three
        /// digits. For example, with a maximum step of 2 on instance X, the new task is step 3 with
        /// id X_003. The node and user fall back to the main page's node and the logged-in user
        /// when their rows are null.
        /// </summary>
        private void AddNewTask(FlowMainPage mainForm, string instId, string taskId, List<QueryNode> nodes, ParameterCollection parameters,
            DataRow routingRow, DataRow dealUserRow)
        {
            // Max gives int.MinValue on an empty table, so the first task gets step 1.
            int maxStepNo = DbValueConvert.ToInt32(MathUtils.Max(TaskDataTable, "STEP_NUMBER"), 0) + 1;
            // This guard clamps the step number to 1 whenever the computed value is below 1.
            if (maxStepNo < 1)
            {
                maxStepNo = 1;
            }

            DataRow newTaskRow = TaskDataTable.NewRow();
            // The "000" format pads to at least three digits, so step 1000 gives X_1000.
            newTaskRow["TASK_ID"] = String.Join("_", new string[] { instId, maxStepNo.ToString("000") });
            newTaskRow["CREATE_TIME"] = DbUtils.GetServerDateTime();
            newTaskRow["INST_ID"] = instId;
            newTaskRow["STEP_NUMBER"] = maxStepNo;
            if (routingRow != null)
            {
                newTaskRow["NODE_ID"] = routingRow["NODE_ID"];
                newTaskRow["NODE_NAME"] = routingRow["NODE_NAME"];
            }
            else
            {
                newTaskRow["NODE_ID"] = mainForm.NodeId;
                newTaskRow["NODE_NAME"] = mainForm.NodeName;
            }
            newTaskRow["PARENT_TASK_ID"] = taskId;
            newTaskRow["TASK_STATE"] = (int)FlowTaskStatus.Runing;
            if (dealUserRow != null)
            {
                newTaskRow["DEAL_USER_ID"] = dealUserRow["USER_ID"];
                newTaskRow["DEAL_USER_NAME"] = dealUserRow["USER_NAME"];
            }
            else
            {
                newTaskRow["DEAL_USER_ID"] = LoginUserInfo.Current.UserId;
                newTaskRow["DEAL_USER_NAME"] = LoginUserInfo.Current.UserName;
            }
            newTaskRow["DEAL_REMARK"] = String.Empty;
            TaskDataTable.Rows.Add(newTaskRow);

            QueryNode node = TaskDataTable.GetInsertNodeByValue(newTaskRow);
            nodes.Add(node);
        }


        /// <summary>
        /// Routing or completion moves the instance and its tasks. If the business form sets
        /// Cancel, nothing has been changed yet. In the non-complete branch, routingRow and
        /// dealUserRow are read directly, so both must be non-null.
        /// </summary>
        public void RouteTask(FlowMainPage mainForm, DataRow instRow, IFlowPageIntf busiForm,
            FlowTaskStatus completeStatus, FlowRoutingEventArgs routingArgs, DataRow routingRow, DataRow dealUserRow, string dealRemark)
        {
            List<QueryNode> nodes = new List<QueryNode>();
            ParameterCollection parameters = new ParameterCollection();
            if (routingArgs.RoutingMode != FlowRoutingMode.Complete)
            {
                busiForm.FlowRouting(routingArgs, nodes, parameters);
            }
            else
            {
                busiForm.FlowCompleting(routingArgs, nodes, parameters);
            }
            if (routingArgs.Cancel)
            {
                return;
            }

            string instId = DbValueConvert.ToString(instRow["INST_ID"], "");
            string parentTaskId = String.Empty;
            DateTime serverTime = DbUtils.GetServerDateTime();
            // Every running task is closed with completeStatus. If several are running,
            // parentTaskId ends as the last one in table order. If none is running, it stays
            // empty.
            foreach (DataRow aRow in TaskDataTable.Rows)
            {
                if (DbValueConvert.ToInt32(aRow["TASK_STATE"], 0) == (int)FlowTaskStatus.Runing)
                {
                    parentTaskId = DbValueConvert.ToString(aRow["TASK_ID"], "");
                    aRow["TASK_STATE"] = completeStatus;
                    aRow["DEAL_REMARK"] = dealRemark;
                    aRow["END_TIME"] = serverTime;
                    QueryNode aNode = TaskDataTable.GetUpdateNodeByValue(aRow, true);
                    nodes.Add(aNode);
                }
            }

            if (routingArgs.RoutingMode == FlowRoutingMode.Complete)
            {
                instRow["INST_STATE"] = FlowInstanceStatus.Complete;
                instRow["END_TIME"] = serverTime;
            }
            else
            {
                AddNewTask(mainForm, instId, parentTaskId, nodes, parameters, routingRow, dealUserRow);
                instRow["CURR_NODE_ID"] = routingRow["NODE_ID"];
                instRow["CURR_NODE_NAME"] = routingRow["NODE_NAME"];
                instRow["CURR_USER_ID"] = dealUserRow["USER_ID"];
            }
            instRow["CURR_ENTITY_STATE"] = routingArgs.EntityState;
            instRow["CURR_STATE_DESC"] = routingArgs.EntityStateDesc;
            instRow["CURR_DEALREMARK"] = dealRemark;
            // The instance update node is built from the edited instRow with _ISSELECTED passed as
            // an extra column name. It is appended last, after any nodes the business form and the
            // task loop added.
            QueryNode instNode = instRow.Table.GetUpdateNodeByValue(instRow, true, "_ISSELECTED");
            nodes.Add(instNode);

            try
            {
                string timeStamp = DbValueConvert.ToString(instRow["CURR_TIMESTAMP"], "");
                // Only FlowRoute receives the instance timestamp and the target node id.
                // FlowComplete is sent the instance, business, node and entity ids with the
                // collected nodes.
                if (routingArgs.RoutingMode != FlowRoutingMode.Complete)
                {
                    WorkflowEngineService.FlowRoute(timeStamp, instId, routingArgs.BusiId, mainForm.NodeId,
                        DbValueConvert.ToInt32(routingRow["NODE_ID"], 0), routingArgs.EntityId,
                        routingArgs.RoutingMode, nodes, parameters);
                }
                else
                {
                    WorkflowEngineService.FlowComplete(instId, routingArgs.BusiId, mainForm.NodeId,
                        routingArgs.EntityId, nodes, parameters);
                }
            }
            catch
            {
                // RejectChanges returns both the instance row and the task table to their last
                // accepted state, which also drops a task row added by AddNewTask. The node list
                // is local, so nothing else needs undoing.
                instRow.RejectChanges();
                TaskDataTable.RejectChanges();
                throw;
            }
        }

        /// <summary>
        /// Cancels the instance. The business form runs first and may stop the cancel by setting
        /// Cancel. Every running task is then marked Cancel with a fixed remark and the server
        /// time, the instance is marked Cancel, and no new task is created.
        /// </summary>
        public void CancelFlow(FlowMainPage mainForm, DataRow instRow, IFlowPageIntf busiForm, FlowRoutingEventArgs routingArgs)
        {
            List<QueryNode> nodes = new List<QueryNode>();
            ParameterCollection parameters = new ParameterCollection();
            busiForm.FlowCancelling(routingArgs, nodes, parameters);
            if (routingArgs.Cancel)
            {
                return;
            }

            DateTime serverTime = DbUtils.GetServerDateTime();
            foreach (DataRow aRow in TaskDataTable.Rows)
            {
                if (DbValueConvert.ToInt32(aRow["TASK_STATE"], 0) == (int)FlowTaskStatus.Runing)
                {
                    aRow["TASK_STATE"] = (int)FlowTaskStatus.Cancel;
                    aRow["DEAL_REMARK"] = "作废";
                    aRow["END_TIME"] = serverTime;
                    QueryNode aNode = TaskDataTable.GetUpdateNodeByValue(aRow, true);
                    nodes.Add(aNode);
                }
            }
            instRow["INST_STATE"] = (int)FlowInstanceStatus.Cancel;
            instRow["END_TIME"] = serverTime;

            instRow["CURR_ENTITY_STATE"] = routingArgs.EntityState;
            instRow["CURR_STATE_DESC"] = routingArgs.EntityStateDesc;
            QueryNode instNode = instRow.Table.GetUpdateNodeByValue(instRow, true, "_ISSELECTED");
            nodes.Add(instNode);

            // If FlowCancel throws, the edits are rejected and the exception is rethrown, as in
            // RouteTask.
            try
            {
                string instId = DbValueConvert.ToString(instRow["INST_ID"], "");
                WorkflowEngineService.FlowCancel(instId, routingArgs.BusiId, mainForm.NodeId,
                        routingArgs.EntityId, nodes, parameters);
            }
            catch
            {
                instRow.RejectChanges();
                TaskDataTable.RejectChanges();
                throw;
            }
        }


        #endregion

    }
}
