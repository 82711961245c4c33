/*
 * Locks the application behind a password prompt for the logged-in user. InternalShowScreen puts
 * one instance over the main form's content root and hides the main interface. It then adds one
 * more instance to every open WindowBase that has a GridMain and records those windows in
 * windowList. A correct password, entered in any instance or through TryCloseScreen, leads to
 * InternalCloseScreen, which removes every overlay and shows the main interface again. Show and
 * close share the static panelScreen and windowList and lock on App.MainForm; while panelScreen is
 * set, further show calls do nothing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Dorsavo.Common;
using Dorsavo.Windows;
using Dorsavo.AppService;
using Dorsavo.Controls;
using Dorsavo.Skins;

namespace Dorsavo.Client.Entry.UserControls
{
    /// <summary>
    /// LockInterface.xaml 的交互逻辑
    /// </summary>
    public partial class LockInterface : UserControl
    {
        /// <summary>
        /// Non-null exactly while the lock screen is shown; IsHasScreen reads it, and it guards
        /// against showing the screen twice.
        /// </summary>
        private static LockInterface panelScreen = null;
        /// <summary>
        /// Counted per instance, so each overlay reports only its own failures, and new instances
        /// made at the next lock start again from zero.
        /// </summary>
        private int tryCount = 0;
        /// <summary>
        /// Holds the windows that received an overlay, so closing knows where to remove them.
        /// </summary>
        private static List<WindowBase> windowList = null;

        /// <summary>
        /// Private, so instances are created only by InternalShowScreen.
        /// </summary>
        private LockInterface()
        {
            InitializeComponent();

            edtLockPassword.KeyDown += new System.Windows.Input.KeyEventHandler(edtLockPassword_KeyDown);
            btnOK.Click += new RoutedEventHandler(btnOK_Click);
        }

        public void OnSkinChanged(ISkinIntf skin)
        {
            // With a null skin, the images from the XAML stay in place.
            if (skin == null) return;
            this.ibLockBackground.ImageSource = (ImageSource)skin.GetImageObject("LockBackground.jpg");
            this.ibLockCenter.ImageSource = (ImageSource)skin.GetImageObject("LockCenter.png");
        }

        #region 私有成员
        private bool TryUnlock()
        {
            bool result = UserService.VerifyUserPswd(LoginUserInfo.Current.UserId, edtLockPassword.Password);
            if (!result)
            {
                edtLockPassword.Password = ""; 
                if (!edtLockPassword.IsFocused) edtLockPassword.Focus();
                // The pre-increment makes the first failure report 1; the message also shows the
                // current time of the attempt.
                lblErrorPrompt.Text = string.Format("密码输入错误，共尝试了 {0} 次\r\n最后尝试时间是{1:MM月dd日HH时mm分ss秒}",
                    ++tryCount, DateTime.Now);
            }
            return result;
        }

        private void ShowSysUser()
        {
            // Clears any error left over from an earlier lock.
            lblErrorPrompt.Text = string.Empty;
            string txt = "登录用户：" + LoginUserInfo.Current.UserName;
            this.lblSysState.Text = txt;
            edtLockPassword.Focus();
        }
        #endregion

        #region 功能函数
        private void edtLockPassword_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
                btnOK_Click(null, null);
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            bool tryOk = TryUnlock();
            if (tryOk)
            {
                // Success in any one overlay unlocks every window, not just this one.
                InternalCloseScreen();
            }
        }
        #endregion

        #region 静态函数
        public static bool IsHasScreen
        {
            get { return panelScreen != null; }
        }

        internal static void InternalShowScreen()
        {
            lock (App.MainForm)
            {
                if (panelScreen == null)
                {
                    panelScreen = new LockInterface();
                    panelScreen.OnSkinChanged(SkinManager.CurrentSkin);
                    panelScreen.ShowSysUser();
                    App.MainForm.ContentRoot.Children.Add(panelScreen);
                    // The main interface is collapsed, so only the lock panel stays visible in the
                    // main form.
                    App.MainIntf.Visibility = Visibility.Collapsed;
                    App.MainForm.UpdateLayout();
                    if (windowList == null)
                        windowList = new List<WindowBase>();
                    else
                        windowList.Clear();
                    foreach (Window w in App.Current.Windows)
                    {
                        WindowBase win = w as WindowBase;
                        // Windows that are not WindowBase, or that have no GridMain, get no
                        // overlay.
                        if (win == null || win.GridMain == null)
                            continue;
                        LockInterface locker = new LockInterface();
                        locker.OnSkinChanged(SkinManager.CurrentSkin);
                        // Spanning 100 rows and columns makes the overlay cover a grid of up to
                        // that many rows and columns.
                        Grid.SetRowSpan(locker, 100);
                        Grid.SetColumnSpan(locker, 100);
                        locker.ShowSysUser();
                        win.GridMain.Children.Add(locker);
                        win.UpdateLayout();
                        windowList.Add(win);
                    }
                }
            }
        }

        internal static void InternalCloseScreen()
        {
            lock (App.MainForm)
            {
                if (panelScreen != null)
                {
                    // Removes every LockInterface child found under GridMain, not only the one
                    // added here.
                    foreach (WindowBase win in windowList)
                    {
                        var lockers = win.GridMain.FindChildren<LockInterface>();
                        foreach (var locker in lockers)
                        {
                            win.GridMain.Children.Remove(locker);
                        }
                    }
                    windowList.Clear();

                    App.MainForm.ContentRoot.Children.Remove(panelScreen);
                    // Resetting to null lets the next InternalShowScreen build a fresh screen.
                    panelScreen = null;
                    App.MainIntf.Visibility = Visibility.Visible;
                }
            }
        }

        public static bool TryCloseScreen()
        {
            // Returns true when no lock screen is shown.
            bool result = true;
            if (panelScreen != null)
            {
                // Checks the password typed into the main panel's box, so any error message
                // appears there.
                result = panelScreen.TryUnlock();
                if (result)
                {
                    InternalCloseScreen();
                }
            }
            return result;
        }
        #endregion
    }
}
