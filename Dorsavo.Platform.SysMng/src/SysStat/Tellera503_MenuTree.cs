/*
 * A modal dialog lets the user tick menus from SYS_MENUS in a checkbox tree and writes the ticked
 * ids back into the caller's TextBox. ShowForm is the only entry point because the constructor is
 * private. The TextBox supplies the initial ticks as a comma-separated id list and receives the
 * result only when the user submits. The tree comes from MENU_SITE: a one-character site is a
 * root, and any longer site hangs under the node whose site is the same string minus its last
 * character. A checkbox added to the bottom bar controls whether clicking an item copies its check
 * state to all its descendants.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Data;
using Dorsavo.Controls;
using Dorsavo.DataEntity;
using System.Text;
using Dorsavo.AppService;
using Dorsavo.Query;

namespace Dorsavo.Platform.SysStat
{
    public partial class Tellera503_MenuTree : Dorsavo.Windows.DialogWindow
    {
        /// <summary>
        /// Blocks until the dialog closes; cancelling leaves the TextBox unchanged.
        /// </summary>
        public static void ShowForm(TextBox idControl)
        {
            var win = new Tellera503_MenuTree(idControl);
            win.ShowDialog();
        }

        CheckBox cbSyncChild;
        TextBox IDControl;

        private Tellera503_MenuTree(TextBox idControl)
        {
            InitializeComponent();
            this.IDControl = idControl;
            this.SelfInit();
        }

        private void SelfInit()
        {
            // The null check keeps the bottom bar from getting a second checkbox if SelfInit runs
            // again.
            if (cbSyncChild == null)
            {
                cbSyncChild = new CheckBox();
                cbSyncChild.Content = "点击菜单时同步子菜单";
                cbSyncChild.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                cbSyncChild.Width = 160;
                cbSyncChild.Margin = new Thickness(10, 10, 60, 0);
                this.AddBottomControl(cbSyncChild);
            }
        }

        protected override void PageLoaded(System.Windows.RoutedEventArgs e)
        {
            // Syncing to child menus is on each time the dialog loads.
            cbSyncChild.IsChecked = true;
            BuildMenuTree();
        }

        private void BuildMenuTree()
        {
            TelleraTreeViewItem pNode = null;
            TelleraTreeViewItem node = null;

            tvMenuTree.Items.Clear();
            // The split does not trim, so in "12, 13" the second entry is " 13" and will not match
            // id "13".
            string[] arrMenuIds = this.IDControl.Text.Split(',');

            // Sorting by MENU_SITE places a site such as "01" before its extensions such as "012",
            // so a parent node exists before its children look for it.
            var res = QueryService.ExecuteSelect(Query.OQL.Select("MENU_ID", "MENU_SITE", "MENU_NAME").From("SYS_MENUS").OrderBy(new Query.OrderByItem("MENU_SITE")));
            foreach (System.Data.DataRow row in res.Rows)
            {
                string menusite = row["MENU_SITE"].ToString();
                // For site "0102" the parent site is "010".
                if (menusite.Length > 1)
                {
                    string pMenuSite = menusite.Substring(0, menusite.Length - 1);
                    // The whole tree is searched by Tag. A row whose parent is missing is skipped,
                    // and so are its descendants, since they then find no parent either.
                    pNode = GetNodeParent(tvMenuTree.Items, pMenuSite);
                    if (pNode == null)
                        continue;
                }
                
                node = new TelleraTreeViewItem();
                node.HasCheckBox = true;
                node.TreeId = row["MENU_ID"].ToString();
                string sName = row["MENU_NAME"].ToString();
                node.Header = node.TreeId + " " + sName;
                // The site kept in Tag is what GetNodeParent matches on.
                node.Tag = row["MENU_SITE"].ToString();

                // An id is ticked only when it exactly equals one of the split entries.
                foreach (string sItem in arrMenuIds)
				{
                    if (sItem == node.TreeId)
                    {
                        node.IsChecked = true;
                        break;
                    }
				}
                if (menusite.Length == 1)
                {
                    tvMenuTree.Items.Add(node);
                }
                else
                {
                    pNode.Items.Add(node);
                }
            }

            if (tvMenuTree.Items.Count > 0)
            {
                node = tvMenuTree.Items[0] as TelleraTreeViewItem;
                node.IsExpanded = true;
            }

            // BuildMenuTree runs only from PageLoaded, so the click handler is attached once per
            // dialog.
            tvMenuTree.ItemClick += TvMenuTree_ItemClick;
        }

        private void TvMenuTree_ItemClick(TelleraTreeViewItem item, EventArgs e)
        {
            // Recursion gives every descendant the clicked item's state, not just direct children.
            if (this.cbSyncChild.IsChecked ?? false)
            {
                foreach (TelleraTreeViewItem nodeInfo in item.Items)
                {
                    nodeInfo.IsChecked = item.IsChecked;
                    TvMenuTree_ItemClick(nodeInfo, e);
                }
            }
        }

        private TelleraTreeViewItem GetNodeParent(ItemCollection nodes, string site)
        {
            TelleraTreeViewItem pNode = null;
            foreach (TelleraTreeViewItem node in nodes)
            {
                // Depth-first, pre-order search that returns the first node whose Tag equals site,
                // or null when none does.
                if ((string)node.Tag == site)
                {
                    pNode = node;
                    break;
                }
                else
                {
                    pNode = GetNodeParent(node.Items, site);
                    if (pNode != null)
                        break;
                }
            }
            return pNode;
        }

        // 确认
        protected override void btnSubmitClick()
        {
            var checkedNodes = tvMenuTree.GetAllChecked();
            StringBuilder sb = new StringBuilder();
            foreach (TelleraTreeViewItem node in checkedNodes)
            {
                // Headers are built as id, space, name, so a menu named "-" with id "15" has the
                // header "15 -" and is left out of the result.
                if (node.Header.ToString()!=(node.TreeId+" -"))
                    sb.Append("," + node.TreeId);
            }
            string strRet = sb.ToString();
            // For ticked ids 3 and 7 the builder holds ",3,7", and dropping the leading comma
            // gives "3,7".
            if (strRet.Length>0)
            {
                this.IDControl.Text = strRet.Substring(1);
            }
            else
            {
                this.IDControl.Text = string.Empty;
            }

            this.DialogResult = true;
            return;
        }

        // 取消
        protected override void btnCnacelClick()
        {
            this.DialogResult = false;
        }
    }
}
