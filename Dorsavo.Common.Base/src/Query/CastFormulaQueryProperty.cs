/*
 * Represents a CAST of one query property to a target database type as a FormulaQueryProperty. The
 * target type, length and scale travel as a DbTypeQueryProperty node. Both children are required
 * at construction. They are serialized after the base formula fields in a fixed order, target
 * first, each preceded by its type name.
 */
namespace Dorsavo.Query
{
    using System;
    using System.IO;
    using Dorsavo.Serializers;

    /// <summary>
    /// 类型转换函数（CAST(源 AS 目标类型)）。
    /// </summary>
    public sealed class CastFormulaQueryProperty : FormulaQueryProperty
    {
        /// <summary>
        /// Lets SerializeBase.CreateInstance create an empty instance that Deserialize then fills.
        /// </summary>
        internal CastFormulaQueryProperty() { }

        /// <summary>
        /// 初始化 <see cref="CastFormulaQueryProperty"/> 的新实例。
        /// </summary>
        /// <param name="name">函数名称。</param>
        /// <param name="alias">别名。</param>
        /// <param name="targetType">目标类型、长度及小数位数。</param>
        /// <param name="sourceProperty">要转换的属性。</param>
        public CastFormulaQueryProperty(string name, string alias, DbTypeQueryProperty targetType, QueryProperty sourceProperty)
            : base(name, alias)
        {
            // IsNull checks both the target and the source; either failing throws before any
            // property is set.
            if (QueryProperty.IsNull(targetType))
            {
                throw new ArgumentNullException("targetType");
            }
            if (QueryProperty.IsNull(sourceProperty))
            {
                throw new ArgumentNullException("sourceProperty");
            }
            this.TargetType = targetType;
            this.SourceProperty = sourceProperty;
        }

        /// <summary>
        /// 获取目标类型。
        /// </summary>
        public DbTypeQueryProperty TargetType { get; private set; }

        /// <summary>
        /// 获取要转换的属性。
        /// </summary>
        public QueryProperty SourceProperty { get; private set; }

        /// <summary>
        /// Order is base fields, target type name and target, source type name and source;
        /// Deserialize relies on that order.
        /// </summary>
        protected internal override void Serialize(Stream stream)
        {
            base.Serialize(stream);
            StoreBase.WriteString(stream, this.TargetType.GetType().FullName);
            this.TargetType.Serialize(stream);
            StoreBase.WriteString(stream, this.SourceProperty.GetType().FullName);
            this.SourceProperty.Serialize(stream);
        }

        protected internal override void Deserialize(Stream stream)
        {
            base.Deserialize(stream);
            // The explicit cast throws InvalidCastException if the stream names a type that is not
            // a DbTypeQueryProperty.
            this.TargetType = (DbTypeQueryProperty)SerializeBase.CreateInstance(StoreBase.ReadString(stream));
            this.TargetType.Deserialize(stream);
            this.SourceProperty = (QueryProperty)SerializeBase.CreateInstance(StoreBase.ReadString(stream));
            this.SourceProperty.Deserialize(stream);
        }
    }
}
