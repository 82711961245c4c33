/*
 * A static client for the remote service named "IECS_Test_Service". It fetches the shared
 * connector once and exposes a single call, MethodTest, which sends no arguments and returns a
 * string.
 */
using System.Windows;
using Dorsavo.DataEntity;
using Dorsavo.AppService;

namespace Dorsavo.CarSteward.Services
{
    public class ECS_Test_Service
    {
        static ConnectorBase _connector = null;
        static ECS_Test_Service()
        {
            _connector = ConnectorBase.GetConnector();
        }

        // *****************【无返回值，不带业务账套】****************
        private static void Invoke(string methodName, string[] argumentTypes, object[] arguments)
        {
            _connector.Invoke(string.Empty, "IECS_Test_Service", methodName, argumentTypes, arguments);
        }

        // *****************【带返回值，不带业务账套】****************
        private static T Invoke<T>(string methodName, string[] argumentTypes, object[] arguments)
        {
            return _connector.Invoke<T>(string.Empty, "IECS_Test_Service", methodName, argumentTypes, arguments);
        }

        public static string MethodTest()
        {
            // Both arrays are empty because MethodTest takes no parameters.
            return Invoke<string>("MethodTest", new string[] { }, new object[] { });
        }
    }
}
