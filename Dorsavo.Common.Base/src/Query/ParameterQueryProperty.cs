/*
 * Holds a query operand that names a parameter sent with the query, and streams that name after
 * the base data.
 */
namespace Dorsavo.Query
{
    using System;
    using System.IO;
    using Dorsavo.Serializers;

    /// <summary>
    /// 参数查询属性：按名称引用随查询一起发送的 <see cref="Parameter"/>。
    /// </summary>
    public sealed class ParameterQueryProperty : QueryProperty
    {
        /// <summary>
        /// Left for the deserializer; Name stays null until Deserialize reads it.
        /// </summary>
        internal ParameterQueryProperty() { }

        /// <summary>
        /// 初始化 <see cref="ParameterQueryProperty"/> 的新实例。
        /// </summary>
        /// <param name="name">参数名称。</param>
        public ParameterQueryProperty(string name)
        {
            // An empty name is rejected the same way as null.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }
            this.Name = name;
        }

        /// <summary>
        /// 获取参数名称。
        /// </summary>
        public string Name { get; private set; }

        protected internal override void Serialize(Stream stream)
        {
            // Deserialize reads base data then Name, mirroring this order.
            base.Serialize(stream);
            StoreBase.WriteString(stream, this.Name);
        }

        protected internal override void Deserialize(Stream stream)
        {
            base.Deserialize(stream);
            this.Name = StoreBase.ReadString(stream);
        }
    }
}
