using System.Windows;

namespace Dorsavo.Windows
{
    /// <summary>
    /// 全屏(最大化)显示一块内容的窗口；内容须先从原父元素上取下
    /// </summary>
    public class MaxShowWindow : Window
    {
        public MaxShowWindow(string title, object content)
        {
            Title = title;
            Content = content;
            WindowState = WindowState.Maximized;
        }
    }
}
