namespace Dorsavo.Collections
{
    #region NamedCollectionChangeType命名集合更改类型枚举

    /// <summary>
    /// 命名集合更改类型枚举。
    /// </summary>
    public enum NamedCollectionChangeType
    {
        /// <summary>
        /// 添加操作
        /// </summary>
        Add = 0,
        /// <summary>
        /// 移除操作
        /// </summary>
        Remove = 1,
        /// <summary>
        /// 替换操作
        /// </summary>
        Replace = 2,
        /// <summary>
        /// 重新设置操作
        /// </summary>
        Reset = 4,
        /// <summary>
        /// 项的值更改操作
        /// </summary>
        ItemChanged = 8
    } 
    #endregion
}
