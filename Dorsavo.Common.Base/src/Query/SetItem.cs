/*
 * One assignment in an update: a target property paired with either a value expression or a
 * subquery. The constructors normalize their input: a column name becomes a SimpleQueryProperty
 * and a raw value becomes a ConstantQueryProperty. A subquery is accepted only when walking its
 * Previous links reaches a SelectNode at the head. Each public constructor sets Value or SubSelect
 * but never both. Serialization always writes Property, then Value and SubSelect each behind a
 * presence flag, and Deserialize reads them back in the same order.
 */
namespace Dorsavo.Query
{
    using System;
    using System.IO;

    /// <summary>
    /// 更新项。
    /// </summary>
    public sealed class SetItem : SerializeBase
    {
        /// <summary>
        /// Leaves all three properties null until Deserialize fills them; Serialize would throw if
        /// Property were still null.
        /// </summary>
        internal SetItem() { }

        /// <summary>
        /// 初始化 <see cref="SetItem"/> 的新实例。
        /// </summary>
        public SetItem(string propertyName, object value)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentNullException("propertyName");
            }

            this.Property = new SimpleQueryProperty(propertyName);
            // A value that is already a query property, such as an arithmetic node built from col
            // + 1, is kept as it is, while anything else is wrapped as a constant. For example,
            // SetItem("Count", 5) stores a constant 5.
            var propertyValue = value as QueryProperty;
            // object.Equals avoids the overloaded == on QueryProperty, which would build a
            // condition instead of testing for null.
            if (object.Equals(propertyValue, null))
            {
                // Calls the constructor directly rather than GetQueryProperty, so a midnight
                // DateTime is not turned into a date constant here. A null value is also wrapped,
                // which means Value is never null from this constructor.
                propertyValue = new ConstantQueryProperty(value);
            }

            this.Value = propertyValue;
        }

        /// <summary>
        /// 初始化 <see cref="SetItem"/> 的新实例。
        /// </summary>
        public SetItem(QueryProperty property, QueryProperty value)
        {
            if (QueryProperty.IsNull(property))
            {
                throw new ArgumentNullException("property");
            }
            if (QueryProperty.IsNull(value))
            {
                throw new ArgumentNullException("value");
            }

            this.Property = property;
            this.Value = value;
        }

        /// <summary>
        /// 初始化 <see cref="SetItem"/> 的新实例。
        /// </summary>
        public SetItem(string propertyName, QueryNode subSelect)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentNullException("propertyName");
            }
            if (subSelect == null)
            {
                throw new ArgumentNullException("subSelect");
            }

            this.Property = new SimpleQueryProperty(propertyName);

            // Walks back to the first node of the chain; the check below looks at that head, not
            // at the node passed in.
            QueryNode root = subSelect;
            while (root.Previous != null)
            {
                root = root.Previous;
            }
            // Any chain whose head is not a SelectNode is rejected with ArgumentException.
            if (!(root is SelectNode))
            {
                throw new ArgumentException("更新项的子节点必须是查询节点!");
            }
            // Stores the node passed in, not the head found above.
            this.SubSelect = subSelect;
        }

        /// <summary>
        /// 初始化 <see cref="SetItem"/> 的新实例。
        /// </summary>
        public SetItem(QueryProperty property, QueryNode subSelect)
        {
            if (QueryProperty.IsNull(property))
            {
                throw new ArgumentNullException("property");
            }
            if (subSelect == null)
            {
                throw new ArgumentNullException("subSelect");
            }

            this.Property = property;

            // Same head check as the name-based overload: every node on the chain must trace back
            // to a SelectNode.
            QueryNode root = subSelect;
            while (root.Previous != null)
            {
                root = root.Previous;
            }
            if (!(root is SelectNode))
            {
                throw new ArgumentException("更新项的子节点必须是查询节点!");
            }
            this.SubSelect = subSelect;
        }

        /// <summary>
        /// 获取要更新的数据库属性。
        /// </summary>
        public QueryProperty Property { get; private set; }

        /// <summary>
        /// 获取更新项的值。
        /// </summary>
        public QueryProperty Value { get; private set; }

        /// <summary>
        /// 获取更新项的子查询。
        /// </summary>
        public QueryNode SubSelect { get; private set; }

        protected internal override void Serialize(Stream stream)
        {
            // Property is written without a presence flag, so Deserialize always expects a type
            // name here.
            Dorsavo.Serializers.StoreBase.WriteString(stream, this.Property.GetType().FullName);
            this.Property.Serialize(stream);

            // Uses IsNull because the overloaded != on QueryProperty would produce a condition
            // instead of a bool.
            var hasValue = !QueryProperty.IsNull(this.Value);
            Dorsavo.Serializers.StoreBase.WriteBool(stream, hasValue);
            if (hasValue)
            {
                Dorsavo.Serializers.StoreBase.WriteString(stream, this.Value.GetType().FullName);
                this.Value.Serialize(stream);
            }

            // Both flags are always written, so the stream layout is Property, a flag with an
            // optional Value, then a flag with an optional SubSelect.
            var hasSubSelect = this.SubSelect != null;
            Dorsavo.Serializers.StoreBase.WriteBool(stream, hasSubSelect);
            if (hasSubSelect)
            {
                Dorsavo.Serializers.StoreBase.WriteString(stream, this.SubSelect.GetType().FullName);
                this.SubSelect.Serialize(stream);
            }
        }

        protected internal override void Deserialize(Stream stream)
        {
            var propertyTypeName = Dorsavo.Serializers.StoreBase.ReadString(stream);
            // As elsewhere, a type name that does not yield a QueryProperty makes the as cast
            // null, and the next line then throws.
            this.Property = SerializeBase.CreateInstance(propertyTypeName) as QueryProperty;
            this.Property.Deserialize(stream);

            var hasValue = Dorsavo.Serializers.StoreBase.ReadBool(stream);
            if (hasValue)
            {
                var valueTypeName = Dorsavo.Serializers.StoreBase.ReadString(stream);
                this.Value = SerializeBase.CreateInstance(valueTypeName) as QueryProperty;
                this.Value.Deserialize(stream);
            }

            // When a flag is false the matching property keeps its default of null, reproducing
            // whichever of Value or SubSelect was absent.
            var hasSubSelect = Dorsavo.Serializers.StoreBase.ReadBool(stream);
            if (hasSubSelect)
            {
                var subSelectTypeName = Dorsavo.Serializers.StoreBase.ReadString(stream);
                this.SubSelect = SerializeBase.CreateInstance(subSelectTypeName) as QueryNode;
                this.SubSelect.Deserialize(stream);
            }
        }
    }
}
