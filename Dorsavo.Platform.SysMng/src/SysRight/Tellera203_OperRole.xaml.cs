/*
 * Lets the user pick role checkboxes in a tree and then replaces the role assignments of one or
 * more users with the picked set. PageLoaded builds the tree from the supplied role table and adds
 * any roles the login user is authorized for that are missing from it. SetRoleNodeCheck then ticks
 * the first listed user's current roles and only afterwards attaches the check-changed handler,
 * which can copy a node's state to its children. On submit, SetUserRoles reuses the single
 * _userRoleTable as a per-user buffer: it fills the buffer with one row per ticked node and saves
 * it together with a DELETE of that user's existing rows.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Dorsavo.Controls;
using Dorsavo.DataEntity;
using Dorsavo.Query;
using Dorsavo.Utils;
using Dorsavo.Windows;
using Dorsavo.AppService;
using Dorsavo.DataSource;
using Dorsavo.Common;

namespace Dorsavo.Platform.SysRight
{
    public partial class Tellera203_OperRole : DialogWindow
    {
        /// <summary>
        /// When ticked (it starts ticked on load), checking or unchecking a role also sets the same
        /// state on that node's direct children.
        /// </summary>
        CheckBox cbSyncChild;

        /// <summary>
        /// 操作用户ID列表
        /// </summary>
        string OperIDs;
        /// <summary>
        /// 角色表
        /// </summary>
        DataTable _roleTable;
        /// <summary>
        /// 操作用户角色表
        /// </summary>
        TelleraDataTable _userRoleTable;
        /// <summary>
        /// 继承的角色ID
        /// </summary>
        long _ownerRoleId;

        /// <summary>
        /// operIDs is a comma-separated list of user IDs, ownerRoleId marks which selected role is
        /// saved with IS_OWNER true, and roleTable supplies the tree nodes.
        /// </summary>
        public Tellera203_OperRole(string operIDs, long ownerRoleId, DataTable roleTable)
        {
            this.InitializeComponent();
            cbSyncChild = new CheckBox();
            cbSyncChild.Content = "点击角色时同步子角色";
            cbSyncChild.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            cbSyncChild.Width = 160;
            cbSyncChild.Margin = new System.Windows.Thickness(10, 10, 60, 0);
            this.AddBottomControl(cbSyncChild);

            this.OperIDs = operIDs;
            this._ownerRoleId = ownerRoleId;
            this._roleTable = roleTable;
        }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            cbSyncChild.IsChecked = true;
            this.ShowWaitPrompt("", () =>
            {
                // 加载角色树
                long baseRoleId = Common.LoginUserInfo.Current.IsAdmin ? 0 : Common.LoginUserInfo.Current.RoleId;
                // The callback adds a checkbox to every node except the one whose TreeId is "0"
                // and appends the ID to its label, e.g. "Clerk" with ID 12 becomes "Clerk(12)".
                DbUtils.ShowRoleTree(tvRoleTree, this._roleTable, baseRoleId, false, (item, row) =>
                {
                    if (item.TreeId != "0")
                    {
                        item.HasCheckBox = true;
                        item.Header = string.Format("{0}({1})", item.Header, item.TreeId);
                    }
                });

                // 查询登录用户授权的角色，如果树没有，则添加
                // select * from SYS_USERAUTHORIZE where USER_ID = '2716021020418982400'
                var sqlRoles = OQL.Select(OQL.AllProperty("SYS_USERAUTHORIZE")).From("SYS_USERAUTHORIZE")
                    .Where(OQL.Property("USER_ID") == OQL.Constant(Common.LoginUserInfo.Current.UserId));
                DataTable tblRoles = QueryService.ExecuteSelect(sqlRoles);
                foreach (DataRow row in tblRoles.Rows)
                {
                    // Roles the login user is authorized for but that the tree lacks are added as
                    // top-level checkable nodes, so they can still be granted.
                    TelleraTreeViewItem roleItem = tvRoleTree.GetNodeByTreeId(row["ROLE_ID"].ToString());
                    if (roleItem == null)
                    {
                        roleItem = new TelleraTreeViewItem();
                        roleItem.HasCheckBox = true;
                        roleItem.TreeId = row["ROLE_ID"].ToString();
                        roleItem.Header = string.Format("{0}({1})", row["ROLE_NAME"], roleItem.TreeId);
                        tvRoleTree.Items.Add(roleItem);
                    }
                }

                this.SetRoleNodeCheck();

            }, null);
        }

        private void SetRoleNodeCheck()
        {
            // With several users, the initial ticks reflect only the first user's roles, yet
            // saving applies the ticked set to every user.
            string userId = this.OperIDs.Split(',')[0]; // 获取用户列表的第一个用户ID

            // 查询操作用户的当前角色，以便设置树节点勾选
            // 只查询第一个用户的角色
            // select * from SYS_USERROLE where USER_ID = '1224015042359366144'
            var sqlRoles = OQL.Select(OQL.AllProperty("SYS_USERROLE")).From("SYS_USERROLE")
                .Where(OQL.Property("USER_ID") == OQL.Constant(userId));
            this._userRoleTable = QueryService.ExecuteSelect(sqlRoles);
            this._userRoleTable.TableName = "SYS_USERROLE";
            // The (USER_ID, ROLE_ID) key means one user cannot hold the same role twice in this
            // table.
            this._userRoleTable.SetPrimaryKey(new string[] { "USER_ID", "ROLE_ID" });

            // 设置角色节点勾选状态
            foreach (DataRow row in this._userRoleTable.Rows)
            {
                TelleraTreeViewItem roleItem = tvRoleTree.GetNodeByTreeId(row["ROLE_ID"].ToString());
                if (roleItem != null)
                {
                    roleItem.IsChecked = true;
                }
            }
            // Subscribed only after the initial ticks are set, so loading the user's roles does
            // not cascade changes onto child nodes.
            tvRoleTree.ItemCheckChanged += TvRoleTree_ItemCheckChanged;
        }

        void TvRoleTree_ItemCheckChanged(TelleraTreeViewItem item, EventArgs e)
        {
            if (cbSyncChild.IsChecked ?? false)
            {
                // The handler is detached while children are changed so that those assignments do
                // not re-enter this handler, then attached again.
                tvRoleTree.ItemCheckChanged -= TvRoleTree_ItemCheckChanged;
                SetChildNodesChecked(item);
                tvRoleTree.ItemCheckChanged += TvRoleTree_ItemCheckChanged;
            }
        }

        private void SetChildNodesChecked(TelleraTreeViewItem item)
        {
            foreach (TelleraTreeViewItem child in item.Items)
            {
                // Only direct children are assigned here.
                child.IsChecked = item.IsChecked;
            }
        }

        protected override void btnSubmitClick()
        {
            string quest = "保存时只保存勾选的继承角色，没有勾选的将会被移除。\r\n确定设置勾选的继承角色给选择的操作用户吗？";
            if (this.ShowQuestion(quest, "", MessageBoxButton.YesNo) == MessageBoxResult.No)
            {
                return;
            }

            // An empty selection is allowed after a second confirmation; saving then deletes every
            // role of the listed users and inserts none.
            var nodes = tvRoleTree.GetAllChecked();
            if (nodes.Count == 0)
            {
                quest = "没有选择任何角色，需要继续吗？";
                if (this.ShowQuestion(quest, "", MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    return;
                }
            }

            this.ShowWaitPrompt("", () => { this.SetUserRoles(nodes); }, null);
        }

        private void SetUserRoles(System.Collections.Generic.List<TelleraTreeViewItem> nodes)
        {
            foreach (string userId in this.OperIDs.Split(','))
            {
                // AcceptChanges after Clear drops the removed rows outright instead of keeping
                // them as pending deletions, so the buffer holds only this user's new rows as
                // additions.
                _userRoleTable.Clear();
                _userRoleTable.AcceptChanges();

                // 创建所有勾选角色
                foreach (TelleraTreeViewItem item in nodes)
                {
                    DataRow row = _userRoleTable.NewRow();
                    // The key is generated from the user ID and the table, which at this point
                    // contains only the rows already added for this user.
                    row["INTERNAL_ID"] = DbUtils.GetNextDetailKey(userId, _userRoleTable, "INTERNAL_ID");
                    row["USER_ID"] = userId;
                    row["ROLE_ID"] = item.TreeId;
                    // Compares as strings, so the node whose TreeId equals ownerRoleId's text
                    // becomes the owner row; if none matches, no row is flagged.
                    row["IS_OWNER"] = (_ownerRoleId.ToString() == item.TreeId);
                    _userRoleTable.Rows.Add(row);
                }

                // 保存
                DataTables.Clear();
                DataTables.Add(this._userRoleTable);

                // 由于删除操作是无法通过基础操作完成的，所以只能额外删除。
                string deletesql = string.Format("DELETE FROM SYS_USERROLE WHERE USER_ID = '{0}'", userId.Replace("'", "''"));
                base.DataSaves(0, deletesql, "");
            }

            // 返回
            this.DialogResult = true;
        }

        protected override void btnCnacelClick()
        {
            this.DialogResult = false;
        }

    }
}
