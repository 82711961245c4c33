/*
 * Client-side proxy for the remote ECS_Article_Service. Each public static method forwards its
 * arguments to the connector under the same method name, along with the full .NET type names of
 * the parameters in matching order. A static constructor fetches one shared connector before any
 * call, so every method goes through the same ConnectorBase instance; the instance constructor
 * does nothing, since no member uses instance state.
 */
using System;
using System.Collections.Generic;
using Dorsavo.DataEntity;
using Dorsavo.AppService;

namespace Dorsavo.CarSteward.Services
{
    public class ECS_Article_Service
    {
        /// <summary>
        /// Shared by every call; set once by the static constructor, which runs before any static
        /// member is used.
        /// </summary>
        static ConnectorBase _connector;

        #region 构造方法

        public ECS_Article_Service()
        {
   
        }

        static ECS_Article_Service()
        {
            _connector = ConnectorBase.GetConnector();
        }

        #endregion

        #region 调用方法

        /// <summary>
        /// Sends the call with String.Empty first and the fixed name ECS_Article_Service as the
        /// service, and discards any reply; used by the void operations.
        /// </summary>
        static void Invoke(string methodName, string[] argumentTypes, object[] arguments)
        {
            _connector.Invoke(String.Empty, "ECS_Article_Service", methodName, argumentTypes, arguments);
        }

        /// <summary>
        /// Same routing as Invoke, but returns the reply typed as T.
        /// </summary>
        static T Invoke<T>(string methodName, string[] argumentTypes, object[] arguments)
        {
            return _connector.Invoke<T>(String.Empty, "ECS_Article_Service", methodName, argumentTypes, arguments);
        }

        #endregion

        /// <summary>
        /// 分页查询文章信息
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="totalNum"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        public static List<object> DocTable_PageQuery(int pageIndex, int pageSize, int totalNum, int state)
        {
            // The four Int32 type names pair by position with pageIndex, pageSize, totalNum and
            // state, so both arrays must be reordered together.
            return Invoke<List<Object>>("DocTable_PageQuery", new string[] { typeof(Int32).FullName, typeof(Int32).FullName, typeof(Int32).FullName, typeof(Int32).FullName }, new object[] { pageIndex, pageSize, totalNum, state });
        }

        /// <summary>
        /// 根据查找文本查询文章信息
        /// </summary>
        /// <param name="state"></param>
        /// <param name="topCount"></param>
        /// <param name="findText"></param>
        public static Dorsavo.DataEntity.TelleraDataTable QueryDocTableByFind(int state, int topCount, string findText)
        {
            return Invoke<TelleraDataTable>("QueryDocTableByFind", new string[] { typeof(Int32).FullName, typeof(Int32).FullName, typeof(String).FullName }, new object[] { state, topCount, findText });
        }

        /// <summary>
        /// 查询文章页面表，文章附件表
        /// </summary>
        /// <param name="docId"></param>
        /// <returns></returns>
        public static TelleraDataSet QueryDocDetails(int docId)
        {
            return Invoke<TelleraDataSet>("QueryDocDetails", new string[] { typeof(Int32).FullName }, new object[] { docId });
        }

        /// <summary>
        /// 添加文章页面，生成文章主表记录，返回主表 Key_Id
        /// </summary>
        /// <param name="title"></param>
        public static int DocMasterAdd(string title)
        {
            // Returns the server's new id as int, whereas DocAttachAdd reads its id as long.
            return Invoke<int>("DocMasterAdd", new string[] { typeof(String).FullName }, new object[] { title });
        }

        /// <summary>
        /// 文章添加，生成文章附件表记录，返回附件 Key_Id
        /// </summary>
        /// <param name="docId"></param>
        /// <param name="orderNum"></param>
        /// <param name="type"></param>
        public static long DocAttachAdd(int docId, int orderNum,int type)
        {
            return Invoke<long>("DocAttachAdd", new string[] { typeof(Int32).FullName, typeof(Int32).FullName, typeof(Int32).FullName }, new object[] { docId, orderNum,type });
        }

        /// <summary>
        /// 删除文章
        /// </summary>
        /// <param name="docId"></param>
        public static void DocDelete(int docId)
        {
            // DocDelete, DocPublish and DocWithdraw share one shape: a single Int32 docId and no
            // reply.
            Invoke("DocDelete", new string[] { typeof(Int32).FullName }, new object[] { docId });
        }

        /// <summary>
        /// 发布
        /// </summary>
        /// <param name="docId"></param>
        public static void DocPublish(int docId)
        {
            Invoke("DocPublish", new string[] { typeof(Int32).FullName }, new object[] { docId });
        }

        /// <summary>
        /// 撤回操作
        /// </summary>
        /// <param name="docId"></param>
        public static void DocWithdraw(int docId)
        {
            Invoke("DocWithdraw", new string[] { typeof(Int32).FullName }, new object[] { docId });
        }
    }
}
