/*
 * Keeps at most one open HtmlShowWindow per URL in a static registry. ShowWindow either creates,
 * centres, shows and navigates a new window, or restores and focuses the one already registered
 * for that URL. OnClosed removes the entry, so the next call for that URL creates a fresh window.
 * ShowUrl maximizes the window when the query string holds a true IsMax parameter. The COM-visible
 * helper lets page script close the window or toggle a borderless maximized mode.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Dorsavo.Windows;
using Dorsavo.Controls;
using Dorsavo.DataSource;
using System.Runtime.InteropServices;

namespace Dorsavo.Client.Entry.Pages
{
    public partial class HtmlShowWindow : WindowBase
    {
        #region 定义变量
        /// <summary>
        /// Static and shared by all windows. Keys are compared case-insensitively, so "x.htm?a=1"
        /// and "X.HTM?A=1" map to the same window.
        /// </summary>
        private static Dictionary<string, HtmlShowWindow> _winList = new Dictionary<string, HtmlShowWindow>(StringComparer.CurrentCultureIgnoreCase);
        HtmlWindowForScriptingHelper _helper = null;

        private string _url;
        #endregion

        #region 公共方法
        public static void ShowWindow(Window owner, string url, TelleraContext context)
        {
            HtmlShowWindow w = null;
            if (!_winList.TryGetValue(url, out w))
            {
                w = new HtmlShowWindow();

                // Centres the window in the work area. For example, a work area at Left 0 and 1920
                // wide with a window Width of 800 gives Left = 0 + (1920 - 800) / 2 = 560.
                w.Left = SystemParameters.WorkArea.Left + (SystemParameters.WorkArea.Width - w.Width) / 2;
                w.Top = SystemParameters.WorkArea.Top + (SystemParameters.WorkArea.Height - w.Height) / 2;

                // The URL passed here is the key that ShowUrl later stores in _url, and OnClosed
                // uses that same string to remove the entry.
                _winList[url] = w;
                if (context != null)
                    w.TelleraContext.Merge(context);
                w.Show(owner);
                w.ShowUrl(url);
            }
            else
            {
                // A minimized window is restored first, because focusing it alone would leave it
                // minimized.
                if (w.WindowState == WindowState.Minimized)
                    w.WindowState = WindowState.Normal;
                w.Focus();
            }
        } 
        #endregion

        #region 构造函数
        private HtmlShowWindow()
        {
            InitializeComponent();

            webBrowser1.Navigating += new System.Windows.Navigation.NavigatingCancelEventHandler(webBrowser1_Navigating);
            webBrowser1.Navigated += new System.Windows.Navigation.NavigatedEventHandler(webBrowser1_Navigated);

            _helper = new HtmlWindowForScriptingHelper(this);
            this.webBrowser1.ObjectForScripting = _helper;
        }
        #endregion

        #region 说明界面和事件响应
        void ShowUrl(string url)
        {
            _url = url;
            this.Cursor = Cursors.Wait;
            try
            {
                // Only the text between the first and second '?' is read as the query. With
                // "p.htm?IsMax=true&x=1", the loop sees "IsMax" with "true" and maximizes the
                // window; "IsMax=" splits into one piece and is skipped.
                string[] ps = url.Split(new char[] { '?' }, StringSplitOptions.RemoveEmptyEntries);
                if (ps.Length > 1)
                {
                    string[] urlparams = ps[1].Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string up in urlparams)
                    {
                        string[] v = up.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                        if (v.Length > 1 &&
                            string.Compare(v[0], "IsMax", true) == 0 &&
                            DbValueConvert.ToBoolean(v[1], false))
                        {
                            WindowState = WindowState.Maximized;
                            break;
                        }
                    }
                }
                webBrowser1.Navigate(url);
            }
            finally
            {
                // The wait cursor covers only the parsing and the start of Navigate, and it is
                // restored even if either throws.
                this.Cursor = Cursors.Arrow;
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            // The removal uses the same key that ShowWindow registered, so a later ShowWindow with
            // this URL opens a new window.
            _winList.Remove(_url);
        }

        private void webBrowser1_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            WpfCtrlUtils.SuppressScriptErrors(webBrowser1, true);
        }

        private void webBrowser1_Navigated(object sender, NavigationEventArgs e)
        {
            WpfCtrlUtils.SuppressScriptErrors(webBrowser1, true);
            object doc = (sender as WebBrowser).Document;
            Title = DbValueConvert.ToString(((dynamic)doc).Title);
        }
        #endregion
    }

    [ComVisible(true)]
    public class HtmlWindowForScriptingHelper
    {
        HtmlShowWindow _page = null;

        public HtmlWindowForScriptingHelper(HtmlShowWindow page)
        {
            _page = page;
        }

        public void IsSelfTest()
        { }

        public void Close()
        {
            if (_page.IsCanClose())
                _page.Close();
        }

        public bool IsFullScreen()
        {
            // Any maximized state counts as full screen, including one set by IsMax.
            return _page.WindowState == WindowState.Maximized;
        }

        public void FullScreenShow()
        {
            // Toggles between modes: from maximized it restores a normal bordered, resizable
            // window; otherwise it removes the border and resize grip, then maximizes.
            if (_page.WindowState == WindowState.Maximized)
            {
                _page.ResizeMode = ResizeMode.CanResize;
                _page.WindowStyle = WindowStyle.SingleBorderWindow;
                _page.WindowState = WindowState.Normal;
            }
            else
            {
                _page.ResizeMode = ResizeMode.NoResize;
                _page.WindowStyle = WindowStyle.None;
                _page.WindowState = WindowState.Maximized;
            }
        }
    }
}
