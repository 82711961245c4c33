/*
 * Static proxy with a single call, EntUserAudit, routed through the shared connector.
 */
using System;
using Dorsavo.AppService;
using Dorsavo.DataEntity;

namespace Dorsavo.CarSteward.Services
{
    static internal class ESC_RegisterService
    {
        static ConnectorBase _connector;

        #region 构造方法

        static ESC_RegisterService()
        {
            _connector = ConnectorBase.GetConnector();
        }

        #endregion

        #region 调用方法

        static void Invoke(string methodName, string[] argumentTypes, object[] arguments)
        {
            // The service name sent is IESC_RegisterService rather than the class name, and both
            // Invoke overloads use it.
            _connector.Invoke(String.Empty, "IESC_RegisterService", methodName, argumentTypes, arguments);
        }

        static T Invoke<T>(string methodName, string[] argumentTypes, object[] arguments)
        {
            return _connector.Invoke<T>(String.Empty, "IESC_RegisterService", methodName, argumentTypes, arguments);
        }

        #endregion


        /// <summary>
        /// 审核企业用户请求
        /// </summary>
        public static string EntUserAudit(Int64 regId, bool isOk)
        {
            // Sends regId as Int64 and isOk as Boolean and returns the server's string reply
            // unchanged.
            return Invoke<string>("EntUserAudit",new string[]{
                 typeof(Int64).FullName,typeof(Boolean).FullName
            },new object[]{regId,isOk });
        }
    }
}
