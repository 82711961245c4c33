/*
 * Exposes each car-interface operation as a static method that forwards to one shared
 * ConnectorBase, which the static constructor creates once. Every public method packs its
 * parameters into two parallel arrays, one of CLR type names and one of values. It passes these,
 * its own method name and the fixed service name "ECS_CarIntf_Service" to one of the two private
 * Invoke helpers. Methods that return data use the generic helper and return the connector's
 * result typed as T; void operations use the other helper. No parameter is checked or converted
 * here before the call.
 */
using System;
using Dorsavo.AppService;
using Dorsavo.Common;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.Utils;

namespace Dorsavo.CarSteward.Business.Services
{
    /// <summary>
    /// ECS车辆接口相关的服务操作
    /// </summary>
    static class ECS_CarIntf_Service
    {
        /// <summary>
        /// Shared by every call in the class; it is assigned once in the static constructor and
        /// never replaced.
        /// </summary>
        static ConnectorBase _connector;
        /// <summary>
        /// Runs before the first use of any member, so _connector is set by the time either Invoke
        /// helper runs; an exception from GetConnector surfaces as a TypeInitializationException on
        /// that first use.
        /// </summary>
        static ECS_CarIntf_Service()
        {
            _connector = ConnectorBase.GetConnector();
        }
        /// <summary>
        /// Used by the void operations: passes an empty first argument, the fixed service name, and
        /// the caller's method name, type names and values straight to the connector.
        /// </summary>
        private static void Invoke(string methodName, string[] argumentTypes, object[] arguments)
        {
            _connector.Invoke(string.Empty, "ECS_CarIntf_Service",
                methodName, argumentTypes, arguments);
        }
        /// <summary>
        /// Same call shape as the void helper, but returns the connector's Invoke&lt;T&gt; result,
        /// so T must match what the named operation yields.
        /// </summary>
        private static T Invoke<T>(string methodName, string[] argumentTypes, object[] arguments)
        {
            return _connector.Invoke<T>(string.Empty, "ECS_CarIntf_Service",
                methodName, argumentTypes, arguments);
        }
        
        /// <summary>
        /// 系统扩展API, 根据车牌号查询该车的相关信息
        /// </summary>
        /// <param name="carNum">车牌号</param>
        /// <returns>查询记录个数</returns>
        public static int WZCX_API_QueryInfos(string carNum)
        {
            // Each type-name string lines up by position with the value in the second array;
            // changing a parameter here means changing both arrays in the same order.
            return Invoke<int>("WZCX_API_QueryInfos", new string[] { "System.String" }, new object[] { carNum });
        }

        /// <summary>
        /// 获取违章城市数据表
        /// </summary>
        public static TelleraDataTable WZCX_QueryCityTable()
        {
            // The operation takes no arguments, so both arrays are empty rather than null.
            return Invoke<TelleraDataTable>("WZCX_QueryCityTable", new string[] { }, new object[] { });
        }

        /// <summary>
        /// 查询指定车辆的接口数据
        /// </summary>
        /// <param name="carNum">车辆编号, 不可为空</param>
        public static TelleraDataTable WZCX_QueryCarTable(string entCode, string carNum)
        {
            // Order matters: entCode goes first and carNum second in both arrays.
            return Invoke<TelleraDataTable>("WZCX_QueryCarTable",
                                        new string[] { "System.String", "System.String" },
                                        new object[] { entCode, carNum });
        }

        /// <summary>
        /// 根据车牌号查询该车的违章信息
        /// </summary>
        /// <param name="carNum">车辆编号, 不可为空</param>
        /// <returns>车辆违法数据表</returns>
        public static TelleraDataTable WZCX_QueryCarWZDatas(string carNum)
        {
            return Invoke<TelleraDataTable>("WZCX_QueryCarWZDatas", new string[] { "System.String" }, new object[] { carNum });
        }

        /// <summary>
        /// 设置违章记录为已处理
        /// </summary>
        /// <param name="carNum">车辆编号, 不可为空</param>
        /// <param name="keyId">违章记录标识</param>
        public static void WZCX_SetWZHandled(string carNum, long keyId)
        {
            // keyId is declared long, hence "System.Int64"; the value is boxed as a long in the
            // object array.
            Invoke("WZCX_SetWZHandled", new string[] { "System.String", "System.Int64" }, new object[] { carNum, keyId });
        }

        /// <summary>
        /// 根据查询条件查询违章信息
        /// </summary>
        /// <param name="plateNumber">车牌号标识</param>
        /// <param name="wzBeginDate">违章发生时间-起始</param>
        /// <param name="wzEndDate">违章发生时间-终止</param>
        public static TelleraDataTable WZCX_QueryWZDataBySearch(string plateNumber, DateTime wzBeginDate, DateTime wzEndDate)
        {
            // Dates are forwarded as given, with no check here that wzBeginDate is not after
            // wzEndDate.
            return Invoke<TelleraDataTable>("WZCX_QueryWZDataBySearch",
                                        new string[] { "System.String", "System.DateTime", "System.DateTime" },
                                        new object[] { plateNumber, wzBeginDate, wzEndDate });
        }

        /// <summary>
        /// 获取自动查询配置参数
        /// </summary>
        /// <param name="entCode">企业编号</param>
        /// <returns>包含配置信息的数据表</returns>
        public static TelleraDataTable WZCX_GetAutoQueryConfig(string entCode)
        {
            return Invoke<TelleraDataTable>("WZCX_GetAutoQueryConfig", new string[] { "System.String" }, new object[] { entCode });
        }
        /// <summary>
        /// 保存自动查询配置参数
        /// </summary>
        /// <param name="entCode">企业编号</param>
        /// <param name="openState">开启状态</param>
        /// <param name="cycDay">查询周期</param>
        public static void WZCX_SaveAutoQueryConfig(string entCode, bool openState, int cycDay)
        {
            // The bool and int are described as System.Boolean and System.Int32; cycDay is not
            // range-checked here.
            Invoke("WZCX_SaveAutoQueryConfig", new string[] { "System.String", "System.Boolean", "System.Int32" }, new object[] { entCode, openState, cycDay });
        }

        /// <summary>
        /// 在线订单创建
        /// </summary>
        /// <param name="cardType">卡类型, 1;油卡(SafeOil油卡系列); 2:卡券(SafeOil电子卡系列); 3:中石油一键加油(支持车牌支付)</param>
        /// <param name="oilCardId">油卡卡号, 卡类型为1时不可为空, 其它为空</param>
        /// <param name="gasCardTel">加油卡绑定手机号</param>
        /// <param name="gasCardName">加油卡姓名</param>
        /// <param name="orderType">订单类型, 卡类型为1或2时为0; 以下仅支持卡类型3:, 10-3000;20-6000;50-15000;100-30000;200-60000;302-超低价;305-9.5折;310-9折;315-8.5折;320-8折;325-7.5折;330-7折;335-6.5折;340-6折;345-5.5折;350-5折;355-4.5折;360-4折;365-3.5折;370-3折;375-2.5折;380-2折</param>
        public static TelleraDataTable YKCZ_API_OnlineOrder(int cardType, string oilCardId, string gasCardTel, string gasCardName, int orderType)
        {
            // The cardType and orderType combinations listed above are not enforced here; all five
            // values are forwarded unchanged, in parameter order.
            return Invoke<TelleraDataTable>("YKCZ_API_OnlineOrder", new string[] { "System.Int32", "System.String", "System.String", "System.String", "System.Int32" },
                                        new object[] { cardType, oilCardId, gasCardTel, gasCardName, orderType });
        }
        /// <summary>
        /// 订单状态查询
        /// </summary>
        /// <param name="orderId">派单订单号</param>
        /// <returns>状态说明</returns>
        public static TelleraDataTable YKCZ_API_StateQuery(string orderId)
        {
            // orderId is forwarded as is; a null or empty id is not rejected here.
            return Invoke<TelleraDataTable>("YKCZ_API_StateQuery", new string[] { "System.String" }, new object[] { orderId });
        }

        /// <summary>
        /// 加油记录查询
        /// </summary>
        /// <param name="cardId">据卡标识, 车牌号或油卡编号</param>
        /// <param name="beginDate">物理扣款起始时间</param>
        /// <param name="endDate">物理扣款结束时间</param>
        public static TelleraDataTable YKCZ_QueryCashRecords(string cardId, DateTime beginDate, DateTime endDate)
        {
            // Same string-plus-date-range shape as WZCX_QueryWZDataBySearch, with cardId first.
            return Invoke<TelleraDataTable>("YKCZ_QueryCashRecords", new string[] { "System.String", "System.DateTime", "System.DateTime" },
                                        new object[] { cardId, beginDate, endDate });
        }
    }
}
