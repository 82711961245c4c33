/*
 * Lets a user view or edit one role's permissions on three tabs: menu rights in a check tree with
 * per-function flags, data rights as per-value flags for each data-right item, and workflow node
 * and business rights in grids. On load, one service call returns a dataset whose tables 0 to 3
 * hold the menu list, the role's menu rows, the data-right items and the role's data-right rows; a
 * second call returns the workflow tables. Each tree keeps a "last shown" item whose side
 * check-list is written back into its row when the selection changes or before saving. Code that
 * sets checks in bulk first detaches the tree's check handler, so that cascading updates run only
 * once. Saving hands the four editable tables to DataSaves, and closing with unsaved changes asks
 * the user whether to save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Data;
using Dorsavo.AppService;
using Dorsavo.Common;
using Dorsavo.Controls;
using Dorsavo.DataEntity;
using Dorsavo.HotService;
using Dorsavo.Windows;
using Dorsavo.Platform.SysMng.Services;
using Dorsavo.DataSource;

namespace Dorsavo.Platform.SysRight
{
    /// <summary>
    /// 权限设置页面。
    /// </summary>
    public partial class Tellera202_RightSet : WindowBase
    {
        #region 类型定义

        /// <summary>
        /// 菜单节点的数据信息。
        /// </summary>
        private class MenuNodeData
        {
            /// <summary>
            /// 菜单编号。
            /// </summary>
            public int MenuId;
            /// <summary>
            /// 菜单位置。
            /// </summary>
            public string MenuSite;
            /// <summary>
            /// 菜单名称。
            /// </summary>
            public string MenuName;
            /// <summary>
            /// 权限值。
            /// </summary>
            public string MenuRights;
            /// <summary>
            /// 权限项描述。
            /// </summary>
            public string RightDesc;
            /// <summary>
            /// 权限值。
            /// </summary>
            public DataRow RightRow;
        }

        /// <summary>
        /// State of one data-right item. Rights holds one '0' or '1' character for each entry of
        /// IdValues and IdDescs, in the same order. For example, IdValues {"A","B"} with Rights
        /// "10" means value A is granted and B is not.
        /// </summary>
        private class DataRightData
        {
            public string RightId;
            public string RightName;
            public string Rights;
            /// <summary>
            /// Built by splitting a '|'-joined string. When the item has no values, this is a
            /// one-element array holding an empty string while Rights stays empty. Loops run to
            /// Rights.Length, so that element is never visited.
            /// </summary>
            public string[] IdValues;
            public string[] IdDescs;
        }

        #endregion

        /// <summary>
        /// 显示编辑框。
        /// </summary>
        internal static bool ShowForm(RoleCodeData roleData, bool isReadonly, bool hideFlowSet)
        {
            // ShowDialog returns a nullable bool, so comparing it with true turns a null result
            // into false.
            var frm = new Tellera202_RightSet(roleData, isReadonly, hideFlowSet);

            return (frm.ShowDialog() == true);
        }

        private bool _isReadonly;
        private bool _hideFlowSet;
        private RoleCodeData _roleData;
        private TelleraDataSet _menuDataSet;
        private TelleraDataSet _flowDataSet;
        /// <summary>
        /// The menu node whose function flags are shown in clbFuncList. Null means there is nothing
        /// to write back before the list is rebuilt.
        /// </summary>
        private TelleraTreeViewItem _lastMenuItem = null;
        /// <summary>
        /// The data node whose values are shown in clbDataRight. It is written back the same way as
        /// _lastMenuItem.
        /// </summary>
        private TelleraTreeViewItem _lastDataItem = null;

        private Tellera202_RightSet(RoleCodeData roleData, bool isReadonly, bool hideFlowSet)
        {
            // Must come first, because SelfInit reads and changes the named controls.
            this.InitializeComponent();

            this.SelfInit(roleData, isReadonly, hideFlowSet);
        }

        /// <summary>
        /// 自身初始化。
        /// </summary>
        private void SelfInit(RoleCodeData roleData, bool isReadonly, bool hideFlowSet)
        {
            _isReadonly = isReadonly;
            _hideFlowSet = hideFlowSet;

            _roleData = roleData;
            // Read-only mode disables only the bulk, select and save buttons here. Each check box
            // created later is disabled where it is made, using _isReadonly.
            if (isReadonly)
            {
                this.Title += " - 查看";
                this.btnRightSet.IsEnabled = false;
                this.btnClearRight.IsEnabled = false;
                this.btnSave.IsEnabled = false;
                this.btnDataSelAll.IsEnabled = false;
                this.btnDataUnSelAll.IsEnabled = false;
            }

            this.edtRoleName.Text = string.Format("{0}({1})", roleData.ROLE_NAME, roleData.ROLE_CODE);
            // Starts unchecked, so the first headers show names only. Clicking it rebuilds the
            // headers of both trees.
            this.cbShowTreeNo.IsChecked = false;
            this.cbShowTreeNo.Click += new RoutedEventHandler(this.cbShowTreeNo_Click);
            this.tvMenuTree.ItemCheckChanged += tvMenuTree_ItemCheckChanged;
            this.tvMenuTree.SelectedItemChanged += tvMenuTree_SelectedItemChanged;
            this.tvDataTree.SelectedItemChanged += tvDataTree_SelectedItemChanged;
        }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            try
            {
                this.tabControl1.SelectedIndex = 0;
                this.tvMenuTree.Items.Clear();
                this.clbFuncList.Items.Clear();

                if (_hideFlowSet)
                {
                    tpFlowRight.Visibility = Visibility.Collapsed;
                }

                // Table 0 is the menu list, 1 the role's menu rows, 2 the data-right items and 3
                // the role's data-right rows. Later code depends on these positions.
                _menuDataSet = SysMngMiscService.Tellera202RightSet_PageLoaded(LoginUserInfo.Current.IsAdmin, LoginUserInfo.Current.UserId, _roleData.ROLE_ID);

                // 菜单权限
                _menuDataSet[1].TableName = "SYS_ROLEMENU";
                // Table name and key are set before the trees are built, because node selection
                // can add new rows to this table through GetNodeDataWithRightRow.
                _menuDataSet[1].SetPrimaryKey("ROLE_ID",
                    "MENU_ID");
                _menuDataSet[1].InsertAsUpdate = true;

                // 数据权限
                _menuDataSet[3].TableName = "SYS_ROLEDATARIGHT";
                _menuDataSet[3].SetPrimaryKey("INTERNAL_ID");
                _menuDataSet[3].InsertAsUpdate = true;

                // 菜单权限
                this.BuildMenuTree();
                // Must follow BuildMenuTree, because it finds nodes by TreeId. The headers are
                // drawn afterwards so the "(*)" marks reflect the rows just attached.
                this.ShowMenusRight();
                ShowMenuNodesText(this.tvMenuTree.Items);

                // 数据权限
                this.BuildDataTree();

                // 流程权限
                this.ShowFlowRight();
            }
            finally
            {
                // Runs even if loading threw, so whatever part of the tree was built still gets
                // its first top-level node expanded and selected. Selecting it fires
                // tvMenuTree_SelectedItemChanged, which fills the function list.
                if (this.tvMenuTree.Items.Count > 0)
                {
                    TelleraTreeViewItem rootNode = this.tvMenuTree.Items[0] as TelleraTreeViewItem;
                    rootNode.IsExpanded = true;
                    this.tvMenuTree.SetSelectedItem(rootNode.TreeId);
                }
            }
        }

        /// <summary>
        /// Loaded handler that disables the sending check box when the form is read-only.
        /// </summary>
        private void CheckBox_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as CheckBox).IsEnabled = !_isReadonly;
        }

        /// <summary>
        /// 关闭。
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Yes saves and stays open if the save fails. Cancel stays open. Any other answer
            // clears the modified flag and closes without saving.
            if (IsDataModified)
            {
                var dr = WpfCtrlUtils.ShowWarning(this, "权限已被修改，请按如下提示操作：\r\n" +
                    "[是] 保存并关闭，[否] 放弃修改并关闭，[取消] 返回到界面！", this.Title, MessageBoxButton.YesNoCancel);
                if (dr == MessageBoxResult.Yes)
                {
                    if (!this.SaveRights())
                    {
                        e.Cancel = true;
                        return;
                    }
                }
                else if (dr == MessageBoxResult.Cancel)
                {
                    e.Cancel = true;
                    return;
                }
                else
                {
                    IsDataModified = false;
                }
            }

            base.OnClosing(e);
        }

        #region 菜单权限

        /// <summary>
        /// MenuSite is a position code in which each extra character is one level deeper.
        /// One-character codes are top-level, and a node's parent has its code minus the last
        /// character. A parent must already be in the tree when its child row is read, otherwise
        /// the child is placed at the top level.
        /// </summary>
        private void BuildMenuTree()
        {
            TelleraTreeViewItem siteNode, node;
            foreach (DataRow row in _menuDataSet[0].Rows)
            {
                MenuNodeData data = new MenuNodeData();
                data.MenuId = DbValueConvert.ToInt32(row["MENU_ID"], 0);
                data.MenuSite = DbValueConvert.ToString(row["MENU_SITE"], "");
                data.MenuName = DbValueConvert.ToString(row["MENU_NAME"], "");
                data.MenuRights = DbValueConvert.ToString(row["RIGHTS"], "");
                data.RightDesc = DbValueConvert.ToString(row["RIGHTDESC"], "");

                // Example: site "1" becomes a top-level node. Site "12" looks for the node with
                // site "1", and site "123" looks for site "12".
                if (data.MenuSite.Length == 1)
                {
                    siteNode = new TelleraTreeViewItem();
                    siteNode.HasCheckBox = true;
                    siteNode.CheckBoxEnabled = !_isReadonly;
                    siteNode.TreeId = data.MenuId.ToString();
                    siteNode.Tag = data;
                    this.tvMenuTree.Items.Add(siteNode);
                    // Blue marks menus that define function flags, meaning their RIGHTS template
                    // is not blank.
                    if (!string.IsNullOrWhiteSpace(data.MenuRights))
                    {
                        siteNode.Foreground = new SolidColorBrush(Colors.Blue);
                    }
                }
                else
                {
                    node = new TelleraTreeViewItem();
                    node.HasCheckBox = true;
                    node.CheckBoxEnabled = !_isReadonly;
                    node.TreeId = data.MenuId.ToString();
                    node.Tag = data;
                    string currSite = data.MenuSite.Substring(0, data.MenuSite.Length - 1);
                    siteNode = GetNodeParent(this.tvMenuTree.Items, currSite);
                    if (siteNode != null)
                    {
                        siteNode.Items.Add(node);
                    }
                    else
                    {
                        // Reached when no node has the parent code yet, either because the parent
                        // row comes later or does not exist.
                        this.tvMenuTree.Items.Add(node);
                    }
                    if (!string.IsNullOrWhiteSpace(data.MenuRights))
                    {
                        node.Foreground = new SolidColorBrush(Colors.Blue);
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first search over the whole tree, returning the first node whose MenuSite equals
        /// the code, or null if none does. Every lookup may walk the entire tree.
        /// </summary>
        private TelleraTreeViewItem GetNodeParent(ItemCollection nodes, string menuSite)
        {
            // 遍历树节点找父节点
            foreach (var nd in nodes)
            {
                TelleraTreeViewItem node = nd as TelleraTreeViewItem;
                if ((node.Tag as MenuNodeData).MenuSite == menuSite)
                {
                    return node;
                }
                else
                {
                    var parent = GetNodeParent(node.Items, menuSite);
                    if (parent != null)
                    {
                        return parent;
                    }
                }
            }

            return null;
        }

        private void ShowMenusRight()
        {
            // Detached so that setting checks from stored rows is not treated as a user edit and
            // does not cascade to parents or children.
            this.tvMenuTree.ItemCheckChanged -= tvMenuTree_ItemCheckChanged;
            try
            {
                foreach (DataRow row in _menuDataSet[1].Rows)
                {
                    string menuId = DbValueConvert.ToString(row["MENU_ID"], "");
                    var node = this.tvMenuTree.GetNodeByTreeId(menuId);
                    if (node != null)
                    {
                        (node.Tag as MenuNodeData).RightRow = row;

                        // RIGHT is 0 for none, 1 for the full menu and 2 for some children, as
                        // written by SetParentMenuRight. Both 1 and 2 show as checked. Rows whose
                        // MENU_ID has no node are left untouched.
                        node.IsChecked = DbValueConvert.ToInt32(row["RIGHT"], 0) > 0;
                    }
                }
            }
            finally
            {
                this.tvMenuTree.ItemCheckChanged += tvMenuTree_ItemCheckChanged;
            }
        }

        /// <summary>
        /// Pre-order walk that redraws every menu header, for example after the number option is
        /// toggled.
        /// </summary>
        private void ShowMenuNodesText(ItemCollection nodes)
        {
            foreach (var nd in nodes)
            {
                TelleraTreeViewItem node = nd as TelleraTreeViewItem;

                ShowMenuNodeText(node);

                ShowMenuNodesText(node.Items);
            }
        }

        /// <summary>
        /// Example: menu 15 named 报表, with number display on and a row whose RIGHT is 2, shows "15
        /// 报表(*)". The "(*)" mark is only added to nodes that have children.
        /// </summary>
        private void ShowMenuNodeText(TelleraTreeViewItem node)
        {
            var nodeData = node.Tag as MenuNodeData;
            if (this.cbShowTreeNo.IsChecked ?? false)
            {
                node.Header = string.Format("{0} {1}", nodeData.MenuId, nodeData.MenuName);
            }
            else
            {
                node.Header = nodeData.MenuName;
            }

            if (node.Items.Count > 0)
            {
                if (nodeData.RightRow != null && DbValueConvert.ToInt32(nodeData.RightRow["RIGHT"], 0) == 2)
                {
                    node.Header += "(*)";
                }
            }
        }

        #endregion

        #region 数据权限

        /// <summary>
        /// Builds a flat list with one node per data-right item, then loads each item's values
        /// through the service. A node whose load throws is disabled and shown in red. Stored rows
        /// are then reconciled against the loaded values: rows for a known value are kept, and rows
        /// for unknown values are deleted. If anything changed, the table is saved remotely at
        /// once, during loading rather than through the Save button.
        /// </summary>
        private void BuildDataTree()
        {
            this.tvDataTree.Items.Clear();
            foreach (DataRow row in _menuDataSet[2].Rows)
            {
                TelleraTreeViewItem node = new TelleraTreeViewItem();
                node.TreeId = DbValueConvert.ToString(row["RIGHT_ID"], "");
                node.Header = DbValueConvert.ToString(row["RIGHT_NAME"], "");
                var nodeData = new DataRightData();
                nodeData.RightId = node.TreeId;
                nodeData.RightName = node.Header.ToString();
                nodeData.Rights = string.Empty;
                node.Tag = nodeData;
                this.tvDataTree.Items.Add(node);
            }
            if (this.tvDataTree.Items.Count > 0)
            {
                foreach (TelleraTreeViewItem node in this.tvDataTree.Items)
                {
                    try
                    {
                        ShowDataNodeRight(node);
                    }
                    catch
                    {
                        node.IsEnabled = false;
                        node.Header = node.Header + " (发生错误)";
                        node.Foreground = new SolidColorBrush(Colors.Red);
                    }
                }

                // 加载权限数据。
                DataRow[] rows = _menuDataSet[3].Select();
                // Select() returns an array, so deleting rows inside this loop does not disturb
                // the enumeration.
                foreach (var row in rows)
                {
                    string ridStr = DbValueConvert.ToString(row["RIGHT_ID"], "");
                    string valStr = DbValueConvert.ToString(row["DATA_VALUE"], "");
                    bool foundRight = false;
                    foreach (var nd in this.tvDataTree.Items)
                    {
                        TelleraTreeViewItem node = nd as TelleraTreeViewItem;
                        if (ridStr == node.TreeId)
                        {
                            var nodeData = node.Tag as DataRightData;
                            // Rows for a node whose values failed to load count as found and are
                            // kept, since their values cannot be checked.
                            foundRight = !node.IsEnabled;
                            for (int i = 0; i < nodeData.Rights.Length; i++)
                            {
                                if (valStr == nodeData.IdValues[i])
                                {
                                    // Rights was derived from these same rows, where only RIGHT =
                                    // 1 gives '1'. This rewrites each matched row as exactly 0 or
                                    // 1; for example, a stored 2 becomes "0".
                                    row["RIGHT"] = nodeData.Rights[i].ToString();
                                    foundRight = true;
                                    break;
                                }
                            }
                            if (foundRight)
                            {
                                break;
                            }
                        }
                    }

                    // Removes rows whose RIGHT_ID has no node, or whose DATA_VALUE is not among
                    // the item's current values.
                    if (!foundRight)
                    {
                        // 去掉无效数据。
                        row.Delete();
                    }
                }
                // Reconciliation changes are pushed to the database immediately, independent of
                // whether the user later saves.
                if (_menuDataSet[3].DataStatus == DataStatus.Changed)
                {
                    _menuDataSet[3].SaveToRemoteDb();
                }

                this.tvDataTree.Visibility = Visibility.Visible;
                this.bdrNoDataHint.Visibility = Visibility.Collapsed;
                // Selecting the first item fires tvDataTree_SelectedItemChanged, which fills the
                // value check list.
                this.tvDataTree.SetSelectedItem(this.tvDataTree.Items[0] as TelleraTreeViewItem);
            }
            else
            {
                this.tvDataTree.Visibility = Visibility.Collapsed;
                this.bdrNoDataHint.Visibility = Visibility.Visible;
                this.lblNoDataHint.Text = "没有数据权限项可设置！";
            }
        }

        /// <summary>
        /// Asks the service for the item's value list, with DATA_VALUE and DATA_NAME for each
        /// value. A value gets '1' when table 3 holds a row with this RIGHT_ID, this DATA_VALUE and
        /// RIGHT = 1. Example: values A and B where only A has such a row give Rights "10",
        /// IdValues {"A","B"} and a header ending in "(部)".
        /// </summary>
        private void ShowDataNodeRight(TelleraTreeViewItem node)
        {
            var tableDef = SysMngMiscService.Tellera202RightSet_ShowDataNodeRight(LoginUserInfo.Current.IsAdmin, LoginUserInfo.Current.UserId, node.TreeId);

            DataRightData nodeData = node.Tag as DataRightData;
            string ids = "";
            string names = "";
            foreach (DataRow row in tableDef.Rows)
            {
                string rights = "0";
                // Single quotes are doubled so that the ids can sit inside quoted literals of the
                // DataTable filter expression.
                if (_menuDataSet[3].Select(string.Format(
                    "RIGHT_ID='{0}' AND DATA_VALUE='{1}' AND [RIGHT] = 1", node.TreeId.Replace("'", "''"),
                    DbValueConvert.ToString(row["DATA_VALUE"], "").Replace("'", "''"))).Length > 0)
                {
                    rights = "1";
                }
                // An empty ids string marks the first row, which starts the lists; later rows are
                // appended after a '|'.
                if (ids == "")
                {
                    nodeData.Rights = rights;
                    ids = DbValueConvert.ToString(row["DATA_VALUE"], "");
                    names = DbValueConvert.ToString(row["DATA_NAME"], "");
                }
                else
                {
                    nodeData.Rights += rights;
                    ids += ("|" + DbValueConvert.ToString(row["DATA_VALUE"], ""));
                    names += ("|" + DbValueConvert.ToString(row["DATA_NAME"], ""));
                }
            }
            nodeData.IdValues = ids.Split('|');
            nodeData.IdDescs = names.Split('|');

            node.Header = ShowDataNodeText(node);
        }

        private void ShowDataNodesText(ItemCollection nodes)
        {
            foreach (var nd in nodes)
            {
                TelleraTreeViewItem node = nd as TelleraTreeViewItem;

                node.Header = ShowDataNodeText(node);

                ShowDataNodesText(node.Items);
            }
        }

        /// <summary>
        /// Counts '1' and other characters in Rights. None granted adds "(无)", all granted adds
        /// "(全)", and a mix adds "(部)". Example: "1010" gives 2 and 2, so "(部)". An empty Rights
        /// leaves both counts at 0, which matches the first test and adds "(无)".
        /// </summary>
        private string ShowDataNodeText(TelleraTreeViewItem node)
        {
            var nodeData = node.Tag as DataRightData;
            string text = nodeData.RightName;
            if (this.cbShowTreeNo.IsChecked ?? false)
            {
                text = node.TreeId + " " + nodeData.RightName;
            }
            int haveRight = 0, noRight = 0;
            for (int i = 0; i < nodeData.Rights.Length; i++)
            {
                if (nodeData.Rights[i].ToString() == "1")
                {
                    haveRight++;
                }
                else
                {
                    noRight++;
                }
            }
            if (noRight == nodeData.Rights.Length)
            {
                text += " (无)";
            }
            else if (haveRight == nodeData.Rights.Length)
            {
                text += " (全)";
            }
            else
            {
                text += " (部)";
            }

            return text;
        }

        #endregion

        #region 流程权限

        /// <summary>
        /// 显示所有的流程权限。
        /// </summary>
        private void ShowFlowRight()
        {
            // Table 0 lists systems for the combo box, table 1 the workflows, table 2 node rights
            // and table 3 business rights. Selecting the first system fires
            // cmbSystem_SelectionChanged, which filters the workflow view by SYS_ID.
            _flowDataSet = SysMngMiscService.Tellera202RightSet_ShowFlowRight(LoginUserInfo.Current.IsAdmin, LoginUserInfo.Current.UserId, DbValueConvert.ToInt64(_roleData["ROLE_ID"], 0));

            this.cmbSystem.ItemsSource = _flowDataSet[0].DefaultView;
            if (_flowDataSet[0].Rows.Count > 0)
            {
                this.cmbSystem.SelectedIndex = 0;
            }
            this.dgWorkflow.ItemsSource = _flowDataSet[1].DefaultView;

            // 流程权限
            _flowDataSet[2].TableName = "WF_NODERIGHT";
            // Node rights are keyed by role, workflow and node. Business rights below are keyed by
            // role and business.
            _flowDataSet[2].SetPrimaryKey("ROLE_ID", "WF_ID", "NODE_ID");
            _flowDataSet[2].IgnoreColumns = new string[] { "NODE_NAME", "NODE_DESC" };
            _flowDataSet[2].InsertAsUpdate = true;

            // 业务权限
            _flowDataSet[3].TableName = "WF_BUSIRIGHT";
            _flowDataSet[3].SetPrimaryKey("ROLE_ID", "BUSI_ID");
            _flowDataSet[3].IgnoreColumns = new string[] { "BUSI_NAME", "BUSI_DESC" };
            _flowDataSet[3].InsertAsUpdate = true;

            // With no workflows at all, the tab is removed. Otherwise selecting the first row
            // fires dgWorkflow_SelectionChanged, which fills the node and business grids. Tables 2
            // and 3 are still updated by SetAllRights and saved by SaveRights even when the tab is
            // hidden or removed.
            if (_flowDataSet[1].Rows.Count == 0)
            {
                this.tabControl1.Items.Remove(this.tpFlowRight);
            }
            else
            {
                this.dgWorkflow.SelectedIndex = 0;
            }
        }

        private void cmbSystem_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selRow = this.cmbSystem.SelectedItem as DataRowView;

            // SYS_ID is inserted unquoted, so the filter compares it as a number. Selection then
            // returns to the first workflow in the filtered list.
            _flowDataSet[1].DefaultView.RowFilter = string.Format("SYS_ID = {0}", selRow["SYS_ID"]);
            this.dgWorkflow.SelectedIndex = 0;
        }

        private DataRowView _currWFRow = null;
        /// <summary>
        /// Both views are the tables' DefaultView objects, taken on first use and then only
        /// re-filtered.
        /// </summary>
        private DataView _nodeView = null;
        private DataView _busiView = null;

        private void dgWorkflow_SelectionChanged(object sender, EventArgs e)
        {
            var selRow = this.dgWorkflow.SelectedItem as DataRowView;
            // Ignores repeated notifications for the same row, so the detail grids are not
            // re-filtered needlessly.
            if (_currWFRow == selRow)
            {
                return;
            }
            _currWFRow = selRow;

            if (_currWFRow == null)
            {
                return;
            }

            // The same WF_ID filter is applied to node rights and business rights, so both grids
            // show only the selected workflow's rows.
            string filter = string.Format("WF_ID={0}", _currWFRow["WF_ID"]);
            if (_nodeView == null)
            {
                _nodeView = _flowDataSet[2].DefaultView;
            }

            _nodeView.RowFilter = filter;
            this.dgNodeDefine.ItemsSource = _nodeView;
            if (_busiView == null)
            {
                _busiView = _flowDataSet[3].DefaultView;
            }
            _busiView.RowFilter = filter;
            this.dgBusiFlow.ItemsSource = _busiView;

            // A workflow with exactly one business always grants it, which is the same rule
            // cbBusiIsRight_Click enforces. This forced change does not set IsDataModified.
            if (_busiView.Count == 1)
            {
                if (!DbValueConvert.ToBoolean(_busiView[0]["IS_RIGHT"], false))
                {
                    _busiView[0]["IS_RIGHT"] = true;
                }
            }
        }

        private void cbNodeIsRight_Click(object sender, RoutedEventArgs e)
        {
            // Only marks the form as changed; the click handler itself writes nothing to the row.
            IsDataModified = true;
        }

        private void cbBusiIsRight_Click(object sender, RoutedEventArgs e)
        {
            var cb = sender as CheckBox;
            // When the box's Tag converts to 0 and the shown workflow has a single business,
            // unchecking is reverted and a warning is shown, without marking the form as changed.
            if (DbValueConvert.ToInt32(cb.Tag, 0) == 0 && _busiView.Count == 1)
            {
                if (!(cb.IsChecked ?? false))
                {
                    cb.IsChecked = true;
                    this.ShowWarning("流程下只有一种业务时，业务必须有权限！");
                    return;
                }
            }
            IsDataModified = true;
        }

        #endregion

        /// <summary>
        /// 显示/隐藏节点编号。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbShowTreeNo_Click(object sender, RoutedEventArgs e)
        {
            // Redraws the headers of both trees so that the number prefix follows the check box.
            this.ShowMenuNodesText(this.tvMenuTree.Items);
            this.ShowDataNodesText(this.tvDataTree.Items);
        }

        private void btnRightSet_Click(object sender, RoutedEventArgs e)
        {
            SetAllRights(true);
        }

        private void btnClearRight_Click(object sender, RoutedEventArgs e)
        {
            SetAllRights(false);
        }

        /// <summary>
        /// Sets every menu, every enabled data item and every workflow node and business row to
        /// granted or not granted. _lastMenuItem and _lastDataItem are cleared before the selection
        /// handlers run, so the stale panels are not written back over the new values and are
        /// rebuilt from the updated rows. The menu check handler is detached so that setting checks
        /// does not cascade again.
        /// </summary>
        private void SetAllRights(bool hasRight)
        {
            this.tvMenuTree.ItemCheckChanged -= tvMenuTree_ItemCheckChanged;
            try
            {
                this.SetChildsMenuRight(this.tvMenuTree.Items, hasRight);
                this.ShowMenuNodesText(this.tvMenuTree.Items);
                _lastMenuItem = null;
                this.tvMenuTree_SelectedItemChanged(this.tvMenuTree, null);

                this.SetAllDataRight(this.tvDataTree.Items, hasRight);
                _lastDataItem = null;
                this.tvDataTree_SelectedItemChanged(this.tvDataTree, null);

                foreach (DataRow row in _flowDataSet[2].Rows)
                {
                    row["IS_RIGHT"] = hasRight;
                }
                foreach (DataRow row in _flowDataSet[3].Rows)
                {
                    row["IS_RIGHT"] = hasRight;
                }
            }
            finally
            {
                this.tvMenuTree.ItemCheckChanged += tvMenuTree_ItemCheckChanged;
            }
        }

        /// <summary>
        /// 保存权限。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            this.SaveRights();
        }

        /// <summary>
        /// 保存权限设置。
        /// </summary>
        /// <returns></returns>
        private bool SaveRights()
        {
            this.ShowWaitPrompt("正在保存权限...");
            try
            {
                this.tvMenuTree_SelectedItemChanged(null, null);
                this.tvDataTree_SelectedItemChanged(null, null);

                // The four editable tables are menu rows, data-right rows, workflow node rights
                // and business rights. The menu list and lookup tables are not saved.
                this.DataTables.Clear();
                this.DataTables.Add(_menuDataSet[1]);
                this.DataTables.Add(_menuDataSet[3]);
                this.DataTables.Add(_flowDataSet[2]);
                this.DataTables.Add(_flowDataSet[3]);
                this.DataSaves(0, "");

                this.ShowInformation("权限保存成功。");
                IsDataModified = false;

                return true;
            }
            catch (Exception exc)
            {
                this.ShowWarning("权限保存失败：" + exc.Message);
                return false;
            }
            finally
            {
                this.CloseWaitPrompt();
            }
        }

        #region 菜单选项改变事件

        /// <summary>
        /// Runs in two phases. First it writes back the previously shown menu: panel boxes that are
        /// checked, unchecked and checked give "101", which is stored in RIGHTS only if it differs.
        /// A null sender stops there, which is how callers flush edits. Otherwise it rebuilds the
        /// list with one box per character of the menu's MenuRights template.
        /// </summary>
        void tvMenuTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (_lastMenuItem != null)
            {
                var data = GetNodeDataWithRightRow(_lastMenuItem);
                string menuRights = string.Empty;
                for (int i = 0; i < this.clbFuncList.Items.Count; i++)
                {
                    bool isRight = ((this.clbFuncList.Items[i] as CheckBox).IsChecked ?? false);
                    menuRights += (isRight ? "1" : "0");
                }
                if (DbValueConvert.ToString(data.RightRow["RIGHTS"], "") != menuRights)
                {
                    IsDataModified = true;

                    data.RightRow["RIGHTS"] = menuRights;
                }
            }

            if (sender == null)
            {
                return;
            }

            this.clbFuncList.Items.Clear();

            if (tvMenuTree.SelectedItem == null)
            {
                return;
            }

            var nodeData = GetNodeDataWithRightRow(tvMenuTree.SelectedItem);
            string rights = DbValueConvert.ToString(nodeData.RightRow["RIGHTS"], "");
            var desc = nodeData.RightDesc.Split('|');
            // Labels come from RightDesc split on '|', falling back to "权限项N". The checked state
            // comes from the role's RIGHTS where that is long enough, otherwise from the template.
            // Example: template "110", descriptions "查看|修改" and RIGHTS "01" give 查看 unchecked, 修改
            // checked, and 权限项3 unchecked.
            for (int i = 0; i < nodeData.MenuRights.Length; i++)
            {
                string txt = "权限项" + (i + 1);
                if (i < desc.Length)
                {
                    txt = desc[i];
                }
                bool ok = (nodeData.MenuRights[i] == '1');
                if (i < rights.Length)
                {
                    ok = (rights[i] == '1');
                }
                var cb = new TelleraCheckBox()
                {
                    Content = txt,
                    IsChecked = ok,
                    IsEnabled = !_isReadonly
                };
                this.clbFuncList.Items.Add(cb);
            }

            // Remembered so that the next selection change writes this menu's panel back into its
            // row.
            _lastMenuItem = tvMenuTree.SelectedItem;
        }

        /// <summary>
        /// Creates the role's row for a menu the first time it is needed: on selection, on a check
        /// change or during a cascade. RIGHTS starts as the menu's template and RIGHT is left
        /// unset, which reads as 0. The row is added to table 1, so it is saved with the rest.
        /// </summary>
        private MenuNodeData GetNodeDataWithRightRow(TelleraTreeViewItem node)
        {
            MenuNodeData data = node.Tag as MenuNodeData;
            if (data.RightRow == null)
            {
                data.RightRow = _menuDataSet[1].NewRow();
                data.RightRow["ROLE_ID"] = _roleData.ROLE_ID;
                data.RightRow["MENU_ID"] = data.MenuId;
                data.RightRow["RIGHTS"] = data.MenuRights;
                _menuDataSet[1].Rows.Add(data.RightRow);
            }

            return data;
        }

        /// <summary>
        /// Acts only when the stored RIGHT differs from the new check state. Example: a partly
        /// granted parent (RIGHT 2) is already shown checked, so unchecking it gives 0 and clears
        /// all its children. Pending panel edits are flushed first, and the handler is detached
        /// while parents and children are updated.
        /// </summary>
        private void tvMenuTree_ItemCheckChanged(TelleraTreeViewItem sender, EventArgs e)
        {
            MenuNodeData data = GetNodeDataWithRightRow(sender);
            int oldRight = DbValueConvert.ToInt32(data.RightRow["RIGHT"], 0);
            int newRight = BoolToInt(sender.IsChecked);
            if (oldRight != newRight)
            {
                IsDataModified = true;

                data.RightRow["RIGHT"] = newRight;

                this.tvMenuTree_SelectedItemChanged(null, null);
                this.tvMenuTree.ItemCheckChanged -= tvMenuTree_ItemCheckChanged;
                try
                {
                    this.SetParentMenuRight(sender.ParentItem);
                    this.SetChildsMenuRight(sender.Items, sender.IsChecked);
                    _lastMenuItem = null;
                    // _lastMenuItem is cleared so the panel is rebuilt from the updated rows
                    // instead of written back over them.
                    this.tvMenuTree_SelectedItemChanged(this.tvMenuTree, null);
                }
                finally
                {
                    this.tvMenuTree.ItemCheckChanged += tvMenuTree_ItemCheckChanged;
                }
            }
        }

        /// <summary>
        /// Walks from the given node up to the root. Each ancestor counts its checked children and
        /// becomes checked if any are. RIGHT becomes 0, 1 or 2 and the header is redrawn. Example:
        /// 3 children with 2 checked give a checked parent with RIGHT 2 and a "(*)" mark. RIGHTS of
        /// ancestors is not touched.
        /// </summary>
        private void SetParentMenuRight(TelleraTreeViewItem parentItem)
        {
            while (parentItem != null)
            {
                int cnt = 0;
                foreach (var nd in parentItem.Items)
                {
                    var node = nd as TelleraTreeViewItem;
                    if (node.IsChecked)
                    {
                        cnt++;
                    }
                }
                var data = GetNodeDataWithRightRow(parentItem);
                parentItem.IsChecked = (cnt > 0);
                if (cnt == 0)
                {
                    data.RightRow["RIGHT"] = 0;
                }
                else if (cnt == parentItem.Items.Count)
                {
                    data.RightRow["RIGHT"] = 1;
                }
                else
                {
                    data.RightRow["RIGHT"] = 2;
                }
                ShowMenuNodeText(parentItem);

                parentItem = parentItem.ParentItem;
            }
        }

        /// <summary>
        /// Recursively sets every descendant's check, RIGHT and RIGHTS. RIGHTS becomes all '1' or
        /// all '0' across the template length; for example, template "101" granted becomes "111".
        /// IsDataModified is set even when an item already had those values.
        /// </summary>
        private void SetChildsMenuRight(ItemCollection items, bool hasRight)
        {
            foreach (var nd in items)
            {
                var node = nd as TelleraTreeViewItem;
                node.IsChecked = hasRight;
                var data = GetNodeDataWithRightRow(node);
                string menuRights = string.Empty;
                for (int i = 0; i < data.MenuRights.Length; i++)
                {
                    menuRights += (hasRight ? "1" : "0");
                }
                IsDataModified = true;
                data.RightRow["RIGHT"] = BoolToInt(hasRight);
                data.RightRow["RIGHTS"] = menuRights;

                SetChildsMenuRight(node.Items, hasRight);
            }
        }

        #endregion

        #region 数据权限选项改变事件

        /// <summary>
        /// Same two-phase pattern as the menu tree. The previous data item is written back through
        /// SetDataNodeRight, a null sender stops after that, and the rebuilt list has one box per
        /// value labelled from IdDescs.
        /// </summary>
        private void tvDataTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (_lastDataItem != null)
            {
                this.SetDataNodeRight(_lastDataItem);
            }

            if (sender == null)
            {
                return;
            }

            this.clbDataRight.Items.Clear();

            if (tvDataTree.SelectedItem == null)
            {
                return;
            }

            var nodeData = tvDataTree.SelectedItem.Tag as DataRightData;
            for (int i = 0; i < nodeData.Rights.Length; i++)
            {
                bool ok = (nodeData.Rights[i] == '1');
                var cb = new TelleraCheckBox()
                {
                    Content = nodeData.IdDescs[i],
                    IsChecked = ok
                };
                cb.IsEnabled = !_isReadonly;
                this.clbDataRight.Items.Add(cb);
            }

            _lastDataItem = tvDataTree.SelectedItem;
        }

        /// <summary>
        /// Builds a '0'/'1' string from the value boxes in order. Only when it differs from Rights
        /// does it update the item, its header and its table rows.
        /// </summary>
        private void SetDataNodeRight(TelleraTreeViewItem node)
        {
            string rights = string.Empty;
            for (int i = 0; i < this.clbDataRight.Items.Count; i++)
            {
                var cb = this.clbDataRight.Items[i] as CheckBox;
                rights += ((cb.IsChecked ?? false) ? "1" : "0");
            }
            var data = node.Tag as DataRightData;
            if (data.Rights != rights)
            {
                IsDataModified = true;

                data.Rights = rights;
                node.Header = ShowDataNodeText(node);

                SetDataRightToTable(data);
            }
        }

        /// <summary>
        /// Shared by the select-all and unselect-all buttons; the sender decides the value. Only
        /// the boxes change here, and the rows follow at the next write-back.
        /// </summary>
        private void btnDataSelAll_Click(object sender, RoutedEventArgs e)
        {
            bool ok = (sender == this.btnDataSelAll);
            for (int i = 0; i < this.clbDataRight.Items.Count; i++)
            {
                var cb = this.clbDataRight.Items[i] as CheckBox;
                cb.IsChecked = ok;
            }
        }

        /// <summary>
        /// Covers top-level nodes only, without recursing. Disabled nodes, whose values failed to
        /// load, are skipped.
        /// </summary>
        private void SetAllDataRight(ItemCollection nodes, bool setRight)
        {
            foreach (var nd in nodes)
            {
                var node = nd as TelleraTreeViewItem;
                if (node.IsEnabled)
                {
                    var nodeData = node.Tag as DataRightData;
                    string rights = string.Empty;
                    for (int i = 0; i < nodeData.Rights.Length; i++)
                    {
                        rights += (setRight ? "1" : "0");
                    }
                    if (nodeData.Rights != rights)
                    {
                        IsDataModified = true;

                        nodeData.Rights = rights;

                        node.Header = ShowDataNodeText(node);
                        SetDataRightToTable(nodeData);
                    }
                }
            }
        }

        /// <summary>
        /// For each value, updates the first row matching RIGHT_ID and DATA_VALUE, or adds a new
        /// row. Rows are written for '0' values too, so revoking a value keeps a row with RIGHT 0
        /// instead of deleting it.
        /// </summary>
        private void SetDataRightToTable(DataRightData data)
        {
            for (int i = 0; i < data.Rights.Length; i++)
            {
                var setRows = _menuDataSet[3].Select(string.Format(
                    "RIGHT_ID='{0}' AND DATA_VALUE='{1}'", data.RightId.Replace("'", "''"), data.IdValues[i].Replace("'", "''")));
                if (setRows.Length > 0)
                {
                    setRows[0]["RIGHT"] = DbValueConvert.ToInt32(data.Rights[i].ToString(), 0);
                }
                else
                {
                    var newRow = _menuDataSet[3].NewRow();
                    // INTERNAL_ID, the table key, is taken from element 1 of the result of
                    // GlobalService.GetSequenceMaxId(1).
                    newRow["INTERNAL_ID"] = GlobalService.GetSequenceMaxId(1)[1];
                    newRow["ROLE_ID"] = _roleData.ROLE_ID;
                    newRow["RIGHT_ID"] = data.RightId;
                    newRow["DATA_VALUE"] = data.IdValues[i];
                    newRow["RIGHT"] = DbValueConvert.ToInt32(data.Rights[i].ToString(), 0);
                    _menuDataSet[3].Rows.Add(newRow);
                }
            }
        }

        #endregion

        /// <summary>
        /// Converts a check state to the 0 or 1 stored in RIGHT columns.
        /// </summary>
        private int BoolToInt(bool value)
        {
            if (!value)
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Goes through OnClosing, so the unsaved-changes prompt still applies.
            this.Close();
        }
    }
}
