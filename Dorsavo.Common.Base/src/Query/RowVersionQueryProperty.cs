/*
 * Property node for a row version column, optionally qualified by the table or view name in
 * PrefixName. The serialized form is the base Alias, then PrefixName, then the
 * AutoAppendVersionAlias flag, and both methods follow that order.
 */
namespace Dorsavo.Query
{
    using Dorsavo;

    /// <summary>
    /// 行版本查询节点。
    /// </summary>
    public sealed class RowVersionQueryProperty : QueryProperty
    {
        /// <summary>
        /// Leaves PrefixName null and AutoAppendVersionAlias false until Deserialize runs.
        /// </summary>
        internal RowVersionQueryProperty() { }

        /// <summary>
        /// 初始化 <see cref="RowVersionQueryProperty"/> 的新实例。
        /// </summary>
        /// <param name="alias">列的别名，如果为空则自动产生列的别名。</param>
        public RowVersionQueryProperty(string alias)
            : this(null, alias)
        {
            // The chained constructor has already set this same alias, so this assignment has no
            // further effect.
            this.Alias = alias;
        }

        /// <summary>
        /// 初始化 <see cref="RowVersionQueryProperty"/> 的新实例。
        /// </summary>
        /// <param name="prefixName">表名或视图名。</param>
        /// <param name="alias">列的别名，如果为空则自动产生列的别名。</param>
        public RowVersionQueryProperty(string prefixName, string alias)
        {
            this.PrefixName = prefixName;
            this.Alias = alias;
        }

        /// <summary>
        /// 获取行版本所属的表名或视图名。
        /// </summary>
        public string PrefixName { get; private set; }

        /// <summary>
        /// Has no public setter and defaults to false; it is still serialized so that its value
        /// survives a round trip.
        /// </summary>
        internal bool AutoAppendVersionAlias { get; set; }

        protected internal override void Serialize(System.IO.Stream stream)
        {
            // The base call writes Alias first; the two fields that follow must be read back in
            // the same order.
            base.Serialize(stream);
            Dorsavo.Serializers.StoreBase.WriteString(stream, this.PrefixName);
            Dorsavo.Serializers.StoreBase.WriteBool(stream, this.AutoAppendVersionAlias);
        }

        protected internal override void Deserialize(System.IO.Stream stream)
        {
            base.Deserialize(stream);
            this.PrefixName = Dorsavo.Serializers.StoreBase.ReadString(stream);
            this.AutoAppendVersionAlias = Dorsavo.Serializers.StoreBase.ReadBool(stream);
        }
    }
}
