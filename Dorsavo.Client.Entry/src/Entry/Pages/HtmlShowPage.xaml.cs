/*
 * Shows a web page inside this page: on load it reads the "Url" entry from TelleraContext and
 * navigates the embedded WebBrowser there. A COM-visible helper is set as the browser's scripting
 * object, so script in the loaded document can ask the hosting page to close, report full-screen
 * state or switch to full screen. After each navigation, script errors are suppressed again and
 * the page title is copied from the document's title.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Dorsavo.Windows;
using Dorsavo.Controls;
using Dorsavo.DataSource;
using System.Runtime.InteropServices;

namespace Dorsavo.Client.Entry.Pages
{
    public partial class HtmlShowPage : PageBase
    {
        #region 定义变量

        HtmlPageForScriptingHelper _helper = null;

        private string _url;

        #endregion

        #region 构造函数
        public HtmlShowPage()
        {
            InitializeComponent();

            webBrowser1.Navigating += new System.Windows.Navigation.NavigatingCancelEventHandler(webBrowser1_Navigating);
            webBrowser1.Navigated += new System.Windows.Navigation.NavigatedEventHandler(webBrowser1_Navigated);

            // The helper is attached in the constructor, before PageLoaded navigates, so it is
            // already there when the first document's script runs.
            _helper = new HtmlPageForScriptingHelper(this);
            this.webBrowser1.ObjectForScripting = _helper;
        }
        #endregion

        #region 说明界面和事件响应
        protected override void PageLoaded(RoutedEventArgs e)
        {
            // A missing or null "Url" entry falls back to the empty string, which is then passed
            // to Navigate as is.
            _url = DbValueConvert.ToString(TelleraContext["Url"], "");

            webBrowser1.Navigate(_url);
        }

        private void webBrowser1_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            WpfCtrlUtils.SuppressScriptErrors(webBrowser1, true);
        }

        private void webBrowser1_Navigated(object sender, NavigationEventArgs e)
        {
            WpfCtrlUtils.SuppressScriptErrors(webBrowser1, true);
            object doc = (sender as WebBrowser).Document;
            // Document is a COM object, so the title is read through dynamic binding and then
            // converted to a string.
            Title = DbValueConvert.ToString(((dynamic)doc).Title);
        }
        #endregion
    }

    /// <summary>
    /// WebBrowser.ObjectForScripting requires a ComVisible type; its public methods become callable
    /// from page script through window.external.
    /// </summary>
    [ComVisible(true)]
    public class HtmlPageForScriptingHelper
    {
        PageBase _page = null;

        public HtmlPageForScriptingHelper(PageBase page)
        {
            _page = page;
        }

        public void IsSelfTest()
        { }

        public void Close()
        {
            // A script request to close is honoured only when the page's IsCanClose check returns
            // true.
            if (_page.IsCanClose())
                _page.Close();
        }

        public bool IsFullScreen()
        {
            return _page.IsFullScreen;
        }

        public void FullScreenShow()
        {
            _page.FullScreenShow();
        }
    }
}
