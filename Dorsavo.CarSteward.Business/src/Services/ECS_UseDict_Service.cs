/*
 * Reads and edits use-car dictionary entries and address-book entries on the remote service named
 * "ECS_UseDict_Service". It uses a connector obtained once in the static constructor. Each method
 * pairs an array of type names with a same-order array of values and hands both to a private
 * Invoke helper. Adds return a long id, and edits and deletes identify the entry by that long
 * dictId.
 */
using Dorsavo.AppService;
using Dorsavo.DataEntity;

namespace Dorsavo.CarSteward.Services {
    /// <summary>
    /// 用车字典相关
    /// </summary>
    internal static class ECS_UseDict_Service {
        /// <summary>
        /// Assigned only in the static constructor, then shared by every call.
        /// </summary>
        private static ConnectorBase _connector;
        static ECS_UseDict_Service() {
            _connector = ConnectorBase.GetConnector();
        }

        /// <summary>
        /// 调用WCF服务
        /// </summary>
        /// <param name="methodName">方法名</param>
        /// <param name="argumentTypes">参数类型</param>
        /// <param name="arguments">参数值</param>     
        private static void Invoke(string methodName, string[] argumentTypes, object[] arguments) {
            // string.Empty and this class's own service name are fixed, so callers supply only the
            // operation, types and values.
            _connector.Invoke(string.Empty, "ECS_UseDict_Service", methodName, argumentTypes, arguments);
        }


        /// <summary>
        /// Adds no handling of its own, so connector exceptions reach the caller.
        /// </summary>
        private static T Invoke<T>(string methodName, string[] argumentTypes, object[] arguments) {
            return _connector.Invoke<T>(string.Empty, "ECS_UseDict_Service", methodName, argumentTypes, arguments);
        }

        /// <summary>
        /// 查询用车字典列表
        /// </summary>
        /// <param name="entCode">机构编码</param>
        /// <param name="dictType">字典类型</param>
        /// <returns></returns>
        public static TelleraDataTable QueryUseDictTable(string entCode, int dictType) {
            // dictType is sent as System.Int32 after entCode.
            return Invoke<TelleraDataTable>("QueryUseDictTable", new string[] {"System.String","System.Int32" }, new object[] { entCode, dictType});
        }

        /// <summary>
        /// 添加新的用车字典
        /// </summary>
        /// <param name="entCode">单位编码</param>
        /// <param name="dictType">字典类型</param>
        /// <param name="content">字典内容</param>
        /// <returns>新的字典Id</returns>
        public static long AddUseDictItem(string entCode, int dictType, string content) {
            // Returns the new entry's id, declared as long on this side.
            return Invoke<long>("AddUseDictItem", new string[] {"System.String","System.Int32","System.String" }, new object[] { entCode, dictType,content});
        }

        /// <summary>
        /// 修改用车字典
        /// </summary>
        /// <param name="dictId">字典Id</param>
        /// <param name="content">字典内容</param>
        public static void EditUseDictItem(long dictId, string content) {
            // dictId is System.Int64, and content is the only field that can be changed.
            Invoke("EditUseDictItem", new string[] { "System.Int64", "System.String" }, new object[] { dictId, content});
        }

        /// <summary>
        /// 删除用车字典
        /// </summary>
        /// <param name="dictId">字典Id</param>
        public static void DeleteUseDictItem(long dictId) {
            Invoke("DeleteUseDictItem", new string[] { "System.Int64" }, new object[] { dictId });
        }

        #region 地址簿
        /// <summary>
        /// 查询地址簿列表
        /// </summary>
        /// <param name="entCode">机构编码</param>
        /// <param name="dictType">字典类型</param>
        /// <returns></returns>
        public static TelleraDataTable QueryUseAddrTable(string entCode, int dictType) {
            // Same parameter shape as QueryUseDictTable, but calls a separate operation.
            return Invoke<TelleraDataTable>("QueryUseAddrTable", new string[] { "System.String", "System.Int32" }, new object[] { entCode, dictType });
        }

        /// <summary>
        /// 添加新的地址簿信息
        /// </summary>
        /// <param name="entCode">单位编码</param>
        /// <param name="dictType">字典类型</param>
        /// <param name="content">字典内容</param>
        /// <param name="addrLat">地址纬度</param>
        /// <param name="addrLng">地址精度</param>
        /// <returns>新的字典Id</returns>
        public static long AddUseAddrItem(string entCode, int dictType, string content, double addrLat, double addrLng) {
            // Latitude comes before longitude, both as System.Double. Swapping them in the value
            // array would store the coordinates reversed.
            return Invoke<long>("AddUseAddrItem", new string[] { "System.String", "System.Int32", "System.String", "System.Double", "System.Double" }, new object[] { entCode, dictType, content, addrLat, addrLng });
        }

        /// <summary>
        /// 修改地址簿信息
        /// </summary>
        /// <param name="dictId">字典Id</param>
        /// <param name="content">字典内容</param>
        /// <param name="addrLat">地址纬度</param>
        /// <param name="addrLng">地址精度</param>
        public static void EditUseAddrItem(long dictId, string content, double addrLat, double addrLng) {
            // Keeps the lat-then-lng order of AddUseAddrItem, after dictId and content.
            Invoke("EditUseAddrItem", new string[] { "System.Int64", "System.String", "System.Double", "System.Double" }, new object[] { dictId, content, addrLat, addrLng });
        }

        /// <summary>
        /// 删除地址簿信息
        /// </summary>
        /// <param name="dictId">字典Id</param>
        public static void DeleteUseAddrItem(long dictId) {
            // Deletes by dictId alone.
            Invoke("DeleteUseAddrItem", new string[] { "System.Int64" }, new object[] { dictId });
        }
        #endregion
    }
}
