/*
 * Forwards five export calls to the "ExportServices" service through a connector obtained once in
 * the static constructor. Each wrapper sends its method name, a parallel array of parameter type
 * names and the argument values. Four return a byte array and the SQL-file export returns a
 * string. The Query variants pass a connection number and SQL text where the others pass a ready
 * DataTable.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;

namespace Dorsavo.AppService
{
    public static class ExportServices
    {
        private static ConnectorBase _connector;     //连接对象

        static ExportServices()
        {
            _connector = ConnectorBase.GetConnector();
        }

        /// <summary>
        /// Every export goes through here; generic and framework parameter types are named with
        /// typeof(...).FullName so each type string matches the value placed at the same index.
        /// </summary>
        public static T Invoke<T>(string methodName, string[] argumentTypes, object[] arguments)
        {
            return _connector.Invoke<T>(string.Empty, "ExportServices", methodName, argumentTypes, arguments);
        }

        public static byte[] ExportExcel(DataTable dt, string sheetTitle, List<string> exportColumns)
        {
            return Invoke<byte[]>("ExportExcel",
                new string[] { typeof(DataTable).FullName, "System.String", typeof(List<string>).FullName },
                new object[] { dt, sheetTitle, exportColumns });
        }

        public static byte[] QueryExportExcel(int connNo, string querySql, string sheetTitle)
        {
            return Invoke<byte[]>("QueryExportExcel",
                new string[] { "System.Int32", "System.String", "System.String" },
                new object[] { connNo, querySql, sheetTitle });
        }

        /// <summary>
        /// The template is passed by file name, not content, and the sheet, start row and start
        /// column are plain integers; tags travels as a string-to-string dictionary next to the
        /// column list.
        /// </summary>
        public static byte[] FillExcel(DataTable dt, string templateFileName, int sheetIndex, int eStartRowIndex, int eStartColIndex, List<string> exportColumns, Dictionary<string, string> tags)
        {
            return Invoke<byte[]>("FillExcel",
                new string[] { typeof(DataTable).FullName, "System.String", "System.Int32", "System.Int32", "System.Int32", typeof(List<string>).FullName, typeof(Dictionary<string, string>).FullName },
                new object[] { dt, templateFileName, sheetIndex, eStartRowIndex, eStartColIndex, exportColumns, tags });
        }

        /// <summary>
        /// Same shape as FillExcel but with no column list; the data comes from querySql run on
        /// connection connNo.
        /// </summary>
        public static byte[] QueryFillExcel(int connNo, string querySql, string templateFileName, int sheetIndex, int eStartRowIndex, int eStartColIndex, Dictionary<string, string> tags)
        {
            return Invoke<byte[]>("QueryFillExcel",
                new string[] { "System.Int32", "System.String", "System.String", "System.Int32", "System.Int32", "System.Int32", typeof(Dictionary<string, string>).FullName },
                new object[] { connNo, querySql, templateFileName, sheetIndex, eStartRowIndex, eStartColIndex, tags });
        }

        /// <summary>
        /// tableNames and primaryKeys are sent as two separate lists, and isIncludeDelete is one
        /// flag for the whole export.
        /// </summary>
        public static string QueryToSqlFile(int connNo, string querySql, List<string> tableNames, bool isIncludeDelete, List<List<string>> primaryKeys)
        {
            return Invoke<string>("QueryToSqlFile",
                new string[] { "System.Int32", "System.String", typeof(List<string>).FullName, "System.Boolean", typeof(List<List<string>>).FullName },
                new object[] { connNo, querySql, tableNames, isIncludeDelete, primaryKeys });
        }
    }
}
