using System;
using System.Windows;
using Dorsavo.Client.Entry.UserControls;
using Dorsavo.Client.Entry.Utils;
using Dorsavo.Client.Entry.Windows;
using Dorsavo.Common;
using Dorsavo.Controls;
using Dorsavo.Skins;
using Dorsavo.Windows;

namespace Dorsavo.Client.Entry
{
    /// <summary>
    /// The client program: reads Dorsavo.Client.Entry.config, loads the skin and shows the main window,
    /// which starts with the login and then holds the main interface with the menu tree.
    /// </summary>
    public partial class App : Application
    {
        internal static MainWindow MainForm;
        internal static MainInterface MainIntf;
        internal static SplashScreen SplashScreen;
        internal static bool IsTimeout;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            ClientEntry.Init();
            // An error nobody handled is shown, and logged to the server, by the error window.
            ClientEntry.UnhandledException += ex => Current.Dispatcher.BeginInvoke(new Action(() => ShowError(ex)));
            AppConfig.ReadFromFile(e.Args);
            ClientUtils.Init();

            SkinManager.OnSkinChanged += SkinManager_OnSkinChanged;
            SkinManager.SetCurrentSkin(AppConfig.SkinName);

            // A plug-in's PageBase navigation is carried out by the main interface.
            PageBase.OnNavigateToXaml += args => MainIntf.NavigateToXaml(args.AssemblyName, args.PageUrl, args.Context);
            PageBase.OnNavigateToHtml += args => MainIntf.NavigateToHtml(args.IsWindowShow, args.HtmlUrl, args.Context);
            PageBase.OnGetNodeByMenuId += menuId => MainIntf.GetNodeByMenuId(menuId);
            PageBase.OnGetMenuNodeType += node => MainIntf.GetMenuNodeType(node);
            PageBase.OnShowMenuPage += (node, context) => MainIntf.ShowMenuPage(node, context);

            MainWindow window = new MainWindow();
            this.MainWindow = window;
            window.Show();
        }

        /// <summary>
        /// A session the server no longer knows (TelleraTimeoutException) goes back to the login, which
        /// shows the hint to log in again; any other error goes to the error window.
        /// </summary>
        private static void ShowError(Exception ex)
        {
            if (!(ex is TelleraTimeoutException))
            {
                ErrorWindow.ShowWindow(ex);
                return;
            }
            IsTimeout = true;
            CloseAllPageFrame();
            LoginUserInfo.Current = new LoginUserInfo(null, string.Empty);
            ShowMainInterface();
        }

        /// <summary>
        /// Replaces the content of the main window with a new main interface (after login and logout).
        /// </summary>
        internal static void ShowMainInterface()
        {
            MainForm.ContentRoot.Children.Clear();
            MainForm.ContentRoot.Children.Add(new MainInterface());
        }

        /// <summary>
        /// Closes every page and window of the session without asking, before a logout.
        /// </summary>
        internal static void CloseAllPageFrame()
        {
            foreach (Window window in Current.Windows)
            {
                if (window is WindowBase) window.Close();
            }
            if (MainIntf != null) PageBase.CloseAllPages(MainIntf.tabMainClient, true);
        }

        /// <summary>
        /// What is on show takes the new skin: the login, the open windows and the pages of the main interface.
        /// </summary>
        internal static void SkinManager_OnSkinChanged(ISkinIntf skin)
        {
            if (skin == null) return;
            if (MainForm != null)
            {
                foreach (object child in MainForm.ContentRoot.Children)
                {
                    if (child is LoginControl) ((LoginControl)child).OnSkinChanged(skin);
                }
            }
            foreach (Window window in Current.Windows)
            {
                if (window is WindowBase) ((WindowBase)window).OnSkinChanged(skin);
            }
            if (MainIntf != null)
            {
                foreach (object item in MainIntf.tabMainClient.Items)
                {
                    FabTabItem tab = item as FabTabItem;
                    if (tab != null && tab.Content is PageBase) ((PageBase)tab.Content).OnSkinChanged(skin);
                }
            }
        }
    }
}
