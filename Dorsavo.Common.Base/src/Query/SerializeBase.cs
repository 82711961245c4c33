/*
 * A base for query nodes and query parts that persist to a stream: subclasses write their fields
 * in Serialize and read them back in Deserialize in the same order, since values are read by
 * position. SerializeObject prefixes the payload with the object's full type name and rewinds the
 * stream. DeserializeObject reads that name, gets a fresh instance from CreateInstance, and lets
 * the instance read the rest. Nested parts follow the same name-then-data pattern and call
 * CreateInstance directly.
 */
using System.IO;
using Dorsavo;
using Dorsavo.Serializers;

namespace Dorsavo.Query
{
    #region SerializeBase类
    /// <summary>
    /// 指示存储时，可以序列化的基类
    /// </summary>
    public abstract class SerializeBase
    {
        /// <summary>
        /// 将当前节点及之后的所有节点保存到指定流
        /// </summary>
        /// <param name="stream">保存的流对象</param>
        protected internal abstract void Serialize(Stream stream);
        /// <summary>
        /// 从指定的流中读取当前节点及之后的所有节点
        /// </summary>
        /// <param name="stream">读取数据的存储流</param>
        protected internal abstract void Deserialize(Stream stream);

        /// <summary>
        /// 与反序列化方法成对使用的序列化方法
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static MemoryStream SerializeObject(SerializeBase obj)
        {
            MemoryStream stream = new MemoryStream();
            // obj must not be null; GetType would throw NullReferenceException before anything is
            // written.
            StoreBase.WriteString(stream, obj.GetType().FullName);
            obj.Serialize(stream);
            // Rewinding lets the caller hand the stream straight to DeserializeObject, which
            // expects the type name at the current position.
            stream.Position = 0;
            return stream;
        }
        /// <summary>
        /// 与序列化方法成对使用的反序列化方法
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static SerializeBase DeserializeObject(Stream stream)
        {
            // The name read here must be one that CreateInstance lists, or the call throws before
            // Deserialize runs.
            SerializeBase obj = CreateInstance(StoreBase.ReadString(stream));
            obj.Deserialize(stream);
            return obj;
        }

        /// <summary>
        /// Maps a full type name, as produced by GetType().FullName, to a new instance via its
        /// parameterless constructor. Matching is exact and case-sensitive, so a new serializable
        /// type needs its own case here, and renaming or moving a listed class makes streams
        /// written under the old name unreadable.
        /// </summary>
        internal static SerializeBase CreateInstance(string fullName)
        {
            switch (fullName)
            {
                case "Dorsavo.Query.DeleteNode": return new DeleteNode();
                case "Dorsavo.Query.FromNode": return new FromNode();
                case "Dorsavo.Query.GroupByNode": return new GroupByNode();
                case "Dorsavo.Query.HavingNode": return new HavingNode();
                case "Dorsavo.Query.InsertNode": return new InsertNode();
                case "Dorsavo.Query.InsertValuesNode": return new InsertValuesNode();
                case "Dorsavo.Query.JoinNode": return new JoinNode();
                case "Dorsavo.Query.JoinOnNode": return new JoinOnNode();
                case "Dorsavo.Query.OrderByNode": return new OrderByNode();
                case "Dorsavo.Query.PagingNode": return new PagingNode();
                case "Dorsavo.Query.SelectNode": return new SelectNode();
                case "Dorsavo.Query.UnionNode": return new UnionNode();
                case "Dorsavo.Query.UpdateNode": return new UpdateNode();
                case "Dorsavo.Query.WhereNode": return new WhereNode();
                case "Dorsavo.Query.ArithmeticQueryProperty": return new ArithmeticQueryProperty();
                case "Dorsavo.Query.CaseItem": return new CaseItem();
                case "Dorsavo.Query.ConstantQueryProperty": return new ConstantQueryProperty();
                case "Dorsavo.Query.DbTypeQueryProperty": return new DbTypeQueryProperty();
                case "Dorsavo.Query.FormulaQueryProperty": return new FormulaQueryProperty();
                case "Dorsavo.Query.CaseFormulaQueryProperty": return new CaseFormulaQueryProperty();
                case "Dorsavo.Query.SysDateFormulaQueryProperty": return new SysDateFormulaQueryProperty();
                case "Dorsavo.Query.CastFormulaQueryProperty": return new CastFormulaQueryProperty();
                case "Dorsavo.Query.FullTextSearchQueryProperty": return new FullTextSearchQueryProperty();
                case "Dorsavo.Query.OrderByItem": return new OrderByItem();
                case "Dorsavo.Query.ParameterQueryProperty": return new ParameterQueryProperty();
                case "Dorsavo.Query.QueryCondition": return new QueryCondition();
                case "Dorsavo.Query.StandaloneCondition": return new StandaloneCondition();
                case "Dorsavo.Query.QueryConditionGroup": return new QueryConditionGroup();
                case "Dorsavo.Query.QueryEntity": return new QueryEntity();
                case "Dorsavo.Query.RowNumberQueryProperty": return new RowNumberQueryProperty();
                case "Dorsavo.Query.SimpleQueryProperty": return new SimpleQueryProperty();
                case "Dorsavo.Query.SetItem": return new SetItem();
                case "Dorsavo.Query.RowVersionQueryProperty": return new RowVersionQueryProperty();
                case "Dorsavo.Query.AllQueryProperty": return new AllQueryProperty();
                default:
                    // Reached for any name not listed above, including types that derive from
                    // SerializeBase but have no case here.
                    throw new TelleraException(string.Format("未知的类型{0}，是否没有注册！", fullName));
            }
        }
    }
    #endregion
}
