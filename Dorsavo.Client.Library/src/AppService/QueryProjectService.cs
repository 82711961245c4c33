/*
 * Moves a project definition in and out as a TelleraDataSet by forwarding to the
 * "QueryProjectService" service through a connector taken once in the static constructor; export
 * returns the data set, and import sends one back with no result.
 */
using System;
using Dorsavo.DataEntity;

namespace Dorsavo.AppService
{
    public static class QueryProjectService
    {
        private static ConnectorBase _connector;     //连接对象

        static QueryProjectService()
        {
            _connector = ConnectorBase.GetConnector();
        }

        public static void Invoke(string methodName, string[] argumentTypes, object[] arguments)
        {
            _connector.Invoke(string.Empty, "QueryProjectService", methodName, argumentTypes, arguments);
        }

        public static T Invoke<T>(string methodName, string[] argumentTypes, object[] arguments)
        {
            return _connector.Invoke<T>(string.Empty, "QueryProjectService", methodName, argumentTypes, arguments);
        }

        /// <summary>
        /// One integer serves as either a system id or a menu id, and isSysId decides which one it
        /// is.
        /// </summary>
        public static TelleraDataSet ExportSysProject(bool isSysId, int sysIdOrMenuId)
        {
            return Invoke<TelleraDataSet>("ExportSysProject",
                new string[] { "System.Boolean", "System.Int32" },
                new object[] { isSysId, sysIdOrMenuId});
        }

        public static void ImportSysProject(TelleraDataSet dataSet)
        {
            Invoke("ImportSysProject",
                new string[] { typeof(TelleraDataSet).FullName },
                new object[] { dataSet });
        }

    }
}
