/*
 * Lets the user pick one role from an enterprise's SYS_ROLE tree and hands the choice back through
 * TelleraContext. The preselected role comes from the constructor or, when present, from the
 * context's CONFIG_VALUE entry. On submit, CONFIG_VALUE receives the chosen role id as a long,
 * CONFIG_DESC receives the node's description, and DialogResult becomes true.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using Dorsavo.Utils;
using Dorsavo.Windows;
using System.Data;
using Dorsavo.DataSource;
using Dorsavo.Converter;
using Dorsavo.Controls;
using Dorsavo.AppService;
using Dorsavo.DataEntity;
using Dorsavo.Query;

namespace Dorsavo.Platform.SysRight
{
    /// <summary>
    /// 选择所属角色
    /// </summary>
    public partial class Tellera202_SelectRole : DialogWindow
    {
        private string _entCode;
        /// <summary>
        /// Role to preselect; a CONFIG_VALUE in the context replaces it at load.
        /// </summary>
        private long _roleId;    // 当前角色F

        /// <summary>
        /// Chains to the parameterless constructor first, so the components exist before the fields
        /// are set.
        /// </summary>
        public Tellera202_SelectRole(string entCode,long roleId)
            : this()
        {
            this._entCode = entCode;
            this._roleId = roleId;
        }

        public Tellera202_SelectRole()
        {
            InitializeComponent();
        }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            // With no enterprise code given, roles of the "DORSAVO" enterprise are listed.
            if (string.IsNullOrWhiteSpace(_entCode)) _entCode = "DORSAVO";

            // 获取当前选择的角色（如果输入了）
            if (this.TelleraContext.List.ContainsKey("CONFIG_VALUE"))
            {
                // A context value that can't be read as a number becomes 0 and is looked up like
                // any other id.
                this._roleId = DbValueConvert.ToInt64(this.TelleraContext["CONFIG_VALUE"], 0);
            }

            // The label stays empty until a selection event fills it.
            lblSelectedRole.Text = string.Empty;

            // Roles come back sorted by ROLE_CODE in ascending order.
            var selectQuey = OQL.Select("ROLE_ID", "ROLE_CODE", "ROLE_NAME", "ROLE_DESC")
                        .From("SYS_ROLE")
                        .Where(OQL.Property("ENT_CODE") == OQL.Constant(_entCode))
                        .OrderBy(new OrderByItem(OQL.Property("ROLE_CODE"), QuerySortType.Asc));
            TelleraDataTable dataTable = AppService.QueryService.ExecuteSelect(selectQuey);

            // Filter 0 shows the full tree. Each node gets its id appended to the label, and its
            // description stored in TelleraTag, falling back to the role name when the description is
            // blank.
            DbUtils.ShowRoleTree(tvRoleTree, dataTable, 0, false, (item, row) =>
            {
                // A role labelled "Sales" with id 12 shows as "Sales(12)".
                item.Header = string.Format("{0}({1})", item.Header, item.TreeId);

                // 增加角色描述
                string desc = DbValueConvert.ToString(row["ROLE_DESC"], "");
                if (string.IsNullOrWhiteSpace(desc))
                {
                    desc = DbValueConvert.ToString(row["ROLE_NAME"], "");
                }
                item.TelleraTag = desc;
            });

            // 选中选择的(或当前的）
            var selectedRoleItem = tvRoleTree.GetNodeByTreeId(this._roleId.ToString());

            // The handler is attached before the preselection below, so selecting the stored role
            // also fills the label.
            tvRoleTree.SelectedItemChanged += TvRoleTree_SelectedItemChanged;

            // If no node has that id, nothing is selected, and the user must pick a role before
            // submitting.
            if (selectedRoleItem != null)
            {
                selectedRoleItem.IsExpanded = true;
                tvRoleTree.SetSelectedItem(this._roleId.ToString());
            }
        }

        private void TvRoleTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (tvRoleTree.SelectedItem != null)
            {
                lblSelectedRole.Text = tvRoleTree.SelectedItem.Header.ToString();
            }
        }

        protected override void btnSubmitClick()
        {
            if (tvRoleTree.SelectedItem == null)
            {
                this.ShowWarning("请选择所属角色！", "", MessageBoxButton.OK);
                return;
            }

            // 返回当前选择的角色ID以及角色描述
            TelleraTreeViewItem treeItem = tvRoleTree.SelectedItem;
            string roleId = treeItem.TreeId;

            // The id is stored as a long; a non-numeric TreeId is stored as 0.
            this.TelleraContext["CONFIG_VALUE"] = DbValueConvert.ToInt64(roleId,0);
            this.TelleraContext["CONFIG_DESC"] = treeItem.TelleraTag;
            this.DialogResult = true;
        }

        protected override void btnCnacelClick()
        {
            this.DialogResult = false;
        }
    }
}
