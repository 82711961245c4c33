/*
 * Lets the user choose shortcut menus. The left tree shows the menus the user may open, and the
 * grid lists the user's SYS_SHORTCUTMENU rows, keyed by user and menu id. Adding, deleting and
 * reordering each call the server first and only then change the local table; a failed add rolls
 * the local row back. Reordering swaps two rows' ORDER_TIME and re-sorts the view. ShowWindow
 * returns whether any of these succeeded.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Dorsavo.Controls;
using Dorsavo.Windows;
using Dorsavo.Common;
using Dorsavo.Platform.Services;
using System.Data;
using Dorsavo.DataSource;
using Dorsavo.AppService;
using Dorsavo.Query;
using Dorsavo.Utils;

namespace Dorsavo.Client.Entry.Windows
{
    /// <summary>
    /// 设置自己常用菜单
    /// </summary>
    public partial class ShortcutMenuMng : WindowBase
    {
        public static bool ShowWindow( Window owner )
        {
            ShortcutMenuMng dlg = new ShortcutMenuMng();
            dlg.ShowDialog( owner );
            return dlg._hasChanged;
        }

        public ShortcutMenuMng()
        {
            InitializeComponent();
            HasMinimize = false;
        }

        protected override void PageLoaded( RoutedEventArgs e )
        {
            ShowWaitPrompt( "加载数据中...", () =>
            {
                BuildUserMenuTree();
                LoadShortcuts();
            } );
        }

        /// <summary>
        /// Builds the tree from MENU_SITE strings. A one-character site is top-level, and a longer
        /// site hangs under the node whose site is that string minus its last character, so site 12
        /// goes under 1 and 123 under 12. Parents are looked up among nodes already added, so a row
        /// that comes before its parent, or whose parent was skipped, is dropped.
        /// </summary>
        private void BuildUserMenuTree()
        {
            TelleraTreeViewItem firstItemParent = null;
            tvMenuTree.Items.Clear();

            DataTable menuTable = GetUserMenuTable();
            foreach ( DataRow row in menuTable.Rows )
            {
                // Non-admin users skip every row with MENU_ID below 900. Descendants of a skipped
                // row are dropped as well, because they then find no parent.
                int menuId = DbValueConvert.ToInt32( row["MENU_ID"] );
                //--首页管理模块不让客户看到该模块下菜单
                if ( !LoginUserInfo.Current.IsAdmin && menuId < 900 )
                    continue;

                string menuSite = row["MENU_SITE"].ToString().Trim();
                //--构造父节点
                if ( menuSite.Length > 1 )
                {
                    string parentMenuSite = menuSite.Substring( 0, menuSite.Length - 1 ); ;
                    firstItemParent = GetNodeParent( tvMenuTree.Items, parentMenuSite );
                    //---找不到父节点则不显示该节点
                    if ( firstItemParent == null )
                        continue;
                }
                //---生成节点
                var item = new TelleraTreeViewItem();
                // Tag holds the site for GetNodeParent lookups. The header joins id and name, and
                // that header text later becomes the MENU_NAME of a new shortcut.
                item.TreeId = row["MENU_ID"].ToString();
                item.Tag = menuSite;
                item.Header = item.TreeId + " " + row["MENU_NAME"].ToString().Trim();

                //---加入父菜单尾部
                if ( menuSite.Length == 1 )
                    tvMenuTree.Items.Add( item );
                else
                    firstItemParent.Items.Add( item );
            }
            if ( tvMenuTree.Items.Count > 0 )
            {
                var item0 = (TelleraTreeViewItem)tvMenuTree.Items[0];
                item0.IsExpanded = true;
            }
        }

        private DataTable GetUserMenuTable()
        {
            // GetUserMenus returns a success flag followed by either the menu table or an error
            // message, which is thrown as TelleraException.
            List<object> _result = GlobalService.GetUserMenus();
            if ( !(bool)_result[0] )
                throw new TelleraException( (string)_result[1] );

            return (DataTable)_result[1];
        }

        /// <summary>
        /// Depth-first search for the node whose Tag equals menuSite; the first match in tree order
        /// wins, and null means there is none.
        /// </summary>
        private TelleraTreeViewItem GetNodeParent( System.Collections.IList items, string menuSite )
        {
            TelleraTreeViewItem result = null;

            foreach ( TelleraTreeViewItem item in items )
            {
                if ( item.Tag.ToString() == menuSite )
                {
                    result = item;
                    break;
                }
                result = GetNodeParent( item.Items, menuSite );
                if ( result != null )
                {
                    break;
                }
            }
            return result;
        }

        private DataTable _dataTable;
        private DataView _dynamicTable;
        private bool _hasChanged;

        private void LoadShortcuts()
        {
             _dataTable = ClientEntryService.QueryShortcutMenu( LoginUserInfo.Current.UserId, false );
            _dataTable.TableName = "SYS_SHORTCUTMENU";
            _dataTable.SetPrimaryKey( "USER_ID", "MENU_ID" );

            // The grid is bound to DefaultView, so rows added through the view and changes to its
            // sort show up directly.
            _dynamicTable = _dataTable.DefaultView;
            this.dgShortcuts.ItemsSource = _dynamicTable;
        }

        private void btnOK_Click( object sender, RoutedEventArgs e )
        {
            this.Close();
        }

        private void btnToShortcut_Click( object sender, RoutedEventArgs e )
        {
            // Only tree nodes that are not top-level can be added, and a menu already in the table
            // by MENU_ID is rejected.
            var minItem = tvMenuTree.SelectedItem;
            if ( minItem == null || minItem.ParentItem == null )
            {
                this.ShowWarning( "请先在左边选择菜单项！" );
                return;
            }

            string menuId = minItem.TreeId;
            if ( _dataTable.Exists( "MENU_ID", menuId ) )
            {
                this.ShowWarning( "菜单在常用项中已存在！" );
                return;
            }

            //---使用动态集合加入
            var item = _dynamicTable.AddNew();
            // ORDER_TIME starts equal to CREATE_TIME. If the server insert throws, RejectChanges
            // discards the pending new row.
            item["USER_ID"] = LoginUserInfo.Current.UserId;
            item["MENU_ID"] = menuId;
            item["CREATE_TIME"] = DbUtils.GetServerDateTime( 0 );
            item["ORDER_TIME"] = item["CREATE_TIME"];
            item["MENU_NAME"] = minItem.Header;

            QueryNode qNode = _dataTable.GetInsertNode( "MENU_NAME" );
            ParameterCollection param = _dataTable.GetInsertParameters( item.Row, "MENU_NAME" );

            try
            {
                QueryService.ExecuteNonQuery( qNode, param );
                this.dgShortcuts.SelectedItem = item;
                _hasChanged = true;
            }
            catch ( Exception ex )
            {
                _dataTable.RejectChanges();
                this.ShowError( ex.Message );
            }
        }

        private void btnDelShortcut_Click( object sender, RoutedEventArgs e )
        {
            //--使用动态集合删除
            var selectedItem = this.dgShortcuts.SelectedItem as DataRowView;
            if ( selectedItem == null ) return;

            // The local row is removed, and AcceptChanges called, only after the server delete
            // succeeds, so a failed delete leaves the grid unchanged.
            QueryNode delNode = _dataTable.GetDeleteNode();
            Parameter[] param = _dataTable.GetKeyParameters( selectedItem.Row );
            try
            {
                ParameterCollection paramCol = new ParameterCollection();
                foreach ( var item in param )
                    paramCol.Add( item );
                QueryService.ExecuteNonQuery( delNode, paramCol );
                _dataTable.Rows.Remove( selectedItem.Row );
                _dataTable.AcceptChanges();
                _hasChanged = true;
            }
            catch ( Exception ex )
            {
                this.ShowError( ex.Message );
            }
        }

        private void btnMoveUp_Click( object sender, RoutedEventArgs e )
        {
            if ( this.dgShortcuts.SelectedIndex > 0 )
                Move( "up" );
        }

        private void btnMoveDown_Click( object sender, RoutedEventArgs e )
        {
            // SelectedIndex is -1 when nothing is selected, and the last row can't move down.
            if ( this.dgShortcuts.SelectedIndex == -1 || this.dgShortcuts.SelectedIndex == _dynamicTable.Count - 1 )
                return;
            Move( "down" );
        }

        /// <summary>移动</summary>
        private void Move( string cmd )
        {
            // The neighbor is the row just above or below in the view. For example, moving index 3
            // up picks index 2; after the server swaps their order, the two ORDER_TIME values are
            // swapped locally, and sorting puts the moved row at index 2.
            int index;
            if ( cmd == "up" )
                index = this.dgShortcuts.SelectedIndex - 1;
            else
                index = this.dgShortcuts.SelectedIndex + 1;
            int newMenuItemId;
            var oldRowView = _dynamicTable[index];
            newMenuItemId = DbValueConvert.ToInt32( oldRowView["MENU_ID"] );

            var selectedRowView = this.dgShortcuts.SelectedItem as DataRowView;
            try
            {
                int curMenuItemId = DbValueConvert.ToInt32( selectedRowView["MENU_ID"] );
                ClientEntryService.SwitchShortMenuOrder( LoginUserInfo.Current.UserId, curMenuItemId, newMenuItemId );

                //---查看界面显示交换ORDER_TIME
                var o = oldRowView["ORDER_TIME"];
                oldRowView["ORDER_TIME"] = selectedRowView["ORDER_TIME"];
                selectedRowView["ORDER_TIME"] = o;

                _dynamicTable.Sort = "ORDER_TIME";
                this.dgShortcuts.SelectedItem = selectedRowView;
                // Scrolling failures are swallowed so they neither show an error nor skip setting
                // _hasChanged.
                try
                {
                    this.dgShortcuts.ScrollIntoView( oldRowView, this.dgShortcuts.Columns[0] );
                }
                catch
                {
                }
                _hasChanged = true;
            }
            catch ( Exception ex )
            {
                this.ShowError( ex.Message );
            }
        }

        

    }
}
