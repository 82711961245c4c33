/*
 * Implements one collapsible menu section with a title bar (background image, icon, text) and a
 * tree of menu nodes below it. Title clicks and node double-clicks are re-raised as the TitleClick
 * and NodeClick events for the owner to handle. The tree's context menu works through the owning
 * MainInterface to classify nodes, open pages and rebuild the tree. It also calls
 * ClientEntryService to add a shortcut for the logged-in user. IsExpanded shows or collapses the
 * tree and swaps the state icon.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows.Input;

using Dorsavo.Common;
using Dorsavo.Windows;
using Dorsavo.Controls;
using Dorsavo.Client.Entry.Windows;
using Dorsavo.Platform.Services;


namespace Dorsavo.Client.Entry.UserControls
{
    /// <summary>
    /// MenuPanel.xaml 的交互逻辑
    /// </summary>
    public partial class MenuPanel : UserControl
    {
        /// <summary>
        /// The owning window, used only by the context menu to get node types, open pages and
        /// rebuild the menu tree.
        /// </summary>
        private MainInterface _mainWindow;
        private string _titleBackground;
        /// <summary>
        /// Nullable, so the first assignment always applies visibility and icon, even when it is
        /// false; while unset, the getter reports false.
        /// </summary>
        private bool? _isExpanded;

        #region 构造函数
        public MenuPanel(MainInterface mainWindow)
        {
            InitializeComponent();
            _mainWindow = mainWindow;
            tvMenuTree.ItemDoubleClick += new Action<TelleraTreeViewItem, MouseButtonEventArgs>(tvMenuTree_ItemDoubleClick);
        }
        #endregion
        
        #region 属性
        public string TitleBackground
        {
            get { return _titleBackground; }
            set 
            { 
                _titleBackground = value;
                // The value is parsed as a relative URI, so it must be a relative resource path; a
                // null value throws in the Uri constructor.
                this.imgBackground.ImageSource = new BitmapImage(new Uri(value, UriKind.Relative));
            }
        }

        public BitmapImage TitleIcon
        {
            // Write-only: the image is pushed straight into the icon element and not stored.
            set { this.imgIcon.Source = value; }
        }
        
        public string TitleText
        {
            get { return lblTitle.Text; }
            set { lblTitle.Text = value; }
        }

        public Brush TextColor
        {
            get { return lblTitle.Foreground; }
            set { lblTitle.Foreground = value; }
        }

        /// <summary>
        /// RootSite and NodeData are only stored here; nothing in this class reads them.
        /// </summary>
        public char RootSite { get; set; }

        public MainInterface.MenuNodeData NodeData { get; set; }

        public TelleraTreeView MenuTree
        {
            get { return tvMenuTree; }
        }

        public bool IsExpanded
        {
            get { return _isExpanded ?? false; }
            set
            {
                // Skips the work when the value is unchanged, so the icon image is not reloaded.
                if (!_isExpanded.HasValue || _isExpanded != value)
                {
                    _isExpanded = value;
                    if (!_isExpanded.Value)
                    {
                        tvMenuTree.Visibility = Visibility.Collapsed;
                        // A collapsed panel shows panel_on, and an expanded one shows panel_off.
                        imgOpenState.Source = new BitmapImage(new Uri("/Images/MenuPanel/panel_on.png", UriKind.Relative));
                    }
                    else
                    {
                        tvMenuTree.Visibility = Visibility.Visible;
                        imgOpenState.Source = new BitmapImage(new Uri("/Images/MenuPanel/panel_off.png", UriKind.Relative));
                    }
                }
            }
        }
        #endregion

        #region 事件
        public event EventHandler<MouseButtonEventArgs> TitleClick;

        private void Title_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Raised with the panel itself as sender, so handlers can tell which section was
            // clicked.
            if(TitleClick != null)
                TitleClick(this, e);
        }
      
        public event Action<TelleraTreeViewItem, MouseButtonEventArgs> NodeClick;

        private void tvMenuTree_ItemDoubleClick(TelleraTreeViewItem sender, MouseButtonEventArgs e)
        {
            // Unlike TitleClick, the sender here is the double-clicked tree item, not the panel.
            if(NodeClick != null)
                NodeClick(sender, e);
        }

        #region tvMenuTree Right Menu
        private void MenuTreeRightMenu_Opened(object sender, RoutedEventArgs e)
        {
            bool enabled = false;

            ContextMenu menu = sender as ContextMenu;
            TelleraTreeViewItem treeItem = tvMenuTree.SelectedItem;
            if (treeItem != null)
                enabled = (_mainWindow.GetMenuNodeType(treeItem) > 0);

            MenuItem item;
            item = menu.Items[0] as MenuItem;
            item.IsEnabled = enabled;
            item = menu.Items[1] as MenuItem;
            item.IsEnabled = enabled;
            // Items[2] is left untouched; item 3 (refresh) follows only the login state.
            item = menu.Items[3] as MenuItem;
            item.IsEnabled = LoginUserInfo.Current.IsLogin;
        }

        //菜单按钮处理函数
        private void MenuTreeRightMenuItem_Click(object sender, RoutedEventArgs e)
        {
            string tag = (sender as MenuItem).CommandParameter.ToString();
            TelleraTreeViewItem item = tvMenuTree.SelectedItem;

            if (tag == "open")
            { //右键菜单中的打开功能
                // Opens the selected node with null as the second argument.
                _mainWindow.ShowMenuPage(item, null);
            }
            else if(tag == "shortcut")
            {//右键菜单中的添加快捷菜单功能
                MainInterface.MenuNodeData md = item.Tag as MainInterface.MenuNodeData;
                // Nodes with neither a URL nor an assembly name, and entries named "-", get no
                // shortcut.
                if (string.IsNullOrWhiteSpace(md.UrlAddress)
                    && string.IsNullOrWhiteSpace(md.AssemblyName))
                    return;
                if (md.MenuName == "-")
                    return;
                try
                {
                    // Any exception from the insert is shown to the user as a warning instead of
                    // being propagated.
                    ClientEntryService.InsertShortMenu(LoginUserInfo.Current.UserId, md.MenuId);
                }
                catch (Exception ex)
                {
                    this.ShowWarning(ex.Message);
                }
            }
            else if (tag == "refresh")
            {//右键菜单中的刷新功能
                // Refresh asks the main window to rebuild the whole menu tree, not just this
                // panel.
                _mainWindow.InitMenuTree();
            }
        }
        #endregion        
        #endregion

    }
}
