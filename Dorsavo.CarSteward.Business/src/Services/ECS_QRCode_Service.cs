/*
 * Static proxy over the remote ECS_QRCode_Service. Each method returns the server's reply as a raw
 * byte array, and all of its identifiers come from the caller, never from the current login.
 */
using Dorsavo.AppService;
using System;

namespace Dorsavo.CarSteward.Services
{
    static internal class ECS_QRCode_Service
    {
        /// <summary>
        /// Set once by the static constructor and shared by all three calls.
        /// </summary>
        static ConnectorBase _connector;

        #region 构造方法



        static ECS_QRCode_Service()
        {
            _connector = ConnectorBase.GetConnector();
        }

        #endregion

        #region 调用方法

        static void Invoke(string methodName, string[] argumentTypes, object[] arguments)
        {
            _connector.Invoke(String.Empty, "ECS_QRCode_Service", methodName, argumentTypes, arguments);
        }

        static T Invoke<T>(string methodName, string[] argumentTypes, object[] arguments)
        {
            return _connector.Invoke<T>(String.Empty, "ECS_QRCode_Service", methodName, argumentTypes, arguments);
        }

        #endregion


        /// <summary>
        /// 生成企业二维码
        /// </summary>
        /// <returns></returns>
        public static byte[] CreateEntQRCode(string entCode)
        {
            return Invoke<byte[]>("CreateEntQRCode", new string[] { typeof(String).FullName }, new object[] { entCode });
        }

        /// <summary>
        /// 获取微信小程序二维码
        /// </summary>
        /// <param name="entCode"></param>
        /// <returns></returns>
        public static byte[] GetWXXCXQRCode(string entCode)
        {
            // Same single-string shape as CreateEntQRCode, sent under its own method name.
            return Invoke<byte[]>("GetWXXCXQRCode", new string[] {typeof(String).FullName }, new object[] { entCode});
        }

        /// <summary>
        /// 生成车辆二维码
        /// </summary>
        /// <param name="entCode"></param>
        /// <param name="carNum"></param>
        /// <param name="plateNumber"></param>
        /// <returns></returns>
        public static byte[] CreateCarQRCode(string entCode, string carNum, string plateNumber)
        {
            // Three strings in the order entCode, carNum, plateNumber; since all are strings,
            // swapping two of them would still compile.
            return Invoke<byte[]>("CreateCarQRCode", new string[] { typeof(String).FullName,typeof(String).FullName , typeof(String).FullName}, new object[] { entCode, carNum,plateNumber });
        }
    }
}
