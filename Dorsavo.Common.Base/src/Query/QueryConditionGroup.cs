/*
 * Joins two expressions with a logical operator into one node of a binary condition tree, and
 * writes that tree to a stream or reads it back. The & and | operators wrap an existing group as
 * the left child of a new group rather than changing it, so chains nest to the left. Each child is
 * written as its full type name followed by its own data. Deserialize reads the name first,
 * creates the matching instance and then lets it fill itself. The Logic value comes last, stored
 * as an int.
 */
namespace Dorsavo.Query
{
    using System;
    using System.IO;

    /// <summary>
    /// 查询条件组。
    /// </summary>
    public sealed class QueryConditionGroup : ExpressionBase
    {
        /// <summary>
        /// Leaves Left and Right null until Deserialize assigns them; the public constructor is the
        /// one that enforces non-null children.
        /// </summary>
        internal QueryConditionGroup() { }

        /// <summary>
        /// 初始化 <see cref="QueryConditionGroup"/> 的新实例。
        /// </summary>
        /// <param name="left">条件组左边的条件。</param>
        /// <param name="right">条件组右边的条件。</param>
        /// <param name="logic">条件组左右条件之间的逻辑操作符。</param>
        public QueryConditionGroup(ExpressionBase left, ExpressionBase right, LogicalOperator logic)
        {
            if (left == null)
            {
                throw new ArgumentNullException("left");
            }
            if (right == null)
            {
                throw new ArgumentNullException("right");
            }

            this.Left = left;
            this.Right = right;
            this.Logic = logic;
        }

        /// <summary>
        /// 和运算
        /// </summary>
        public static QueryConditionGroup operator &(QueryConditionGroup left, ExpressionBase right)
        {
            if (left == null)
            {
                throw new ArgumentNullException("left");
            }
            if (right == null)
            {
                throw new ArgumentNullException("right");
            }

            // The left group becomes a child, so (g & x) & y yields group(group(g, x), y), and g
            // itself is left unchanged.
            return new QueryConditionGroup(left, right, LogicalOperator.And);
        }

        /// <summary>
        /// 或运算
        /// </summary>
        public static QueryConditionGroup operator |(QueryConditionGroup left, ExpressionBase right)
        {
            if (left == null)
            {
                throw new ArgumentNullException("left");
            }
            if (right == null)
            {
                throw new ArgumentNullException("right");
            }

            return new QueryConditionGroup(left, right, LogicalOperator.Or);
        }

        /// <summary>
        /// 获取条件组左边的条件。
        /// </summary>
        public ExpressionBase Left
        {
            get;
            private set;
        }

        /// <summary>
        /// 获取条件组右边的条件。
        /// </summary>
        public ExpressionBase Right
        {
            get;
            private set;
        }

        /// <summary>
        /// 获取条件组左右条件之间的逻辑操作符。
        /// </summary>
        public LogicalOperator Logic
        {
            get;
            private set;
        }

        protected internal override void Serialize(Stream stream)
        {
            // The type name must come before the child's data, because Deserialize needs it to
            // pick which subclass to instantiate; the write order here must match the read order
            // below.
            Dorsavo.Serializers.StoreBase.WriteString(stream, Left.GetType().FullName);
            Left.Serialize(stream);
            Dorsavo.Serializers.StoreBase.WriteString(stream, Right.GetType().FullName);
            Right.Serialize(stream);
            // The enum is stored as its integer value, so renumbering LogicalOperator changes how
            // existing serialized data is read.
            Dorsavo.Serializers.StoreBase.WriteInt(stream, (int)this.Logic);
        }

        protected internal override void Deserialize(Stream stream)
        {
            var ltypeName = Dorsavo.Serializers.StoreBase.ReadString(stream);
            // If the created object is not an ExpressionBase, the as cast gives null and the
            // Deserialize call on the next line throws NullReferenceException.
            Left = SerializeBase.CreateInstance(ltypeName) as ExpressionBase;
            Left.Deserialize(stream);
            var rtypeName = Dorsavo.Serializers.StoreBase.ReadString(stream);
            Right = SerializeBase.CreateInstance(rtypeName) as ExpressionBase;
            Right.Deserialize(stream);
            Logic = (LogicalOperator)Dorsavo.Serializers.StoreBase.ReadInt(stream);
        }
    }
}
