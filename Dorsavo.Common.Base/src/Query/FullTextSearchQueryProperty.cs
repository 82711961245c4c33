/*
 * Describes a full-text search call with a function name, search text and optional lists of
 * entities and properties that limit its scope. The constructor stores its arguments without
 * checks. Serialize writes the two strings, then each list behind a presence flag with a count and
 * each element's type name. Deserialize reads the same order back, rebuilding each element through
 * SerializeBase.CreateInstance.
 */
namespace Dorsavo.Query
{
    using System.IO;
    using Dorsavo.Serializers;

    /// <summary>
    /// 全文检索表达式，按实体或属性限定检索范围；作为条件时由 <see cref="StandaloneCondition"/> 包装。
    /// </summary>
    public sealed class FullTextSearchQueryProperty : QueryProperty
    {
        internal FullTextSearchQueryProperty() { }

        /// <summary>
        /// 初始化 <see cref="FullTextSearchQueryProperty"/> 的新实例。
        /// </summary>
        /// <param name="name">检索函数名称。</param>
        /// <param name="searchText">检索文本。</param>
        /// <param name="entities">检索的实体，可为空。</param>
        /// <param name="properties">检索的属性，可为空。</param>
        public FullTextSearchQueryProperty(string name, string searchText, QueryEntity[] entities, SimpleQueryProperty[] properties)
        {
            // No argument is checked; null arrays are allowed and are recorded as absent when
            // serialized.
            this.Name = name;
            this.SearchText = searchText;
            this.Entities = entities;
            this.Properties = properties;
        }

        /// <summary>
        /// 获取检索函数名称。
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// 获取检索文本。
        /// </summary>
        public string SearchText { get; private set; }

        /// <summary>
        /// 获取检索的实体。
        /// </summary>
        public QueryEntity[] Entities { get; private set; }

        /// <summary>
        /// 获取检索的属性。
        /// </summary>
        public SimpleQueryProperty[] Properties { get; private set; }

        protected internal override void Serialize(Stream stream)
        {
            base.Serialize(stream);
            StoreBase.WriteString(stream, this.Name);
            StoreBase.WriteString(stream, this.SearchText);
            // A null array writes only false. An empty array writes true and 0 and reads back as
            // an empty array, not null.
            StoreBase.WriteBool(stream, this.Entities != null);
            if (this.Entities != null)
            {
                StoreBase.WriteInt(stream, this.Entities.Length);
                // Every element must be non-null, since its runtime type name is taken before it
                // is written.
                foreach (QueryEntity item in this.Entities)
                {
                    StoreBase.WriteString(stream, item.GetType().FullName);
                    item.Serialize(stream);
                }
            }
            StoreBase.WriteBool(stream, this.Properties != null);
            if (this.Properties != null)
            {
                StoreBase.WriteInt(stream, this.Properties.Length);
                // Same encoding as the entities: count, then type name and data per property.
                foreach (SimpleQueryProperty item in this.Properties)
                {
                    StoreBase.WriteString(stream, item.GetType().FullName);
                    item.Serialize(stream);
                }
            }
        }

        protected internal override void Deserialize(Stream stream)
        {
            base.Deserialize(stream);
            this.Name = StoreBase.ReadString(stream);
            this.SearchText = StoreBase.ReadString(stream);
            // Reads mirror the write order exactly: name, text, entities block, properties block.
            if (StoreBase.ReadBool(stream))
            {
                int count = StoreBase.ReadInt(stream);
                this.Entities = new QueryEntity[count];
                for (int i = 0; i < count; i++)
                {
                    // The element type comes from the stream, so any QueryEntity subclass is
                    // rebuilt as itself.
                    this.Entities[i] = (QueryEntity)SerializeBase.CreateInstance(StoreBase.ReadString(stream));
                    this.Entities[i].Deserialize(stream);
                }
            }
            if (StoreBase.ReadBool(stream))
            {
                int count = StoreBase.ReadInt(stream);
                this.Properties = new SimpleQueryProperty[count];
                for (int i = 0; i < count; i++)
                {
                    // The cast requires the stored type to be a SimpleQueryProperty or a subclass
                    // of it.
                    this.Properties[i] = (SimpleQueryProperty)SerializeBase.CreateInstance(StoreBase.ReadString(stream));
                    this.Properties[i].Deserialize(stream);
                }
            }
        }
    }
}
