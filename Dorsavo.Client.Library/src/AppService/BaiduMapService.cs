/*
 * Wraps a service named "BaiduMapService" behind typed static methods. Each method packs its
 * method name, the parameter type names and the argument values, and hands them through Invoke to
 * one connector that the static constructor fetches once. The result comes back as the requested
 * type.
 */
using System;
using Dorsavo.Utils;
using Dorsavo.DataSource;
using Dorsavo.DataEntity;
using Dorsavo.AppService;

namespace Dorsavo.AppService
{
    public static class BaiduMapService
    {
        private static ConnectorBase _connector;     //连接对象

        static BaiduMapService()
        {
            _connector = ConnectorBase.GetConnector();
        }

        public static T Invoke<T>(string methodName, string[] argumentTypes, object[] arguments)
        {
            return _connector.Invoke<T>(string.Empty, "BaiduMapService", methodName, argumentTypes, arguments);
        }

        public static string GetBrowserAppKey()
        {
            return Invoke<string>("GetBrowserAppKey", new string[] { }, new object[] { });
        }

        /// <summary>
        /// Latitude goes first and longitude second, matching the type list; both are doubles, so
        /// swapping them at a call site would not be caught.
        /// </summary>
        public static string GpsToBd09ll(double lat, double lng)
        {
            return Invoke<string>("GpsToBd09ll", new string[] { "System.Double", "System.Double" }, new object[] { lat, lng });
        }

        public static string Bd09llToGps(double lat, double lng)
        {
            return Invoke<string>("Bd09llToGps", new string[] { "System.Double", "System.Double" }, new object[] { lat, lng });
        }
    }
}
