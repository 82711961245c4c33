/*
 * Reads system-wide settings from the service named SystemParam. Each getter makes a parameterless
 * remote call and returns the reply as a string, except GetOnlineView, which passes an organ id.
 * Nothing is cached, so every call goes through the connector fetched once by the static
 * constructor.
 */
using System.Data;

namespace Dorsavo.AppService
{
    public static class SystemParam
    {
        static ConnectorBase _connector;
        static SystemParam()
        {
            _connector = ConnectorBase.GetConnector();
        }

        public static T Invoke<T>(string methodName, string[] argumentTypes, object[] arguments)
        {
            return _connector.Invoke<T>(string.Empty, "SystemParam", methodName, argumentTypes, arguments);
        }

        #region
        public static string GetAdminId()
        {
            return Invoke<string>("GetAdminId", null, null);
        }
        #endregion

        public static string GetSSOFlag()
        {
            return Invoke<string>("GetSSOFlag", null, null);
        }

        public static string GetLoginType()
        {
            return Invoke<string>("GetLoginType", null, null);
        }

        public static string GetNewIDType()
        {
            return Invoke<string>("GetNewIDType", null, null);
        }

        public static string GetPswdPolicy()
        {
            return Invoke<string>("GetPswdPolicy", null, null);
        }

        #region 在线用户
        /// <summary>
        /// Returns a plain DataTable, unlike the TelleraDataTable used elsewhere.
        /// </summary>
        public static DataTable GetOnlineView(int organId)
        {
            // organId is the only argument, listed under the int type name, and the reply is typed
            // as a DataTable.
            return Invoke<DataTable>("GetOnlineView", new string[] { typeof(int).FullName }, new object[] { organId });
        }
        #endregion
    }
}
