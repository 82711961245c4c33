using System;
using System.Windows;
using Dorsavo.DataEntity;
using Dorsavo.AppService;

namespace Dorsavo.CarSteward.Services
{
    /// <summary>
    /// Proxy for the server's "ECS_StandingBook_Service", which is spelled differently from this
    /// class name; it shares the one connector and calls without a business account set.
    /// </summary>
    public static class ECS_StandingBookService
    {
        static ConnectorBase _connector = null;
        static ECS_StandingBookService()
        {
            _connector = ConnectorBase.GetConnector();
        }

        // *****************【无返回值，不带业务账套】****************
        private static void Invoke(string methodName, string[] argumentTypes, object[] arguments)
        {
            _connector.Invoke(string.Empty, "ECS_StandingBook_Service", methodName, argumentTypes, arguments);
        }

        // *****************【带返回值，不带业务账套】****************
        private static T Invoke<T>(string methodName, string[] argumentTypes, object[] arguments)
        {
            return _connector.Invoke<T>(string.Empty, "ECS_StandingBook_Service", methodName, argumentTypes, arguments);
        }

        /// <summary>
        /// The three type names must stay in step with entCode, isSBCall and carState in order.
        /// </summary>
        public static TelleraDataTable QueryCarTableForSelect_V2(string entCode, bool isSBCall, int carState)
        {
            return Invoke<TelleraDataTable>("QueryCarTableForSelect_V2", new string[] { "System.String", "System.Boolean", "System.Int32" }, new object[] { entCode, isSBCall, carState });
        }
    }
}
