namespace Dorsavo.Query
{
    using System.IO;
    using Dorsavo.Serializers;

    /// <summary>
    /// 常量查询属性。
    /// </summary>
    public sealed class ConstantQueryProperty : QueryProperty
    {
        /// <summary>
        /// Parameterless constructor for deserialization.
        /// </summary>
        internal ConstantQueryProperty() { }

        /// <summary>
        /// 初始化 <see cref="ConstantQueryProperty"/> 的新实例，数据类型自动判断。
        /// </summary>
        /// <param name="value">常量值，null 表示 NULL。</param>
        public ConstantQueryProperty(object value) : this(value, GeneralDbType.Auto, null) { }

        /// <summary>
        /// 初始化 <see cref="ConstantQueryProperty"/> 的新实例。
        /// </summary>
        public ConstantQueryProperty(object value, GeneralDbType dbType) : this(value, dbType, null) { }

        /// <summary>
        /// 初始化 <see cref="ConstantQueryProperty"/> 的新实例。
        /// </summary>
        public ConstantQueryProperty(object value, string alias) : this(value, GeneralDbType.Auto, alias) { }

        /// <summary>
        /// 初始化 <see cref="ConstantQueryProperty"/> 的新实例。
        /// </summary>
        /// <param name="value">常量值。</param>
        /// <param name="dbType">常量的数据类型。</param>
        /// <param name="alias">常量别名。</param>
        public ConstantQueryProperty(object value, GeneralDbType dbType, string alias)
        {
            this.Value = value;
            this.DbType = dbType;
            this.Alias = alias;
        }

        /// <summary>
        /// 获取常量值。
        /// </summary>
        public object Value { get; private set; }

        /// <summary>
        /// 获取常量的数据类型。
        /// </summary>
        public GeneralDbType DbType { get; private set; }

        protected internal override void Serialize(Stream stream)
        {
            base.Serialize(stream);
            // The value carries its own type code, so it reads back as the same CLR type.
            StoreBase.WriteValue(stream, this.Value);
            StoreBase.WriteInt(stream, (int)this.DbType);
        }

        protected internal override void Deserialize(Stream stream)
        {
            base.Deserialize(stream);
            this.Value = StoreBase.ReadValue(stream, (object)null);
            this.DbType = (GeneralDbType)StoreBase.ReadInt(stream);
        }
    }
}
