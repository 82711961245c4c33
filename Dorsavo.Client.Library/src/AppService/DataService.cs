/*
 * Forwards a batch save to the "DataService" service through a connector fetched once in the
 * static constructor; unlike the other wrappers, its Invoke returns no value.
 */
using System.Collections.Generic;
using Dorsavo.DataEntity;
using System;
using Dorsavo.DataSource;

namespace Dorsavo.AppService
{
    public static class DataService
    {
        private static ConnectorBase _connector;     //连接对象

        static DataService()
        {
            _connector = ConnectorBase.GetConnector();
        }

        public static void Invoke(string methodName, string[] argumentTypes, object[] arguments)
        {
            _connector.Invoke(string.Empty, "DataService", methodName, argumentTypes, arguments);
        }

        public static void DataSaves(int connNo, bool startTrans,
            List<DynamicData> entities,
            TelleraDataSet dataTables,
            string beforeSql = "",
            string afterSql = "",
            List<EDbParameter> sqlParameters = null
            )
        {
            // The type-name array must line up one-for-one with the argument array, including the
            // optional SQL strings and parameter list, which are sent even when left at their
            // defaults of empty strings and null.
            Invoke("DataSaves",
                new string[] { "System.Int32", "System.Boolean",typeof(List<DynamicData>).FullName, typeof(TelleraDataSet).FullName, "System.String", "System.String", typeof(List<EDbParameter>).FullName },
                new object[] { connNo, startTrans, entities, dataTables, beforeSql, afterSql, sqlParameters });
        }
    }
}
