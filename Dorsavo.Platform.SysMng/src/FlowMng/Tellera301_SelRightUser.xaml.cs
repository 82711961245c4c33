/*
 * Dialog for choosing the users who hold a role. On load, one service call returns an organization
 * table and a user table, and the tree is built from the first. The first non-root node is
 * selected, and that selection filters the grid to the users of that organization. On submit,
 * every row marked _SELECT=1 in the whole user table is joined into a comma-separated USER_ID
 * list. The list is saved behind a wait prompt, and the dialog closes with DialogResult true only
 * after the save finishes.
 */
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Dorsavo.AppService;
using Dorsavo.Common;
using Dorsavo.Controls;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.Platform.SysMng.Services;
using Dorsavo.Query;
using Dorsavo.Utils;
using Dorsavo.Windows;

namespace Dorsavo.Platform.FlowMng
{
    public partial class Tellera301_SelRightUser : DialogWindow
    {
        public Tellera301_SelRightUser(long roleId, string nodeName)
        {
            this.InitializeComponent();

            this._roleId = roleId;
            this._nodeName = nodeName;
        }

        long _roleId;
        string _nodeName;
        /// <summary>
        /// Holds users of every organization. The grid shows a filtered DefaultView over the same
        /// rows, so _SELECT edits survive switching tree nodes.
        /// </summary>
        TelleraDataTable _userTable;

        protected override void PageLoaded(RoutedEventArgs e)
        {
            this.Title = string.Format("选择权限人员 - {0}", this._nodeName);

            var dataset = SysMngMiscService.Tellera301_SelRightUser_PageLoaded(LoginUserInfo.Current.EntCode, this._roleId);
            var organTable = dataset[0];
            this._userTable = dataset[1];

            TelleraTreeViewItem firstItem = null;
            // Records the first node, in build order, whose TreeId is not the root id "0".
            DbUtils.ShowOrganTree(this.tvOrganTree, organTable, 0, false, delegate(TelleraTreeViewItem item, System.Data.DataRow row)
            {
                if (item.TreeId != "0")
                {
                    if (firstItem == null)
                    {
                        firstItem = item;
                    }
                }
            });

            // The handler is attached before the first node is selected, so that selection
            // immediately filters and fills the grid.
            this.tvOrganTree.SelectedItemChanged += new RoutedPropertyChangedEventHandler<object>(TvRoleTree_SelectedItemChanged);
            if (firstItem != null)
            {
                firstItem.IsExpanded = true;
                this.tvOrganTree.SetSelectedItem(firstItem.TreeId);
            }
        }
        void TvRoleTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TelleraTreeViewItem item = this.tvOrganTree.SelectedItem;
            if (item == null)
            {
                return;
            }
            // TreeId is inserted unquoted as a numeric comparison; for example, TreeId "15" gives
            // the filter "ORGAN_ID=15".
            this._userTable.DefaultView.RowFilter = string.Format("ORGAN_ID={0}", item.TreeId);
            this.dgOperators.ItemsSource = this._userTable.DefaultView;
        }

        protected override void btnSubmitClick()
        {
            // Selects from the table, not the filtered view, so users ticked under other
            // organizations are included.
            var rows = this._userTable.Select("_SELECT=1").ToArray<DataRow>();
            if (rows.Length == 0)
            {
                // An empty selection is allowed after confirmation and is saved as an empty id
                // list.
                if (this.ShowQuestion("没有选择权限人员，继续吗！") == MessageBoxResult.No)
                {
                    return;
                }
            }

            // For example, rows with USER_ID 3 and 7 give "3,7".
            string userIds = "";
            foreach (var row in rows)
            {
                if (userIds != "")
                {
                    userIds += ",";
                }
                userIds += DbValueConvert.ToString(row["USER_ID"], "");
            }

            // The first delegate does the save, and the second sets DialogResult once it
            // completes.
            this.ShowWaitPromptAsync("保存中...", de =>
            {
                SysMngMiscService.Tellera301_SelRightUser_SaveUserRoles(LoginUserInfo.Current.EntCode, this._roleId, userIds);
            }, re =>
            {
                this.DialogResult = true;
            });
        }
        protected override void btnCnacelClick()
        {
            this.DialogResult = false;
        }
    }
}
