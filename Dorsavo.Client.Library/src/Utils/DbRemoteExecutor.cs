using System;
using System.Collections.Generic;
using System.Data;
using Dorsavo.AppService;
using Dorsavo.DataEntity;

namespace Dorsavo.DataSource
{
    /// <summary>
    /// 远程数据库执行对象：SQL 语句或存储过程连同参数交给应用服务器执行，取回数据集和输出参数
    /// </summary>
    public class DbRemoteExecutor : DbExecutorBase
    {
        private static ConnectorBase _connector = ConnectorBase.GetConnector();

        /// <summary>
        /// 连接号默认为 1(主数据库)
        /// </summary>
        public DbRemoteExecutor(int connNo = 1) : base(connNo) { }

        /// <summary>
        /// 执行；成功返回 0，失败返回错误号并记下 LastException
        /// </summary>
        public override int Execute(ref TelleraDataSet dataSet)
        {
            ResetResult(false, null);
            try
            {
                // Reply layout: result code, data set, output parameters.
                List<object> result = _connector.Invoke<List<object>>(string.Empty, "DbRemoteExecutor", "Execute",
                    new string[] { typeof(int).FullName, typeof(bool).FullName, typeof(int).FullName, typeof(int).FullName,
                        typeof(int).FullName, typeof(string).FullName, typeof(int).FullName, typeof(List<EDbParameter>).FullName },
                    new object[] { ConnNo, StartTrans, (int)IsolationLevel, (int)BusinessType,
                        (int)RunType, SqlText, CommandTimeout, new List<EDbParameter>(InParams) });

                TelleraDataSet resultSet = result != null && result.Count > 1 ? result[1] as TelleraDataSet : null;
                if (resultSet == null) resultSet = new TelleraDataSet();
                if (dataSet != null && dataSet.Count > 0)
                {
                    // Tables handed in are filled in order, so Execute(ref TelleraDataTable) gets its rows.
                    for (int i = 0; i < dataSet.Count && i < resultSet.Count; i++)
                        dataSet[i].Merge(resultSet[i]);
                }
                else
                {
                    dataSet = resultSet;
                }
                DataSet = dataSet;

                if (result != null && result.Count > 2 && result[2] is List<EDbParameter>)
                {
                    foreach (EDbParameter parameter in (List<EDbParameter>)result[2])
                        OutParams.Add(parameter);
                }
                LastResult = result != null && result.Count > 0 ? Convert.ToInt32(result[0]) : 0;
                return 0;
            }
            catch (Exception ex)
            {
                ResetResult(true, ex);
                return LastErrorNo;
            }
        }

        /// <summary>
        /// 执行 SQL 语句，返回第一行第一列的值；出错时抛出异常
        /// </summary>
        public static object ExecuteScalar(string sqlText, EDbParameter[] parameters)
        {
            using (DbRemoteExecutor executor = new DbRemoteExecutor())
            {
                executor.BusinessType = BusinessType.SqlText;
                executor.SqlText = sqlText;
                foreach (EDbParameter parameter in parameters)
                    executor.InParams.Add(parameter);
                if (executor.Execute() != 0)
                    throw executor.LastException;
                return executor.DataScalar;
            }
        }

        /// <summary>
        /// 执行 SQL 语句，返回查询结果表；出错时抛出异常
        /// </summary>
        public static DataTable QueryDataTable(string sqlText)
        {
            using (DbRemoteExecutor executor = new DbRemoteExecutor())
            {
                executor.BusinessType = BusinessType.SqlText;
                executor.SqlText = sqlText;
                if (executor.Execute() != 0)
                    throw executor.LastException;
                return executor.DataTable;
            }
        }
    }
}
