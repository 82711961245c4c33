/*
 * Sends use-car dispatch and QR-scan records to the remote service named "ECS_WorkflowService"
 * through a connector obtained once in the static constructor. Both public methods return nothing,
 * so failures surface only as exceptions.
 */
using Dorsavo.AppService;
namespace Dorsavo.CarSteward.Services {
    internal static class ECS_WorkflowService {
        /// <summary>
        /// Assigned only in the static constructor.
        /// </summary>
        private static ConnectorBase _connector;
        static ECS_WorkflowService() {
            _connector = ConnectorBase.GetConnector();
        }

        /// <summary>
        /// 调用WCF服务
        /// </summary>
        /// <param name="methodName">方法名</param>
        /// <param name="argumentTypes">参数类型</param>
        /// <param name="arguments">参数值</param>     
        private static void Invoke(string methodName, string[] argumentTypes, object[] arguments) {
            _connector.Invoke(string.Empty, "ECS_WorkflowService", methodName, argumentTypes, arguments);
        }


        private static T Invoke<T>(string methodName, string[] argumentTypes, object[] arguments) {
            return _connector.Invoke<T>(string.Empty, "ECS_WorkflowService", methodName, argumentTypes, arguments);
        }

        /// <summary>
        /// 车辆调度
        /// </summary>
        /// <param name="useNum">用车流水号</param>
        /// <param name="carNum">企业自有车辆：车辆号牌；外部车辆：为空</param>
        /// <param name="driverId">企业自有车辆司机，为0表示外部车辆</param>
        /// <param name="needTrack">是否需轨迹回放</param>
        public static void SaveAuditUseCar(string useNum, string carNum, long driverId, bool needTrack) {
            // needTrack is declared System.Boolean and driverId System.Int64. Per the doc, a
            // driverId of 0 marks an external car.
            Invoke("SaveAuditUseCar", new string[] { "System.String", "System.String", "System.Int64", "System.Boolean" }, new object[] { useNum, carNum, driverId, needTrack });
        }

        /// <summary>
        /// 扫描起点或终点二维码
        /// </summary>
        /// <param name="qrContent">经纬度</param>
        public static void UseCarScanQRCode(string qrContent, double placeLat, double placeLng, double mileage) {
            // qrContent comes first as a string, followed by latitude, longitude and mileage as
            // System.Double values.
            Invoke("UseCarScanQRCode", new string[] { "System.String","System.Double","System.Double","System.Double" }, new object[] { qrContent, placeLat, placeLng, mileage});
        }
    }
}
