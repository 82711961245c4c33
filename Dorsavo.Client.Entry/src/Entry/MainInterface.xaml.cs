/*
 * Builds the main client area of the desktop shell: a banner with session buttons, a left menu
 * tree that can shrink to an icon strip, a tabbed page area and an idle-lock timer. Setup waits
 * for the first Loaded event. SelfInit then registers the control with App, applies the skin,
 * fills the banner and home page, starts the timer, builds the menu tree and finally hands the
 * shell controls to PageBase. A click on a menu page node builds a URL and shows the busy
 * indicator; a short DispatcherTimer delay later it routes to NavigateToXaml or NavigateToHtml,
 * and both clear the indicator when they finish. Menu icons load after the tree is built, from a
 * temp-folder cache or the server, and their bytes also feed the icon strip.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

using Dorsavo.Controls;
using Dorsavo.Utils;
using Dorsavo.Executer;
using Dorsavo.Platform.Services;
using Dorsavo.Windows;
using System.Runtime.InteropServices;
using System.Threading;
using Dorsavo.Common;
using System.Reflection;
using Dorsavo.HotService;
using Dorsavo.AppService;
using Dorsavo.Skins;
using Dorsavo.Client.Entry.Pages;
using Dorsavo.DataSource;
using Dorsavo.Client.Entry.Windows;
using Dorsavo.Client.Entry.UserControls;

namespace Dorsavo.Client.Entry
{
    /// <summary>
    /// 主界面
    /// </summary> 
    public partial class MainInterface : UserControl
    {
        #region 私有变量        
        /// <summary>
        /// 定义默认页面类型
        /// </summary>
        static Type DefaultPageType = typeof(DefaultPage);
        /// <summary>
        /// While true, closing the last tab does not bring up the default page;
        /// tabMainClient_TabItemClosed reads it.
        /// </summary>
        internal bool IsSystemClosing = false;
        /// <summary>
        /// 当前菜单节点
        /// </summary>
        TelleraTreeViewItem _currentNode = null;
        /// <summary>
        /// Created by InitAllTimer only when a user is logged in and auto-lock is on. Its callback
        /// runs on a thread-pool thread, not the UI thread. DisposeAllTimer releases it and sets it
        /// back to null.
        /// </summary>
        System.Threading.Timer _lockTimer = null;

        /// <summary>
        /// 已经执行过程序集
        /// </summary>
        static List<Assembly> _executeredAssemblies = new List<Assembly>();
        #endregion

        #region 构造函数 
        /// <summary>
        /// 初始化一个<see cref="MainInterface"/>类型的新实例。
        /// </summary>
        public MainInterface()
        {
            InitializeComponent();

            // Work that touches named controls and App state is deferred until the control is in
            // the visual tree.
            Loaded += MainInterface_Loaded;
        }

        void MainInterface_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again if the control is removed and re-added, so unsubscribing first
            // makes SelfInit run only once per instance.
            Loaded -= MainInterface_Loaded;

            // The order inside SelfInit matters: the menu tree must exist before
            // SetPageBaseMainWindow passes tvMenuTree to PageBase.
            SelfInit();
        }

        /// <summary>
        /// 自身初始化，在Loaded事件中调用
        /// </summary>
        void SelfInit()
        {
            // Set before the later steps, so anything they reach through App.MainIntf already sees
            // this instance.
            App.MainIntf = this;

            // 设置Skin皮肤
            App.SkinManager_OnSkinChanged(SkinManager.CurrentSkin);

            // 初始化Banner区
            this.InitBanner();

            // 初始化MainClient区
            this.InitMainClient();

            // 重新初始化定时器
            this.InitAllTimer();

            // 初始化Menu
            this.InitMenuTree();

            // 初始化MainWindowIntf接口
            this.SetPageBaseMainWindow();
        }
              
        /// <summary>
        /// Opens the wide menu panel, then packs the banner, toolbar, left column, menu tree and
        /// the main form's menus into a MainWindowIntf that pages reach through PageBase. LeftBar
        /// and StatusBar are left as null.
        /// </summary>
        private void SetPageBaseMainWindow()
        {
            // 放在前面，为了MainWindowIntf控件集合能初始化成功
            this.btnLeftArrow_Click(null, null);

            // The control references are copied at this point, so the object describes this
            // MainInterface instance only.
            MainWindowIntf mainIntf = new MainWindowIntf();
            mainIntf.WinMainMenu = App.MainForm.cmMainMenu;
            mainIntf.WinTrayMenu = App.MainForm.cmsTray;
            mainIntf.TopBanner = this.grdBanner;
            mainIntf.TopToolBar = this.wpToolBar;
            mainIntf.LeftColumn = this.colLeftPanel;
            mainIntf.LeftMenuTree = this.tvMenuTree;
            mainIntf.LeftBar = null;
            mainIntf.StatusBar = null;

            // PageBase.MainWindow is static, so each newly loaded MainInterface replaces the
            // previous description.
            PageBase.MainWindow = mainIntf;

            // 尝试显示新版本窗口
            AppVerViewWindow.TryShowWindow(); 
        }
        /// <summary>
        /// Collapses the left panel to a 35-pixel strip of icons. The strip is filled only while
        /// lbMenuTree is empty: the user head first, then one icon per root node. Later calls only
        /// switch visibility.
        /// </summary>
        private void btnRightArrow_Click(object sender, RoutedEventArgs e)
        {
            if (this.lbMenuTree.Items.Count == 0)
            {
                Image image = null;
                image = new Image();
                // ShowUserInfo stores the downloaded head image bytes in this Tag. Null means the
                // default head image is used.
                if (this.UserHeadPic.Tag != null)
                    image.Source = ImageUtils.CreateBitmapImage(this.UserHeadPic.Tag as byte[]);
                else
                    image.Source = ImageUtils.CreateBitmapImage("/Images/MainWindow2/DefaultHead.png", UriKind.Relative);
                // The tooltip is read from LoginUserInfo.Current when the strip is built and is
                // not refreshed afterwards.
                image.ToolTip = LoginUserInfo.Current.UserName;
                image.HorizontalAlignment = HorizontalAlignment.Center;
                image.VerticalAlignment = VerticalAlignment.Center;
                image.Width = 18;
                image.Height = 18;
                image.Margin = new Thickness(0, 2, 0, 10);
                // A click on the head icon goes to UserInfo_Click, which opens the user edit page.
                image.MouseDown += UserInfo_Click;
                this.lbMenuTree.Items.Add(image);

                //左侧菜单列表项
                foreach (TelleraTreeViewItem node in this.tvMenuTree.Items)
                {
                    // A new Image is created for each root node. Separator roots are included and
                    // show their icon like any other node.
                    image = new Image();
                    // TelleraTag holds the icon bytes stored by the icon loaders. Nodes without a
                    // loaded icon show the folder image.
                    if (node.TelleraTag != null)
                        image.Source = ImageUtils.CreateBitmapImage(node.TelleraTag as byte[]);
                    else
                        image.Source = ImageUtils.CreateBitmapImage("/Dorsavo.Client.Entry;component/Images/MenuPanel/folder.png", UriKind.Relative);
                    // Header is usually the menu name, with the two-space padding added when icons
                    // load. For a separator it is an Image element.
                    image.ToolTip = node.Header;
                    image.HorizontalAlignment = HorizontalAlignment.Center;
                    image.VerticalAlignment = VerticalAlignment.Center;
                    image.Width = 18;
                    image.Height = 18;
                    image.Margin = new Thickness(0, 20, 0, 20);
                    // A click on a root icon expands that root in the full tree and switches the
                    // panel back to its wide form.
                    image.MouseDown += RootMenuItem_MouseDown;
                    // Tag links the icon to its tree node; RootMenuItem_MouseDown reads it back.
                    image.Tag = node;
                    this.lbMenuTree.Items.Add(image);
                }
            }

            // 35 pixels here matches the 220-pixel width that btnLeftArrow_Click restores.
            this.colLeftPanel.Width = new GridLength(35);
            this.grdMenuTree.Visibility = Visibility.Collapsed;
            this.lbMenuTree.Visibility = Visibility.Visible;
            this.bdrRightArrow.Visibility = Visibility.Collapsed;
            this.bdrLeftArrow.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Expands only the clicked root, collapses every other root, selects and focuses the
        /// clicked one, and then returns to the wide tree.
        /// </summary>
        private void RootMenuItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The sender is an icon from the strip, and its Tag was set to a tree node when the
            // strip was built.
            TelleraTreeViewItem node = (sender as FrameworkElement).Tag as TelleraTreeViewItem;
            foreach (TelleraTreeViewItem item in this.tvMenuTree.Items)
            {
                if (item == node)
                { //展开点击项
                    // If the node was collapsed, setting IsExpanded raises Expanded. For
                    // non-separator roots ParentNode_Expanded then saves this root as the one to
                    // reopen next time.
                    item.IsExpanded = true;
                    this.tvMenuTree.SelectedItem = item;
                    this.tvMenuTree.Focus();
                }
                else
                { //折叠项
                    item.IsExpanded = false;
                }
            }

            this.btnLeftArrow_Click(null, null);
        }

        /// <summary>
        /// Restores the 220-pixel tree and hides the icon strip. SetPageBaseMainWindow and
        /// RootMenuItem_MouseDown call it with null arguments, which it never reads.
        /// </summary>
        private void btnLeftArrow_Click(object sender, RoutedEventArgs e)
        {
            this.colLeftPanel.Width = new GridLength(220);
            this.lbMenuTree.Visibility = Visibility.Collapsed;
            this.grdMenuTree.Visibility = Visibility.Visible;
            this.bdrRightArrow.Visibility = Visibility.Visible;
            this.bdrLeftArrow.Visibility = Visibility.Collapsed;
        }
        #endregion 

        #region Banner区 

        /// <summary>
        /// 初始化Banner区
        /// </summary>
        private void InitBanner()
        {
            // Handlers are attached once per instance, because SelfInit runs only on the first
            // Loaded event.
            this.tbtnLogin.Click += btnLogin_Click;
            this.tbtnLogout.Click += btnLogout_Click;
            this.tbtnLock.Click += btnLock_Click;
            this.tbtnEditPswd.Click += btnEditPswd_Click;
            this.tbtnExit.Click += btnExit_Click;

            // The title comes from the assembly product name; the trial suffix is appended to it
            // below.
            this.lblAppTitle.Text = AboutUtils.AssemblyProduct;

            // Without a session the four session buttons are disabled, so only Exit stays active.
            if (!LoginUserInfo.Current.IsLogin)
            {
                this.lblEntName.Text = "未登录";

                this.tbtnLogin.IsEnabled = false;
                this.tbtnLogout.IsEnabled = false;
                this.tbtnLock.IsEnabled = false;
                this.tbtnEditPswd.IsEnabled = false;
            }
            else
            {
                // Any failure while fetching the logo is swallowed, and the logo image keeps
                // whatever source it already had.
                try
                {
                    //检视是否有logo，如果有则显示
                    byte[] logoBytes = ClientEntryService.GetEntLogoBytes(LoginUserInfo.Current.EntCode);
                    if (logoBytes != null) this.imgEngLogo.Source = ImageUtils.CreateBitmapImage(logoBytes);
                }
                catch { }

                // A LicType of 0 marks the title as the trial edition.
                if (LoginUserInfo.Current.EntInfo.LicType == 0)
                    this.lblAppTitle.Text += "-试用版";

                // The display name falls back from the enterprise name to the organization name,
                // then to a fixed placeholder.
                string entName = LoginUserInfo.Current.EntInfo.EntName;
                if (string.IsNullOrEmpty(entName))
                {
                    entName = LoginUserInfo.Current.OrganName;
                    if (string.IsNullOrEmpty(entName)) entName = "未设置单位与部门";
                }
                this.lblEntName.Text = entName;
            }
        }
        /// <summary>
        /// An empty assembly name makes NavigateToXaml load LoginPage.xaml from this entry
        /// assembly.
        /// </summary>
        private void btnLogin_Click(object sender, EventArgs e)
        {
            this.NavigateToXaml(string.Empty, "LoginPage.xaml", null);
        }

        private void btnLogout_Click(object sender, EventArgs e)
        {
            // Passing true means the user is asked to confirm before logging out.
            LogoutSystem(true, this);
        }

        /// <summary>
        /// 注销系统
        /// </summary> 
        internal static void LogoutSystem(bool isPrompt, MainInterface mainIntf)
        {
            // Without a session there is nothing to log out, so the method returns silently.
            if (!LoginUserInfo.Current.IsLogin) return;
            // The question is asked only when isPrompt is true, and any answer other than No goes
            // ahead with the logout.
            if (isPrompt && WpfCtrlUtils.ShowQuestion(mainIntf, "您确定要注销系统吗？", "", MessageBoxButton.YesNo) == MessageBoxResult.No) return;

            // Order: open pages are closed, then the server session is ended with the current
            // token, then the user is cleared, and only then is the main interface shown again.
            App.CloseAllPageFrame();
            GlobalService.LogoutSystem(LoginUserInfo.Current.Token, true);
            // The current user is replaced with one built from null and an empty string, which is
            // the state the rest of the class checks through IsLogin.
            LoginUserInfo.Current = new LoginUserInfo(null, string.Empty);
            App.ShowMainInterface();
        }

        /// <summary>
        /// Also reached from LockTimerCallback on the UI thread. It does nothing without a session
        /// or when a lock screen is already shown.
        /// </summary>
        private void btnLock_Click(object sender, EventArgs e)
        {
            if (!LoginUserInfo.Current.IsLogin) return;
            // Guards against stacking a second lock screen when repeated idle timer ticks call
            // this again.
            if (LockInterface.IsHasScreen) return;
            LockInterface.InternalShowScreen();
        }

        /// <summary>
        /// Internal so other parts of the client can open the password editor. It does nothing
        /// without a session.
        /// </summary>
        internal void btnEditPswd_Click(object sender, EventArgs e)
        {
            if (!LoginUserInfo.Current.IsLogin) return;
            UserPswdEditor.ShowWindow(App.MainForm);
        }

        private void btnExit_Click(object sender, EventArgs e)
        {
            // Exit goes through the main form's own exit menu handler, so both ways out share one
            // path.
            App.MainForm.cmiExit_Click(sender, e);
        }

        /// <summary>
        /// 判断是否可以退出系统
        /// </summary>
        /// <returns></returns>
        internal bool IsCanExitSystem()
        {
            //判断lock是否锁定
            if (!LockInterface.TryCloseScreen())
            {
                // Runs when the lock screen cannot be closed. Answering No brings the main form
                // back and cancels the exit.
                if (WpfCtrlUtils.ShowQuestion(this, "系统已锁定，确定要退出系统吗？", "", MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    App.MainForm.cmiShow_Click(null, null);
                    return false;
                }
            }
            // 判断是否退出提示设置
            if (ClientStorage.UserIsExitPrompt)
            {
                // The second confirmation is optional and depends on the user's exit-prompt
                // setting.
                if (WpfCtrlUtils.ShowQuestion(this, "确定要退出系统吗？", "", MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    return false;
                }
            }

            // True is reached only when neither question was answered No.
            return true;
        }

        #region 处理宏变量

        /// <summary>
        /// Replaces each bracketed placeholder with the current user's value. string.Replace is
        /// case-sensitive and replaces every occurrence. Example: "page.xaml?ORG=[ORGAN_ID]" with
        /// OrganId 12 becomes "page.xaml?ORG=12". ShowMenuPage calls this after adding its own
        /// parameters.
        /// </summary>
        public static string SetMacroVariable(string strValue)
        {
            strValue = strValue.Replace("[USER_ID]", LoginUserInfo.Current.UserId);
            strValue = strValue.Replace("[USER_NAME]", LoginUserInfo.Current.UserName);
            strValue = strValue.Replace("[ORGAN_ID]", LoginUserInfo.Current.OrganId.ToString());
            strValue = strValue.Replace("[ROLE_ID]", LoginUserInfo.Current.RoleId.ToString());
            strValue = strValue.Replace("[ENT_CODE]", LoginUserInfo.Current.EntCode.ToString());

            return strValue;
        }

        /// <summary>
        /// Lists the five placeholders that SetMacroVariable understands, as white text in a
        /// read-only black text box.
        /// </summary>
        public static void ShowMacroVariableWindow()
        {
            Window win = new Window();
            win.Title = "参数宏变量";
            win.Width = 500;
            win.Height = 260;
            win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            win.WindowState = WindowState.Normal;
            win.WindowStyle = WindowStyle.ToolWindow;
            win.ShowInTaskbar = false;

            RichTextBox rtb = new RichTextBox();
            rtb.IsReadOnly = true;
            rtb.Background = new SolidColorBrush(Colors.Black);
            rtb.Foreground = new SolidColorBrush(Colors.White);
            rtb.AppendText(
                "\r\n[USER_ID]：   当前登录用户ID" +
                "\r\n[USER_NAME]： 当前登录用户名称" +
                "\r\n[ORGAN_ID]：  当前登录用户所属部门ID" +
                "\r\n[ROLE_ID]：   当前登录用户所属角色ID" +
                "\r\n[ENT_CODE]：  当前登录用户所属单位编号\r\n");
            win.Content = rtb;

            // ShowDialog blocks the caller until the window is closed.
            win.ShowDialog();
        }

        #endregion

        #endregion

        #region MainClient区
        private void InitMainClient()
        {
            // Passing true marks the startup call, so the login time is stamped only here.
            this.ShowUserInfo(true);
            this.ShowHomePage();
        }

        /// <summary>
        /// Only a logged-in user can open the user edit page from the head picture.
        /// </summary>
        private void UserInfo_Click(object sender, RoutedEventArgs e)
        {
            if (LoginUserInfo.Current.IsLogin)
            {
                // This goes through the static PageBase.NavigateToXaml and not this class's
                // NavigateToXaml, so the AutoExecutor step and the busy-indicator reset here are
                // not applied.
                PageBase.NavigateToXaml("Dorsavo.Platform.SysMng.dll", "Tellera203_Edit.xaml", null);
                // The refresh runs as soon as the navigation call returns. Passing false keeps the
                // existing login time.
                this.ShowUserInfo(false);
            }
        }

        /// <summary>
        /// Builds one BitmapImage and uses it for both the small and the large head picture.
        /// Whenever the default image is used, UserHeadPic.Tag ends up null.
        /// </summary>
        public void ShowUserInfo(bool isStartCall)
        {
            // Cleared first, so the head bytes from an earlier call never outlive a failed or
            // empty download.
            this.UserHeadPic.Tag = null;

            // The image source is set between BeginInit and EndInit, and EndInit runs in the
            // finally block on every path.
            BitmapImage newImage = new BitmapImage();
            newImage.BeginInit();
            try
            {
                if (!LoginUserInfo.Current.IsLogin)
                {
                    newImage.UriSource = new Uri(@"/Images/MainWindow2/DefaultHead.png", UriKind.RelativeOrAbsolute);
                    this.UserInfo.Content = "[未登录]";
                    this.LoginTime.Text = "<无>";
                }
                else
                {
                    //头像
                    string filename = ClientEntryService.GetUserHeadFilename(LoginUserInfo.Current.UserId);
                    // An empty file name skips the download, which leaves bytes null, so the
                    // default head image is used.
                    byte[] bytes = null;
                    if (!string.IsNullOrEmpty(filename))
                    {
                        FileFtpService.DownloadFromServer(filename, out bytes, "", 0);
                    }
                    if (bytes != null)
                    {
                        // The download bytes become the image stream and are also kept in Tag for
                        // the collapsed icon strip.
                        newImage.StreamSource = new MemoryStream(bytes);
                        this.UserHeadPic.Tag = bytes;
                    }
                    else
                    {
                        newImage.UriSource = new Uri(@"/Images/MainWindow2/DefaultHead.png", UriKind.RelativeOrAbsolute);
                    }

                    this.UserInfo.Content = string.Format("{0}({1})", LoginUserInfo.Current.UserName, LoginUserInfo.Current.UserId);
                    // Only the startup call writes the login time, so later refreshes keep the
                    // first value.
                    if (isStartCall) this.LoginTime.Text = DateTime.Now.ToString("M月d日 H时m分");
                }
            }
            catch (Exception)
            {
                // Any failure while reading user data or downloading falls back to the default
                // head image.
                newImage.UriSource = new Uri(@"/Images/MainWindow2/DefaultHead.png", UriKind.RelativeOrAbsolute);
                this.UserHeadPic.Tag = null;
            }
            finally
            {
                try
                {
                    // EndInit is where the source is applied, and it can throw for bytes that are
                    // not a valid image.
                    newImage.EndInit();
                }
                catch
                {
                    // A fresh BitmapImage is needed because the failed one has already ended its
                    // initialization. It is rebuilt from the default head file.
                    newImage = new BitmapImage();
                    newImage.BeginInit();
                    newImage.UriSource = new Uri(@"/Images/MainWindow2/DefaultHead.png", UriKind.RelativeOrAbsolute);
                    newImage.EndInit();
                    this.UserHeadPic.Tag = null;
                }
            }

            // The same image object is shared by both head picture controls.
            this.UserHeadPic.Source = newImage;
            this.imgBigHeadPic.Source = newImage;
        }

        /// <summary>
        /// 显示用户定义首页面
        /// </summary>
        private void ShowHomePage()
        {
            if (LoginUserInfo.Current.IsLogin)
            {
                // Example: HomePageNum 2 gives
                // "Dorsavo.Client.Library.dll;TelleraHomePage.xaml?PAGE_NUM=2", which
                // NavigateToUrl splits at the ';'.
                string urlAddress = String.Format("Dorsavo.Client.Library.dll;TelleraHomePage.xaml?PAGE_NUM={0}", LoginUserInfo.Current.HomePageNum);
                NavigateToUrl(urlAddress);
            }
            else
            {
                // Without a session the page area shows the login page from this entry assembly.
                this.NavigateToXaml(string.Empty, "LoginPage.xaml", null);
            }
        }
        #endregion

        #region 显示等候提示

        /// <summary>
        /// Disables the menu tree while busy so no second menu click can start another load. When
        /// isBusy is false the callback is ignored. NavigateToXaml and NavigateToHtml call this
        /// with false in their finally blocks.
        /// </summary>
        public void ShowWaitPrompt(bool isBusy, string busyContent, Action callback)
        {
            this.tvMenuTree.IsEnabled = !isBusy;

            if (isBusy)
            {
                //在取消hook的情况下，如果返回，则立即显示busy界面
                this.busyIndicator.BusyContent = busyContent;
                this.busyIndicator.Cursor = Cursors.Wait;
                this.busyIndicator.IsBusy = true;

                //为了防止busy界面无法显示，通过定时器延时执行回调
                var timer = new DispatcherTimer();
                // Each busy call creates its own timer, and the callback runs on the UI thread
                // after roughly 100 milliseconds.
                timer.Interval = TimeSpan.FromMilliseconds(100);
                timer.Tick += (o, e) =>
                {
                    // The timer is stopped inside its first tick, so the callback runs exactly
                    // once.
                    timer.Stop();
                    callback();
                };
                timer.Start();
            }
            else
            {
                // Turning off the indicator also restores the normal cursor that was set to Wait
                // when it was turned on.
                this.busyIndicator.Cursor = Cursors.Arrow;
                this.busyIndicator.IsBusy = false;
            }
        }

        #endregion

        #region 导航活动页面

        /// <summary>
        /// The ".xaml" check ignores case. Example: "X.dll;Page.xaml?A=1" splits into the assembly
        /// "X.dll" and the page "Page.xaml?A=1".
        /// </summary>
        private void NavigateToUrl(string url)
        {
            if (url.ToLower().Contains(".xaml"))
            {
                // RemoveEmptyEntries means a leading ';' leaves only one part, and that case is
                // handled below.
                string[] urlStrings = url.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                if (urlStrings.Length > 1)
                {
                    NavigateToXaml(urlStrings[0], urlStrings[1], null);
                }
                else
                {
                    // Without a ';' the whole string is treated as a page in this entry assembly.
                    NavigateToXaml(string.Empty, url, null);
                }
            }
            else
            {
                // Anything without ".xaml" opens as an HTML page in a tab, never in a separate
                // window.
                this.NavigateToHtml(false, url, null);
            }
        }

        /// <summary>
        /// 显示一个默认页面
        /// </summary> 
        /// <param name="message">显示一个提示信息</param>
        private void ShowDefaultPage(string message)
        {
            // With a message, single-page mode and at least one tab open, the error appears in a
            // message box instead of replacing the current page.
            if (!string.IsNullOrEmpty(message))
            {
                if (!ClientStorage.UserIsMultiPage && this.tabMainClient.Items.Count > 0)
                {
                    WpfCtrlUtils.ShowError(this, message, "", MessageBoxButton.OK);
                    return;
                }
            }

            // The message goes into the context under "MESSAGE" and is also written directly into
            // the page's prompt label below.
            TelleraContext context = new TelleraContext();
            context["MESSAGE"] = message;

            // DefaultPageType is passed twice: once as the page to show and once as the fallback
            // type.
            object shownPage = PageBase.ShowTabPage(tabMainClient, DefaultPageType, string.Empty, context, DefaultPageType);
            DefaultPage page = shownPage as DefaultPage;
            // If the object shown is not a DefaultPage, the label update is skipped.
            if (page != null)
            {
                page.lblPagePrompt.Text = message;
                // A null or blank message hides the prompt border, which is what closing the last
                // tab produces.
                if (string.IsNullOrWhiteSpace(message))
                    page.bdrPagePrompt.Visibility = Visibility.Collapsed;
                else
                    page.bdrPagePrompt.Visibility = Visibility.Visible;
            }
        }

        private void tabMainClient_TabItemClosing(object sender, RoutedEventArgs e)
        {
            // Cancels the close when the tab content is a PageBase whose IsCanClose returns false.
            FabTabItem ti = e.Source as FabTabItem;
            PageBase page = ti.Content as PageBase;
            if (page != null)
            {
                if (!page.IsCanClose())
                {
                    // Content that is not a PageBase never blocks closing.
                    e.Handled = true;
                }
            }
        }

        private void tabMainClient_TabItemClosed(object sender, RoutedEventArgs e)
        {
            // Tab content that implements IDisposable is disposed once its tab has closed.
            FabTabItem ti = e.Source as FabTabItem;
            IDisposable disposeAble = ti.Content as IDisposable;
            if (disposeAble != null) disposeAble.Dispose();

            // During a system shutdown the empty tab area is left as it is and no default page is
            // opened.
            if (!this.IsSystemClosing)
            {
                if (tabMainClient.Items.Count == 0)
                {
                    ShowDefaultPage(null);
                }
            }
        }
        #endregion

        #region 菜单树

        /// <summary>
        /// Removing the handler before adding it keeps a single subscription, even though this
        /// internal method can run more than once on the same instance.
        /// </summary>
        internal void InitMenuTree()
        {
            tvMenuTree.ItemClick -= MenuTree_NodeClick;
            tvMenuTree.ItemClick += MenuTree_NodeClick;
            // The tree is cleared before the menus are fetched, so a failed fetch never leaves
            // stale nodes behind.
            this.tvMenuTree.Items.Clear();

            if (LoginUserInfo.Current.IsLogin)
            {
                //获取菜单列表数据
                List<object> result = GlobalService.GetUserMenus();
                // result[0] is the success flag. result[1] holds the menu DataTable on success and
                // a message otherwise.
                if ((bool)result[0])
                { //成力获取MenuTable数据
                    DataTable menuTable = (DataTable)result[1];
                    BuildMenuTree(menuTable);
                }
                else
                {
                    // DbValueConvert supplies an empty string when the message is missing.
                    string message = DbValueConvert.ToString(result[1], "");
                    ShowMenuError(message);
                }
            }
            else
            {
                // Logged-out users see a single hint node instead of menus.
                ShowMenuError("请登录系统！");
            }
        }

        private void ShowMenuError(string hintStr)
        {
            // Replaces the whole tree with one node whose Tag is null. GetMenuNodeType treats such
            // a node as a directory, so clicking it opens nothing.
            this.tvMenuTree.Items.Clear();
            var node = new TelleraTreeViewItem();
            node.Header = hintStr;
            this.tvMenuTree.Items.Add(node);
        }

        /// <summary>
        /// 根据菜单表构建菜单树
        /// </summary>
        /// <param name="menuTable"></param>
        private void BuildMenuTree(DataTable menuTable)
        {
            // AppendMenuNode receives hintStr by reference. A non-empty value replaces the tree in
            // the finally block, even if building threw.
            string hintStr = string.Empty;
            try
            {
                this.AppendMenuNode(menuTable, ref hintStr);

                if (this.tvMenuTree.Items.Count > 0)
                {
                    // Icon loading starts only when at least one node was added.
                    this.BeginShowMenuIcon();
                }
            }
            finally
            {
                if (!string.IsNullOrEmpty(hintStr))
                {
                    ShowMenuError(hintStr);
                }
            }
        }


        /// <summary>
        /// 菜单节点说明
        /// </summary>
        public class MenuNodeData
        {
            /// <summary>
            /// SysId is written into the page URL as SYS_ID.
            /// </summary>
            public int SysId;
            /// <summary>
            /// MenuId becomes the node's TreeId, the icon cache file name and the fallback page
            /// name "Tellera{MenuId}.xaml".
            /// </summary>
            public int MenuId;
            /// <summary>
            /// MenuSite has one character per tree level. A one-character site is a root, and a
            /// node's parent is its site minus the last character.
            /// </summary>
            public string MenuSite;
            public string MenuName;
            public string AssemblyName;
            public string UrlAddress;
            public int MenuType;
            /// <summary>
            /// Decides whether an HTML page opens in its own window or in a tab.
            /// </summary>
            public bool HTMLISWINDOW;
            /// <summary>
            /// When true, the node's icon is loaded from the cache or the server after the tree is
            /// built.
            /// </summary>
            public bool HasImage;
        }

        /// <summary>
        /// 添加菜单节点
        /// </summary>
        /// <param name="menuTable"></param> 
        private void AppendMenuNode(DataTable menuTable, ref string hintStr)
        {
            // The first character of the root last expanded, saved by ParentNode_Expanded. '\0'
            // means nothing is saved.
            char selectItemSysIndex = ClientStorage.GetUserOptionValue<char>("MenuTree_SysIndex", '\0');
            // Rows must list parents before their children, because the parent lookup only finds
            // nodes already added. A child whose parent is not found is added as a top-level node.
            foreach (DataRow dataRow in menuTable.Rows)
            {
                MenuNodeData menuNodeData = new MenuNodeData();
                menuNodeData.SysId = DbValueConvert.ToInt32(dataRow["SYS_ID"], 0);
                menuNodeData.MenuId = DbValueConvert.ToInt32(dataRow["MENU_ID"], 0);
                // Users who are not admins skip every menu whose MenuId is below 900.
                if (!LoginUserInfo.Current.IsAdmin && menuNodeData.MenuId < 900) continue;
                menuNodeData.MenuSite = DbValueConvert.ToString(dataRow["MENU_SITE"], "");
                menuNodeData.MenuName = DbValueConvert.ToString(dataRow["MENU_NAME"], "");
                menuNodeData.AssemblyName = DbValueConvert.ToString(dataRow["DLL_NAME"], "");
                menuNodeData.UrlAddress = DbValueConvert.ToString(dataRow["URL_ADDRESS"], "");
                menuNodeData.MenuType = DbValueConvert.ToInt32(dataRow["MENU_TYPE"], 0);
                menuNodeData.HTMLISWINDOW = DbValueConvert.ToBoolean(dataRow["HTMLISWINDOW"], false);
                menuNodeData.HasImage = DbValueConvert.ToBoolean(dataRow["HAS_IMAGE"], false);
                // BillList and ListView rows are redirected to FlowMainPage.xaml in the client
                // library, keeping only the query. Example: "Bill.xaml?FLOW=7" becomes
                // "FlowMainPage.xaml?FLOW=7".
                if (menuNodeData.MenuType == (int)MenuType.BillList || menuNodeData.MenuType == (int)MenuType.ListView)
                { //如果是一个流程菜单项，则把相关参数置为客户端默认值
                    menuNodeData.AssemblyName = "Dorsavo.Client.Library";
                    string url = menuNodeData.UrlAddress;
                    // A URL without '?' is kept whole. With more than one '?', only the text
                    // between the first and second is kept.
                    if (url.Contains("?")) url = url.Split(new char[] { '?' })[1];
                    menuNodeData.UrlAddress = "FlowMainPage.xaml?" + url;
                }

                if (menuNodeData.MenuSite.Length == 1)
                { //如果是根节点
                    TelleraTreeViewItem node = new TelleraTreeViewItem();
                    node.HasIcon = true;
                    node.TreeId = menuNodeData.MenuId.ToString();
                    node.Tag = menuNodeData;
                    node.Margin = new Thickness(0, 14, 0, 0);
                    // A menu named "-" is a separator: it shows a line image and gets no hand
                    // cursor and no Expanded handler.
                    if (menuNodeData.MenuName == "-")
                    {
                        Image image = new Image();
                        BitmapImage bitmap = new BitmapImage();
                        bitmap.BeginInit();
                        bitmap.UriSource = new Uri("/Images/MenuPanel/line.jpg", UriKind.Relative);
                        bitmap.EndInit();
                        image.Source = bitmap;
                        node.Header = image;
                        // Setting IconUri here also makes the parent check below switch this node
                        // to folder icons if it ever gets children.
                        node.IconUri = new Uri(@"/Images/MenuPanel/line.jpg", UriKind.Relative);
                    }
                    else
                    {
                        node.Cursor = Cursors.Hand;
                        node.FontSize = 16;
                        node.Foreground = new SolidColorBrush(Color.FromArgb(255, 85, 85, 85));
                        node.Header = menuNodeData.MenuName;
                        // Expanding this root records it, so it reopens when the tree is next
                        // built.
                        node.Expanded += ParentNode_Expanded;
                        // Example: if 'B' was saved, the root with site "B" starts expanded.
                        if (selectItemSysIndex != '\0' && menuNodeData.MenuSite[0] == selectItemSysIndex) node.IsExpanded = true;
                    }
                    this.tvMenuTree.Items.Add(node);
                }
                else
                { //如果是目录节点
                    string parentMenuSite = menuNodeData.MenuSite;
                    // Example: the site "B12" gives the parent site "B1".
                    parentMenuSite = parentMenuSite.Substring(0, parentMenuSite.Length - 1);
                    // The search covers the whole tree built so far, at every depth.
                    TelleraTreeViewItem parentNode = GetNodeParent(this.tvMenuTree.Items, parentMenuSite);
                    if (parentNode != null)
                    {
                        // A parent that already has an icon is switched to folder and open-folder
                        // icons. For example, a child's node.png becomes a folder once a
                        // grandchild is added under it.
                        if (parentNode.IconUri != null)
                        {
                            parentNode.IconUri = new Uri(@"/Images/MenuPanel/folder.png", UriKind.RelativeOrAbsolute);
                            parentNode.IconExpandedUri = new Uri(@"/Images/MenuPanel/open.png", UriKind.RelativeOrAbsolute);
                        }
                    }
                    TelleraTreeViewItem node = new TelleraTreeViewItem();
                    node.Header = menuNodeData.MenuName;
                    node.Margin = new Thickness(0, 10, 0, 0);
                    node.Foreground = new SolidColorBrush(Color.FromArgb(255, 85, 85, 85));
                    node.FontSize = 14;
                    node.HasIcon = true;
                    node.TreeId = menuNodeData.MenuId.ToString();
                    node.Tag = menuNodeData;
                    // Only real entries get the hand cursor and the hover color.
                    if (menuNodeData.MenuName != "-")
                    {
                        node.Cursor = Cursors.Hand;
                        node.MouseEnter += ChildNode_MouseEnter;
                        node.MouseLeave += ChildNode_MouseLeave;
                        node.Header = menuNodeData.MenuName;
                        // Entries with a server image get their icon later in ShowMenuNodeIcon;
                        // the rest use node.png straight away.
                        if (!menuNodeData.HasImage)
                        {
                            node.IconUri = new Uri("/Images/MenuPanel/node.png", UriKind.Relative);
                        }
                    }
                    else
                    {
                        Image image = new Image();
                        BitmapImage bitmap = new BitmapImage();
                        bitmap.BeginInit();
                        bitmap.UriSource = new Uri("/Images/MenuPanel/line.jpg", UriKind.Relative);
                        bitmap.EndInit();
                        image.Source = bitmap;
                        node.Header = image;
                        node.IconUri = new Uri(@"/Images/MenuPanel/line.jpg", UriKind.Relative);
                    }
                    // Without a parent, the node is added at the top level instead of being
                    // dropped.
                    if (parentNode != null)
                        parentNode.Items.Add(node);
                    else
                        this.tvMenuTree.Items.Add(node);
                }
            }
        }

        private void ChildNode_MouseEnter(object sender, MouseEventArgs e)
        {
            TelleraTreeViewItem node = sender as TelleraTreeViewItem;
            // Hover color for child entries. MouseLeave restores the gray they were created with.
            node.Foreground = new SolidColorBrush(Color.FromArgb(255, 255, 85, 85));
            e.Handled = true;
        }

        private void ChildNode_MouseLeave(object sender, MouseEventArgs e)
        {
            TelleraTreeViewItem node = sender as TelleraTreeViewItem;
            node.Foreground = new SolidColorBrush(Color.FromArgb(255, 85, 85, 85));
            e.Handled = true;
        }

        /// <summary>
        /// A depth-first search that returns the first node whose MenuSite matches. With duplicate
        /// sites, the earlier node in tree order wins.
        /// </summary>
        private TelleraTreeViewItem GetNodeParent(ItemCollection items, string menuSite)
        {
            foreach (TelleraTreeViewItem node in items)
            {
                // Every node visited must carry a MenuNodeData in Tag, which holds for nodes built
                // by AppendMenuNode.
                MenuNodeData data = (MenuNodeData)node.Tag;
                if (data.MenuSite == menuSite)
                {
                    return node;
                }

                TelleraTreeViewItem value = GetNodeParent(node.Items, menuSite);
                if (value != null)
                {
                    return value;
                }
            }
            return null;
        }

        /// <summary>
        /// 开始异步加载菜单图标
        /// </summary> 
        private void BeginShowMenuIcon()
        {
            // Icon loading is delayed by about 100 milliseconds and then runs on the UI thread,
            // after the tree has been added.
            var timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(100);
            timer.Tick += (ss, ee) =>
            {
                timer.Stop();
                // Starts at the roots and recurses into every level.
                this.ShowMenuNodeIcon(this.tvMenuTree.Items);
            };
            timer.Start();
        }

        /// <summary>
        /// 显示菜单图标
        /// </summary>
        /// <param name="items"></param>
        private void ShowMenuNodeIcon(ItemCollection items)
        {
            // Icons are cached under the client temp folder in "MenuIcons". If the folder cannot
            // be created, later cache writes fail inside LoadMenuIconFromServer's catch while the
            // icon is still shown.
            string iconFileDir = StringUtils.PathCombine(ClientEntry.TempDir, "MenuIcons");
            if (!Directory.Exists(iconFileDir))
            {
                try
                {
                    Directory.CreateDirectory(iconFileDir);
                }
                catch { }
            }

            // Items that are not tree nodes are skipped; every remaining node must carry a
            // MenuNodeData in Tag.
            foreach (object item in items)
            {
                TelleraTreeViewItem node = item as TelleraTreeViewItem;
                if (node == null) continue;
                MenuNodeData data = node.Tag as MenuNodeData;
                // Separators get no icon, but their children are still visited below.
                if (data.MenuName != "-")
                {
                    if (data.HasImage)
                    {
                        // Example: MenuId 203 is cached as "203.jpg".
                        string iconFilePath = StringUtils.PathCombine(iconFileDir, data.MenuId.ToString() + ".jpg");
                        if (File.Exists(iconFilePath))
                            LoadMenuIconFromCache(iconFilePath, data.MenuId, node);
                        else
                            LoadMenuIconFromServer(iconFilePath, data.MenuId, node);
                    }
                    else
                    {
                        // Nodes without a server image get the folder icon plus the same two-space
                        // header padding that loaded icons get.
                        node.IconUri = new Uri("/Dorsavo.Client.Entry;component/Images/MenuPanel/folder.png", UriKind.Relative);
                        node.Header = "  " + node.Header;
                    }
                }
                this.ShowMenuNodeIcon(node.Items);
            }
        }

        /// <summary>
        /// Fetches the icon bytes, shows them as the node icon, keeps them in TelleraTag for the
        /// icon strip and pads the header. It then caches them to disk. Every failure is swallowed,
        /// so a failed write still leaves the icon shown.
        /// </summary>
        private void LoadMenuIconFromServer(string iconFilePath, int menuId, TelleraTreeViewItem item)
        {
            try
            {
                var menuImage = ClientEntryService.GetMenuImage(menuId);
                MemoryStream ms = new System.IO.MemoryStream(menuImage);
                item.IconStream = ms;
                item.TelleraTag = menuImage;
                item.Header = "  " + item.Header;
                // The read-only flag is cleared before WriteAllBytes overwrites an existing cache
                // file.
                FileUtils.RemoveReadOnly(iconFilePath);
                File.WriteAllBytes(iconFilePath, menuImage);
            }
            catch { }
        }

        private void LoadMenuIconFromCache(string iconFilePath, int menuId, TelleraTreeViewItem item)
        {
            try
            {
                // If the cached file cannot be read, the catch below fetches the icon from the
                // server, which also rewrites the cache.
                byte[] bytes = File.ReadAllBytes(iconFilePath);
                MemoryStream ms = new System.IO.MemoryStream(bytes);
                item.IconStream = ms;
                item.TelleraTag = bytes;
                item.Header = "  " + item.Header;
            }
            catch
            {
                LoadMenuIconFromServer(iconFilePath, menuId, item);
            }
        }
        #endregion

        /// <summary>
        /// An empty assembly name loads pages from this entry assembly. Any other name is resolved
        /// through ClientEntry.GetBusiAssembly. Errors become a default page that shows the
        /// message, and the busy indicator is always cleared.
        /// </summary>
        internal void NavigateToXaml(string assemblyName, string pageUrl, TelleraContext context)
        {
            try
            {
                try
                {
                    Assembly busiAssembly = null;
                    if (string.IsNullOrEmpty(assemblyName))
                    {
                        busiAssembly = typeof(MainWindow).Assembly;
                    }
                    else
                    {
                        busiAssembly = ClientEntry.GetBusiAssembly(assemblyName);

                        if (busiAssembly != null)
                        {
                            // The static list makes AutoExecutor run once per assembly per
                            // process. If Execute throws, the assembly is not recorded, so the
                            // next navigation tries again.
                            if (!_executeredAssemblies.Contains(busiAssembly))
                            { //自动执行集合
                                AutoExecutor dllExecutor = new AutoExecutor();
                                dllExecutor.Execute(busiAssembly);

                                _executeredAssemblies.Add(busiAssembly);
                            }
                        }
                    }

                    // If GetBusiAssembly returned null, a null assembly is passed on here.
                    PageBase.ShowXamlPage(tabMainClient, busiAssembly, pageUrl, context, DefaultPageType);
                }
                catch (Exception ex)
                {
                    if (ex is PageNotImplementedException)
                    {
                        // _currentNode is the node last opened through ShowMenuPage. Its icon is
                        // changed to mark a page that is not implemented.
                        if (this._currentNode != null) this._currentNode.IconUri = new Uri(@"/Images/MenuPanel/nopage.jpg", UriKind.RelativeOrAbsolute);
                    }
                    // Any other error also ends up on the default page, with its message shown.
                    this.ShowDefaultPage(ex.Message);
                }
            }
            finally
            {
                // Runs on success and on failure, ending the busy state that ShowMenuPage started.
                this.ShowWaitPrompt(false, "", null);
            }
        }

        internal void NavigateToHtml(bool isWindowShow, string url, TelleraContext context)
        {
            // A leading '/' is removed before the URL is used.
            if (url.StartsWith(@"/")) url = url.Substring(1);

            try
            {
                try
                {
                    // A null context is replaced with an empty one, so the HTML window or page
                    // always gets one.
                    if (context == null) context = new TelleraContext();
                    if (isWindowShow)
                    {
                        HtmlShowWindow.ShowWindow(App.MainForm, url, context);
                    }
                    else
                    {
                        // Tab mode shows the URL in an HtmlShowPage inside the main tab control.
                        PageBase.ShowHtmlPage(tabMainClient, typeof(HtmlShowPage), url, context, DefaultPageType);
                    }
                }
                catch (Exception ex)
                {
                    this.ShowDefaultPage(ex.Message);
                }
            }
            finally
            {
                // Clears the busy indicator on every path.
                this.ShowWaitPrompt(false, "", null);
            }
        }

        public TelleraTreeViewItem GetNodeByMenuId(int menu_id)
        {
            // This works because AppendMenuNode sets each node's TreeId to its MenuId as text.
            return this.tvMenuTree.GetNodeByTreeId(menu_id.ToString());
        }

        public int GetMenuNodeType(TelleraTreeViewItem node)
        {
            // -1 for a missing node. A node without MenuNodeData, such as the hint node, counts as
            // a directory.
            if (node == null) return -1;
            MenuNodeData data = node.Tag as MenuNodeData;
            if (data == null) return (int)MenuType.DirectoryNode;

            // && binds tighter than ||. A node is a directory when both URL and assembly are blank
            // or when it is a separator. Example: an empty URL with assembly "X" is a page.
            if (string.IsNullOrWhiteSpace(data.UrlAddress) && string.IsNullOrWhiteSpace(data.AssemblyName) || data.MenuName == "-")
                return (int)MenuType.DirectoryNode;
            else
                return (int)MenuType.MenuPage;
        }

        /// <summary>
        /// 在业务区显示菜单页面
        /// </summary>
        /// <param name="node"></param>
        public void ShowMenuPage(TelleraTreeViewItem node, TelleraContext context)
        {
            // Only one node is bold at a time: the previous current node goes back to normal
            // weight.
            if (_currentNode != null) _currentNode.FontWeight = FontWeights.Normal;
            _currentNode = node;
            _currentNode.FontWeight = FontWeights.Bold;

            MenuNodeData nodeData = node.Tag as MenuNodeData;
            // Recorded before the page loads, so it is set even if loading fails.
            LoginUserInfo.Current.LastMenuId = nodeData.MenuId;

            // All the URL building and navigation runs in the busy callback, after the indicator
            // is visible.
            this.ShowWaitPrompt(true, "页面加载中, 请稍候...", () =>
            {
                string url = nodeData.UrlAddress;
                // A menu item without a URL falls back to a page named from its menu id. Example:
                // MenuId 203 becomes "Tellera203.xaml".
                if (string.IsNullOrWhiteSpace(url)) url = "Tellera" + nodeData.MenuId + ".xaml";
                // A leading '/' is removed so the ".xaml" test below looks at the page name.
                if (url.StartsWith("/")) url = url.Substring(1);
                // Parameters are added only when absent, so values already in the configured URL
                // win. The first parameter decides between "?" and "&". Example: "Tellera203.xaml"
                // becomes "Tellera203.xaml?SYS_ID=1&MENU_ID=203&MENU_NAME=..." plus the token.
                if (!url.Contains("SYS_ID="))
                {
                    if (!url.Contains("?")) url += "?";
                    else url += "&";

                    url += "SYS_ID=" + nodeData.SysId;
                }
                // Both checks always add '&', which is correct here because the step above has
                // ensured a '?' is present.
                if (!url.Contains("MENU_ID=")) url = url + "&MENU_ID=" + nodeData.MenuId;
                if (!url.Contains("MENU_NAME=")) url = url + "&MENU_NAME=" + nodeData.MenuName;
                // The session token is added unless the configured URL already names it.
                if (!url.Contains(ConstUtils.TokenName + "=")) url += string.Format("&{0}={1}", ConstUtils.TokenName, LoginUserInfo.Current.Token);

                // Macros are replaced after the parameters are added, so placeholders written into
                // the configured URL are filled in too.
                url = MainInterface.SetMacroVariable(url);
                // Only the part before the first '?' is tested, ignoring case. Example:
                // "page.XAML?x=1" opens as XAML. Any other URL opens as HTML, in a window or a tab
                // depending on HTMLISWINDOW.
                if (url.Split('?')[0].EndsWith(".xaml", StringComparison.CurrentCultureIgnoreCase))
                    this.NavigateToXaml(nodeData.AssemblyName, url, context);
                else
                    this.NavigateToHtml(nodeData.HTMLISWINDOW, url, context);
            });
        }

        #region 节点事件

        /// <summary>
        /// 目录节点，点击打开或关闭内容；
        /// 菜单节点，点击打开菜单项对应的页面;
        /// </summary>
        private void MenuTree_NodeClick(TelleraTreeViewItem item, MouseButtonEventArgs e)
        {
            // Only the left button acts; other buttons are left unhandled.
            if (e.ChangedButton != MouseButton.Left) return;
            int nodeType = this.GetMenuNodeType(item);

            // Page nodes open their page. Directory nodes that have children toggle open or
            // closed, and empty directories do nothing.
            if (nodeType == (int)MenuType.MenuPage)
            {
                this.ShowMenuPage(item, null);
            }
            else if (item.HasItems)
            {
                item.IsExpanded = !item.IsExpanded;
            }
            e.Handled = true;
        }

        private void ParentNode_Expanded(object sender, RoutedEventArgs e)
        {
            TelleraTreeViewItem node = sender as TelleraTreeViewItem;
            // The state is saved only on expansion, so collapsing a root keeps the saved choice.
            if (node.IsExpanded)
            {
                MenuNodeData nodeData = node.Tag as MenuNodeData;
                // Saves the first site character, which AppendMenuNode compares with each root on
                // the next build.
                ClientStorage.SetUserOptionValue<char>("MenuTree_SysIndex", nodeData.MenuSite[0]);
            }
        }
        #endregion

        #region 定时器

        /// <summary>
        /// 初始化所有定时器
        /// </summary>
        internal void InitAllTimer()
        {
            // Any earlier timer is disposed first, so repeated calls keep at most one lock timer.
            this.DisposeAllTimer();
            //工作空闲统计
            if (LoginUserInfo.Current.IsLogin && ClientStorage.UserIsAutoLock)
            {
                // The first check comes after 30 seconds and then every 30 seconds. Idle time is
                // measured inside the callback.
                _lockTimer = new System.Threading.Timer(LockTimerCallback, null, TimeSpan.FromSeconds(30), TimeSpan.FromSeconds(30));
            }
        }

        /// <summary>
        /// 释放所有定时器
        /// </summary>
        private void DisposeAllTimer()
        {
            if (_lockTimer != null)
            {
                // Dispose stops any further callbacks from being scheduled, and nulling the field
                // lets InitAllTimer tell that no timer exists.
                _lockTimer.Dispose();
                _lockTimer = null;
            }
        }

        /// <summary>
        /// 锁屏，TIMER调用
        /// </summary>
        /// <param name="state"></param>
        private void LockTimerCallback(object state)
        {
            WindowsApi.LASTINPUTINFO info = new WindowsApi.LASTINPUTINFO();
            // GetLastInputInfo requires cbSize to be set to the structure size before the call.
            info.cbSize = Marshal.SizeOf(info);
            if (WindowsApi.GetLastInputInfo(ref info))
            {
                // Both values are millisecond tick counts, so the difference is the idle time in
                // milliseconds.
                long deltaTicks = (System.Environment.TickCount - info.dwTime);

                // UserLockInterval is in minutes. Example: 10 gives a threshold of 600000
                // milliseconds.
                if (deltaTicks >= (ClientStorage.UserLockInterval * 1000 * 60))
                {
                    // The callback runs on a thread-pool thread, so the lock is posted to the UI
                    // thread through the Dispatcher.
                    this.Dispatcher.BeginInvoke(new System.Windows.Forms.MethodInvoker(() =>
                    {
                        // btnLock_Click ignores repeat calls while a lock screen is shown, so
                        // ticks during a long idle period add no extra screens.
                        this.btnLock_Click(null, null);
                    }));

                }
            }
        }

        #endregion
    }
}
