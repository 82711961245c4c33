/*
 * Lets the user pick one or more users of the logged-in enterprise, either by browsing the
 * department tree, by browsing the role tree when it is enabled, or by searching on a name or
 * phone number. On load it reads the IsShowRole and IsSingleSelect flags from TelleraContext and
 * loads the department table, plus the role table when roles are shown. It then wires the tab,
 * tree and pager events and starts the first query by calling the tab handler directly. A tree or
 * tab change resets _totalNum to -1 and calls pcUsers.ExecuteQuery. The pager's querying handler
 * calls the paged service for the active tab, and the queried handler binds the returned rows to
 * dgUsers. The finish button collects the chosen USER_ID values and rows into SelectedUsers and
 * SelectedRows, then sets DialogResult to true.
 */
using Dorsavo.Common;
using Dorsavo.Controls;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.Platform.SysMng.Services;
using Dorsavo.Utils;
using Dorsavo.Windows;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace Dorsavo.Platform.SysRight
{
    /// <summary>
    /// 选择用户窗口
    /// </summary>
    public partial class Tellera203_Selecter : WindowBase
    {
        /// <summary>
        /// 集团部门数据表
        /// </summary>
        private DataTable _organTable;
        /// <summary>
        /// 集团角色表
        /// </summary>
        private DataTable _roleTable;
        /// <summary>
        /// 部门转换器
        /// </summary>
        private Dorsavo.Converter.IdToNameConverter _organConverter;
        /// <summary>
        /// 角色转换器
        /// </summary>
        private Dorsavo.Converter.IdToNameConverter _roleConverter;
        /// <summary>
        /// 是否显示角色Tab
        /// </summary>
        private bool _isShowRole;
        /// <summary>
        /// 是否单选
        /// </summary>
        private bool _isSingleSelect;
        /// <summary>
        /// 总记录数
        /// </summary>
        private int _totalNum;
        /// <summary>
        /// 构造函数
        /// </summary>
        public Tellera203_Selecter()
        {
            // SelfInit uses dgUsers, so it must run after InitializeComponent has created the
            // controls.
            InitializeComponent();

            SelfInit();
        }
        /// <summary>
        /// 自身初始化
        /// </summary>
        private void SelfInit()
        {
            // The grid shows only the columns declared in markup. PageLoaded relies on that fixed
            // set when it removes column 0 and toggles colRoleId.
            dgUsers.AutoGenerateColumns = false;
            dgUsers.HasLayoutHelper = false;
        }

        /// <summary>
        /// 页面加载完成
        /// </summary>
        /// <param name="e"></param>
        protected override void PageLoaded(RoutedEventArgs e)
        {
            // The base class initializes first, so TelleraContext can be read afterwards.
            base.PageLoaded(e);//基类的数据初始化处理

            // Each flag stays false when its key is missing. It turns on only when the value
            // converts to an integer above zero, so "1" enables it and "0" leaves it off.
            if (TelleraContext.List.ContainsKey("IsShowRole"))
            {
                _isShowRole = TelleraContext["IsShowRole"].ToInt32(0) > 0;
            }
            if (TelleraContext.List.ContainsKey("IsSingleSelect"))
            {
                _isSingleSelect = TelleraContext["IsSingleSelect"].ToInt32(0) > 0;
            }
            // The role tab and the role column are always shown or hidden together.
            if (_isShowRole)
            {
                tiRoleTabItem.Visibility = System.Windows.Visibility.Visible;
                this.colRoleId.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                tiRoleTabItem.Visibility = System.Windows.Visibility.Collapsed;
                this.colRoleId.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (_isSingleSelect)
            {
                // Drops the first declared column. In single-select mode the finish button reads
                // dgUsers.SelectedItem instead of the ISSELECTED values.
                this.dgUsers.Columns.RemoveAt(0);
            }

            // The converter maps ORGAN_ID to ORGAN_NAME through _organTable. The same table later
            // builds tvOrganTree, so it must be loaded before the tab handler runs at the end of
            // this method.
            _organConverter = LayoutRoot.Resources["OrganNameConverter"] as Dorsavo.Converter.IdToNameConverter;
            _organConverter.IdField = "ORGAN_ID";
            _organConverter.NameField = "ORGAN_NAME";
            _organTable = AppService.GlobalService.GetOrganTable(LoginUserInfo.Current.EntCode, "");
            _organConverter.DataTable = _organTable;
            // The role table is fetched only when roles are shown; otherwise _roleTable stays
            // null. The role tree is built only from the role tab's path.
            if (_isShowRole)
            {
                _roleConverter = LayoutRoot.Resources["RoleNameConverter"] as Dorsavo.Converter.IdToNameConverter;
                _roleConverter.IdField = "ROLE_ID";
                _roleConverter.NameField = "ROLE_NAME";
                _roleTable = AppService.GlobalService.GetRoleTable(LoginUserInfo.Current.EntCode, "");
                _roleConverter.DataTable = _roleTable;
            }

            // Handlers are attached only after both tables are ready, because each handler can
            // build a tree from them.
            this.tabControl1.SelectionChanged += new SelectionChangedEventHandler(tabControl1_SelectionChanged);
            this.tvOrganTree.SelectedItemChanged += new RoutedPropertyChangedEventHandler<object>(tvOrganTree_SelectedItemChanged);
            this.tvRoleTree.SelectedItemChanged += new RoutedPropertyChangedEventHandler<object>(tvRoleTree_SelectedItemChanged);

            // The pager does no querying itself. It delegates each page request to
            // pcUsers_OnExecuteQuerying and passes the results to PcApplyList_OnExecuteQueryed.
            this.pcUsers.OnExecuteQuerying += pcUsers_OnExecuteQuerying;//定义翻页控件查询方式，代理后台函数
            this.pcUsers.OnExecuteQueryed += PcApplyList_OnExecuteQueryed;//查询结果返回后执行

            // The sender and args are ignored, so passing nulls simply runs the branch for the tab
            // that is currently selected.
            tabControl1_SelectionChanged(null, null);//第一个Tab为部门树，故显示部门树的第一节点
        }
        /// <summary>
        /// 翻页控件查询处理
        /// </summary>
        /// <param name="args"></param>
        private void pcUsers_OnExecuteQuerying(ExecuteQueryingEventArgs args)
        {
            // The tab type and tree id are read from the controls here, before the wait-prompt
            // delegates run. The selected tree item must not be null; both tree handlers check
            // this before calling ExecuteQuery.
            int tabType;
            string entCode = LoginUserInfo.Current.EntCode;
            string treeId = "0";
            if (tabControl1.SelectedItem == tiOrganTabItem)
            {
                tabType = 0;
                treeId = tvOrganTree.SelectedItem.TreeId;
            }
            else
            {
                tabType = 1;
                treeId = tvRoleTree.SelectedItem.TreeId;
            }
            //1.处理前端界面
            //2.调用后端代码
            //3.再更新前端界面
            ShowWaitPromptAsync("正在加载数据...", e =>
            {
                
                // _totalNum goes to the service as -1 after a node or tab change. Otherwise it
                // holds the count from the previous page of the same query.
                List<object> retList;
                if (tabType == 0)
                {
                    retList = SysMngMiscService.Tellera203_tvOrganTree_PagerQuery(args.PageIndex, args.PageSize,
                        entCode, "", treeId, _totalNum);
                }
                else
                {
                    retList = SysMngMiscService.Tellera203_tvRoleTree_PagerQuery(args.PageIndex, args.PageSize,
                        entCode, "", treeId, _totalNum);
                }
                e.Result = retList;
            }, e =>
            {
                // The service returns a two-element list: element 0 is the total record count and
                // element 1 is the page's TelleraDataTable.
                List<Object> retList = e.Result as List<Object>;
                // The count is kept in _totalNum so later page turns of the same node send it back
                // to the service.
                _totalNum = DbValueConvert.ToInt32(retList[0], 0);

                TelleraDataTable retTable = (TelleraDataTable)retList[1];
                args.QueryedCallback(retTable,_totalNum);
            });
        }
        /// <summary>
        /// 翻页控件查询处理
        /// </summary>
        /// <param name="dataTable"></param>
        private void PcApplyList_OnExecuteQueryed(DataTable dataTable)
        {
            // The cast assumes the pager hands back the TelleraDataTable produced in
            // pcUsers_OnExecuteQuerying.
            TelleraDataTable table = dataTable as TelleraDataTable;
            // Sets the table name, USER_ID as primary key, and the columns listed as ignored. The
            // ignored list includes ISSELECTED, the check column the finish button reads.
            table.TableName = "SYS_USER";
            table.SetPrimaryKey(new string[] { "USER_ID" });
            table.IgnoreColumns = new string[] { "ISSELECTED", "ORGAN_NAME", "HEADSHIP_NAME" };
            //绑定到前端界面
            this.dgUsers.ItemsSource = table.DefaultView;
            //选定第一行
            if (table.Rows.Count > 0)
            {
                // Selecting the first row means single-select mode has a user to return even if
                // the user never clicks a row.
                dgUsers.SelectedIndex = 0;
            }
        }
        /// <summary>
        /// 标签改变处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tabControl1_SelectionChanged(object sender, EventArgs e)
        {
            // Dispatches to the handler for the visible tab, and that handler builds its tree if
            // needed and re-queries.
            if (tabControl1.SelectedItem == tiOrganTabItem)
            {
                tvOrganTree_SelectedItemChanged(null, null);
            }
            else
            {
                tvRoleTree_SelectedItemChanged(null, null);
            }
        }
        /// <summary>
        /// 部门树选中节点改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tvOrganTree_SelectedItemChanged(object sender, EventArgs e)
        {
            string currEntCode = LoginUserInfo.Current.EntCode;
            try
            {
                // The tree is built lazily, on the first call only; later calls just re-run the
                // query for the selected node.
                if (tvOrganTree.Items.Count == 0)
                {
                    DbUtils.ShowOrganTree(tvOrganTree, _organTable, 0, true, (item, row) =>
                    {//加载集团部门树
                        item.HasIcon = true;//指定显示图片
                        item.IconUri = new Uri("/Dorsavo.Platform.SysMng;component/Images/Web.png", UriKind.Relative);
                    });
                    // Replaces the default icon with a folder icon on every node that has
                    // children, at any depth.
                    SetOrganParentIcon(tvOrganTree.Items);

                    TelleraTreeViewItem rootItem = tvOrganTree.Items[0] as TelleraTreeViewItem;
                    rootItem.IsExpanded = true;

                    // The handler is detached while the root is selected. Otherwise
                    // SetSelectedItem would re-enter this method and start a second query before
                    // the one below.
                    this.tvOrganTree.SelectedItemChanged -= new RoutedPropertyChangedEventHandler<object>(tvOrganTree_SelectedItemChanged);
                    tvOrganTree.SetSelectedItem(rootItem);
                    this.tvOrganTree.SelectedItemChanged += new RoutedPropertyChangedEventHandler<object>(tvOrganTree_SelectedItemChanged);
                }
                if (tvOrganTree.SelectedItem != null)
                {
                    // Setting _totalNum to -1 marks the next page request as the start of a new
                    // query.
                    _totalNum = -1;
                    pcUsers.ExecuteQuery();
                }
            }
            catch (Exception ex)
            {
                // Any failure while building the tree or querying is shown as a warning rather
                // than thrown.
                ShowWarning(ex.Message);
            }
        }
        /// <summary>
        /// 设置部门父节点图片
        /// </summary>
        /// <param name="items"></param>
        private void SetOrganParentIcon(ItemCollection items)
        {
            // Walks the tree depth-first, visiting children after their parent.
            foreach (TelleraTreeViewItem item in items)
            {
                if (item.HasItems)
                {
                    item.IconUri = new Uri("/Dorsavo.Platform.SysMng;component/Images/WebFolder.png", UriKind.Relative);
                }
                SetOrganParentIcon(item.Items);
            }
        }
        /// <summary>
        /// 角色树选中节点改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tvRoleTree_SelectedItemChanged(object sender, EventArgs e)
        {
            string currEntCode = LoginUserInfo.Current.EntCode;
            try
            {
                if (tvRoleTree.Items.Count == 0)
                {
                    // Built the same way as the department tree, but with no custom icons.
                    DbUtils.ShowRoleTree(tvRoleTree, _roleTable, 0, true);//加载角色树

                    TelleraTreeViewItem rootItem = tvRoleTree.Items[0] as TelleraTreeViewItem;
                    rootItem.IsExpanded = true;

                    this.tvRoleTree.SelectedItemChanged -= new RoutedPropertyChangedEventHandler<object>(tvRoleTree_SelectedItemChanged);
                    tvRoleTree.SetSelectedItem(rootItem);
                    this.tvRoleTree.SelectedItemChanged += new RoutedPropertyChangedEventHandler<object>(tvRoleTree_SelectedItemChanged);
                }
                if (tvRoleTree.SelectedItem != null)
                {
                    _totalNum = -1;
                    pcUsers.ExecuteQuery();
                }
            }
            catch (Exception ex)
            {
                ShowWarning(ex.Message);
            }
        }
        /// <summary>
        /// Enter键查询
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void edtQuery_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Enter is marked handled and runs the same search as the query button.
            if (e.Key == System.Windows.Input.Key.Return)
            {
                e.Handled = true;
                btnQuery_Click(sender, e);
            }
        }
        /// <summary>
        /// 查询用户
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnQuery_Click(object sender, EventArgs e)
        {
            // An empty or whitespace search falls back to listing users of the selected node on
            // the active tab.
            if (string.IsNullOrWhiteSpace(edtQuery.Text))
            {//没有查询条件，自动查询明细
                tabControl1_SelectionChanged(null, null);
                return;
            }
            // The text is captured before the asynchronous part, so the service call uses the
            // value at the moment of the click.
            string userNameOrPhone = edtQuery.Text;
            ShowWaitPromptAsync("正在查询...", ee =>
            {
                TelleraDataTable retTable = SysMngMiscService.Tellera203_EntMng_QueryUser
                    (LoginUserInfo.Current.EntCode, userNameOrPhone);
                ee.Result = retTable;
            }, ee =>
            {
                TelleraDataTable userTable = ee.Result as TelleraDataTable;
                // No match keeps the grid unchanged and puts focus back in the search box.
                if (userTable.Rows.Count == 0)
                {
                    ShowWarning(string.Format("用户名称或号码为“{0}”的用户不存在！", edtQuery.Text));
                    edtQuery.Focus();
                }
                else
                {
                    // Search results bypass the pager. They are bound directly, without the table
                    // name, key or ignored columns that paged results get.
                    dgUsers.ItemsSource = userTable.DefaultView;
                    dgUsers.SelectedIndex = 0;
                }
            });
        }
        /// <summary>
        /// 选中的用户
        /// </summary>
        public List<string> SelectedUsers
        {
            // Stays null until the finish button succeeds.
            get;
            private set;
        }
        /// <summary>
        /// 选中的用户记录
        /// </summary>
        public List<DataRow> SelectedRows
        {
            get;
            private set;
        }
        /// <summary>
        /// 完成
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSelectReturn_Click(object sender, RoutedEventArgs e)
        {
            // The view is null when nothing has been bound to the grid yet, and the click then
            // does nothing.
            DataView dv = dgUsers.ItemsSource as DataView;
            if (dv == null)
            {
                return;
            }
            var selectedUsers = new List<string>();
            var selectedRows= new List<DataRow>();
            if (this._isSingleSelect)
            {
                // Single-select mode returns the row under the grid's current selection.
                DataRowView drv = dgUsers.SelectedItem as DataRowView;
                if(drv==null)
                {
                    ShowWarning("请先选择用户！");
                    return;
                }
                selectedUsers.Add(drv["USER_ID"].ToString(""));
                selectedRows.Add(drv.Row);
            }
            else
            {
                // Multi-select mode scans only the rows in the current view, meaning the current
                // page or the search result. Rows checked on another page are not included.
                foreach (DataRowView drv in dv)
                {
                    if (drv["ISSELECTED"].ToBoolean(false))
                    {
                        selectedUsers.Add(drv["USER_ID"].ToString(""));
                        selectedRows.Add(drv.Row);
                    }
                }
                if (selectedUsers.Count == 0)
                {
                    ShowWarning("请先勾选用户！");
                    return;
                }
            }
            // Both results are assigned only after validation passes. Setting DialogResult then
            // closes the dialog with a true result.
            this.SelectedUsers = selectedUsers;
            this.SelectedRows = selectedRows;
            //返回
            base.DialogResult = true;
        }
    }
}
