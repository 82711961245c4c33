namespace Dorsavo.Controls.DataPagers
{
    /// <summary>箭头样式（无箭头、左、上、右和下）</summary>
    public enum ArrowStyle
    {
        /// <summary>无箭头</summary>
        asNone,
        /// <summary>向左箭头</summary>
        asLeft,
        /// <summary>向上箭头</summary>
        asTop,
        /// <summary>向右箭头</summary>
        asRight,
        /// <summary>向下箭头</summary>
        asBottom
    }

    /// <summary>箭头路由事件委托</summary>
    /// <param name="sender">激发使用该类型委托的对象。</param>
    public delegate void ArrayRoutedEventHandler(object sender);
}
