/*
 * Named column reference with an optional alias, which has value equality: two instances are equal
 * when their exact runtime type, Name and Alias all match, and GetHashCode stays consistent with
 * that. DisplayName mirrors Name and ignores assignments. The serialized form is the base Alias
 * followed by Name.
 */
namespace Dorsavo.Query
{
    using System;
    using System.Diagnostics;
    using System.IO;

    /// <summary>
    /// 简单数据库查询属性。
    /// </summary>
    [DebuggerDisplay("Name={Name}, Alias={Alias}")]
    public class SimpleQueryProperty :
         QueryProperty,
        Dorsavo.Common.INamedObject
    {
        /// <summary>
        /// Name stays null until Deserialize runs, so hashing such an instance would throw.
        /// </summary>
        internal SimpleQueryProperty() { }

        /// <summary>
        /// 初始化 <see cref="SimpleQueryProperty"/> 的新实例。
        /// </summary>
        public SimpleQueryProperty(string name) : this(name, null) { }

        /// <summary>
        /// 初始化 <see cref="SimpleQueryProperty"/> 的新实例。
        /// </summary>
        /// <param name="name">属性名称。</param>
        /// <param name="alias">属性别名。</param>
        public SimpleQueryProperty(string name, string alias)
        {
            // An empty name is reported as ArgumentNullException, as in QueryEntity.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            this.Name = name;
            this.Alias = alias;
        }

        /// <summary>
        /// 获取属性名称。
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// 获取数据实体显示名称，用于构造SQL语句时显示名称。
        /// </summary>
        public string DisplayName { get { return this.Name; } set { } }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            // Exact type comparison, so an instance of a subclass with the same name and alias is
            // never equal to a plain SimpleQueryProperty.
            if (this.GetType() != obj.GetType())
            {
                return false;
            }

            var o = (SimpleQueryProperty)obj;
            // String == is ordinal and case-sensitive: ("Id", null) differs from ("ID", null), and
            // a null alias differs from an empty one.
            if (o.Name == this.Name && o.Alias == this.Alias)
            {
                return true;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // A null or empty alias hashes by Name alone, so ("Id", null) and ("Id", "") share a
            // hash even though Equals says they differ; this is allowed, because equal objects
            // still always hash alike.
            if (string.IsNullOrEmpty(this.Alias))
            {
                return this.Name.GetHashCode();
            }
            return this.Name.GetHashCode() ^ this.Alias.GetHashCode();
        }

        protected internal override void Serialize(Stream stream)
        {
            base.Serialize(stream);
            // Name comes after the Alias written by the base; Deserialize reads them back in that
            // same order.
            Dorsavo.Serializers.StoreBase.WriteString(stream, this.Name);
        }

        protected internal override void Deserialize(Stream stream)
        {
            base.Deserialize(stream);
            this.Name = Dorsavo.Serializers.StoreBase.ReadString(stream);
        }
    }
}
