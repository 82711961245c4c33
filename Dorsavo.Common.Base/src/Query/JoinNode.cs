/*
 * Represents one JOIN step in a query chain: a join type plus either a named entity or a nested
 * query body with an alias. The entity form leaves Body and Alias null. The body form leaves
 * JoinEntity null and points the body's Owner at this node. Serialize writes the base data, then a
 * flagged entity, the join type as an int, and the alias. Deserialize reads them in the same order
 * and relinks the body's Owner.
 */
using System;
using System.IO;

using Dorsavo.Serializers;

namespace Dorsavo.Query
{
    /// <summary>
    /// Join 节点，联接操作节点，指定联接实体，联接类型和联接字段
    /// </summary>
    public sealed class JoinNode : QueryNode 
    {
        internal JoinNode() { }

        #region 构造函数

        /// <summary>
        /// Entity form. Alias stays null here because any alias travels inside the QueryEntity, as
        /// the extension overloads do.
        /// </summary>
        internal JoinNode(QueryNode pre, QueryEntity entity, JoinType type)
            : base(pre)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");
            this.JoinEntity = entity;
            this.JoinType = type;
        }

        /// <summary>
        /// Body form. A null body throws; the alias is kept on this node because there is no
        /// QueryEntity to carry it.
        /// </summary>
        internal JoinNode(QueryNode pre, QueryNode body, string alias, JoinType type)
            : base(pre)
        {
            if (body == null)
                throw new ArgumentNullException("body");
            this.Body = body;
            body.Owner = this;
            this.JoinType = type;
            this.Alias = alias;
        }
        #endregion

        /// <summary>
        /// Join连接的实体
        /// </summary>
        public QueryEntity JoinEntity { get; private set; }

        /// <summary>
        /// Join的连接类型
        /// </summary>
        public JoinType JoinType { get; private set; }


        /// <summary>
        /// 别名
        /// </summary>
        public string Alias { get;private set; }

        #region 序列化和反序列化
        /// <summary>
        /// target  serialize
        /// </summary>
        /// <param name="stream">target store stream</param>
        protected internal override void Serialize(Stream stream)
        {
            base.Serialize(stream);

            StoreBase.WriteBool(stream, this.JoinEntity != null);
            if (JoinEntity != null) 
            {
                StoreBase.WriteString(stream, JoinEntity.GetType().FullName);
                JoinEntity.Serialize(stream);
            }
            // The join type is stored as its underlying int and cast back on read, so the enum's
            // numeric values must stay stable for stored streams to round-trip.
            StoreBase.WriteInt(stream, (int)JoinType);
            StoreBase.WriteString(stream, Alias);
        }

        /// <summary>
        /// target deserialize
        /// </summary>
        /// <param name="stream">target read stream</param>
        protected internal override void Deserialize(Stream stream)
        {
            base.Deserialize(stream);

            // Owner is not serialized, so it is reattached after base.Deserialize restores Body.
            if (Body != null)
                Body.Owner = this;

            if (StoreBase.ReadBool(stream)) 
            {
                string fullname;
                fullname = StoreBase.ReadString(stream);
                this.JoinEntity = (QueryEntity)SerializeBase.CreateInstance(fullname);
                this.JoinEntity.Deserialize(stream);
            }
            this.JoinType = (JoinType)StoreBase.ReadInt(stream);

            Alias = StoreBase.ReadString(stream);
        }
        #endregion
    }

}
