/*
 * A static client that forwards each call to the remote service named "ECS_OAFlow_Service" through
 * one connector shared by the whole class. Each public method sends the remote method name as a
 * string, plus two parallel arrays: the parameter type names and the values in the same order. The
 * calls cover flow setup (configs, nodes, receivers, visibility, publishing), the life of a flow
 * instance (create, save forms and attachments, submit, approve, reject, cancel, delete), the
 * signin queries and the instance statistics with their export. No method keeps state of its own
 * or checks its input; whatever the connector returns or throws reaches the caller unchanged.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Dorsavo.DataEntity;
using Dorsavo.AppService;

namespace Dorsavo.CarSteward.Services
{
    static class ECS_OAFlow_Service
    {
        /// <summary>
        /// Shared by every call in the class. It is set once by the static constructor, so it
        /// already holds the connector before any public method can run.
        /// </summary>
        static ConnectorBase _connector = null;
        /// <summary>
        /// Runs once, before the first member is used. If GetConnector throws, the runtime wraps
        /// the error in a TypeInitializationException, and the class then stays unusable for the
        /// rest of the application domain.
        /// </summary>
        static ECS_OAFlow_Service()
        {
            _connector = ConnectorBase.GetConnector();
        }

        // *****************【无返回值，不带业务账套】****************
        private static void Invoke(string methodName, string[] argumentTypes, object[] arguments)
        {
            // Both overloads put the same service name and an empty first argument in front of the
            // call, so a change to either has to be made in both overloads.
            _connector.Invoke(string.Empty, "ECS_OAFlow_Service", methodName, argumentTypes, arguments);
        }

        // *****************【带返回值，不带业务账套】****************
        private static T Invoke<T>(string methodName, string[] argumentTypes, object[] arguments)
        {
            // The caller chooses T, and it must match what the remote method returns. For example,
            // QueryFlowInstTable asks for List<Object>, and FlowInstCountExport asks for byte[].
            return _connector.Invoke<T>(string.Empty, "ECS_OAFlow_Service", methodName, argumentTypes, arguments);
        }

        public static TelleraDataTable QueryFlowConfigs()
        {
            // With no parameters, both arrays are empty. The two arrays must always have the same
            // length, because entry i of the type names describes entry i of the values.
            return Invoke<TelleraDataTable>("QueryFlowConfigs",new string[]{}, new object[] { });
        }

        public static TelleraDataTable AddFlowConfig(string flowName)
        {
            // Type names are written as CLR full names, such as "System.String", and they have to
            // line up with the boxed values that follow.
            return Invoke<TelleraDataTable>("AddFlowConfig", new string[] { "System.String" }, new object[] { flowName });
        }

        public static void SetFlowVisibleRang(int flowId, string organIds, string userIds, string rangDesc)
        {
            // The organ ids and the user ids each travel as one string. This proxy does not set or
            // check their format.
            Invoke("SetFlowVisibleRang", new string[] { "System.Int32", "System.String", "System.String", "System.String" }, new object[] { flowId, organIds, userIds, rangDesc });
        }

        public static void DeleteFlowConfig(string currUserId, int flowId, string userPswd)
        {
            // The order here is string, Int32, string, which differs from the C# parameter order
            // only in that flowId sits between the user id and the password.
            Invoke("DeleteFlowConfig", new string[] { "System.String", "System.Int32", "System.String" }, new object[] { currUserId, flowId, userPswd });
        }

        public static void SaveFlowForm(DynamicData flowData, TelleraDataTable formTable)
        {
            // Complex types are named by their full CLR names, so renaming or moving DynamicData
            // or TelleraDataTable changes what is sent.
            Invoke("SaveFlowForm", new string[] { typeof(DynamicData).FullName, typeof(TelleraDataTable).FullName }, new object[] { flowData, formTable });
        }

        public static TelleraDataTable QueryFlowNodes(int flowId)
        {
            return Invoke<TelleraDataTable>("QueryFlowNodes", new string[] { "System.Int32" }, new object[] { flowId });
        }

        public static TelleraDataTable AddFlowNode(int flowId, int currNodeNum, string nodeName)
        {
            // currNodeNum is sent as a plain Int32 next to flowId, and the result comes back as a
            // table.
            return Invoke<TelleraDataTable>("AddFlowNode", new string[] { "System.Int32", "System.Int32", "System.String" }, new object[] { flowId, currNodeNum, nodeName });
        }

        public static TelleraDataSet QueryFlowNodeUsers(int nodeId)
        {
            return Invoke<TelleraDataSet>("QueryFlowNodeUsers", new string[] { "System.Int32" }, new object[] { nodeId });
        }

        public static void SaveFlowNodeAndUsers(int flowId, TelleraDataTable nodeTable, List<Object> recvUserTables, List<Object> ccUserTables)
        {
            // For List<Object>, FullName includes the assembly-qualified name of the generic
            // argument. This string is therefore much longer than the primitive names used
            // elsewhere, and it depends on the runtime's own assembly identity.
            Invoke("SaveFlowNodeAndUsers", new string[] { "System.Int32", typeof(TelleraDataTable).FullName, typeof(List<Object>).FullName, typeof(List<Object>).FullName }, new object[] { flowId, nodeTable, recvUserTables, ccUserTables });
        }

        public static void PublishToAllEnt(int flowId, bool defIsStop)
        {
            // defIsStop is sent as a Boolean together with the flow being published.
            Invoke("PublishToAllEnt", new string[] { "System.Int32", "System.Boolean" }, new object[] { flowId, defIsStop });
        }

        public static TelleraDataTable AppQueryFlowConfigs(bool isMasterQuery)
        {
            return Invoke<TelleraDataTable>("AppQueryFlowConfigs", new string[] { "System.Boolean" }, new object[] { isMasterQuery });
        }

        /// <summary>
        /// The paging values pageIndex, pageSize and totalNum are passed through untouched. organId
        /// is a long, so its type name must be "System.Int64"; a boxed long described as
        /// "System.Int32" would not match. The result is a List&lt;Object&gt;, not a table.
        /// </summary>
        public static List<Object> QueryFlowInstTable(int pageIndex, int pageSize, int totalNum, int flowId, int instState, long organId, string createUserId, DateTime beginDate, DateTime endDate)
        {
            return Invoke<List<Object>>("QueryFlowInstTable", new string[] { "System.Int32", "System.Int32", "System.Int32", "System.Int32", "System.Int32", "System.Int64", "System.String", "System.DateTime", "System.DateTime" }, new object[] { pageIndex, pageSize, totalNum, flowId, instState, organId, createUserId, beginDate, endDate });
        }

        public static TelleraDataTable AppQuerySelfApproves(int topCount, bool isPending, int flowId, int instState, DateTime beginDate, DateTime endDate)
        {
            // topCount and isPending go first, followed by the same flow, state and date filters
            // that the two methods below use.
            return Invoke<TelleraDataTable>("AppQuerySelfApproves", new string[] { "System.Int32", "System.Boolean", "System.Int32", "System.Int32", "System.DateTime", "System.DateTime" }, new object[] { topCount, isPending, flowId, instState, beginDate, endDate });
        }

        public static TelleraDataTable AppQuerySelfApplys(int topCount, int flowId, int instState, DateTime beginDate, DateTime endDate)
        {
            return Invoke<TelleraDataTable>("AppQuerySelfApplys", new string[] { "System.Int32", "System.Int32", "System.Int32", "System.DateTime", "System.DateTime" }, new object[] { topCount, flowId, instState, beginDate, endDate });
        }

        public static TelleraDataTable AppQueryCCToMy(int topCount, int flowId, int instState, DateTime beginDate, DateTime endDate)
        {
            return Invoke<TelleraDataTable>("AppQueryCCToMy", new string[] { "System.Int32", "System.Int32", "System.Int32", "System.DateTime", "System.DateTime" }, new object[] { topCount, flowId, instState, beginDate, endDate });
        }

        public static TelleraDataTable AppQueryFlowInst(long instId)
        {
            // Instance ids are long ("System.Int64") throughout the class, while flow ids and node
            // ids are int ("System.Int32").
            return Invoke<TelleraDataTable>("AppQueryFlowInst", new string[] { "System.Int64" }, new object[] { instId });
        }

        public static TelleraDataTable AppQueryFlowForm(int flowId)
        {
            return Invoke<TelleraDataTable>("AppQueryFlowForm", new string[] { "System.Int32" }, new object[] { flowId });
        }

        public static void AppSetFlowIsStop(int flowId, bool isStop)
        {
            Invoke("AppSetFlowIsStop", new string[] { "System.Int32", "System.Boolean" }, new object[] { flowId, isStop });
        }

        public static TelleraDataTable AppCreateFlowInst(int flowId)
        {
            return Invoke<TelleraDataTable>("AppCreateFlowInst", new string[] { "System.Int32" }, new object[] { flowId });
        }

        public static TelleraDataTable AppRecreateFlowInst(long instId)
        {
            return Invoke<TelleraDataTable>("AppRecreateFlowInst", new string[] { "System.Int64" }, new object[] { instId });
        }

        public static TelleraDataSet AppQueryInstDetails(long instId)
        {
            // This call returns a data set, which can hold several tables, instead of the single
            // table that most queries return.
            return Invoke<TelleraDataSet>("AppQueryInstDetails", new string[] { "System.Int64" }, new object[] { instId });
        }

        public static TelleraDataTable AppQueryInstAttachs(long instId, long dataId)
        {
            return Invoke<TelleraDataTable>("AppQueryInstAttachs", new string[] { "System.Int64", "System.Int64" }, new object[] { instId, dataId });
        }

        public static void AppSaveInstForms(long instId, TelleraDataTable formTable)
        {
            Invoke("AppSaveInstForms", new string[] { "System.Int64", typeof(TelleraDataTable).FullName }, new object[] { instId, formTable });
        }

        public static void AppSaveInstAttachs(int flowId, long instId, long dataId, TelleraDataTable attachTable)
        {
            // Attachments are identified by three values: the flow, the instance and a data id.
            Invoke("AppSaveInstAttachs", new string[] { "System.Int32", "System.Int64", "System.Int64", typeof(TelleraDataTable).FullName }, new object[] { flowId, instId, dataId, attachTable });
        }

        public static TelleraDataSet AppQueryNodeReceivers(long instId, int flowId, int currOrderNum)
        {
            return Invoke<TelleraDataSet>("AppQueryNodeReceivers", new string[] { "System.Int64", "System.Int32", "System.Int32" }, new object[] { instId, flowId, currOrderNum });
        }

        public static void AppInstSubmit(long instId, int nextNodeId, string recvUserId, string recvUserName, TelleraDataTable formTable, string ccUserIds)
        {
            // The form table travels inside the submit call, so the form is sent in the same
            // request that moves the instance to nextNodeId. ccUserIds is a single string.
            Invoke("AppInstSubmit", new string[] { "System.Int64", "System.Int32", "System.String", "System.String", typeof(TelleraDataTable).FullName, "System.String" }, new object[] { instId, nextNodeId, recvUserId, recvUserName, formTable, ccUserIds });
        }

        public static void AppInstApprove(long instId, int nextNodeId, string recvUserId, string recvUserName, string dealRemark, string ccUserIds)
        {
            Invoke("AppInstApprove", new string[] { "System.Int64", "System.Int32", "System.String", "System.String", "System.String", "System.String" }, new object[] { instId, nextNodeId, recvUserId, recvUserName, dealRemark, ccUserIds });
        }

        public static String AppInstReject(long instId, string dealRemark)
        {
            // Of the instance actions, this is the only one that returns a value, which is a
            // string from the remote side.
            return Invoke<String>("AppInstReject", new string[] { "System.Int64", "System.String" }, new object[] { instId, dealRemark });
        }

        public static void AppInstCancel(long instId, string dealRemark)
        {
            Invoke("AppInstCancel", new string[] { "System.Int64", "System.String" }, new object[] { instId, dealRemark });
        }

        public static void AppInstDelete(long instId)
        {
            Invoke("AppInstDelete", new string[] { "System.Int64" }, new object[] { instId });
        }

        public static TelleraDataTable SigninQueryTable(long organId, string userId, DateTime beginDate, DateTime endDate)
        {
            return Invoke<TelleraDataTable>("SigninQueryTable", new string[] { "System.Int64", "System.String", "System.DateTime", "System.DateTime" }, new object[] { organId, userId, beginDate, endDate });
        }

        public static TelleraDataTable SigninStatistByOrgan(long organId, DateTime beginDate, DateTime endDate)
        {
            return Invoke<TelleraDataTable>("SigninStatistByOrgan", new string[] { "System.Int64", "System.DateTime", "System.DateTime" }, new object[] { organId, beginDate, endDate });
        }

        public static TelleraDataTable FlowInstCountStat(int flowId, long organId, string userId, DateTime beginTime, DateTime endTime)
        {
            // FlowInstCountStat and FlowInstDataStat take the same filter of flow, organ, user and
            // time range.
            return Invoke<TelleraDataTable>("FlowInstCountStat", 
                new string[] { "System.Int32", "System.Int64", "System.String", "System.DateTime", "System.DateTime" }, 
                new object[] { flowId, organId, userId, beginTime, endTime });
        }

        public static byte[] FlowInstCountExport(TelleraDataTable statTable, DateTime beginTime, DateTime endTime)
        {
            // The statistics table is sent back to the remote side together with the range, and
            // the call returns raw file bytes for the caller to store.
            return Invoke<byte[]>("FlowInstCountExport",
                new string[] { typeof(TelleraDataTable).FullName, "System.DateTime", "System.DateTime" },
                new object[] { statTable, beginTime, endTime });
        }

        public static TelleraDataTable FlowInstDataStat(int flowId, long organId, string userId, DateTime beginTime, DateTime endTime)
        {
            return Invoke<TelleraDataTable>("FlowInstDataStat",
                new string[] { "System.Int32", "System.Int64", "System.String", "System.DateTime", "System.DateTime" },
                new object[] { flowId, organId, userId, beginTime, endTime });
        }
    }
}
