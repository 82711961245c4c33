/*
 * Represents a GROUP BY step chained after a previous node. It holds one or more grouping
 * properties, and the constructor rejects a null or empty list as well as any property that
 * carries an alias. Serialize writes the count, then each property's type name and payload.
 * Deserialize rebuilds an array of that count in the same order.
 */
using System;
using System.IO;

using Dorsavo.Serializers;

namespace Dorsavo.Query
{
    public sealed class GroupByNode : QueryNode
    {
        internal GroupByNode() { }

        internal GroupByNode(QueryNode pre, QueryProperty[] properties) : base(pre) 
        {
            if (properties == null || properties.Length == 0)
                throw new ArgumentNullException("properties");
            // Every property is checked: a non-empty Alias throws DesignException, while a null or
            // empty alias passes.
            foreach (QueryProperty qo in properties) 
	        {
	            if (!string.IsNullOrEmpty(qo.Alias))
                    throw new DesignException("TODO：不允许在 GroupBy 子句中使用别名");
	        }
            // The caller's array is stored as-is and becomes Groups.
            this.Groups = properties;
        }

        public QueryProperty[] Groups { get; private set; }

        #region 序列化和反序列化
        /// <summary>
        /// Serializes the specified stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        protected internal override void Serialize(Stream stream)
        {
            base.Serialize(stream);

            StoreBase.WriteInt(stream, Groups.Length);
            foreach (QueryProperty item in Groups)
            {
                StoreBase.WriteString(stream, item.GetType().FullName);
                item.Serialize(stream );
            }
        }

        /// <summary>
        /// Deserializes the specified stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        protected internal override void Deserialize(Stream stream)
        {
            base.Deserialize(stream);

            int count = StoreBase.ReadInt(stream);
            // A stored count of zero yields an empty array, a state the constructor itself never
            // produces.
            Groups = new QueryProperty[count];
            for (int i = 0; i < count; i++)
            {
                string fullname;
                fullname = StoreBase.ReadString(stream);
                this.Groups[i] = (QueryProperty)SerializeBase.CreateInstance(fullname);
                this.Groups[i].Deserialize(stream);
            }
        }
        #endregion
    }

}
