/*
 * Builds the FROM step of a query chain. The node is linked to its preceding node and names either
 * a single entity (with optional alias and no-lock flag) or a nested query body with an alias. The
 * entity constructors all funnel into the four-argument overload, and the no-lock flag defaults to
 * true unless a bool is passed explicitly. Serialize writes the base Previous/Body data, then an
 * entity presence flag, the entity's type name and payload, then the alias. Deserialize reads them
 * back in that same order.
 */
using System;
using System.IO;

using Dorsavo.Serializers;

namespace Dorsavo.Query
{
    /// <summary>
    /// From 节点，表示With结构完成之后的查询，上一个逻辑上必须为Select节点，允许有联接等操作。
    /// </summary>
    public sealed class FromNode : QueryNode
    {
        internal FromNode() { }

        #region 构造函数
        /// <summary>
        /// Delegates with a null alias to the three-argument overload, which in turn passes true
        /// for no-lock, so From("T") yields entity T, no alias, no-lock on.
        /// </summary>
        internal FromNode(QueryNode preNode , string entityName) : this(preNode , entityName , null) {}

        internal FromNode(QueryNode preNode , string entityName , string alias) : this(preNode , entityName , alias , true) { }

        /// <summary>
        /// Passes a null alias together with the caller's no-lock choice; this and the
        /// four-argument overload are the only ways to turn no-lock off.
        /// </summary>
        internal FromNode(QueryNode preNode , string entityName , bool isNolock) : this(preNode , entityName , null , isNolock) { }

        internal FromNode(QueryNode preNode , string entityName , string alias , bool isNoLock) : base(preNode) 
        {
            if (preNode == null)
                throw new ArgumentNullException("preNode");

            if (string.IsNullOrEmpty("entityName"))
                throw new ArgumentNullException("entityName");

            // 2012.5.11 增加WITH(NOLOCK)的支持
            QueryEntity entity = new QueryEntity(entityName , alias , isNoLock);
            this.Entity = entity;
        }

        internal FromNode(QueryNode preNode , QueryEntity entity) : base(preNode) 
        {
            if (preNode == null) 
                throw new ArgumentNullException("preNode");

            if (entity == null)
                throw new ArgumentNullException("entity");

            this.Entity = entity; 
        }

        /// <summary>
        /// Sub-query form. Entity stays null, so Serialize writes false for the entity flag. If
        /// body is given, its Owner is pointed back at this node; a null body is accepted and only
        /// the alias is kept.
        /// </summary>
        internal FromNode(QueryNode preNode, QueryNode body , string alias) : base(preNode)
        {
            if (preNode == null)
                throw new ArgumentNullException("preNode");
            this.Body = body;
            if (body != null)
                body.Owner = this;
            this.Alias = alias;
        }
        #endregion

        #region 属性
        /// <summary>
        /// Get the select entity.
        /// </summary>
        public QueryEntity Entity { get; private set; }

        /// <summary>
        /// Get the query alias.
        /// </summary>
        /// <value>The alias.</value>
        public string Alias { get; private set; }
        #endregion

        #region 序列化和反序列化
        /// <summary>
        /// target  serialize
        /// </summary>
        /// <param name="stream">target store stream</param>
        protected internal override void Serialize(Stream stream)
        {
            base.Serialize(stream);

            // 2012.5.11 将对是否有Entity的判定添加进来
            StoreBase.WriteBool(stream, this.Entity != null);
            // Entity is null in the sub-query form, so the flag tells the reader whether a type
            // name and payload follow.
            if (this.Entity != null)
            {
                StoreBase.WriteString(stream, this.Entity.GetType().FullName);
                this.Entity.Serialize(stream);
            }

            StoreBase.WriteString(stream, Alias);
        }

        /// <summary>
        /// target deserialize
        /// </summary>
        /// <param name="stream">target read stream</param>
        protected internal override void Deserialize(Stream stream)
        {
            base.Deserialize(stream);

            // Owner is not part of what QueryNode.Serialize writes, so the body's link back to
            // this node has to be restored once base.Deserialize has rebuilt Body.
            if (Body != null)
                Body.Owner = this;
            if (StoreBase.ReadBool(stream))
            {
                string fullname;
                fullname = StoreBase.ReadString(stream);
                this.Entity = (QueryEntity)SerializeBase.CreateInstance(fullname);
                this.Entity.Deserialize(stream);
            }

            Alias = StoreBase.ReadString(stream);
        }
        #endregion
    }
}
