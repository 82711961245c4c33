/*
 * Wraps a query node with a row range for paging. The node is not chained: it passes null as its
 * previous node and keeps the wrapped query in Select, along with start and end indices. Serialize
 * writes the base data, a flagged Select, then StartIndex and EndIndex as ints. Deserialize reads
 * them back in that order.
 */
using System;
using System.IO;

using Dorsavo.Serializers;

namespace Dorsavo.Query
{
    /// <summary>
    /// 分页节点
    /// </summary>
    public sealed class PagingNode : QueryNode 
    {
        /// <summary>
        /// Leaves Select null and both indices at 0 until Deserialize sets them.
        /// </summary>
        internal PagingNode() : base(null) { }

        /// <summary>
        /// 创建分页节点
        /// </summary>
        /// <param name="select">Select节点</param>
        /// <param name="startIndex">起始索引</param>
        /// <param name="endIndex">截止索引</param>
        internal PagingNode(QueryNode select , int startIndex , int endIndex) : base(null) 
        {
            if (select == null)
                throw new ArgumentNullException("select", "分页节点必须指定一个查询节点");
            // Accepted ranges satisfy 0 <= startIndex <= endIndex. For example, (10, 19) and (0,
            // 0) pass, while (-1, 5) and (20, 10) throw ArgumentOutOfRangeException.
            if (startIndex < 0 || startIndex > endIndex)
                throw new ArgumentOutOfRangeException("startIndex", "起始索引必须大于0，并且不能小于endIndex参数");
            this.Select = select;
            this.StartIndex = startIndex;
            this.EndIndex = endIndex;
        }

        public QueryNode Select { get; private set; }

        /// <summary>
        /// 起始数据索引
        /// </summary>
        public int StartIndex { get; private set; }

        /// <summary>
        /// 结束数据索引
        /// </summary>
        public int EndIndex { get; private set; }

        #region 序列化和反序列化
        /// <summary>
        /// target  serialize
        /// </summary>
        /// <param name="stream">target store stream</param>
        protected internal override void Serialize(Stream stream)
        {
            base.Serialize(stream);

            StoreBase.WriteBool(stream, this.Select != null);
            if (Select != null)
            {
                StoreBase.WriteString(stream, Select.GetType().FullName);
                Select.Serialize(stream);
            }
            // The indices follow the flagged Select, so the reader must consume the Select block
            // first.
            StoreBase.WriteInt(stream, StartIndex);
            StoreBase.WriteInt(stream, EndIndex);
        }

        /// <summary>
        /// target deserialize
        /// </summary>
        /// <param name="stream">target read stream</param>
        protected internal override void Deserialize(Stream stream)
        {
            base.Deserialize(stream);

            if (StoreBase.ReadBool(stream)) 
            {
                string fullname;
                fullname = StoreBase.ReadString(stream);
                this.Select = (QueryNode)SerializeBase.CreateInstance(fullname);
                this.Select.Deserialize(stream);
            }
            StartIndex = StoreBase.ReadInt(stream);
            EndIndex = StoreBase.ReadInt(stream);
        }
        #endregion
    }
}
