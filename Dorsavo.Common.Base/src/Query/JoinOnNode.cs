/*
 * Holds the ON condition that follows a JoinNode in a query chain, as any ExpressionBase.
 * Serialize writes the base chain data and then the condition's type name and payload. No presence
 * flag is used, which the constructor's null check allows. Deserialize reads them back in that
 * order.
 */
using System;
using System.IO;

using Dorsavo.Serializers;

namespace Dorsavo.Query
{
    /// <summary>
    /// Join On 节点，表示连接查询的连接列操作。
    /// </summary>
    public sealed class JoinOnNode : QueryNode 
    {
        internal JoinOnNode() { }

        #region 构造函数
        internal JoinOnNode(QueryNode pre , ExpressionBase condition ) : base(pre)
        {
            if (condition == null)
                throw new ArgumentNullException("condition");
            this.OnCondition = condition;
        }
        #endregion

        public ExpressionBase OnCondition { get; private set; }

        #region 序列化和反序列化
        /// <summary>
        /// target  serialize
        /// </summary>
        /// <param name="stream">target store stream</param>
        protected internal override void Serialize(Stream stream)
        {
            base.Serialize(stream);

            // No flag precedes the type name, so OnCondition must be non-null whenever this node
            // is serialized; the parameterless constructor leaves it null until Deserialize sets
            // it.
            StoreBase.WriteString(stream, OnCondition.GetType().FullName);
            OnCondition.Serialize(stream);
        }

        /// <summary>
        /// target deserialize
        /// </summary>
        /// <param name="stream">target read stream</param>
        protected internal override void Deserialize(Stream stream)
        {
            base.Deserialize(stream);

            string fullname;
            fullname = StoreBase.ReadString(stream);
            this.OnCondition = (ExpressionBase)SerializeBase.CreateInstance(fullname);
            this.OnCondition.Deserialize(stream);
        }
        #endregion
    }
}
