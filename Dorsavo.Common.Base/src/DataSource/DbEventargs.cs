/*
 * Event argument classes for database executor events, each level adding more context: the
 * connection, then the command, then the result dataset. LastResult, Handler and DataSet can be
 * set by handlers, and the internal constructors mean only this assembly creates these objects.
 */
using System;
using System.Data;
using System.Data.Common;

namespace Dorsavo.DataSource
{
    /// <summary>
    /// 数据库访问对象事件参数
    /// </summary>
    public abstract class DbEventArgs : EventArgs
    {
        internal DbEventArgs(DbConnection connection)
        {
            Connection = connection;
        }

        public DbConnection Connection { get; private set; }

        public int LastResult { get; set; }

        public bool Handler { get; set; }
    }

    public class DbExecuteEventArgs : DbEventArgs
    {
        internal DbExecuteEventArgs(DbConnection connection,DbCommand command) : base(connection)
        {
            Command = command;
        }

        public DbCommand Command { get; private set; }
    }

    public class DbQueryEventArgs : DbExecuteEventArgs
    {
        internal DbQueryEventArgs(DbConnection connection, DbCommand command, DataEntity.TelleraDataSet dataSet) : base(connection, command)
        {
            DataSet = dataSet;
        }

        public DataEntity.TelleraDataSet DataSet { get; set; }
    }
}
