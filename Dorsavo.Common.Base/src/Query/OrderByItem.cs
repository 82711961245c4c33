/*
 * Pairs a SimpleQueryProperty with a sort direction for an ORDER BY list. Name-only constructors
 * wrap the name in a new SimpleQueryProperty. Overloads without a direction use
 * QuerySortType.None. Serialization writes the property with its type name and then the direction
 * as an int.
 */
namespace Dorsavo.Query
{
    using System;
    using System.IO;
    using Dorsavo.Serializers;

    /// <summary>
    /// 排序项：属性及排序方式。
    /// </summary>
    public sealed class OrderByItem : SerializeBase
    {
        /// <summary>
        /// Used by SerializeBase.CreateInstance before Deserialize sets the property and direction.
        /// </summary>
        internal OrderByItem() { }

        /// <summary>
        /// 初始化不指定排序方式（按数据库默认的升序）的排序项。
        /// </summary>
        public OrderByItem(string name) : this(new SimpleQueryProperty(name), QuerySortType.None) { }

        /// <summary>
        /// 初始化 <see cref="OrderByItem"/> 的新实例。
        /// </summary>
        public OrderByItem(string name, QuerySortType sort) : this(new SimpleQueryProperty(name), sort) { }

        /// <summary>
        /// 初始化不指定排序方式（按数据库默认的升序）的排序项。
        /// </summary>
        public OrderByItem(SimpleQueryProperty property) : this(property, QuerySortType.None) { }

        /// <summary>
        /// 初始化 <see cref="OrderByItem"/> 的新实例。
        /// </summary>
        /// <param name="property">排序的属性。</param>
        /// <param name="sort">排序方式。</param>
        public OrderByItem(SimpleQueryProperty property, QuerySortType sort)
        {
            // Every constructor ends here, so an item always has a property; the sort value itself
            // is not checked.
            if (QueryProperty.IsNull(property))
            {
                throw new ArgumentNullException("property");
            }
            this.Property = property;
            this.SortType = sort;
        }

        /// <summary>
        /// 获取排序的属性。
        /// </summary>
        public SimpleQueryProperty Property { get; private set; }

        /// <summary>
        /// 获取排序方式。
        /// </summary>
        public QuerySortType SortType { get; private set; }

        /// <summary>
        /// No base call: OrderByItem derives from SerializeBase directly and its stream starts with
        /// the property's type name.
        /// </summary>
        protected internal override void Serialize(Stream stream)
        {
            StoreBase.WriteString(stream, this.Property.GetType().FullName);
            this.Property.Serialize(stream);
            // Stored as the enum's int value, so reordering QuerySortType would change how stored
            // items read back.
            StoreBase.WriteInt(stream, (int)this.SortType);
        }

        protected internal override void Deserialize(Stream stream)
        {
            // The type name lets a subclass of SimpleQueryProperty be restored as that subclass.
            this.Property = (SimpleQueryProperty)SerializeBase.CreateInstance(StoreBase.ReadString(stream));
            this.Property.Deserialize(stream);
            this.SortType = (QuerySortType)StoreBase.ReadInt(stream);
        }
    }
}
