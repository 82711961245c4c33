using System.Windows;
using System.Windows.Controls;
using System.Windows.Shell;

namespace Dorsavo.Windows
{
    /// <summary>
    /// 标题栏按钮的基类(关闭、最大化、最小化、菜单)：可在 WindowChrome 的标题区点击
    /// </summary>
    internal class CaptionButton : Button
    {
        public CaptionButton()
        {
            WindowChrome.SetIsHitTestVisibleInChrome(this, true);
        }
    }
}
