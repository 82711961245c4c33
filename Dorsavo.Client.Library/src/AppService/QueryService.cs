/*
 * Runs database work remotely by sending query trees to the service named QueryService: non-query
 * execution, selects, scalars, command-text generation, paging and rights-filtered queries. Each
 * operation serializes every QueryNode with SerializeBase.SerializeObject, and any
 * ParameterCollection with its own SerializeObject, into MemoryStream objects. It then passes them
 * with matching type names to Invoke, which forwards them through the one connector fetched in the
 * static constructor. Overloads that take connNo send it as the first argument, and list overloads
 * send a List<MemoryStream> in node order.
 */
using System.IO;
using System.Collections.Generic;

using Dorsavo.DataEntity;
using Dorsavo.Query;

namespace Dorsavo.AppService
{
    public static class QueryService
    {
        /// <summary>
        /// Fetched once by the static constructor and shared by every call in this class.
        /// </summary>
        static ConnectorBase _connector;
        static QueryService()
        {
            _connector = ConnectorBase.GetConnector();
        }

        /// <summary>
        /// argumentTypes[i] must be the FullName of the type of arguments[i]. The empty first
        /// string and the fixed service name are added here.
        /// </summary>
        public static T Invoke<T>(string methodName, string[] argumentTypes, object[] arguments)
        {
            return _connector.Invoke<T>(string.Empty, "QueryService", methodName, argumentTypes, arguments);
        }

        #region 非查询
        /// <summary>
        /// Single-node form: the node becomes one MemoryStream, sent as the only argument, and the
        /// int reply is returned as is.
        /// </summary>
        public static int ExecuteNonQuery(QueryNode node)
        {
            MemoryStream stream = SerializeBase.SerializeObject(node);
            return Invoke<int>("ExecuteNonQuery", new string[] { typeof(MemoryStream).FullName }, new object[] { stream });
        }

        /// <summary>
        /// connNo goes ahead of the stream, so its type name is listed first; names and values must
        /// stay aligned by position.
        /// </summary>
        public static int ExecuteNonQuery(int connNo, QueryNode node)
        {
            MemoryStream stream = SerializeBase.SerializeObject(node);
            return Invoke<int>("ExecuteNonQuery", new string[] { typeof(int).FullName, typeof(MemoryStream).FullName }, new object[] { connNo, stream });
        }

        /// <summary>
        /// Parameters are serialized apart from the node and sent as a second stream after it.
        /// </summary>
        public static int ExecuteNonQuery(int connNo, QueryNode node, ParameterCollection parameters)
        {
            MemoryStream stream = SerializeBase.SerializeObject(node);
            MemoryStream parStream = ParameterCollection.SerializeObject(parameters);
            return Invoke<int>("ExecuteNonQuery", new string[] { typeof(int).FullName, typeof(MemoryStream).FullName, typeof(MemoryStream).FullName }, new object[] { connNo, stream, parStream });
        }

        public static int ExecuteNonQuery(QueryNode node, ParameterCollection parameters)
        {
            MemoryStream stream = SerializeBase.SerializeObject(node);
            MemoryStream parStream = ParameterCollection.SerializeObject(parameters);
            return Invoke<int>("ExecuteNonQuery", new string[] { typeof(MemoryStream).FullName, typeof(MemoryStream).FullName }, new object[] { stream, parStream });
        }

        /// <summary>
        /// Nodes are serialized one by one in input order and sent as one List&lt;MemoryStream&gt;
        /// in a single remote call. An empty list sends an empty stream list. A null list throws
        /// NullReferenceException in the foreach before any call is made.
        /// </summary>
        public static int[] ExecuteNonQuery(int connNo, List<QueryNode> nodes)
        {
            List<MemoryStream> streams = new List<MemoryStream>();
            foreach (QueryNode node in nodes)
            {
                MemoryStream stream = SerializeBase.SerializeObject(node);
                streams.Add(stream);
            }
            return Invoke<int[]>("ExecuteNonQuery", new string[] { typeof(int).FullName, typeof(List<MemoryStream>).FullName }, new object[] { connNo, streams });
        }

        /// <summary>
        /// Same batch as above without connNo, so the request carries only the stream list.
        /// </summary>
        public static int[] ExecuteNonQuery(List<QueryNode> nodes)
        {
            List<MemoryStream> streams = new List<MemoryStream>();
            foreach (QueryNode node in nodes)
            {
                MemoryStream stream = SerializeBase.SerializeObject(node);
                streams.Add(stream);
            }
            return Invoke<int[]>("ExecuteNonQuery", new string[] { typeof(List<MemoryStream>).FullName }, new object[] { streams });
        }

        /// <summary>
        /// One ParameterCollection is serialized once and sent with the whole node list, not once
        /// per node.
        /// </summary>
        public static int[] ExecuteNonQuery(int connNo, List<QueryNode> nodes, ParameterCollection parameters)
        {
            List<MemoryStream> streams = new List<MemoryStream>();
            foreach (QueryNode node in nodes)
            {
                MemoryStream stream = SerializeBase.SerializeObject(node);
                streams.Add(stream);
            }
            MemoryStream parStream = ParameterCollection.SerializeObject(parameters);
            return Invoke<int[]>("ExecuteNonQuery", new string[] { typeof(int).FullName, typeof(List<MemoryStream>).FullName, typeof(MemoryStream).FullName }, new object[] { connNo, streams, parStream });
        }

        /// <summary>
        /// Batch with shared parameters and no connNo: the stream list first, then the parameter
        /// stream.
        /// </summary>
        public static int[] ExecuteNonQuery(List<QueryNode> nodes, ParameterCollection parameters)
        {
            List<MemoryStream> streams = new List<MemoryStream>();
            foreach (QueryNode node in nodes)
            {
                MemoryStream stream = SerializeBase.SerializeObject(node);
                streams.Add(stream);
            }
            MemoryStream parStream = ParameterCollection.SerializeObject(parameters);
            return Invoke<int[]>("ExecuteNonQuery", new string[] { typeof(List<MemoryStream>).FullName, typeof(MemoryStream).FullName }, new object[] { streams, parStream });
        }
        #endregion

        #region 查询
        /// <summary>
        /// The select forms mirror the non-query ones in argument order but ask for a
        /// TelleraDataTable back.
        /// </summary>
        public static TelleraDataTable ExecuteSelect(int connNo, QueryNode node)
        {
            MemoryStream stream = SerializeBase.SerializeObject(node);
            return Invoke<TelleraDataTable>("ExecuteSelect", new string[] { typeof(int).FullName, typeof(MemoryStream).FullName }, new object[] { connNo, stream });
        }

        public static TelleraDataTable ExecuteSelect(QueryNode node)
        {
            MemoryStream stream = SerializeBase.SerializeObject(node);
            return Invoke<TelleraDataTable>("ExecuteSelect", new string[] { typeof(MemoryStream).FullName }, new object[] { stream });
        }

        public static TelleraDataTable ExecuteSelect(int connNo, QueryNode node, ParameterCollection parameters)
        {
            MemoryStream stream = SerializeBase.SerializeObject(node);
            MemoryStream parStream = ParameterCollection.SerializeObject(parameters);
            return Invoke<TelleraDataTable>("ExecuteSelect", new string[] { typeof(int).FullName, typeof(MemoryStream).FullName, typeof(MemoryStream).FullName }, new object[] { connNo, stream, parStream });
        }

        /// <summary>
        /// Without connNo, the node stream and the parameter stream are the only two arguments.
        /// </summary>
        public static TelleraDataTable ExecuteSelect(QueryNode node, ParameterCollection parameters)
        {
            MemoryStream stream = SerializeBase.SerializeObject(node);
            MemoryStream parStream = ParameterCollection.SerializeObject(parameters);
            return Invoke<TelleraDataTable>("ExecuteSelect", new string[] { typeof(MemoryStream).FullName, typeof(MemoryStream).FullName }, new object[] { stream, parStream });
        }

        /// <summary>
        /// Several nodes give an TelleraDataSet rather than a single table.
        /// </summary>
        public static TelleraDataSet ExecuteSelect(int connNo, List<QueryNode> nodes)
        {
            // The same serialize-in-order loop as the batch non-query overloads; only the method
            // name and return type differ.
            List<MemoryStream> streams = new List<MemoryStream>();
            foreach (QueryNode node in nodes)
            {
                MemoryStream stream = SerializeBase.SerializeObject(node);
                streams.Add(stream);
            }
            return Invoke<TelleraDataSet>("ExecuteSelect", new string[] { typeof(int).FullName, typeof(List<MemoryStream>).FullName }, new object[] { connNo, streams });
        }

        /// <summary>
        /// Batch select with no connNo and no parameters.
        /// </summary>
        public static TelleraDataSet ExecuteSelect(List<QueryNode> nodes)
        {
            List<MemoryStream> streams = new List<MemoryStream>();
            foreach (QueryNode node in nodes)
            {
                MemoryStream stream = SerializeBase.SerializeObject(node);
                streams.Add(stream);
            }
            return Invoke<TelleraDataSet>("ExecuteSelect", new string[] { typeof(List<MemoryStream>).FullName }, new object[] { streams });
        }

        /// <summary>
        /// connNo first, then the ordered stream list, then one shared parameter stream.
        /// </summary>
        public static TelleraDataSet ExecuteSelect(int connNo, List<QueryNode> nodes, ParameterCollection parameters)
        {
            List<MemoryStream> streams = new List<MemoryStream>();
            foreach (QueryNode node in nodes)
            {
                MemoryStream stream = SerializeBase.SerializeObject(node);
                streams.Add(stream);
            }
            MemoryStream parStream = ParameterCollection.SerializeObject(parameters);
            return Invoke<TelleraDataSet>("ExecuteSelect", new string[] { typeof(int).FullName, typeof(List<MemoryStream>).FullName, typeof(MemoryStream).FullName }, new object[] { connNo, streams, parStream });
        }

        /// <summary>
        /// Same as above without connNo.
        /// </summary>
        public static TelleraDataSet ExecuteSelect(List<QueryNode> nodes, ParameterCollection parameters)
        {
            List<MemoryStream> streams = new List<MemoryStream>();
            foreach (QueryNode node in nodes)
            {
                MemoryStream stream = SerializeBase.SerializeObject(node);
                streams.Add(stream);
            }
            MemoryStream parStream = ParameterCollection.SerializeObject(parameters);
            return Invoke<TelleraDataSet>("ExecuteSelect", new string[] { typeof(List<MemoryStream>).FullName, typeof(MemoryStream).FullName }, new object[] { streams, parStream });
        }

        /// <summary>
        /// Invoke&lt;object&gt; puts no type on the reply, so the caller does the cast.
        /// </summary>
        public static object ExecuteScalar(int connNo, QueryNode node)
        {
            MemoryStream stream = SerializeBase.SerializeObject(node);
            return Invoke<object>("ExecuteScalar", new string[] { typeof(int).FullName, typeof(MemoryStream).FullName }, new object[] { connNo, stream });
        }

        public static object ExecuteScalar(QueryNode node)
        {
            MemoryStream stream = SerializeBase.SerializeObject(node);
            return Invoke<object>("ExecuteScalar", new string[] { typeof(MemoryStream).FullName }, new object[] { stream });
        }

        /// <summary>
        /// The scalar forms follow the same pattern as the other operations: connNo is optional,
        /// and so is a trailing parameter stream.
        /// </summary>
        public static object ExecuteScalar(int connNo, QueryNode node, ParameterCollection parameters)
        {
            MemoryStream stream = SerializeBase.SerializeObject(node);
            MemoryStream parStream = ParameterCollection.SerializeObject(parameters);
            return Invoke<object>("ExecuteScalar", new string[] { typeof(int).FullName, typeof(MemoryStream).FullName, typeof(MemoryStream).FullName }, new object[] { connNo, stream, parStream });
        }

        public static object ExecuteScalar(QueryNode node, ParameterCollection parameters)
        {
            MemoryStream stream = SerializeBase.SerializeObject(node);
            MemoryStream parStream = ParameterCollection.SerializeObject(parameters);
            return Invoke<object>("ExecuteScalar", new string[] { typeof(MemoryStream).FullName, typeof(MemoryStream).FullName }, new object[] { stream, parStream });
        }

        /// <summary>
        /// Sends the node like the other operations but asks for a string instead of a table or
        /// count.
        /// </summary>
        public static string GetCommandText(int connNo, QueryNode node)
        {
            MemoryStream stream = SerializeBase.SerializeObject(node);
            return Invoke<string>("GetCommandText", new string[] { typeof(int).FullName, typeof(MemoryStream).FullName }, new object[] { connNo, stream });
        }

        public static string GetCommandText(QueryNode node)
        {
            MemoryStream stream = SerializeBase.SerializeObject(node);
            return Invoke<string>("GetCommandText", new string[] { typeof(MemoryStream).FullName }, new object[] { stream });
        }

        /// <summary>
        /// Paging call whose reply is a two-item List&lt;object&gt;: item 0 carries the total count
        /// and item 1 the page table. totalNum goes out with the request as a plain value and is
        /// then overwritten from item 0. For example, a reply of [125, table] sets totalNum to 125
        /// and returns table. A reply with fewer than two items throws ArgumentOutOfRangeException,
        /// and a null item 0 throws NullReferenceException.
        /// </summary>
        public static TelleraDataTable DataPagerByIdent(int connNo, QueryNode queryNode, string primaryKey, string orderStr, int pageIndex, int pageSize, ref int totalNum)
        {
            MemoryStream stream = SerializeBase.SerializeObject(queryNode);
            List<object> list = Invoke<List<object>>("DataPagerByIdent", new string[] { typeof(int).FullName, typeof(MemoryStream).FullName, typeof(string).FullName, typeof(string).FullName, typeof(int).FullName, typeof(int).FullName, typeof(int).FullName }, new object[] { connNo, stream, primaryKey, orderStr, pageIndex, pageSize, totalNum });
            // Going through ToString and int.Parse accepts a count boxed as int, long or string
            // alike, as long as its text fits in an int. A larger number throws OverflowException.
            totalNum = int.Parse(list[0].ToString());
            return (TelleraDataTable)list[1];
        }

        /// <summary>
        /// Same request shape and reply handling as DataPagerByIdent; only the remote method name
        /// differs.
        /// </summary>
        public static TelleraDataTable DataPagerByTop(int connNo, QueryNode queryNode, string primaryKey, string orderStr, int pageIndex, int pageSize, ref int totalNum)
        {
            MemoryStream stream = SerializeBase.SerializeObject(queryNode);
            List<object> list = Invoke<List<object>>("DataPagerByTop", new string[] { typeof(int).FullName, typeof(MemoryStream).FullName, typeof(string).FullName, typeof(string).FullName, typeof(int).FullName, typeof(int).FullName, typeof(int).FullName }, new object[] { connNo, stream, primaryKey, orderStr, pageIndex, pageSize, totalNum });
            totalNum = int.Parse(list[0].ToString());
            return (TelleraDataTable)list[1];
        }

        /// <summary>
        /// userId, rightId and rightColumn go before the node stream and orderBySql goes after it;
        /// the six type names must match the six values in order.
        /// </summary>
        public static TelleraDataTable DataQueryByRight(int connNo, string userId, int rightId, string rightColumn, QueryNode queryNode, string orderBySql)
        {
            MemoryStream stream = SerializeBase.SerializeObject(queryNode);
            return Invoke<TelleraDataTable>("DataQueryByRight", new string[] { typeof(int).FullName, typeof(string).FullName, typeof(int).FullName, typeof(string).FullName, typeof(MemoryStream).FullName, typeof(string).FullName }, new object[] { connNo, userId, rightId, rightColumn, stream, orderBySql });
        }
        #endregion
    }
}
