/*
 * Represents an ORDER BY step. It requires a preceding node and at least one OrderByItem, and it
 * rejects any item whose property carries an alias. Serialize writes the item count, then each
 * item's type name and payload, after the base chain data. Deserialize rebuilds an array of the
 * stored length in that order.
 */
using System;
using System.IO;

using Dorsavo.Serializers;

namespace Dorsavo.Query
{
    /// <summary>
    /// OrderBy 节点，表示OrderBy 操作。OrderBy子句用于排序操作。
    /// </summary>
    public sealed class OrderByNode : QueryNode
    {
        internal OrderByNode() { }

        #region 构造函数
        internal OrderByNode(QueryNode pre, params OrderByItem[] items) : base(pre) 
        {
            // The preceding node is mandatory here; a null pre throws before the items are
            // examined.
            if (pre == null)
                throw new ArgumentNullException("pre", "OrderBy 节点需要前置节点。");
            if (items == null || items.Length == 0)
                throw new ArgumentNullException("items");
            // Any item whose Property has a non-empty Alias stops construction with
            // DesignException; a null or empty alias is accepted.
            foreach (OrderByItem item in items) 
            {
                if (!string.IsNullOrEmpty(item.Property.Alias))
                    throw new DesignException("不允许在 OrderBy 子句中使用别名。");
            }
            this.Items = items;
        } 
        #endregion

        /// <summary>
        /// OrderBy Items
        /// </summary>
        public OrderByItem[] Items { get; private set; }

        #region 序列化和反序列化
        /// <summary>
        /// Serializes the specified stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        protected internal override void Serialize(Stream stream)
        {
            base.Serialize(stream);

            StoreBase.WriteInt(stream, Items.Length);
            foreach (OrderByItem item in Items)
            {
                StoreBase.WriteString(stream, item.GetType().FullName);
                item.Serialize(stream );
            }
        }

        /// <summary>
        /// Deserializes the specified stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        protected internal override void Deserialize(Stream stream)
        {
            base.Deserialize(stream);

            // The count is read before the items, mirroring Serialize, and sizes a new array that
            // replaces Items.
            int count = StoreBase.ReadInt(stream);
            Items = new OrderByItem[count];
            for (int i = 0; i < count; i++)
            {
                string fullname;
                fullname = StoreBase.ReadString(stream);
                this.Items[i] = (OrderByItem)SerializeBase.CreateInstance(fullname);
                this.Items[i].Deserialize(stream);
            }
        }
        #endregion
    }

}
