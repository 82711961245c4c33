/*
 * Shows the instances of one workflow that the logged-in user can reach, one node at a time, and
 * hosts the business form for the selected instance. PageLoaded reads WF_ID and an optional
 * NODE_ID from the page context and fills the node combo. OnShown then loads the business list,
 * builds the "新建" entries and selects the first node. Selecting a node fetches its instances into
 * a view that backs the grid. Selecting a grid row finds the instance's node and business, reuses
 * or creates one cached form per form type, and drives that form and the task list to show the
 * entity. The new, copy, delete, route, cancel and save actions first pass the form's own checks,
 * then go through FlowTaskList or QueryService. Routing and deleting remove the row locally and
 * reselect. InstanceRow, _currBusiForm, LastRowView and LastBusiId are shared state that the
 * grid's selection handler keeps in step, and that handler is unhooked while the code changes the
 * selection itself.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;

using Dorsavo;
using Dorsavo.Utils;
using Dorsavo.DataSource;
using Dorsavo.DataEntity;
using Dorsavo.Common;
using Dorsavo.Query;
using Dorsavo.AppService;
using Dorsavo.Controls;

namespace Dorsavo.Windows
{
    /// <summary>
    /// 通用工作流程页面类
    /// </summary>
    public sealed partial class FlowMainPage : PageBase, IFlowMainIntf
    {
        /// <summary>
        /// 超级地址说明：
        /// "WF_ID={0}"          打开第一个节点（一般都是拟办节点）
        /// "WF_ID={0}&NODE_ID={1}"      打开指定节点的实例列表
        /// </summary>
        public static readonly string MAIN_URLADDRESS = "WF_ID={0}";
        /// <summary>
        /// Example: workflow 7 and node 3 format to "WF_ID=7&amp;NODE_ID=3". PageLoaded reads the
        /// same two names, WF_ID and NODE_ID, as keys of TelleraContext.
        /// </summary>
        public static readonly string NODE_URLADDRESS = "WF_ID={0}&NODE_ID={1}";

        #region 成员变量
        /// <summary>数据状态：0为可编辑，大于0为只读
        /// </summary>
        private int _isView = 0;
        /// <summary>节点列表数据
        /// </summary>
        private TelleraDataTable _nodeListTable;
        /// <summary>操作实例的业务数据
        /// </summary>
        private TelleraDataTable _busiFlowTable;
        /// <summary>业务数据窗体字典  KEY为类型对象；Value为业务窗体对象
        /// </summary>
        private Dictionary<Type, IFlowPageIntf> _busiForms;
        /// <summary>业务数据窗体引用指针
        /// </summary>
        private IFlowPageIntf _currBusiForm;
        /// <summary>WF_INSTANCE表数据集
        /// </summary>
        internal TelleraDataTable _instDataTable;
        /// <summary>
        /// DefaultView of _instDataTable. The grid binds to it and the filter panel's RowFilter
        /// narrows it. Its Count drives the count label and the automatic first-row selection. It
        /// is replaced each time the node selection reloads the list.
        /// </summary>
        internal DataView _instDataView;
        /// <summary>根据打开方式授权：true只读；false可编辑状态
        /// </summary>
        private bool _dataReadOnly = false;
        /// <summary>旧流程行数据
        /// </summary>
        private DataRowView LastRowView;
        /// <summary>删除的业务ID
        /// </summary>
        private int LastBusiId = 0;
        /// <summary>页面加载是否出错
        /// </summary>
        private bool _isLoadError;
        #endregion

        #region 过滤面板控件
        /// <summary>
        /// Built in code by SelfInit and laid over LayoutRoot. It starts collapsed, and
        /// btnBusiFilter opens it.
        /// </summary>
        private PanelBusiFilter pnlBusiFilter;
        #endregion

        #region 任务对象
        /// <summary>
        /// Hosted in the task tab. The page also uses it to create flows, route tasks and cancel
        /// flows, and its TaskDataTable feeds the routing dialogs.
        /// </summary>
        private FlowTaskList BusiTask;
        #endregion

        #region Property and Event
        /// <summary>工作流程ID
        /// </summary>
        public int WorkflowId { get; private set; }
        /// <summary>节点ID
        /// </summary>
        public int NodeId { get; private set; }
        /// <summary>工作流程环节类型
        /// </summary>
        public FlowNodeType NodeType { get; private set; }
        /// <summary>流程是否可以退回
        /// </summary>
        public bool FlowCanBack { get; private set; }
        /// <summary>流程是否可以作废
        /// </summary>
        public bool FlowCanCancel { get; private set; }
        /// <summary>流程的当前实体行
        /// </summary>
        public DataRow InstanceRow { get; private set; }
        /// <summary>数据是否只读
        /// </summary>
        public bool DataReadOnly
        {
            // The two sources combine with OR, so the setter alone cannot make data editable.
            // Example: with _isView = 1, setting DataReadOnly = false still reads back true.
            get { return this._isView > 0 || this._dataReadOnly; }
            set { this._dataReadOnly = value; }
        }
        /// <summary>按钮栏容器对象
        /// </summary>
        public TelleraToolBar ButtonBar { get { return this.tsButtonBar; } }
        #endregion

        /// <summary>工作流程环节名称
        /// </summary>
        internal string NodeName { get; private set; }

        #region 构造函数
        /// <summary>
        /// Chains to the internal constructor with a null context.
        /// </summary>
        public FlowMainPage()
            : this(null)
        {
        }
        /// <summary>
        /// InitializeComponent has to run first, because SelfInit uses the controls declared in
        /// XAML.
        /// </summary>
        internal FlowMainPage(TelleraContext context)
        {
            this.InitializeComponent();
            this.SelfInit(context);
        }
        /// <summary>
        /// Builds the code-made parts (filter panel, task list, form cache), merges the context and
        /// wires every handler. The Click handlers depend on _busiForms and BusiTask, so those
        /// exist before any of them can fire.
        /// </summary>
        private void SelfInit(TelleraContext context)
        {
            // 过滤面板
            this.pnlBusiFilter = new PanelBusiFilter();
            // The panel spans two grid rows. Its top margin is 30 (28 + 2) and it sits at the left
            // edge.
            Grid.SetRowSpan(this.pnlBusiFilter, 2);
            this.pnlBusiFilter.Margin = new Thickness(2d, 28d + 2d, 0d, 0d);
            // A z-index of 1000 draws the panel above the other children of LayoutRoot when it is
            // shown.
            Panel.SetZIndex(this.pnlBusiFilter, 1000);
            this.pnlBusiFilter.HorizontalAlignment = HorizontalAlignment.Left;
            this.pnlBusiFilter.VerticalAlignment = VerticalAlignment.Top;
            this.pnlBusiFilter.Visibility = Visibility.Collapsed;
            this.LayoutRoot.Children.Add(this.pnlBusiFilter);

            // 任务列表
            this.BusiTask = new FlowTaskList();
            this.tpTaskList.Content = this.BusiTask;

            // 其他设置
            this._busiForms = new Dictionary<Type, IFlowPageIntf>();
            // The merged context supplies the WF_ID, NODE_ID, BUSI_ID and MENU_NAME values that
            // later steps read.
            this.TelleraContext.Merge(context);
            // The one-stop items stay hidden until a selected instance's business row has
            // IS_ONE_STOP set.
            this.tsmiFlowOnestop.Visibility = Visibility.Collapsed;
            this.tsmiFlow_1.Visibility = Visibility.Collapsed;
            this.tcBusiMain.SelectedIndex = 0;

            // 事件处理
            this.cmbNodeType.SelectionChanged += this.cmbNodeType_SelectionChanged;
            this.edtBusiFind.KeyDown += this.edtBusiFind_KeyDown;
            this.btnBusiFilter.Click += this.btnBusiFilter_Click;
            this.cbBusiFilter.Click += this.cbBusiFilter_Click;
            this.cbBusiSelect.Click += this.cbBusiSelect_Click;
            this.cmsBusiDatas.Opened += this.cmsBusiDatas_Opened;
            this.dgBusiDatas.SelectionChanged += this.dgBusiDatas_SelectionChanged;
            this.tsmiBusi_CopyInstId.Click += this.tsmiBusi_CopyInstId_Click;
            // The context-menu delete and the toolbar delete share one handler.
            this.tsmiBusi_DeleteItem.Click += this.tsmiBusiDelete_Click;

            this.tsmiQuerys_Busi.Click += this.tsmiQuerys_Busi_Click;
            // The query button starts collapsed. InitMainIntf and ResetMainIntf pass it to the
            // business form.
            this.btnQuerys.Visibility = Visibility.Collapsed;

            this.tsmiBusiNewAdd.Click += this.tsmiBusiNewAdd_Click;
            this.tsmiBusiCopyAdd.Click += this.tsmiBusiCopyAdd_Click;
            this.tsmiBusiDelete.Click += this.tsmiBusiDelete_Click;
            this.tsmiBusiRefreshList.Click += this.tsmiBusiRefreshList_Click;

            this.tsmiFlowOnestop.Click += this.tsmiFlowOnestop_Click;
            this.tsmiFlowForward.Click += this.tsmiFlowForward_Click;
            this.tsmiFlowAssign.Click += this.tsmiFlowAssign_Click;
            this.tsmiFlowBack.Click += this.tsmiFlowBack_Click;
            this.tsmiFlowOverstepBack.Click += this.tsmiFlowOverstepBack_Click;
            this.tsmiFlowCancel.Click += this.tsmiFlowCancel_Click;

            this.btnSave.Click += this.btnSave_Click;
            this.btnCancel.Click += this.btnCancel_Click;

            this.btnPrints.Click += this.btnPrints_Click;
            // The print button starts collapsed and, like the query button, is handed to each
            // business form through InitInterfaceEventArgs.
            this.btnPrints.Visibility = Visibility.Collapsed;

            this.btnClose.Click += this.btnClose_Click;
        }
        /// <summary>流程菜单的地址（MAIN_URLADDRESS、NODE_URLADDRESS）给出 WF_ID 和可选的 NODE_ID
        /// </summary>
        protected override void PageLoaded(RoutedEventArgs e)
        {
            // The base load runs before the workflow data is read.
            base.PageLoaded(e);
            try
            {
                // A missing or non-numeric WF_ID becomes 0, and any value of 0 or less throws
                // here. The catch below turns that into a prompt.
                this.WorkflowId = DbValueConvert.ToInt32(this.TelleraContext["WF_ID"], 0);
                if (this.WorkflowId <= 0)
                    throw new DesignException("没有传递流程ID！");

                // The user's nodes of the flow, or only those NODE_ID names; keyed by NODE_ID so a
                // row at another node finds its node again.
                var nodeIds = DbValueConvert.ToString(this.TelleraContext["NODE_ID"], "");
                // When NODE_ID is absent, the empty string asks for all of the user's nodes in the
                // workflow.
                this._nodeListTable = WorkflowEngineService.GetFlowNodeList(this.WorkflowId, nodeIds, LoginUserInfo.Current.UserId);
                this._nodeListTable.SetPrimaryKey("NODE_ID");
                // Each combo item keeps its node row in Tag. cmbNodeType_SelectionChanged reads
                // the row back, and the "<全部>" item has none.
                var items = new List<TextValueItem<int>>();
                foreach (DataRow row in this._nodeListTable.Rows)
                    items.Add(new TextValueItem<int>(DbValueConvert.ToString(row["NODE_NAME"], ""), DbValueConvert.ToInt32(row["NODE_ID"], 0)) { Tag = row });
                // The first node opens first; "<全部>" (NodeId 0, no node row) lists the instances of them all.
                if (items.Count > 1)
                    items.Add(new TextValueItem<int>("<全部>", 0));
                // Assigning ItemsSource does not select an item. OnShown sets SelectedIndex later,
                // once the business list that the selection path looks rows up in has been loaded.
                this.cmbNodeType.ItemsSource = items;
            }
            catch (Exception x)
            {
                // Setting this flag makes OnShown return at once, so no further loading runs
                // against a page whose node list failed.
                this._isLoadError = true;
                this.PageFrame.ShowRightPrompt(x.Message);
            }
            // Reached on success and on error alike. OnShown itself checks _isLoadError.
            this.OnShown(EventArgs.Empty);
        }
        /// <summary>OnShown廷迟初始化
        /// </summary>
        public void OnShown(EventArgs e)
        {
            // Skips all business loading when PageLoaded failed.
            if (this._isLoadError) return;
            try
            {
                // 业务列表数据
                var busiIds = DbValueConvert.ToString(this.TelleraContext["BUSI_ID"], "");
                // When BUSI_ID is absent, the empty string asks for every business of the
                // workflow.
                this._busiFlowTable = WorkflowEngineService.GetFlowBusiList(this.WorkflowId, busiIds, LoginUserInfo.Current.UserId);
                // Keyed by BUSI_ID, so an instance row finds its business with Rows.Find.
                this._busiFlowTable.SetPrimaryKey("BUSI_ID");
                // Only businesses that are enabled and that the user has rights to become "新建"
                // entries. If none match, the exception below is shown as a prompt.
                var rows = this._busiFlowTable.Select("IS_ENABLED=1 AND IS_RIGHT=1");
                if (rows.Length == 0)
                    throw new TelleraException("没有业务操作权限！");

                // With one business, the XAML menu item is reused: its Tag carries the business
                // row that tsmiBusiNewAdd_Click reads.
                if (rows.Length == 1)
                {
                    this.tsmiBusiNewAdd.Tag = rows[0];
                    var busiName = DbValueConvert.ToString(rows[0]["BUSI_NAME"], "");
                    this.tsmiBusiNewAdd.Header = "新建-" + busiName;
                }
                else
                {
                    // With several businesses, the XAML item is removed and one item per business
                    // is inserted at the top of pnlBusiness. Example: three businesses go to
                    // indexes 0, 1 and 2, and the separator goes to index 3.
                    this.pnlBusiness.Children.Remove(this.tsmiBusiNewAdd);
                    int index = 0;
                    foreach (var row in rows)
                    {
                        var temp = new MenuItem { Header = "新建-" + (string)row["BUSI_NAME"] };
                        temp.Margin = new Thickness(0d, 3d, 0d, 3d);
                        temp.Tag = row;
                        temp.Click += this.tsmiBusiNewAdd_Click;
                        this.pnlBusiness.Children.Insert(index++, temp);
                    }
                    // The separator gets a non-null Tag so that the node selection shows and hides
                    // it together with the "新建" items.
                    this.pnlBusiness.Children.Insert(index, new Separator { Tag = "0" });
                }

                // Selecting the first node raises SelectionChanged, and that handler loads the
                // instance list.
                this.cmbNodeType.SelectedIndex = 0;
            }
            catch (Exception x)
            {
                this.PageFrame.ShowRightPrompt(x.Message);
            }
        }

        public override bool IsCanClose()
        {
            if (!base.IsCanClose()) return false;

            // 当前实体行和业务界面同时存在,才判断当前界面是否允许关闭
            if (this.InstanceRow != null && this._currBusiForm != null)
            {
                // The open business form can veto closing, for example when it has data it will
                // not give up.
                if (!this.IsCanClose(this._currBusiForm))
                    return false;
            }

            return true;
        }
        internal bool IsCanClose(IFlowPageIntf busiForm)
        {
            // A missing form never blocks. Otherwise the form's own IsCanClose decides.
            return busiForm == null || busiForm.IsCanClose();
        }
        #endregion

        #region 工作流程环节选择改变
        /// <summary>
        /// Runs on every node change and on refresh. It resets node state and button states, then
        /// reloads the instance list asynchronously.
        /// </summary>
        private void cmbNodeType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var node = this.cmbNodeType.SelectedItem as TextValueItem<int>;
            this.NodeId = node.Value;
            // The row is null only for the "<全部>" item, which was added without a Tag.
            var nodeRow = node.Tag as DataRow;
            if (nodeRow != null)
            {
                // NODE_TYPE is stored as an integer and cast to the flags enum.
                this.NodeType = (FlowNodeType)DbValueConvert.ToInt32(nodeRow["NODE_TYPE"], 0);
                this.NodeName = node.Text;
            }
            else
            {
                this.NodeType = FlowNodeType.None;
                this.NodeName = "<全部>";
            }

            // A flag test, so a combined node type that includes First also counts as a first
            // node. Only such nodes allow creating and deleting business instances.
            bool isCanOperate = (this.NodeType & FlowNodeType.First) == FlowNodeType.First;
            // Only children with a Tag are toggled: the "新建" item or items, and the separator
            // added in OnShown. Other children of pnlBusiness stay as they are.
            foreach (FrameworkElement item in this.pnlBusiness.Children)
            {
                if (item.Tag != null)
                    item.Visibility = isCanOperate ? Visibility.Visible : Visibility.Collapsed;
            }
            // Data is editable only at a first node.
            this.DataReadOnly = !isCanOperate;
            this.tsmiBusi_CopyInstId.IsEnabled = true;
            this.tsmiBusi_DeleteItem.IsEnabled = isCanOperate;
            this.tsmiBusiNewAdd.IsEnabled = isCanOperate;
            this.tsmiBusiCopyAdd.IsEnabled = isCanOperate;
            this.tsmiBusiDelete.IsEnabled = isCanOperate;

            // Sets the title and the back/cancel permissions from the same node row, or clears
            // them when the row is null.
            this.SetPageOperateIntf(nodeRow);

            // 查询所有业务实例列表数据
            var nodeIds = this.NodeId.ToString();
            // The value 0 means "<全部>", so the query gets every node of the list joined by commas.
            // Example: nodes 3, 5 and 8 give "3,5,8".
            if (nodeIds == "0")
            {
                nodeIds = "";
                foreach (DataRow row in this._nodeListTable.Rows)
                {
                    if (nodeIds != "") nodeIds += ",";
                    nodeIds += string.Format("{0}", row["NODE_ID"]);
                }
            }
            var busiIds = DbValueConvert.ToString(this.TelleraContext["BUSI_ID"], "");
            // The first delegate makes the service call and stores its result in ee.Result. The
            // second delegate takes that result and rebinds the view, the filter panel and the
            // grid.
            this.ShowWaitPromptAsync("", (ee) =>
            {
                var temp = WorkflowEngineService.GetFlowInstanceList(LoginUserInfo.Current.EntCode, LoginUserInfo.Current.UserId, this.WorkflowId, nodeIds, busiIds);
                ee.Result = temp;
            }, (ee) =>
            {
                this._instDataTable = ee.Result as TelleraDataTable;
                this._instDataView = this._instDataTable.DefaultView;
                // The ListChanged hook keeps the count label and the default selection in step as
                // filters or rows change. The direct call with nulls sets them for the freshly
                // loaded data.
                this._instDataView.ListChanged += InstDataView_ListChanged;
                InstDataView_ListChanged(null, null);

                // The panel is initialised only after _instDataView exists. cbBusiFilter_Click
                // then applies the filter and binds the grid.
                this.pnlBusiFilter.InitPanel(this);
                this.cbBusiFilter_Click(null, null);
            });
        }

        /// <summary>设置页面操作权限
        /// </summary>
        private void SetPageOperateIntf(DataRow nodeRow)
        {
            // 自定义页面标题
            if (this.TelleraContext.List.ContainsKey("MENU_NAME"))
            {
                // A MENU_NAME in the context wins over the workflow name. Either way the title
                // reads "name - node name".
                var menuName = this.TelleraContext["MENU_NAME"];
                this.Title = string.Format("{0} - {1}", menuName, this.NodeName);
            }
            else
            {
                // Under "<全部>" there is no node row, so the workflow part of the title is empty.
                var wfName = nodeRow != null ? DbValueConvert.ToString(nodeRow["WF_NAME"], "") : "";
                this.Title = string.Format("{0} - {1}", wfName, this.NodeName);
            }

            if (nodeRow != null)
            {
                // Missing values count as false.
                this.FlowCanBack = DbValueConvert.ToBoolean(nodeRow["CAN_BACK"], false);
                this.FlowCanCancel = DbValueConvert.ToBoolean(nodeRow["CAN_CANCEL"], false);
            }
            else
            {
                this.FlowCanBack = false;
                this.FlowCanCancel = false;
            }

            bool isCanOperate = (this.NodeType & FlowNodeType.First) == FlowNodeType.First;
            // Back and overstep back are allowed only at a node that is not a first node and has
            // CAN_BACK set.
            this.tsmiFlowBack.IsEnabled = !isCanOperate && this.FlowCanBack;    // 办理人节点可以退回
            this.tsmiFlowOverstepBack.IsEnabled = this.tsmiFlowBack.IsEnabled;
            // Cancel needs CAN_CANCEL, a real node (not None) and a node without the Last flag.
            // tsmiFlowCancel_Click tests the same rule again before acting.
            this.tsmiFlowCancel.IsEnabled = this.FlowCanCancel
                && this.NodeType != FlowNodeType.None
                && (this.NodeType & FlowNodeType.Last) != FlowNodeType.Last; // 非最后节点时才可以进行作废
        }
        #endregion

        #region WF_INSTANCE集合相关事件处理

        /// <summary>
        /// Called with nulls as well as by the view, so it reads no event data.
        /// </summary>
        private void InstDataView_ListChanged(object sender, ListChangedEventArgs e)
        {
            this.tsmiBusi_CopyInstId.IsEnabled = this._instDataView.Count > 0;
            // The first number is the filtered view and the second is the whole table. Example: a
            // filter that keeps 4 of 10 rows shows 4 and 10.
            this.lblBusiCount.Text = string.Format("显示：{0}，总共：{1}", this._instDataView.Count, this._instDataTable.Rows.Count);

            // Picks the first row when the list has rows but nothing is selected, which in turn
            // raises the grid's selection handler.
            if (this._instDataView.Count > 0 && this.dgBusiDatas.SelectedIndex == -1)
                this.dgBusiDatas.SelectedIndex = 0;
        }

        /// <summary>
        /// Enter looks for a row in the current view whose INST_ID or ENTITY_ID equals the typed
        /// text exactly.
        /// </summary>
        private void edtBusiFind_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter) return;
            e.Handled = true;
            if (string.IsNullOrWhiteSpace(this.edtBusiFind.Text))
            {
                this.ShowWarning("请输入业务编号查找！");
                return;
            }

            if (this._instDataTable == null || this._instDataTable.Rows.Count == 0)
            {
                this.ShowWarning("当前无业务数据！");
                return;
            }

            // Only the view is searched, so rows hidden by the filter are not found.
            foreach (DataRowView row in this._instDataView)
            {
                if ((string)row["INST_ID"] == this.edtBusiFind.Text
                    || DbValueConvert.ToString(row["ENTITY_ID"], "") == this.edtBusiFind.Text)
                {
                    // The handler is unhooked so that setting SelectedItem does not run it. The
                    // finally block hooks it back even if the assignment throws.
                    this.dgBusiDatas.SelectionChanged -= this.dgBusiDatas_SelectionChanged;
                    try
                    {
                        this.dgBusiDatas.SelectedItem = row;
                    }
                    finally
                    {
                        this.dgBusiDatas.SelectionChanged += this.dgBusiDatas_SelectionChanged;
                    }
                    // The handler then runs exactly once for the found row.
                    this.dgBusiDatas_SelectionChanged(null, null);
                    return;
                }
            }
            this.ShowWarning(string.Format("没有找到编号为“{0}”的业务！", this.edtBusiFind.Text));
        }

        private void btnBusiFilter_Click(object sender, RoutedEventArgs e)
        {
            // The current form must agree to close before the filter can change the list.
            if (!this.IsCanClose(this._currBusiForm)) return;
            this.pnlBusiFilter.ShowPanel();
        }
        /// <summary>
        /// Applies the panel's filter when data exists, binds the grid to the view and selects the
        /// first row. Called with nulls after each reload.
        /// </summary>
        private void cbBusiFilter_Click(object sender, RoutedEventArgs e)
        {
            if (this._instDataTable != null && this._instDataTable.Rows.Count > 0)
            {
                // If the form refuses to close, the method stops before rebinding, so the grid
                // keeps its current rows.
                if (!this.IsCanClose(this._currBusiForm)) return;
                this.pnlBusiFilter.btnOK_Click(sender, e);
            }

            this.dgBusiDatas.ItemsSource = this._instDataView;
            if (this._instDataView.Count > 0)
            {
                // Selecting index 0 lets SelectionChanged load that row.
                this.dgBusiDatas.SelectedIndex = 0;
            }
            else
            {
                // With an empty view no row can be selected, so the handler is called directly. It
                // then resets any open form and shows the empty prompt.
                this.dgBusiDatas_SelectionChanged(null, null);
            }
        }

        private void cbBusiSelect_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing before data is loaded or when the table is empty.
            if (this._instDataTable == null || this._instDataTable.Rows.Count == 0) return;

            // Sets or clears _ISSELECTED on every row in the view, rows hidden by the filter
            // excepted. CompleteInstanceTask routes the flagged rows together with the current
            // one.
            if (this.cbBusiSelect.IsChecked ?? false)
            {
                foreach (DataRowView temp in this._instDataView)
                    temp["_ISSELECTED"] = true;
            }
            else
            {
                foreach (DataRowView temp in this._instDataView)
                    temp["_ISSELECTED"] = false;
            }
        }

        private void cmsBusiDatas_Opened(object sender, RoutedEventArgs e)
        {
            // Copying the id needs a selected row.
            this.tsmiBusi_CopyInstId.IsEnabled = this.dgBusiDatas.SelectedItem != null;
        }
        private void tsmiBusi_CopyInstId_Click(object sender, EventArgs e)
        {
            if (this.dgBusiDatas.SelectedItem != null)
            {
                try
                {
                    // Copies the selected row's INST_ID. A clipboard failure is shown as an error
                    // box rather than thrown.
                    Clipboard.SetText(DbValueConvert.ToString((this.dgBusiDatas.SelectedItem as DataRowView)["INST_ID"], ""));
                }
                catch (Exception x)
                {
                    WpfCtrlUtils.ShowError(null, x.Message, "", MessageBoxButton.OK);
                }
            }
        }

        /// <summary>
        /// Central step: loads the selected instance into the page. It swaps the hosted business
        /// form when the form type changes, switches node state when the instance sits at another
        /// node, and refreshes the entity display, the task list and the one-stop items.
        /// </summary>
        private void dgBusiDatas_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Hidden first; only a complete load of a row shows them again, at the end.
                this.tsmiFlowOnestop.Visibility = Visibility.Collapsed;
                this.tsmiFlow_1.Visibility = Visibility.Collapsed;

                var old_instRow = this.dgBusiDatas.SelectedItem as DataRowView;
                // Re-selecting the row already loaded does nothing. This also absorbs the event
                // raised when the old selection is restored below.
                if (old_instRow != null && old_instRow == this.LastRowView) return;

                // 旧业务数据可以关闭时
                if (!this.IsCanClose(this._currBusiForm))
                {
                    // Restores the previous row when the form refuses to close. The event this
                    // raises returns at the same-row check above.
                    this.dgBusiDatas.SelectedItem = this.LastRowView;
                    return;
                }

                // The form's DataChanged event turns these back on once it reports changes.
                this.btnSave.IsEnabled = false;
                this.btnCancel.IsEnabled = false;
                // The previous row is kept only to read its BUSI_ID for MainReset.
                var old_projRow = this.InstanceRow;
                if (old_instRow != null)
                    this.InstanceRow = old_instRow.Row;
                else this.InstanceRow = null;
                this.LastRowView = old_instRow;

                // Exactly one of the empty prompt and the business tab is visible.
                this.lblBusiPrompt.Visibility = (this.InstanceRow == null) ? Visibility.Visible : Visibility.Collapsed;
                this.tcBusiMain.Visibility = (this.InstanceRow != null) ? Visibility.Visible : Visibility.Collapsed;

                int old_busiId = 0;
                // With no row selected, any open form is reset and dropped, and the method ends
                // here.
                if (this.InstanceRow == null)
                {
                    if (this._currBusiForm != null)
                    {
                        // A row that was deleted and then accepted is detached, and its columns
                        // can no longer be read. The delete and route handlers store its BUSI_ID
                        // in LastBusiId before deleting, and that value is used instead.
                        if (old_projRow.RowState != DataRowState.Detached)
                            old_busiId = DbValueConvert.ToInt32(old_projRow["BUSI_ID"], 0);
                        else
                            old_busiId = this.LastBusiId;
                        this.ResetMainIntf(this._currBusiForm, old_busiId);
                        this._currBusiForm = null;
                    }
                    return;
                }

                // The wait prompt is closed in the finally block on every path below.
                this.ShowWaitPrompt("");

                // 当前的节点ID
                var currNodeId = DbValueConvert.ToInt32(this.InstanceRow["CURR_NODE_ID"], 0);
                // Under "<全部>", or for an instance at another node, the page state moves to the
                // instance's own node. Rows.Find works because NODE_ID is the table's key, and
                // SetPageOperateIntf updates the title and the back and cancel permissions.
                if (currNodeId != this.NodeId)
                {
                    this.NodeId = currNodeId;
                    this.NodeName = DbValueConvert.ToString(this.InstanceRow["CURR_NODE_NAME"], "");
                    var nodeRow = this._nodeListTable.Rows.Find(this.NodeId);
                    this.NodeType = (FlowNodeType)DbValueConvert.ToInt32(nodeRow["NODE_TYPE"], 0);
                    this.SetPageOperateIntf(nodeRow);
                }

                // 业务界面
                var busiId = DbValueConvert.ToInt32(this.InstanceRow["BUSI_ID"], 0);
                // Rows.Find needs the BUSI_ID key that OnShown sets.
                var busiRow = this._busiFlowTable.Rows.Find(busiId);
                var isNewCreate = false;
                // Returns the cached form for the business's form type. isNewCreate becomes true
                // only when the form was just created.
                var busiForm = this.GetBusiForm(busiRow, ref isNewCreate);
                // When the form type differs, the old form is reset with its own BUSI_ID before
                // the new one is hosted and initialised. When it is the same, only BusiShow runs.
                if (busiForm != this._currBusiForm)
                {
                    if (this._currBusiForm != null)
                    {
                        if (old_projRow.RowState != DataRowState.Detached)
                            old_busiId = DbValueConvert.ToInt32(old_projRow["BUSI_ID"], 0);
                        else
                            old_busiId = this.LastBusiId;
                        this.ResetMainIntf(this._currBusiForm, old_busiId);
                    }
                    this._currBusiForm = busiForm;
                    this.InitMainIntf(this._currBusiForm, isNewCreate, busiId);
                }

                // 驱动界面显示实体
                var instId = DbValueConvert.ToString(this.InstanceRow["INST_ID"], "");
                var entityId = DbValueConvert.ToString(this.InstanceRow["ENTITY_ID"], "");
                // Refresh mode asks the form to show the entity of this instance.
                var e2 = new BusiOperateEventArgs(busiId, instId, entityId, BusiOperateMode.Refresh);
                this.SetInstanceStateParams(e2, null);
                this._currBusiForm.BusiShow(e2);

                // 驱动任务列表显示实体
                this.BusiTask.QueryTaskList(instId);

                // 业务操作界面
                var isTempOneStop = DbValueConvert.ToBoolean(busiRow["IS_ONE_STOP"], false);
                this.tsmiFlowOnestop.Visibility =
                    this.tsmiFlow_1.Visibility = isTempOneStop ? Visibility.Visible : Visibility.Collapsed;
            }
            catch (Exception x)
            {
                // Any failure resets and drops the open form, passing BUSI_ID 0, and shows the
                // empty prompt instead of a half-loaded page.
                if (this._currBusiForm != null) this.ResetMainIntf(this._currBusiForm, 0);

                this._currBusiForm = null;
                this.lblBusiPrompt.Visibility = Visibility.Visible;
                this.tcBusiMain.Visibility = Visibility.Collapsed;
                this.ShowError(x.Message);
            }
            finally
            {
                this.CloseWaitPrompt();
            }
        }

        /// <summary>初始化业务界面
        /// </summary>
        private void InitMainIntf(IFlowPageIntf dataIntf, bool isNewCreate, int busiId)
        {
            // The host grid holds one form at a time. The cast requires a FlowPageBase and throws
            // for any other type.
            this.grdBusiPage.Children.Clear();
            this.grdBusiPage.Children.Add((FlowPageBase)dataIntf);

            // A form created just now gets one DataRefresh before MainInit.
            if (isNewCreate)
            {
                var dataIntf2 = dataIntf as PageBase;
                if (dataIntf2 != null) dataIntf2.DataRefresh(null);
            }

            // The form receives the query and print buttons. When it sets FlowOnestopName, that
            // name becomes the one-stop menu text; otherwise the default text is used.
            var e2 = new InitInterfaceEventArgs(busiId);
            e2.QueryButton = this.btnQuerys;
            e2.PrintButton = this.btnPrints;
            dataIntf.MainInit(e2);
            if (!string.IsNullOrWhiteSpace(e2.FlowOnestopName))
                this.tsmiFlowOnestop.Header = e2.FlowOnestopName;
            else this.tsmiFlowOnestop.Header = "一站式完成";
        }
        /// <summary>重置业务界面
        /// </summary>
        private void ResetMainIntf(IFlowPageIntf dataIntf, int busiId)
        {
            // The form gets the same buttons back for its reset before it is removed from the host
            // grid.
            var e2 = new InitInterfaceEventArgs(busiId);
            e2.QueryButton = this.btnQuerys;
            e2.PrintButton = this.btnPrints;
            dataIntf.MainReset(e2);
            this.grdBusiPage.Children.Clear();
        }

        /// <summary>获取业务数据窗口
        /// </summary>
        private IFlowPageIntf GetBusiForm(DataRow busiRow, ref bool isNewCreate)
        {
            // FORM_ADDRESS must hold "assembly;class". Without a ';' the array has one element and
            // reading index 1 throws.
            var formClass = DbValueConvert.ToString(busiRow["FORM_ADDRESS"], "").Split(';');
            var asmName = formClass[0];
            var asmClass = formClass[1];
            var type = ClientEntry.GetBusiClassType(asmName, asmClass, true);

            // 新创建则存储
            IFlowPageIntf page;
            // The cache is keyed by Type, so businesses that share a form class share one form
            // instance.
            if (!this._busiForms.TryGetValue(type, out page))
            {
                // The type needs a public parameterless constructor. The "as" cast gives null for
                // a type that does not implement IFlowPageIntf, and that case throws below.
                page = Activator.CreateInstance(type) as IFlowPageIntf;
                if (page == null)
                    throw new TelleraException("设计时错误：业务界面必须继承自 BusiPageBase 界面类！\r\n\r\n也可继承自 UserControl 并且实现 IBusiDataIntf 接口。");

                // Title and context are copied once, at creation.
                page.Title = this.Title;
                page.TelleraContext.Merge(this.TelleraContext);
                page.MainIntf = this;
                // Removing the handler before adding it keeps it subscribed once.
                page.DataChanged -= this.BusiForm_DataChanged;
                page.DataChanged += this.BusiForm_DataChanged;

                this._busiForms[type] = page;
                isNewCreate = true;
            }

            return page;
        }
        private void BusiForm_DataChanged(bool isChanged)
        {
            // Save and cancel follow the form's report of unsaved changes.
            this.btnSave.IsEnabled = isChanged;
            this.btnCancel.IsEnabled = isChanged;
        }
        #endregion

        #region 工具栏按钮
        private void tsmiQuerys_Busi_Click(object sender, EventArgs e)
        {
            // Only closes the query drop-down.
            this.btnQuerys.IsOpen = false;
        }
        /// <summary>
        /// Creates an instance of the business stored in the clicked item's Tag.
        /// </summary>
        private void tsmiBusiNewAdd_Click(object sender, EventArgs e)
        {
            this.btnBusiness.IsOpen = false;
            // The open form must agree to close before a new instance is started.
            if (!this.IsCanClose(this._currBusiForm)) return;

            this.ShowWaitPrompt(string.Empty, () =>
            {
                /*  1.添加新实体行 2.完成调度表行 3.业务驱动界面显示新实体行 */

                var isNewCreate = false;
                // The Tag holds the business row set in OnShown, for the single XAML item and for
                // the generated items alike.
                var busiRow = (sender as FrameworkElement).Tag as DataRow;
                var busiForm = this.GetBusiForm(busiRow, ref isNewCreate);
                var instId = DbValueConvert.ToString(GlobalService.GetSequenceMaxId(100)[1], "");
                var busiEventArgs = new BusiOperateEventArgs(DbValueConvert.ToInt32(busiRow["BUSI_ID"], 0), instId, string.Empty, BusiOperateMode.NewAdd);
                var nodes = new List<QueryNode>();
                var parameters = new ParameterCollection();
                // The form fills EntityId and may add statements and parameters to the shared
                // batch, or cancel.
                busiForm.BusiNewAdd(busiEventArgs, nodes, parameters);
                // New instances must come back with an EntityId. A cancellation with a reason is
                // shown to the user.
                this.CheckEntityIdOrShowDialog(busiEventArgs, true);
                if (busiEventArgs.Cancel) return;

                // 驱动任务创建InstanceRow
                var busiName = DbValueConvert.ToString(busiRow["BUSI_NAME"], "");
                // CreateFlow receives the same batch lists and returns the new instance row.
                var instRow = this.BusiTask.CreateFlow(this, busiEventArgs, busiName, nodes, parameters);

                // One call runs the statements of the form and of CreateFlow together.
                QueryService.ExecuteNonQuery(nodes, parameters);

                // AcceptChanges leaves the new row unchanged, so it is not written again later.
                this._instDataTable.Rows.Add(instRow);
                this._instDataTable.AcceptChanges();
                // If a filter is active, the new instance id is OR-ed into the filter so the new
                // row can still be seen and selected.
                if (this._instDataView.RowFilter != string.Empty)
                    this._instDataView.RowFilter += string.Format(" OR INST_ID='{0}'", instRow["INST_ID"]);
                // Selects the last row of the view, which raises SelectionChanged and loads the
                // new instance.
                this.dgBusiDatas.SelectedIndex = this._instDataView.Count - 1;
            });
        }
        /// <summary>
        /// Same path as a new add, but the business comes from the current instance and the current
        /// form's BusiCopyAdd fills the batch.
        /// </summary>
        private void tsmiBusiCopyAdd_Click(object sender, EventArgs e)
        {
            this.btnBusiness.IsOpen = false;
            // Needs a loaded instance and form to copy from.
            if (this.InstanceRow == null || this._currBusiForm == null) return;
            if (!this.IsCanClose(this._currBusiForm)) return;

            this.ShowWaitPrompt(string.Empty, () =>
            {
                /*  1.添加新实体行 2.完成调度表行 */

                var instId = DbValueConvert.ToString(GlobalService.GetSequenceMaxId(100)[1], "");
                var busiEventArgs = new BusiOperateEventArgs(DbValueConvert.ToInt32(this.InstanceRow["BUSI_ID"], 0), instId, string.Empty, BusiOperateMode.CopyAdd);
                var nodes = new List<QueryNode>();
                var parameters = new ParameterCollection();
                this._currBusiForm.BusiCopyAdd(busiEventArgs, nodes, parameters);
                this.CheckEntityIdOrShowDialog(busiEventArgs, true);
                if (busiEventArgs.Cancel) return;

                // 驱动任务创建InstanceRow
                var busiName = DbValueConvert.ToString(this.InstanceRow["BUSI_NAME"], "");
                var instRow = this.BusiTask.CreateFlow(this, busiEventArgs, busiName, nodes, parameters);

                QueryService.ExecuteNonQuery(nodes, parameters);

                this._instDataTable.Rows.Add(instRow);
                this._instDataTable.AcceptChanges();
                if (this._instDataView.RowFilter != string.Empty)
                    this._instDataView.RowFilter += string.Format(" OR INST_ID='{0}'", instRow["INST_ID"]);
                this.dgBusiDatas.SelectedIndex = this._instDataView.Count - 1;
            });
        }
        /// <summary>
        /// Deletes the current instance after confirmation. The form may add statements or cancel
        /// in BusiDeleting.
        /// </summary>
        private void tsmiBusiDelete_Click(object sender, EventArgs e)
        {
            this.btnBusiness.IsOpen = false;
            if (this.InstanceRow == null) return;
            if (this.ShowWarning("确定删除当前业务吗？", "", MessageBoxButton.YesNo) == MessageBoxResult.No) return;

            var busiId = DbValueConvert.ToInt32(this.InstanceRow["BUSI_ID"], 0);
            var instId = DbValueConvert.ToString(this.InstanceRow["INST_ID"], "");
            var entityId = DbValueConvert.ToString(this.InstanceRow["ENTITY_ID"], "");
            var args = new BusiOperateEventArgs(busiId, instId, entityId, BusiOperateMode.Deleting);
            this.SetInstanceStateParams(args);
            var nodes = new List<QueryNode>();
            var parameters = new ParameterCollection();
            if (this._currBusiForm != null)
                this._currBusiForm.BusiDeleting(args, nodes, parameters);
            // false: a delete does not require an EntityId. Only a cancellation reason is shown.
            this.CheckEntityIdOrShowDialog(args, false);
            if (args.Cancel) return;
            // The rows of WF_INSTANCE and WF_TASK_LIST for this INST_ID are appended after the
            // form's statements, and everything runs in one call.
            this.ShowWaitPromptAsync(string.Empty, (ee) =>
            {
                // 删除实体记录
                {
                    var node = OQL.Delete("WF_INSTANCE").Where(OQL.Property("INST_ID") == OQL.Constant(instId));
                    nodes.Add(node);
                }
                // 删除任务调度和任务的办理数据
                {
                    // 删除任务实体记录
                    var node = OQL.Delete("WF_TASK_LIST").Where(OQL.Property("INST_ID") == OQL.Constant(instId));
                    nodes.Add(node);
                }
                QueryService.ExecuteNonQuery(nodes, parameters);
            }, (ee) =>
            {
                try
                {
                    // The form hears about the delete only after the server call has run.
                    if (this._currBusiForm != null)
                        this._currBusiForm.BusiDeleted(args);

                    // Unhooked so that deleting the row does not start a reload halfway through.
                    // BUSI_ID is saved first, because the row cannot be read once it has been
                    // deleted and accepted.
                    this.dgBusiDatas.SelectionChanged -= dgBusiDatas_SelectionChanged;
                    this.LastBusiId = DbValueConvert.ToInt32(this.InstanceRow["BUSI_ID"], 0);
                    this.InstanceRow.Delete();
                }
                finally
                {
                    // AcceptChanges removes the deleted row from the table, even if the code above
                    // failed.
                    this._instDataTable.AcceptChanges();

                    this.dgBusiDatas.SelectionChanged += this.dgBusiDatas_SelectionChanged;

                    // 删除没有确认实体记录行
                    if (this._currBusiForm is PageBase)
                    {
                        var busiForm = this._currBusiForm as PageBase;
                        var old_forceClose = busiForm.IsForceClose;
                        try
                        {
                            busiForm.IsForceClose = true;
                            busiForm.IsDataModified = false;
                        }
                        finally
                        {
                            busiForm.IsForceClose = old_forceClose;
                        }
                    }

                    // Runs the handler once the delete is done. With the row gone, the grid's new
                    // selection, or the lack of one, is loaded.
                    this.dgBusiDatas_SelectionChanged(null, null);
                }
            });
        }
        private void tsmiBusiRefreshList_Click(object sender, EventArgs e)
        {
            this.btnBusiness.IsOpen = false;
            if (!this.IsCanClose(this._currBusiForm)) return;
            // Re-runs the node handler, which reloads the instance list for the current node
            // choice. The handler reads neither the sender nor the event data.
            this.cmbNodeType_SelectionChanged(sender, null);
        }

        /// <summary>
        /// One-stop completion: routes the current instance with Forward status and Complete mode,
        /// passing the menu text where the other routes pass the remark.
        /// </summary>
        private void tsmiFlowOnestop_Click(object sender, EventArgs e)
        {
            this.btnOperaters.IsOpen = false;

            // FlowCanRoute returns null or a cancelled argument when the instance, the form or the
            // form's checks do not allow routing.
            var args = this.FlowCanRoute(FlowRoutingMode.Complete);
            if (args == null || args.Cancel) return;

            this.ShowWaitPrompt("", () =>
            {
                // 驱动任务调度
                this.BusiTask.RouteTask(this, this.InstanceRow, this._currBusiForm,
                    FlowTaskStatus.Forward, args, null, null, (string)this.tsmiFlowOnestop.Header);
                this.CheckFlowOrShowDialog(args);
                if (args.Cancel) return;

                try
                {
                    // Same delete-and-reselect sequence as the other routing handlers. BUSI_ID is
                    // stored before Delete for the handler's detached-row case.
                    this.dgBusiDatas.SelectionChanged -= dgBusiDatas_SelectionChanged;
                    this.LastBusiId = DbValueConvert.ToInt32(this.InstanceRow["BUSI_ID"], 0);
                    this.InstanceRow.Delete();
                }
                finally
                {
                    this._instDataTable.AcceptChanges();

                    this.dgBusiDatas.SelectionChanged += this.dgBusiDatas_SelectionChanged;

                    this.dgBusiDatas_SelectionChanged(null, null);
                }
            });
        }
        private void tsmiFlowForward_Click(object sender, EventArgs e)
        {
            this.btnOperaters.IsOpen = false;

            var args = this.FlowCanRoute(FlowRoutingMode.Forward);
            if (args == null || args.Cancel) return;

            // The dialog collects the routing row, the user row and a remark. Its callback routes
            // the current instance and any checked rows.
            FlowBusiCompleter.ShowForm(null, this.InstanceRow, this.BusiTask.TaskDataTable, args.RoutingMode, (routingRow, userRow, dealRemark) =>
            {
                this.CompleteInstanceTask(FlowTaskStatus.Forward, args, routingRow, userRow, dealRemark);
            });
        }
        private void tsmiFlowAssign_Click(object sender, EventArgs e)
        {
            this.btnOperaters.IsOpen = false;

            var args = this.FlowCanRoute(FlowRoutingMode.Assign);
            if (args == null || args.Cancel) return;
            // Same flow as forward, but the task is recorded with Assign status.
            FlowBusiCompleter.ShowForm(null, this.InstanceRow, this.BusiTask.TaskDataTable, args.RoutingMode, (routingRow, userRow, dealRemark) =>
            {
                this.CompleteInstanceTask(FlowTaskStatus.Assign, args, routingRow, userRow, dealRemark);
            });
        }
        private void tsmiFlowBack_Click(object sender, EventArgs e)
        {
            this.btnOperaters.IsOpen = false;

            var args = this.FlowCanRoute(FlowRoutingMode.Backward);
            if (args == null || args.Cancel) return;

            // Back is enabled by SetPageOperateIntf only for nodes that are not first nodes and
            // have CAN_BACK set.
            FlowBusiCompleter.ShowForm(null, this.InstanceRow, this.BusiTask.TaskDataTable, args.RoutingMode, (routingRow, userRow, dealRemark) =>
            {
                this.CompleteInstanceTask(FlowTaskStatus.Backward, args, routingRow, userRow, dealRemark);
            });
        }
        private void tsmiFlowOverstepBack_Click(object sender, EventArgs e)
        {
            this.btnOperaters.IsOpen = false;

            var args = this.FlowCanRoute(FlowRoutingMode.OverstepBackward);
            if (args == null || args.Cancel) return;

            this.ShowWaitPrompt(string.Empty, () =>
            {
                // Lists the nodes this instance has passed through. A null table or no chosen node
                // ends the action.
                var table = FlowBusiCompleter.GetInstancePassNodes(DbValueConvert.ToString(this.InstanceRow["INST_ID"], ""));
                if (table == null) return;

                var node = FlowNodeSelecter.ShowForm(null, table);
                if (node == null) return;

                // The chosen node is handed to the dialog as an extra argument.
                FlowBusiCompleter.ShowForm(null, this.InstanceRow, this.BusiTask.TaskDataTable, args.RoutingMode, (routingRow, userRow, dealRemark) =>
                {
                    this.CompleteInstanceTask(FlowTaskStatus.OverstepBackward, args, routingRow, userRow, dealRemark);
                }, node);
            });
        }

        /// <summary>
        /// Shared check before every route and cancel. It returns null when there is no instance or
        /// form, or when the form will not close. Otherwise it returns arguments whose Cancel was
        /// set by the form or by an exception here, and callers test both.
        /// </summary>
        private FlowRoutingEventArgs FlowCanRoute(FlowRoutingMode routingMode)
        {
            if (this.InstanceRow == null || this._currBusiForm == null) return null;
            if (!this.IsCanClose(this._currBusiForm)) return null;

            var busiId = DbValueConvert.ToInt32(this.InstanceRow["BUSI_ID"], 0);
            var instId = DbValueConvert.ToString(this.InstanceRow["INST_ID"], "");
            var entityId = DbValueConvert.ToString(this.InstanceRow["ENTITY_ID"], "");
            var args = new FlowRoutingEventArgs(busiId, instId, entityId, routingMode);
            try
            {
                this.SetInstanceStateParams(args);
                this._currBusiForm.FlowCanRoute(args);
                this.CheckFlowOrShowDialog(args);
            }
            catch (Exception x)
            {
                // Exceptions from the form's check are shown as warnings and turned into a
                // cancellation.
                args.Cancel = true;
                this.ShowWarning(x.Message);
            }
            return args;
        }

        /// <summary>
        /// Routes the current instance, then every other row flagged _ISSELECTED, with the same
        /// choice. Routed rows are deleted locally, and the grid reloads its selection once at the
        /// end.
        /// </summary>
        private void CompleteInstanceTask(FlowTaskStatus status, FlowRoutingEventArgs args, DataRow routingRow, DataRow userRow, string dealRemark)
        {
            this.ShowWaitPrompt(string.Empty, () =>
            {
                // A null routing row means the dialog chose no next step, so the route becomes a
                // completion.
                if (routingRow == null)
                    args.RoutingMode = FlowRoutingMode.Complete;

                this.BusiTask.RouteTask(this, this.InstanceRow, this._currBusiForm, status, args, routingRow, userRow, dealRemark);
                this.CheckFlowOrShowDialog(args);
                if (args.Cancel) return;

                try
                {
                    // BUSI_ID is stored before Delete, for the selection handler's detached-row
                    // case.
                    this.dgBusiDatas.SelectionChanged -= dgBusiDatas_SelectionChanged;
                    this.LastBusiId = DbValueConvert.ToInt32(this.InstanceRow["BUSI_ID"], 0);
                    this.InstanceRow.Delete();

                    // The view is copied to an array before the loop because deleting rows changes
                    // the view. The current row was deleted just before and drops out of the
                    // view's current rows, so it is not routed twice.
                    var view = new DataRowView[this._instDataView.Count];
                    this._instDataView.CopyTo(view, 0);
                    foreach (var rv in view)
                    {
                        // Each flagged row needs its own form and must pass that form's
                        // FlowCanRoute. Cancelled rows are skipped, and an exception is swallowed
                        // for that row only, so the rest continue.
                        if (DbValueConvert.ToBoolean(rv["_ISSELECTED"], false))
                        {
                            try
                            {
                                var busiId = DbValueConvert.ToInt32(rv["BUSI_ID"], 0);
                                var busiRow = this._busiFlowTable.Rows.Find(busiId);
                                var isNewCreate = false;
                                var busiForm = this.GetBusiForm(busiRow, ref isNewCreate);

                                // 驱动界面显示实体
                                var instId = DbValueConvert.ToString(rv["INST_ID"], "");
                                var entityId = DbValueConvert.ToString(rv["ENTITY_ID"], "");
                                var e2 = new FlowRoutingEventArgs(busiId, instId, entityId, args.RoutingMode);
                                // The state parameters come from that row, not from InstanceRow.
                                this.SetInstanceStateParams(e2, rv.Row);

                                busiForm.FlowCanRoute(e2);
                                if (e2.Cancel) continue;
                                this.BusiTask.RouteTask(this, rv.Row, busiForm, status, e2, routingRow, userRow, dealRemark);
                                if (e2.Cancel) continue;

                                rv.Row.Delete();
                            }
                            catch { }
                        }
                    }
                }
                finally
                {
                    // Accepting removes every row deleted above. The handler is then hooked back
                    // and run once.
                    this._instDataTable.AcceptChanges();

                    this.dgBusiDatas.SelectionChanged += this.dgBusiDatas_SelectionChanged;
                    this.dgBusiDatas_SelectionChanged(null, null);
                }
            });
        }

        private void tsmiFlowCancel_Click(object sender, EventArgs e)
        {
            // Needs a loaded instance and form.
            if (this.InstanceRow == null || this._currBusiForm == null) return;
            // Repeats the enabling rule from SetPageOperateIntf: CAN_CANCEL, a real node, and no
            // Last flag.
            if (!this.FlowCanCancel || this.NodeType == FlowNodeType.None || (this.NodeType & FlowNodeType.Last) == FlowNodeType.Last)
            {
                this.ShowWarning("当前位置不能作废任务！");
                return;
            }

            if (this.ShowWarning("确定作废当前业务吗？", "", MessageBoxButton.YesNo) == MessageBoxResult.No) return;

            // After the user confirms, the form still gets its FlowCanRoute check with Cancel
            // mode.
            var args = this.FlowCanRoute(FlowRoutingMode.Cancel);
            if (args == null || args.Cancel) return;

            this.ShowWaitPrompt("", () =>
            {
                // 驱动任务调度
                this.BusiTask.CancelFlow(this, this.InstanceRow, this._currBusiForm, args);
                // A cancellation from CancelFlow keeps the row. Otherwise the row is deleted
                // locally like a routed one.
                this.CheckFlowOrShowDialog(args);
                if (args.Cancel) return;

                try
                {
                    this.dgBusiDatas.SelectionChanged -= dgBusiDatas_SelectionChanged;
                    this.LastBusiId = DbValueConvert.ToInt32(this.InstanceRow["BUSI_ID"], 0);
                    this.InstanceRow.Delete();
                }
                finally
                {
                    this._instDataTable.AcceptChanges();

                    this.dgBusiDatas.SelectionChanged += this.dgBusiDatas_SelectionChanged;

                    this.dgBusiDatas_SelectionChanged(null, null);
                }
            });
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            this.BusiDataOperate(DataOperateMode.DataSave);
        }
        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.BusiDataOperate(DataOperateMode.DataCancel);
        }
        private void btnPrints_Click(object sender, EventArgs e)
        {
            this.btnPrints.IsOpen = false;
            this.BusiDataOperate(DataOperateMode.DataPrint);
        }

        /// <summary>
        /// Save, cancel and print share this path. Each requires a loaded instance and form, and
        /// each ends in SaveStateOrShowDialog.
        /// </summary>
        private void BusiDataOperate(DataOperateMode operateMode)
        {
            if (this.InstanceRow == null || this._currBusiForm == null) return;

            var busiId = DbValueConvert.ToInt32(this.InstanceRow["BUSI_ID"], 0);
            var instId = DbValueConvert.ToString(this.InstanceRow["INST_ID"], "");
            var entityId = DbValueConvert.ToString(this.InstanceRow["ENTITY_ID"], "");
            var args = new DataOperateEventArgs(busiId, instId, entityId, operateMode);
            this.SetInstanceStateParams(args);

            // 打印时事件是子线程调用执行
            if (operateMode == DataOperateMode.DataPrint)
            {
                // Printing runs without the wait prompt.
                this._currBusiForm.DataPrint(args);
                this.SaveStateOrShowDialog(args);
                return;
            }
            // Save and cancel run inside the wait prompt.
            this.ShowWaitPrompt(string.Empty, () =>
            {
                if (operateMode == DataOperateMode.DataSave)
                    this._currBusiForm.DataSaves(args);
                else
                    this._currBusiForm.DataCancel(args);
                this.SaveStateOrShowDialog(args);
            });
        }
        #endregion

        #region 按钮栏按钮
        private void btnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }
        #endregion

        /// <summary>设置实例状态参数
        /// </summary>
        private void SetInstanceStateParams(OperateEventArgs args, DataRow instRow = null)
        {
            // Defaults to the current instance. CompleteInstanceTask passes the batch row it is
            // routing.
            if (instRow == null) instRow = this.InstanceRow;
            args.EntityState = DbValueConvert.ToInt32(instRow["CURR_ENTITY_STATE"], 0);
            args.EntityStateDesc = DbValueConvert.ToString(instRow["CURR_STATE_DESC"], "");
            // Reset to false so that only a handler that sets it causes SaveStateOrShowDialog to
            // write a new state.
            args.IsStateChanged = false;
        }

        /// <summary>检查实体ID是否为空失败，失败则进行对话框提示
        /// </summary>
        private void CheckEntityIdOrShowDialog(BusiOperateEventArgs args, bool checkEntityId)
        {
            // For new and copied instances, a missing EntityId is treated as a cancellation unless
            // the form already cancelled.
            if (checkEntityId && !args.Cancel && string.IsNullOrEmpty(args.EntityId))
            {
                this.ShowWarning("设计时错误：新增业务必须返回实体ID！");
                args.Cancel = true;
                return;
            }
            // A cancellation without a reason shows nothing.
            if (args.Cancel && !string.IsNullOrWhiteSpace(args.CancelReason))
            {
                var desc = args.OperateMode.GetEnumDescription();
                var msg = string.Format("进行“{0}”操作失败：", desc);
                msg += "\n\n" + args.CancelReason;
                this.ShowWarning(msg);
            }
        }

        /// <summary>检查流程判断是否失败，失败则进行对话框提示
        /// </summary>
        private void CheckFlowOrShowDialog(FlowRoutingEventArgs args)
        {
            // As above, a cancellation without a reason shows nothing.
            if (args.Cancel && !string.IsNullOrWhiteSpace(args.CancelReason))
            {
                var desc = args.RoutingMode.GetEnumDescription();
                var msg = string.Format("当前业务不能进行“{0}”操作：", desc);
                msg += "\n\n" + args.CancelReason;
                this.ShowWarning(msg);
            }
        }

        /// <summary>检查保存状态是否成功，成功则修改业务状态
        /// </summary>
        private void SaveStateOrShowDialog(DataOperateEventArgs args)
        {
            // A state change the handler reports is written to the row and sent as an update built
            // from that row, with the _ISSELECTED selection column left out. AcceptChanges then
            // marks the row unchanged.
            if (!args.Cancel && args.IsStateChanged)
            {
                this.InstanceRow["CURR_ENTITY_STATE"] = args.EntityState;
                this.InstanceRow["CURR_STATE_DESC"] = args.EntityStateDesc;
                var node = this._instDataTable.GetUpdateNodeByValue(this.InstanceRow, true, new[] { "_ISSELECTED" });
                QueryService.ExecuteNonQuery(node);
                this.InstanceRow.AcceptChanges();
            }
            else if (args.Cancel && !string.IsNullOrWhiteSpace(args.CancelReason))
            {
                // A failed operation with a reason shows that reason under the operation's name.
                var desc = args.OperateMode.GetEnumDescription();
                var msg = string.Format("当前数据不能进行“{0}”操作：", desc);
                msg += "\n\n" + args.CancelReason;
                this.ShowWarning(msg);
            }
        }
    }
}
