/*
 * Changes the department or the role of several selected users in one step. The constructor takes
 * a mode (1 for department, any other value for role), the current ID, lookup tables and a
 * comma-separated user ID list. PageLoaded points the grid's name converters at the lookup tables,
 * loads those users from SYS_USER and fills the combo box with either the department tree or the
 * role tree, headed by a placeholder. On submit the placeholder is rejected, and
 * SaveOperatorOrganRole writes the chosen ID into every loaded row and saves the table.
 */
using System.Data;
using System.Windows;
using Dorsavo.Controls;
using Dorsavo.DataEntity;
using Dorsavo.Query;
using Dorsavo.Utils;
using Dorsavo.Windows;
using Dorsavo.AppService;
using Dorsavo.DataSource;
using Dorsavo.Converter;

namespace Dorsavo.Platform.SysRight
{
    public partial class Tellera203_OrganOrRole : DialogWindow
    {
        /// <summary>
        /// 1:部门 2：角色
        /// </summary>
        int OperType;
        /// <summary>
        /// 部门ID或角色ID
        /// </summary>
        int OrganOrRoleID;
        /// <summary>
        /// Comma-separated user IDs; they select which SYS_USER rows are loaded and changed.
        /// </summary>
        string UserIds;
        DataTable _organTable;
        DataTable _roleTable;
        DataTable _operTable;

        public Tellera203_OrganOrRole(int operType, string organOrRoleID, DataTable organTable, DataTable roleTable, string userIds)
        {
            this.InitializeComponent();
            this.OperType = operType;
            // A value that cannot be converted falls back to 0.
            this.OrganOrRoleID = DbValueConvert.ToInt32(organOrRoleID, 0);
            this._organTable = organTable;
            this._roleTable = roleTable;
            this.UserIds = userIds;
        }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            // 设置名称转换器
            IdToNameConverter convOrgan = this.dgOperator.Resources["OrganNameConverter"] as IdToNameConverter;
            // Lets the grid show department and role names instead of raw IDs, looking them up in
            // the tables passed to the constructor.
            convOrgan.DataTable = this._organTable;
            convOrgan.IdField = "ORGAN_ID";
            convOrgan.NameField = "ORGAN_NAME";

            IdToNameConverter convRole = this.dgOperator.Resources["RoleNameConverter"] as IdToNameConverter;
            convRole.DataTable = this._roleTable;
            convRole.IdField = "ROLE_ID";
            convRole.NameField = "ROLE_NAME";

            string[] userIds = this.UserIds.Split(',');

            // 查询选中的操作用户列表
            // select USER_ID, USER_NAME, ORGAN_ID, ROLE_ID FROM SYS_USER where USER_ID in ()
            var sql = OQL.Select("USER_ID", "USER_NAME", "ORGAN_ID", "ROLE_ID")
                .From("SYS_USER")
                .Where(OQL.Property("USER_ID").In(userIds));
            this._operTable = QueryService.ExecuteSelect(sql);
            this._operTable.TableName = "SYS_USER";
            // Keying on USER_ID identifies each changed row when the table is saved back.
            this._operTable.SetPrimaryKey(new string[] { "USER_ID" });

            // 显示到数据网格
            dgOperator.ItemsSource = this._operTable.DefaultView;

            if (OperType == 1)  // 更改用户部门
            {
                this.Title = "更改用户部门";
                lblOrganOrRole.Text = "更改以上用户的部门为：";
                DbUtils.AddOrganTreeToItems(cmbOrganOrRole.Items, this._organTable, this.OrganOrRoleID, false);
                // The placeholder takes index 0 with value "0", pushing the tree entries to index
                // 1 and later; selecting index 0 leaves the placeholder selected.
                cmbOrganOrRole.Items.Insert(0, new TextValueItem("<请选择部门>", "0"));
                cmbOrganOrRole.SelectedIndex = 0;
            }
            else // 更改用户角色
            {
                this.Title = "更改用户角色";
                lblOrganOrRole.Text = "更改以上用户的角色为：";
                DbUtils.AddRoleTreeToItems(cmbOrganOrRole.Items, this._roleTable, this.OrganOrRoleID, false);
                cmbOrganOrRole.Items.Insert(0, new TextValueItem("<请选择角色>", "0"));
                cmbOrganOrRole.SelectedIndex = 0;
            }
        }

        protected override void btnSubmitClick()
        {
            if (OperType == 1)  // 更改用户部门
            {
                // 验证
                if (cmbOrganOrRole.SelectedIndex == 0)
                {
                    ShowWarning("请选择要更改的部门！");
                    return;
                }
            }
            else // 更改用户角色
            {
                // 验证
                if (cmbOrganOrRole.SelectedIndex == 0)
                {
                    ShowWarning("请选择要更改的角色！");
                    return;
                }
            }
            // 修改数据
            ShowWaitPrompt("", () =>
            {
                this.SaveOperatorOrganRole();
            });
        }

        private void SaveOperatorOrganRole()
        {
            // The chosen item's Value text is parsed as a long, e.g. "15" becomes 15, and the same
            // ID is written to every user row.
            long organOrRoleId = long.Parse((cmbOrganOrRole.SelectedItem as TextValueItem).Value);

            foreach (DataRow row in this._operTable.Rows)
            {
                if (OperType == 1)  // 更改用户部门
                {
                    row["ORGAN_ID"] = organOrRoleId;
                }
                else // 更改用户角色
                {
                    row["ROLE_ID"] = organOrRoleId;
                }
            }

            // One save call writes the modified column of all rows together.
            this._operTable.SaveToRemoteDb();

            if (OperType == 1)  // 更改用户部门
            {
                ShowInformation("更改所有用户部门成功。");
            }
            else // 更改用户角色
            {
                ShowInformation("更改所有用户角色成功。");
            }

            DialogResult = true;
        }

        protected override void btnCnacelClick()
        {
            this.DialogResult = false;
        }

    }
}
