namespace Dorsavo.Common
{
    /// <summary>
    /// 指示按名称命名的对象
    /// </summary>
    public interface INamedObject
    {
        /// <summary>
        /// 当前对象的名称
        /// </summary>
        string Name { get; }
        /// <summary>
        /// 当前对象的显示名称
        /// </summary>
        string DisplayName { get; set; }

    }
}
