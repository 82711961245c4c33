using System.IO;

using Dorsavo.Serializers;

namespace Dorsavo.Query
{
    /// <summary>
    /// 查询节点，指定查询中的任何一个操作都是一个查询节点。
    /// </summary>
    public abstract class QueryNode : ExpressionBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="QueryNode"/> class.
        /// </summary>
        public QueryNode() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="QueryNode"/> class.
        /// </summary>
        /// <param name="pre"></param>
        protected QueryNode(QueryNode pre) 
        {
            // Previous is set only here and through deserialization. Root nodes pass null.
            this.Previous = pre;
        }


        /// <summary>
        /// 抽象节点中必须指定前置节点。
        /// </summary>
        public QueryNode Previous { get;  private set; }

        /// <summary>
        /// The query body of child fragment. e.g. FromNode(sub-body)
        /// </summary>
        public QueryNode Body { get; protected set; }

        /// <summary>
        /// 指定上级节点
        /// </summary>
        public QueryNode Owner { get; internal set; }

        #region 序列化和反序列化
        /// <summary>
        /// target  serialize
        /// </summary>
        /// <param name="stream">target store stream</param>
        protected internal override void Serialize(Stream stream)
        {
            // Every node writes its whole Previous chain and Body recursively ahead of its own
            // fields. Each reference is a presence flag plus a type name plus data. Owner is never
            // written, so subclasses that use Body restore it after reading.
            StoreBase.WriteBool(stream, this.Previous != null);
            if (this.Previous != null)
            {
                StoreBase.WriteString(stream, this.Previous.GetType().FullName);
                this.Previous.Serialize(stream);
            }
            StoreBase.WriteBool(stream, this.Body != null);
            if (this.Body != null)
            {
                StoreBase.WriteString(stream, this.Body.GetType().FullName);
                this.Body.Serialize(stream);
            }
        }

        /// <summary>
        /// target deserialize
        /// </summary>
        /// <param name="stream">target read stream</param>
        protected internal override void Deserialize(Stream stream)
        {
            if (StoreBase.ReadBool(stream)) 
            {
                string fullname;
                fullname = StoreBase.ReadString(stream);
                // The concrete node type is recreated from its stored full type name before it
                // reads its own fields, so renaming or moving a node class breaks stored queries.
                this.Previous = (QueryNode)SerializeBase.CreateInstance(fullname);
                this.Previous.Deserialize(stream);
            }
            if (StoreBase.ReadBool(stream)) 
            {
                string fullname;
                fullname = StoreBase.ReadString(stream);
                this.Body = (QueryNode)SerializeBase.CreateInstance(fullname);
                this.Body.Deserialize(stream);
            }
        }
        #endregion


    }
}
