/*
 * Edits which roles a given operator is authorized for, using a checkbox tree of roles. PageLoaded
 * builds the tree from the supplied role table, filtered by the login user's role unless the user
 * is an admin. It adds top-level nodes for roles the login user holds that the tree lacks. It then
 * checks the target user's current roles and only afterwards starts listening for check changes.
 * On submit, the in-memory SYS_USERAUTHORIZE table is rebuilt from the checked nodes and saved
 * together with a DELETE for that user.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using Dorsavo.Utils;
using Dorsavo.Windows;
using System.Data;
using Dorsavo.Query;
using Dorsavo.DataSource;
using Dorsavo.DataEntity;
using Dorsavo.Common;
using Dorsavo.Converter;
using Dorsavo.Controls;
using Dorsavo.AppService;

namespace Dorsavo.Platform.SysRight
{
    public partial class Tellera203_OperAuthorize : DialogWindow
    {
        /// <summary>
        /// Bottom-bar switch that makes checking a role also set its direct children; it is created
        /// in code and turned on at load.
        /// </summary>
        CheckBox cbSyncChild;

        /// <summary>
        /// 当前操作员编号
        /// </summary>
        string UserId;

        /// <summary>
        /// 操作员的所属角色ID
        /// </summary>
        long _ownerRoleId;

        /// <summary>
        /// 角色定义信息
        /// </summary>
        DataTable _roleTable;

        /// <summary>
        /// 操作员的授权角色信息
        /// </summary>
        TelleraDataTable _userRoleTable;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="ownerRoleId"></param>
        /// <param name="roleTable"></param>
        public Tellera203_OperAuthorize(string userId, long ownerRoleId, DataTable roleTable)
            : base()
        {
            InitializeComponent();

            cbSyncChild = new CheckBox();
            cbSyncChild.Content = "点击角色时同步子角色";
            cbSyncChild.Width = 160;
            cbSyncChild.VerticalAlignment = VerticalAlignment.Center;
            cbSyncChild.Margin = new Thickness(10, 10, 60, 0);
            this.AddBottomControl(cbSyncChild);

            this.UserId = userId;
            this._ownerRoleId = ownerRoleId;
            this._roleTable = roleTable;
        }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            cbSyncChild.IsChecked = true;

            this.ShowWaitPrompt("", () =>
            {
                // Admins pass 0, which shows the full tree as in the role selector; other users
                // pass their own role id.
                long filterRoleId = LoginUserInfo.Current.IsAdmin ? 0 : LoginUserInfo.Current.RoleId;
                DbUtils.ShowRoleTree(tvRoleTree, this._roleTable, filterRoleId, false, (item, row) =>
                {
                    // The node with id "0" gets no checkbox and keeps its plain label.
                    if (item.TreeId != "0")
                    {
                        item.HasCheckBox = true;
                        item.Header = string.Format("{0}({1})", item.Header, item.TreeId);
                    }
                });

                // This lists the logged-in user's own authorizations, not those of the target
                // user.
                var selectQuery = OQL.Select(OQL.AllProperty("SYS_USERAUTHORIZE")).From("SYS_USERAUTHORIZE")
                    .Where(OQL.Property("USER_ID") == OQL.Constant(LoginUserInfo.Current.UserId));

                DataTable userRoleTable = QueryService.ExecuteSelect(selectQuery);
                foreach (DataRow dr in userRoleTable.Rows)
                {
                    TelleraTreeViewItem treeNode = tvRoleTree.GetNodeByTreeId(dr["ROLE_ID"].ToString());
                    // Roles the login user holds but the filtered tree lacks are appended at the
                    // top level, so they can still be granted.
                    if (treeNode == null)
                    {
                        treeNode = new TelleraTreeViewItem();
                        treeNode.HasCheckBox = true;
                        treeNode.TreeId = dr["ROLE_ID"].ToString();
                        treeNode.Header = string.Format("{0}({1})", dr["ROLE_NAME"], treeNode.TreeId);
                        tvRoleTree.Items.Add(treeNode);
                    }
                }

                // Runs after all nodes exist, so every matching role can be found and checked.
                SetRoleNodeCheck();
            });
        }

        private void SetRoleNodeCheck()
        {
            var selectQuery = OQL.Select(OQL.AllProperty("SYS_USERAUTHORIZE")).From("SYS_USERAUTHORIZE")
                .Where(OQL.Property("USER_ID") == OQL.Constant(this.UserId));
            // The table is kept for submit, where it is cleared and refilled.
            this._userRoleTable = QueryService.ExecuteSelect(selectQuery);
            this._userRoleTable.TableName = "SYS_USERAUTHORIZE";
            this._userRoleTable.SetPrimaryKey(new string[] { "USER_ID", "ROLE_ID" });

            foreach (DataRow dr in this._userRoleTable.Rows)
            {
                TelleraTreeViewItem item = tvRoleTree.GetNodeByTreeId(dr["ROLE_ID"].ToString());
                // A role with no node can't be checked, so the next submit drops it.
                if (item != null) item.IsChecked = true;
            }

            // Subscribed only after the initial checks, so loading the user's roles doesn't
            // cascade onto child roles.
            tvRoleTree.ItemCheckChanged += TvRoleTree_ItemCheckChanged;
        }

        private void TvRoleTree_ItemCheckChanged(TelleraTreeViewItem item, EventArgs e)
        {
            if (cbSyncChild.IsChecked == true)
            {
                // Detaching the handler stops the children's changes from running it again, so
                // this code moves only the clicked node's direct children.
                tvRoleTree.ItemCheckChanged -= TvRoleTree_ItemCheckChanged;
                SetChildNodesChecked(item);
                tvRoleTree.ItemCheckChanged += TvRoleTree_ItemCheckChanged;
            }
        }

        private void SetChildNodesChecked(TelleraTreeViewItem item)
        {
            foreach (TelleraTreeViewItem it in item.Items)
            {
                // Children copy the parent's state, whether checked or unchecked.
                it.IsChecked = item.IsChecked;
            }
        }


        protected override void btnSubmitClick()
        {
            string message;

            message = "保存时只保存勾选的可授权角色，没有勾选的将会被移除。\r\n确定设置勾选的可授权角色给选择的操作用户吗？";
            if (this.ShowQuestion(message, "", MessageBoxButton.YesNo) == MessageBoxResult.No)
                return;

            List<TelleraTreeViewItem> nodes = tvRoleTree.GetAllChecked();
            // With nothing checked, the save removes all of the user's roles, hence the second
            // confirmation.
            if (nodes.Count == 0)
            {
                message = "没有选择任何角色，需要继续吗？";
                if (this.ShowQuestion(message, "", MessageBoxButton.YesNo) == MessageBoxResult.No)
                    return;
            }

            this.ShowWaitPrompt("", () =>
            {
                // Clear followed by AcceptChanges leaves no pending deletions, so the table holds
                // only the rows added below.
                _userRoleTable.Clear();
                _userRoleTable.AcceptChanges();

                foreach (var item in nodes)
                {
                    DataRow newRow = _userRoleTable.NewRow();
                    newRow["INTERNAL_ID"] = DbUtils.GetNextDetailKey(this.UserId, _userRoleTable, "INTERNAL_ID");
                    newRow["USER_ID"] = this.UserId;
                    newRow["ROLE_ID"] = item.TreeId;
                    // Only the owner role is flagged: with owner 5 and checked roles 5 and 8,
                    // IS_OWNER is true for 5 and false for 8.
                    newRow["IS_OWNER"] = (_ownerRoleId.ToString() == item.TreeId);
                    _userRoleTable.Rows.Add(newRow);
                }

                this.DataTables.Clear();
                this.DataTables.Add(_userRoleTable);

                // Single quotes in the id are doubled so the id stays inside the SQL string
                // literal; a null id becomes an empty string.
                string delsql = string.Format("DELETE FROM SYS_USERAUTHORIZE WHERE USER_ID = '{0}'", (this.UserId ?? "").Replace("'", "''"));
                // The table no longer tracks the old rows, so removing them is left to this
                // DELETE, which is passed along with the save.
                this.DataSaves(0, delsql);

                // Set inside the wait action, so the dialog reports success only after DataSaves
                // returns.
                this.DialogResult = true;
            });
        }

        protected override void btnCnacelClick()
        {
            this.DialogResult = false;
        }
    }
}
