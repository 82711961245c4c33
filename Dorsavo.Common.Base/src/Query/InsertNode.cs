/*
 * Models an INSERT as the head of a query chain, passing null as its previous node. It holds a
 * target entity plus a column list, a source select query, or both. InsertValuesNode follows an
 * InsertNode and carries the values to insert as a read-only collection. InsertNode serializes the
 * target entity unconditionally, then a flagged select query, then a flagged, counted property
 * list. InsertValuesNode writes a count followed by each value's type name and payload. Each
 * Deserialize mirrors its write order exactly.
 */
using System;
using System.IO;

using Dorsavo.Serializers;

namespace Dorsavo.Query
{
    public sealed class InsertNode : QueryNode
    {
        internal InsertNode() { }

        #region 构造函数
        /// <summary>
        /// Column-list form. SelectQuery stays null, and a null or empty column array throws
        /// ArgumentNullException.
        /// </summary>
        internal InsertNode(QueryEntity entity, params QueryProperty[] properties) : base(null) 
        {
            if (entity == null)
                throw new ArgumentNullException("entity");
            if (properties == null || properties.Length == 0)
                throw new ArgumentNullException("properties");
            this.Into = entity;
            this.Properties = properties;   
        }

        /// <summary>
        /// Insert-from-select form with no column list. Properties stays null, so Serialize writes
        /// false for the properties flag.
        /// </summary>
        internal InsertNode(QueryEntity entity, QueryNode select) : base(null)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");
            if (select == null)
                throw new ArgumentNullException("select");
            this.Into = entity;
            this.SelectQuery = select;
        }

        /// <summary>
        /// Combined form that requires all three: the target entity, a select query and at least
        /// one column.
        /// </summary>
        internal InsertNode(QueryEntity entity , QueryNode select , params QueryProperty[] properties) : base(null) 
        {
            if (entity == null)
                throw new ArgumentNullException("entity");
            if (select == null)
                throw new ArgumentNullException("select");
            if (properties == null || properties.Length == 0)
                throw new ArgumentNullException("properties");
            this.Into = entity;
            this.SelectQuery = select;
            this.Properties = properties;
        }
        #endregion

        public QueryEntity Into { get; private set; } 

        public QueryNode SelectQuery { get; private set; }

        public QueryProperty[] Properties { get; private set; }

        #region 序列化和反序列化
        /// <summary>
        /// target  serialize
        /// </summary>
        /// <param name="stream">target store stream</param>
        protected internal override void Serialize(Stream stream)
        {
            base.Serialize(stream);

            // Into is written without a presence flag, so a node being serialized must have come
            // from one of the constructors that set it, or from Deserialize.
            StoreBase.WriteString(stream, Into.GetType().FullName);
            Into.Serialize(stream);

            StoreBase.WriteBool(stream, this.SelectQuery != null);
            if (SelectQuery != null)
            {
                StoreBase.WriteString(stream, SelectQuery.GetType().FullName);
                SelectQuery.Serialize(stream);
            }

            // The flag separates a null list (select-only form) from a present one; a present list
            // is prefixed with its length, e.g. three columns write true, 3, then three
            // type-name/payload pairs.
            StoreBase.WriteBool(stream, this.Properties != null);
            if (Properties != null)
            {
                StoreBase.WriteInt(stream, Properties.Length);
                foreach (QueryProperty item in Properties)
                {
                    StoreBase.WriteString(stream, item.GetType().FullName);
                    item.Serialize(stream);
                }
            }
        }

        /// <summary>
        /// target deserialize
        /// </summary>
        /// <param name="stream">target read stream</param>
        protected internal override void Deserialize(Stream stream)
        {
            base.Deserialize(stream);

            // fullname is reused for the entity, the select query and each property, since every
            // read overwrites it before use.
            string fullname;
            fullname = StoreBase.ReadString(stream);
            this.Into = (QueryEntity)SerializeBase.CreateInstance(fullname);
            this.Into.Deserialize(stream);

            if (StoreBase.ReadBool(stream))
            {
                fullname = StoreBase.ReadString(stream);
                SelectQuery = (QueryNode)SerializeBase.CreateInstance(fullname);
                SelectQuery.Deserialize(stream);
            }

            if (StoreBase.ReadBool(stream))
            {
                int cnt = StoreBase.ReadInt(stream);
                Properties = new QueryProperty[cnt];
                for (int i = 0; i < cnt; i++)
                {
                    fullname = StoreBase.ReadString(stream);
                    Properties[i] = (QueryProperty)SerializeBase.CreateInstance(fullname);
                    Properties[i].Deserialize(stream);
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Holds the values for a preceding InsertNode, exposed through Values.
    /// </summary>
    public sealed class InsertValuesNode : QueryNode 
    {
        internal InsertValuesNode(){}

        /// <summary>
        /// ReadOnlyCollection wraps the given array rather than copying it, so later changes to
        /// that array show through Values. A null array makes the ReadOnlyCollection constructor
        /// throw ArgumentNullException.
        /// </summary>
        internal InsertValuesNode(InsertNode pre, params QueryProperty[] values) : base(pre) 
        {
            this.Values = new System.Collections.ObjectModel.ReadOnlyCollection<QueryProperty>(values);
        }

        public System.Collections.ObjectModel.ReadOnlyCollection<QueryProperty> Values { get; private set; }

        #region 序列化和反序列化
        /// <summary>
        /// target  serialize
        /// </summary>
        /// <param name="stream">target store stream</param>
        protected internal override void Serialize(Stream stream)
        {
            base.Serialize(stream);

            StoreBase.WriteInt(stream, Values.Count);
            foreach (QueryProperty item in Values)
            {
                StoreBase.WriteString(stream, item.GetType().FullName);
                item.Serialize(stream);
            }
        }

        /// <summary>
        /// target deserialize
        /// </summary>
        /// <param name="stream">target read stream</param>
        protected internal override void Deserialize(Stream stream)
        {
            base.Deserialize(stream);

            // The count written from Values.Count sizes a fresh array, which is filled in stream
            // order and then wrapped.
            int count =StoreBase.ReadInt(stream);
            QueryProperty[] items = new QueryProperty[count];
            for (int i = 0; i < count; i++)
            {
                string fullname;
                fullname = StoreBase.ReadString(stream);
                items[i] = (QueryProperty)SerializeBase.CreateInstance(fullname);
                items[i].Deserialize(stream);
            }
            Values = new System.Collections.ObjectModel.ReadOnlyCollection<QueryProperty>(items);
        }
        #endregion
    }

}
