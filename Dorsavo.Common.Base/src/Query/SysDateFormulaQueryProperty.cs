namespace Dorsavo.Query
{
    /// <summary>
    /// 取数据库系统当前时间的函数（无参数）。
    /// </summary>
    public sealed class SysDateFormulaQueryProperty : FormulaQueryProperty
    {
        /// <summary>
        /// Parameterless constructor for deserialization.
        /// </summary>
        internal SysDateFormulaQueryProperty() { }

        /// <summary>
        /// 初始化 <see cref="SysDateFormulaQueryProperty"/> 的新实例。
        /// </summary>
        /// <param name="name">函数名称。</param>
        /// <param name="alias">别名。</param>
        public SysDateFormulaQueryProperty(string name, string alias) : base(name, alias) { }
    }
}
