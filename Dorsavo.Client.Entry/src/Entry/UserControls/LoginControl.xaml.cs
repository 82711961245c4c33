/*
 * A login screen that can replace its own layout with a skin-supplied grid and then runs the
 * sign-in on a thread-pool thread, posting the outcome back through ConnectorBase.SynContext.
 * PageLoaded calls OnSkinChanged first, then fills the fields from AppConfig. When the event args
 * are null, it tries to log in automatically while the last login is still within the expiry
 * setting. The Enter key, the OK button and the force button all go through CheckAndLogin. On
 * success, that method saves the settings, builds LoginUserInfo, runs the startup executors and
 * opens the main interface.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using Xceed.Wpf.Toolkit;
using Dorsavo.Skins;
using Dorsavo.Utils;
using Dorsavo.Controls;
using Dorsavo.DataSource;
using Dorsavo.Common;
using Dorsavo.AppService;
using Dorsavo.Client.Entry.Pages;

namespace Dorsavo.Client.Entry.UserControls
{
    public partial class LoginControl : UserControl
    {
        /// <summary>
        /// Set only when a skin supplied its own login grid; PageLoaded reads it to decide whether
        /// to hide the product title.
        /// </summary>
        bool _isSkinIntf = false;

        public LoginControl()
        {
            InitializeComponent();
        }

        public void OnSkinChanged(ISkinIntf skin)
        {
            if (skin == null)
                return;

            //加载皮肤界面
            Grid skinPage = (Grid)skin.GetXamlObject("LoginPage.xaml");
            if (skinPage != null)
            {
                // Content and LayoutRoot both point at the skin grid, and every control field is
                // looked up again by name, so the handlers below act on the controls that are
                // actually shown.
                Content = skinPage;
                LayoutRoot = skinPage;

                busyIndicator = (BusyIndicator)skinPage.FindName("busyIndicator");
                lblProductTitle = (TextBlock)skinPage.FindName("lblProductTitle");
                edtUserId = (WatermarkTextBox)skinPage.FindName("edtUserId");
                edtUserId.KeyUp += new KeyEventHandler(edtPassword_KeyUp);

                edtPassword = (PasswordBox)skinPage.FindName("edtPassword");
                edtPassword.KeyUp += new KeyEventHandler(edtPassword_KeyUp);

                lblPassPrompt = (TextBlock)skinPage.FindName("lblPassPrompt");
                ddlExpirDay = (TelleraComboBox)skinPage.FindName("ddlExpirDay");
                btnOK = (Button)skinPage.FindName("btnOK");
                btnOK.Click += new RoutedEventHandler(btnOK_Click);

                lblErrorHint = (TextBlock)skinPage.FindName("lblErrorHint");
                btnForceOK = (TelleraToolButton)skinPage.FindName("btnForceOK");
                btnForceOK.Click += new RoutedEventHandler(btnForceOK_Click);

                try
                {
                    // If the skin has no link by this name, FindName yields null and hooking Click
                    // throws; the catch leaves the field null, and PageLoaded then skips the link.
                    lnkRegisterEnt = (TelleraLinkLabel)LayoutRoot.FindName("lnkRegisterEnt");
                    lnkRegisterEnt.Click += new RoutedEventHandler(LnkRegisterEnt_Click);
                }
                catch
                {
                    lnkRegisterEnt = null;
                }

                _isSkinIntf = true;
            }
            else
            {
                //更换背景
                ibLoginBackground.ImageSource = (ImageSource)skin.GetImageObject("LoginBackground.png");
                ibLoginCenter.ImageSource = (ImageSource)skin.GetImageObject("LoginCenter.png");
            }

            // The same handler serves focus gain and loss, so the password prompt is re-evaluated
            // on both.
            edtPassword.GotFocus += EdtPassword_LostFocus;
            edtPassword.LostFocus += EdtPassword_LostFocus;
        }

        public void PageLoaded(RoutedEventArgs e)
        {
            // The skin is applied first because the lines below write to the controls it may have
            // replaced.
            OnSkinChanged(SkinManager.CurrentSkin);

            lblErrorHint.Text = string.Empty;
            lblProductTitle.Text = AboutUtils.AssemblyProduct;
            ddlExpirDay.SelectedValue = AppConfig.AutoLoginExpireDay.ToString();

            //强制重新登录
            btnForceOK.Visibility = System.Windows.Visibility.Collapsed;

            //企业用户化服务
            if (lnkRegisterEnt != null)
            {
                if (e != null) //是手动回退到该页, 不是自动登录, 则隐藏
                    lnkRegisterEnt.Visibility = System.Windows.Visibility.Collapsed;
                else
                    lnkRegisterEnt.Visibility = System.Windows.Visibility.Visible;
            }

            //恢复上次输入的用户名
            edtUserId.Text = AppConfig.LastUserId;
            if (string.IsNullOrWhiteSpace(edtUserId.Text))
                edtUserId.Focus();
            else
                edtPassword.Focus();

            // Null args mark the automatic path; the stored password is filled in, and login is
            // attempted only if a user id was restored.
            if (e == null)  //自动登录
            {
                edtPassword.Password = AppConfig.AutoLoginPswd;
                if (!string.IsNullOrWhiteSpace(edtUserId.Text))
                {
                    //查看在有效登录期限内, 则自动登录
                    int dayDiff = DateUtils.GetTimeDiff(DateTime.Now, AppConfig.LastLoginTime);
                    // For example, with an expiry of 7 and a difference of 3 the login proceeds;
                    // with an expiry of 0 a non-negative difference never passes.
                    if (dayDiff < AppConfig.AutoLoginExpireDay)
                    {
                        CheckAndLogin(false);
                    }
                }
            }
            else
            {
                // On a manual return to this page, the product title is hidden unless a skin
                // layout is in use.
                if (!_isSkinIntf)
                    lblProductTitle.Visibility = System.Windows.Visibility.Collapsed;

                //服务超时等待, 主动退出自动, 是会话帐户或服务与客户端会话不同步时
                if (App.IsTimeout)
                    lblErrorHint.Text = "请重新登录(服务重启或帐号已登录)！";
            }
        }

        private void CheckAndLogin(bool isForceLogin)
        {
            App.IsTimeout = false;  //退出前报错超时, 这次登录成功时, 清除该提示
            lblErrorHint.Text = "";
            btnForceOK.Visibility = System.Windows.Visibility.Collapsed;

            string userId = edtUserId.Text;
            // A blank or whitespace-only user id stops here, before the busy indicator appears.
            if (string.IsNullOrWhiteSpace(userId))
            {
                lblErrorHint.Text = "请输入登录用户名！";
                edtUserId.Focus();
                return;
            }

            string pswd = edtPassword.Password;

            busyIndicator.BusyContent = "系统登录中, 请稍候...";
            busyIndicator.Cursor = Cursors.Wait;
            busyIndicator.IsBusy = true;
            //更新UI, 使之立即显示等待界面
            this.busyIndicator.UpdateLayout();

            // The user id and password are read on the UI thread first, because the worker must
            // not touch the controls; all UI updates come back through SynContext.Post.
            ThreadPool.QueueUserWorkItem(delegate(object state)
            {
                try
                {
                    Dictionary<string, string> context = new Dictionary<string, string>();
                    // Flags "1" only when a non-empty password equals the value saved from the
                    // last successful login, as happens on auto-login; a newly typed, different
                    // password sends "0".
                    context["IsEncrypt"] = (pswd != "" && pswd == AppConfig.AutoLoginPswd) ? "1" : "0";
                    
                    List<object> result = GlobalService.LoginSystem(userId, pswd, true, isForceLogin, context);
                    ConnectorBase.SynContext.Post(delegate(object state2)
                    {
                        List<object> pResult = (List<object>)state2;
                        busyIndicator.Cursor = Cursors.Arrow;
                        busyIndicator.IsBusy = false;
                        // Result slot 0 is a status: 1 means success, and 2 also reveals the force
                        // button, which retries with isForceLogin true.
                        btnForceOK.Visibility = (int)pResult[0]==2 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                        if ((int)pResult[0] != 1)
                        {
                            // On failure, slot 1 carries the message to show.
                            lblErrorHint.Text = DbValueConvert.ToString(pResult[1], "");
                            edtPassword.Focus();
                        }
                        else
                        {
                            //登录成功

                            AppConfig.AutoLoginExpireDay = DbValueConvert.ToInt32(ddlExpirDay.SelectedValue); //自动登录有效期
                            AppConfig.LastUserId = userId; //上次输入的UserId, 方便下次登录输入
                            AppConfig.LastLoginTime = DateTime.Now; //上次成功登录时间

                            //自动登录密码
                            string superUserId = DbValueConvert.ToString(pResult[1], "");
                            Dictionary<string, object> userInfo = pResult[2] as Dictionary<string, object>;
                            // The saved value is what the next automatic start fills in and what
                            // the IsEncrypt check compares against.
                            AppConfig.AutoLoginPswd = (string)userInfo["USER_PSWD"];

                            LoginUserInfo.Current = new LoginUserInfo(userInfo, superUserId);
                            // The library's own start tasks (the session heartbeat) run at the first login; those
                            // marked for each login run again at every later one.
                            Dorsavo.Executer.AutoExecutor.LoginExecute();
                            new Dorsavo.Executer.AutoExecutor().Execute(typeof(ClientEntry).Assembly);

                            //显示系统主界面
                            App.ShowMainInterface();
                        }
                    }, result);
                }
                catch (Exception ex)
                {
                    // Any exception from the service call clears the busy state and shows its
                    // message, so the form stays usable.
                    ConnectorBase.SynContext.Post(delegate(object state2)
                    {
                        busyIndicator.Cursor = Cursors.Arrow;
                        busyIndicator.IsBusy = false;

                        Exception pEx = (Exception)state2;
                        lblErrorHint.Text = pEx.Message;
                    }, ex);
                }
            },
            null);
        }

        private void EdtPassword_LostFocus(object sender, RoutedEventArgs e)
        {
            // The prompt is hidden while the box has focus or holds text, and shown only when it
            // is empty and unfocused.
            if (edtPassword.IsFocused || edtPassword.Password != "")
            {
                lblPassPrompt.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                lblPassPrompt.Visibility = System.Windows.Visibility.Visible;
            }
        }

        void edtPassword_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                // Both boxes share this handler: Enter in the user id box moves to the password
                // box, and Enter in the password box starts a normal login.
                if (sender == edtUserId)
                    edtPassword.Focus();
                else
                    CheckAndLogin(false);
            }
        }

        void btnOK_Click(object sender, EventArgs e)
        {
            CheckAndLogin(false);
        }

        void btnForceOK_Click(object sender, EventArgs e)
        {
            CheckAndLogin(true);
        }

        void LnkRegisterEnt_Click(object sender, RoutedEventArgs e)
        {
            string url = "http://www.registration.example/ent_register.aspx";
            // Opens the registration page in a window owned by App.MainForm.
            HtmlShowWindow.ShowWindow(App.MainForm, url, null);
        }

    }
}
