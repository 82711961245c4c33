/*
 * Hosts a page for designing workflows: it lists workflows per system, each workflow's business
 * flows, and each business flow's nodes, and it saves edits to all three tables together. A system
 * choice reloads the workflow table, a workflow choice reloads the business flows, and a business
 * flow choice loads the node table into both the node grid and the flow diagram. Each loaded
 * table's ColumnChanged handler sets IsDataModified, and every reload path checks that flag before
 * it discards anything. Administrators edit node definitions and can rebuild node menus. Other
 * users edit per-enterprise node settings and can open a user list for a node.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Dorsavo.Windows;
using Dorsavo.Common;
using Dorsavo.AppService;
using Dorsavo.Query;
using Dorsavo.DataSource;
using Dorsavo.DataEntity;
using Dorsavo.DynamicExprs;

namespace Dorsavo.Platform.FlowMng
{
    /// <summary>
    /// 流程设计
    /// </summary>
    public partial class Tellera301 : PageBase
    {
        #region 成员变量
        /// <summary>
        /// Read once on load from the page context. When true, the rule buttons and columns are
        /// hidden and the diagram is loaded with rules hidden.
        /// </summary>
        private bool _isHideRule = false;
        /// <summary>
        /// Workflows of the selected system, keyed by WF_ID. Replaced on each refresh and saved
        /// first among the three tables.
        /// </summary>
        private TelleraDataTable _workTable;
        /// <summary>
        /// Workflow row whose details are shown. Compared by reference in
        /// dgWorkflow_SelectionChanged so that reselecting the same row does not reload it, and
        /// cleared by btnCancel_Click to force a reload.
        /// </summary>
        private DataRowView _currWFRow;
        /// <summary>
        /// Business flows of the current workflow, keyed by BUSI_ID.
        /// </summary>
        private TelleraDataTable _busiTable;
        /// <summary>
        /// Nodes of the selected business flow. The table name and key depend on whether the user
        /// is an administrator, and the diagram is rebuilt from it.
        /// </summary>
        private TelleraDataTable _nodeTable;
        /// <summary>
        /// Last system row the user kept. It is restored into the combo box when the user declines
        /// to discard edits.
        /// </summary>
        private object _prevSysRow;
        #endregion
        
        public Tellera301()
        {
            InitializeComponent();
            // Collapses the optional sections before loading; later loads show them only when
            // there is more than one entry to choose from.
            SelfInit();
        }
        #region 窗体事件
        private void SelfInit()
        {
            // Zero heights and widths together with Collapsed hide each section and give its space
            // to the remaining grids.
            cdSystem.Height = new GridLength(0);
            grdSystem.Visibility = System.Windows.Visibility.Collapsed;
            cdFlowList.Width = new GridLength(0);
            pnlFlowList.Visibility = System.Windows.Visibility.Collapsed;
            cdBusiFlow.Height = new GridLength(0);
            dgBusiFlow.Visibility = System.Windows.Visibility.Collapsed;
        }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            // A missing or unconvertible context value falls back to false, so rules are shown by
            // default.
            _isHideRule = DbValueConvert.ToBoolean(TelleraContext["IsHideRule"], false);
            if (_isHideRule)
            {
                btnSelRule.Visibility = System.Windows.Visibility.Collapsed;
                btnClearRule.Visibility = System.Windows.Visibility.Collapsed;
                sepRule.Visibility = System.Windows.Visibility.Collapsed;
                colNodeExprName.Visibility = System.Windows.Visibility.Collapsed;
                colNodeREMARK_TYPE.Visibility = System.Windows.Visibility.Collapsed;
            }
            // Resizing redraws the diagram from the current node table, and a click on a diagram
            // node selects the matching grid row.
            flowTraceSource.SizeChanged += new SizeChangedEventHandler(FlowTraceSource_SizeChanged);
            flowTraceSource.NodeSelectChanged += new EventHandler(FlowTraceSource_NodeSelectChanged);
            //权限设计
            if (LoginUserInfo.Current.IsAdmin == true)
            {
                // Administrators get the node tag button, unless rules are hidden, and the
                // NODE_TAG column. The node right button is for non-administrators only.
                sepRule.Visibility = _isHideRule ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
                btnSetNodeTag.Visibility = _isHideRule ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
                colNODE_TAG.Visibility = System.Windows.Visibility.Visible;
                sepNodeTag.Visibility = System.Windows.Visibility.Collapsed;
                btnSetNodeRight.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                sepRule.Visibility = System.Windows.Visibility.Collapsed;
                btnSetNodeTag.Visibility = System.Windows.Visibility.Collapsed;
                sepNodeTag.Visibility = _isHideRule ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
                btnSetNodeRight.Visibility = System.Windows.Visibility.Visible;
                colNODE_TAG.Visibility = System.Windows.Visibility.Collapsed;
            }

            // Maps REMARK_TYPE values 0 and 1 to their display texts in the node grid column.
            colNodeREMARK_TYPE.ItemsSource = new List<Utils.TextValueItem<Int32>>
            {
                { new Utils.TextValueItem<int>("可不写", 0) },
                { new Utils.TextValueItem<int>("必须写", 1) }
            };

            //绑定系统表
            QueryNode sql;
            var sysId = DbValueConvert.ToInt32(TelleraContext["SYS_ID"], 0);
            // Administrators, or users without a SYS_ID in context (value 0), see every system
            // that has at least one workflow. Other users see only their context system.
            if (LoginUserInfo.Current.IsAdmin || sysId == 0)
            {
                var s1 = OQL.Select(true, OQL.Property("SYS_ID")).From("WF_WORKFLOW");
                sql = OQL.Select(OQL.AllProperty("SYS_SYSTEM")).From("SYS_SYSTEM")
                    .Where(OQL.Property("SYS_ID").In(s1));
            }
            else
            {
                sql = OQL.Select(OQL.AllProperty("SYS_SYSTEM")).From("SYS_SYSTEM")
                    .Where(OQL.Property("SYS_ID") == OQL.Constant(sysId));
            }
            // The system list is then filtered by the user's rights on SYS_ID, so the combo box
            // may end up with fewer rows than the query returned.
            var sysTable = QueryService.DataQueryByRight(
                1, LoginUserInfo.Current.UserId,
                1, "SYS_ID", sql, "SYS_ID");
            // The system selector stays hidden for non-administrators with a single system,
            // because there is nothing to choose.
            if (LoginUserInfo.Current.IsAdmin || sysTable.Rows.Count > 1)
            {
                cdSystem.Height = GridLength.Auto;
                grdSystem.Visibility = Visibility.Visible;
            }
            cmbSystem.ItemsSource = sysTable.DefaultView;
            if (sysTable.Rows.Count > 0)
            {
                // Selecting the first row raises cmbSystem_SelectionChanged, which performs the
                // first workflow load. An empty result leaves the page without workflows.
                cmbSystem.SelectedIndex = 0;
            }
        }

        private void FlowTraceSource_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Before a business flow is chosen there is no node table, so there is nothing to
            // draw.
            if (_nodeTable != null)
            {
                flowTraceSource.LoadFlowData(_nodeTable, _isHideRule);
            }
        }

        private void FlowTraceSource_NodeSelectChanged(object sender, EventArgs e)
        {
            // The diagram passes the selected node row as sender, so the same object can be
            // selected and scrolled to in the node grid.
            if (sender == null) return;
            dgNodeDefine.SelectedItem = sender;
            dgNodeDefine.ScrollIntoView(sender, dgNodeDefine.CurrentColumn);
        }
        #endregion

        #region 工具按钮事件
        private void cmbSystem_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null sender tells btnRefresh_Click that the call came from the combo box. That
            // case may revert the selection and is the only one that rebuilds node menus.
            btnRefresh_Click(null, e);
        }

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            // Unsaved edits must be confirmed before the workflow table is replaced, because
            // reloading drops them.
            if (IsDataModified == true)
            {
                var result = ShowWarning("当前已有内容修改，确定放弃修改吗？", "", MessageBoxButton.YesNo);
                if (result == MessageBoxResult.No)
                {
                    if (sender == null)
                    {
                        // The handler is detached while the old row is put back, so restoring the
                        // selection does not raise this refresh again and ask the question a
                        // second time.
                        cmbSystem.SelectionChanged -= cmbSystem_SelectionChanged;
                        cmbSystem.SelectedItem = _prevSysRow;
                        cmbSystem.SelectionChanged += cmbSystem_SelectionChanged;
                    }
                    return;
                }
                IsDataModified = false;
            }
            // Remembered only after the discard check passes, so a declined change keeps pointing
            // at the system still shown.
            _prevSysRow = cmbSystem.SelectedItem;
            var sysId = DbValueConvert.ToInt32(cmbSystem.SelectedValue, 0);
            ShowWaitPrompt(string.Empty, () =>
            {
                QueryNode sql = OQL.Select(OQL.AllProperty("WF_WORKFLOW")).From(
                        "WF_WORKFLOW").Where(OQL.Property("SYS_ID") == OQL.Constant(sysId));
                // The table name and WF_ID key are set so the later save can address WF_WORKFLOW
                // rows.
                _workTable = QueryService.ExecuteSelect(sql);
                _workTable.TableName = "WF_WORKFLOW";
                _workTable.PrimaryKey = new DataColumn[] { _workTable.Columns["WF_ID"] };
                //增加菜单
                if (sender == null && LoginUserInfo.Current.IsAdmin == true)
                {
                    // Menus are rebuilt only for workflows flagged HAS_SUB_MENU, each from a fresh
                    // query of that workflow's nodes.
                    foreach (DataRow wRow in _workTable.Rows)
                    {
                        if (DbValueConvert.ToBoolean(wRow["HAS_SUB_MENU"], false) == true)
                        {
                            sql = OQL.Select("A.IS_ENABLED", "A.MENU_ID", "A.NODE_NAME", "A.WF_ID", "A.NODE_ID").From("WF_NODEDEFINE", "A")
                                    .Where(OQL.Property("A.WF_ID") == OQL.Constant(wRow["WF_ID"]));
                            var nodeTable = QueryService.ExecuteSelect(sql);
                            CreateNodeMenus(wRow, nodeTable);
                        }
                    }
                }
                // Subscribed after the menu rebuild and before binding, so only user edits to the
                // new table raise the modified flag.
                _workTable.ColumnChanged += WorkTable_ColumnChanged;
                dgWorkflow.ItemsSource = _workTable.DefaultView;

                // With no workflows, the description, detail grids and diagram are cleared so that
                // nothing from the previous system remains.
                if (_workTable.Rows.Count == 0)
                {
                    edtWorkflowDesc.Text = string.Empty;
                    dgBusiFlow.ItemsSource = null;
                    dgNodeDefine.ItemsSource = null;
                    flowTraceSource.Reset();
                    return;
                }
                // Administrators always get the 280-wide list. Other users get it once a system
                // has more than one workflow, and it is not reset if it is already shown.
                if (LoginUserInfo.Current.IsAdmin == true || (_workTable.Rows.Count > 1 && pnlFlowList.Visibility == System.Windows.Visibility.Collapsed))
                {
                    cdFlowList.Width = new GridLength(280);
                    pnlFlowList.Visibility = Visibility.Visible;
                }
                //取消内容修改后会重新触发本代码
                dgWorkflow.SelectedIndex = 0;
            });
        }

        private void WorkTable_ColumnChanged(object sender, DataColumnChangeEventArgs e)
        {
            // Only IS_ENABLED and WF_DESC count as edits. Changes to other columns do not set the
            // modified flag.
            if (e.Column == _workTable.Columns["IS_ENABLED"] || 
                e.Column == _workTable.Columns["WF_DESC"])
            {
                if (e.Column == _workTable.Columns["IS_ENABLED"])
                {
                    // A disabled workflow makes its business and node grids and the diagram
                    // read-only at once.
                    SetControlEnabled((bool)e.ProposedValue);
                }
                IsDataModified = true;
            }
        }

        /// <summary>
        /// 创建节点菜单：管理员点击查询和保存时执行，普通用户由模块设计器配置
        /// </summary>
        private void CreateNodeMenus(DataRow workRow, TelleraDataTable nodeTable)
        {
            // Looks up the workflow's own menu entry with MENU_TYPE 2. Without it the node menus
            // have no parent, so a design error is raised.
            QueryNode sql = OQL.Select("MENU_SITE", "URL_ADDRESS", "HAS_SUB_MENU").From("SYS_MENUS")
                    .Where(OQL.Property("MENU_ID") == OQL.Constant(workRow["MENU_ID"]) & OQL.Property("MENU_TYPE") == OQL.Constant(2));
            var mDt = QueryService.ExecuteSelect(sql);
            if(mDt.Rows.Count == 0)
            {
                throw new DesignException(string.Format("设计时错误：流程“{0}”对应菜单项不存在！", workRow["WF_NAME"]));
            }
            var parentSite = DbValueConvert.ToString(mDt.Rows[0]["MENU_SITE"], "");
            var urlAddress = DbValueConvert.ToString(mDt.Rows[0]["URL_ADDRESS"], "");
            //独立选单有可能没有独立的主菜单，需要创建
            if (string.IsNullOrWhiteSpace(urlAddress))
            {
                urlAddress = string.Format(FlowMainPage.MAIN_URLADDRESS, workRow["WF_ID"]);
                sql = OQL.Update("SYS_MENUS", new SetItem("URL_ADDRESS", OQL.Constant(urlAddress)))
                        .Where(OQL.Property("MENU_ID") == OQL.Constant(workRow["MENU_ID"]));
                QueryService.ExecuteNonQuery(sql);
            }
            var sqlList = new List<QueryNode>();
            var nodeIdList = new List<int>();
            //删除原节点菜单：如果流程定义删除了，需要同时删除菜单
            nodeIdList.Add(0);//先加入一个id值，如果后面为空，不影响SQL的生成
            // Collects every node that has a MENU_ID, enabled or not, so their old menus are
            // deleted. Nodes now disabled therefore lose their menu.
            foreach (DataRow nRow in nodeTable.Rows)
            {
                var id = DbValueConvert.ToInt32(nRow["MENU_ID"], 0);
                if (id > 0) nodeIdList.Add(id);
            }
            var delSql = OQL.Delete("SYS_MENUS")
                .Where(OQL.Property("MENU_ID").In(nodeIdList.ToArray()));
            sqlList.Add(delSql);
            //创建节点菜单
            var hasSubMenu = DbValueConvert.ToBoolean(mDt.Rows[0]["HAS_SUB_MENU"], false);
            // Without the parent's HAS_SUB_MENU flag the batch only deletes, so existing node
            // menus are removed and none are recreated.
            if (hasSubMenu)
            {
                var childIndex = 0;
                foreach (DataRow nRow in nodeTable.Rows)
                {
                    //启用和绑定需要写菜单
                    if (DbValueConvert.ToBoolean(nRow["IS_ENABLED"], false) == true
                        && DbValueConvert.ToInt32(nRow["MENU_ID"], 0) > 0) 
                    {
                        // Each created menu's site is the parent site plus one character whose
                        // code is 44 plus the count of menus already created here: the first gets
                        // code 44, the second 45, and so on.
                        var menuSite = parentSite + ((char)(44 + childIndex));
                        childIndex++;
                        urlAddress = string.Format(FlowMainPage.NODE_URLADDRESS, nRow["WF_ID"], nRow["NODE_ID"]);
                        // Node menus are inserted with MENU_TYPE 3, an empty DLL name and a URL
                        // built from FlowMainPage.NODE_URLADDRESS with WF_ID and NODE_ID.
                        var iSql = OQL.Insert("SYS_MENUS", "SYS_ID", "MENU_ID", "MENU_SITE", "MENU_NAME", "DLL_NAME", "URL_ADDRESS", "MENU_TYPE")
                                .Values(OQL.Constant(workRow["SYS_ID"]), OQL.Constant(nRow["MENU_ID"]), OQL.Constant(menuSite), OQL.Constant(nRow["NODE_NAME"]),
                                    OQL.Constant(""), OQL.Constant(urlAddress), OQL.Constant(3));
                        // The delete and all inserts are sent together in one ExecuteNonQuery call
                        // after the list is complete.
                        sqlList.Add(iSql);
                    }
                }
            }
            //执行SQL
            QueryService.ExecuteNonQuery(sqlList);
        }
        #endregion

        #region 界面逻辑
        private void SetControlEnabled(bool isEnabled)
        {
            //有效的流程才可修改
            dgBusiFlow.IsReadOnly = !isEnabled;
            dgNodeDefine.IsReadOnly = !isEnabled; 
            // The diagram is disabled as a whole rather than made read-only.
            flowTraceSource.IsEnabled = isEnabled;
        }

        private void dgWorkflow_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //保存界面修改的描述内容
            if (_currWFRow != null &&
                DbValueConvert.ToString(_currWFRow["WF_DESC"], "") != edtWorkflowDesc.Text)
            {
                // The description box is not bound to the row, so its text is copied back here.
                // Writing it raises WorkTable_ColumnChanged, which sets the modified flag checked
                // next.
                _currWFRow["WF_DESC"] = edtWorkflowDesc.Text;
            }

            //检查内容是否有修改
            if (IsDataModified == true)
            {
                var result = ShowWarning("当前界面已有数据修改，是否保存！", "", MessageBoxButton.YesNo);
                if (result == MessageBoxResult.Yes)
                {
                    // Saving or cancelling happens before the new row is loaded, so pending edits
                    // are resolved against the tables of the old row.
                    btnSave_Click(null, null);
                }
                else
                {
                    btnCancel_Click(null, null);
                }
            }  
            if (dgWorkflow.SelectedItem == null) return;
            DataRowView cRow = dgWorkflow.SelectedItem as DataRowView;
            // btnCancel_Click clears _currWFRow before calling here, so a cancel always reloads
            // the selected row.
            if (_currWFRow == cRow) return;
            _currWFRow = cRow;
            // The modified flag is checked above before the box is refilled, so this copy does not
            // count as an edit.
            edtWorkflowDesc.Text = DbValueConvert.ToString(_currWFRow["WF_DESC"], "");
            //只有企业流程去设置短信提醒
            colBusiSmsAwake.Visibility = DbValueConvert.ToInt32(_currWFRow["SMS_TEMPLATEID"], 0) > 0 ? 
                Visibility.Visible : Visibility.Collapsed;
            // Applies the selected workflow's IS_ENABLED to the detail controls before its
            // business flows load.
            SetControlEnabled((bool)_currWFRow["IS_ENABLED"]);

            //查询详细数据
            ShowWaitPrompt(string.Empty, () =>
            {
                QueryNode sql = OQL.Select(OQL.AllProperty("WF_BUSIFLOW")).From(
                        "WF_BUSIFLOW").Where(OQL.Property("WF_ID") == OQL.Constant(_currWFRow["WF_ID"]));
                _busiTable = QueryService.ExecuteSelect(sql);
                _busiTable.TableName = "WF_BUSIFLOW";
                _busiTable.PrimaryKey = new DataColumn[] { _busiTable.Columns["BUSI_ID"] };
                dgBusiFlow.ItemsSource = _busiTable.DefaultView;
                _busiTable.ColumnChanged += BusiTable_ColumnChanged;

                // The business grid is shown at height 240 for administrators, or once a workflow
                // has several business flows. Later queries do not collapse it again.
                if (LoginUserInfo.Current.IsAdmin == true || (_busiTable.Rows.Count > 1 && dgBusiFlow.Visibility == System.Windows.Visibility.Collapsed))
                {
                    //在连续查询时不重置高度和显示状态
                    cdBusiFlow.Height = new GridLength(240);
                    dgBusiFlow.Visibility = Visibility.Visible;
                }

                if (_busiTable.Rows.Count > 0)
                {
                    // Choosing the first business flow raises dgBusiFlow_SelectionChanged, which
                    // loads its nodes. An empty result clears the node grid and diagram instead.
                    dgBusiFlow.SelectedIndex = 0;
                }
                else
                {
                    dgNodeDefine.ItemsSource = null;
                    flowTraceSource.Reset();
                }
            });
        }

        private void BusiTable_ColumnChanged(object sender, DataColumnChangeEventArgs e)
        {
            if (e.Column == _busiTable.Columns["IS_ENABLED"] ||
                e.Column == _busiTable.Columns["BUSI_DESC"])
            {
                // The last business flow may not be disabled. For example, with one row, unticking
                // IS_ENABLED shows a warning and sets the value back to true.
                if (e.Column == _busiTable.Columns["IS_ENABLED"] &&
                    (bool)e.ProposedValue == false && _busiTable.Rows.Count == 1)
                {
                    ShowWarning("只有一个流程业务时，必须为可用！", "", MessageBoxButton.OK);
                    // Setting the value back raises this handler again with true, and that nested
                    // call marks the page modified.
                    e.Row["IS_ENABLED"] = true;
                    return;
                }
                IsDataModified = true;
            }
        }

        private void dgBusiFlow_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var bRow = dgBusiFlow.SelectedItem as DataRowView;
            if (bRow == null) return;
            var busiId = DbValueConvert.ToInt32(bRow["BUSI_ID"], 0);
            // Nodes come from the workflow engine service for the user's enterprise and the chosen
            // BUSI_ID.
            _nodeTable = WorkflowEngineService.QueryBusiNodeTable(LoginUserInfo.Current.EntCode, busiId);
            if (LoginUserInfo.Current.IsAdmin)
            {
                // Administrators save the nodes as WF_NODEDEFINE keyed by WF_ID and NODE_ID. Only
                // EXPR_NAME is listed among the ignored columns.
                _nodeTable.TableName = "WF_NODEDEFINE";
                _nodeTable.SetPrimaryKey(new string[] { "WF_ID", "NODE_ID" });
                _nodeTable.IgnoreColumns = new string[] { "EXPR_NAME" };
            }
            else
            {
                // Other users save the nodes as WF_BUSINODE keyed by ENT_CODE, BUSI_ID and
                // NODE_ID. The node definition columns are listed as ignored, and remark type and
                // description are made read-only.
                _nodeTable.TableName = "WF_BUSINODE";
                _nodeTable.SetPrimaryKey(new string[] { "ENT_CODE", "BUSI_ID", "NODE_ID" });
                _nodeTable.IgnoreColumns = new string[] { "NODE_TYPE", "CAN_SETRULE", "NODE_NAME", "NODE_TAG", "NODE_DESC", "REMARK_TYPE", "EXPR_NAME" };
                colNodeREMARK_TYPE.IsReadOnly = true;
                colNODE_DESC.IsReadOnly = true;
            }
            _nodeTable.InsertAsUpdate = true;
            dgNodeDefine.ItemsSource = _nodeTable.DefaultView;
            flowTraceSource.LoadFlowData(_nodeTable, _isHideRule);
            // Subscribed after the diagram is loaded, so loading does not mark the page modified.
            _nodeTable.ColumnChanged += NodeTable_ColumnChanged;
        }

        private void NodeTable_ColumnChanged(object sender, DataColumnChangeEventArgs e)
        {
            if (e.Column == _nodeTable.Columns["IS_ENABLED"] ||
                e.Column == _nodeTable.Columns["REMARK_TYPE"] ||
                e.Column == _nodeTable.Columns["NODE_DESC"] ||
                e.Column == _nodeTable.Columns["RULE_ID"])
            {
                //必须选项不能再为无效
                if(e.Column == _nodeTable.Columns["IS_ENABLED"])
                {
                    // A node whose NODE_TYPE has bit 1 or bit 8 set must stay enabled. For
                    // example, type 9 has both and type 2 has neither, so only type 2 can be
                    // disabled.
                    var nodeType = DbValueConvert.ToInt32(e.Row["NODE_TYPE"], 0);
                    var isMust = ((nodeType & 1) == 1 || 
                        (nodeType & 8) == 8);
                    if ((bool)e.ProposedValue == false && isMust == true)
                    {
                        ShowWarning("当前节点在流程中必须为有效！", "", MessageBoxButton.OK);
                        // As with business flows, the reset raises this handler again with true,
                        // which marks the page modified.
                        e.Row["IS_ENABLED"] = true;
                        return;
                    }
                }
                IsDataModified = true;
            }
        }
        #endregion

        #region 切换数据
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // The flag is cleared first, so the reload below does not ask about saving again.
            IsDataModified = false;
            if (_workTable != null)
            {
                _workTable.RejectChanges();
                _currWFRow = null;
                // Reloading the selected workflow replaces the business and node tables with new
                // queries.
                dgWorkflow_SelectionChanged(null, null);
            }
            if (_busiTable != null)
            {
                _busiTable.RejectChanges();
            }
            if (_nodeTable != null)
            {
                _nodeTable.RejectChanges();
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            ShowWaitPrompt(string.Empty, () =>
            {
                // The handler is detached during the save, so a selection change raised by saving
                // or reloading does not prompt again or reload details. The finally block always
                // reattaches it.
                dgWorkflow.SelectionChanged -= dgWorkflow_SelectionChanged;
                try
                {
                    //组合数据提交到后台保存
                    if (LoginUserInfo.Current.IsAdmin == true && (bool)_currWFRow["HAS_SUB_MENU"] == true)
                    {
                        CreateNodeMenus(_currWFRow.Row, _nodeTable);
                    }
                    // The three tables are saved in order: workflows, business flows, then nodes.
                    DataTables.Clear();
                    DataTables.Add(_workTable);
                    DataTables.Add(_busiTable);
                    DataTables.Add(_nodeTable);
                    DataSaves(0, "", "", null);
                    // The diagram is redrawn after the save so it shows the saved node state.
                    flowTraceSource.LoadFlowData(_nodeTable, _isHideRule);
                    IsDataModified = false;
                }
                finally
                {
                    dgWorkflow.SelectionChanged += dgWorkflow_SelectionChanged;
                }
            });
        }
        #endregion

        #region 节点操作
        private void btnSelRule_Click(object sender, RoutedEventArgs e)
        {
            if (dgNodeDefine.SelectedItem == null) return;
            var nRow = dgNodeDefine.SelectedItem as DataRowView;
            // Nodes without CAN_SETRULE silently ignore the button.
            if (DbValueConvert.ToBoolean(nRow["CAN_SETRULE"], false) == false) return;

            var sysId = DbValueConvert.ToInt32(_currWFRow["SYS_ID"], 0);
            var exprId = DbValueConvert.ToString(nRow["RULE_ID"], "");
            var schemeCode = "WorkflowRoute";
            // Administrators use the shared WorkflowRoute scheme. Other users get a scheme
            // suffixed with their enterprise code.
            if (LoginUserInfo.Current.IsAdmin == false)
            {
                schemeCode += "_" + LoginUserInfo.Current.EntCode;
            }
            var nodeSites = new List<Utils.TextValueItem>();
            // Only enabled nodes are offered as route targets, shown by NODE_NAME with NODE_ID as
            // the value.
            foreach (DataRow dr in _nodeTable.Rows)
            {
                if (DbValueConvert.ToBoolean(dr["IS_ENABLED"], false) == false) continue;
                var item = new Utils.TextValueItem(DbValueConvert.ToString(dr["NODE_NAME"], ""), DbValueConvert.ToString(dr["NODE_ID"], ""));
                nodeSites.Add(item);
            }
            ExprListMain win = new ExprListMain("流程转发设置", true, sysId, "WorkflowNode", schemeCode, exprId);
            win.CustomResults = nodeSites;
            win.CustomName = "流程位置";
            win.ResultShowItems = new List<ResultTypes>() { ResultTypes.Custom, ResultTypes.ConstantValue };
            if (win.ShowDialog() == true)
            {
                // The chosen rule is written only when the dialog returns true. Writing RULE_ID
                // raises NodeTable_ColumnChanged and marks the page modified.
                nRow["RULE_ID"] = win.CurrExprId;
                nRow["EXPR_NAME"] = win.CurrExprName;
            }
        }

        private void btnClearRule_Click(object sender, RoutedEventArgs e)
        {
            if (dgNodeDefine.SelectedItem == null) return;
            var nRow = dgNodeDefine.SelectedItem as DataRowView;
            // Clearing writes empty strings to RULE_ID and EXPR_NAME, and the RULE_ID change
            // counts as an edit.
            nRow["RULE_ID"] = "";
            nRow["EXPR_NAME"] = "";
        }
        #endregion 

        #region 设置权限的二级菜单
        private void dgNodeDefine_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Button states are updated only for non-administrators, because administrators do not
            // see the node right button.
            if (LoginUserInfo.Current.IsAdmin || dgNodeDefine.SelectedItem == null) return;

            //节点的转发规则
            var nRow = dgNodeDefine.SelectedItem as DataRowView;
            var canRule = DbValueConvert.ToBoolean(nRow["CAN_SETRULE"], false);
            btnSelRule.IsEnabled = canRule;

            // A blank NODE_TAG disables the right button, because btnSetNodeRight_Click needs a
            // numeric tag.
            if (string.IsNullOrWhiteSpace(DbValueConvert.ToString(nRow["NODE_TAG"], "")))
            {
                btnSetNodeRight.IsEnabled = false;
            }
            else
            {
                btnSetNodeRight.IsEnabled = true;
            }
        }

        private void btnSetNodeTag_Click(object sender, RoutedEventArgs e)
        {
            if (dgNodeDefine.SelectedItem == null || btnSetNodeTag.IsEnabled == false) return;
            var rowView = dgNodeDefine.SelectedItem as DataRowView;
            // A missing or non-numeric tag leaves uidNo at 0, so the role dialog opens with no
            // role preselected.
            long.TryParse(DbValueConvert.ToString(rowView["NODE_TAG"], ""), out long uidNo);
            var sel = new SysRight.Tellera202_SelectRole(string.Empty, uidNo);
            sel.TelleraContext["CONFIG_VALUE"] = uidNo; 
            var rst = sel.ShowDialog();
            if (rst == true)
            {
                // Only a confirmed dialog updates NODE_TAG, and NODE_DESC is filled from the
                // dialog only when it was blank.
                rowView["NODE_TAG"] = sel.TelleraContext["CONFIG_VALUE"];
                if (string.IsNullOrWhiteSpace(DbValueConvert.ToString(rowView["NODE_DESC"], "")))
                {
                    rowView["NODE_DESC"] = sel.TelleraContext["CONFIG_DESC"];
                }
            }
        }
        private void btnSetNodeRight_Click(object sender, RoutedEventArgs e)
        {
            if (dgNodeDefine.SelectedItem == null || btnSetNodeRight.IsEnabled == false) return;

            var rowView = dgNodeDefine.SelectedItem as DataRowView;
            // Nothing opens when NODE_TAG does not parse as a number. Otherwise the user list
            // opens for that tag and the node's name.
            if (long.TryParse(DbValueConvert.ToString(rowView["NODE_TAG"], ""), out long uidNo))
            {
                var userWin = new Tellera301_SelRightUser(uidNo, DbValueConvert.ToString(rowView["NODE_NAME"], ""));
                userWin.ShowDialog();
            }
        }
        #endregion
    }
}
