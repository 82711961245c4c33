/*
 * Models a SQL-style CASE function as a FormulaQueryProperty with an optional input property, at
 * least one WHEN/THEN item and an optional ELSE. With an input property each item's When is a
 * value compared to it; without one each When is a condition. Serialization writes the base
 * formula fields first. It then writes each optional part behind a bool flag and each child behind
 * its runtime type name, and Deserialize reads the same sequence back.
 */
namespace Dorsavo.Query
{
    using System;
    using System.Collections.ObjectModel;
    using System.IO;
    using Dorsavo.Serializers;

    /// <summary>
    /// CASE 表达式：简单形式（输入属性与各项的 WHEN 值比较）或搜索形式（各项自带条件）。
    /// </summary>
    public sealed class CaseFormulaQueryProperty : FormulaQueryProperty
    {
        internal CaseFormulaQueryProperty() { }

        /// <summary>
        /// 初始化简单 CASE 表达式。
        /// </summary>
        /// <param name="name">函数名称。</param>
        /// <param name="alias">别名。</param>
        /// <param name="property">与各项比较的输入属性。</param>
        /// <param name="caseItems">WHEN ... THEN ... 项。</param>
        /// <param name="elseExpression">ELSE 表达式，为空时不生成 ELSE。</param>
        public CaseFormulaQueryProperty(string name, string alias, QueryProperty property, CaseItem[] caseItems, ExpressionBase elseExpression)
            : base(name, alias)
        {
            // Both a null and an empty item array raise ArgumentNullException, so a CASE built
            // here always has at least one WHEN.
            if (caseItems == null || caseItems.Length == 0)
            {
                throw new ArgumentNullException("caseItems");
            }
            // Not validated: passing null selects the searched form, which is what the
            // four-argument constructor does.
            this.InputProperty = property;
            // ReadOnlyCollection wraps the given array rather than copying it, so later writes to
            // the caller's array show through.
            this.CaseItems = new ReadOnlyCollection<CaseItem>(caseItems);
            this.ElseExpression = elseExpression;
        }

        /// <summary>
        /// 初始化搜索 CASE 表达式。
        /// </summary>
        public CaseFormulaQueryProperty(string name, string alias, CaseItem[] caseItems, ExpressionBase elseExpression)
            : this(name, alias, null, caseItems, elseExpression) { }

        /// <summary>
        /// 获取简单 CASE 的输入属性；搜索 CASE 时为空。
        /// </summary>
        public QueryProperty InputProperty { get; private set; }

        /// <summary>
        /// 获取 WHEN ... THEN ... 项。
        /// </summary>
        public ReadOnlyCollection<CaseItem> CaseItems { get; private set; }

        /// <summary>
        /// 获取 ELSE 表达式。
        /// </summary>
        public ExpressionBase ElseExpression { get; private set; }

        /// <summary>
        /// For two items plus ELSE the stream holds: base fields, false (no input), 2, name and
        /// item, name and item, true, ELSE type name, ELSE.
        /// </summary>
        protected internal override void Serialize(Stream stream)
        {
            base.Serialize(stream);
            // The presence flag is written even when absent, so the reader always knows whether a
            // type name follows.
            bool hasInput = !QueryProperty.IsNull(this.InputProperty);
            StoreBase.WriteBool(stream, hasInput);
            if (hasInput)
            {
                StoreBase.WriteString(stream, this.InputProperty.GetType().FullName);
                this.InputProperty.Serialize(stream);
            }
            StoreBase.WriteInt(stream, this.CaseItems.Count);
            foreach (CaseItem item in this.CaseItems)
            {
                StoreBase.WriteString(stream, item.GetType().FullName);
                item.Serialize(stream);
            }
            StoreBase.WriteBool(stream, this.ElseExpression != null);
            if (this.ElseExpression != null)
            {
                StoreBase.WriteString(stream, this.ElseExpression.GetType().FullName);
                this.ElseExpression.Serialize(stream);
            }
        }

        protected internal override void Deserialize(Stream stream)
        {
            base.Deserialize(stream);
            // When the flag is false InputProperty is left unset, which is null on an instance
            // built by the internal constructor.
            if (StoreBase.ReadBool(stream))
            {
                this.InputProperty = (QueryProperty)SerializeBase.CreateInstance(StoreBase.ReadString(stream));
                this.InputProperty.Deserialize(stream);
            }
            int count = StoreBase.ReadInt(stream);
            // The count comes from the stream; the constructor's non-empty check is not repeated
            // here.
            CaseItem[] items = new CaseItem[count];
            for (int i = 0; i < count; i++)
            {
                items[i] = (CaseItem)SerializeBase.CreateInstance(StoreBase.ReadString(stream));
                items[i].Deserialize(stream);
            }
            this.CaseItems = new ReadOnlyCollection<CaseItem>(items);
            // Same flag convention as the input property: false means no ELSE and nothing more is
            // read.
            if (StoreBase.ReadBool(stream))
            {
                this.ElseExpression = (ExpressionBase)SerializeBase.CreateInstance(StoreBase.ReadString(stream));
                this.ElseExpression.Deserialize(stream);
            }
        }
    }
}
