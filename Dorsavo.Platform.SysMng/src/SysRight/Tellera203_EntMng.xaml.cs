/*
 * Manages the user rows of one enterprise code on a single page. Users can be browsed by organ
 * tree or role tree through a pager, added, edited and deleted, given login stations, searched by
 * name or phone, and imported or exported. PageLoaded reads the page options from TelleraContext,
 * loads the organ and role tables once, wires the handlers and then calls
 * tabControl1_SelectionChanged. That call builds the selected tree on first use and calls
 * pcUsers.ExecuteQuery. The pager then calls pcUsers_OnExecuteQuerying, which fetches one page
 * from SysMngMiscService and hands it back through QueryedCallback, and pcUsers_OnExecuteQueryed
 * binds it to dgUsers. _totalNum carries the record count between those steps, and the organ and
 * role tables are shared by the converters, the edit form, import and export.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Dorsavo.Business;
using Dorsavo.Common;
using Dorsavo.Controls;
using Dorsavo.Converter;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.Query;
using Dorsavo.Utils;
using Dorsavo.Windows;
using Dorsavo.AppService;
using Dorsavo.HotService;
using Dorsavo.Platform.SysMng.Services;

namespace Dorsavo.Platform.SysRight
{
    /// <summary>
    /// 员工管理。
    /// </summary>
    public partial class Tellera203_EntMng : PageBase
    {
        /// <summary>
        /// Enterprise code used by every query, new row and imported row; it comes from the
        /// ENT_CODE context value, or from the login user when that value is blank.
        /// </summary>
        private string _showEntCode;
        /// <summary>
        /// Organ rows loaded once in PageLoaded. They build the organ tree, back the name converter
        /// and edit form, and turn names into IDs on import and IDs into names on export.
        /// </summary>
        private DataTable _organTable;
        /// <summary>
        /// Role rows loaded once in PageLoaded, used in the same ways as _organTable but for roles.
        /// </summary>
        private DataTable _roleTable;
        /// <summary>
        /// Converter taken from LayoutRoot resources; PageLoaded gives it the ID and name field
        /// names and the loaded table.
        /// </summary>
        private IdToNameConverter _organConverter;
        private IdToNameConverter _roleConverter;
        private bool _isShowOrgan;      // true:显示部门用户, false:不显示
        private bool _isShowRole;       // true:显示角色用户, false:不显示
        /// <summary>
        /// Record count shared by the query steps: the tree handlers set it to -1 before a fresh
        /// query, it is passed to the paged service, and it is replaced by the count the service
        /// returns.
        /// </summary>
        private int _totalNum;

        /// <summary>
        /// 建构函数。
        /// </summary>
        public Tellera203_EntMng()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 当页面加载成功后执行此方法。
        /// </summary>
        /// <param name="e">页面当加载成功后事件参数。</param>
        protected override void PageLoaded(RoutedEventArgs e)
        {
            // Users that are neither admin nor authorized only see the prompt; nothing below runs,
            // so no handlers are attached and no data is loaded.
            if (!LoginUserInfo.Current.IsAdmin && !LoginUserInfo.Current.HasAuthorize)
            {
                ShowRightPrompt("只有授权权限的用户才可进入此界面！");
                return;
            }

            // Handlers are detached so that filling the combo and setting SelectedIndex below does
            // not start queries before the fields they read are set; they are attached again at
            // the end.
            cmbUserTag.SelectionChanged -= CmbUserTag_SelectionChanged;
            tabControl1.SelectionChanged -= tabControl1_SelectionChanged;
            tvOrganTree.SelectedItemChanged -= tvOrganTree_SelectedItemChanged;
            tvRoleTree.SelectedItemChanged -= tvRoleTree_SelectedItemChanged;
            pcUsers.OnExecuteQuerying -= pcUsers_OnExecuteQuerying;
            pcUsers.OnExecuteQueryed -= pcUsers_OnExecuteQueryed;

            // An empty value shows internal staff and lets the tree filter the query; the "XCX"
            // value is passed as userTag instead and makes the query ignore the tree.
            cmbUserTag.Items.Add(new TextValueItem("内部人员", ""));
            cmbUserTag.Items.Add(new TextValueItem("小程序用户", "XCX"));
            cmbUserTag.DisplayMemberPath = "Text";
            cmbUserTag.SelectedValuePath = "Value";
            cmbUserTag.SelectedIndex = 0;

            dgUsers.AutoGenerateColumns = false;
            dgUsers.HasLayoutHelper = false;    // 去掉布局辅助(主要为提高EmsDataGrid加载速度)。

            // Only the presence of the key is tested; its value is ignored.
            if (TelleraContext.List.ContainsKey("IsHideUserTag"))
            {
                cmbUserTag.Visibility = System.Windows.Visibility.Collapsed;
            }

            this._showEntCode = DbValueConvert.ToString(TelleraContext["ENT_CODE"], "");
            if (string.IsNullOrWhiteSpace(_showEntCode))
            {
                _showEntCode = LoginUserInfo.Current.EntCode;
            }

            // IsShowOrgan defaults to true when absent, but once present only a value above 0
            // turns it on; IsShowRole below defaults to false.
            if (TelleraContext.List.ContainsKey("IsShowOrgan"))
            {
                this._isShowOrgan = (DbValueConvert.ToInt32(TelleraContext["IsShowOrgan"], 0) > 0);
            }
            else
            {
                this._isShowOrgan = true;
            }

            if (TelleraContext.List.ContainsKey("IsShowRole"))
            {
                this._isShowRole = (DbValueConvert.ToInt32(TelleraContext["IsShowRole"], 0) > 0);
            }
            else
            {
                this._isShowRole = false;
            }

            // Import and export skip collapsed grid columns, so these switches also decide which
            // columns go into or come from a file.
            if (_isShowOrgan)
            {
                tiOrganTabItem.Visibility = Visibility.Visible;
                colOrganId.Visibility = Visibility.Visible;
                colHeadship.Visibility = Visibility.Visible;
                colIsOrganLeader.Visibility = Visibility.Visible;
                sbiOrganItem.Visibility = Visibility.Visible;
            }
            else
            {
                tiOrganTabItem.Visibility = Visibility.Collapsed;
                colOrganId.Visibility = Visibility.Collapsed;
                colHeadship.Visibility = Visibility.Collapsed;
                colIsOrganLeader.Visibility = Visibility.Collapsed;
                sbiOrganItem.Visibility = Visibility.Collapsed;
            }

            if (_isShowRole)
            {
                tiRoleTabItem.Visibility = System.Windows.Visibility.Visible;
                colRoleId.Visibility = System.Windows.Visibility.Visible;
                sbiRoleItem.Visibility = Visibility.Visible;
            }
            else
            {
                tiRoleTabItem.Visibility = System.Windows.Visibility.Collapsed;
                colRoleId.Visibility = System.Windows.Visibility.Collapsed;
                sbiRoleItem.Visibility = Visibility.Collapsed;
            }

            // A zero width hides the tree panel when neither the organ tab nor the role tab is
            // shown.
            if (!_isShowOrgan && !_isShowRole)
            {
                cdTabLeft.Width = new GridLength(0);
            }
            else
            {
                cdTabLeft.Width = new GridLength(200);
            }


            // The resource is cast with "as", so a missing or differently typed resource leaves
            // null and the next line throws.
            this._organConverter = LayoutRoot.Resources["OrganNameConverter"] as IdToNameConverter;
            _organConverter.IdField = "ORGAN_ID";
            _organConverter.NameField = "ORGAN_NAME";
            _organTable = AppService.GlobalService.GetOrganTable(_showEntCode, "");
            _organConverter.DataTable = _organTable;

            _roleConverter = LayoutRoot.Resources["RoleNameConverter"] as IdToNameConverter;
            _roleConverter.IdField = "ROLE_ID";
            _roleConverter.NameField = "ROLE_NAME";
            _roleTable = AppService.GlobalService.GetRoleTable(_showEntCode, "");
            _roleConverter.DataTable = _roleTable;

            // Set while the handlers are still detached, so the tab change does not query on its
            // own.
            tabControl1.SelectedIndex = 0;

            cmbUserTag.SelectionChanged += CmbUserTag_SelectionChanged;
            tabControl1.SelectionChanged += tabControl1_SelectionChanged;
            tvOrganTree.SelectedItemChanged += tvOrganTree_SelectedItemChanged;
            tvRoleTree.SelectedItemChanged += tvRoleTree_SelectedItemChanged;
            pcUsers.OnExecuteQuerying += pcUsers_OnExecuteQuerying;
            pcUsers.OnExecuteQueryed += pcUsers_OnExecuteQueryed;

            // Initial load: the null sender makes pcUsers.Tag false, so the first page is queried
            // synchronously without a wait prompt.
            tabControl1_SelectionChanged(null, null);
        }

        /// <summary>
        /// Pager callback for one page. With an empty user tag, the selected tab picks the organ
        /// query (tabType 0) or role query (1), filtered by that tree's selected TreeId. With any
        /// other tag, the organ query runs with TreeId "0" whatever tab is shown. The result list
        /// holds the total count at index 0 and the page table at index 1.
        /// </summary>
        private void pcUsers_OnExecuteQuerying(ExecuteQueryingEventArgs args)
        {
            try
            {
                string userTag = DbValueConvert.ToString(cmbUserTag.SelectedValue, "");
                int tabType;
                string treeId = "0";
                if (userTag == "")
                {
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
                }
                else
                {
                    tabType = 0;
                    treeId = "0";
                }
                // pcUsers.Tag was set by the tree handler: true when a real event (non-null
                // sender) started the query, so the work runs in the background behind a wait
                // prompt; otherwise it runs inline.
                bool isLoading = DbValueConvert.ToBoolean(pcUsers.Tag, false);
                if (isLoading)
                {
                    // tabType, treeId and userTag were read from the controls on the UI thread
                    // above, so the background delegate touches no controls.
                    ShowWaitPromptAsync("正在加载数据...", delegate(DoWorkEventArgs ee)
                    {
                        List<Object> results;
                        if (tabType == 0)
                        {
                            results = SysMngMiscService.Tellera203_tvOrganTree_PagerQuery(args.PageIndex, args.PageSize,
                                _showEntCode, userTag, treeId, _totalNum);
                        }
                        else
                        {
                            results = SysMngMiscService.Tellera203_tvRoleTree_PagerQuery(args.PageIndex, args.PageSize,
                                _showEntCode, userTag, treeId, _totalNum);
                        }
                        ee.Result = results;
                    },
                    delegate(RunWorkerCompletedEventArgs ee)
                    {
                        List<Object> results = ee.Result as List<Object>;
                        // _totalNum is updated before QueryedCallback so pcUsers_OnExecuteQueryed
                        // shows the new count.
                        _totalNum = DbValueConvert.ToInt32(results[0], 0);
                        TelleraDataTable queryTable = (TelleraDataTable)results[1];
                        args.QueryedCallback(queryTable, _totalNum);
                    });
                }
                else
                {
                    List<Object> results;
                    if (tabType == 0)
                    {
                        results = SysMngMiscService.Tellera203_tvOrganTree_PagerQuery(args.PageIndex, args.PageSize,
                        _showEntCode, userTag, treeId, _totalNum);
                    }
                    else
                    {
                        results = SysMngMiscService.Tellera203_tvRoleTree_PagerQuery(args.PageIndex, args.PageSize,
                        _showEntCode, userTag, treeId, _totalNum);
                    }
                    _totalNum = DbValueConvert.ToInt32(results[0], 0);
                    TelleraDataTable queryTable = (TelleraDataTable)results[1];
                    args.QueryedCallback(queryTable, _totalNum);
                }
            }
            catch (Exception ex)
            {
                ShowWarning(ex.Message);
            }
        }

        /// <summary>
        /// The pager's table is cast to TelleraDataTable, named SYS_USER and keyed on USER_ID. The
        /// three display-only columns are listed in IgnoreColumns before the view is bound to the
        /// grid.
        /// </summary>
        private void pcUsers_OnExecuteQueryed(DataTable dataTable)
        {
            TelleraDataTable queryTable = dataTable as TelleraDataTable;
            queryTable.TableName = "SYS_USER";
            queryTable.SetPrimaryKey("USER_ID");
            queryTable.IgnoreColumns = new string[] { "ISSELECTED", "ORGAN_NAME", "HEADSHIP_NAME" };
            dgUsers.ItemsSource = queryTable.DefaultView;

            // Sets the empty-list panel for the new view first, then subscribes so later adds and
            // deletes keep the panel in step.
            this.DefaultView_ListChanged(null, null);
            queryTable.DefaultView.ListChanged += DefaultView_ListChanged;

            // The selected tree, not the query path, picks the label. For example, a role node "5"
            // gives 2 and fills lblRoleUserCount, while either tree's root "0" fills
            // lblTotalCount.
            int countType;       // countType: 0-总用户数量，1-部门用户数量，2-角色用户数量。
            if (tabControl1.SelectedItem == this.tiOrganTabItem)
            {
                if (this.tvOrganTree.SelectedItem.TreeId == "0")
                {
                    countType = 0;
                }
                else
                {
                    countType = 1;
                }
            }
            else
            {
                if (this.tvRoleTree.SelectedItem.TreeId == "0")
                {
                    countType = 0;
                }
                else
                {
                    countType = 2;
                }
            }
            // This passes the overall record count returned by the paged query.
            ShowTotalCount(countType, _totalNum);

            // A first row is selected whenever the page has rows, so the detail area follows the
            // new page.
            if (queryTable.Rows.Count > 0)
            {
                dgUsers.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Any non-empty user tag collapses the tree panel, because that query ignores the tree; an
        /// empty tag restores the width that the show flags allow.
        /// </summary>
        private void CmbUserTag_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(DbValueConvert.ToString(cmbUserTag.SelectedValue, "")))
            {
                if (!_isShowOrgan && !_isShowRole)
                {
                    cdTabLeft.Width = new GridLength(0);
                }
                else
                {
                    cdTabLeft.Width = new GridLength(200);
                }
            }
            else
            {
                cdTabLeft.Width = new GridLength(0);
            }

            // The combo is passed as sender, so the refresh counts as a user event and runs
            // asynchronously.
            tabControl1_SelectionChanged(sender, null);
        }

        /// <summary>
        /// Re-queries through the tree of the current tab; any tab other than the organ tab goes to
        /// the role tree.
        /// </summary>
        private void tabControl1_SelectionChanged(object sender, EventArgs e)
        {
            if (this.tabControl1.SelectedItem == this.tiOrganTabItem)
            {
                tvOrganTree_SelectedItemChanged(sender, null);
            }
            else
            {
                tvRoleTree_SelectedItemChanged(sender, null);
            }
        }

        /// <summary>
        /// 部门树选择项已经改变时执行此方法。
        /// </summary>
        /// <param name="sender">event sender。</param>
        /// <param name="e">事件参数。</param>
        private void tvOrganTree_SelectedItemChanged(object sender, EventArgs e)
        {
            // On first use the organ tree is built from _organTable. The handler is detached while
            // its root is selected so that the selection does not start a query of its own. A
            // single query then runs below for the tree's selected item.
            try
            {
                if (tvOrganTree.Items.Count == 0)
                {
                    tvOrganTree.SelectedItemChanged -= tvOrganTree_SelectedItemChanged;

                    DbUtils.ShowOrganTree(tvOrganTree, _organTable, 0, true, delegate(TelleraTreeViewItem item, DataRow row)
                    {
                        item.HasIcon = true;
                        item.IconUri = new Uri("/Dorsavo.Platform.SysMng;component/Images/Web.png", UriKind.Relative);
                    });

                    // Runs after ShowOrganTree so the folder icon replaces the per-item icon on
                    // every node that has children.
                    SetOrganParentIcon(tvOrganTree.Items);

                    TelleraTreeViewItem originItem = tvOrganTree.Items[0] as TelleraTreeViewItem;
                    originItem.IsExpanded = true;
                    tvOrganTree.SetSelectedItem(originItem);
                    tvOrganTree.SelectedItemChanged += tvOrganTree_SelectedItemChanged;
                }

                if (tvOrganTree.SelectedItem == null)
                    return;

                // -1 marks a fresh query, so the service is not handed the count of the previous
                // selection.
                _totalNum = -1;
                pcUsers.Tag = (sender != null);
                pcUsers.ExecuteQuery();
            }
            catch (Exception ex)
            {
                ShowWarning(ex.Message);
            }
        }

        /// <summary>
        /// Walks the whole tree recursively; every item in the collection must be a
        /// TelleraTreeViewItem, or the foreach cast throws.
        /// </summary>
        private void SetOrganParentIcon(ItemCollection items)
        {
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
        /// Same lazy build-then-query sequence as the organ tree, without the icon changes.
        /// </summary>
        private void tvRoleTree_SelectedItemChanged(object sender, EventArgs e)
        {
            try
            {
                if (tvRoleTree.Items.Count == 0)
                {
                    tvRoleTree.SelectedItemChanged -= tvRoleTree_SelectedItemChanged;

                    DbUtils.ShowRoleTree(tvRoleTree, _roleTable, 0, true);
                    TelleraTreeViewItem originItem = tvRoleTree.Items[0] as TelleraTreeViewItem;
                    originItem.IsExpanded = true;
                    tvRoleTree.SetSelectedItem(originItem);

                    tvRoleTree.SelectedItemChanged += tvRoleTree_SelectedItemChanged;
                }

                if (tvRoleTree.SelectedItem == null)
                    return;

                _totalNum = -1;
                pcUsers.Tag = (sender != null);
                pcUsers.ExecuteQuery();
            }
            catch (Exception ex)
            {
                ShowWarning(ex.Message);
            }
        }

        /// <summary>
        /// 显示当前记录总数。
        /// </summary>
        /// <param name="countType">countType: 0-总用户数量，1-部门用户数量，2-角色用户数量。</param>
        /// <param name="totalCount">记录总数。</param>
        private void ShowTotalCount(int countType, int totalCount)
        {
            // Any countType other than 0 or 1 writes to the role label.
            if (countType == 0)
            {
                lblTotalCount.Text = totalCount.ToString();
            }
            else if (countType == 1)
            {
                lblOrganUserCount.Text = totalCount.ToString();
            }
            else
            {
                lblRoleUserCount.Text = totalCount.ToString();
            }
        }

        /// <summary>
        /// Shows the details of the selected user. STATION_LIMIT enables the station button. A
        /// background call loads that user's SYS_USERSTATION rows only when a real event (non-null
        /// sender) raised the call. When btnEdit_Click calls with a null sender, the result stays
        /// null, so the station grid is left as it was and only the head picture is refreshed.
        /// </summary>
        private void dgUsers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                DataRowView userRow = dgUsers.SelectedItem as DataRowView;
                if (userRow != null)
                {
                    this.btnSetStation.IsEnabled = DbValueConvert.ToBoolean(userRow["STATION_LIMIT"], false);

                    this.dgUsers.ScrollIntoView(userRow, dgUsers.Columns[1]);
                    string userId = userRow["USER_ID"].ToString();

                    ShowWaitPromptAsync("", delegate(DoWorkEventArgs ee)
                    {
                        if (sender != null)
                        {
                            QueryNode query = OQL.Select(OQL.AllProperty("SYS_USERSTATION"))
                                         .From("SYS_USERSTATION")
                                         .Where(OQL.Property("USER_ID") == OQL.Constant(userId));
                            ee.Result = QueryService.ExecuteSelect(query);
                        }
                    },
                    delegate(RunWorkerCompletedEventArgs ee)
                    {
                        TelleraDataTable userStationTable = ee.Result as TelleraDataTable;
                        if (userStationTable != null)
                        {
                            this.dgUserStation.ItemsSource = userStationTable.DefaultView;
                            SetGridHeader(this.tabUserStation, "用户可登录终端", userStationTable.Rows.Count);
                        }
                        this.ShowCurrRowHeadPic((TelleraDataRow)userRow.Row);
                    });
                }
                else
                {
                    this.btnSetStation.IsEnabled = false;
                    this.dgUserStation.ItemsSource = null;
                    SetGridHeader(this.tabUserStation, "用户可登录终端", 0);
                    imgHeadPic.InitShow();
                }
            }
            catch (Exception ex)
            {
                ShowWarning(ex.Message);
            }
        }

        /// <summary>
        /// The count is appended only when it is not zero; for example 3 gives "用户可登录终端(3)", while
        /// 0 leaves the bare title.
        /// </summary>
        private static void SetGridHeader(TelleraTabItem item, string title, int recordCount)
        {
            if (recordCount == 0)
            {
                item.Header = title;
            }
            else
            {
                item.Header = string.Format("{0}({1})", title, recordCount);
            }
        }

        /// <summary>
        /// Prefers an image already held in the row's LocalTag. Otherwise it downloads by
        /// HEADPIC_FILENAME, and a blank file name shows an empty picture.
        /// </summary>
        private void ShowCurrRowHeadPic(TelleraDataRow userRow)
        {
            TagImgInfo tagImgInfo = userRow.LocalTag as TagImgInfo;
            if (tagImgInfo != null)
            {
                this.imgHeadPic.ShowImagePic(tagImgInfo.ImgContent);
                return;
            }

            string imgFileName = DbValueConvert.ToString(userRow["HEADPIC_FILENAME"], "");
            if (!string.IsNullOrWhiteSpace(imgFileName))
            {
                this.imgHeadPic.DownloadImage(imgFileName);
            }
            else
            {
                this.imgHeadPic.ShowImagePic(null);
            }
        }

        /// <summary>
        /// AddNew creates a pending row in the bound view, and the defaults below are set before
        /// the edit form opens. Confirming the form commits the row with AcceptChanges and selects
        /// it. Cancelling calls Delete, which drops the pending row.
        /// </summary>
        private void btnAdd_Click(object sender, EventArgs e)
        {
            if (this.dgUsers.ItemsSource == null)
                return;

            DataView defView = this.dgUsers.ItemsSource as DataView;
            DataRowView userRow = defView.AddNew();
            userRow["ISSELECTED"] = false;
            userRow["ENT_CODE"] = _showEntCode;
            userRow["USER_PSWD"] = AppService.GlobalService.EncryptPswd("123456");
            // The organ comes from the organ tree selection even when the organ tab is hidden.
            if (tvOrganTree.SelectedItem != null)
            {
                userRow["ORGAN_ID"] = tvOrganTree.SelectedItem.TreeId;
            }
            // With roles shown, the selected role node is used; otherwise the role comes from
            // element [1] of config value 3002.
            if (_isShowRole)
            {
                if (tvRoleTree.SelectedItem != null)
                {
                    userRow["ROLE_ID"] = tvRoleTree.SelectedItem.TreeId;
                }
            }
            else
            {
                userRow["ROLE_ID"] = AppService.GlobalService.GetConfigValue(3002, "", "0")[1];
            }
            userRow["HEADSHIP"] = 1;
            // The chained assignment gives PASSDATE and CREATE_TIME the same server time.
            userRow["PASSDATE"] = userRow["CREATE_TIME"] = Dorsavo.Utils.DbUtils.GetServerDateTime(0);
            userRow["STATE"] = 0;
            userRow["AUTHORIZE_HANDON"] = false;
            userRow["STATION_LIMIT"] = false;
            userRow["IS_ORGAN_LEADER"] = false;
            userRow["SEX"] = 1;

            DynamicData user = DynamicBuilder.ToDynamicEntity<DynamicData>(userRow);
            if (Tellera203_Edit.ShowForm(TelleraEditKind.Add, user, _organTable, _roleTable, _isShowRole, _isShowOrgan))
            {
                try
                {
                    defView.Table.AcceptChanges();
                    dgUsers.SelectedItem = userRow;
                }
                catch (Exception ex)
                {
                    defView.Table.RejectChanges();
                    ShowWarning(ex.Message);
                }
            }
            else
            {
                userRow.Delete();
            }
        }

        /// <summary>
        /// The system admin and the logged-in user cannot be edited here.
        /// </summary>
        private void btnEdit_Click(object sender, EventArgs e)
        {
            DataRowView userRow = dgUsers.SelectedItem as DataRowView;
            if (userRow == null)
                return;

            string userId = DbValueConvert.ToString(userRow["USER_ID"], "");
            if (userId == LoginUserInfo.Current.AdminId)
            {
                ShowWarning("不可修改系统管理员！");
                return;
            }
            if (userId == LoginUserInfo.Current.UserId)
            {
                ShowWarning("当前登录用户只能由上级管理员修改！");
                return;
            }
            DynamicData user = DynamicBuilder.ToDynamicEntity<DynamicData>(userRow);
            // On confirm, only this entity is placed in DataEntities for DataSaves. After the save
            // the table's changes are accepted. A failure rolls back every pending change in the
            // table with RejectChanges.
            if (Tellera203_Edit.ShowForm(TelleraEditKind.Edit, user, _organTable, _roleTable, _isShowRole, _isShowOrgan))
            {
                try
                {
                    this.DataEntities.Clear();
                    this.DataEntities.Add(user);
                    this.DataSaves();
                    userRow.Row.Table.AcceptChanges();
                    // A null sender refreshes the head picture without reloading the station rows.
                    this.dgUsers_SelectionChanged(null, null);
                }
                catch (Exception ex)
                {
                    userRow.Row.Table.RejectChanges();
                    ShowWarning(ex.Message);
                }
            }
        }

        /// <summary>
        /// Deletes the selected user after the same admin and self checks and a Yes/No
        /// confirmation. The synchronous wait prompt is closed in finally on every path.
        /// </summary>
        private void btnDelete_Click(object sender, EventArgs e)
        {
            DataRowView userRow = dgUsers.SelectedItem as DataRowView;
            if (userRow == null)
                return;

            string userId = DbValueConvert.ToString(userRow["USER_ID"], "");
            if (userId == LoginUserInfo.Current.AdminId)
            {
                ShowWarning("不可删除系统管理员！");
                return;
            }
            if (userId == LoginUserInfo.Current.UserId)
            {
                ShowWarning("当前登录用户只能由上级管理员删除！");
                return;
            }

            if (ShowWarning("确定删除当前用户吗？", "", MessageBoxButton.YesNo) == MessageBoxResult.No)
                return;

            ShowWaitPrompt("");
            try
            {
                // Read before Delete, because a deleted DataRow's current values can no longer be
                // read.
                string imgFileName = DbValueConvert.ToString(userRow["HEADPIC_FILENAME"], "");

                // 先删除和子表关联。
                string entCode = DbValueConvert.ToString(userRow["ENT_CODE"], "");
                // Linked child rows are removed first. If this throws, the user row is not yet
                // deleted and the catch only rejects pending changes.
                DataDictHelper.AssociateDelete("SYS_USER", "USER_ID", userId, entCode);

                // 再删除自身。
                userRow.Delete();
                userRow.Row.Table.AcceptChanges();

                // Removing the picture from the FTP server happens after the row is gone. Its
                // errors are swallowed so a missing file does not undo the delete.
                if (!string.IsNullOrEmpty(imgFileName))
                {
                    try
                    {
                        FileFtpService.DeleteFromServer(imgFileName);
                    }
                    catch { }
                }
            }
            catch (Exception ex)
            {
                userRow.Row.Table.RejectChanges();
                ShowWarning(ex.Message);
            }
            finally
            {
                this.CloseWaitPrompt();
            }
        }

        /// <summary>
        /// Opens the station dialog for the selected user. After a confirmed dialog, the station
        /// rows are reloaded synchronously and the station tab is brought to the front.
        /// </summary>
        private void btnSetStation_Click(object sender, RoutedEventArgs e)
        {
            DataRowView userRow = dgUsers.SelectedItem as DataRowView;
            if (userRow == null)
                return;

            string userId = userRow["USER_ID"].ToString();
            // For the system admin only a warning is shown, and the station tab is brought
            // forward.
            if (LoginUserInfo.Current.AdminId == userId)
            {
                ShowWarning("不能设置系统管理员可登录站点！");
                tsDataGrid.SelectedItem = tabUserStation;
                return;
            }
            if (userId == LoginUserInfo.Current.UserId)
            {
                ShowWarning("当前登录用户只能由上级管理员设置！");
                return;
            }

            Tellera203_OperStation editForm = new Tellera203_OperStation(userId);
            if (editForm.ShowDialog() == true)
            {
                this.tsDataGrid.SelectedItem = this.tabUserStation;
                QueryNode query = OQL.Select(OQL.AllProperty("SYS_USERSTATION"))
                                         .From("SYS_USERSTATION")
                                         .Where(OQL.Property("USER_ID") == OQL.Constant(userId));
                TelleraDataTable userStationTable = QueryService.ExecuteSelect(query);
                SetGridHeader(this.tabUserStation, "用户可登录终端", userStationTable.Rows.Count);
                this.dgUserStation.ItemsSource = userStationTable.DefaultView;
            }
        }

        /// <summary>
        /// Enter runs the search, and Handled stops the key from being processed further.
        /// </summary>
        private void edtQuery_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                e.Handled = true;
                this.btnQuery_Click(sender, e);
            }
        }

        /// <summary>
        /// Blank text reloads through the current tree; the null sender makes that reload
        /// synchronous.
        /// </summary>
        private void btnQuery_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(edtQuery.Text))
            {
                tabControl1_SelectionChanged(null, null);
                return;
            }

            string userNameOrPhone = edtQuery.Text;
            ShowWaitPromptAsync("正在查询...",
            delegate(DoWorkEventArgs ee)
            {
                TelleraDataTable userTable = SysMngMiscService.Tellera203_EntMng_QueryUser(_showEntCode, userNameOrPhone);
                ee.Result = userTable;
            },
            delegate(RunWorkerCompletedEventArgs ee)
            {
                TelleraDataTable userTable = ee.Result as TelleraDataTable;
                // With no match, the warning is shown and the grid keeps its previous rows.
                if (userTable.Rows.Count == 0)
                {
                    ShowWarning(string.Format("用户名或号码为“{0}”的用户不存在！", edtQuery.Text));
                    edtQuery.Focus();
                }
                else
                {
                    dgUsers.ItemsSource = userTable.DefaultView;
                    this.DefaultView_ListChanged(null, null);
                    userTable.DefaultView.ListChanged += DefaultView_ListChanged;
                    dgUsers.SelectedIndex = 0;
                }
            });
        }

        /// <summary>
        /// Reads the grid's current view rather than the sender, so it can also be called with null
        /// arguments.
        /// </summary>
        private void DefaultView_ListChanged(object sender, ListChangedEventArgs e)
        {
            DataView dv = this.dgUsers.ItemsSource as DataView;
            this.pnlNoInfo.Visibility = (dv.Count == 0) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// The import target is an empty clone of the grid table's schema with the primary key
        /// removed. This matters because Importer_RowImporting sets USER_ID to "" on every row, and
        /// a USER_ID key would reject the second such row.
        /// </summary>
        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            DataView defView = this.dgUsers.ItemsSource as DataView;
            if (defView == null)
                return;

            try
            {
                TelleraDataTable newTable = (TelleraDataTable)defView.Table.Clone();
                newTable.PrimaryKey = null;
                DataTableImporter importer = new DataTableImporter(newTable);
                importer.CsvEncoding = System.Text.Encoding.UTF8;
                importer.CsvSeparator = '\t';
                importer.IncludeTitle = true;
                importer.SheetName = "用户信息名册";
                importer.ImportType = ImportColumnType.ByMapping;

                // File columns are numbered only for mapped grid columns, in grid order. For
                // example, visible columns USER_ID, USER_NAME, MOBILEPHONE give USER_NAME index 0
                // and MOBILEPHONE index 1, because USER_ID is skipped without using an index.
                int i = 0;
                foreach (DataGridColumn column in this.dgUsers.Columns)
                {
                    if (column.Visibility == Visibility.Collapsed)
                        continue;

                    string colCaption = column.Header.ToString();
                    string colName;
                    // Any header containing "终端" maps to STATION_LIMIT; export matches "指定终端"
                    // exactly, so both need changing together when the header is renamed.
                    if (colCaption.Contains("终端"))
                    {
                        colName = "STATION_LIMIT";
                    }
                    else if (string.Compare(colCaption, "部门领导") == 0)
                    {
                        colName = "IS_ORGAN_LEADER";
                    }
                    else
                    {
                        DataGridTextColumn textColumn = column as DataGridTextColumn;
                        if (textColumn == null)
                            continue;

                        colName = ((textColumn.Binding as System.Windows.Data.Binding).Path.Path);
                        if (string.Compare("USER_ID", colName, true) == 0
                            || string.Compare("USER_PSWD", colName, true) == 0)
                        {
                            continue;
                        }
                    }
                    DataColumn newCol = defView.Table.Columns[colName];
                    importer.MappingColumns.Add(i++, newCol);
                }
                importer.RowImporting += Importer_RowImporting;
                importer.CellImporting += Importer_CellImporting;
                importer.RowImported += Importer_RowImported;
                // Only a successful import is sent to ImportUserDatas in the background.
                // Afterwards the new rows are merged into the grid table and the page is
                // re-queried.
                if (importer.Import())
                {
                    ShowWaitPromptAsync("正在导入...", delegate(DoWorkEventArgs ee)
                    {
                        SysMngMiscService.ImportUserDatas(newTable);
                    },
                    delegate(RunWorkerCompletedEventArgs ee)
                    {
                        defView.Table.Merge(newTable);
                        ShowInformation("导入成功。");
                        tabControl1_SelectionChanged(null, null);
                    });
                }
            }
            catch (Exception ex)
            {
                ShowWarning(ex.Message);
            }
        }

        /// <summary>
        /// Defaults are set for each row before its cells are read, so any column missing from the
        /// file keeps these values. The times here are local client time, whereas btnAdd_Click uses
        /// server time.
        /// </summary>
        private void Importer_RowImporting(DataRow row)
        {
            row["USER_ID"] = "";
            row["ENT_CODE"] = _showEntCode;
            row["USER_NAME"] = "";
            row["USER_PSWD"] = "";
            row["ORGAN_ID"] = 0;
            row["ROLE_ID"] = 0;
            row["HEADSHIP"] = 0;
            row["CREATE_TIME"] = DateTime.Now;
            row["STATE"] = 0;
            row["STATION_LIMIT"] = false;
            row["AUTHORIZE_HANDON"] = false;
            row["IS_ORGAN_LEADER"] = false;
            row["PASSDATE"] = DateTime.Now;
            row["MOBILEPHONE"] = "";
            row["EMAIL"] = "";
            row["SEX"] = 1;
            row["ADDRESS"] = "";
            row["HEADPIC_FILENAME"] = "";
        }

        /// <summary>
        /// Checks and converts one cell by column name, ignoring case; throwing a TelleraException
        /// rejects the cell's value. Text is turned into IDs by looking up its name: exactly one
        /// match gives that ID, while no match or several matches give 0. Single quotes are doubled
        /// for the filter expression, so a'b is searched as 'a''b'.
        /// </summary>
        private void Importer_CellImporting(object sender, ImportCellEventArgs e)
        {
            if (string.Compare(e.Column.ColumnName, "MOBILEPHONE", true) == 0)
            {
                string mobilePhone = DbValueConvert.ToString(e.Value);
                if (string.IsNullOrWhiteSpace(mobilePhone))
                {
                    throw new TelleraException("手机号必须填写！");
                }
                if (!VerifyUtils.IsValidMobilePhone(mobilePhone, false))
                {
                    throw new TelleraException("手机号不是正确格式的手机号！");
                }
            }
            else if (string.Compare(e.Column.ColumnName, "EMAIL", true) == 0)
            {
                string email = DbValueConvert.ToString(e.Value);
                if (!string.IsNullOrWhiteSpace(email) && !VerifyUtils.IsValidMail(email))
                {
                    throw new TelleraException("邮件地址不是正确格式的邮件！");
                }
            }
            else if (string.Compare(e.Column.ColumnName, "SEX", true) == 0)
            {
                DataRow[] rows = DictIdToNameConverter.GetDictTable(3).Select(string.Format("DICT_NAME='{0}'", DbValueConvert.ToString(e.Value, "").Replace("'", "''")));
                if (rows.Length == 1)
                {
                    e.Value = DbValueConvert.ToInt64(rows[0]["DICT_ID"], 0); ;
                }
                else
                {
                    e.Value = 0;
                }
            }
            else if (string.Compare(e.Column.ColumnName, "ORGAN_ID", true) == 0)
            {
                DataRow[] rows = _organTable.Select(string.Format("ORGAN_NAME='{0}'", DbValueConvert.ToString(e.Value, "").Replace("'", "''")));
                if (rows.Length == 1)
                {
                    long id = DbValueConvert.ToInt64(rows[0]["ORGAN_ID"], 0);
                    e.Value = id;
                }
                else
                {
                    e.Value = 0;
                }
            }
            else if (string.Compare(e.Column.ColumnName, "ROLE_ID", true) == 0)
            {
                DataRow[] rows = _roleTable.Select(string.Format("ROLE_NAME='{0}'", DbValueConvert.ToString(e.Value, "").Replace("'", "''")));
                if (rows.Length == 1)
                {
                    e.Value = DbValueConvert.ToInt64(rows[0]["ROLE_ID"], 0); 
                }
                else
                {
                    e.Value = 0;
                }
            }
            else if (string.Compare(e.Column.ColumnName, "HEADSHIP", true) == 0)
            {
                DataRow[] rows = DictIdToNameConverter.GetDictTable(2).Select(string.Format("DICT_NAME='{0}'", DbValueConvert.ToString(e.Value, "").Replace("'", "''")));
                if (rows.Length == 1)
                {
                    e.Value = DbValueConvert.ToInt64(rows[0]["DICT_ID"], 0);
                }
                else
                {
                    e.Value = 0;
                }
            }
            else if (string.Compare(e.Column.ColumnName, "STATE", true) == 0)
            {
                // Only the exact text "正常" maps to 0; any other text, including blank, maps to 1.
                if (DbValueConvert.ToString(e.Value) == "正常")
                {
                    e.Value = 0;
                }
                else
                {
                    e.Value = 1;
                }
            }
            else if (e.Column.DataType == typeof(Boolean))
            {
                if (DbValueConvert.ToString(e.Value) == "是")
                {
                    e.Value = true;
                }
                else
                {
                    e.Value = false;
                }
            }
        }

        /// <summary>
        /// Runs after all cells of a row. It also catches files with no mobile phone column, where
        /// the cell check never runs and the "" default would remain.
        /// </summary>
        private void Importer_RowImported(DataRow row)
        {
            if (string.IsNullOrWhiteSpace(DbValueConvert.ToString(row["USER_NAME"])))
            {
                throw new TelleraException("用户姓名必须填写！");
            }
            else if (string.IsNullOrWhiteSpace(DbValueConvert.ToString(row["MOBILEPHONE"])))
            {
                throw new TelleraException("手机号必须填写！");
            }
        }

        /// <summary>
        /// Writes the template bytes from the service to the chosen path. It then offers to open
        /// the file and warns if no program opens it.
        /// </summary>
        private void btnDownTemplate_Click(object sender, RoutedEventArgs e)
        {
            string saveFile = FileUtils.SaveFilePath("保存用户导入模板", "EXCEL 文件(*.xls)|*.xls", "用户导入模板.xls");
            if (!string.IsNullOrWhiteSpace(saveFile))
            {
                Byte[] excelFileBuffer = SysMngMiscService.DownUserImportTemplate();
                File.WriteAllBytes(saveFile, excelFileBuffer);

                if (this.ShowInformation("下载成功，是否打开？", "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    if (!FileUtils.StartProcess(saveFile, "", false, null))
                    {
                        ShowWarning("打开失败，没有找到可打开 EXCEL 的软件！", "", MessageBoxButton.OK);
                    }
                }
            }
        }

        /// <summary>
        /// Exports the whole grid table, not just the view's rows, using the visible grid columns
        /// except USER_ID. Each exported column's Caption on the live table is set to the grid
        /// header text.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            DataView defView = this.dgUsers.ItemsSource as DataView;
            if (defView == null)
                return;

            try
            {
                DataTableExporter exporter = new DataTableExporter(defView.Table);
                exporter.CsvEncoding = System.Text.Encoding.UTF8;
                exporter.CsvSeparator = '\t';
                exporter.IncludeTitle = true;
                exporter.SheetName = "用户信息名册";
                exporter.ExportType = ExportColumnType.Include;

                foreach (DataGridColumn column in this.dgUsers.Columns)
                {
                    if (column.Visibility == Visibility.Collapsed)
                        continue;

                    string colCaption = column.Header.ToString();
                    string colName;
                    if (string.Compare(colCaption, "指定终端") == 0)
                    {
                        colName = "STATION_LIMIT";
                    }
                    else if (string.Compare(colCaption, "部门领导") == 0)
                    {
                        colName = "IS_ORGAN_LEADER";
                    }
                    else
                    {
                        DataGridTextColumn textColumn = column as DataGridTextColumn;
                        if (textColumn == null)
                            continue;

                        colName = ((textColumn.Binding as System.Windows.Data.Binding).Path.Path);
                    }
                    if (string.Compare("USER_ID", colName, true) != 0)
                    {
                        System.Data.DataColumn expCol = defView.Table.Columns[colName];
                        expCol.Caption = colCaption;
                        exporter.ExportColumns.Add(expCol);
                    }
                }
                exporter.CellExporting += Exporter_CellExporting;
                if (exporter.Export())
                {
                    ShowInformation("导出成功。");
                }
            }
            catch (Exception ex)
            {
                ShowWarning(ex.Message);
            }
        }

        /// <summary>
        /// Reverse of Importer_CellImporting, so an exported file can be read back. For example,
        /// STATE 0 becomes "正常" and imports as 0 again, while STATE 2 becomes "禁止登录" and imports as
        /// 1.
        /// </summary>
        private void Exporter_CellExporting(object sender, ExportCellEventArgs e)
        {
            if (string.Compare(e.Column.ColumnName, "SEX", true) == 0)
            {
                TelleraDataTable sexTable = DictIdToNameConverter.GetDictTable(3);
                e.Value = DbValueConvert.ToString(DictIdToNameConverter.GetDictNameById(e.Value, sexTable), "");
            }
            else if (string.Compare(e.Column.ColumnName, "ORGAN_ID", true) == 0)
            {
                // An organ or role ID without exactly one matching row is exported as the raw ID.
                DataRow[] rows = _organTable.Select(string.Format("ORGAN_ID={0}", e.Value));
                if (rows.Length == 1)
                {
                    e.Value = (string)rows[0]["ORGAN_NAME"];
                    return;
                }
            }
            else if (string.Compare(e.Column.ColumnName, "ROLE_ID", true) == 0)
            {
                DataRow[] rows = _roleTable.Select(string.Format("ROLE_ID={0}", e.Value));
                if (rows.Length == 1)
                {
                    e.Value = (string)rows[0]["ROLE_NAME"];
                    return;
                }
            }
            else if (string.Compare(e.Column.ColumnName, "HEADSHIP", true) == 0)
            {
                TelleraDataTable headshipTable = DictIdToNameConverter.GetDictTable(2);
                e.Value = DbValueConvert.ToString(DictIdToNameConverter.GetDictNameById(e.Value, headshipTable), "");
            }
            else if (string.Compare(e.Column.ColumnName, "STATE", true) == 0)
            {
                // The direct int cast requires the STATE value to be a boxed int.
                if ((int)e.Value == 0)
                {
                    e.Value = "正常";
                }
                else
                {
                    e.Value = "禁止登录";
                }
            }
            else if (e.Column.DataType == typeof(Boolean))
            {
                if (DbValueConvert.ToBoolean(e.Value))
                {
                    e.Value = "是";
                }
                else
                {
                    e.Value = "否";
                }
            }
        }
    }
}
