/*
 * Represents a DELETE on one entity. The node starts a query chain, so it passes null as its
 * previous node. It writes and reads that entity after the Previous and Body data that the base
 * QueryNode handles.
 */
using System;
using System.IO;

using Dorsavo.Serializers;

namespace Dorsavo.Query
{
    public sealed class DeleteNode : QueryNode
    {
        /// <summary>
        /// Leaves Source null until Deserialize assigns it.
        /// </summary>
        internal DeleteNode() { }

        internal DeleteNode(QueryEntity source) :base(null)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            this.Source = source;
        }

        /// <summary>
        /// 获得删除操作的目标实体
        /// </summary>
        public QueryEntity Source { get; private set; }

        #region 序列化和反序列化
        /// <summary>
        /// Serializes the specified stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        protected internal override void Serialize(Stream stream)
        {
            base.Serialize(stream);

            // The concrete type name goes first so Deserialize can create the matching subclass
            // before reading its payload. No presence flag is written, so Source must be non-null,
            // which the source-taking constructor guarantees.
            StoreBase.WriteString(stream, Source.GetType().FullName);
            Source.Serialize(stream);
        }

        /// <summary>
        /// Deserializes the specified stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        protected internal override void Deserialize(Stream stream)
        {
            base.Deserialize(stream);

            string fullname;
            fullname = StoreBase.ReadString(stream);
            Source = (QueryEntity)SerializeBase.CreateInstance(fullname);
            Source.Deserialize(stream);
        }
        #endregion
    }

}
