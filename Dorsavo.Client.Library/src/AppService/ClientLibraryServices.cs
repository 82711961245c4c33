/*
 * Forwards calls to a remote service named "ClientLibraryServices" through one connector that the
 * static constructor obtains and every call shares. Each typed wrapper builds two parallel arrays,
 * one of CLR type full names and one of argument values, and passes them with the remote method
 * name as a string to one of the two Invoke overloads. The value the connector returns is handed
 * back unchanged as the wrapper's result.
 */
using System;
using Dorsavo.Utils;
using Dorsavo.DataSource;
using Dorsavo.DataEntity;

namespace Dorsavo.AppService
{
    internal static class ClientLibraryServices
    {
        /// <summary>
        /// Assigned once when the class is first used; every Invoke call goes through this same
        /// instance.
        /// </summary>
        private static ConnectorBase _connector;     //连接对象

        /// <summary>
        /// If GetConnector throws here, the type initializer fails and every later use of this
        /// class throws TypeInitializationException.
        /// </summary>
        static ClientLibraryServices()
        {
            _connector = ConnectorBase.GetConnector();
        }

        /// <summary>
        /// The first connector argument is always an empty string and the service name is fixed, so
        /// callers supply only the method name, types and values. Any return value is discarded.
        /// </summary>
        public static void Invoke(string methodName, string[] argumentTypes, object[] arguments)
        {
            _connector.Invoke(string.Empty, "ClientLibraryServices", methodName, argumentTypes, arguments);
        }

        /// <summary>
        /// T is the type the caller expects the connector to return for this remote method.
        /// </summary>
        public static T Invoke<T>(string methodName, string[] argumentTypes, object[] arguments)
        {
            return _connector.Invoke<T>(string.Empty, "ClientLibraryServices", methodName, argumentTypes, arguments);
        }

        /// <summary>
        /// Type names and values must line up position by position: four names for four values
        /// here. typeof(byte[]).FullName yields "System.Byte[]".
        /// </summary>
        public static int DataGridPrinter_WriteToDatabase(string gridId, string userId, bool isDefault, byte[] value)
        {
            return Invoke<int>("DataGridPrinter_WriteToDatabase",
                new string[] { "System.String", "System.String", "System.Boolean", typeof(byte[]).FullName },
                new object[] { gridId, userId, isDefault, value });
        }

        public static byte[] DataGridPrinter_ReadFromDatabase(string gridId, string userId, bool isDefault)
        {
            return Invoke<byte[]>("DataGridPrinter_ReadFromDatabase",
                new string[] { "System.String", "System.String", "System.Boolean" },
                new object[] { gridId, userId, isDefault });
        }

        public static byte[] LayoutHelperBase_LoadFromDB(string layoutId, string userId, bool isDefault)
        {
            return Invoke<byte[]>("LayoutHelperBase_LoadFromDB",
                new string[] { "System.String", "System.String", "System.Boolean" },
                new object[] { layoutId, userId, isDefault });
        }

        public static bool LayoutHelperBase_SaveToDB(string layoutId, string userId, bool isDefault, byte[] value, string layoutDesc)
        {
            return Invoke<bool>("LayoutHelperBase_SaveToDB",
                new string[] { "System.String", "System.String", "System.Boolean", typeof(byte[]).FullName, "System.String" },
                new object[] { layoutId, userId, isDefault, value, layoutDesc });
        }

        /// <summary>
        /// Only the page number is sent, described as "System.Int32".
        /// </summary>
        public static TelleraDataSet ModuleContainer_RefreshModule(int pageNum)
        {
            return Invoke<TelleraDataSet>("ModuleContainer_RefreshModule",
                new string[] { "System.Int32" },
                new object[] { pageNum });
        }

        public static bool CanDelete_CategoryCode(int typeId, string entCode, int categoryId)
        {
            return Invoke<bool>("CanDelete_CategoryCode",
                new string[] { "System.Int32", "System.String", "System.Int32" },
                new object[] { typeId, entCode, categoryId });
        }

        public static TelleraDataTable QueryStatementDictTable(string entCode, int busiId, int nodeId, string defItem)
        {
            return Invoke<TelleraDataTable>("QueryStatementDictTable",
                new string[] { "System.String", "System.Int32", "System.Int32", "System.String" },
                new object[] { entCode, busiId, nodeId, defItem });
        }

        /// <summary>
        /// Returns a long, which is the same type that EditStatementDictItem and
        /// DeleteStatementDictItem take as dictId.
        /// </summary>
        public static long AddStatementDictItem(string entCode, int busiId, int nodeId, string content)
        {
            return Invoke<long>("AddStatementDictItem",
                new string[] { "System.String", "System.Int32", "System.Int32", "System.String" },
                new object[] { entCode, busiId, nodeId, content });
        }

        /// <summary>
        /// Sends an Int64 and a String and returns nothing to the caller.
        /// </summary>
        public static void EditStatementDictItem(long dictId, string content)
        {
            Invoke("EditStatementDictItem",
                new string[] { "System.Int64", "System.String" },
                new object[] { dictId, content });
        }

        public static void DeleteStatementDictItem(long dictId)
        {
            Invoke("DeleteStatementDictItem",
                new string[] { "System.Int64" },
                new object[] { dictId });
        }

        public static TelleraDataTable QueryInstRowForView(string instId)
        {
            return Invoke<TelleraDataTable>("QueryInstRowForView",
                new string[] { "System.String" },
                new object[] { instId });
        }

    }
}
