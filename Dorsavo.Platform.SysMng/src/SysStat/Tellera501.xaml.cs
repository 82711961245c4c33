/*
 * Loads the organization tree and the online-user grid for the logged-in user. On load, it fetches
 * the organization table, filtered unless the user is an admin. It stops with a prompt if that
 * table is empty. Otherwise it points the grid's two IdToNameConverter resources at organization
 * and role lookup tables and builds the tree. It then expands and selects the first node. The
 * refresh button reads that selection to load the online-user view.
 */
using System.Windows;
using Dorsavo.AppService;
using Dorsavo.Common;
using Dorsavo.Controls;
using Dorsavo.Converter;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.Utils;
using Dorsavo.Windows;

namespace Dorsavo.Platform.SysStat
{
    public partial class Tellera501 : PageBase
    {
        public Tellera501()
        {
            InitializeComponent();
        }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            // Admins pass an empty id so the lookup is not narrowed; anyone else passes their own
            // UserId as the filter.
            string organId = LoginUserInfo.Current.IsAdmin ? "" : LoginUserInfo.Current.UserId;

            var organTable = GlobalService.GetOrganTable(LoginUserInfo.Current.EntCode, organId);
            // Returning here leaves the tree unbuilt, which also keeps the code below from reading
            // Items[0] on an empty tree.
            if (organTable.Rows.Count == 0)
            {
                ShowRightPrompt("您当前所属部门为空,不能显示！");
                return;
            }

            //部门列转换
            IdToNameConverter organConverter = dgOnlineUser.Resources["OrganConverter"] as IdToNameConverter;
            organConverter.DataTable = organTable;
            organConverter.IdField = "ORGAN_ID";
            organConverter.NameField = "ORGAN_NAME";

            //角色列转换
            var roleTable = GlobalService.GetRoleTable(LoginUserInfo.Current.EntCode, organId);
            IdToNameConverter roleConverter = dgOnlineUser.Resources["RoleConverter"] as IdToNameConverter;
            roleConverter.DataTable = roleTable;
            roleConverter.IdField = "ROLE_ID";
            roleConverter.NameField = "ROLE_NAME";

            // Admins pass 0 with IsAdmin true; other users pass their own OrganId.
            long curOrganId = LoginUserInfo.Current.IsAdmin ? 0 : LoginUserInfo.Current.OrganId;
            DbUtils.ShowOrganTree(tvOrganTree, organTable, curOrganId, LoginUserInfo.Current.IsAdmin);

            TelleraTreeViewItem treeViewItem = tvOrganTree.Items[0] as TelleraTreeViewItem;
            treeViewItem.IsExpanded = true;
            tvOrganTree.SetSelectedItem(treeViewItem);
        }        

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            // With no selected node the grid keeps whatever rows it already shows.
            TelleraTreeViewItem treeViewItem = tvOrganTree.SelectedItem;
            if (treeViewItem == null)
            {
                return;
            }

            // The node's TreeId is the organization id used to filter the online-user view.
            int ogranId = DbValueConvert.ToInt32(treeViewItem.TreeId);
            var resultTable = SystemParam.GetOnlineView(ogranId);

            this.dgOnlineUser.ItemsSource = resultTable.DefaultView;
        }
    }
}
