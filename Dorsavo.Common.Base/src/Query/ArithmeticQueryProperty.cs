/*
 * Represents a binary arithmetic node, left operand, operator and right operand, inside a query
 * expression tree, with an optional alias. Both operands are QueryProperty nodes, so another
 * ArithmeticQueryProperty as an operand expresses a nested sub-expression such as (a + b) * c.
 * Serialize and Deserialize walk that tree recursively. Each child is written with its runtime
 * type name so the reader can recreate the right subclass.
 */
namespace Dorsavo.Query
{
    using System;
    using System.IO;
    using Dorsavo.Serializers;

    /// <summary>
    /// 算术运算查询属性（左 运算符 右）。
    /// </summary>
    public sealed class ArithmeticQueryProperty : QueryProperty
    {
        /// <summary>
        /// Used by deserialization: SerializeBase.CreateInstance builds the empty object, then
        /// Deserialize fills it.
        /// </summary>
        internal ArithmeticQueryProperty() { }

        /// <summary>
        /// 初始化 <see cref="ArithmeticQueryProperty"/> 的新实例。
        /// </summary>
        public ArithmeticQueryProperty(QueryProperty left, QueryProperty right, ArithmeticOperators oper)
            : this(left, right, oper, null) { }

        /// <summary>
        /// 初始化 <see cref="ArithmeticQueryProperty"/> 的新实例。
        /// </summary>
        /// <param name="left">左边的查询属性。</param>
        /// <param name="right">右边的查询属性。</param>
        /// <param name="oper">算术运算符。</param>
        /// <param name="alias">别名。</param>
        public ArithmeticQueryProperty(QueryProperty left, QueryProperty right, ArithmeticOperators oper, string alias)
        {
            // IsNull is used rather than a plain null test, so whatever QueryProperty treats as
            // null is rejected for either operand.
            if (QueryProperty.IsNull(left))
            {
                throw new ArgumentNullException("left");
            }
            if (QueryProperty.IsNull(right))
            {
                throw new ArgumentNullException("right");
            }
            this.Left = left;
            this.Right = right;
            this.Operator = oper;
            this.Alias = alias;
        }

        /// <summary>
        /// 获取左边的查询属性。
        /// </summary>
        public QueryProperty Left { get; private set; }

        /// <summary>
        /// 获取右边的查询属性。
        /// </summary>
        public QueryProperty Right { get; private set; }

        /// <summary>
        /// 获取算术运算符。
        /// </summary>
        public ArithmeticOperators Operator { get; private set; }

        /// <summary>
        /// Stream layout: base fields, left type name, left, right type name, right, operator as
        /// int. Deserialize must read in exactly this order.
        /// </summary>
        protected internal override void Serialize(Stream stream)
        {
            base.Serialize(stream);
            StoreBase.WriteString(stream, this.Left.GetType().FullName);
            this.Left.Serialize(stream);
            StoreBase.WriteString(stream, this.Right.GetType().FullName);
            this.Right.Serialize(stream);
            // Stored as the enum's int value, so renumbering ArithmeticOperators would change the
            // meaning of streams already written.
            StoreBase.WriteInt(stream, (int)this.Operator);
        }

        protected internal override void Deserialize(Stream stream)
        {
            base.Deserialize(stream);
            // The type name read here is the one Serialize wrote, so CreateInstance recreates the
            // same subclass and its own Deserialize consumes the nested fields.
            this.Left = (QueryProperty)SerializeBase.CreateInstance(StoreBase.ReadString(stream));
            this.Left.Deserialize(stream);
            this.Right = (QueryProperty)SerializeBase.CreateInstance(StoreBase.ReadString(stream));
            this.Right.Deserialize(stream);
            this.Operator = (ArithmeticOperators)StoreBase.ReadInt(stream);
        }
    }
}
