/*
 * Forwards car scheduling, vehicle, driver, oil card, charge and statistics requests to the remote
 * service named "ECS_AppService" through one shared connector. Each public method builds two
 * parallel arrays, one of .NET type names and one of boxed argument values in the same order, and
 * passes them with the operation name to one of the two private Invoke helpers. The helper without
 * a type parameter discards any result. The generic helper returns whatever the connector yields
 * as the requested type. The connector is the only state, and it is set before any method runs, so
 * the calls need no particular order.
 */
using System;
using System.Collections.Generic;
using Dorsavo.AppService;
using Dorsavo.DataEntity;

namespace Dorsavo.CarSteward.Services {
    /// <summary>
    /// 提供所有服务接口
    /// 客户端代理类
    /// </summary>
    public static class ECS_AppService {

        /// <summary>
        /// Shared by every call in this class and assigned only in the static constructor. The
        /// class has no other state, so concurrent callers share this single object.
        /// </summary>
        private static ConnectorBase _connector;
        /// <summary>
        /// The runtime runs this once, before the first use of any member of the class. If
        /// GetConnector throws here, the type fails to initialize, and every later call into this
        /// class raises TypeInitializationException.
        /// </summary>
        static ECS_AppService(){
            _connector = ConnectorBase.GetConnector();
        }

        /// <summary>
        /// 调用WCF服务
        /// </summary>
        /// <param name="methodName">方法名</param>
        /// <param name="argumentTypes">参数类型</param>
        /// <param name="arguments">参数值</param>     
        private static void Invoke(string methodName, string[] argumentTypes, object[] arguments) {
            // The first argument is always string.Empty and the service name is the fixed literal
            // "ECS_AppService". Every operation in this class therefore reaches the same remote
            // service. The connector's return value, if any, is dropped.
            _connector.Invoke(string.Empty, "ECS_AppService", methodName, argumentTypes, arguments);
        }


        /// <summary>
        /// T only tells the connector what type the caller expects. Nothing here catches or
        /// converts, so connector exceptions and its result reach the caller unchanged.
        /// </summary>
        private static T Invoke<T>(string methodName, string[] argumentTypes, object[] arguments) {
            return _connector.Invoke<T>(string.Empty, "ECS_AppService", methodName, argumentTypes, arguments);
        }        

        #region 车辆调度

        /// <summary>
        /// 查询用车记录
        /// </summary>
        /// <param name="pageIndex">当前分页索引，为0表示统计总记录数</param>
        /// <param name="pageSize">分页大小</param>
        /// <param name="entCode">用车单位编码</param>
        /// <param name="organId">车辆分组Id，为0表示不限制</param>
        /// <param name="carInfo">车辆搜索帐户 </param>
        /// <param name="startTime">查询时间段开始时间</param>
        /// <param name="endTime">查询时间段结束时间</param>
        /// <param name="operUserName">操作者</param>
        /// <param name="levelId">车辆级别</param>
        /// <param name="driverInfo">司机信息</param>
        /// <returns>
        /// 第一个元素表示结果集
        /// 第二个元素表示记录总数
        /// </returns>
        public static List<object> UseCarRecordQuery(int pageIndex, int pageSize, int totalNum, string entCode, int organId, string carInfo, DateTime startTime, DateTime endTime, string operUserName, long levelId, string driverInfo) {
            // Eleven type names pair with eleven values by position. pageIndex, pageSize and
            // totalNum are declared System.Int32, while levelId is a long and so is declared
            // System.Int64. A new parameter has to be inserted at the same index in both arrays,
            // or values would be paired with the wrong declared types.
            return Invoke<List<object>>("UseCarRecordQuery", new string[] { "System.Int32", "System.Int32", "System.Int32", "System.String", "System.Int32", "System.String", "System.DateTime", "System.DateTime", "System.String", "System.Int64", "System.String" }, new object[] { pageIndex, pageSize, totalNum, entCode, organId, carInfo, startTime, endTime, operUserName, levelId, driverInfo});
        }

        #endregion

        #region 车辆、驱动人、油卡管理

        /// <summary>
        /// 查询汽车相关的所有字典表数据
        /// </summary>
        /// <param name="entCode">单位编码</param>
        /// <returns>（返回多  表数据集）</returns>
        public static TelleraDataSet QueryCarDictTables(string entCode) {
            // Returns a TelleraDataSet rather than a single table, so the caller gets several
            // dictionary tables from one round trip.
            return Invoke<TelleraDataSet>("QueryCarDictTables", new string[] {"System.String" }, new object[] { entCode });
        }
        /// <summary>
        /// 查询所有汽车类别
        /// </summary>
        /// <param name="entCode">单位编码</param>
        /// <returns></returns>
        public static TelleraDataTable Tellera3201_Category_QueryTable(string entCode) {
            // Sends only entCode, so the category list is scoped by that code alone.
            return Invoke<TelleraDataTable>("Tellera3201_Category_QueryTable", new string[] {"System.String" }, new object[] { entCode });
        }
        /// <summary>
        /// 查询所有汽车等级
        /// </summary>
        /// <param name="entCode">单位编码</param>
        /// <returns></returns>
        public static TelleraDataTable Tellera3201_Level_QueryTable(string entCode) {
            // QueryCarLevel below also takes only entCode, but it calls a different remote
            // operation name.
            return Invoke<TelleraDataTable>("Tellera3201_Level_QueryTable", new string[] { "System.String" }, new object[] { entCode });
        }

        /// <summary>
        /// 查询车辆类型
        /// </summary>
        /// <param name="entCode">单位编码</param>
        /// <returns></returns>
        public static TelleraDataTable QueryCarLevel(string entCode) {
            return Invoke<TelleraDataTable>("QueryCarLevel", new string[] { "System.String"}, new object[] { entCode});
        }

        /// <summary>
        /// 查询自有车辆
        /// </summary>
        /// <param name="entCode">单位编码</param>
        /// <returns></returns>
        public static TelleraDataTable Tellera3201_QueryCarTable(string entCode) {
            // The remote operation name equals the C# method name, so renaming either one breaks
            // the call.
            return Invoke<TelleraDataTable>("Tellera3201_QueryCarTable", new string[] { "System.String" }, new object[] { entCode });
        }
        /// <summary>
        /// Same as Tellera3201_QueryCarTable but narrowed by carNum.
        /// </summary>
        public static TelleraDataTable Tellera3201_QueryCarTableV2(string entCode,string carNum) {
            // Same shape as Tellera3201_QueryCarTable, with carNum added as a second System.String
            // after entCode.
            return Invoke<TelleraDataTable>("Tellera3201_QueryCarTableV2", new string[] { "System.String", "System.String" }, new object[] { entCode, carNum });
        }
        /// <summary>
        /// The operation name string is spelled exactly like this method. Both must stay in step if
        /// either is renamed.
        /// </summary>
        public static TelleraDataTable Tellera3201_QeuryCarForFind(string entCode, string findText) {
            return Invoke<TelleraDataTable>("Tellera3201_QeuryCarForFind", new string[] { "System.String", "System.String" }, new object[] { entCode,findText});
        }
        /// <summary>
        /// 修改车辆设备安装顺序号
        /// </summary>
        /// <param name="currCarNum">当前车辆号牌</param>
        /// <param name="currOrderNum">当前安装顺序号</param>
        /// <param name="otherCarNum">与当前交换顺序号的车辆号牌</param>
        /// <param name="otherOrderNum">与当前交换顺序号的车辆安装顺序号</param>
        public static void Tellera3201_UpdateOrderNum(string currCarNum, string currOrderNum, string otherCarNum, string otherOrderNum) {
            // All four values, including both order numbers, are sent as System.String. Nothing is
            // returned, so the caller learns of a failure only through an exception from the
            // connector.
            Invoke("Tellera3201_UpdateOrderNum", new string[] { "System.String", "System.String", "System.String", "System.String" }, new object[] { currCarNum, currOrderNum, otherCarNum,otherOrderNum });
        }

        /// <summary>
        /// 查询自有车辆信息
        /// </summary>
        /// <param name="entCode">企业编码</param>
        /// <param name="carNum">车辆号牌</param>
        /// <returns>车辆信息表</returns>
        public static TelleraDataTable QueryCarInfo(string entCode, string carNum) {
            // Two strings, entCode then carNum, in that order in both arrays.
            return Invoke<TelleraDataTable>("QueryCarInfo", new string[] { "System.String", "System.String" }, new object[] { entCode, carNum });
        }

        /// <summary>
        /// 未审核的汽车列表
        /// </summary>
        /// <param name="entCode">企业编码</param>
        /// <returns></returns>
        public static TelleraDataTable QueryCarInfoForAudit(string entCode) {
            // Takes only entCode, so the audit list covers the whole unit.
            return Invoke<TelleraDataTable>("QueryCarInfoForAudit", new string[] { "System.String" }, new object[] { entCode });
        }

        /// <summary>
        /// 查询汽车状态列表
        /// </summary>
        public static TelleraDataTable QueryCarState() {
            // A parameterless operation still passes two empty arrays, not null, so the connector
            // receives zero-length type and value lists.
            return Invoke<TelleraDataTable>("QueryCarState",new string[]{},new object[] { });
        }

        /// <summary>
        /// 查询驾驶员状态列表
        /// </summary>
        /// <returns></returns>
        public static TelleraDataTable QueryDriveState() {
            // Same empty-array pattern as QueryCarState.
            return Invoke<TelleraDataTable>("QueryDriveState", new string[] { }, new object[] { });
        }

        /// <summary>
        /// 查询驾驶员列表
        /// </summary>
        /// <param name="entCode">单位编码</param>
        /// <returns></returns>
        public static TelleraDataTable Tellera3202_QueryTable(string entCode) {
            // Single System.String argument, entCode.
            return Invoke<TelleraDataTable>("Tellera3202_QueryTable", new string[] { "System.String" }, new object[] { entCode });
        }
        /// <summary>
        /// 查找司机
        /// </summary>
        /// <param name="entCode">企业编码</param>
        /// <param name="findText">查找字符</param>
        /// <returns></returns>
        public static TelleraDataTable Tellera3202_QueryForFind(string entCode, string findText) {
            // findText is sent as the second string, after entCode.
            return Invoke<TelleraDataTable>("Tellera3202_QueryForFind", new string[] { "System.String", "System.String" }, new object[] { entCode , findText});
        }

        /// <summary>
        /// 查询用户名也人信息表
        /// </summary>
        /// <returns></returns>
        public static TelleraDataTable Tellera3941_QueryAllUser() {
            // No entCode or other argument is passed, so this query is not narrowed by any value
            // from the caller.
            return Invoke<TelleraDataTable>("Tellera3941_QueryAllUser", new string[]{}, new object[] { });
        }

        /// <summary>
        /// 创建车辆台账
        /// </summary>
        /// <param name="entCode">单位编码</param>
        /// <param name="plateNumber">号牌号码</param>
        /// <param name="seatCount">座位数</param>
        /// <param name="categoryId">车辆类型</param>
        /// <param name="levelId">车辆级别</param>
        /// <param name="buyDate">购置日期</param>
        /// <param name="carState">车辆状态</param>
        /// <param name="attachTable">车辆附件</param>
        /// <returns>添加成功得carNum;</returns>
        public static string InsertCarInfo_V2(string entCode, string plateNumber, int seatCount, long categoryId, long levelId, DateTime buyDate, int carState, TelleraDataTable attachTable) {
            // Sends the operation name "InsertCarInfo", not "InsertCarInfo_V2". The
            // twenty-parameter overload below sends "InsertCarInfo_V2". The table type name comes
            // from typeof(TelleraDataTable).FullName, so it follows the class if that type is
            // moved or renamed.
            return Invoke<string>("InsertCarInfo", new string[] { "System.String", "System.String", "System.Int32", "System.Int64", "System.Int64", "System.DateTime", "System.Int32", typeof(TelleraDataTable).FullName }, new object[] { entCode, plateNumber, seatCount, categoryId, levelId, buyDate, carState, attachTable });
        }

        /// <summary>
        /// Overload with twenty parameters. It adds plateType and the engine, VIN, mileage,
        /// maintenance-cycle, last-date and memo fields to the eight of the shorter overload.
        /// </summary>
        public static string InsertCarInfo_V2(string entCode, string plateNumber,int plateType, int seatCount, long categoryId, long levelId, DateTime buyDate, int carState, TelleraDataTable attachTable,string ENGINE_NO,
            string VIN_NO ,
            double MILEAGE,
            int REPAIR_DISTANCE_CYCLE,
            int REPAIR_MONTH_CYCLE,
            int INSURANCE_CYCLE,
            int AUDIT_CYCLE,
            DateTime REPAIR_LASTTIME ,
            DateTime INSURANCE_LASTTIME ,
            DateTime AUDIT_LASTTIME ,
            string MEMO)
        {
            // plateType is the third entry (System.Int32), directly after plateNumber, which
            // shifts every later position by one compared with the shorter overload. For example,
            // MILEAGE is the twelfth value and pairs with "System.Double". Moving it in one array
            // without the other would pair it with a wrong declared type.
            return Invoke<string>("InsertCarInfo_V2", new string[] { "System.String", "System.String", "System.Int32", "System.Int32", "System.Int64", "System.Int64", "System.DateTime", "System.Int32", typeof(TelleraDataTable).FullName,
            "System.String",
            "System.String",
            "System.Double",
            "System.Int32",
            "System.Int32",
            "System.Int32",
            "System.Int32",
            "System.DateTime",
            "System.DateTime",
            "System.DateTime",
            "System.String"}, new object[] { entCode, plateNumber,plateType, seatCount, categoryId, levelId, buyDate, carState, attachTable,ENGINE_NO,VIN_NO,MILEAGE,
           REPAIR_DISTANCE_CYCLE,
           REPAIR_MONTH_CYCLE,
            INSURANCE_CYCLE,
            AUDIT_CYCLE,
            REPAIR_LASTTIME,
            INSURANCE_LASTTIME,
            AUDIT_LASTTIME,
            MEMO});
        }

        /// <summary>
        /// 查询车辆附件
        /// </summary>
        /// <param name="carNum">汽车号牌</param>
        /// <returns></returns>
        public static TelleraDataTable QueryCarAttachTable(string carNum) {
            // Looks up attachments by carNum alone, with no entCode.
            return Invoke<TelleraDataTable>("QueryCarAttachTable", new string[] { "System.String" }, new object[] { carNum});            
        }

        /// <summary>
        /// 修改车辆信息
        /// </summary>
        /// <param name="plateNumber">号牌号码</param>
        /// <param name="seatCount">座位数</param>
        /// <param name="categoryId">车辆类型</param>
        /// <param name="levelId">车辆级别</param>
        /// <param name="buyDate">购置日期</param>
        /// <param name="carState">车辆状态</param>
        /// <param name="attachTable">车辆附件</param>
        /// <param name="carNum">汽车号牌</param>
        public static void UpdateCarInfo(string plateNumber, int seatCount, long categoryId, long levelId, DateTime buyDate, int carState, string carNum, TelleraDataTable attachTable) {
            // carNum is the seventh entry, after carState, and attachTable comes last. Both arrays
            // follow the method signature, not the order of the param tags above it.
            Invoke("UpdateCarInfo", new string[] { "System.String", "System.Int32", "System.Int64", "System.Int64", "System.DateTime", "System.Int32", "System.String", typeof(TelleraDataTable).FullName }, new object[] { plateNumber, seatCount, categoryId, levelId, buyDate, carState, carNum, attachTable });
        }

        /// <summary>
        /// Extends UpdateCarInfo with plateType and the same maintenance fields as the long
        /// InsertCarInfo_V2 overload, but identifies the car by carNum and sends no entCode.
        /// </summary>
        public static void UpdateCarInfo_V2(string plateNumber,int plateType, int seatCount, long categoryId, long levelId, DateTime buyDate, int carState, string carNum, TelleraDataTable attachTable, string ENGINE_NO,
            string VIN_NO,
            double MILEAGE,
            int REPAIR_DISTANCE_CYCLE,
            int REPAIR_MONTH_CYCLE,
            int INSURANCE_CYCLE,
            int AUDIT_CYCLE,
            DateTime REPAIR_LASTTIME,
            DateTime INSURANCE_LASTTIME,
            DateTime AUDIT_LASTTIME,
            string MEMO) {
            // plateType is second here, so carNum moves to eighth and attachTable to ninth. The
            // ten trailing fields keep the same order as in InsertCarInfo_V2.
            Invoke("UpdateCarInfo_V2", new string[] { "System.String","System.Int32", "System.Int32", "System.Int64", "System.Int64", "System.DateTime", "System.Int32", "System.String", typeof(TelleraDataTable).FullName,"System.String",
            "System.String",
            "System.Double",
            "System.Int32",
            "System.Int32",
            "System.Int32",
            "System.Int32",
            "System.DateTime",
            "System.DateTime",
            "System.DateTime",
            "System.String"}, new object[] { plateNumber,plateType, seatCount, categoryId, levelId, buyDate, carState, carNum, attachTable,ENGINE_NO,VIN_NO,MILEAGE,
            REPAIR_DISTANCE_CYCLE,
            REPAIR_MONTH_CYCLE,
            INSURANCE_CYCLE,
            AUDIT_CYCLE,
            REPAIR_LASTTIME,
            INSURANCE_LASTTIME,
            AUDIT_LASTTIME,
            MEMO});
        }
        /// <summary>
        /// 删除车辆
        /// </summary>
        /// <param name="carNum">汽车号牌</param>
        public static void DeleteCarInfo(string carNum) {
            // Deletes by carNum only, and returns nothing.
            Invoke("DeleteCarInfo", new string[] { "System.String"}, new object[] { carNum});
        }

        /// <summary>
        /// 查询所有待审核的驾驶员审核表
        /// </summary>
        /// <param name="entCode">单位编码</param>
        /// <returns></returns>
        public static TelleraDataTable QueryDriveInfoForAudit(string entCode) {
            // Single System.String argument, entCode.
            return Invoke<TelleraDataTable>("QueryDriveInfoForAudit", new string[] { "System.String" }, new object[] { entCode });
        }

        /// <summary>
        /// 创建驾驶员
        /// </summary>
        /// <param name="entCode">单位编号</param>
        /// <param name="driverName">驾驶员姓名</param>
        /// <param name="driverPhone">手机号</param>
        /// <param name="shortPhone">短号</param>
        /// <param name="driverSex">性别</param>
        /// <param name="driverBirthday">生日</param>
        /// <param name="driverState">状态</param>
        /// <param name="licenseType">准照类型</param>
        /// <param name="licenseTime">领证日期</param>
        /// <param name="licenseFilenme">驾驶证照片文件名</param>
        /// <param name="headpicFilename">司机头像文件名</param>
        /// <returns></returns>
        public static long InsertDriver_V2(string entCode, string driverName, string driverPhone, string shortPhone, int driverSex, DateTime driverBirthday, int driverState, string licenseType, DateTime licenseTime, string licenseFilenme, string headpicFilename) {
            // Returns the new driver's id as a long. licenseFilenme and headpicFilename are the
            // last two strings of eleven entries.
            return Invoke<long>("InsertDriver_V2", new string[] { "System.String", "System.String", "System.String", "System.String", "System.Int32", "System.DateTime", "System.Int32", "System.String", "System.DateTime", "System.String", "System.String" }, new object[] { entCode, driverName, driverPhone, shortPhone, driverSex, driverBirthday, driverState, licenseType, licenseTime, licenseFilenme, headpicFilename });
        }

        /// <summary>
        /// 修改司机信息
        /// </summary>
        public static void UpdateDriver_V2(string driverName, string driverPhone, string shortPhone, int driverSex, DateTime driverBirthday, int driverState, long driverId, string licenseType, DateTime licenseTime) {
            // driverId is the seventh entry, declared System.Int64, between driverState and
            // licenseType. Unlike InsertDriver_V2, no entCode and no file names are sent.
            Invoke("UpdateDriver_V2", new string[] { "System.String","System.String", "System.String","System.Int32","System.DateTime", "System.Int32", "System.Int64", "System.String", "System.DateTime" }, new object[] { driverName, driverPhone, shortPhone, driverSex, driverBirthday, driverState, driverId, licenseType, licenseTime });
        }

        /// <summary>
        /// 删除司机
        /// </summary>
        /// <param name="driverId">司机Id</param>
        public static void DeleteDriver(long driverId) {
            // Sends only the id, as System.Int64.
            Invoke("DeleteDriver", new string[] { "System.Int64"}, new object[] {driverId });
        }

        /// <summary>
        /// 查询所有油卡
        /// </summary>
        /// <param name="entCode">单位编码</param>
        /// <returns></returns>
        public static TelleraDataTable QueryOilCardTable(string entCode) {
            // Single System.String argument, entCode.
            return Invoke<TelleraDataTable>("QueryOilCardTable", new string[] { "System.String" }, new object[] { entCode });
        }

        /// <summary>
        /// No doc. Adds cardName as a second string after entCode.
        /// </summary>
        public static TelleraDataTable QueryOilCardTable_V2(string entCode,string cardName) {
            return Invoke<TelleraDataTable>("QueryOilCardTable_V2", new string[] { "System.String","System.String" }, new object[] { entCode,cardName});
        }
        /// <summary>
        /// cardKeyId is a long and so is declared System.Int64.
        /// </summary>
        public static TelleraDataTable QueryOilCardTableForId(string entCode, long cardKeyId) {
            return Invoke<TelleraDataTable>("QueryOilCardTableForId", new string[] { "System.String", "System.Int64" }, new object[] { entCode, cardKeyId});
        }

        /// <summary>
        /// 查询充值记录
        /// </summary>
        /// <param name="entCode">单位编码</param>
        /// <param name="cardId">油卡Id</param>
        /// <param name="beginTime">查询开始时间</param>
        /// <param name="endTime">结束时间</param>
        /// <returns></returns>
        public static TelleraDataTable QueryOilRechargeDetail(string entCode, long cardId, DateTime beginTime, DateTime endTime) {
            // cardId is declared System.Int64, followed by the two DateTime bounds.
            return Invoke<TelleraDataTable>("QueryOilRechargeDetail", new string[] { "System.String", "System.Int64", "System.DateTime", "System.DateTime" }, new object[] { entCode, cardId, beginTime, endTime});
        }

        /// <summary>
        /// 添加油卡
        /// </summary>
        /// <param name="entCode">单位编码</param>
        /// <param name="cardName">卡名</param>
        /// <param name="cardNum">卡号</param>
        /// <param name="memo"></param>
        /// <returns></returns>
        public static long AddOilCard_V4(string entCode, string cardTel, string cardName, string cardNum, string memo,int bindType,string bindId,double currAmount) {
            // Eight entries in the order entCode, cardTel, cardName, cardNum, memo, bindType,
            // bindId, currAmount. bindType is the only System.Int32 and currAmount the only
            // System.Double. The new card's id comes back as a long.
            return Invoke<long>("AddOilCard_V4", new string[] { "System.String", "System.String", "System.String", "System.String","System.String","System.Int32", "System.String","System.Double" }, new object[] { entCode, cardTel, cardName, cardNum, memo, bindType, bindId, currAmount });
        }

        /// <summary>
        /// 修改油卡
        /// </summary>
        /// <param name="cardName"></param>
        /// <param name="cardNum"></param>
        /// <param name="memo"></param>
        /// <returns></returns>
        public static void EditOilCard_V4(long cardId, string entCode, string cardTel, string cardName, string cardNum, string memo, int bindType, string bindId, double currAmount) {
            // cardId comes first as System.Int64, followed by the same eight entries as
            // AddOilCard_V4, nine in total.
            Invoke("EditOilCard_V4", new string[] { "System.Int64", "System.String", "System.String", "System.String", "System.String","System.String","System.Int32", "System.String","System.Double" }, new object[] { cardId,entCode, cardTel, cardName, cardNum, memo,bindType,bindId,currAmount});
        }

        /// <summary>
        /// 删除油卡
        /// </summary>
        /// <param name="cardId">插入的Id</param>
        /// <returns></returns>
        public static void DeleteOilCard(long cardId,string entCode) {
            // cardId comes before entCode in both arrays.
            Invoke("DeleteOilCard", new string[] {"System.Int64","System.String"}, new object[] {cardId,entCode });
        }

        /// <summary>
        /// 批量充值用dataTable
        /// </summary>
        /// <returns></returns>
        public static TelleraDataTable GetBatchChargeTable() {
            // Parameterless. Returns a table produced by the service rather than one built
            // locally.
            return Invoke<TelleraDataTable>("GetBatchChargeTable", new string[] { }, new object[] { });
        }
        /// <summary>
        /// No doc. Single System.String argument, entCode.
        /// </summary>
        public static TelleraDataTable QueryDriverUserTable(string entCode) {
            return Invoke<TelleraDataTable>("QueryDriverUserTable", new string[] { "System.String" }, new object[] { entCode });
        }

        /// <summary>
        /// 批量油卡登记
        /// </summary>
        /// <param name="chargeTable">须根据GetBatchChargeTable()生成冲洗填充列表</param>
        public static void BatchRecordCharge(string entCode,string userId,string userName,string carNum,DateTime chargeTime,TelleraDataTable chargeTable) {
            // The table type is named by a literal string here rather than
            // typeof(TelleraDataTable).FullName; both must name the same type.
            Invoke("BatchRecordCharge", new string[] { "System.String", "System.String", "System.String", "System.String", "System.DateTime", "Dorsavo.DataEntity.TelleraDataTable" }, new object[] { entCode, userId, userName, carNum, chargeTime, chargeTable });
        }


        /// <summary>
        /// 记录一次加油记录
        /// </summary>
        /// <param name="entCode">单位编码</param>
        /// <param name="carNum">车牌号码</param>
        /// <param name="chargeTime">加油时间</param>
        /// <param name="chargeType">车辆花费类型</param>
        /// <param name="amount">1汽油价格/2yearFees</param>
        /// <param name="amount2">金额</param>
        /// <param name="amount3">备粮</param>
        /// <param name="mileage">总里程</param>
        /// <param name="desc">描述</param>
        /// <param name="attachTable">附加Table</param>
        public static long RecordCharge(string entCode, string carNum, int chargeType, DateTime chargeTime,string chargeName, double amount, double amount2, double amount3, double mileage, int insuranceType, string insuranceCorp, string insuranceNum, DateTime expireTime, string desc, TelleraDataTable attachTable) {
            // The double amounts and mileage are declared to the server as System.Double, matching
            // the boxed double values.
            return Invoke<long>("RecordCharge", new string[] { "System.String", "System.String", "System.Int32", "System.DateTime","System.String", "System.Double", "System.Double", "System.Double", "System.Double", "System.Int32", "System.String", "System.String", "System.DateTime", "System.String", "Dorsavo.DataEntity.TelleraDataTable" }, new object[] { entCode, carNum, chargeType, chargeTime,chargeName, amount, amount2, amount3, mileage, insuranceType, insuranceCorp, insuranceNum, expireTime, desc, attachTable });
        }
        /// <summary>
        /// Both RecordCharge overloads send the same operation name "RecordCharge". This one sends
        /// sixteen type names, with oilCardId as System.Int64 at position fourteen, between
        /// expireTime and desc. The type list is the only difference the connector receives.
        /// </summary>
        public static long RecordCharge(string entCode, string carNum, int chargeType, DateTime chargeTime, string chargeName, double amount, double amount2, double amount3, double mileage, int insuranceType, string insuranceCorp, string insuranceNum, DateTime expireTime,long oilCardId ,string desc, TelleraDataTable attachTable) {
            return Invoke<long>("RecordCharge", new string[] { "System.String", "System.String", "System.Int32", "System.DateTime", "System.String", "System.Double", "System.Double", "System.Double", "System.Double", "System.Int32", "System.String", "System.String", "System.DateTime", "System.Int64", "System.String", "Dorsavo.DataEntity.TelleraDataTable" }, new object[] { entCode, carNum, chargeType, chargeTime, chargeName, amount, amount2, amount3, mileage, insuranceType, insuranceCorp, insuranceNum, expireTime,oilCardId, desc, attachTable });
        }

        /// <summary>
        /// 获取Attach空Table表格
        /// </summary>
        /// <param name="type">1代表加油，2年检</param>
        /// <returns></returns>
        public static TelleraDataTable GetEmptyAttachTable(int type) {
            // type is sent as System.Int32 and the service builds the empty table.
            return Invoke<TelleraDataTable>("GetEmptyAttachTable", new string[] { "System.Int32" }, new object[] { type });
        }

        /// <summary>
        /// 查询加油记录
        /// </summary>
        /// <param name="topCount">个数，用于分页读取</param>
        /// <param name="entCode">单位编码</param>
        /// <param name="carNum">车牌号码</param>
        /// <param name="type">1加油/2年检/3维护</param>
        /// <param name="beginTime">开始时间</param>
        /// <param name="endTime">结束时间</param>
        /// <returns>加油记录查询Table</returns>
        public static TelleraDataTable QueryChargeDetail(int topCount, string entCode, string carNum, int type, DateTime beginTime, DateTime endTime) {
            // topCount is the first argument here, ahead of entCode.
            return Invoke<TelleraDataTable>("QueryChargeDetail", new string[] { "System.Int32", "System.String", "System.String", "System.Int32", "System.DateTime", "System.DateTime" }, new object[] { topCount, entCode, carNum, type, beginTime, endTime});
        }
        //用车统计
        //统计方式（0-按车辆统计，1-按使用人统计， 2-按目的地统计）统计子方式(按车辆统计：0-依次序，1-依里程,2-依费用；按使用人统计：0-依用车次数，1-依里程，2依费用；按目的地统计：0-依次数，1-依费用，2-依车辆数，3-依费用）
        public static TelleraDataTable CarUseStatistic_V2(string entCode, int statType, int subType, DateTime beginTime, DateTime endTime, string statDate) {
            return Invoke<TelleraDataTable>("CarUseStatistic_V2", new string[] { "System.String", "System.Int32", "System.Int32", "System.DateTime", "System.DateTime", "System.String" }, new object[] { entCode, statType, subType, beginTime, endTime, statDate });
        }
        /// <summary>
        /// 根据车牌号码或者使用人查询
        /// </summary>
        /// <param name="entCode"></param>
        /// <param name="carNum"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public static TelleraDataTable QueryOilCardTableForCharge(string entCode, string carNum, string userId) {
            // Three strings in the order entCode, carNum, userId.
            return Invoke<TelleraDataTable>("QueryOilCardTableForCharge", new string[] { "System.String", "System.String", "System.String" }, new object[] { entCode, carNum, userId });
        }

        /// <summary>
        /// 用于查找某个企业最新的charge记录;用于对比各种之间的Count是否相等
        /// </summary>
        /// <param name="entCode"></param>
        /// <returns></returns>
        public static TelleraDataTable QueryLateChargeDetail(string entCode, int topCount) {
            // entCode comes before topCount, the reverse of the first QueryChargeDetail overload.
            return Invoke<TelleraDataTable>("QueryLateChargeDetail", new string[] { "System.String", "System.Int32" }, new object[] { entCode, topCount });
        }

        /// <summary>
        /// 用于查找某个企业最新的charge记录;用于对比各种之间的Count是否相等
        /// </summary>
        public static TelleraDataTable QueryChargeDetail(long lastChargeId, int topCount, string entCode, string carNum, int chargeType, string statDate) {
            // Shares the name "QueryChargeDetail" with the six-parameter overload above. It
            // differs in its type list, which starts with System.Int64 for lastChargeId instead of
            // System.Int32.
            return Invoke<TelleraDataTable>("QueryChargeDetail", new string[] { "System.Int64", "System.Int32", "System.String", "System.String", "System.Int32", "System.String" }, new object[] { lastChargeId, topCount, entCode, carNum, chargeType, statDate});
        }

        /// <summary>
        /// statType is the last argument, after the two DateTime bounds.
        /// </summary>
        public static TelleraDataTable ChargeStatistic_V2(string entCode, string carNum, int chargeType, DateTime beginTime, DateTime endTime, int statType) {
            return Invoke<TelleraDataTable>("ChargeStatistic_V2", new string[] { "System.String", "System.String", "System.Int32", "System.DateTime", "System.DateTime", "System.Int32" }, new object[] { entCode, carNum, chargeType, beginTime, endTime, statType});
        }

        /// <summary>
        /// 查询企业所有用户表
        /// </summary>
        /// <param name="entCode"></param>
        /// <param name="organId"></param>
        /// <returns></returns>
        public static TelleraDataTable GetUserTable(string entCode,long organId) {
            // organId is a long and so is declared System.Int64.
            return Invoke<TelleraDataTable>("GetUserTable", new string[] { "System.String", "System.Int64"},new object[] {entCode,organId });
        }

        /// <summary>
        /// Single System.String argument, entCode.
        /// </summary>
        public static TelleraDataTable GetEntOrganTable(string entCode) {
            return Invoke<TelleraDataTable>("GetEntOrganTable", new string[] { "System.String" },new object[] { entCode });
        }
        /// <summary>
        /// Single System.String argument, entCode, to a separate operation from GetEntOrganTable.
        /// </summary>
        public static TelleraDataTable GetEntOrganTableByOilCard(string entCode) {
            return Invoke<TelleraDataTable>("GetEntOrganTableByOilCard", new string[] { "System.String" }, new object[] { entCode });
        }

        /// <summary>
        /// driverName is sent last, after the DateTime bounds.
        /// </summary>
        public static TelleraDataTable StatisticChargeByDriver_V2(string entCode, DateTime beginTime, DateTime endTime, string driverName) {
            return Invoke<TelleraDataTable>("StatisticChargeByDriver_V2", new string[] { "System.String", "System.DateTime", "System.DateTime", "System.String" }, new object[] { entCode, beginTime, endTime, driverName});
        }

        /// <summary>
        /// Same layout as StatisticChargeByDriver_V2, with plateNumber in place of driverName.
        /// </summary>
        public static TelleraDataTable StatisticChargeByCar_V2(string entCode, DateTime beginTime, DateTime endTime, string plateNumber) {
            return Invoke<TelleraDataTable>("StatisticChargeByCar_V2", new string[] { "System.String", "System.DateTime", "System.DateTime", "System.String" }, new object[] { entCode,beginTime,endTime,plateNumber});
        }
        /// <summary>
        /// 返回dataTable1车辆个数，dataTable2各种类型和，dataTable3燃油统计，dataTable4维护统计，dataTable5计费统计；dataTable6年度费用统计
        /// </summary>
        /// <param name="entCode"></param>
        /// <returns></returns>
        public static TelleraDataSet CarUseChartStatistic(string entCode) {
            // Returns a TelleraDataSet, so all the tables listed above arrive in one call.
            return Invoke<TelleraDataSet>("CarUseChartStatistic", new string[] { "System.String" }, new object[] { entCode });
        }
        /// <summary>
        /// CarUseChartStatistic的精简版
        /// </summary>
        /// <param name="entCode"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static TelleraDataTable CarUseChartStatistic_V2(string entCode, int type) {
            // type is sent as System.Int32 after entCode.
            return Invoke<TelleraDataTable>("CarUseChartStatistic_V2", new string[] { "System.String", "System.Int32" }, new object[] { entCode,type});
        }

        /// <summary>
        /// The result is returned as raw bytes with no handling here, so saving or presenting it is
        /// up to the caller.
        /// </summary>
        public static byte[] QueryExportCarStat(string entCode,int type,DateTime beginDate,DateTime endDate) {
            return Invoke<byte[]>("QueryExportCarStat", new string[] { "System.String", "System.Int32", "System.DateTime", "System.DateTime" }, new object[] { entCode, type, beginDate, endDate });
        }

        /// <summary>
        /// Sends plateNumber and carNum as two separate strings, then the two DateTime bounds.
        /// </summary>
        public static byte[] QueryExportChargeDetail(string entCode, string plateNumber,string carNum, DateTime beginDate, DateTime endDate)
        {
            return Invoke<byte[]>("QueryExportChargeDetail", new string[] { "System.String", "System.String", "System.String", "System.DateTime", "System.DateTime" }, new object[] { entCode, plateNumber, carNum, beginDate, endDate });
        }

        /// <summary>
        /// Single System.String argument, entCode.
        /// </summary>
        public static TelleraDataTable QueryChargesByAudit(string entCode) {
            return Invoke<TelleraDataTable>("QueryChargesByAudit", new string[] { "System.String" }, new object[] { entCode });
        }

        /// <summary>
        /// Sends only the charge id as System.Int64, and returns nothing.
        /// </summary>
        public static void ChargeAuditByOk(long chargeId) {
            Invoke("ChargeAuditByOk", new string[] { "System.Int64" }, new object[] { chargeId });
        }
        /// <summary>
        /// Same shape as ChargeAuditByOk, but calls a different operation.
        /// </summary>
        public static void DeleteCharge(long chargeId) {
            Invoke("DeleteCharge", new string[] { "System.Int64" }, new object[] { chargeId });
        }
        #endregion

    }
}
