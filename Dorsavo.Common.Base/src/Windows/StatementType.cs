namespace Dorsavo.Windows
{
    /// <summary>
    /// 语句类型
    /// </summary>
    public enum StatementType
    {
        /// <summary>
        /// C#代码
        /// </summary>
        CS = 0,
        /// <summary>
        /// T-SQL语句
        /// </summary>
        TSQL = 1,
        /// <summary>
        /// Python脚本
        /// </summary>
        Python = 2
    }
}
