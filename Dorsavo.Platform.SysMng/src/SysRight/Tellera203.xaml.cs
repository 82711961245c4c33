/*
 * The page lists the users of one site in a paged grid, filtered by the site list, an organization
 * tree or a role tree depending on the active left-hand tab. It also lets the user add, edit and
 * delete users and set their login sites, inherited roles and authorizable roles. PageLoaded loads
 * the site table, selects the first site and a tab, then calls tabControl1_SelectionChanged, which
 * passes control to the site, organ or role handler; each of these resets _totalNum and calls
 * pcUsers.ExecuteQuery. The pager's querying event reads the current tab, site and tree node and
 * fetches one page, and its queried event binds that page to dgUsers and writes the tab's count
 * label. A site change reloads _organTable and _roleTable, which the name converters, both trees
 * and the dialogs share, while _isEntListChanging stops the tab and site handlers from running
 * each other twice.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Dorsavo.AppService;
using Dorsavo.Business;
using Dorsavo.Common;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.Converter;
using Dorsavo.Controls;
using Dorsavo.HotService;
using Dorsavo.Platform.SysMng.Services;
using Dorsavo.Query;
using Dorsavo.Utils;
using Dorsavo.Windows;

namespace Dorsavo.Platform.SysRight
{
    /// <summary>
    /// 用户管理界面
    /// </summary>
    public partial class Tellera203 : PageBase
    {
        #region variables

        /// <summary>
        /// 站点数据表
        /// </summary>
        private DataTable _entTable;
        /// <summary>
        /// 组织机构数据表
        /// </summary>
        private DataTable _organTable;
        /// <summary>
        /// 角色数据表
        /// </summary>
        private DataTable _roleTable;
        /// <summary>
        /// 组织机构转换器
        /// </summary>
        private IdToNameConverter _organConverter;
        /// <summary>
        /// 角色转换器
        /// </summary>
        private IdToNameConverter _roleConverter;
        /// <summary>
        /// 总记录数
        /// </summary>
        private int _totalNum;
        /// <summary>
        /// 标识当前是否正在修改站点列表选中项
        /// </summary>
        private bool _isEntListChanging = false;

        #endregion

        /// <summary>
        /// 构造函数
        /// </summary>
        public Tellera203()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 页面载入时
        /// </summary>
        /// <param name="e"></param>
        protected override void PageLoaded(RoutedEventArgs e)
        {
            // 验证
            if (!LoginUserInfo.Current.IsAdmin && !LoginUserInfo.Current.HasAuthorize)
            {
                // Users who are neither administrators nor authorized see the prompt and the page
                // stops here, so no handler is wired and no data is loaded.
                ShowRightPrompt("只有系统管理员或有授权权限的用户才可进入此界面！");
                return;
            }

            // The grid later uses Columns[0] and Columns[1] by index, so it works on its declared
            // columns instead of columns generated from each bound page table.
            dgUsers.AutoGenerateColumns = false;

            dgUsers.HasLayoutHelper = true;
            // Column 0 is added to the layout helper's SelectIgnoreColumns list.
            dgUsers.LayoutHelper.SelectIgnoreColumns.Add(dgUsers.Columns[0]);

            // 取消原有事件
            tabControl1.SelectionChanged -= tabControl1_SelectionChanged;
            // Removing the handlers before adding them again keeps a repeated PageLoaded from
            // subscribing them twice, and while they are off, setting SelectedIndex and the
            // selected tab below starts no query.
            lvEntList.SelectionChanged -= LvEntList_SelectionChanged;
            tvOrganTree.SelectedItemChanged -= tvOrganTree_SelectedItemChanged;
            tvRoleTree.SelectedItemChanged -= tvRoleTree_SelectedItemChanged;

            // 初始化转换器
            _organConverter = LayoutRoot.Resources["OrganNameConverter"] as IdToNameConverter;
            // IdField and NameField tell each converter which columns map an id to a name; its
            // DataTable is only supplied later, by GetOrganAndRoleTable. The as cast yields null
            // if the resource is missing, and this line then throws.
            _organConverter.IdField = "ORGAN_ID";
            _organConverter.NameField = "ORGAN_NAME";

            _roleConverter = LayoutRoot.Resources["RoleNameConverter"] as IdToNameConverter;
            _roleConverter.IdField = "ROLE_ID";
            _roleConverter.NameField = "ROLE_NAME";

            // 获得站点数据表
            QueryNode node = OQL.Select("ENT_CODE", "ENT_NAME")
                .From("SYS_ENTERPRISEINFO");
            // Non-administrators see only the row whose ENT_CODE matches their own, while
            // administrators see every site; both queries sort by CREATETIME, newest first.
            if (!LoginUserInfo.Current.IsAdmin)
            {
                // From returns a general QueryNode, so it is cast back to FromNode to reach Where
                // and OrderBy.
                node = ((FromNode)node).Where(OQL.Property("ENT_CODE") == OQL.Constant(LoginUserInfo.Current.EntCode))
                    .OrderBy(new OrderByItem("CREATETIME", QuerySortType.Desc));
            }
            else
            {
                node = ((FromNode)node).OrderBy(new OrderByItem("CREATETIME", QuerySortType.Desc));
            }
            // _entTable stays bound to lvEntList, and every other handler reads ENT_CODE from the
            // selected row of this view.
            _entTable = QueryService.ExecuteSelect(node);
            lvEntList.ItemsSource = _entTable.DefaultView;
            // The site handler is detached at this point, so selecting the first row loads
            // nothing; the first load comes from the direct tabControl1_SelectionChanged call at
            // the end of this method.
            lvEntList.SelectedIndex = 0;
            // With 0 or 1 site rows the site tab is collapsed and the organ tab is shown; with 3
            // rows, for example, the site tab is selected instead.
            if (_entTable.Rows.Count <= 1)
            {
                tiEntTabItem.Visibility = Visibility.Collapsed;
                tabControl1.SelectedItem = tiOrganTabItem;
            }
            else
            {
                tabControl1.SelectedItem = tiEntTabItem;
            }

            // 重设事件
            tabControl1.SelectionChanged += tabControl1_SelectionChanged;
            lvEntList.SelectionChanged += LvEntList_SelectionChanged;
            tvOrganTree.SelectedItemChanged += tvOrganTree_SelectedItemChanged;
            tvRoleTree.SelectedItemChanged += tvRoleTree_SelectedItemChanged;

            // 取消事件
            pcUsers.OnExecuteQuerying -= pcUsers_OnExecuteQuerying;
            // The pager events use the same remove-then-add pattern, so a reload does not run each
            // query twice.
            pcUsers.OnExecuteQueryed -= PcApplyList_OnExecuteQueryed;

            pcUsers.OnExecuteQuerying += pcUsers_OnExecuteQuerying;
            pcUsers.OnExecuteQueryed += PcApplyList_OnExecuteQueryed;

            // 主动触发
            tabControl1_SelectionChanged(null, null);
        }

        /// <summary>
        /// 当分页控件开始查询时
        /// </summary>
        /// <param name="args"></param>
        private void pcUsers_OnExecuteQuerying(ExecuteQueryingEventArgs args)
        {
            // Site, tab and tree node are read here, before the wait prompt starts, so the work
            // delegate below uses only plain local values and not the controls.
            var currAeItem = lvEntList.SelectedItem as DataRowView;
            string currEntCode = (string)currAeItem["ENT_CODE"];
            int tabType;
            // treeId stays "0" for the site tab, where it is not passed to any query.
            string treeId = "0";
            if (tabControl1.SelectedItem == tiEntTabItem)
            {
                tabType = 0;
            }
            else if (tabControl1.SelectedItem == tiOrganTabItem)
            {
                tabType = 1;
                // The tree handlers call ExecuteQuery only after checking that the tree has a
                // selected node, so SelectedItem is set when one of them triggers this.
                treeId = tvOrganTree.SelectedItem.TreeId;
            }
            else
            {
                tabType = 2;
                treeId = tvRoleTree.SelectedItem.TreeId;
            }

            // The work delegate picks one of three service queries by tabType and passes each one
            // the page index, page size, site code and the previous _totalNum; the result list
            // carries the total count at index 0 and the page table at index 1.
            ShowWaitPromptAsync("正在加载数据...", ee =>
            {
                List<object> moduleDatas;
                if (tabType == 0)
                    moduleDatas = SysMngMiscService.Tellera203_LvEntList_PagerQuery(args.PageIndex, args.PageSize, currEntCode, _totalNum);
                else if (tabType == 1)
                    moduleDatas = SysMngMiscService.Tellera203_tvOrganTree_PagerQuery(args.PageIndex, args.PageSize, currEntCode, null, treeId, _totalNum);
                else
                    moduleDatas = SysMngMiscService.Tellera203_tvRoleTree_PagerQuery(args.PageIndex, args.PageSize, currEntCode, null, treeId, _totalNum);
                ee.Result = moduleDatas;
            },
            ee =>
            {
                List<object> moduleDatas = ee.Result as List<object>;
                // Every handler sets _totalNum to 0 before a new filter, so the first page of a
                // filter sends 0 and later page requests send the total returned here; a null or
                // unreadable count becomes 0.
                _totalNum = DbValueConvert.ToInt32(moduleDatas[0], 0);
                TelleraDataTable objTable = (TelleraDataTable)moduleDatas[1];
                // The page table and the total are handed back to the pager through its callback.
                args.QueryedCallback(objTable, _totalNum);
            });
        }

        /// <summary>
        /// Each result page is marked as SYS_USER keyed by USER_ID, with the checkbox column and
        /// the two display-name columns in IgnoreColumns; btnDelete_Click later passes this
        /// TableName to AssociateDelete.
        /// </summary>
        private void PcApplyList_OnExecuteQueryed(DataTable dataTable)
        {
            TelleraDataTable right_Table = dataTable as TelleraDataTable;
            right_Table.TableName = "SYS_USER";
            right_Table.SetPrimaryKey("USER_ID");
            right_Table.IgnoreColumns = new[] { "ISSELECTED", "ORGAN_NAME", "HEADSHIP_NAME" };
            this.dgUsers.ItemsSource = right_Table.DefaultView;
            // The direct call sets the no-data panel for the new view at once, for example showing
            // pnlNoInfo for an empty page, and the subscription after it keeps the panel up to
            // date as rows are added or deleted.
            this.DefaultView_ListChanged(null, null);
            right_Table.DefaultView.ListChanged += DefaultView_ListChanged;
            // Only a non-empty page gets its first row selected.
            if (right_Table.Rows.Count > 0)
            {
                dgUsers.SelectedIndex = 0;
            }

            // countType follows the same tab order as tabType in the querying handler, so the
            // total goes to the label of the active tab and each tab keeps its own last count.
            int countType;
            if (tabControl1.SelectedItem == tiEntTabItem)
                countType = 0;
            else if (tabControl1.SelectedItem == tiOrganTabItem)
                countType = 1;
            else
                countType = 2;
            ShowTotalCount(countType, _totalNum);
        }

        /// <summary>
        /// 左侧树切换
        /// </summary>
        private void tabControl1_SelectionChanged(object sender, EventArgs e)
        {
            // _isEntListChanging is set only inside this method, so a call that arrives while it
            // is set is a nested one and returns before a second query starts.
            if (_isEntListChanging)
                // 如果是站点列表引起的选项卡切换，则不应在处理
                return;

            try
            {
                // A non-null sender means the call came from a real tab switch, from
                // ChangeSelectedOwner or from a site-list selection that bubbled up to the tab
                // control, which LvEntList_SelectionChanged has already handled; only then, or on
                // another tab, is the flag set. A null sender comes from PageLoaded or
                // btnQuery_Click, which leave the flag clear so the site handler can run.
                if (sender != null && (tabControl1.SelectedItem != tiEntTabItem || (e as RoutedEventArgs)?.OriginalSource == lvEntList))
                {
                    // 如果是手工的选项卡切换，则站点列表里的也应该切换
                    _isEntListChanging = true;
                }
                // When the flag is set and the site tab is active, LvEntList_SelectionChanged
                // returns at once. For example, clicking the organ tab sets the flag and runs the
                // organ handler, which does not check the flag. ChangeSelectedOwner on the site
                // tab passes a null e, so the flag stays clear and the site handler reloads.
                if (tabControl1.SelectedItem == tiEntTabItem)
                {
                    // 站点列表
                    LvEntList_SelectionChanged(null, null);
                }
                else if (tabControl1.SelectedItem == tiOrganTabItem)
                {
                    // 组织机构树
                    tvOrganTree_SelectedItemChanged(null, null);
                }
                else
                {
                    // 角色树
                    tvRoleTree_SelectedItemChanged(null, null);
                }
            }
            finally
            {
                // Clearing the flag in finally means a handler that throws cannot leave later tab
                // or site events blocked.
                _isEntListChanging = false;
            }

        }

        /// <summary>
        /// 获取当前选择站点的组织机构和角色数据表
        /// </summary>
        /// <param name="currEntCode"></param>
        private void GetOrganAndRoleTable(string currEntCode)
        {
            // Administrators send an empty user id and all other users send their own id to both
            // lookups; the tables that come back replace the shared fields used by the converters,
            // both trees, btnRoleRight_Click and the dialogs.
            string userId = LoginUserInfo.Current.IsAdmin ? "" : LoginUserInfo.Current.UserId;
            _organTable = GlobalService.GetOrganTable(currEntCode, userId);
            _organConverter.DataTable = _organTable;//用于用户ID对部门名称的转换

            _roleTable = GlobalService.GetRoleTable(currEntCode, userId);//用于用户ID对角色名称的转换
            _roleConverter.DataTable = _roleTable;
        }

        /// <summary>
        /// 当选择的站点发生变化时
        /// </summary>
        private void LvEntList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Returns while tabControl1_SelectionChanged is dispatching, so one site change is not
            // loaded both from the tab handler and from here.
            if (_isEntListChanging)
                // 如果是因左侧切换教导致的站点列表改变，则不要再理睬
                return;

            DataRowView currAeItem = lvEntList.SelectedItem as DataRowView;
            // Nothing is done when no site row is selected.
            if (currAeItem == null)
                return;
            string currEntCode = (string)currAeItem["ENT_CODE"];
            try
            {
                // 取消值变化事件
                tvOrganTree.SelectedItemChanged -= tvOrganTree_SelectedItemChanged;
                // The tree handlers are off while the trees are cleared, so clearing them does not
                // start a query against the old site's tables.
                tvRoleTree.SelectedItemChanged -= tvRoleTree_SelectedItemChanged;

                // 清空树
                tvOrganTree.Items.Clear();
                // Each tree handler builds its tree only when Items.Count is 0, so clearing both
                // here makes them rebuild from the new site's tables the next time they run.
                tvRoleTree.Items.Clear();
                // 获得组织机构数据表和角色数据表
                GetOrganAndRoleTable(currEntCode);

                // 重设值变化事件
                tvOrganTree.SelectedItemChanged += tvOrganTree_SelectedItemChanged;
                tvRoleTree.SelectedItemChanged += tvRoleTree_SelectedItemChanged;

                // The query that follows runs for whichever tab is active, which is normally the
                // site tab when this handler does real work.
                _totalNum = 0;
                pcUsers.ExecuteQuery();
            }
            catch (Exception ex)
            {
                // Any failure while loading the tables or starting the query is shown as a
                // warning, and the trees stay empty until the next attempt.
                ShowWarning(ex.Message, "", System.Windows.MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// 当选择的组织机构发生变化时
        /// </summary>
        private void tvOrganTree_SelectedItemChanged(object sender, EventArgs e)
        {
            // The site row is read first because the tree-building branch needs ENT_CODE if the
            // tables are not loaded yet.
            var currAeItem = lvEntList.SelectedItem as DataRowView;
            string currEntCode = (string)currAeItem["ENT_CODE"];
            try
            {
                // The tree is built on the first visit after a site change, and its handler is
                // detached during the build so that SetSelectedItem below does not call this
                // method again.
                if (tvOrganTree.Items.Count == 0)
                {
                    //构造组织机构树
                    tvOrganTree.SelectedItemChanged -= tvOrganTree_SelectedItemChanged;

                    // This branch covers the start-up path where a single site hides the site tab:
                    // PageLoaded selects the row with the site handler off and goes straight to
                    // the organ tab, so the tables are loaded here.
                    if (_organTable == null)
                    {
                        GetOrganAndRoleTable(currEntCode);
                    }

                    // Non-administrators pass their own organ id to ShowOrganTree, while
                    // administrators pass 0 together with IsAdmin true.
                    long organId = LoginUserInfo.Current.IsAdmin ? 0 : LoginUserInfo.Current.OrganId;
                    DbUtils.ShowOrganTree(tvOrganTree, _organTable, organId, LoginUserInfo.Current.IsAdmin, (item, row) =>
                    {
                        item.HasIcon = true;
                        item.IconUri = new Uri("/Dorsavo.Platform.SysMng;component/Images/Web.png", UriKind.Relative);
                    });

                    // Every node first gets the leaf icon from the callback, and the recursive
                    // pass then gives the folder icon to each node that has children.
                    SetOrganParentIcon(tvOrganTree.Items);

                    // 设置选择项
                    TelleraTreeViewItem tsiOrgan = tvOrganTree.Items[0] as TelleraTreeViewItem;
                    // The first top-level node is expanded and selected, so the null check below
                    // passes right after a build.
                    tsiOrgan.IsExpanded = true;
                    tvOrganTree.SetSelectedItem(tsiOrgan);

                    tvOrganTree.SelectedItemChanged += tvOrganTree_SelectedItemChanged;
                }

                // When the tree has nodes but none is selected, no query is run.
                if (tvOrganTree.SelectedItem == null)
                    // 如果尚未选择节点，则不做处理
                    return;

                // The count is reset before the organ-filtered query so the first page does not
                // reuse another filter's total.
                _totalNum = 0;
                pcUsers.ExecuteQuery();
            }
            catch (Exception ex)
            {
                ShowWarning(ex.Message, "", System.Windows.MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// 设置父节点的图标
        /// </summary>
        /// <param name="items"></param>
        private void SetOrganParentIcon(ItemCollection items)
        {
            // Goes through every level depth-first; a node with children gets the folder icon, and
            // leaves keep the icon set when the tree was built.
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
        /// 当选择的角色发生变化时
        /// </summary>
        private void tvRoleTree_SelectedItemChanged(object sender, EventArgs e)
        {
            try
            {
                // _roleTable must already hold the current site's roles; GetOrganAndRoleTable
                // fills it, either on a site change or on the organ tree's first build.
                if (tvRoleTree.Items.Count == 0)
                {
                    //构造角色树
                    tvRoleTree.SelectedItemChanged -= tvRoleTree_SelectedItemChanged;

                    // As with the organ tree, non-administrators pass their own role id and
                    // administrators pass 0 with IsAdmin true.
                    long roleId = LoginUserInfo.Current.IsAdmin ? 0 : LoginUserInfo.Current.RoleId;

                    DbUtils.ShowRoleTree(tvRoleTree, _roleTable, roleId, LoginUserInfo.Current.IsAdmin, (item, row) =>
                    {
                        item.HasIcon = true;
                        item.IconUri = new Uri("/Dorsavo.Platform.SysMng;component/Images/Role.png", UriKind.Relative);
                    });

                    // Folder icons for parent role nodes are set after the build, the same way as
                    // for the organ tree.
                    SetRoleParentIcon(tvRoleTree.Items);

                    // 设置选择项
                    TelleraTreeViewItem tsiRole = tvRoleTree.Items[0] as TelleraTreeViewItem;
                    tsiRole.IsExpanded = true;
                    tvRoleTree.SetSelectedItem(tsiRole);

                    tvRoleTree.SelectedItemChanged += tvRoleTree_SelectedItemChanged;
                }

                if (tvRoleTree.SelectedItem == null)
                    // 如果尚未选择节点，则不做处理
                    return;

                // The role-filtered query also starts with a count of 0.
                _totalNum = 0;
                pcUsers.ExecuteQuery();
            }
            catch (Exception ex)
            {
                ShowWarning(ex.Message, "", System.Windows.MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// 设置父节点的图标
        /// </summary>
        /// <param name="items"></param>
        private void SetRoleParentIcon(ItemCollection items)
        {
            foreach (TelleraTreeViewItem item in items)
            {
                if (item.HasItems)
                {
                    item.IconUri = new Uri("/Dorsavo.Platform.SysMng;component/Images/WebFolder.png", UriKind.Relative);
                }
                // The recursion continues through SetOrganParentIcon, which applies the same
                // folder icon, so every level below the top is handled the same way.
                SetOrganParentIcon(item.Items);
            }
        }

        /// <summary>
        /// 显示总数
        /// </summary>
        /// <param name="countType"></param>
        /// <param name="totalCount"></param>
        private void ShowTotalCount(int countType, int totalCount)
        {
            // 0 writes to the site label, 1 to the organ label, and any other value to the role
            // label.
            if (countType == 0)
                lblTotalCount.Text = totalCount.ToString();
            else if (countType == 1)
                lblOrganUserCount.Text = totalCount.ToString();
            else
                lblRoleUserCount.Text = totalCount.ToString();
        }

        /// <summary>
        /// 当用户列表选择发生变化时
        /// </summary>
        private void dgUsers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With a row selected, the station button follows STATION_LIMIT, the authorize button
            // follows AUTHORIZE_HANDON, and the role button is always on; a null or unreadable
            // flag counts as false.
            DataRowView currUserRow = dgUsers.SelectedItem as DataRowView;
            if (currUserRow != null)
            {
                btnSetStation.IsEnabled = DbValueConvert.ToBoolean(currUserRow["STATION_LIMIT"], false);
                btnSetRole.IsEnabled = true;
                btnSetAuthorize.IsEnabled = DbValueConvert.ToBoolean(currUserRow["AUTHORIZE_HANDON"], false);

                // The selected row is scrolled into view at column 1.
                dgUsers.ScrollIntoView(currUserRow, dgUsers.Columns[1]);

                string userId = currUserRow["USER_ID"].ToString();
                // btnEdit_Click calls this method with a null sender after saving; then only the
                // buttons and the picture are refreshed, and the three detail grids keep the data
                // they already show.
                if (sender != null)
                {
                    // 重设登录站点、继承角色和授权角色的值
                    List<QueryNode> nodes = new List<QueryNode>();
                    QueryNode node1 = OQL.Select(OQL.AllProperty("SYS_USERSTATION")).From("SYS_USERSTATION")
                        .Where(OQL.Property("USER_ID") == OQL.Constant(userId));
                    QueryNode node2 = OQL.Select(OQL.AllProperty("SYS_USERROLE")).From("SYS_USERROLE")
                        .Where(OQL.Property("USER_ID") == OQL.Constant(userId));
                    QueryNode node3 = OQL.Select(OQL.AllProperty("SYS_USERAUTHORIZE")).From("SYS_USERAUTHORIZE")
                        .Where(OQL.Property("USER_ID") == OQL.Constant(userId));


                    nodes.Add(node1);
                    nodes.Add(node2);
                    nodes.Add(node3);

                    // The three queries run as one batch, and the result tables follow the order
                    // they were added: 0 is stations, 1 is inherited roles, 2 is authorizable
                    // roles.
                    TelleraDataSet dataSet = QueryService.ExecuteSelect(nodes);

                    dgUserStation.ItemsSource = dataSet[0].DefaultView;
                    SetGridHeader(tabUserStation, "用户可登录站点", dataSet[0].Rows.Count);

                    dgUserRole.ItemsSource = dataSet[1].DefaultView;
                    SetGridHeader(tabUserRole, "用户可继承角色", dataSet[1].Rows.Count);

                    dgUserAuthorize.ItemsSource = dataSet[2].DefaultView;
                    SetGridHeader(tabUserAuthorize, "用户可授权角色", dataSet[2].Rows.Count);
                }

                // The picture is refreshed for every selected row, including when the sender is
                // null.
                ShowCurrRowHeadPic(currUserRow.Row as TelleraDataRow);
            }
            else
            {
                // With no selected row, the buttons are turned off, the detail grids are unbound,
                // their headers lose the count, and the picture is reset.
                btnSetStation.IsEnabled = false;
                btnSetRole.IsEnabled = false;
                btnSetAuthorize.IsEnabled = false;
                dgUserStation.ItemsSource = null;
                SetGridHeader(tabUserStation, "用户可登录站点", 0);
                dgUserRole.ItemsSource = null;
                SetGridHeader(tabUserRole, "用户可继承角色", 0);
                dgUserAuthorize.ItemsSource = null;
                SetGridHeader(tabUserAuthorize, "用户可授权角色", 0);
                imgHeadPic.InitShow();
            }
        }

        /// <summary>
        /// 设置页标题
        /// </summary>
        /// <param name="item"></param>
        /// <param name="title"></param>
        /// <param name="recordCount"></param>
        private static void SetGridHeader(TelleraTabItem item, string title, int recordCount)
        {
            // For example, title T with 3 records gives the header T(3), and 0 records gives just
            // T.
            if (recordCount == 0)
                item.Header = title;
            else
                item.Header = string.Format("{0}({1})", title, recordCount);
        }

        /// <summary>
        /// 显示当前用户的头像
        /// </summary>
        /// <param name="userRow"></param>
        private void ShowCurrRowHeadPic(TelleraDataRow userRow)
        {
            // An image already stored in the row's LocalTag is shown without a download; otherwise
            // a non-blank HEADPIC_FILENAME is downloaded, and a blank or missing name shows an
            // empty picture.
            TagImgInfo tagInfo = userRow.LocalTag as TagImgInfo;
            if (tagInfo != null)
            {
                imgHeadPic.ShowImagePic(tagInfo.ImgContent);
                return;
            }

            string headsculptureFilename = DbValueConvert.ToString(userRow["HEADPIC_FILENAME"], "");
            if (!string.IsNullOrWhiteSpace(headsculptureFilename))
                imgHeadPic.DownloadImage(headsculptureFilename);
            else
                imgHeadPic.ShowImagePic(null);
        }

        #region 按钮操作

        private void btnRoleRight_Click(object sender, RoutedEventArgs e)
        {
            // Works on the node selected in the role tree, whichever left tab is active.
            TelleraTreeViewItem tsi = tvRoleTree.SelectedItem;
            if (tsi == null)
                return;

            RoleCodeData roleCode = null;
            // Compares each row's ROLE_ID as text with the node's TreeId and stops at the first
            // match; with no match, nothing is opened.
            foreach (DataRow r in _roleTable.Rows)
            {
                if (DbValueConvert.ToString(r["ROLE_ID"], "") == tsi.TreeId)
                {
                    roleCode = new RoleCodeData(r);
                    break;
                }
            }

            if (roleCode == null)
                return;

            // isOwn is true only for a non-administrator whose own RoleId equals this role, and
            // HideFlowSet defaults to false when the context value is missing or unreadable.
            bool isOwn = !LoginUserInfo.Current.IsAdmin && LoginUserInfo.Current.RoleId == roleCode.ROLE_ID;
            bool hideFlowSet = DbValueConvert.ToBoolean(TelleraContext["HideFlowSet"], false);
            Tellera202_RightSet.ShowForm(roleCode, isOwn, hideFlowSet);
        }

        #region 增删改

        private void btnAdd_Click(object sender, EventArgs e)
        {
            // 验证
            if (dgUsers.ItemsSource == null)
                return;

            // The new row goes into the grid's current page view before the dialog opens, so the
            // dialog starts from the defaults below.
            DataView dataView = dgUsers.ItemsSource as DataView;
            DataRowView currRow = dataView.AddNew();
            currRow["ISSELECTED"] = false;
            // ENT_CODE comes from the selected site, and ORGAN_ID and ROLE_ID come from the
            // selected tree nodes when there are any; otherwise they stay unset.
            currRow["ENT_CODE"] = (lvEntList.SelectedItem as DataRowView)["ENT_CODE"];
            // The row starts with an encrypted initial password.
            currRow["USER_PSWD"] = AppService.GlobalService.EncryptPswd("123456");//初始密码
            if (tvOrganTree.SelectedItem != null)
                currRow["ORGAN_ID"] = tvOrganTree.SelectedItem.TreeId;

            if (tvRoleTree.SelectedItem != null)
                currRow["ROLE_ID"] = tvRoleTree.SelectedItem.TreeId;

            currRow["HEADSHIP"] = 1;
            // PASSDATE and CREATE_TIME get the same server time value.
            currRow["PASSDATE"] = currRow["CREATE_TIME"] = DbUtils.GetServerDateTime(0);
            currRow["STATE"] = 0;

            currRow["AUTHORIZE_HANDON"] = false;
            currRow["STATION_LIMIT"] = false;
            currRow["IS_ORGAN_LEADER"] = false;
            currRow["SEX"] = 1; //男

            var data = DynamicBuilder.ToDynamicEntity<DynamicData>(currRow);
            // Mode 1 of the edit dialog receives a dynamic entity built from the row, plus the
            // current organ and role tables.
            var result = Tellera203_Edit.ShowForm(1, data, _organTable, _roleTable, true, true);
            if (result)
            {
                try
                {
                    // AcceptChanges applies to the whole page table, not only to the new row.
                    dataView.Table.AcceptChanges();
                    dgUsers.SelectedItem = currRow;
                }
                catch (Exception ex)
                {
                    // On failure, RejectChanges undoes every pending change in the page table,
                    // which removes the just-added row.
                    dataView.Table.RejectChanges();
                    ShowWarning(ex.Message, "", System.Windows.MessageBoxButton.OK);
                }
            }
            else
            {
                // When the dialog is cancelled, deleting the still-added row removes it from the
                // table entirely.
                currRow.Delete();
            }
        }

        private void btnEdit_Click(object sender, EventArgs e)
        {
            DataRowView currRow = dgUsers.SelectedItem as DataRowView;
            if (currRow == null)
                return;

            string currUserId = DbValueConvert.ToString(currRow["USER_ID"], "");
            // The system administrator and the logged-in user are refused before any dialog opens.
            if (currUserId == LoginUserInfo.Current.AdminId)
            {
                ShowWarning("不可修改系统管理员！", "", System.Windows.MessageBoxButton.OK);
                return;
            }

            if (currUserId == LoginUserInfo.Current.UserId)
            {
                ShowWarning("当前登录用户只能由上级管理员修改！", "", System.Windows.MessageBoxButton.OK);
                return;
            }

            var data = DynamicBuilder.ToDynamicEntity<DynamicData>(currRow);
            // The same dialog in mode 2 edits an entity built from the selected row.
            var result = Tellera203_Edit.ShowForm(2, data, _organTable, _roleTable, true, true);
            if (result)
            {
                try
                {
                    // DataEntities is cleared first so that DataSaves receives only this user's
                    // entity.
                    DataEntities.Clear();
                    DataEntities.Add(data);
                    DataSaves(0, "", "", null);
                    currRow.Row.Table.AcceptChanges();
                    // A null sender refreshes only the buttons and the picture, leaving the detail
                    // grids as they are.
                    dgUsers_SelectionChanged(null, null);
                }
                catch (Exception ex)
                {
                    currRow.Row.Table.RejectChanges();
                    WpfCtrlUtils.ShowWarning(this, ex.Message, "", System.Windows.MessageBoxButton.OK);
                }
            }
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            // 验证
            DataRowView currRow = dgUsers.SelectedItem as DataRowView;
            if (currRow == null)
                return;

            string currUserId = DbValueConvert.ToString(currRow["USER_ID"], "");
            if (currUserId == LoginUserInfo.Current.AdminId)
            {
                ShowWarning("不可删除系统管理员！", "", System.Windows.MessageBoxButton.OK);
                return;
            }

            if (currUserId == LoginUserInfo.Current.UserId)
            {
                ShowWarning("当前登录用户只能由上级管理员删除！", "", System.Windows.MessageBoxButton.OK);
                return;
            }

            // 提示
            MessageBoxResult m = ShowWarning("确定删除当前用户吗？", "", MessageBoxButton.YesNo);
            // Any answer other than No goes on with the deletion.
            if (m == MessageBoxResult.No)
                return;

            ShowWaitPrompt("");
            try
            {
                // The file name and site code are read before Delete because a deleted DataRow no
                // longer gives access to its current values.
                string headsculptureFilename = DbValueConvert.ToString(currRow["HEADPIC_FILENAME"], "");
                string entCode = DbValueConvert.ToString(currRow["ENT_CODE"], "");

                //开始删除关联表数据
                DataDictHelper.AssociateDelete(currRow.Row.Table.TableName, "USER_ID", currUserId, entCode);

                currRow.Delete();
                currRow.Row.Table.AcceptChanges();
                if (!string.IsNullOrEmpty(headsculptureFilename))
                {
                    // 删除服务器文件
                    try
                    {
                        // Errors from removing the picture file are ignored, so a missing file
                        // does not undo a deletion that has already finished.
                        FileFtpService.DeleteFromServer(headsculptureFilename, "", 0);
                    }
                    catch { }
                }
            }
            catch (Exception ex)
            {
                currRow.Row.Table.RejectChanges();
                WpfCtrlUtils.ShowWarning(this, ex.Message, "", MessageBoxButton.OK);
            }
            finally
            {
                // The wait prompt shown before the try is closed on every path.
                this.CloseWaitPrompt();
            }
        }

        #endregion

        #region 设置操作 

        private void btnSetStation_Click(object sender, RoutedEventArgs e)
        {
            DataRowView currRow = dgUsers.SelectedItem as DataRowView;
            if (currRow == null)
                return;

            string currUserId = currRow["USER_ID"].ToString();
            if (LoginUserInfo.Current.AdminId == currUserId)
            {
                // For the system administrator the station tab is brought to the front along with
                // the warning.
                ShowWarning("不能设置系统管理员可登录站点！", "", System.Windows.MessageBoxButton.OK);
                tsDataGrid.SelectedItem = tabUserStation;
                return;
            }

            if (currUserId == LoginUserInfo.Current.UserId)
            {
                ShowWarning("当前登录用户只能由上级管理员设置！", "", System.Windows.MessageBoxButton.OK);
                return;
            }

            Tellera203_OperStation dlg = new Tellera203_OperStation(currUserId);
            bool? result = dlg.ShowDialog();
            // A null or false dialog result counts as cancelled; on OK the user's SYS_USERSTATION
            // rows are queried again and bound with a new header count.
            if (result ?? false)
            {
                tsDataGrid.SelectedItem = tabUserStation;
                TelleraDataTable stationTable = QueryService.ExecuteSelect(OQL.Select(OQL.AllProperty("SYS_USERSTATION")).From("SYS_USERSTATION")
                    .Where(OQL.Property("USER_ID") == OQL.Constant(currUserId)));
                SetGridHeader(tabUserStation, "用户可登录站点", stationTable.Rows.Count);
                dgUserStation.ItemsSource = stationTable.DefaultView;


            }
        }

        private void btnSetRole_Click(object sender, RoutedEventArgs e)
        {
            // 验证
            DataRowView currRow = dgUsers.SelectedItem as DataRowView;
            if (currRow == null)
                return;

            string currUserId = currRow["USER_ID"].ToString();
            if (LoginUserInfo.Current.AdminId == currUserId)
            {
                ShowWarning("不能设置系统管理员可继承角色！", "", System.Windows.MessageBoxButton.OK);
                tsDataGrid.SelectedItem = tabUserRole;
                return;
            }

            if (currUserId == LoginUserInfo.Current.UserId)
            {
                ShowWarning("当前登录用户只能由上级管理员设置！", "", System.Windows.MessageBoxButton.OK);
                return;
            }

            // The user's ROLE_ID, or 0 when it is empty or unreadable, is passed as the owner role
            // together with a single user id.
            long currUserRoleId = DbValueConvert.ToInt64(currRow["ROLE_ID"], 0L);
            ChangeUserRoles(currUserId, currUserRoleId);
        }

        private void btnSetAuthorize_Click(object sender, RoutedEventArgs e)
        {
            DataRowView currRow = dgUsers.SelectedItem as DataRowView;
            if (currRow == null)
                return;

            string currUserId = currRow["USER_ID"].ToString();
            if (LoginUserInfo.Current.AdminId == currUserId)
            {
                ShowWarning("不能设置系统管理员可授权角色！", "", System.Windows.MessageBoxButton.OK);
                tsDataGrid.SelectedItem = tabUserAuthorize;
                return;
            }

            if (currUserId == LoginUserInfo.Current.UserId)
            {
                ShowWarning("当前登录用户只能由上级管理员设置！", "", System.Windows.MessageBoxButton.OK);
                return;
            }

            long currUserRoleId = DbValueConvert.ToInt64(currRow["ROLE_ID"], 0L);
            // The authorize dialog receives the user's role id and the current site's role table.
            Tellera203_OperAuthorize dlg = new Tellera203_OperAuthorize(currUserId, currUserRoleId, _roleTable);
            bool? result = dlg.ShowDialog();
            if (result ?? false)
            {
                // After OK the authorize tab is brought to the front and reloaded from
                // SYS_USERAUTHORIZE for this user.
                tsDataGrid.SelectedItem = tabUserAuthorize;
                TelleraDataTable authorizeTable = QueryService.ExecuteSelect(OQL.Select(OQL.AllProperty("SYS_USERAUTHORIZE")).From("SYS_USERAUTHORIZE")
                    .Where(OQL.Property("USER_ID") == OQL.Constant(currUserId)));
                SetGridHeader(tabUserAuthorize, "用户可授权角色", authorizeTable.Rows.Count);
                dgUserAuthorize.ItemsSource = authorizeTable.DefaultView;
            }
        }

        #endregion

        #region 查询操作

        private void edtQuery_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // The key is marked as handled so that Enter is not processed again after the
                // search.
                e.Handled = true;
                btnQuery_Click(sender, e);
            }
        }

        private void btnQuery_Click(object sender, EventArgs e)
        {
            // Blank text goes back to the active tab's paged listing; the null sender leaves
            // _isEntListChanging clear so the site handler can also run.
            if (string.IsNullOrWhiteSpace(edtQuery.Text))
            {
                tabControl1_SelectionChanged(null, null);
                return;
            }

            var currAeItem = lvEntList.SelectedItem as DataRowView;
            string currEntCode = (string)currAeItem["ENT_CODE"];
            string userIdOrName = edtQuery.Text;

            // The search bypasses the pager, so the result is bound directly and neither _totalNum
            // nor the count labels change.
            ShowWaitPromptAsync("正在查询...", ee =>
            {
                TelleraDataTable objTable = SysMngMiscService.Tellera203_QueryUser(currEntCode, userIdOrName);
                ee.Result = objTable;
            },
            ee =>
            {
                TelleraDataTable objTable = ee.Result as TelleraDataTable;
                // When nothing is found, a warning is shown, focus goes back to the search box,
                // and the grid keeps what it showed before.
                if (objTable.Rows.Count == 0)
                {
                    this.ShowWarning(string.Format("用户ID或名称为“{0}”的用户不存在！", edtQuery.Text), "", System.Windows.MessageBoxButton.OK);
                    edtQuery.Focus();
                    return;
                }

                this.dgUsers.ItemsSource = objTable.DefaultView;
                this.DefaultView_ListChanged(null, null);
                objTable.DefaultView.ListChanged += DefaultView_ListChanged;
                dgUsers.SelectedIndex = 0;
            });
        }

        private void DefaultView_ListChanged(object sender, System.ComponentModel.ListChangedEventArgs e)
        {
            // Always reads the grid's current ItemsSource, so an event from an earlier table's
            // view only re-checks the current one; pnlNoInfo is visible when the view has 0 rows.
            DataView dv = dgUsers.ItemsSource as DataView;
            pnlNoInfo.Visibility = dv.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        #endregion

        #region 查看操作

        private void btnMenuView_Click(object sender, RoutedEventArgs e)
        {
            DataRowView currRow = dgUsers.SelectedItem as DataRowView;
            if (currRow == null)
                return;

            // The menu view dialog gets the selected user's id as a string.
            Tellera203_MenuView dlg = new Tellera203_MenuView(currRow["USER_ID"].ToString());
            dlg.ShowDialog();
        }

        #endregion

        #region 修改所属
        /// <summary>
        /// 修改所属部门
        /// </summary>
        private void btnChangeOrgan_Click(object sender, RoutedEventArgs e)
        {
            ChangeSelectedOwner(1);
        }

        private void btnChangeRole_Click(object sender, RoutedEventArgs e)
        {
            ChangeSelectedOwner(2);
        }

        /// <summary>
        /// 修改所属
        /// </summary>
        /// <param name="itype">1：部门；2：角色</param>
        private void ChangeSelectedOwner(int itype)
        {
            DataView dataView = dgUsers.ItemsSource as DataView;
            StringBuilder sb = new StringBuilder();
            // Checked rows are collected, skipping the logged-in user; if none are checked, the
            // selected row is used instead. For example, checked u1, self and u2 give u1,u2, while
            // only self leads to the warning.
            foreach (DataRowView rm in dataView)
            {
                if (DbValueConvert.ToBoolean(rm["ISSELECTED"], false))
                {
                    string userId = rm["USER_ID"].ToString();
                    if (userId != LoginUserInfo.Current.UserId)
                        sb.Append("," + userId);
                }
            }
            if (sb.Length == 0)
            {
                var currRow = dgUsers.SelectedDataRow;
                if (currRow == null)
                {
                    if (itype == 1)
                        ShowWarning("请勾选要修改所属部门的用户！", "", System.Windows.MessageBoxButton.OK);
                    else
                        ShowWarning("请勾选要修改所属角色的用户！", "", System.Windows.MessageBoxButton.OK);
                    return;
                }
                else
                {
                    string userId = currRow["USER_ID"].ToString();
                    if (userId != LoginUserInfo.Current.UserId)
                        sb.Append("," + userId);
                }
            }
            if (sb.Length == 0)
            {
                ShowWarning("不能选择当前登录用户！", "", System.Windows.MessageBoxButton.OK);
                return;
            }

            // Type 1 passes the selected organ node's id and any other type passes the role node's
            // id, or null when there is no node, along with both tables and the comma-separated
            // user ids.
            Tellera203_OrganOrRole dlg = new Tellera203_OrganOrRole(itype,
                itype == 1 ? tvOrganTree.SelectedItem?.TreeId : tvRoleTree.SelectedItem?.TreeId,
                _organTable, _roleTable, sb.ToString().Substring(1));
            bool? result = dlg.ShowDialog();
            if (result ?? false)
            {
                // After OK the active tab's query runs again so that the moved users leave or join
                // the filtered list.
                tabControl1_SelectionChanged(tabControl1, null);
            }
        }

        #endregion

        #region 设置继承角色

        private void btnChangeRoles_Click(object sender, RoutedEventArgs e)
        {
            DataView dataView = dgUsers.ItemsSource as DataView;
            StringBuilder sb = new StringBuilder();
            // currRoleId takes the ROLE_ID of the first checked user who is not the logged-in
            // user; when the method falls back to the selected row, it stays 0.
            long currRoleId = 0;
            foreach (DataRowView rm in dataView)
            {
                if (DbValueConvert.ToBoolean(rm["ISSELECTED"], false))
                {
                    string userId = rm["USER_ID"].ToString();
                    if (userId != LoginUserInfo.Current.UserId)
                    {
                        // Each id is prefixed with ",". For example, two users give ",u1,u2",
                        // and after Substring(1) "u1,u2".
                        sb.Append("," + userId);
                        if (currRoleId == 0)
                            currRoleId = DbValueConvert.ToInt64(rm["ROLE_ID"], 0L);
                    }
                }
            }
            if (sb.Length == 0)
            {
                var currRow = dgUsers.SelectedDataRow;
                if (currRow == null)
                {
                    ShowWarning("请勾选要修改继承角色的用户！", "", System.Windows.MessageBoxButton.OK);
                    return;
                }
                else
                {
                    string userId = currRow["USER_ID"].ToString();
                    if (userId != LoginUserInfo.Current.UserId)
                        sb.Append("," + userId);
                }
            }
            if (sb.Length == 0)
            {
                ShowWarning("不能选择当前登录用户！", "", System.Windows.MessageBoxButton.OK);
                return;
            }

            string userIds = sb.ToString().Substring(1);
            ChangeUserRoles(userIds, currRoleId);
        }

        private void ChangeUserRoles(string userIds, long ownerRoleId)
        {
            // userIds holds either one id or a comma-separated list, and ownerRoleId is the role
            // the dialog starts from.
            Tellera203_OperRole dlg = new Tellera203_OperRole(userIds, ownerRoleId, _roleTable);
            bool? result = dlg.ShowDialog();
            if (result ?? false)
            {
                tsDataGrid.SelectedItem = tabUserRole;
                var currUserRow = dgUsers.SelectedItem as DataRowView;
                // The reload uses the grid's selected row, not userIds, so after a change to
                // several users the tab shows the roles of whichever user is selected.
                TelleraDataTable roleTable = QueryService.ExecuteSelect(OQL.Select(OQL.AllProperty("SYS_USERROLE")).From("SYS_USERROLE")
                    .Where(OQL.Property("USER_ID") == OQL.Constant(currUserRow["USER_ID"])));
                SetGridHeader(tabUserRole, "用户可继承角色", roleTable.Rows.Count);
                dgUserRole.ItemsSource = roleTable.DefaultView;
            }
        }
        #endregion
        #endregion
    }

}
