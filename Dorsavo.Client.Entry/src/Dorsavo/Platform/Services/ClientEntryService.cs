/*
 * Client-side proxy whose public methods each forward one call to a remote service registered as
 * "ClientEntryService". The calls cover menu images, favorite trees, shortcut menus, enterprise
 * logos and user head file names. Every call goes through one shared connector. Each call sends
 * two parallel arrays: the full CLR type names, which identify the remote overload, and the
 * argument values in the same order.
 */
using System;

using Dorsavo.AppService;
using Dorsavo.DataEntity;

namespace Dorsavo.Platform.Services
{
    /// <summary>
    /// 客户端入口服务代理
    /// </summary>
    internal static class ClientEntryService
    {
        private static ConnectorBase _connector;

        /// <summary>
        /// The connector is fetched once, when the class is first used, and every proxy method then
        /// shares it.
        /// </summary>
        static ClientEntryService()
        {
            _connector = ConnectorBase.GetConnector();
        }

        /// <summary>
        /// Both helpers pass the same empty first argument and fixed service name; only the method
        /// name and arguments vary per call.
        /// </summary>
        private static void Invoke(string methodName, string[] argumentTypes, object[] arguments)
        {
            _connector.Invoke(string.Empty, "ClientEntryService", methodName, argumentTypes, arguments);
        }

        /// <summary>
        /// Form used for calls that return a value; the reply comes back typed as T.
        /// </summary>
        private static T Invoke<T>(string methodName, string[] argumentTypes, object[] arguments)
        {
            return _connector.Invoke<T>(string.Empty, "ClientEntryService", methodName, argumentTypes, arguments);
        }

        public static byte[] GetMenuImage(int menuId)
        {
            return Invoke<byte[]>("GetMenuImage", new string[] { "System.Int32" }, new object[] { menuId });
        }

        public static TelleraDataSet QueryFavoriteTree(string userId, bool includeOtherData)
        {
            return Invoke<TelleraDataSet>("QueryFavoriteTree", new string[] { "System.String", "System.Boolean" }, new object[] { userId, includeOtherData });
        }

        public static void DeleteFavoriteTree(string userId, string code)
        {
            Invoke("DeleteFavoriteTree", new string[] { "System.String", "System.String" }, new object[] { userId, code });
        }

        public static TelleraDataTable QueryShortcutMenu(string userId, bool isOnlyMenuID)
        {
            return Invoke<TelleraDataTable>("QueryShortcutMenu", new string[] { "System.String", "System.Boolean" }, new object[] { userId, isOnlyMenuID });
        }

        public static void SwitchShortMenuOrder(string userId, int currMenuId, int switchMenuId)
        {
            // The user id and both menu ids travel in one call, in the order given by the type
            // array.
            Invoke("SwitchShortMenuOrder", new string[] { "System.String", "System.Int32", "System.Int32" }, new object[] { userId, currMenuId, switchMenuId });
        }

        public static void DeleteShortMenu(string userId, int currMenuId)
        {
            Invoke("DeleteShortMenu", new string[] { "System.String", "System.Int32" }, new object[] { userId, currMenuId });
        }

        public static void InsertShortMenu(string userId, int currMenuId)
        {
            Invoke("InsertShortMenu", new string[] { "System.String", "System.Int32" }, new object[] { userId, currMenuId });
        }

        public static byte[] GetEntLogoBytes(string entCode)
        {
            return Invoke<byte[]>("GetEntLogoBytes", new string[] { "System.String" }, new object[] { entCode });
        }

        public static string GetUserHeadFilename(string userId)
        {
            return Invoke<string>("GetUserHeadFilename", new string[] { "System.String" }, new object[] { userId });
        }
    }
}
