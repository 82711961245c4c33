/*
 * Maps each supported DatabaseType to the SQL text it needs: a prefix for parameter names and the
 * pair of characters that quote an identifier. GetDbName builds on the two quoting methods. Each
 * method throws a TelleraException for any type other than SqlServer, Oracle or MySql.
 */
namespace Dorsavo.DataSource
{
    /// <summary>
    /// 数据库类型转换器
    /// </summary>
    public static class DatabaseTypeConvert
    {
        /// <summary>
        /// 获取参数前缀
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string ParamPrefix(this DatabaseType type)
        {
            switch(type)
            {
                case DatabaseType.SqlServer:
                    return "@";
                case DatabaseType.Oracle:
                    // Oracle and MySql both map to an empty prefix, so a parameter name is used
                    // unchanged for them.
                    return "";
                case DatabaseType.MySql:
                    return "";
                default:
                    throw new TelleraException("不支持的数据库类型！");
            }
        }

        public static string EscapePrefix(this DatabaseType type)
        {
            switch (type)
            {
                case DatabaseType.SqlServer:
                    return "[";
                case DatabaseType.Oracle:
                    return "\"";
                case DatabaseType.MySql:
                    return "`";
                default:
                    throw new TelleraException("不支持的数据库类型！");
            }
        }

        public static string EscapeSuffix(this DatabaseType type)
        {
            switch (type)
            {
                case DatabaseType.SqlServer:
                    return "]";
                case DatabaseType.Oracle:
                    return "\"";
                case DatabaseType.MySql:
                    return "`";
                default:
                    throw new TelleraException("不支持的数据库类型！");
            }
        }

        /// <summary>
        /// 根据数据库类型获取模式名称、表名、视图名、存储过程名、函数名
        /// </summary>
        /// <param name="dbName"></param>
        /// <returns></returns>
        public static string GetDbName(this DatabaseType type, string dbName)
        {
            // The name is inserted as given between the two quote characters. For example, Orders
            // becomes [Orders] for SqlServer, `Orders` for MySql, and "Orders" for Oracle.
            return string.Format("{0}{1}{2}", type.EscapePrefix(), dbName, type.EscapeSuffix());
        }
    }
}
