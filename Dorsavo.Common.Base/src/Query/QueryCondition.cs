/*
 * Models one comparison in a query: a left-hand property, a CompareOperator, and either one
 * right-hand expression, a list of values, or neither. The three constructors decide which of
 * those is filled, and the & and | operators join conditions into QueryConditionGroup instances.
 * Serialize writes each nested expression as its type's full name followed by its own data.
 * Deserialize rebuilds each one by creating an instance from that name and letting it read its
 * data, so both methods must keep the same order.
 */
namespace Dorsavo.Query
{
    using System;
    using System.IO;
    using Dorsavo.Serializers;

    /// <summary>
    /// 查询条件：属性与右侧表达式（常量、属性、参数或子查询）或值列表的比较。
    /// </summary>
    public class QueryCondition : ExpressionBase
    {
        /// <summary>
        /// Used before Deserialize: all four properties stay empty until it fills them.
        /// </summary>
        internal QueryCondition() { }

        /// <summary>
        /// 初始化 IS NULL / IS NOT NULL 条件。
        /// </summary>
        public QueryCondition(QueryProperty property, CompareOperator oper)
        {
            if (QueryProperty.IsNull(property))
            {
                throw new ArgumentNullException("property");
            }
            this.Property = property;
            // Right and Values are both left null here, so Serialize writes false for both flags.
            this.Operator = oper;
        }

        /// <summary>
        /// 初始化比较条件，右侧可以是子查询。
        /// </summary>
        public QueryCondition(QueryProperty property, ExpressionBase right, CompareOperator oper)
        {
            if (QueryProperty.IsNull(property))
            {
                throw new ArgumentNullException("property");
            }
            if (right == null)
            {
                throw new ArgumentNullException("right");
            }
            this.Property = property;
            this.Right = right;
            this.Operator = oper;
        }

        /// <summary>
        /// 初始化 IN / NOT IN 列表条件或 BETWEEN / NOT BETWEEN 条件（起止两个值）。
        /// </summary>
        public QueryCondition(QueryProperty property, ExpressionBase[] values, CompareOperator oper)
        {
            if (QueryProperty.IsNull(property))
            {
                throw new ArgumentNullException("property");
            }
            // Both a null and an empty array are rejected with ArgumentNullException; the items
            // themselves are not checked.
            if (values == null || values.Length == 0)
            {
                throw new ArgumentNullException("values");
            }
            this.Property = property;
            // The array reference is stored as passed, so later changes the caller makes to its
            // elements show through Values.
            this.Values = values;
            this.Operator = oper;
        }

        /// <summary>
        /// 获取条件左侧的属性。
        /// </summary>
        public QueryProperty Property { get; private set; }

        /// <summary>
        /// 获取比较运算符。
        /// </summary>
        public CompareOperator Operator { get; private set; }

        /// <summary>
        /// 获取条件右侧的表达式；IS NULL 与列表条件时为空。
        /// </summary>
        public ExpressionBase Right { get; private set; }

        /// <summary>
        /// 获取 IN 列表的值或 BETWEEN 的起止值；其余条件时为空。
        /// </summary>
        public ExpressionBase[] Values { get; private set; }

        /// <summary>
        /// 和运算
        /// </summary>
        public static QueryConditionGroup operator &(QueryCondition left, ExpressionBase right)
        {
            // C# applies & before |, so in a & b | c the & is applied first; the right side can be
            // any ExpressionBase.
            return new QueryConditionGroup(left, right, LogicalOperator.And);
        }

        /// <summary>
        /// 或运算
        /// </summary>
        public static QueryConditionGroup operator |(QueryCondition left, ExpressionBase right)
        {
            return new QueryConditionGroup(left, right, LogicalOperator.Or);
        }

        protected internal override void Serialize(Stream stream)
        {
            // Property, operator, then the right side and the value list, each behind a flag;
            // Deserialize reads in the same order.
            StoreBase.WriteString(stream, this.Property.GetType().FullName);
            this.Property.Serialize(stream);
            // The operator is stored as its int value, so renumbering CompareOperator members
            // breaks data already written.
            StoreBase.WriteInt(stream, (int)this.Operator);

            StoreBase.WriteBool(stream, this.Right != null);
            if (this.Right != null)
            {
                StoreBase.WriteString(stream, this.Right.GetType().FullName);
                this.Right.Serialize(stream);
            }

            StoreBase.WriteBool(stream, this.Values != null);
            if (this.Values != null)
            {
                // Example: an IN over three values writes true, the count 3, then three
                // name-and-data pairs.
                StoreBase.WriteInt(stream, this.Values.Length);
                foreach (ExpressionBase item in this.Values)
                {
                    StoreBase.WriteString(stream, item.GetType().FullName);
                    item.Serialize(stream);
                }
            }
        }

        protected internal override void Deserialize(Stream stream)
        {
            this.Property = (QueryProperty)SerializeBase.CreateInstance(StoreBase.ReadString(stream));
            this.Property.Deserialize(stream);
            this.Operator = (CompareOperator)StoreBase.ReadInt(stream);

            if (StoreBase.ReadBool(stream))
            {
                this.Right = (ExpressionBase)SerializeBase.CreateInstance(StoreBase.ReadString(stream));
                this.Right.Deserialize(stream);
            }

            if (StoreBase.ReadBool(stream))
            {
                // The count read here sizes the array; a count of zero yields an empty array
                // rather than null.
                int count = StoreBase.ReadInt(stream);
                ExpressionBase[] values = new ExpressionBase[count];
                for (int i = 0; i < count; i++)
                {
                    values[i] = (ExpressionBase)SerializeBase.CreateInstance(StoreBase.ReadString(stream));
                    values[i].Deserialize(stream);
                }
                this.Values = values;
            }
        }
    }
}
