/*
 * Client proxy for the remote workflow engine. It covers node and instance queries, permission
 * checks, and the three state-changing calls FlowRoute, FlowComplete and FlowCancel. Simple
 * queries pass strings and ints straight through Invoke or Invoke<T>, which name the service
 * IWorkflowEngineService to the shared connector. The three state-changing calls first turn each
 * QueryNode into its own MemoryStream with SerializeBase.SerializeObject, and the
 * ParameterCollection into one stream with ParameterCollection.SerializeObject. They then send the
 * list of node streams and the parameter stream as their last two arguments.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using System.IO;

using Dorsavo.DataEntity;
using Dorsavo.Query;

namespace Dorsavo.AppService
{
    /// <summary>
    /// 工作流引擎接口
    /// </summary>
    public static class WorkflowEngineService
    {
        /// <summary>
        /// One connector shared by all calls, written only by the static constructor.
        /// </summary>
        private static ConnectorBase _connector;

        /// <summary>
        /// Runs once before the class is first used. If GetConnector throws, every later call into
        /// this class raises TypeInitializationException.
        /// </summary>
        static WorkflowEngineService()
        {
            _connector = ConnectorBase.GetConnector();
        }
        /// <summary>
        /// 调用webService方法
        /// </summary>
        /// <param name="methodName">方法名称</param>
        /// <param name="argumentTypes">参数类型列表</param>
        /// <param name="arguments">参数值列表</param>
        public static void Invoke(string methodName, string[] argumentTypes, object[] arguments)
        {
            // The service name literal here carries a leading I, IWorkflowEngineService, unlike
            // the other proxy classes. This literal is what reaches the connector.
            _connector.Invoke(string.Empty, "IWorkflowEngineService", methodName, argumentTypes, arguments);
        }
        /// <summary>
        /// 调用webService方法
        /// </summary>
        /// <param name="methodName">方法名称</param>
        /// <param name="argumentTypes">参数类型列表</param>
        /// <param name="arguments">参数值列表</param>
        public static T Invoke<T>(string methodName, string[] argumentTypes, object[] arguments)
        {
            // Typed counterpart of the void helper above, with the same service name; it is used
            // by every query that returns a table or bool.
            return _connector.Invoke<T>(string.Empty, "IWorkflowEngineService", methodName, argumentTypes, arguments);
        }

        #region 工作流业务接口

        /// <summary>
        /// 查询业务节点关联
        /// </summary>
        /// <param name="entCode">企业编码</param>
        /// <param name="busiId">业务类型</param>
        /// <returns>业务节点关联表</returns>
        public static TelleraDataTable QueryBusiNodeTable(string entCode, int busiId)
        {
            // entCode first, then busiId as System.Int32. SetBusiNodeEnabled starts with the same
            // two values.
            return Invoke<TelleraDataTable>("QueryBusiNodeTable", new string[] { "System.String", "System.Int32" }, new object[] { entCode, busiId });
        }
        /// <summary>
        /// 设置业务节点启用或禁用
        /// </summary>
        /// <param name="busiId">业务类型</param>
        /// <param name="nodeId">节点编号</param>
        /// <param name="value">启用或禁用</param>
        /// <param name="entCode">企业编码</param>
        public static void SetBusiNodeEnabled(string entCode, int busiId, int nodeId, bool value)
        {
            // The arrays follow the C# parameter order entCode, busiId, nodeId, then the bool
            // value as System.Boolean.
            Invoke("SetBusiNodeEnabled", new string[] { "System.String", "System.Int32", "System.Int32", "System.Boolean" }, new object[] { entCode, busiId, nodeId, value });
        }
        /// <summary>
        /// 获取实例的后续节点
        /// </summary>
        /// <param name="instId">实例编号</param>
        /// <returns>后续节点列表</returns>
        public static TelleraDataTable GetInstanceNextNode(string instId)
        {
            // The next, current, back and passed-node lookups are four separate server calls, and
            // each takes only the instance id.
            return Invoke<TelleraDataTable>("GetInstanceNextNode", new string[] { "System.String" }, new object[] { instId });
        }
        /// <summary>
        /// 获取实例的当前节点
        /// </summary>
        /// <param name="instId">实例编号</param>
        /// <returns>当前节点列表</returns>
        public static TelleraDataTable GetInstanceCurrentNode(string instId)
        {
            return Invoke<TelleraDataTable>("GetInstanceCurrentNode", new string[] { "System.String" }, new object[] { instId });
        }
        /// <summary>
        /// 获取实例的退回节点
        /// </summary>
        /// <param name="instId">实例编号</param>
        /// <returns>可退回节点列表</returns>
        public static TelleraDataTable GetInstanceBackNode(string instId)
        {
            return Invoke<TelleraDataTable>("GetInstanceBackNode", new string[] { "System.String" }, new object[] { instId });
        }
        /// <summary>
        /// 查询流程实例经过节点表
        /// </summary>
        /// <param name="instId">实例编号</param>
        /// <returns>流程实例节点表</returns>
        public static TelleraDataTable GetInstancePassNodes(string instId)
        {
            return Invoke<TelleraDataTable>("GetInstancePassNodes", new string[] { "System.String" }, new object[] { instId });
        }
        /// <summary>
        /// 获取用户拥有权限的工作流节点列表
        /// </summary>
        /// <param name="workflowId">工作流Id</param>
        /// <param name="userId">用户编号</param>
        /// <param name="nodeIds">工作节点编号</param>
        /// <returns>节点表</returns>
        public static TelleraDataTable GetFlowNodeList(int workflowId, string nodeIds, string userId)
        {
            // Values go in the C# parameter order workflowId, nodeIds, userId, with nodeIds sent
            // as one System.String.
            return Invoke<TelleraDataTable>("GetFlowNodeList", new string[] { "System.Int32", "System.String", "System.String" }, new object[] { workflowId, nodeIds, userId });
        }
        /// <summary>
        /// 获取用户拥有权限的工作流业务列表
        /// </summary>
        /// <param name="workflowId">工作流Id</param>
        /// <param name="userId">用户编号</param>
        /// <param name="busiIds">业务编号</param>
        /// <returns>业务表</returns>
        public static TelleraDataTable GetFlowBusiList(int workflowId, string busiIds, string userId)
        {
            // Same three-slot layout as GetFlowNodeList, with busiIds in place of nodeIds.
            return Invoke<TelleraDataTable>("GetFlowBusiList", new string[] { "System.Int32", "System.String", "System.String" }, new object[] { workflowId, busiIds, userId });
        }

        /// <summary>
        /// 获取业务实例列表
        /// </summary>
        /// <param name="entCode">企业编码</param>
        /// <param name="userId">用户编号</param>
        /// <param name="workflowId">工作流编号</param>
        /// <param name="nodeIds">节点编号</param>
        /// <param name="busiIds">业务编号</param>
        /// <returns>实例表</returns>
        public static TelleraDataTable GetFlowInstanceList(string entCode, string userId, int workflowId, string nodeIds, string busiIds)
        {
            // Five values: two strings, workflowId as System.Int32, then nodeIds and busiIds as
            // strings.
            return Invoke<TelleraDataTable>("GetFlowInstanceList", new string[] { "System.String", "System.String", "System.Int32", "System.String", "System.String" }, new object[] { entCode, userId, workflowId, nodeIds, busiIds });
        }
        /// <summary>
        /// 获取实例任务列表
        /// </summary>
        /// <param name="instId">实例编号</param>
        /// <returns>任务表</returns>
        public static TelleraDataTable GetInstanceTaskList(string instId)
        {
            return Invoke<TelleraDataTable>("GetInstanceTaskList", new string[] { "System.String" }, new object[] { instId });
        }

        /// <summary>
        /// 工作流流转
        /// </summary>
        /// <param name="currTimestamp">操作时间字符串</param>
        /// <param name="instId">实例编号</param>
        /// <param name="busiId">业务编号</param>
        /// <param name="currNodeId">办理节点编号</param>
        /// <param name="nextNodeId">目标转移节点编号</param>
        /// <param name="entityId">对象实体</param>
        /// <param name="routingMode">路由方式</param>
        /// <param name="nodes">流转参数节点集合，指定后续节点办理人列表</param>
        /// <param name="parameters">标记参数集合</param>
        public static void FlowRoute(string currTimestamp, string instId, int busiId, int currNodeId, int nextNodeId, string entityId, FlowRoutingMode routingMode, List<QueryNode> nodes, ParameterCollection parameters)
        {
            // Each QueryNode becomes its own stream, kept in the caller's order, so the server
            // receives one stream per node rather than one combined payload. nodes must not be
            // null, because foreach over a null list throws NullReferenceException; an empty list
            // sends an empty stream list.
            List<MemoryStream> nodesStream = new List<MemoryStream>();
            foreach (QueryNode node in nodes)
            {
                MemoryStream stream = SerializeBase.SerializeObject(node);
                nodesStream.Add(stream);
            }
            // All parameters go into a single stream, unlike the nodes, which get one stream each.
            MemoryStream procStream = ParameterCollection.SerializeObject(parameters);
            // The last type names come from typeof. The node list is described by the full generic
            // name of List<MemoryStream>, which embeds the assembly-qualified MemoryStream name,
            // and the parameter stream by System.IO.MemoryStream. routingMode is sent as the enum
            // value under FlowRoutingMode's full name.
            Invoke("FlowRoute", new string[] { "System.String", "System.String", "System.Int32", "System.Int32", "System.Int32", "System.String", typeof(FlowRoutingMode).FullName, typeof(List<MemoryStream>).FullName, typeof(MemoryStream).FullName }, new object[] { currTimestamp, instId, busiId, currNodeId, nextNodeId, entityId, routingMode, nodesStream, procStream });
        }
        /// <summary>
        /// 流程办理完成
        /// </summary>
        /// <param name="instId">实例编号</param>
        /// <param name="busiId">业务编号</param>
        /// <param name="nodeId">办理节点编号</param>
        /// <param name="entityId">对象实体</param>
        /// <param name="nodes">流转参数节点集合，指定后续节点办理人列表</param>
        /// <param name="parameters">标记参数集合</param>
        public static void FlowComplete(string instId, int busiId, int nodeId, string entityId, List<QueryNode> nodes, ParameterCollection parameters)
        {
            // Same per-node serialization as FlowRoute. FlowComplete sends a single nodeId and no
            // timestamp, next node or routing mode.
            List<MemoryStream> nodesStream = new List<MemoryStream>();
            foreach (QueryNode node in nodes)
            {
                MemoryStream stream = SerializeBase.SerializeObject(node);
                nodesStream.Add(stream);
            }
            MemoryStream procStream = ParameterCollection.SerializeObject(parameters);
            // Six entries: instId, busiId, nodeId, entityId, then the node stream list and the
            // parameter stream.
            Invoke("FlowComplete", new string[] { "System.String", "System.Int32", "System.Int32", "System.String", typeof(List<MemoryStream>).FullName, typeof(MemoryStream).FullName }, new object[] { instId, busiId, nodeId, entityId, nodesStream, procStream });
        }
        /// <summary>
        /// 流程办理取消
        /// </summary>
        /// <param name="instId">实例编号</param>
        /// <param name="busiId">业务编号</param>
        /// <param name="nodeId">办理节点编号</param>
        /// <param name="entityId">对象实体</param>
        /// <param name="nodes">流转参数节点集合，指定后续节点办理人列表</param>
        /// <param name="parameters">标记参数集合</param>
        public static void FlowCancel(string instId, int busiId, int nodeId, string entityId, List<QueryNode> nodes, ParameterCollection parameters)
        {
            // Builds the node streams exactly as FlowComplete does.
            List<MemoryStream> nodesStream = new List<MemoryStream>();
            foreach (QueryNode node in nodes)
            {
                MemoryStream stream = SerializeBase.SerializeObject(node);
                nodesStream.Add(stream);
            }
            MemoryStream procStream = ParameterCollection.SerializeObject(parameters);
            // Same six-entry layout as FlowComplete; only the method name differs.
            Invoke("FlowCancel", new string[] { "System.String", "System.Int32", "System.Int32", "System.String", typeof(List<MemoryStream>).FullName, typeof(MemoryStream).FullName }, new object[] { instId, busiId, nodeId, entityId, nodesStream, procStream });
        }

        /// <summary>
        /// 验证用户是否拥有工作节点权限
        /// </summary>
        /// <param name="entCode">企业编码</param>
        /// <param name="userId">用户编号</param>
        /// <param name="workflowId">工作流编号</param>
        /// <param name="nodeId">工作节点编号</param>
        /// <returns>有/没有节点权限</returns>
        public static bool HasWorkflowNodeRight(string entCode, string userId, int workflowId, int nodeId)
        {
            // Four values: entCode, userId, then workflowId and nodeId as System.Int32. The reply
            // is read as a bool.
            return Invoke<bool>("HasWorkflowNodeRight", new string[] { "System.String", "System.String", "System.Int32", "System.Int32" }, new object[] { entCode, userId, workflowId, nodeId });
        }
        /// <summary>
        /// 获取节点办理人
        /// </summary>
        /// <param name="entCode">企业编码</param>
        /// <param name="instId">实例编号</param>
        /// <param name="workflowId">工作流编号</param>
        /// <param name="nodeId">节点编号</param>
        /// <returns>节点办理人表</returns>
        public static TelleraDataTable GetWorkflowNodeUsers(string entCode, string instId, int workflowId, int nodeId)
        {
            // Same shape as HasWorkflowNodeRight, except the second string is instId rather than
            // userId. The reply is a table of users, not a bool.
            return Invoke<TelleraDataTable>("GetWorkflowNodeUsers", new string[] { "System.String", "System.String", "System.Int32",  "System.Int32" }, new object[] { entCode, instId, workflowId, nodeId });
        }
        #endregion
    }
}
