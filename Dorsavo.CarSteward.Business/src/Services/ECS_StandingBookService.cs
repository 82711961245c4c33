/*
 * Each public method forwards one remote call through a single connector that all calls share. A
 * call names the remote method by string and sends two parallel arrays: CLR type names and
 * argument values, in the same order. Methods whose remote call returns data use the generic
 * Invoke<T>, and the rest use the void Invoke. The static constructor fetches the connector before
 * any call can run, and the class keeps no other state. Callers get the server's tables, sets,
 * keys or bytes back unchanged, apart from SaveTableRecord, which sends a copy of the record with
 * Tag cleared.
 */
using System;
using System.Windows;
using Dorsavo.DataEntity;
using Dorsavo.AppService;

namespace Dorsavo.CarSteward.Services
{
    /// <summary>
    /// Proxy for the server's "ECS_StandingBook_Service"; it shares the one connector and calls
    /// without a business account set.
    /// </summary>
    public static class ECS_StandingBook_Service
    {
        /// <summary>
        /// Assigned once in the static constructor and read by both Invoke helpers. Nothing else in
        /// the class writes it.
        /// </summary>
        static ConnectorBase _connector = null;
        /// <summary>
        /// The runtime runs this before the first static member is used, so every Invoke sees the
        /// connector already set. If GetConnector throws here, the type fails to initialize and
        /// every later call to the class throws as well.
        /// </summary>
        static ECS_StandingBook_Service()
        {
            _connector = ConnectorBase.GetConnector();
        }

        // *****************【无返回值，不带业务账套】****************
        private static void Invoke(string methodName, string[] argumentTypes, object[] arguments)
        {
            // Used by the remote methods that return nothing. The service name is fixed, so only
            // the method name and the two arrays change from call to call.
            _connector.Invoke(string.Empty, "ECS_StandingBook_Service", methodName, argumentTypes, arguments);
        }

        // *****************【带返回值，不带业务账套】****************
        private static T Invoke<T>(string methodName, string[] argumentTypes, object[] arguments)
        {
            // The value comes back typed as T. Each caller picks T to match what its remote method
            // yields: TelleraDataTable, TelleraDataSet, byte[], long or int.
            return _connector.Invoke<T>(string.Empty, "ECS_StandingBook_Service", methodName, argumentTypes, arguments);
        }

        /// <summary>
        /// The three type names must stay in step with entCode, isSBCall and carState in order.
        /// </summary>
        public static TelleraDataTable QueryCarTableForSelect_V2(string entCode, bool isSBCall, int carState)
        {
            // The type names are plain strings that the compiler never checks against the values
            // array. If a parameter is added, its type name must go into the same slot in both
            // arrays.
            return Invoke<TelleraDataTable>("QueryCarTableForSelect_V2", new string[] { "System.String", "System.Boolean", "System.Int32" }, new object[] { entCode, isSBCall, carState });
        }

        /// <summary>
        /// 车辆使用登记的保存方式
        /// </summary>
        public enum CarSaveType
        {
            /// <summary>
            /// 普通记录
            /// </summary>
            Normal = 0,
            /// <summary>
            /// 出车
            /// </summary>
            SendCar = 1,
            /// <summary>
            /// 收车
            /// </summary>
            RecvCar = 2
        }

        #region 车辆清册

        /// <summary>
        /// 台账项目录与车辆清册（[0] 台账项，[1] 车辆）
        /// </summary>
        public static TelleraDataSet QueryCarListTables(string entCode)
        {
            // Returns one set rather than two separate tables, so the catalog items and the car
            // list arrive in a single round trip.
            return Invoke<TelleraDataSet>("QueryCarListTables", new string[] { "System.String" }, new object[] { entCode });
        }

        /// <summary>
        /// 车辆清册中的一辆车
        /// </summary>
        public static TelleraDataTable QueryCarTable(string entCode, string carNum)
        {
            return Invoke<TelleraDataTable>("QueryCarTable", new string[] { "System.String", "System.String" }, new object[] { entCode, carNum });
        }

        /// <summary>
        /// 企业启用的台账项（ITEM_ID, ITEM_NAME）
        /// </summary>
        public static TelleraDataTable QueryCatalogItemTable(string entCode)
        {
            return Invoke<TelleraDataTable>("QueryCatalogItemTable", new string[] { "System.String" }, new object[] { entCode });
        }

        /// <summary>
        /// 企业Logo图片
        /// </summary>
        public static byte[] GetEntLogo(string entCode)
        {
            // Returns the raw image bytes exactly as the connector delivers them. Nothing is
            // decoded or checked on this side.
            return Invoke<byte[]>("GetEntLogo", new string[] { "System.String" }, new object[] { entCode });
        }

        /// <summary>
        /// 设置企业Logo图片
        /// </summary>
        public static void SetEntLogo(string entCode, byte[] logo)
        {
            // Array parameters are named with the bracket form, for example System.Byte[], next to
            // the scalar type names.
            Invoke("SetEntLogo", new string[] { "System.String", "System.Byte[]" }, new object[] { entCode, logo });
        }

        #endregion

        #region 台账记录

        /// <summary>
        /// 分页查询台账项记录，lastRecordId 之后的 pageSize 条
        /// </summary>
        /// <param name="paramType">0-按车辆编号，1-按车牌号</param>
        /// <param name="stateStr">状态列表，如"0,1"；空表示不限</param>
        public static TelleraDataTable QueryCarRecordTable(int pageSize, long lastRecordId, int itemId, string entCode, int paramType, string carNumOrPlateNumber, string stateStr, DateTime beginTime, DateTime endTime)
        {
            // Nine type names line up position by position with the nine values. For example, slot
            // 2 is System.Int64 for lastRecordId, and slots 8 and 9 are System.DateTime for the
            // time range. Swapping any two parameters in only one of the arrays breaks the call.
            return Invoke<TelleraDataTable>("QueryCarRecordTable", new string[] { "System.Int32", "System.Int64", "System.Int32", "System.String", "System.Int32", "System.String", "System.String", "System.DateTime", "System.DateTime" }, new object[] { pageSize, lastRecordId, itemId, entCode, paramType, carNumOrPlateNumber, stateStr, beginTime, endTime });
        }

        /// <summary>
        /// 台账项的一条记录
        /// </summary>
        public static TelleraDataTable QueryCarRecord(int itemId, long recordId)
        {
            // recordId is sent as System.Int64, the same type as the lastRecordId cursor in the
            // paged query above.
            return Invoke<TelleraDataTable>("QueryCarRecord", new string[] { "System.Int32", "System.Int64" }, new object[] { itemId, recordId });
        }

        /// <summary>
        /// 保存一条台账记录，返回记录的主键值
        /// </summary>
        /// <param name="saveType">CarSaveType</param>
        public static long SaveTableRecord(DynamicData record, int saveType)
        {
            // Tag holds what the editors keep on the client (a picked photo), so a copy without it
            // is sent.
            DynamicData sent = (DynamicData)record.Clone();
            sent.Tag = null;
            // The type name comes from typeof rather than a literal, so it follows DynamicData if
            // the class is renamed or moved. saveType travels as a plain Int32 rather than the
            // CarSaveType enum.
            return Invoke<long>("SaveTableRecord", new string[] { typeof(DynamicData).FullName, "System.Int32" }, new object[] { sent, saveType });
        }

        /// <summary>
        /// 删除一条台账记录
        /// </summary>
        public static void DeleteTableRecord(string tableName, string primaryKey, long keyId)
        {
            // Both DeleteTableRecord overloads send the same remote method name. Only the type
            // list differs, here three entries (String, String, Int64), so that list is what
            // selects the matching overload on the server.
            Invoke("DeleteTableRecord", new string[] { "System.String", "System.String", "System.Int64" }, new object[] { tableName, primaryKey, keyId });
        }

        /// <summary>
        /// 按台账项删除一条记录
        /// </summary>
        public static void DeleteTableRecord(int itemId, long recordId)
        {
            // This overload's two-entry type list (Int32, Int64) is what separates it from the
            // table-name overload above.
            Invoke("DeleteTableRecord", new string[] { "System.Int32", "System.Int64" }, new object[] { itemId, recordId });
        }

        /// <summary>
        /// 提交（state 1）或存档（state 10）一条记录
        /// </summary>
        public static void DataSubmitOrAudit(string tableName, string primaryKey, long keyId, int state)
        {
            // state is passed through as given. The summary's values of 1 and 10 are not checked
            // here.
            Invoke("DataSubmitOrAudit", new string[] { "System.String", "System.String", "System.Int64", "System.Int32" }, new object[] { tableName, primaryKey, keyId, state });
        }

        /// <summary>
        /// 审核存档一条待审核记录
        /// </summary>
        public static void DataSubmitOrAudit(int itemId, long recordId)
        {
            // Sends the same remote method name as the overload above, but with no state argument.
            // It is told apart only by its Int32/Int64 type list.
            Invoke("DataSubmitOrAudit", new string[] { "System.Int32", "System.Int64" }, new object[] { itemId, recordId });
        }

        /// <summary>
        /// 待审核的记录
        /// </summary>
        public static TelleraDataTable QueryAuditingRecordTable(string entCode)
        {
            return Invoke<TelleraDataTable>("QueryAuditingRecordTable", new string[] { "System.String" }, new object[] { entCode });
        }

        /// <summary>
        /// 导入用车申请记录到车辆使用登记
        /// </summary>
        public static void ImportAllRecord(string entCode)
        {
            // Returns nothing, so a caller has to query again to see the imported records.
            Invoke("ImportAllRecord", new string[] { "System.String" }, new object[] { entCode });
        }

        #endregion

        #region 统计

        /// <summary>
        /// 用车情况统计（按车辆，全年）
        /// </summary>
        public static TelleraDataTable QueryCarUseStatTable(string entCode, string carNum, int year)
        {
            // carNum and year select the data on the server. The whole year comes back as one
            // table.
            return Invoke<TelleraDataTable>("QueryCarUseStatTable", new string[] { "System.String", "System.String", "System.Int32" }, new object[] { entCode, carNum, year });
        }

        /// <summary>
        /// 用车情况统计（按车牌，month 0 为全年）
        /// </summary>
        public static TelleraDataTable QueryCarUseStatTableByPlate(string entCode, int year, int month)
        {
            // Unlike the per-car query, this one takes no car number and adds a month argument.
            return Invoke<TelleraDataTable>("QueryCarUseStatTableByPlate", new string[] { "System.String", "System.Int32", "System.Int32" }, new object[] { entCode, year, month });
        }

        /// <summary>
        /// 重新统计一年的用车情况
        /// </summary>
        public static void RefreshCarUseStat(string entCode, int year)
        {
            // Returns nothing, so callers that show statistics must call the matching Query method
            // again after this to see the refreshed figures.
            Invoke("RefreshCarUseStat", new string[] { "System.String", "System.Int32" }, new object[] { entCode, year });
        }

        /// <summary>
        /// 维修费用统计（按车辆，全年）
        /// </summary>
        public static TelleraDataTable QueryChargeStatTable(string entCode, string carNum, int year)
        {
            // Takes the same argument list as QueryCarUseStatTable, but names a different remote
            // method.
            return Invoke<TelleraDataTable>("QueryChargeStatTable", new string[] { "System.String", "System.String", "System.Int32" }, new object[] { entCode, carNum, year });
        }

        /// <summary>
        /// 维修费用统计（按车牌，month 0 为全年）
        /// </summary>
        public static TelleraDataTable QueryChargeStatTableByPlate(string entCode, int year, int month)
        {
            // month travels as an Int32 next to year, in the same order as in the use-statistics
            // query by plate.
            return Invoke<TelleraDataTable>("QueryChargeStatTableByPlate", new string[] { "System.String", "System.Int32", "System.Int32" }, new object[] { entCode, year, month });
        }

        /// <summary>
        /// 重新统计一年的费用
        /// </summary>
        public static void RefreshCarChargeStat(string entCode, int year)
        {
            // Like RefreshCarUseStat, this returns nothing. The charge query has to be repeated
            // afterwards.
            Invoke("RefreshCarChargeStat", new string[] { "System.String", "System.Int32" }, new object[] { entCode, year });
        }

        /// <summary>
        /// GPS里程统计
        /// </summary>
        public static TelleraDataTable QueryGpsMieageStatTable(string entCode, int year, int month)
        {
            // The remote method name is sent exactly as spelled here. Any change to the spelling
            // on either side stops the call from matching.
            return Invoke<TelleraDataTable>("QueryGpsMieageStatTable", new string[] { "System.String", "System.Int32", "System.Int32" }, new object[] { entCode, year, month });
        }

        #endregion

        #region 往来单位

        /// <summary>
        /// 往来单位台帐
        /// </summary>
        public static TelleraDataTable QueryBusinessEntTable(string entCode)
        {
            // Returns every business unit for the enterprise. The dictionary query below narrows
            // the result by type.
            return Invoke<TelleraDataTable>("QueryBusinessEntTable", new string[] { "System.String" }, new object[] { entCode });
        }

        /// <summary>
        /// 某类启用的往来单位（BUSI_NAME），供下拉选择
        /// </summary>
        /// <param name="busiType">BusiEntType</param>
        public static TelleraDataTable QueryBusiEntTableForDict(string entCode, int busiType)
        {
            // busiType is sent as a plain Int32, so any enum value the caller holds must be cast
            // before the call.
            return Invoke<TelleraDataTable>("QueryBusiEntTableForDict", new string[] { "System.String", "System.Int32" }, new object[] { entCode, busiType });
        }

        /// <summary>
        /// 新增往来单位，返回 KEY_ID
        /// </summary>
        public static int BusinessEntInsert(string entCode, string busiName, int busiType, string busiAddr, string linkman, string linkphone, string memo)
        {
            // Returns the new key as int, while record keys elsewhere in this class are long. The
            // seven type names must keep the same order as the seven values.
            return Invoke<int>("BusinessEntInsert", new string[] { "System.String", "System.String", "System.Int32", "System.String", "System.String", "System.String", "System.String" }, new object[] { entCode, busiName, busiType, busiAddr, linkman, linkphone, memo });
        }

        /// <summary>
        /// 修改往来单位
        /// </summary>
        public static void BusinessEntUpdate(int keyId, string busiName, int busiType, string busiAddr, string linkman, string linkphone, string memo)
        {
            // Takes the same field order as BusinessEntInsert, except that keyId (Int32) replaces
            // entCode in the first slot.
            Invoke("BusinessEntUpdate", new string[] { "System.Int32", "System.String", "System.Int32", "System.String", "System.String", "System.String", "System.String" }, new object[] { keyId, busiName, busiType, busiAddr, linkman, linkphone, memo });
        }

        /// <summary>
        /// 删除往来单位
        /// </summary>
        public static void BusinessEntDelete(int keyId)
        {
            // Deletes by key alone, with no enterprise code.
            Invoke("BusinessEntDelete", new string[] { "System.Int32" }, new object[] { keyId });
        }

        /// <summary>
        /// 停用（true）或启用（false）往来单位
        /// </summary>
        public static void BusinessEntState(int keyId, bool isStop)
        {
            // isStop is sent as System.Boolean. The same call both stops and restarts a unit,
            // depending on its value.
            Invoke("BusinessEntState", new string[] { "System.Int32", "System.Boolean" }, new object[] { keyId, isStop });
        }

        #endregion
    }
}
