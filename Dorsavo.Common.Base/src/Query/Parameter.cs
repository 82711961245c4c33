namespace Dorsavo.Query
{
    using Dorsavo.DataSource;

    /// <summary>
    /// 随查询发送的命名参数，与 <see cref="ParameterQueryProperty"/> 按名称对应；
    /// 数据类型为 <see cref="GeneralDbType.Auto"/>，由值决定。
    /// </summary>
    public sealed class Parameter : EDbParameter
    {
        /// <summary>
        /// Parameterless constructor for reading from a stream.
        /// </summary>
        public Parameter() { }

        /// <summary>
        /// 初始化 <see cref="Parameter"/> 的新实例。
        /// </summary>
        /// <param name="name">参数名称。</param>
        /// <param name="value">参数值，可为 DBNull.Value。</param>
        public Parameter(string name, object value)
            : base(name, GeneralDbType.Auto, value)
        {
        }
    }
}
