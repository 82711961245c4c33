/*
 * Describes a named function call in a query, such as an aggregate or a scalar function, with an
 * alias, a DISTINCT flag and an ordered argument list. It is the base for the CASE and CAST forms,
 * which call this Serialize and Deserialize first and append their own fields after these.
 * Arguments and individual arguments may be absent. Each absence is encoded with a bool flag so
 * that null is read back as null.
 */
namespace Dorsavo.Query
{
    using System;
    using System.Collections.ObjectModel;
    using System.IO;
    using Dorsavo.Serializers;

    /// <summary>
    /// 函数（公式）查询属性，例如 SUM、COUNT、ISNULL、SUBSTRING。
    /// </summary>
    public class FormulaQueryProperty : QueryProperty
    {
        /// <summary>
        /// Lets deserialization create an instance before Deserialize assigns the fields.
        /// </summary>
        internal FormulaQueryProperty() { }

        /// <summary>
        /// 初始化无参数函数的新实例。
        /// </summary>
        /// <param name="name">函数名称。</param>
        /// <param name="alias">别名。</param>
        public FormulaQueryProperty(string name, string alias) : this(name, alias, false) { }

        /// <summary>
        /// 初始化 <see cref="FormulaQueryProperty"/> 的新实例。
        /// </summary>
        /// <param name="name">函数名称。</param>
        /// <param name="alias">别名。</param>
        /// <param name="distinct">是否对参数去重（聚集函数的 DISTINCT）。</param>
        /// <param name="arguments">函数参数，按顺序。</param>
        public FormulaQueryProperty(string name, string alias, bool distinct, params ExpressionBase[] arguments)
        {
            // An empty name is also reported as ArgumentNullException.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }
            this.Name = name;
            this.Alias = alias;
            this.IsDistinct = distinct;
            // A null list leaves Arguments null; Serialize records that with a flag.
            if (arguments != null)
            {
                // The two-argument constructor passes no params values, so it gets an empty,
                // non-null array here. Arguments is null only when a caller passes a null array
                // explicitly.
                this.Arguments = new ReadOnlyCollection<ExpressionBase>(arguments);
            }
        }

        /// <summary>
        /// 获取函数名称。
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// 获取是否对参数去重。
        /// </summary>
        public bool IsDistinct { get; private set; }

        /// <summary>
        /// 获取函数参数。
        /// </summary>
        public ReadOnlyCollection<ExpressionBase> Arguments { get; private set; }

        /// <summary>
        /// Layout: base fields, name, distinct flag, has-arguments flag, then count and one entry
        /// per argument.
        /// </summary>
        protected internal override void Serialize(Stream stream)
        {
            base.Serialize(stream);
            StoreBase.WriteString(stream, this.Name);
            StoreBase.WriteBool(stream, this.IsDistinct);
            // Keeps "no argument list" apart from "empty argument list": the latter writes true
            // followed by count 0.
            StoreBase.WriteBool(stream, this.Arguments != null);
            if (this.Arguments != null)
            {
                // Example SUM(DISTINCT x): "SUM", true, true, 1, true, type name of x, x.
                StoreBase.WriteInt(stream, this.Arguments.Count);
                foreach (ExpressionBase item in this.Arguments)
                {
                    // An argument may be null (for example a SUBSTRING source left empty).
                    StoreBase.WriteBool(stream, item != null);
                    if (item != null)
                    {
                        StoreBase.WriteString(stream, item.GetType().FullName);
                        item.Serialize(stream);
                    }
                }
            }
        }

        protected internal override void Deserialize(Stream stream)
        {
            base.Deserialize(stream);
            this.Name = StoreBase.ReadString(stream);
            this.IsDistinct = StoreBase.ReadBool(stream);
            if (StoreBase.ReadBool(stream))
            {
                int count = StoreBase.ReadInt(stream);
                ExpressionBase[] items = new ExpressionBase[count];
                for (int i = 0; i < count; i++)
                {
                    // A false flag leaves that array slot null, so argument positions after a
                    // missing one keep their index.
                    if (StoreBase.ReadBool(stream))
                    {
                        items[i] = (ExpressionBase)SerializeBase.CreateInstance(StoreBase.ReadString(stream));
                        items[i].Deserialize(stream);
                    }
                }
                this.Arguments = new ReadOnlyCollection<ExpressionBase>(items);
            }
        }
    }
}
