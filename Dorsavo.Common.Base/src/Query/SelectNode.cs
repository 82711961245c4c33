/*
 * A SELECT clause node holds a DISTINCT flag, a TOP count and the list of selected columns, set by
 * the internal constructors and persisted through Serialize/Deserialize. After the base data it
 * writes IsDistinct, Top, a presence flag, the column count and each column as its type name
 * followed by its data. Deserialize reads these back in the same order and rebuilds each column
 * through SerializeBase.CreateInstance.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Dorsavo.Serializers;

namespace Dorsavo.Query
{
    #region SelectNode类

    /// <summary>
    /// 表示使用 SELECT 关键字的SQL语句结点
    /// </summary>
    public sealed class SelectNode : QueryNode
    {
        /// <summary>
        /// this(null) resolves to the QueryNode overload because null cannot convert to bool or
        /// int, so this form also starts with an empty Properties list.
        /// </summary>
        internal SelectNode()
            : this(null)
        { }

        /// <summary>
        /// -1 remains when no top is given; the constructors taking top reject negatives, so -1
        /// comes only from this default or from a stream.
        /// </summary>
        private int _top = -1;

        internal SelectNode(QueryNode pre)
            : base(pre)
        {
            // Every other constructor chains here, so Properties is non-null after construction.
            this.Properties = new List<QueryProperty>();
        }


        internal SelectNode(bool distinct)
            : this((QueryNode)null)
        {
            this.IsDistinct = distinct;
        }

        internal SelectNode(int top)
            : this((QueryNode)null)
        {
            if (top < 0) throw new ArgumentOutOfRangeException("top");
            this.Top = top;
        }

        internal SelectNode(bool distinct, int top)
            : this((QueryNode)null)
        {
            if (top < 0) throw new ArgumentOutOfRangeException("top");
            this.IsDistinct = distinct;
            this.Top = top;
        }

        /// <summary>
        /// 是否Distinct
        /// </summary>
        public bool IsDistinct { get; private set; }

        /// <summary>
        /// 需要的记录数量
        /// </summary>
        public int Top
        {
            get { return this._top; }
            private set { this._top = value; }
        }
        /// <summary>
        /// 查询出的列
        /// </summary>
        public List<QueryProperty> Properties { get; private set; }

        /// <summary>
        /// 将当前节点及之后的所有节点保存到指定流
        /// </summary>
        /// <param name="stream">保存的流对象</param>
        protected internal override void Serialize(Stream stream)
        {
            base.Serialize(stream);
            StoreBase.WriteBool(stream, IsDistinct);
            StoreBase.WriteInt(stream, Top);
            //属性集合
            StoreBase.WriteBool(stream, this.Properties != null);
            if (this.Properties != null)
            {
                StoreBase.WriteInt(stream, this.Properties.Count);
                foreach (QueryProperty p in this.Properties)
                {
                    StoreBase.WriteString(stream, p.GetType().FullName);
                    p.Serialize(stream);
                }
            }
        }
        /// <summary>
        /// 从指定的流中读取当前节点及之后的所有节点
        /// </summary>
        /// <param name="stream">读取数据的存储流</param>
        protected internal override void Deserialize(Stream stream)
        {
            base.Deserialize(stream);
            this.IsDistinct = StoreBase.ReadBool(stream);
            // Top is not range-checked on read, so the stored -1 default round-trips unchanged.
            this.Top = StoreBase.ReadInt(stream);
            //属性集合
            if (StoreBase.ReadBool(stream))
            {
                // status holds the column count; the new list replaces the empty one from the
                // constructor, while a false flag keeps that empty list.
                int status = StoreBase.ReadInt(stream);
                this.Properties = new List<QueryProperty>(status);
                for (int i = 0; i < status; i++)
                {
                    QueryProperty o = (QueryProperty)SerializeBase.CreateInstance(StoreBase.ReadString(stream));
                    o.Deserialize(stream);
                    this.Properties.Add(o);
                }
            }
        }
    }
    #endregion
}
