/*
 * Exposes the designer's back-end calls as static methods. Each method forwards its method name,
 * the CLR type names of its parameters and the argument values to one connector obtained in the
 * static constructor. Results come back typed through Invoke<T>, and void calls go through the
 * plain Invoke.
 */
using System;
using System.Collections.Generic;
using Dorsavo.AppService;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;

namespace Dorsavo.Platform.Services
{
    /// <summary>
    /// 平台设计器后台服务
    /// </summary>
    public static class PlatformDesingerService
    {
        /// <summary>
        /// Shared by every call for the life of the process; it is set once and never replaced.
        /// </summary>
        private static ConnectorBase _connector;

        static PlatformDesingerService()
        {
            // An exception here surfaces as TypeInitializationException, and every later use of
            // the class fails the same way.
            _connector = ConnectorBase.GetConnector();
        }

        private static void Invoke(string methodName, string[] argumentTypes, object[] arguments)
        {
            // The empty first argument and the fixed service name are the same for every call;
            // only the method, types and values vary.
            _connector.Invoke(string.Empty, "PlatformDesingerService", methodName, argumentTypes, arguments);
        }

        private static T Invoke<T>(string methodName, string[] argumentTypes, object[] arguments)
        {
            return _connector.Invoke<T>(string.Empty, "PlatformDesingerService", methodName, argumentTypes, arguments);
        }

        /// <summary>
        /// 查询方案：方案、参数、显示列、明细、子页签五个表
        /// </summary>
        public static TelleraDataSet QueryCreator_Scheme_GetQueryScheme(int menuId, int subId)
        {
            // Each type name must match the parameter at the same position, and both arrays must
            // have the same length; int maps to System.Int32.
            return Invoke<TelleraDataSet>("QueryCreator_Scheme_GetQueryScheme", new string[] { "System.Int32", "System.Int32" }, new object[] { menuId, subId });
        }

        /// <summary>
        /// 删除“我发出的”提醒消息
        /// </summary>
        public static void Public_AwakeMsg_More_Delete(long msgId)
        {
            // The id is long, so its type name is System.Int64, not System.Int32.
            Invoke("Public_AwakeMsg_More_Delete", new string[] { "System.Int64" }, new object[] { msgId });
        }

        /// <summary>
        /// 公告列表：[0] 当前页的公告表，[1] 总数
        /// </summary>
        public static List<object> Public_Bulletin_List_DataLoad(string userId, string whereSql, int currPageNo, int pageSize)
        {
            // The paging values are passed through unchanged.
            return Invoke<List<object>>("Public_Bulletin_List_DataLoad", new string[] { "System.String", "System.String", "System.Int32", "System.Int32" }, new object[] { userId, whereSql, currPageNo, pageSize });
        }

        /// <summary>
        /// 删除我发布的公告
        /// </summary>
        public static void DeleteBulletinForMy(long biId)
        {
            Invoke("DeleteBulletinForMy", new string[] { "System.Int64" }, new object[] { biId });
        }

        /// <summary>
        /// 我的收藏：[0] 用户的收藏树，[1] 共享的收藏
        /// </summary>
        public static TelleraDataSet Public_MyFavorite_ShowFavoriteTree(string userId)
        {
            return Invoke<TelleraDataSet>("Public_MyFavorite_ShowFavoriteTree", new string[] { "System.String" }, new object[] { userId });
        }

        /// <summary>
        /// 用户的快捷菜单(MENU_ID, MENU_NAME)
        /// </summary>
        public static TelleraDataTable Public_Shortcut_DataRefresh(string userId)
        {
            return Invoke<TelleraDataTable>("Public_Shortcut_DataRefresh", new string[] { "System.String" }, new object[] { userId });
        }

        /// <summary>
        /// 删除已无权使用的快捷菜单
        /// </summary>
        public static void Public_Shortcut_MenuButton_Click(string userId, int menuId)
        {
            Invoke("Public_Shortcut_MenuButton_Click", new string[] { "System.String", "System.Int32" }, new object[] { userId, menuId });
        }

        /// <summary>
        /// 删除查询方案及其子方案
        /// </summary>
        public static void Tellera401_Delete(int menuId)
        {
            Invoke("Tellera401_Delete", new string[] { "System.Int32" }, new object[] { menuId });
        }

        /// <summary>
        /// 删除子方案
        /// </summary>
        public static void Tellera401_Save_btnSubDelete_Click(int menuId, int subId)
        {
            Invoke("Tellera401_Save_btnSubDelete_Click", new string[] { "System.Int32", "System.Int32" }, new object[] { menuId, subId });
        }

        /// <summary>
        /// 增加方案；返回空串为成功，否则为错误信息
        /// </summary>
        public static string Tellera401_Save_SaveAddedSchemeData(List<EDbParameter> ps)
        {
            // The generic parameter type is named by typeof(...).FullName, which includes the
            // assembly-qualified type argument, rather than by a hand-written string.
            return Invoke<string>("Tellera401_Save_SaveAddedSchemeData", new string[] { typeof(List<EDbParameter>).FullName }, new object[] { ps });
        }

        /// <summary>
        /// 增加子方案；返回空串为成功，否则为错误信息
        /// </summary>
        public static string Tellera401_Save_SaveAddedSubData(List<EDbParameter> ps)
        {
            return Invoke<string>("Tellera401_Save_SaveAddedSubData", new string[] { typeof(List<EDbParameter>).FullName }, new object[] { ps });
        }

        /// <summary>
        /// 保存方案或子方案的修改；返回空串为成功，否则为错误信息
        /// </summary>
        public static string Tellera401_Save_SaveEditData(int nodeType, List<EDbParameter> ps)
        {
            // nodeType travels before the parameter list, in the same order in both arrays.
            return Invoke<string>("Tellera401_Save_SaveEditData", new string[] { "System.Int32", typeof(List<EDbParameter>).FullName }, new object[] { nodeType, ps });
        }

        /// <summary>
        /// 子方案表(结构与数据)
        /// </summary>
        public static TelleraDataTable Tellera401_Show_GetSubSchemeTable()
        {
            // There are no parameters, so null is passed for both the type names and the values.
            return Invoke<TelleraDataTable>("Tellera401_Show_GetSubSchemeTable", null, null);
        }

        /// <summary>
        /// 方案的编辑数据：方案、参数、显示列、明细、子页签五个表
        /// </summary>
        public static TelleraDataSet Tellera401_Show_GetDynamicSet(int menuId, int subId)
        {
            return Invoke<TelleraDataSet>("Tellera401_Show_GetDynamicSet", new string[] { "System.Int32", "System.Int32" }, new object[] { menuId, subId });
        }

        /// <summary>
        /// 首页模板配置：[0] 可用区块，[1] 模板页已用区块
        /// </summary>
        public static TelleraDataSet Tellera402_Config_PageLoaded(string internalId)
        {
            // internalId is a string here, so its type name is System.String.
            return Invoke<TelleraDataSet>("Tellera402_Config_PageLoaded", new string[] { "System.String" }, new object[] { internalId });
        }
    }
}
