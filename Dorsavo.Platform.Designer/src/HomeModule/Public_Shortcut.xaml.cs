/*
 * Home-page module that shows the current user's shortcut menus as clickable tiles. DataRefresh
 * asks the platform service for the user's shortcut rows and builds one tile per named row with
 * CreateShortcutItem, storing the menu id in the tile's Tag. Clicking a tile looks the id up
 * again: a page node opens, while a node with a negative type is removed from the list and deleted
 * through the service. The second link button opens the shortcut settings and then reloads.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Dorsavo.Common;
using Dorsavo.Controls;
using Dorsavo.DataSource;
using Dorsavo.HomeModule;
using Dorsavo.Platform.Services;
using Dorsavo.Utils;
using Dorsavo.Windows;

namespace Dorsavo.Platform.Designer.HomeModule
{
    /// <summary>
    /// 快捷菜单
    /// </summary>
    public sealed partial class Public_Shortcut : TelleraTitleModule
    {
        public Public_Shortcut(ModuleContainer container, int moduleNum)
            : base(container, moduleNum)
        {
            InitializeComponent();

            LinkButton1Visible = Visibility.Collapsed;
            LinkButton2Visible = Visibility.Visible;
            LinkButton2Content = "设置常用...";
        }

        protected override void DataRefresh(object sender, EventArgs e)
        {
            // Skipped in edit mode; rows whose MENU_NAME is empty are left out, so no tile has a
            // blank caption.
            if (Container.IsEditMode) return;

            var dt = PlatformDesingerService.Public_Shortcut_DataRefresh(LoginUserInfo.Current.UserId);


            this.lbQuickButton.Items.Clear();
            foreach (DataRow row in dt.Rows)
            {
                var caption = DbValueConvert.ToString(row["MENU_NAME"], "");
                if (string.IsNullOrEmpty(caption)) continue;

                CreateShortcutItem(DbValueConvert.ToInt32(row["MENU_ID"], 0),
                                   DbValueConvert.ToString(row["MENU_NAME"], ""));

            }
        }


        void CreateShortcutItem(Int32 menuId, String caption)
        {
            Grid grd = new Grid();
            grd.Tag = menuId;
            grd.Cursor = Cursors.Hand;
            grd.RowDefinitions.Add(new RowDefinition());
            // Two rows: the image sits in the first, star-sized row and the caption in the second,
            // auto-sized one.
            grd.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            grd.MouseDown += MenuButton_Click;

            Image img = new Image();
            BitmapImage bi = new BitmapImage();
            bi.BeginInit();

            // The icon comes from the menu node when it has one; otherwise one of the RecentMenu
            // images is picked at random, since Next(0, 10) returns 0 to 9.
            var menuNode = PageBase.GetNodeByMenuId(menuId);
            if (menuNode != null && menuNode.IconUri != null)
            {
                bi.UriSource = menuNode.IconUri;
            }
            else
            {
                int iconIndex = new Random().Next(0, 10);
                Uri uri = new Uri("/Dorsavo.Client.Entry;component/Images/TabControl/RecentMenu" + iconIndex + ".png", UriKind.Relative);
                bi.UriSource = uri;
            }
            
            // UriSource is set between BeginInit and EndInit, which a BitmapImage needs in order
            // to load from it.
            bi.EndInit();
            img.Source = bi;
            img.Width = 48;
            img.Height = 40;
            img.Margin = new Thickness(10, 0, 10, 0);

            TextBlock label = new TextBlock();
            label.Text = caption;
            label.TextAlignment = TextAlignment.Center;
            label.HorizontalAlignment = HorizontalAlignment.Center;
            label.VerticalAlignment = VerticalAlignment.Top;
            label.TextWrapping = TextWrapping.Wrap;
            Grid.SetRow(label, 1);

            grd.Children.Add(img);
            grd.Children.Add(label);



            String toolTip = label.Text;
            // A non-blank parent header is put in front, so a tile Daily under Reports gets the
            // tooltip Reports/Daily.
            if (menuNode != null && menuNode.ParentItem != null && !String.IsNullOrWhiteSpace((string)menuNode.ParentItem.Header))
            {
                toolTip = menuNode.ParentItem.Header + "/" + toolTip;
            }
            ToolTipService.SetToolTip(grd, toolTip);

            this.lbQuickButton.Items.Add(grd);
        }


        void MenuButton_Click(object sender, RoutedEventArgs e)
        {
            var menuId = DbValueConvert.ToInt32((sender as FrameworkElement).Tag, 0);
            var menuNode = PageBase.GetNodeByMenuId(menuId);
            // Node type 1 opens the page, a negative type drops the tile and its stored shortcut,
            // and any other type does nothing.
            int nodeType = PageBase.GetMenuNodeType(menuNode);
            if (nodeType == 1)//打开页面
            {
                PageBase.ShowMenuPage(menuNode);
            }
            else if (nodeType < 0)
            {
                this.ShowWarning("此菜单项已无权使用！");
                // sender is the Grid built in CreateShortcutItem, the same object that was added
                // to the list.
                this.lbQuickButton.Items.Remove(sender);
                //删除
                PlatformDesingerService.Public_Shortcut_MenuButton_Click(LoginUserInfo.Current.UserId, menuId);
            }
        }

        protected override void LinkButton2_Click(object sender, RoutedEventArgs e)
        {
            //打开常用菜单设置
            PageBase.NavigateToXaml(string.Empty, "ShortcutMenuMng.xaml", null);

            // Reloads the tiles once NavigateToXaml returns, through DataRefresh, which still
            // skips loading in edit mode.
            this.DataRefresh(sender, e);
        }
    }
}
