/*
 * Edits local client settings in one dialog: server and proxy addresses, startup and tray
 * behaviour, browser emulation version, skin, and per-user options. PageLoaded fills the controls
 * from AppConfig and ClientStorage, and picks which tabs appear for the current login state. The
 * submit handler validates the address and lock-time fields, then copies the controls back through
 * SaveConfigOption. It then saves the config file, refreshes proxy settings and applies the
 * browser version. ShowWindow reuses the open instance through the static reference, and OnClosed
 * clears that reference.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Dorsavo.Common;
using Dorsavo.Controls;
using Dorsavo.DataSource;
using Dorsavo.Utils;
using Dorsavo.Windows;
using Dorsavo.Client.Entry.Utils;

namespace Dorsavo.Client.Entry.Windows
{
    public partial class LocalConfigWindow : DialogWindow
    {
        //当前客户端工具事例。
        private static LocalConfigWindow _current;

        /// <summary>
        /// 显示用户配置程序窗体。
        /// </summary>
        /// <param name="owner"></param>
        public static void ShowWindow(Window owner)
        {
            // Creates a window only when none is open. Otherwise it restores a minimized window
            // and focuses it, so a repeated call brings back the existing dialog.
            if (_current == null)
            {
                _current = new LocalConfigWindow();
                _current.Show(owner);
            }
            else
            {
                if (_current.WindowState == WindowState.Minimized)
                {
                    _current.WindowState = WindowState.Normal;
                }
                _current.Focus();
            }
        }

        private LocalConfigWindow()
        {
            InitializeComponent();

            SelfInit();
        }

        private void SelfInit()
        {
            this.HasMinimize = false;
            this.HasMaximize = false;
            
            //禁用部分控件。
            this.cbAutoUpgrade.IsEnabled = false;
            this.cmbIEVersion.IsEnabled = false;

            // Server address and port are read-only here. Their text still comes from AppConfig,
            // and it is validated and saved on submit as loaded.
            this.cmbServerAddr.IsEnabled = false;
            this.edtServerPort.IsEnabled = false;
            this.btnClearAddr.IsEnabled = false;
            this.btnClearAddr.Visibility = Visibility.Collapsed;
        }

        ////系统事件 //////////////////////////////////////////////////////////////////////
        protected override void PageLoaded(RoutedEventArgs e)
        {
            //填充皮肤列表数据源。
            var skins = Skins.SkinManager.GetSkins();
            // Assigned before ShowConfigOption runs, so its SkinName selection can match an item;
            // SaveConfigOption casts the selected item to Skins.ISkinIntf.
            cmbUserSkinName.ItemsSource = skins;

            this.ShowConfigOption();

            // A logged-in user sees the options tab, and also the server tab unless the enterprise
            // code is "DEFAULT". Without a login, both tabs are hidden.
            if (LoginUserInfo.Current.IsLogin)
            {
                if (LoginUserInfo.Current.EntCode == "DEFAULT")
                {
                    this.tiServerInfo.Visibility = Visibility.Collapsed;
                }
                this.tiUserOption.Visibility = Visibility.Visible;
            }
            else
            {
                this.tiServerInfo.Visibility = Visibility.Collapsed;
                this.tiUserOption.Visibility = Visibility.Collapsed;
            }

            //判断自动登录设置
            bool flag = !string.IsNullOrWhiteSpace(AppConfig.LastUserId);
            // The cancel-auto-login box appears only when a last user ID is stored and the
            // DateUtils.GetTimeDiff result against AppConfig.LastLoginTime is below
            // AutoLoginExpireDay.
            if (flag)
            {
                int day = DateUtils.GetTimeDiff(DateTime.Now, AppConfig.LastLoginTime, 0);
                flag = day < AppConfig.AutoLoginExpireDay;
            }

            if (flag)
                this.cbCancelAutoLogin.Visibility = Visibility.Visible;
            else
                this.cbCancelAutoLogin.Visibility = Visibility.Collapsed;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            _current = null;
        }

        ////控件事件 //////////////////////////////////////////////////////////////////////
        protected override void btnSubmitClick()
        {
            // All checks run before anything is saved. An invalid field therefore leaves every
            // setting unchanged, keeps the dialog open and moves focus to that field.
            try
            {
                //检查服务器 IP 地址是否正确。
                if (!VerifyUtils.IsValidIP(this.cmbServerAddr.Text)
                    && !VerifyUtils.IsValidUrl(this.cmbServerAddr.Text))
                {
                    ShowError("请输入正确的服务端 IP 地址！", "", MessageBoxButton.OK);
                    WpfCtrlUtils.SetControlFocus(cmbServerAddr);
                    return;
                }

                //检查代理 IP 地址是否正确。
                if (this.cbUseAgent.IsChecked == true 
                    && !VerifyUtils.IsValidIP(this.edtAgentAddr.Text) 
                    && !VerifyUtils.IsValidUrl(this.edtAgentAddr.Text))
                {
                    // Reached only when the proxy box is checked and its text is neither a valid
                    // IP nor a valid URL.
                    ShowError("请输入正确的代理 IP 地址！", "", MessageBoxButton.OK);
                    WpfCtrlUtils.SetControlFocus(edtAgentAddr);
                    return;
                }

                uint autoLockTime = 0;
                // Parsing into uint rejects empty text, signs, decimals and values above
                // 4294967295, so only plain digits such as "0" or "15" pass.
                if (!UInt32.TryParse(edtAutoLockTime.Text, out autoLockTime))
                {
                    ShowError("输入的锁定时间错误，只能为正整数！", "", MessageBoxButton.OK);
                    WpfCtrlUtils.SetControlFocus(edtAutoLockTime);
                    return;
                }

                SaveConfigOption();

                // Cancels auto-login by setting the stored login time to DateTime.MinValue before
                // the file is written.
                if (this.cbCancelAutoLogin.IsChecked == true)
                    AppConfig.LastLoginTime = DateTime.MinValue;

                // The settings are written before the proxy refresh and the browser version step,
                // so a failure in those steps does not lose them.
                AppConfig.SaveToFile();
                MyHttpProxy.RefreshIESettings();

                // The browser version step has its own catch. A permission failure becomes a
                // warning to run as administrator, while the saved settings stand and the dialog
                // still closes below.
                try
                {
                    ClientUtils.SetWebBrowserVersion(AppConfig.IEVersion);
                    ShowInformation("配置已更改，部分配置将在下次启动时生效。", "", MessageBoxButton.OK);
                }
                catch
                {
                    ShowWarning("配置已更改，但设置浏览器版本时无权限设置，"
                        + "\r\n\r\n需退出系统后右键点击程序图标并选“以管理员身份运行”。", "", MessageBoxButton.OK);
                }

                this.Close();
            }
            catch (Exception ex)
            {
                // Any other failure, including one during saving, shows its message and leaves the
                // dialog open.
                ShowWarning(ex.Message, "", MessageBoxButton.OK);
            }
        }

        protected override void btnCnacelClick()
        {
            this.Close();
        }

        ////私有函数 //////////////////////////////////////////////////////////////////////
        private void ShowConfigOption()
        {
            this.cbAutoRun.IsChecked = AppConfig.AutoRun;
            this.cbAutoUpgrade.IsChecked = AppConfig.AutoUpgrade;
            this.cbMinToTray.IsChecked = AppConfig.MinToTray;
            this.cbExitToTray.IsChecked = AppConfig.ExitToTray;

            // Offers every version from 7 up to the installed one. For example, with 11 installed
            // the items are "7" to "11", and a saved 9 preselects "9".
            for (int i = 7; i <= ClientUtils.GetIEVersion(); i++)
            {
                this.cmbIEVersion.Items.Add(i.ToString());
                if (i == AppConfig.IEVersion)
                    this.cmbIEVersion.SelectedItem = i.ToString();
            }
            // A saved AppConfig.IEVersion outside the list falls back to the installed browser version.
            if (this.cmbIEVersion.SelectedItem == null)
                this.cmbIEVersion.SelectedItem = ClientUtils.GetIEVersion().ToString();

            if (!string.IsNullOrWhiteSpace(AppConfig.ServerAddrList))
            {
                // The stored history is one string with entries separated by '|', which is the
                // same form SaveConfigOption writes.
                string[] addrs = AppConfig.ServerAddrList.Split(new char[] { '|' });
                foreach (var a in addrs)
                    this.cmbServerAddr.Items.Add(a);
            }

            this.cmbServerAddr.Text = AppConfig.ServerAddr;
            this.edtServerPort.Text = AppConfig.ServerPort.ToString();
            this.lblCurrServer.Text = String.Format("{0}:{1}", AppConfig.CurrServerAddr, AppConfig.CurrServerPort);

            this.cbUseAgent.IsChecked = AppConfig.UseAgent;
            this.edtAgentAddr.Text = AppConfig.AgentAddr;
            this.edtAgentPort.Text = AppConfig.AgentPort.ToString();

            this.cmbUserSkinName.SelectedValue = AppConfig.SkinName;
            this.cbUserIsExitPrompt.IsChecked = ClientStorage.UserIsExitPrompt;
            this.cbUserIsMultiPage.IsChecked = ClientStorage.UserIsMultiPage;
            this.cbUserIsAutoLock.IsChecked = ClientStorage.UserIsAutoLock;
            this.edtAutoLockTime.Text = ClientStorage.UserLockInterval.ToString();
        }

        private void SaveConfigOption()
        {
            AppConfig.AutoRun = this.cbAutoRun.IsChecked == true;
            AppConfig.AutoUpgrade = this.cbAutoUpgrade.IsChecked == true;
            AppConfig.MinToTray = this.cbMinToTray.IsChecked == true;
            AppConfig.ExitToTray = this.cbExitToTray.IsChecked == true;

            // Items are version strings, so the selection is converted back to a number, with 0 as
            // the fallback.
            AppConfig.IEVersion = DbValueConvert.ToInt32(this.cmbIEVersion.SelectedItem, 0);

            AppConfig.ServerAddr = this.cmbServerAddr.Text;
            // Rebuilds the history with the current address first, then the other entries in list
            // order, skipping duplicates and stopping at six. For example, current B with items A,
            // B, C gives "B|A|C".
            var addrs = new System.Collections.Generic.List<string>();
            addrs.Add(AppConfig.ServerAddr);
            foreach (string a in this.cmbServerAddr.Items)
            {
                if (addrs.Contains(a))
                    continue;

                addrs.Add(a);
                if (addrs.Count == 6)
                    break;
            }
            AppConfig.ServerAddrList = string.Join("|", addrs.ToArray());
            // Port text that does not convert falls back to 0.
            AppConfig.ServerPort = DbValueConvert.ToInt32(this.edtServerPort.Text, 0);
            AppConfig.UseAgent = this.cbUseAgent.IsChecked == true;
            AppConfig.AgentAddr = this.edtAgentAddr.Text;
            AppConfig.AgentPort = DbValueConvert.ToInt32(this.edtAgentPort.Text, 0);

            var skin = this.cmbUserSkinName.SelectedItem as Skins.ISkinIntf;
            // Keeps the previous skin so that the skin is switched at the end only when the
            // selection changed, after ClientStorage has been written.
            var orgSkin = AppConfig.SkinName;
            AppConfig.SkinName = skin.SkinName;
            ClientStorage.UserIsExitPrompt = this.cbUserIsExitPrompt.IsChecked == true;
            ClientStorage.UserIsMultiPage = this.cbUserIsMultiPage.IsChecked == true;
            ClientStorage.UserIsAutoLock = this.cbUserIsAutoLock.IsChecked == true;
            ClientStorage.UserLockInterval = DbValueConvert.ToInt32(this.edtAutoLockTime.Text, 0);
            ClientStorage.WriteToFile();

            if (orgSkin != skin.SkinName)
                Skins.SkinManager.SetCurrentSkin(skin.SkinName);
        }

        /// <summary>
        /// Empties the history but keeps the current address as text, so the next save stores a
        /// history holding only that address.
        /// </summary>
        private void btnClearAddr_Click(object sender, RoutedEventArgs e)
        {
            this.cmbServerAddr.Items.Clear();
            this.cmbServerAddr.Text = AppConfig.ServerAddr;
        }
    }
}
