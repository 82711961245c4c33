/*
 * Describes the data source a query reads from, such as a table, a view or a named query, with an
 * optional alias and a flag for dirty reads. All public constructors funnel into the
 * three-argument one, which rejects a missing name; the one- and two-argument forms pass true for
 * nolock. DisplayName always returns Name and ignores assignments. Serialization stores Name,
 * Alias and IsNoLock in that fixed order.
 */
namespace Dorsavo.Query
{
    using Dorsavo.Serializers;
    using System;
    using System.Diagnostics;
    using System.IO;

    /// <summary>
    /// 数据库表示对象。
    /// </summary>
    [DebuggerDisplay("Name={Name}, Alias={Alias}")]
    public sealed class QueryEntity :
        SerializeBase, Dorsavo.Common.INamedObject
    {
        /// <summary>
        /// Skips the name check; Name stays null and IsNoLock is true from its initializer until
        /// Deserialize overwrites them.
        /// </summary>
        internal QueryEntity() { }

        /// <summary>
        /// 初始化 <see cref="QueryEntity"/> 的新实例。
        /// </summary>
        /// <param name="name">数据实体名称。例如：表名、视图名、自定义查询的名称。</param>
        public QueryEntity(string name) : this(name, null, true) { }

        /// <summary>
        /// 初始化 <see cref="QueryEntity"/> 的新实例。
        /// </summary>
        /// <param name="name">数据实体名称。例如：表名、视图名、自定义查询的名称。</param>
        /// <param name="alias">数据实体的别名。</param>
        public QueryEntity(string name, string alias) : this(name, alias, true) { }

        /// <summary>
        /// 初始化 <see cref="QueryEntity"/> 的新实例。
        /// </summary>
        /// <param name="name">数据实体名称。例如：表名、视图名、自定义查询的名称。</param>
        /// <param name="alias">数据实体的别名。</param>
        /// <param name="nolock">是否允许脏读（SQLSERVER的WITH(NOLOCK)）。</param>
        public QueryEntity(string name, string alias, bool nolock)
        {
            // An empty name is also reported as ArgumentNullException, not as ArgumentException.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }
            this.Name = name;
            this.Alias = alias;
            this.IsNoLock = nolock;
        }

        /// <summary>
        /// 获取数据实体名称。例如：表名、视图名、自定义查询的名称。
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// 获取数据实体显示名称，用于构造SQL语句时显示名称。
        /// </summary>
        public string DisplayName { get { return this.Name; } set { } }

        /// <summary>
        /// 获取数据实体的别名。
        /// </summary>
        public string Alias { get; private set; }

        /// <summary>
        /// 是否允许脏读（SQLSERVER的WITH(NOLOCK)）。
        /// <para>默认允许脏读。</para>
        /// </summary>
        public bool IsNoLock { get; set; } = true;

        /// <summary>
        /// Field order Name, Alias, IsNoLock is the wire format and must stay in step with
        /// Deserialize.
        /// </summary>
        protected internal override void Serialize(Stream stream)
        {
            StoreBase.WriteString(stream, Name);
            StoreBase.WriteString(stream, Alias);
            StoreBase.WriteBool(stream, IsNoLock);
        }

        /// <summary>
        /// Reads the three fields in the same order Serialize wrote them, replacing whatever the
        /// constructor set.
        /// </summary>
        protected internal override void Deserialize(Stream stream)
        {
            this.Name = StoreBase.ReadString(stream);
            this.Alias = StoreBase.ReadString(stream);
            this.IsNoLock = StoreBase.ReadBool(stream);
        }
    }
}
