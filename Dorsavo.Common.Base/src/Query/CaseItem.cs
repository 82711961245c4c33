namespace Dorsavo.Query
{
    using System;
    using System.IO;
    using Dorsavo.Serializers;

    /// <summary>
    /// CASE 表达式的一项：WHEN 表达式 THEN 表达式。
    /// </summary>
    public sealed class CaseItem : SerializeBase
    {
        /// <summary>
        /// Parameterless constructor for deserialization.
        /// </summary>
        internal CaseItem() { }

        /// <summary>
        /// 初始化 <see cref="CaseItem"/> 的新实例。
        /// </summary>
        /// <param name="whenExpression">WHEN 表达式：简单 CASE 时为比较值，搜索 CASE 时为条件。</param>
        /// <param name="thenExpression">THEN 表达式。</param>
        public CaseItem(ExpressionBase whenExpression, ExpressionBase thenExpression)
        {
            if (whenExpression == null)
            {
                throw new ArgumentNullException("whenExpression");
            }
            if (thenExpression == null)
            {
                throw new ArgumentNullException("thenExpression");
            }
            this.When = whenExpression;
            this.Then = thenExpression;
        }

        /// <summary>
        /// 初始化 <see cref="CaseItem"/> 的新实例，WHEN 为常量值。
        /// </summary>
        public CaseItem(object whenValue, ExpressionBase thenExpression)
            : this(QueryProperty.GetQueryProperty(whenValue), thenExpression) { }

        /// <summary>
        /// 初始化 <see cref="CaseItem"/> 的新实例，THEN 为常量值。
        /// </summary>
        public CaseItem(ExpressionBase whenExpression, object thenValue)
            : this(whenExpression, QueryProperty.GetQueryProperty(thenValue)) { }

        /// <summary>
        /// 获取 WHEN 表达式。
        /// </summary>
        public ExpressionBase When { get; private set; }

        /// <summary>
        /// 获取 THEN 表达式。
        /// </summary>
        public ExpressionBase Then { get; private set; }

        protected internal override void Serialize(Stream stream)
        {
            StoreBase.WriteString(stream, this.When.GetType().FullName);
            this.When.Serialize(stream);
            StoreBase.WriteString(stream, this.Then.GetType().FullName);
            this.Then.Serialize(stream);
        }

        protected internal override void Deserialize(Stream stream)
        {
            this.When = (ExpressionBase)SerializeBase.CreateInstance(StoreBase.ReadString(stream));
            this.When.Deserialize(stream);
            this.Then = (ExpressionBase)SerializeBase.CreateInstance(StoreBase.ReadString(stream));
            this.Then.Deserialize(stream);
        }
    }
}
