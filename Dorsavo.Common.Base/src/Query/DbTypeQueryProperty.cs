/*
 * Holds a database type with its length and scale as a QueryProperty node, so it can sit in an
 * expression tree as a CAST target. Its three fields are primitives, so Serialize writes them
 * directly after the base fields with no type names or flags.
 */
namespace Dorsavo.Query
{
    using System.IO;
    using Dorsavo.Serializers;

    /// <summary>
    /// 数据类型节点（类型、长度、小数位数），用于 CAST 的目标类型。
    /// </summary>
    public sealed class DbTypeQueryProperty : QueryProperty
    {
        internal DbTypeQueryProperty() { }

        /// <summary>
        /// 初始化 <see cref="DbTypeQueryProperty"/> 的新实例。
        /// </summary>
        /// <param name="dbType">数据类型。</param>
        /// <param name="size">长度，0 表示不指定。</param>
        /// <param name="scale">小数位数，0 表示不指定。</param>
        public DbTypeQueryProperty(GeneralDbType dbType, int size, byte scale)
        {
            // Not validated; per the parameter docs, 0 for size or scale means the value is not
            // given.
            this.DbType = dbType;
            this.Size = size;
            this.Scale = scale;
        }

        /// <summary>
        /// 获取数据类型。
        /// </summary>
        public GeneralDbType DbType { get; private set; }

        /// <summary>
        /// 获取长度。
        /// </summary>
        public int Size { get; private set; }

        /// <summary>
        /// 获取小数位数。
        /// </summary>
        public byte Scale { get; private set; }

        protected internal override void Serialize(Stream stream)
        {
            base.Serialize(stream);
            // Fixed layout after the base fields: int type, int size, one byte scale.
            StoreBase.WriteInt(stream, (int)this.DbType);
            StoreBase.WriteInt(stream, this.Size);
            // Scale is a byte, so it can only hold 0 to 255.
            StoreBase.WriteByte(stream, this.Scale);
        }

        protected internal override void Deserialize(Stream stream)
        {
            base.Deserialize(stream);
            this.DbType = (GeneralDbType)StoreBase.ReadInt(stream);
            this.Size = StoreBase.ReadInt(stream);
            this.Scale = StoreBase.ReadByte(stream);
        }
    }
}
