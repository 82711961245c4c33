/*
 * Forwards membership, device and agent requests to the remote service named "ECS_Member_Service"
 * through a connector obtained once in the static constructor. Each public method passes its
 * operation name, an array of .NET type names and a matching array of boxed values to one of two
 * private Invoke helpers. Being internal, the class is callable only from its own assembly.
 */
using System.Collections.Generic;
using Dorsavo.AppService;
using Dorsavo.DataEntity;

namespace Dorsavo.CarSteward.Services {
    /// <summary>
    /// 会员相关
    /// </summary>
    internal static class ECS_Member_Service {

        /// <summary>
        /// Set once in the static constructor and used by both Invoke helpers.
        /// </summary>
        private static ConnectorBase _connector;
        static ECS_Member_Service() {
            _connector = ConnectorBase.GetConnector();
        }

        /// <summary>
        /// 调用WCF服务
        /// </summary>
        /// <param name="methodName">方法名</param>
        /// <param name="argumentTypes">参数类型</param>
        /// <param name="arguments">参数值</param>     
        private static void Invoke(string methodName, string[] argumentTypes, object[] arguments) {
            // The service name literal here differs from the other proxy classes, so each class
            // reaches its own remote service.
            _connector.Invoke(string.Empty, "ECS_Member_Service", methodName, argumentTypes, arguments);
        }


        /// <summary>
        /// Returns whatever the connector yields as T, with nothing caught or converted.
        /// </summary>
        private static T Invoke<T>(string methodName, string[] argumentTypes, object[] arguments) {
            return _connector.Invoke<T>(string.Empty, "ECS_Member_Service", methodName, argumentTypes, arguments);
        }

        /// <summary>
        /// 查询企业设备列表
        /// </summary>
        /// <param name="entCode"></param>
        /// <returns></returns>
        public static TelleraDataTable QueryEntOutDevices(string entCode) {
            // Single System.String argument, entCode.
            return Invoke<TelleraDataTable>("QueryEntOutDevices", new string[] { "System.String" }, new object[] { entCode});
        }

        /// <summary>
        /// 绑定车辆与设备
        /// </summary>
        /// <param name="carNum">车牌号码</param>
        /// <param name="devicePhone">设备手机号</param>
        public static void BindCarDevicePhone(string carNum, string devicePhone) {
            // Binds by two strings, carNum then devicePhone, and returns nothing.
            Invoke("BindCarDevicePhone", new string[] { "System.String", "System.String" }, new object[] { carNum, devicePhone});
        }

        /// <summary>
        /// 查询企业会员信息
        /// </summary>
        /// <param name="entCode"></param>
        /// <returns></returns>
        public static TelleraDataTable GetEntMemberInfo(string entCode) {
            return Invoke<TelleraDataTable>("GetEntMemberInfo", new string[] { "System.String" }, new object[] {entCode });
        }

        public static TelleraDataTable GetEntInfoByAgent(string entCode) {
            return Invoke<TelleraDataTable>("GetEntInfoByAgent", new string[] { "System.String" }, new object[] { entCode });
        }
        /// <summary>
        /// The DynamicData type name comes from typeof(...).FullName, after operType as
        /// System.Int32. The result is returned as a string.
        /// </summary>
        public static string SaveEntInfoByAgent(int operType,DynamicData entEntityData) {
            return Invoke<string>("SaveEntInfoByAgent", new string[] { "System.Int32", typeof(DynamicData).FullName }, new object[] {operType,entEntityData });
        }

        /// <summary>
        /// 代理商查看车企会员信息
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="entName"></param>
        /// <param name="beginTime"></param>
        /// <param name="endTime"></param>
        /// <param name="totalNum"></param>
        /// <returns></returns>
        public static List<object> QueryAgentMemberTable(int pageIndex, int pageSize, string entName, System.DateTime beginTime, System.DateTime endTime,int totalNum) {
            // totalNum is the last of six entries here, whereas UseCarRecordQuery in
            // ECS_AppService sends it third.
            return Invoke<List<object>>("QueryAgentMemberTable", new string[] { "System.Int32", "System.Int32", "System.String", "System.DateTime", "System.DateTime", "System.Int32" }, new object[] { pageIndex, pageSize, entName, beginTime, endTime, totalNum });
        }

        /// <summary>
        /// 查询企业所有缴费明细 
        /// </summary>
        /// <param name="entCode"></param>
        /// <returns></returns>
        public static TelleraDataTable QueryMemberPayments(string entCode) {
            return Invoke<TelleraDataTable>("QueryMemberPayments", new string[] { "System.String" }, new object[] { entCode });
        }

        /// <summary>
        /// 服务剩余充值
        /// </summary>
        /// <param name="entCode"></param>
        public static void RemainderToYearCharge(string entCode) {
            Invoke("RemainderToYearCharge", new string[] { "System.String" }, new object[] { entCode });
        }

        /// <summary>
        /// paymentIds is sent as one System.String, not as a list.
        /// </summary>
        public static void AskForBill(string entCode, string paymentIds) {
            Invoke("AskForBill", new string[] { "System.String", "System.String" }, new object[] { entCode, paymentIds });
        }
    }
}
