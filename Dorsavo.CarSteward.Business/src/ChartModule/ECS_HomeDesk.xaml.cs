/*
 * Shortcut panel of the home desk: each refresh first hides the main toolbar's logout button for
 * non-admin users, then sets each ECS_HomeButton inside pnlMenus visible or hidden by looking up
 * its menu node, and shows the prompt label only when no button remains. A click looks the node up
 * again and opens its page or shows a warning. The refresh link button reruns the same refresh.
 * Nothing happens on refresh while the container is in edit mode.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Dorsavo.Common;
using Dorsavo.DataSource;
using Dorsavo.HomeModule;
using Dorsavo.Controls;
using Dorsavo.Windows;


namespace Dorsavo.CarSteward.ChartModule
{
    /// <summary>
    /// 主页桌面快捷按钮
    /// </summary>
    public partial class ECS_HomeDesk : TelleraTitleModule
    {
        public ECS_HomeDesk()
        {
            InitializeComponent();
        }

        public ECS_HomeDesk(Dorsavo.HomeModule.ModuleContainer container, int moduleNum)
            : base(container, moduleNum)
        {
            InitializeComponent();
        }
        public override void ModuleLoad(TelleraContext paramContext)
        {
            // The prompt starts hidden, and only DataRefresh shows it, after it has counted the
            // usable buttons.
            this.lblPrompt.Visibility = Visibility.Collapsed;

            base.ModuleLoad(paramContext);
        }

        /// <summary>
        /// Each button's Tag holds a menu id; buttons whose menu the user cannot open are hidden
        /// and disabled, and the prompt shows when none remain.
        /// </summary>
        protected override void DataRefresh(object sender, EventArgs e)
        {
            // In edit mode, buttons and the prompt keep whatever state they already had.
            if (base.Container.IsEditMode) return;

            try
            {
                // Any exception while hiding the logout button is swallowed, so the permission
                // pass below still runs.
                if (!LoginUserInfo.Current.IsAdmin)
                {
                    var tb = PageBase.MainWindow.TopToolBar.FindName("tbtnLogout");
                    if (tb != null) ((FrameworkElement)tb).Visibility = Visibility.Collapsed;
                }
            }
            catch { }

            //按钮设置权限
            var buttons = WpfCtrlUtils.FindChildren<ECS_HomeButton>(this.pnlMenus);
            // With three buttons of which one has no menu node, count ends at 2 and the prompt
            // stays collapsed.
            int count = 0;
            foreach (var item in buttons)
            {
                // A missing or non-numeric Tag becomes id 0.
                var menuNode = PageBase.GetNodeByMenuId(item.Tag.ToInt32(0));
                if (menuNode == null)
                {
                    item.Visibility = Visibility.Collapsed;
                    item.IsEnabled = false;
                }
                else
                {
                    item.Visibility = Visibility.Visible;
                    item.IsEnabled = true;
                    count++;
                }
            }

            if (count == 0)
            {
                this.lblPrompt.Visibility = Visibility.Visible;
            }
            else
            {
                this.lblPrompt.Visibility = Visibility.Collapsed;
            }
        }
        protected override void LinkButton1_Click(object sender, RoutedEventArgs e)
        {
            this.DataRefresh(sender, e);
        }

        /// <summary>
        /// Permission is checked again on click so a button enabled before rights changed still
        /// cannot open the page.
        /// </summary>
        private void ECS_HomeButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // If the sender is not an ECS_HomeButton, `as` yields null and the resulting
                // exception is shown as a warning with its message.
                var tag = (sender as ECS_HomeButton).Tag.ToInt32(0);
                var node = PageBase.GetNodeByMenuId(tag);
                if (node == null)
                {
                    WpfCtrlUtils.ShowWarning(null, "没有此操作权限！");
                    return;
                }
                PageBase.ShowMenuPage(node);
            }
            catch (Exception ex) { WpfCtrlUtils.ShowWarning(null, ex.Message); }
        }
    }
}
