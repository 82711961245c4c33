using System.Windows.Controls;

namespace Dorsavo.Controls
{
    /// <summary>
    /// 页面改变委托
    /// </summary>
    /// <param name="sender">激发使用该类型委托的对象。</param>
    /// <param name="e">包含事件数据的对象。</param>
    public delegate void PageChangedEventHandler(
        object sender, PageChangedEventArgs e);
}
