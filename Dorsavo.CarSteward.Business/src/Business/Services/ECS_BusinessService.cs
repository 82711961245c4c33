/*
 * Client-side proxy for the remote service registered as "ECS_BusinessService". A single connector
 * is obtained in the static constructor and shared by every call. Each public method forwards its
 * arguments through one of two private Invoke helpers. The helpers take the remote method name, a
 * parallel array of parameter type names and the argument values, and the typed helper returns the
 * remote result as T.
 */
using System;

using Dorsavo.AppService;
using Dorsavo.DataEntity;

namespace Dorsavo.CarSteward.Business.Services
{
    /// <summary>
    /// 业务服务类
    /// </summary>
    public static class ECS_BusinessService
    {
        /// <summary>
        /// Shared by all calls on this static class. It is set once, before any method can run.
        /// </summary>
        private static ConnectorBase _connector;

        /// <summary>
        /// Runs once, before the first member is used.
        /// </summary>
        static ECS_BusinessService()
        {
            _connector = ConnectorBase.GetConnector();
        }

        private static void Invoke(string methodName, string[] argumentTypes, object[] arguments)
        {
            // Used for remote methods with no result. The first argument is always an empty string
            // here.
            _connector.Invoke(string.Empty, "ECS_BusinessService", methodName, argumentTypes, arguments);
        }

        private static T Invoke<T>(string methodName, string[] argumentTypes, object[] arguments)
        {
            // T must match what the remote method returns, for example TelleraDataTable,
            // TelleraDataSet, double or byte[].
            return _connector.Invoke<T>(string.Empty, "ECS_BusinessService", methodName, argumentTypes, arguments);
        }

        /// <summary>
        /// 启动图表的月度柱形图数据
        /// </summary>
        public static TelleraDataTable StartChart_txtMonth(string EntCode)
        {
            // The type-name array and the argument array are matched by position, so both must
            // list parameters in the same order.
            return Invoke<TelleraDataTable>("StartChart_txtMonth",
                new string[] { "System.String" },
                new object[] { EntCode });

        }

        /// <summary>
        /// 启动图表的季度柱形图数据
        /// </summary>
        public static TelleraDataTable StartChart_txtQuarterly(string EntCode)
        {
            return Invoke<TelleraDataTable>("StartChart_txtQuarterly",
                new string[] { "System.String" },
                new object[] { EntCode });
        }

        /// <summary>
        /// 启动图表的年度柱形图数据
        /// </summary>
        public static TelleraDataTable StartChart_txtYear(string EntCode)
        {
            return Invoke<TelleraDataTable>("StartChart_txtYear",
           new string[] { "System.String" },
           new object[] { EntCode });
        }

        /// <summary>
        /// 取得用车位置
        /// </summary>
        public static TelleraDataTable GetUsePositionTable(string useNum, bool isBDPoint, bool hasDate, DateTime useDate)
        {
            // useDate is always sent, and hasDate travels alongside it in the same call.
            return Invoke<TelleraDataTable>("GetUsePositionTable",
                new string[] { "System.String", "System.Boolean", "System.Boolean", "System.DateTime" },
                new object[] { useNum, isBDPoint, hasDate, useDate });
        }

        /// <summary>
        /// 导入车辆信息
        /// </summary>
        public static void ImportCarInfoDatas(TelleraDataTable carInfoTable)
        {
            // The type name comes from typeof rather than a literal, so it follows any change to
            // TelleraDataTable's namespace.
            Invoke("ImportCarInfoDatas",
                new string[] { typeof(TelleraDataTable).FullName },
                new object[] { carInfoTable });
        }

        /// <summary>
        /// 取得所有车辆的最后位置
        /// </summary>
        public static TelleraDataTable GetAllCarLastPosition(string entCode, bool isBDPoint)
        {
            return Invoke<TelleraDataTable>("GetAllCarLastPosition",
                new string[] { "System.String", "System.Boolean" },
                new object[] { entCode, isBDPoint });
        }

        /// <summary>
        /// 取得车辆的最后里程
        /// </summary>
        public static double GetCarLastMileage(string carNum)
        {
            // The result comes back as a double and is not rounded here.
            return Invoke<double>("GetCarLastMileage",
                new string[] { "System.String" },
                new object[] { carNum });
        }

        /// <summary>
        /// 用车流程控制的绑定数据
        /// </summary>
        public static TelleraDataSet CarUseFlowControl_BindData(string entCode, string userId)
        {
            return Invoke<TelleraDataSet>("CarUseFlowControl_BindData",
                new string[] { "System.String", "System.String" },
                new object[] { entCode, userId });
        }

        /// <summary>
        /// 取得费用明细
        /// </summary>
        public static TelleraDataSet QueryChargeDetail(long chargeId)
        {
            return Invoke<TelleraDataSet>("QueryChargeDetail",
                new string[] { "System.Int64" },
                new object[] { chargeId });
        }

        /// <summary>
        /// 下载车辆导入模板
        /// </summary>
        public static byte[] DownCarImportTemplate()
        {
            // Empty arrays, rather than null, describe a call that takes no parameters.
            return Invoke<byte[]>("DownCarImportTemplate",
                new string[0],
                new object[0]);
        }
    }
}
