/*
 * Home window that sets IsForbidMax and IsForbidClose when built. On load it asks mcContainer to
 * show the page number from its context. If that returns false, it lifts the close flag, closes
 * itself and navigates to DefaultPage.xaml.
 */
using System.Windows;
using Dorsavo.Common;
using Dorsavo.DataSource;
using Dorsavo.Windows;

namespace Dorsavo.HomeModule
{
    /// <summary>
    /// 首页控制容器合顶层窗口。
    /// </summary>
    public sealed partial class TelleraHomePage : PageBase
    {
        public TelleraHomePage()
        {
            InitializeComponent();

            IsForbidMax = true;
            IsForbidClose = true;
        }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            // A missing PAGE_NUM becomes 0.
            int pageNum = DbValueConvert.ToInt32(this.TelleraContext["PAGE_NUM"] ?? 0, 0);
            mcContainer.IsEditMode = false;
            mcContainer.Init(this);         //初始化。

            if (mcContainer.RefreshModule(pageNum))
                return;

            // The constructor set IsForbidClose, so it is cleared before Close is called.
            IsForbidClose = false;
            this.Close();                   //关闭当前主页。

            NavigateToXaml("", "DefaultPage.xaml", null);
        }
    }
}
