/*
 * Represents an entity-name wildcard selection in the serializable query tree. The public
 * constructor sets the name once. Alternatively, the internal parameterless constructor creates an
 * empty instance and Deserialize fills in the name.
 */
namespace Dorsavo.Query
{
    using System.IO;
    using Dorsavo.Serializers;

    /// <summary>
    /// 表示来源实体的所有属性（实体名.*）。
    /// </summary>
    public sealed class AllQueryProperty : QueryProperty
    {
        /// <summary>
        /// Parameterless constructor for deserialization.
        /// </summary>
        internal AllQueryProperty() { }

        /// <summary>
        /// 初始化 <see cref="AllQueryProperty"/> 的新实例。
        /// </summary>
        /// <param name="entityName">实体名称或别名；为空时表示所有来源的全部属性（*）。</param>
        public AllQueryProperty(string entityName)
        {
            this.EntityName = entityName;
        }

        /// <summary>
        /// 获取实体名称或别名。
        /// </summary>
        public string EntityName { get; private set; }

        protected internal override void Serialize(Stream stream)
        {
            base.Serialize(stream);
            // Base fields are written before the name, and Deserialize reads them back in the same
            // order, so the two methods must change together or the stream misaligns.
            StoreBase.WriteString(stream, this.EntityName);
        }

        protected internal override void Deserialize(Stream stream)
        {
            base.Deserialize(stream);
            this.EntityName = StoreBase.ReadString(stream);
        }
    }
}
