namespace Dorsavo.Query
{
    using System;
    using System.IO;
    using Dorsavo.Serializers;

    /// <summary>
    /// 独立条件：把一个自身即为条件的表达式（例如全文检索）包装为查询条件，
    /// 以便用于 WHERE / HAVING 及条件组中。
    /// </summary>
    public sealed class StandaloneCondition : QueryCondition
    {
        /// <summary>
        /// Parameterless constructor for deserialization.
        /// </summary>
        internal StandaloneCondition() { }

        /// <summary>
        /// 初始化 <see cref="StandaloneCondition"/> 的新实例。
        /// </summary>
        /// <param name="expression">作为条件的表达式。</param>
        public StandaloneCondition(ExpressionBase expression)
        {
            if (expression == null)
            {
                throw new ArgumentNullException("expression");
            }
            this.Expression = expression;
        }

        /// <summary>
        /// 获取作为条件的表达式。
        /// </summary>
        public ExpressionBase Expression { get; private set; }

        protected internal override void Serialize(Stream stream)
        {
            // Only the wrapped expression is stored; the comparison parts of the base stay empty.
            StoreBase.WriteString(stream, this.Expression.GetType().FullName);
            this.Expression.Serialize(stream);
        }

        protected internal override void Deserialize(Stream stream)
        {
            this.Expression = (ExpressionBase)SerializeBase.CreateInstance(StoreBase.ReadString(stream));
            this.Expression.Deserialize(stream);
        }
    }
}
