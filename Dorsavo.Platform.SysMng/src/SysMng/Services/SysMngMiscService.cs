/*
 * A static client facade for system-management calls. Each public method packs its parameters into
 * two parallel arrays, one of type-name strings and one of boxed values, and forwards them under a
 * fixed method name to one of two private Invoke helpers. Both helpers pass the call to the single
 * connector obtained in the static constructor; the generic one returns the connector's typed
 * result and the other returns nothing. No public method validates, transforms or caches its
 * arguments. Most type names are literal strings such as "System.Int32", while two methods take
 * theirs from typeof(...).FullName.
 */
using System;
using System.Collections.Generic;
using Dorsavo.AppService;
using Dorsavo.DataEntity;

namespace Dorsavo.Platform.SysMng.Services
{
    /// <summary>
    /// 系统管理后台服务
    /// </summary>
    public static class SysMngMiscService
    {
        /// <summary>
        /// Every method goes through this single connector, shared by all calls.
        /// </summary>
        private static ConnectorBase _connector;

        /// <summary>
        /// The static constructor runs before first use. If GetConnector throws, the type fails to
        /// initialize and every later call throws TypeInitializationException.
        /// </summary>
        static SysMngMiscService()
        {
            // The field is assigned only here, and every method reads it without a null check, so
            // a null result from GetConnector would make each later call throw
            // NullReferenceException rather than fail at startup.
            _connector = ConnectorBase.GetConnector();
        }

        /// <summary>
        /// Calls are routed by the fixed service name plus methodName. argumentTypes must give one
        /// type name per argument, in the same order and count as arguments.
        /// </summary>
        private static void Invoke(string methodName, string[] argumentTypes, object[] arguments)
        {
            // Both helpers send the same first two arguments, so calls made through this class
            // differ only by methodName, the type-name list and the values.
            _connector.Invoke(string.Empty, "SysMngMiscService", methodName, argumentTypes, arguments);
        }

        /// <summary>
        /// T is chosen by each caller, for example TelleraDataTable, TelleraDataSet, byte[] or
        /// List&lt;object&gt;, and whatever the connector's Invoke&lt;T&gt; returns is handed back
        /// unchanged.
        /// </summary>
        private static T Invoke<T>(string methodName, string[] argumentTypes, object[] arguments)
        {
            return _connector.Invoke<T>(string.Empty, "SysMngMiscService", methodName, argumentTypes, arguments);
        }

        /// <summary>
        /// Custom types are named by their FullName, so renaming or moving DynamicData changes the
        /// type name sent to the server.
        /// </summary>
        public static string Tellera105_SaveEntInfo(int operType, DynamicData entData)
        {
            // operType is boxed as an int to match its "System.Int32" label, and entData is passed
            // by reference without a null check.
            return Invoke<string>("Tellera105_SaveEntInfo",
                new[] { "System.Int32", typeof(DynamicData).FullName },
                new object[] { operType, entData });
        }

        public static byte[] Tellera105_GetEntLogo(string entCode)
        {
            // The logo comes back as the connector's raw byte array; this method applies no null
            // or empty handling, so callers must cope with whatever arrives.
            return Invoke<byte[]>("Tellera105_GetEntLogo",
                new[] { "System.String" },
                new object[] { entCode });
        }

        public static void Tellera105_SaveEntLogo(string entCode, byte[] logoBytes)
        {
            // The byte array is sent whole, with no size limit or copy made here; the method
            // returns nothing, so the caller gets no status back.
            Invoke("Tellera105_SaveEntLogo",
                new[] { "System.String", "System.Byte[]" },
                new object[] { entCode, logoBytes });
        }

        public static TelleraDataSet Tellera301_SelRightUser_PageLoaded(string entCode, long roleId)
        {
            // Returns a TelleraDataSet rather than a single table, so the page load receives
            // several results from one round trip; roleId travels as System.Int64.
            return Invoke<TelleraDataSet>("Tellera301_SelRightUser_PageLoaded",
                new[] { "System.String", "System.Int64" },
                new object[] { entCode, roleId });
        }

        public static void Tellera301_SelRightUser_SaveUserRoles(string entCode, long roleId, string userIds)
        {
            // userIds goes as a single System.String, so whatever set of users it names must
            // already be packed into one string by the caller.
            Invoke("Tellera301_SelRightUser_SaveUserRoles",
                new[] { "System.String", "System.Int64", "System.String" },
                new object[] { entCode, roleId, userIds });
        }

        public static TelleraDataTable Tellera104_tvSystem_SelectedItemChanged(int sysId)
        {
            return Invoke<TelleraDataTable>("Tellera104_tvSystem_SelectedItemChanged",
                new[] { "System.Int32" },
                new object[] { sysId });
        }

        /// <summary>
        /// Length is the length of currCode, which the dialog passes separately. Keep the two in
        /// step when either is changed.
        /// </summary>
        public static void Tellera103_SetParent_btnYes(string entCode, int Length, string currCode, string newCode)
        {
            // Length sits second in both arrays; any change to parameter order must be made to the
            // type-name array and the value array together, or values will be labelled with the
            // wrong types.
            Invoke("Tellera103_SetParent_btnYes",
                new[] { "System.String", "System.Int32", "System.String", "System.String" },
                new object[] { entCode, Length, currCode, newCode });
        }

        public static TelleraDataTable Tellera113_tvSystem_SelectedItemChanged(int sysId)
        {
            // Same argument shape as Tellera104_tvSystem_SelectedItemChanged, but the different
            // method name routes it as a separate call.
            return Invoke<TelleraDataTable>("Tellera113_tvSystem_SelectedItemChanged",
                new[] { "System.Int32" },
                new object[] { sysId });
        }

        public static TelleraDataTable Tellera113_dgSequence_SelectionChanged(int seqId)
        {
            // seqId is sent as System.Int32, although role ids elsewhere in this class travel as
            // System.Int64.
            return Invoke<TelleraDataTable>("Tellera113_dgSequence_SelectionChanged",
                new[] { "System.Int32" },
                new object[] { seqId });
        }

        public static TelleraDataTable Tellera112_TvDictTypes_SelectedItemChanged(int typeId, string entCode)
        {
            // Argument order is typeId then entCode, in both arrays.
            return Invoke<TelleraDataTable>("Tellera112_TvDictTypes_SelectedItemChanged",
                new[] { "System.Int32", "System.String" },
                new object[] { typeId, entCode });
        }

        public static TelleraDataTable Tellera111_TvDictTypes_SelectedItemChanged(int sysId, string entCode)
        {
            // Same types as the Tellera112 call, but the int here is named sysId and the call is
            // routed under the Tellera111 name.
            return Invoke<TelleraDataTable>("Tellera111_TvDictTypes_SelectedItemChanged",
                new[] { "System.Int32", "System.String" },
                new object[] { sysId, entCode });
        }

        public static TelleraDataSet Tellera202RightSet_PageLoaded(bool isAdmin, string currUserId, long roleId)
        {
            // isAdmin, currUserId and roleId are sent together on every call; this method does not
            // vary them by the isAdmin flag.
            return Invoke<TelleraDataSet>("Tellera202RightSet_PageLoaded",
                new[] { "System.Boolean", "System.String", "System.Int64" },
                new object[] { isAdmin, currUserId, roleId });
        }

        public static TelleraDataTable Tellera202RightSet_ShowDataNodeRight(bool isAdmin, string currUserId, string rightId)
        {
            // Here the identifier is rightId and is sent as System.String, unlike the Int64 roleId
            // of the neighbouring Tellera202RightSet calls.
            return Invoke<TelleraDataTable>("Tellera202RightSet_ShowDataNodeRight",
                new[] { "System.Boolean", "System.String", "System.String" },
                new object[] { isAdmin, currUserId, rightId });
        }

        public static TelleraDataSet Tellera202RightSet_ShowFlowRight(bool isAdmin, string currUserId, long roleId)
        {
            // Same three arguments and types as Tellera202RightSet_PageLoaded, returned as a
            // TelleraDataSet.
            return Invoke<TelleraDataSet>("Tellera202RightSet_ShowFlowRight",
                new[] { "System.Boolean", "System.String", "System.Int64" },
                new object[] { isAdmin, currUserId, roleId });
        }

        public static TelleraDataTable Tellera202Edit_PageLoaded(bool onlyEntRootHome)
        {
            // A single Boolean is the only argument.
            return Invoke<TelleraDataTable>("Tellera202Edit_PageLoaded",
                new[] { "System.Boolean" },
                new object[] { onlyEntRootHome });
        }

        /// <summary>
        /// Unlike Tellera103_SetParent_btnYes, this call sends no code length.
        /// </summary>
        public static void Tellera201SetParent_btnYes(string entCode, string currCode, string newCode)
        {
            // Three strings in the same order as the parameters.
            Invoke("Tellera201SetParent_btnYes",
                new[] { "System.String", "System.String", "System.String" },
                new object[] { entCode, currCode, newCode });
        }

        /// <summary>
        /// All three flags and every id are always sent, whichever flag is set, so unused ids still
        /// need a value.
        /// </summary>
        public static TelleraDataTable Tellera502IdQuery_btnQuery(
            bool rbOrgan, bool rbRole, bool rbUserID, long organId, long roleId, string userId, DateTime edtLoginTime1,
            DateTime edtLoginTime2)
        {
            // The two login times are passed in the order given; nothing here checks that the
            // first precedes the second. Each array holds eight entries.
            return Invoke<TelleraDataTable>("Tellera502IdQuery_btnQuery",
                new[] { "System.Boolean", "System.Boolean", "System.Boolean", "System.Int64", "System.Int64", "System.String", "System.DateTime", "System.DateTime" },
                new object[] { rbOrgan, rbRole, rbUserID, organId, roleId, userId, edtLoginTime1, edtLoginTime2 });
        }

        public static TelleraDataTable Tellera502StateOrgan_btnQuery(DateTime edtLoginTime1, DateTime edtLoginTime2)
        {
            // Only the time range is sent, with no organisation, role or user filter.
            return Invoke<TelleraDataTable>("Tellera502StateOrgan_btnQuery",
                new[] { "System.DateTime", "System.DateTime" },
                new object[] { edtLoginTime1, edtLoginTime2 });
        }

        public static TelleraDataTable Tellera502StateRole_btnQuery(DateTime edtLoginTime1, DateTime edtLoginTime2)
        {
            // Same shape as Tellera502StateOrgan_btnQuery, routed under a different name.
            return Invoke<TelleraDataTable>("Tellera502StateRole_btnQuery",
                new[] { "System.DateTime", "System.DateTime" },
                new object[] { edtLoginTime1, edtLoginTime2 });
        }

        public static TelleraDataTable Tellera503IdQuery_btnQuery(
            bool rbOrgan, bool rbRole, bool rbUserID,
            long organId, long roleId, string userId, DateTime edtOperTime1, DateTime edtOperTime2, string edtMenuId)
        {
            // Mirrors Tellera502IdQuery_btnQuery with operation times in place of login times and
            // edtMenuId appended last, so each array holds nine entries.
            return Invoke<TelleraDataTable>("Tellera503IdQuery_btnQuery",
                new[] { "System.Boolean", "System.Boolean", "System.Boolean", "System.Int64", "System.Int64", "System.String", "System.DateTime", "System.DateTime", "System.String" },
                new object[] { rbOrgan, rbRole, rbUserID, organId, roleId, userId, edtOperTime1, edtOperTime2, edtMenuId });
        }

        public static TelleraDataTable Tellera503StateOrgan_btnQuery(long organId, DateTime edtOperTime1, DateTime edtOperTime2, string edtMenuId)
        {
            // organId is sent directly here, without the three selection flags used by
            // Tellera503IdQuery_btnQuery.
            return Invoke<TelleraDataTable>("Tellera503StateOrgan_btnQuery",
                new[] { "System.Int64", "System.DateTime", "System.DateTime", "System.String" },
                new object[] { organId, edtOperTime1, edtOperTime2, edtMenuId });
        }

        /// <summary>
        /// The paging arguments and totalNum are passed through as given, and the result comes back
        /// as an untyped list.
        /// </summary>
        public static List<object> Tellera203_LvEntList_PagerQuery(int pageIndex, int pageSize, string entCode, int totalNum)
        {
            // The result is a List<object>, so callers must cast each element to whatever type the
            // connector puts there; nothing in this method checks or converts them.
            return Invoke<List<object>>("Tellera203_LvEntList_PagerQuery",
                new[] { "System.Int32", "System.Int32", "System.String", "System.Int32" },
                new object[] { pageIndex, pageSize, entCode, totalNum });
        }

        public static List<object> Tellera203_tvOrganTree_PagerQuery(int pageIndex, int pageSize, string entCode, string userTag, string treeId, int totalNum)
        {
            // Same paging pattern with userTag and treeId added between entCode and totalNum, six
            // entries in each array.
            return Invoke<List<object>>("Tellera203_tvOrganTree_PagerQuery",
                new[] { "System.Int32", "System.Int32", "System.String", "System.String", "System.String", "System.Int32" },
                new object[] { pageIndex, pageSize, entCode, userTag, treeId, totalNum });
        }

        public static List<object> Tellera203_tvRoleTree_PagerQuery(int pageIndex, int pageSize, string entCode, string userTag, string roleId, int totalNum)
        {
            // roleId is a System.String in this call, while several other methods in this class
            // send roleId as System.Int64; the label must match the parameter type given here.
            return Invoke<List<object>>("Tellera203_tvRoleTree_PagerQuery",
                new[] { "System.Int32", "System.Int32", "System.String", "System.String", "System.String", "System.Int32" },
                new object[] { pageIndex, pageSize, entCode, userTag, roleId, totalNum });
        }

        public static TelleraDataTable Tellera203_QueryUser(string entCode, string userIdOrName)
        {
            // The search text is one string passed unchanged.
            return Invoke<TelleraDataTable>("Tellera203_QueryUser",
                new[] { "System.String", "System.String" },
                new object[] { entCode, userIdOrName });
        }

        public static TelleraDataTable Tellera203_EntMng_QueryUser(string entCode, string userNameOrPhone)
        {
            // Routed separately from Tellera203_QueryUser, with the same two-string shape.
            return Invoke<TelleraDataTable>("Tellera203_EntMng_QueryUser",
                new[] { "System.String", "System.String" },
                new object[] { entCode, userNameOrPhone });
        }

        public static TelleraDataSet Tellera112_PageLoaded(string userId, string entCode)
        {
            // userId comes before entCode here, the reverse of the Tellera112 and Tellera111 tree
            // calls, where entCode comes last.
            return Invoke<TelleraDataSet>("Tellera112_PageLoaded",
                new[] { "System.String", "System.String" },
                new object[] { userId, entCode });
        }

        public static TelleraDataTable Tellera113_PageLoaded(string userId)
        {
            // Only the user id is sent, and a single table is returned.
            return Invoke<TelleraDataTable>("Tellera113_PageLoaded",
                new[] { "System.String" },
                new object[] { userId });
        }

        public static void Tellera114_Delete(int typeId, string entCode, string categoryCode)
        {
            // Returns nothing, so the caller gets no count or status back from this method.
            Invoke("Tellera114_Delete",
                new[] { "System.Int32", "System.String", "System.String" },
                new object[] { typeId, entCode, categoryCode });
        }

        public static void Tellera114_SetParent(int typeId, string entCode, string currCode, string newCode)
        {
            // Unlike the two SetParent_btnYes calls, this one leads with typeId before entCode and
            // the two codes.
            Invoke("Tellera114_SetParent",
                new[] { "System.Int32", "System.String", "System.String", "System.String" },
                new object[] { typeId, entCode, currCode, newCode });
        }

        /// <summary>
        /// The whole table is sent in a single call.
        /// </summary>
        public static void ImportUserDatas(TelleraDataTable userTable)
        {
            // The type label comes from TelleraDataTable's FullName, so renaming or moving that
            // type changes the name sent with the call.
            Invoke("ImportUserDatas",
                new[] { typeof(TelleraDataTable).FullName },
                new object[] { userTable });
        }

        /// <summary>
        /// A call with no arguments sends empty arrays rather than null, which keeps both lists the
        /// same length.
        /// </summary>
        public static byte[] DownUserImportTemplate()
        {
            // The template comes back as raw bytes, with no file name or content type attached by
            // this method.
            return Invoke<byte[]>("DownUserImportTemplate",
                new string[0],
                new object[0]);
        }

        /// <summary>
        /// topCount is passed through unchanged.
        /// </summary>
        public static TelleraDataTable QueryTestTable(int topCount)
        {
            // A single Int32 argument, with the result returned as one table.
            return Invoke<TelleraDataTable>("QueryTestTable",
                new[] { "System.Int32" },
                new object[] { topCount });
        }
    }
}
