/*
 * Turns calls on the remote service named GlobalService into typed static methods for login and
 * logout, heartbeats, user menus, system and configuration values, dictionary and category tables,
 * sequence ids, rights checks and logging. Each wrapper passes its parameter type names and values
 * to Invoke as two parallel arrays, or null for both when it has none. Invoke forwards them
 * through the single connector set up in the static constructor. Two logging flags are fetched
 * once and kept in static fields, and WriteMenuLog reads one of them before calling out.
 */
using System;
using System.Collections.Generic;

using Dorsavo.DataEntity;
using Dorsavo.Common;

namespace Dorsavo.AppService
{
    public static class GlobalService
    {
        /// <summary>
        /// Null means not fetched yet. The first IsRecordLoginLog call stores the remote answer
        /// here, and later calls return it for the rest of the process without asking again.
        /// </summary>
        private static bool? _isRecordLoginLog = null;
        public static bool IsRecordLoginLog()
        {
            if (!_isRecordLoginLog.HasValue)
            {
                bool b = Invoke<bool>("IsRecordLoginLog", null, null);
                _isRecordLoginLog = b;
            }
            return _isRecordLoginLog.Value;
        }
        /// <summary>
        /// Same lazy cache as the login-log flag. WriteMenuLog reads it, so when menu logging is
        /// off, only the first WriteMenuLog call reaches the connector.
        /// </summary>
        private static bool? _isRecordMenuLog = null;
        public static bool IsRecordMenuLog()
        {
            if (_isRecordMenuLog == null)
            {
                bool b = Invoke<bool>("IsRecordMenuLog", null, null);
                _isRecordMenuLog = b;
            }
            return _isRecordMenuLog.Value;
        }
        #region 公共静态方法
        /// <summary>
        /// Assigned once by the static constructor, which the language runs before any static
        /// member of the class is used; every call in this class shares it.
        /// </summary>
        static ConnectorBase _connector;
        static GlobalService()
        {
            _connector = ConnectorBase.GetConnector();
        }

        /// <summary>
        /// Entry i of argumentTypes is the FullName of the type of arguments[i], so both arrays
        /// must keep the same length and order. The empty string fills the connector's first
        /// parameter, and the service name is fixed here.
        /// </summary>
        public static void Invoke(string methodName, string[] argumentTypes, object[] arguments)
        {
            _connector.Invoke(string.Empty, "GlobalService", methodName, argumentTypes, arguments);
        }

        /// <summary>
        /// Same as the void form, but returns the connector's reply as T, so callers must choose
        /// the T that the remote method actually returns.
        /// </summary>
        public static T Invoke<T>(string methodName, string[] argumentTypes, object[] arguments)
        {
            return _connector.Invoke<T>(string.Empty, "GlobalService", methodName, argumentTypes, arguments);
        }
        #endregion

        public static void SendHeartbeat(string token)
        {
            Invoke("SendHeartbeat", new string[] { typeof(string).FullName }, new object[] { token });
        }

        public static LoginUserInfo GetUserInfo(bool checkLogin)
        {
            return Invoke<LoginUserInfo>("GetUserInfo", new string[] { typeof(bool).FullName }, new object[] { checkLogin });
        }

        public static void LogoutSystem(string token, bool isReset)
        {
            Invoke("LogoutSystem", new string[] { typeof(string).FullName, typeof(bool).FullName }, new object[] { token, isReset });
        }

        /// <summary>
        /// The five values map by position to the five type names, with attachValues sent as a
        /// Dictionary&lt;string, string&gt;. The reply is an untyped List&lt;object&gt; whose
        /// layout callers must know.
        /// </summary>
        public static List<object> LoginSystem(string loginName, string inputPswd, bool isCheckPswd, bool isForceLogin, Dictionary<string, string> attachValues)
        {
            return Invoke<List<object>>("LoginSystem", new string[] { typeof(string).FullName, typeof(string).FullName, typeof(bool).FullName, typeof(bool).FullName, typeof(Dictionary<string, string>).FullName }, new object[] { loginName, inputPswd, isCheckPswd, isForceLogin, attachValues });
        }

        public static List<object> GetUserMenus()
        {
            return Invoke<List<object>>("GetUserMenus", null, null);
        }

        public static List<object> GetSysParam(int param_id, string defvalue)
        {
            return Invoke<List<object>>("GetSysParam", new string[] { typeof(int).FullName, typeof(string).FullName }, new object[] { param_id, defvalue });
        }

        public static TelleraDataTable GetDictTable(int dictType, string entCode)
        {
            return Invoke<TelleraDataTable>("GetDictTable", new string[] { typeof(int).FullName, typeof(string).FullName }, new object[] { dictType, entCode });
        }
        /// <summary>
        /// Sends the whole dictTypes list in one remote call instead of one GetDictTable call per
        /// type.
        /// </summary>
        public static Dictionary<int, TelleraDataTable> GetDictTables(List<int> dictTypes, string entCode)
        {
            return Invoke<Dictionary<int, TelleraDataTable>>("GetDictTables", new string[] { typeof(List<int>).FullName, typeof(string).FullName }, new object[] { dictTypes, entCode });
        }
        public static TelleraDataTable GetDictTableForSelecter(int dictType, string entCode)
        {
            return Invoke<TelleraDataTable>("GetDictTableForSelecter", new string[] { typeof(int).FullName, typeof(string).FullName }, new object[] { dictType, entCode });
        }
        public static TelleraDataTable GetCategoryTable(int typeId, string entCode)
        {
            return Invoke<TelleraDataTable>("GetCategoryTable", new string[] { typeof(int).FullName, typeof(string).FullName }, new object[] { typeId, entCode });
        }
        /// <summary>
        /// categoryCode defaults to the empty string, which is still sent as a real value, so the
        /// four type names always meet four values.
        /// </summary>
        public static TelleraDataTable GetCategoryTableByBusiRight(int typeId, string entCode, string userId, string categoryCode = "")
        {
            return Invoke<TelleraDataTable>("GetCategoryTableByBusiRight", new string[] { typeof(int).FullName, typeof(string).FullName, typeof(string).FullName, typeof(string).FullName }, new object[] { typeId, entCode, userId, categoryCode });
        }
        public static TelleraDataTable GetCategoryTableByQueryRight(int typeId, string entCode, string userId, string categoryCode = "")
        {
            return Invoke<TelleraDataTable>("GetCategoryTableByQueryRight", new string[] { typeof(int).FullName, typeof(string).FullName, typeof(string).FullName, typeof(string).FullName }, new object[] { typeId, entCode, userId, categoryCode });
        }

        /// <summary>
        /// defValue travels with the request rather than being applied here, and the reply is a
        /// List&lt;object&gt; rather than a single string.
        /// </summary>
        public static List<object> GetConfigValue(long configId, string entCode, string defValue)
        {
            return Invoke<List<object>>("GetConfigValue", new string[] { typeof(long).FullName, typeof(string).FullName, typeof(string).FullName }, new object[] { configId, entCode, defValue });
        }
        public static List<string> GetConfigValues(List<long> configIds, string entCode)
        {
            return Invoke<List<string>>("GetConfigValues", new string[] { typeof(List<long>).FullName, typeof(string).FullName }, new object[] { configIds, entCode });
        }
        public static bool SetConfigValue(long configId, string entCode, string configValue, int manageFlag, string configDesc)
        {
            return Invoke<bool>("SetConfigValue", new string[] { typeof(long).FullName, typeof(string).FullName, typeof(string).FullName, typeof(int).FullName, typeof(string).FullName }, new object[] { configId, entCode, configValue, manageFlag, configDesc });
        }

        public static List<object> GetSequenceMaxId(int aSeqID)
        {
            return Invoke<List<object>>("GetSequenceMaxId", new string[] { typeof(int).FullName }, new object[] { aSeqID });
        }

        /// <summary>
        /// All three GetSequenceMaxIds overloads use one remote method name and differ only in the
        /// type-name array sent, which is what tells the requests apart. If an overload's parameter
        /// types change, its type-name array must change with them.
        /// </summary>
        public static List<string> GetSequenceMaxIds(int aSeqID, int count)
        {
            return Invoke<List<string>>("GetSequenceMaxIds", new string[] { typeof(int).FullName, typeof(int).FullName }, new object[] { aSeqID, count });
        }

        public static List<string> GetSequenceMaxIds(List<int> aSeqIDs)
        {
            return Invoke<List<string>>("GetSequenceMaxIds", new string[] { typeof(List<int>).FullName }, new object[] { aSeqIDs });
        }

        public static Dictionary<int, List<string>> GetSequenceMaxIds(Dictionary<int, int> aSeqIDs)
        {
            return Invoke<Dictionary<int, List<string>>>("GetSequenceMaxIds", new string[] { typeof(Dictionary<int, int>).FullName }, new object[] { aSeqIDs });
        }

        /// <summary>
        /// A null, empty or whitespace-only entCode is replaced by the current user's EntCode
        /// before sending. For example, GetCityTable(" ") sends LoginUserInfo.Current.EntCode with
        /// userId "".
        /// </summary>
        public static TelleraDataTable GetCityTable(string entCode, string userId = "")
        {
            //在获取系统参数的时候，登录用户还未被创建出来，无法判断出LoginUserInfo.Current.EntCode。
            if (string.IsNullOrWhiteSpace(entCode))
                entCode = LoginUserInfo.Current.EntCode;
            return Invoke<TelleraDataTable>("GetCityTable", new string[] { typeof(string).FullName, typeof(string).FullName }, new object[] { entCode, userId });
        }

        /// <summary>
        /// Same blank-entCode fallback as GetCityTable.
        /// </summary>
        public static TelleraDataTable GetOrganTable(string entCode, string userId = "")
        {
            //在获取系统参数的时候，登录用户还未被创建出来，无法判断出LoginUserInfo.Current.EntCode。
            if (string.IsNullOrWhiteSpace(entCode))
                entCode = LoginUserInfo.Current.EntCode;
            return Invoke<TelleraDataTable>("GetOrganTable", new string[] { typeof(string).FullName, typeof(string).FullName }, new object[] { entCode, userId });
        }

        /// <summary>
        /// Same blank-entCode fallback as GetCityTable.
        /// </summary>
        public static TelleraDataTable GetRoleTable(string entCode, string userId = "")
        {
            //在获取系统参数的时候，登录用户还未被创建出来，无法判断出LoginUserInfo.Current.EntCode。
            if (string.IsNullOrWhiteSpace(entCode))
                entCode = LoginUserInfo.Current.EntCode;
            return Invoke<TelleraDataTable>("GetRoleTable", new string[] { typeof(string).FullName, typeof(string).FullName }, new object[] { entCode, userId });
        }

        #region 权限相关
        /// <summary>
        /// Rights lookups go to the connector on every call; unlike the two logging flags, nothing
        /// is cached here.
        /// </summary>
        public static bool HasMenuRight(int menuId)
        {
            return Invoke<bool>("HasMenuRight", new string[] { typeof(int).FullName }, new object[] { menuId });
        }

        public static List<string> GetFuncRight(int menuId)
        {
            return Invoke<List<string>>("GetFuncRight", new string[] { typeof(int).FullName }, new object[] { menuId });
        }

        public static TelleraDataTable GetMenuRightUsers(string entCode, int menuId)
        {
            return Invoke<TelleraDataTable>("GetMenuRightUsers", new string[] { typeof(string).FullName, typeof(int).FullName }, new object[] { entCode, menuId });
        }

        public static TelleraDataTable GetFuncRightUsers(string entCode, int menuId, int rightPos)
        {
            return Invoke<TelleraDataTable>("GetFuncRightUsers", new string[] { typeof(string).FullName, typeof(int).FullName, typeof(int).FullName }, new object[] { entCode, menuId, rightPos });
        }
        #endregion

        /// <summary>
        /// Sends isEnter plus two empty strings to fill the three-entry signature. Unlike
        /// WriteMenuLog, it does not consult the cached login-log flag, so the remote call is made
        /// every time.
        /// </summary>
        public static bool WriteLoginLog(bool isEnter)
        {
            return Invoke<bool>("WriteLoginLog", new string[] { typeof(bool).FullName, typeof(string).FullName, typeof(string).FullName }, new object[] { isEnter, string.Empty, string.Empty });
        }

        public static bool WriteMenuLog(int menuID)
        {
            // When menu logging is off, this returns true without a remote call, so the caller
            // cannot tell a skipped write from a successful one.
            if (!IsRecordMenuLog())
            {
                return true;
            }
            return Invoke<bool>("WriteMenuLog", new string[] { typeof(int).FullName }, new object[] { menuID });
        }

        public static void WriteHSErrorLog(string errMsg, string stackTrace)
        {
            Invoke("WriteHSErrorLog", new string[] { typeof(string).FullName, typeof(string).FullName }, new object[] { errMsg, stackTrace });
        }

        public static bool SendErrorMail(string subject, string errorMsg)
        {
            // This is the only method here that swallows failures: any exception from the
            // connector becomes false, so reporting an error cannot raise a new one to the caller.
            try
            {
                return Invoke<bool>("SendErrorMail", new string[] { typeof(string).FullName, typeof(string).FullName }, new object[] { subject, errorMsg });
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static string EncryptPswd(string password)
        {
            return Invoke<string>("EncryptPswd", new string[] { typeof(string).FullName }, new object[] { password });
        }
    }
}
