/*
 * Shows, read-only, the menu tree a user has rights to, built from the rows of the
 * SP_SYS_MENURIGHT_QUERY stored procedure. The user ID comes from the constructor or, when empty,
 * from TelleraContext on load. PageLoaded then sets the title and calls BuildOperMenuTree, which
 * places each row under its parent by menu-site code, finding that parent through GetNodeParent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Windows;

using Dorsavo.DataEntity;
using Dorsavo.Utils;
using Dorsavo.Controls;
using Dorsavo.Common;
using Dorsavo.DataSource;
using Dorsavo.Query;
using Dorsavo.Converter;
using Dorsavo.AppService;
using Dorsavo.Windows;

namespace Dorsavo.Platform.SysRight
{
    /// <summary>
    /// 用户菜单察看
    /// </summary>
    public partial class Tellera203_MenuView : DialogWindow
    {
        /// <summary>
        /// Empty here means the ID is taken from TelleraContext on load.
        /// </summary>
        private String UserId;

        public Tellera203_MenuView()
        {
            InitializeComponent();
        }
        public Tellera203_MenuView(String userId)
        {
            InitializeComponent();

            UserId = userId;
        }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            // Hides the first child of the bottom bar.
            Bottom.Children[0].Visibility = Visibility.Collapsed;

            if (String.IsNullOrEmpty(UserId))
            {
                UserId = DbValueConvert.ToString(TelleraContext["USER_ID"], "");
            }

            this.Title = "用户菜单察看 - " + UserId;
            BuildOperMenuTree();
        }

        /// <summary>
        /// 生成操作菜单权限树
        /// </summary>
        private void BuildOperMenuTree()
        {
            String curMenuSite = "";    // 当前节点地址
            String parentMenuSite;      // 当前节点父节点地址
            TelleraTreeViewItem itemParentNode = null;      // 父节点
            TelleraTreeViewItem itemCurNode = null;         // 当前节点

            // 执行存储过程：获取当前操作用户的所属机构的角色权限
            DataTable dtRet = DbRemoteExecutor.QueryDataTable(String.Format(
                "EXEC SP_SYS_MENURIGHT_QUERY '{0}'", (UserId ?? "").Replace("'", "''")));

            // 首先创建顶层节点
            tvMenuView.Items.Clear();
            // Rows are handled in the returned order, and the existing tree is cleared first. A
            // child is attached only if its parent node already exists, so a row whose parent
            // comes later, or never comes, is skipped.
            foreach (DataRow row in dtRet.Rows)
            {
                curMenuSite = row["MENU_SITE"].ToString().Trim();

                if (curMenuSite.Length > 1)
                {
                    // A site's parent is the site minus its last character; for example, "ABC"
                    // goes under "AB", which goes under the top-level "A".
                    parentMenuSite = curMenuSite.Substring(0, curMenuSite.Length - 1);
                    itemParentNode = GetNodeParent(tvMenuView.Items, parentMenuSite);
                    if (itemParentNode == null)
                    {
                        continue;
                    }
                }

                itemCurNode = new TelleraTreeViewItem();
                itemCurNode.TreeId = row["MENU_ID"].ToString();
                // Tag holds the trimmed site so that GetNodeParent can match later children
                // against it.
                itemCurNode.Tag = row["MENU_SITE"].ToString().Trim();
                // The header shows the menu ID before the trimmed menu name.
                itemCurNode.Header = itemCurNode.TreeId + " " + row["MENU_NAME"].ToString().Trim();

                // 父节点不存在，则挂在顶级树节点后
                if (curMenuSite.Length == 1)
                {
                    tvMenuView.Items.Add(itemCurNode);
                }
                else
                {
                    itemParentNode.Items.Add(itemCurNode);
                }
            }

            // 默认展开顶级菜单
            if (tvMenuView.Items.Count > 0)
            {
                // Only the first top-level node is expanded.
                itemCurNode = tvMenuView.Items[0] as TelleraTreeViewItem;
                itemCurNode.IsExpanded = true;
            }
        }

        /// <summary>
        /// 根据菜单位置返回父节点
        /// </summary>
        private TelleraTreeViewItem GetNodeParent(IList Items, String Menu_Site)
        {
            // Searches the whole subtree depth-first and returns the first node whose Tag equals
            // the site, or null when none does.
            TelleraTreeViewItem itemRet = null;
            foreach (TelleraTreeViewItem item in Items)
            {
                if (item.Tag.ToString() == Menu_Site)
                {
                    itemRet = item;
                    break;
                }
                else
                {
                    itemRet = GetNodeParent(item.Items, Menu_Site);
                    if (itemRet != null)
                    {
                        break;
                    }
                }
            }
            return itemRet;
        }

        /// <summary>
        /// O: 取消
        /// </summary>
        protected override void btnCnacelClick()
        {
            Close();
        }
    }
}
