/*
 * The application's main window. On construction it registers itself and the UI thread globally,
 * applies the skin, proxy, title and borderless chrome, and loads the login control into the
 * content area. A tray icon has a WinForms menu that reaches the same click handlers as the
 * in-window main menu. Closing either hides the window to the tray or, when exit was chosen, asks
 * the main interface, stops upgrades, logs out and saves the config. On first activation a delayed
 * background upgrade may start, guarded by a named mutex, and its state events toggle the upgrade
 * menu items through the Dispatcher.
 */
using Dorsavo.AppService;
using Dorsavo.Common;
using Dorsavo.Utils;
using Dorsavo.Windows;
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using Timer = System.Windows.Forms.Timer;

namespace Dorsavo.Client.Entry
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// One-shot timer created on first activation to delay the automatic upgrade by 2000 ms;
        /// its own Elapsed handler stops and disposes it.
        /// </summary>
        System.Timers.Timer _updateTimer;
        internal System.Windows.Forms.ContextMenuStrip cmsTray;
        /// <summary>
        /// The config and upgrade tray items are kept as fields, unlike the other tray items,
        /// because cmiConfig_Click and Upgrader_StateEvent enable and disable them together with
        /// their in-window menu counterparts.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem tsmiConfig;
        private System.Windows.Forms.ToolStripMenuItem tsmiUpgrade;
        /// <summary>
        /// Created in InitNotifyIcon and disposed in MainWindow_Closed.
        /// </summary>
        private System.Windows.Forms.NotifyIcon niService;

        public MainWindow()
        {
            // InitializeComponent must run first because InitMainForm uses named XAML elements
            // such as imgAppLogo, lblTitle, LayoutRoot and ContentRoot.
            InitializeComponent();
            SelfInit();
        }

        /// <summary>
        /// 窗口自我初始
        /// </summary>
        private void SelfInit()
        {
            InitMainForm();
            InitWindowEvent();
            // Runs after InitMainForm, so the tray tooltip and balloon use the product name, which
            // InitMainForm may have replaced with the configured title.
            InitNotifyIcon();
        }

        /// <summary>
        /// 初始化窗体
        /// </summary>
        private void InitMainForm()
        {
            // Publishes this window and the current UI thread as global references for code
            // outside this class.
            App.MainForm = this;
            WindowBase.MainWindow = this;
            WindowBase.MainThread = Thread.CurrentThread;

            App.SkinManager_OnSkinChanged(Skins.SkinManager.CurrentSkin);

            Utils.MyHttpProxy.RefreshIESettings();

            // The same icon from GetAppIcon is later used for the tray icon.
            imgAppLogo.Source = Icon = ImageUtils.IconToImageSource(GetAppIcon());
            string title;
            // On success the configured title also overwrites AboutUtils.AssemblyProduct; if
            // reading it throws, the assembly product name is used instead.
            try
            {
                title = ConfigManager.GetAppTitle();
                AboutUtils.AssemblyProduct = title;
                Title = lblTitle.Text = title;
            }
            catch
            {
                title = AboutUtils.AssemblyProduct;
                Title = lblTitle.Text = title;
            }

            //主界面设置为无标题栏
            {
                // The caption label and logo are cleared, but the window Title keeps its value.
                lblTitle.Text     = "";
                imgAppLogo.Source = null;
            }

            // Manual placement lets AppConfig.SetWindowInfo position the window instead of WPF
            // choosing a startup location.
            WindowStartupLocation = WindowStartupLocation.Manual;
            ResizeMode            = ResizeMode.CanResize;

            // The top 40 units act as a draggable caption, a 4-unit border resizes the window, and
            // the corners are rounded by 6.
            System.Windows.Shell.WindowChrome windowChrome = new System.Windows.Shell.WindowChrome();
            windowChrome.CaptionHeight        = 40d;
            windowChrome.CornerRadius         = new CornerRadius(6d);
            windowChrome.ResizeBorderThickness = new Thickness(4d);
            System.Windows.Shell.WindowChrome.SetWindowChrome(this, windowChrome);

            this.MinWidth  = AppConfig.FormMinSize.Width;
            this.MinHeight = AppConfig.FormMinSize.Height;

            AppConfig.SetWindowInfo(this);

            // Passing null only applies the LayoutRoot margin for the current state;
            // OnStateChanged then skips the base call and does not record the state.
            OnStateChanged(null);
            //加载登录页
            ContentRoot.Children.Clear();
            UserControls.LoginControl loginControl = new UserControls.LoginControl();
            ContentRoot.Children.Add(loginControl);
            loginControl.PageLoaded(null);
        }

        /// <summary>
        /// 获取应用程序的图标
        /// </summary>
        internal static System.Drawing.Icon GetAppIcon()
        {
            // The embedded logo is the default; an AppLogo.ico in the start folder replaces it
            // when present.
            Icon icon = Properties.Resources.AppLogo;
            string file = StringUtils.PathCombine(ClientEntry.StartDir, "AppLogo.ico");
            if(File.Exists(file)) icon = System.Drawing.Icon.ExtractAssociatedIcon(file);
            return icon;
        }


        private void btnMainMenu_Click(object sender, RoutedEventArgs e)
        {
            cmMainMenu.IsOpen = true;
        }

        private void MainMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            // sender must be a MenuItem whose CommandParameter is a string or null; null or an
            // unlisted value does nothing.
            switch((string)item.CommandParameter)
            {
                case "config":
                    cmiConfig_Click(sender, e);
                    break;
                case "upgrade":
                    cmiUpgrade_Click(sender, e);
                    break;
                case "feedback":
                    cmiFeedback_Click(sender, e);
                    break;
                case "about":
                    cmiAbout_Click(sender, e);
                    break;
            }
        }

        /// <summary>
        /// 初始化主窗口的事件
        /// </summary>
        private void InitWindowEvent()
        {
            // MainWindow_Activated removes itself on its first call, so it handles only the first
            // activation.
            Loaded += MainWindow_Loaded;
            Activated += MainWindow_Activated;
            Closing += MainWindow_Closing;
            Closed += MainWindow_Closed;
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            //启动其它文件夹下的批处理启动文件
            while(true)
            {
                // Finds .bat files whose names begin with "$$" in the start folder and all
                // subfolders, and starts each one hidden with its own folder as the working
                // directory. The loop body runs only once: it breaks when nothing is found or
                // after the foreach.
                string[] fileNames = Directory.GetFiles(ClientEntry.StartDir, "$$*.bat", SearchOption.AllDirectories);
                if(fileNames.Length == 0) break;

                foreach(string fileName in fileNames)
                {
                    // The existence check skips files removed after the listing, and failures to
                    // start a file are ignored.
                    if(!File.Exists(fileName)) continue;
                    ProcessStartInfo si = new ProcessStartInfo(fileName);
                    si.WorkingDirectory = Path.GetDirectoryName(fileName);
                    si.WindowStyle = ProcessWindowStyle.Hidden;

                    try
                    {
                        Process.Start(si);
                    }
                    catch { }
                }
                break;
            }

            // Position and size tracking starts only after loading, so placement done during
            // initialization is not written back to AppConfig.
            LocationChanged += MainWindow_LocationChanged;
            SizeChanged += MainWindow_SizeChanged;
        }

        /// <summary>
        /// 主窗口第一次激活，延时自动更新应用程序
        /// </summary>
        private void MainWindow_Activated(object sender, EventArgs e)
        {
            Activated -= MainWindow_Activated;

            // The upgrade runs only when a network is available and auto-upgrade is enabled.
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so UpdateTimer_Elapsed
            // runs off the UI thread.
            if(NetworkInterface.GetIsNetworkAvailable() && AppConfig.AutoUpgrade)
            {
                int delay = 2000;
                this._updateTimer = new System.Timers.Timer(delay);
                this._updateTimer.Elapsed += UpdateTimer_Elapsed;
                this._updateTimer.Start();
            }

            if(App.SplashScreen != null)
            {
                // The splash screen fades out over 200 ms and its reference is cleared so this
                // happens only once.
                App.SplashScreen.Close(TimeSpan.FromMilliseconds(200));
                App.SplashScreen = null;
            }
        }

        #region 程序退出

        //程序退出的方式，为0表示窗口退出或其他方式退出，为1表示主菜单退出
        private int _appCloseMode = 0;

        /// <summary>
        /// 关闭窗口前发生
        /// </summary>
        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // In mode 0 with ExitToTray set, the close is cancelled and the window collapsed, so
            // the app keeps running in the tray. Only cmiExit_Click sets mode 1 to get past this.
            if(_appCloseMode == 0 && AppConfig.ExitToTray)
            {
                Visibility = Visibility.Collapsed;
                e.Cancel   = true;
            }
            else
            {
                // Reset to 0 so that if the exit is vetoed below, a later ordinary close hides to
                // the tray again.
                _appCloseMode = 0;
                if(App.MainIntf != null)
                {
                    // The main interface can veto the exit; when it does, nothing else in this
                    // branch runs and the config is not saved.
                    e.Cancel = !App.MainIntf.IsCanExitSystem();
                    if(e.Cancel) return;
                }
                if(App.MainIntf != null) App.MainIntf.IsSystemClosing = true;
                #region 关闭自动升级

                if(Upgrade.AutoUpgrader.IsRunning) Upgrade.AutoUpgrader.IsRunning = false;

                #endregion
                // When logged in, open page frames are closed before logging out with the current
                // token; the config is saved whether or not a user was logged in.
                if(LoginUserInfo.Current.IsLogin)
                {
                    App.CloseAllPageFrame();
                    GlobalService.LogoutSystem(LoginUserInfo.Current.Token, false);
                }
                AppConfig.SaveToFile();
            }
        }

        /// <summary>
        /// 窗口已关闭
        /// </summary>
        private void MainWindow_Closed(object sender, EventArgs e)
        {
            // Disposing the NotifyIcon removes the tray icon when the window closes.
            niService.Dispose();
        }
        #endregion

        /// <summary>
        /// 窗口不是最大化和最小化状态下保存位置
        /// </summary>
        private void MainWindow_LocationChanged(object sender, EventArgs e)
        {
            // Only normal-state bounds are stored, so a maximized or minimized window does not
            // overwrite the last restorable position.
            if(WindowState == WindowState.Normal)
            {
                AppConfig.FormLastLeft = Left;
                AppConfig.FormLastTop  = Top;
            }
        }

        /// <summary>
        /// 窗口不是最大化和最小化状态下保存尺寸
        /// </summary>
        private void MainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if(WindowState == WindowState.Normal)
            {
                AppConfig.FormLastWidth  = this.Width;
                AppConfig.FormLastHeight = this.Height;
            }
        }

        protected override void OnStateChanged(EventArgs e)
        {
            // A null argument marks the call from InitMainForm: the base handler is skipped, and
            // the method returns after setting the margin.
            if(e != null) base.OnStateChanged(e);

            if(WindowState == WindowState.Maximized)
            {
                // When maximized, LayoutRoot gets an inset margin, which is larger on Vista or
                // newer; in other states the margin is zero.
                if(CommonUtils.IsWindowsVistaOrNewer) LayoutRoot.Margin = new Thickness(6, 6, 6, 7);
                else LayoutRoot.Margin                                 = new Thickness(2, 3, 2, 3);
            }
            else
            {
                LayoutRoot.Margin = new Thickness(0);
            }

            if(e == null) return;
            // A minimize with MinToTray set hides the window to the tray. A minimized state is
            // never stored in FormLastState, so cmiShow_Click restores the last non-minimized
            // state.
            if(WindowState == WindowState.Minimized)
            {
                #region 最小化为小图标
                if(AppConfig.MinToTray)
                {
                    cmiHideToTray_Click(null, null);
                }
                #endregion
            }
            else
            {
                AppConfig.FormLastState = WindowState;
            }

        }

        /// <summary>
        /// 自动升级程序
        /// </summary>
        private void UpdateTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Stopping and disposing first keeps the timer from firing again; the upgrade then
            // starts as automatic, on the timer's thread.
            this._updateTimer.Stop();
            this._updateTimer.Dispose();
            Upgrader_Start(false);
        }

        private void Upgrader_Start(bool isManual)
        {
            // The static IsRunning flag keeps a second upgrade from starting in this process while
            // one is in progress.
            if(Upgrade.AutoUpgrader.IsRunning) return;
            // The mutex name is the start folder with backslashes replaced by "|", because a
            // backslash in a kernel object name separates a namespace prefix. For example,
            // C:\App\Client becomes C:|App|Client, so instances started from the same folder share
            // one mutex.
            string name = Common.ClientEntry.StartDir.Replace("\\", "|");
            try
            {
                bool created;
                Mutex mutex = new Mutex(true, name, out created);
                try
                {
                    // An automatic upgrade proceeds only when this call created the mutex, while a
                    // manual one always proceeds.
                    if(created | isManual)
                    {
                        Upgrade.AutoUpgrader.ServerAddr = AppConfig.CurrServerAddr;
                        Upgrade.AutoUpgrader.Port = AppConfig.CurrServerPort;

                        Upgrade.AutoUpgrader upgrader = new Upgrade.AutoUpgrader();
                        upgrader.IsManual = isManual;
                        upgrader.StateEvent += Upgrader_StateEvent;

                        // BeginUpgrade runs on a thread-pool thread. If it throws, the running
                        // flag is cleared on the UI thread, and a manual run also shows the error
                        // message.
                        ThreadPool.QueueUserWorkItem(state =>
                        {
                            try
                            {
                                upgrader.BeginUpgrade();
                            }
                            catch(Exception ex)
                            {
                                this.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    Upgrade.AutoUpgrader.IsRunning = false;
                                    if(isManual) MessageBox.Show("更新失败：" + ex.Message, "系统更新", MessageBoxButton.OK, MessageBoxImage.Warning);
                                }));
                            }
                        });
                    }
                }
                finally
                {
                    if(!created) mutex.ReleaseMutex();
                }
            }
            catch { }
        }

        private void Upgrader_StateEvent(Upgrade.AutoUpgrader upgrader, Upgrade.CompleteFlag flag, string state)
        {
            // Begining disables both upgrade menu entries and Ended re-enables them, reporting the
            // result text only for manual runs. The work goes through the Dispatcher because the
            // upgrade runs off the UI thread.
            if(flag == Upgrade.CompleteFlag.Begining)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    mbmiUpgrade.IsEnabled = false;
                    tsmiUpgrade.Enabled = false;
                }));
            }
            else if(flag == Upgrade.CompleteFlag.Ended)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    mbmiUpgrade.IsEnabled = true;
                    tsmiUpgrade.Enabled = true;
                    if(upgrader.IsManual) MessageBox.Show(state, "系统更新", MessageBoxButton.OK, MessageBoxImage.Information);
                }));
            }
        }

        /// <summary>
        /// A non-null _flashTimer means flashing is in progress, and FlashWindow then ignores
        /// further calls. The WinForms timer ticks on the UI thread's message loop.
        /// </summary>
        private Timer _flashTimer = null;
        public void FlashWindow()
        {
            if(_flashTimer != null) return;
            _flashTimer          = new Timer();
            _flashTimer.Tick     += FlashTimer_Tick;
            _flashTimer.Interval = 800;
            // Tag holds the number of ticks so far, starting at 0.
            _flashTimer.Tag      = 0;
            _flashTimer.Start();
        }

        /// <summary>
        /// 窗体闪动
        /// </summary>
        private void FlashTimer_Tick(object sender, EventArgs e)
        {
            int count = DataSource.DbValueConvert.ToInt32(_flashTimer.Tag, 0);
            var wih = new WindowInteropHelper(this);
            // Ticks with counts 0 to 7 pass true, flashing eight times at 800 ms intervals. The
            // ninth tick, with count 8, passes false, then stops, disposes and clears the timer so
            // FlashWindow can start again.
            WindowsApi.FlashWindow(wih.Handle, count < 8);
            if(count < 8)
            {
                count++;
                _flashTimer.Tag = count;
            }
            else
            {
                _flashTimer.Stop();
                _flashTimer.Dispose();
                _flashTimer = null;
            }
        }

        #region NotifyIcon

        /// <summary>
        /// 初始化NotifyIcon的控制
        /// </summary>
        private void InitNotifyIcon()
        {
            System.Windows.Forms.ToolStripMenuItem tsmiShow = new System.Windows.Forms.ToolStripMenuItem() { Name = "tsmiShow", Text = "显示主界面", ToolTipText = "显示主界面" };
            System.Windows.Forms.ToolStripMenuItem tsmiHideToTray = new System.Windows.Forms.ToolStripMenuItem() { Name = "tsmiHideToTray", Text = "隐藏到托盘", ToolTipText = "隐藏到托盘" };
            System.Windows.Forms.ToolStripSeparator tssp1 = new System.Windows.Forms.ToolStripSeparator();
            tsmiConfig = new System.Windows.Forms.ToolStripMenuItem() { Name = "tsmiConfig", Text = "设置中心", ToolTipText = "进入设置中心" };
            tsmiUpgrade = new System.Windows.Forms.ToolStripMenuItem() { Name = "tsmiUpgrade", Text = "检查更新...", ToolTipText = "检查是否有新版本" };
            System.Windows.Forms.ToolStripSeparator tssp2 = new System.Windows.Forms.ToolStripSeparator();
            System.Windows.Forms.ToolStripMenuItem tsmiFeedback = new System.Windows.Forms.ToolStripMenuItem() { Name = "tsmiFeedback", Text = "我要反馈", ToolTipText = "反馈意见到软件提供商" };
            System.Windows.Forms.ToolStripMenuItem tsmiAbout = new System.Windows.Forms.ToolStripMenuItem() { Name = "tsmiAbout", Text = "关于...", ToolTipText = "显示本程序的版本和版权信息" };
            System.Windows.Forms.ToolStripSeparator tssp3 = new System.Windows.Forms.ToolStripSeparator();
            System.Windows.Forms.ToolStripMenuItem tsmiExit = new System.Windows.Forms.ToolStripMenuItem() { Name = "tsmiExit", Text = "退出系统", ToolTipText = "退出本系统" };
            cmsTray = new System.Windows.Forms.ContextMenuStrip();
            // Tray menu order: show, hide, separator, config, upgrade, separator, feedback, about,
            // separator, exit.
            cmsTray.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { tsmiShow, tsmiHideToTray, tssp1, tsmiConfig, tsmiUpgrade,tssp2, tsmiFeedback, tsmiAbout, tssp3, tsmiExit });

            niService = new System.Windows.Forms.NotifyIcon();
            niService.Icon    = GetAppIcon();
            niService.Visible = true;
            // The tooltip is cut to 63 bytes in the default ANSI encoding, which keeps it within
            // the 63-character limit NotifyIcon.Text enforces. A cut inside a multi-byte character
            // can leave a replacement character at the end.
            string s = string.Format("{0}\n{1}", AboutUtils.AssemblyProduct, AboutUtils.AssemblyDescription);
            byte[] ba = Encoding.Default.GetBytes(s);
            if(ba.Length > 63) s = Encoding.Default.GetString(ba, 0, 63);
            niService.Text                  = s;
            niService.BalloonTipIcon        = System.Windows.Forms.ToolTipIcon.Info;
            niService.BalloonTipTitle       = AboutUtils.AssemblyProduct;
            niService.BalloonTipText        = AboutUtils.AssemblyDescription;
            niService.ContextMenuStrip      = cmsTray;

            //事件
            tsmiShow.Click += cmiShow_Click;
            tsmiHideToTray.Click += cmiHideToTray_Click;

            tsmiConfig.Click += cmiConfig_Click;
            tsmiUpgrade.Click += cmiUpgrade_Click;

            tsmiFeedback.Click += cmiFeedback_Click;
            tsmiAbout.Click += cmiAbout_Click;
            tsmiExit.Click += cmiExit_Click;

            // A left click or a double click shows the window, and a right click opens cmsTray.
            niService.MouseClick += niService_MouseClick;
            niService.DoubleClick += cmiShow_Click;
        }

        private void niService_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if(e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                cmiShow_Click(null, null);
            }
        }

        internal void cmiShow_Click(object sender, EventArgs e)
        {
            // A hidden window is shown and returned to its last stored state; a visible but
            // minimized window is only restored. In both cases it is then activated.
            if(Visibility != Visibility.Visible)
            {
                Show();
                WindowState = AppConfig.FormLastState;
            }
            else if(WindowState == WindowState.Minimized)
            {
                WindowState = AppConfig.FormLastState;
            }
            Activate();
        }

        private void cmiHideToTray_Click(object sender, EventArgs e)
        {
            // The Hidden check avoids hiding again and repeating the 5-second balloon when the
            // window is already in the tray.
            if(Visibility != System.Windows.Visibility.Hidden)
            {
                Hide();
                niService.ShowBalloonTip(5000, AboutUtils.AssemblyProduct, AboutUtils.AssemblyDescription, System.Windows.Forms.ToolTipIcon.Info);
            }
        }

        private void cmiConfig_Click(object sender, EventArgs e)
        {
            // Both config entries stay disabled while ShowWindow runs, and the finally block
            // re-enables them even if it throws.
            mbmiConfig.IsEnabled = false;
            tsmiConfig.Enabled = false;
            try
            {
                Windows.LocalConfigWindow.ShowWindow(this);
            }
            finally
            {
                mbmiConfig.IsEnabled = true;
                tsmiConfig.Enabled = true;
            }
        }

        private void cmiUpgrade_Click(object sender, EventArgs e)
        {
            // A manual check proceeds without owning the mutex and reports its result or error in
            // a message box.
            Upgrader_Start(true);
        }

        internal void cmiFeedback_Click(object sender, EventArgs e)
        {
            Windows.FeedbackWindow.ShowWindow(App.MainForm, false, null, null);
        }

        private void cmiAbout_Click(object sender, EventArgs e)
        {
            Windows.AboutWindow.ShowWindow(this);
        }

        internal void cmiExit_Click(object sender, EventArgs e)
        {
            // Mode 1 makes MainWindow_Closing skip the hide-to-tray branch and carry out the full
            // exit.
            _appCloseMode = 1;
            Close();
        }
        #endregion

    }
}
