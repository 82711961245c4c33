/*
 * Three SQL statement nodes (a UNION tail, an UPDATE head and a WHERE clause) keep their parts in
 * privately set properties and persist them through the QueryNode Serialize/Deserialize pair. Each
 * override lets the base handle its share of the stream first, then appends its own fields in a
 * fixed order that Deserialize must mirror exactly. Nested objects are stored as their full type
 * name followed by their own data. Reading passes that name to SerializeBase.CreateInstance and
 * then calls Deserialize on the new object.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using Dorsavo.Serializers;

namespace Dorsavo.Query
{
    #region UnionNode类

    /// <summary>
    /// 表示Union操作后面的一条查询
    /// </summary>
    public sealed class UnionNode : QueryNode
    {
        /// <summary>
        /// Parameterless form that SerializeBase.CreateInstance calls; Deserialize then sets Owner
        /// and OptionAll.
        /// </summary>
        internal UnionNode()
        { }

        /// <summary>
        /// pre goes to the base constructor as the preceding node, and body is the query placed
        /// after UNION; a null body throws before any property is set.
        /// </summary>
        internal UnionNode(QueryNode pre, QueryNode body, bool optionAll)
            : base(pre)
        {
            if (body == null)
                throw new ArgumentNullException("body", "Union 必须包含一个有效查询");

            this.Body = body;

            //这是最后一个节点
            this.Owner = this;

            this.OptionAll = optionAll;
        }

        /// <summary>
        /// 是否选择全部记录
        /// </summary>
        public bool OptionAll { get; private set; }

        /// <summary>
        /// 将当前节点及之后的所有节点保存到指定流
        /// </summary>
        /// <param name="stream">保存的流对象</param>
        protected internal override void Serialize(Stream stream)
        {
            base.Serialize(stream);
            StoreBase.WriteBool(stream, OptionAll);
        }
        /// <summary>
        /// 从指定的流中读取当前节点及之后的所有节点
        /// </summary>
        /// <param name="stream">读取数据的存储流</param>
        protected internal override void Deserialize(Stream stream)
        {
            base.Deserialize(stream);
            // Owner is not stored in the stream; it is reset to this node after the base read, so
            // a read-back node matches one built by the constructor.
            this.Owner = this;//最后一个节点
            this.OptionAll = StoreBase.ReadBool(stream);
        }
    }

    #endregion

    #region UpdateNode类

    /// <summary>
    /// 表示使用 UPDATE 关键字的SQL语句结点
    /// </summary>
    public sealed class UpdateNode : QueryNode
    {
        /// <summary>
        /// Empty instance for SerializeBase.CreateInstance; Source and Items stay null until
        /// Deserialize sets them.
        /// </summary>
        internal UpdateNode()
        { }

        /// <summary>
        /// An UPDATE head has no preceding node, hence base(null); the target is a new QueryEntity
        /// built from entityName.
        /// </summary>
        internal UpdateNode(string entityName, SetItem[] items)
            : base(null)
        {
            if (entityName == null) throw new ArgumentNullException("entityName");
            // An empty array is rejected with the same exception as null, so a constructed
            // UpdateNode has at least one SetItem; ReadOnlyCollection wraps the array rather than
            // copying it, so later writes to the caller's array show through Items.
            if (items == null || items.Length == 0) throw new ArgumentNullException("items");
            this.Source = new QueryEntity(entityName);
            this.Items = new ReadOnlyCollection<SetItem>(items);
        }

        internal UpdateNode(QueryEntity source, SetItem[] items)
            : base(null)
        {
            if (source == null) throw new ArgumentNullException("source");
            if (items == null || items.Length == 0) throw new ArgumentNullException("items");
            this.Source = source;
            this.Items = new ReadOnlyCollection<SetItem>(items);
        }

        /// <summary>
        /// 要更新的表
        /// </summary>
        public QueryEntity Source { get; private set; }

        /// <summary>
        /// 要更新列的集合
        /// </summary>
        public ReadOnlyCollection<SetItem> Items { get; private set; }

        /// <summary>
        /// 将当前节点及之后的所有节点保存到指定流
        /// </summary>
        /// <param name="stream">保存的流对象</param>
        protected internal override void Serialize(Stream stream)
        {
            base.Serialize(stream);
            // Layout after the base data is Source type name, Source data, item count, then a type
            // name and data pair per SetItem; two items give 3 + 2×2 = 7 writes.
            StoreBase.WriteString(stream, this.Source.GetType().FullName);
            this.Source.Serialize(stream);
            StoreBase.WriteInt(stream, Items.Count);
            foreach (SetItem item in Items)
            {
                StoreBase.WriteString(stream, item.GetType().FullName);
                item.Serialize(stream);
            }
        }
        /// <summary>
        /// 从指定的流中读取当前节点及之后的所有节点
        /// </summary>
        /// <param name="stream">读取数据的存储流</param>
        protected internal override void Deserialize(Stream stream)
        {
            base.Deserialize(stream);
            string typeName = StoreBase.ReadString(stream);
            // The cast throws InvalidCastException if the stored name maps to a type that is not a
            // QueryEntity.
            this.Source = (QueryEntity)SerializeBase.CreateInstance(typeName);
            this.Source.Deserialize(stream);

            // The count is used as read: 0 yields an empty Items, and a negative value makes the
            // array allocation throw OverflowException.
            int count = StoreBase.ReadInt(stream);
            SetItem[] items = new SetItem[count];
            for (int i = 0; i < count; i++)
            {
                typeName = StoreBase.ReadString(stream);
                items[i] = (SetItem)SerializeBase.CreateInstance(typeName);
                items[i].Deserialize(stream);
            }
            this.Items = new ReadOnlyCollection<SetItem>(items);
        }
    }

    #endregion

    #region WhereNode类

    /// <summary>
    /// 表示WHERE 子句查询
    /// </summary>
    public sealed class WhereNode : QueryNode
    {
        internal WhereNode() { }

        internal WhereNode(QueryNode pre, QueryCondition condition)
            : base(pre)
        {
            if (condition == null) throw new ArgumentNullException("condition");
            this.Condition = condition;
        }

        /// <summary>
        /// Each constructor sets only one of Condition and Conditions, leaving the other null.
        /// </summary>
        internal WhereNode(QueryNode pre, QueryConditionGroup conditions)
            : base(pre)
        {
            if (conditions == null) throw new ArgumentNullException("conditions");
            this.Conditions = conditions;
        }

        /// <summary>
        /// 操作条件
        /// </summary>
        public QueryCondition Condition { get; private set; }
        /// <summary>
        /// 多个条件组合
        /// </summary>
        public QueryConditionGroup Conditions { get; private set; }

        /// <summary>
        /// 将当前节点及之后的所有节点保存到指定流
        /// </summary>
        /// <param name="stream">保存的流对象</param>
        protected internal override void Serialize(Stream stream)
        {
            base.Serialize(stream);
            // Each optional part is preceded by a presence flag; a node built from a group writes
            // false, then true, the group's type name and its data.
            StoreBase.WriteBool(stream, Condition != null);
            if (Condition != null)
            {
                StoreBase.WriteString(stream, this.Condition.GetType().FullName);
                this.Condition.Serialize(stream);
            }
            StoreBase.WriteBool(stream, Conditions != null);
            if (Conditions != null)
            {
                StoreBase.WriteString(stream, this.Conditions.GetType().FullName);
                this.Conditions.Serialize(stream);
            }
        }
        /// <summary>
        /// 从指定的流中读取当前节点及之后的所有节点
        /// </summary>
        /// <param name="stream">读取数据的存储流</param>
        protected internal override void Deserialize(Stream stream)
        {
            base.Deserialize(stream);
            // Flags are read in the written order, Condition first and Conditions second; a false
            // flag leaves that property null.
            if (StoreBase.ReadBool(stream))
            {
                string typeName = StoreBase.ReadString(stream);
                this.Condition = (QueryCondition)SerializeBase.CreateInstance(typeName);
                this.Condition.Deserialize(stream);
            }
            if (StoreBase.ReadBool(stream))
            {
                string typeName = StoreBase.ReadString(stream);
                this.Conditions = (QueryConditionGroup)SerializeBase.CreateInstance(typeName);
                this.Conditions.Deserialize(stream);
            }
        }
    }
    #endregion
}
