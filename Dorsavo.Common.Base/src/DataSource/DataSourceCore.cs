using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using Dorsavo;

namespace Dorsavo.DataSource
{
    #region IDbExecutorBase接口声明

    /// <summary>
    /// 描述数据库执行器的接口
    /// </summary>
    public interface IDbExecutorBase : IDisposable
    {
        /// <summary>
        /// 最后一次查询的结果，1为成功，-1为失败
        /// </summary>
        int LastResult { get; }

        /// <summary>
        /// 最后一次执行SQL的出错代码
        /// </summary>
        int LastErrorNo { get; }

        /// <summary>
        /// 最后一次执行SQL的出错信息
        /// </summary>
        string LastErrorMsg { get; }

        /// <summary>
        /// 最后一次捕获的异常
        /// </summary>
        Exception LastException { get; }

        /// <summary>
        /// 返回结果集
        /// </summary>
        DataEntity.TelleraDataSet DataSet { get; }

        /// <summary>
        /// 返回结果表格
        /// </summary>
        DataEntity.TelleraDataTable DataTable { get; }

        /// <summary>
        /// 返回结果集，最常用的是用来读取SQL查询是的“SELECT COUNT(1) From ...”或者“SELECT Max(Col) From ...”，更通常的情况是
        /// 你可以用这个DataScalar返回任何数据对象类型
        /// </summary>
        object DataScalar { get; }

        /// <summary>
        /// 返回传出参数，并不是所有的驱动方式都支持，尤其是在oracle上，针对oracle数据库，请开发人员使用RefCursor类型的参数传出数据（从oracle的包获取的返回数据）
        /// </summary>
        EDbParamCollection OutParams { get; }

        /// <summary>
        /// 日志记录类型
        /// </summary>
        LogRecordType LogRecordType { get; set; }

        /// <summary>
        /// 连接编号，这个编号不安全，不要随便依赖这个，请不要使用
        /// </summary>
        int ConnNo { get; }

        /// <summary>
        /// 启动事务
        /// </summary>
        bool StartTrans { get; set; }

        /// <summary>
        /// 启动事务时的隔离级别
        /// </summary>
        IsolationLevel IsolationLevel { get; set; }

        /// <summary>
        /// 业务类型
        /// </summary>
        BusinessType BusinessType { get; set; }

        /// <summary>
        /// 运行类型
        /// </summary>
        RunType RunType { get; set; }

        /// <summary>
        /// 执行的SQL语句或存储过程名称
        /// </summary>
        string SqlText { get; set; }

        /// <summary>
        /// 超时时间
        /// </summary>
        int CommandTimeout { get; set; }

        /// <summary>
        /// 输入参数
        /// </summary>
        EDbParamCollection InParams { get; }

        /// <summary>
        /// 用于保存自定义的数据的接收容器
        /// </summary>
        object Tag { get; set; }

        /// <summary>
        /// 执行指定代码，执行非查询类的SQL语句
        /// </summary>
        /// <returns>executes the query, and returns the number of rows affected</returns>
        int Execute();
        /// <summary>
        /// 执行指定代码，将执行查询类的SQL语句的结果返回到参数dataTable中
        /// </summary>
        /// <param name="dataTable">用于返回所有结果的dataTable</param>
        /// <returns>executes the query, and returns the number of rows affected</returns>
        int Execute(ref DataEntity.TelleraDataTable dataTable);

        /// <summary>
        /// 执行指定代码，将执行查询类的SQL语句的结果全部返回到参数Result（返回的集合中包含所有的结果集）
        /// </summary>
        /// <param name="dataSet">用于返回所有结果的dataset</param>
        /// <returns>executes the query, and returns the number of rows affected</returns>
        int Execute(ref DataEntity.TelleraDataSet dataSet);
    }

    /// <summary>
    /// 描述可以启用事务数据库执行器的接口
    /// </summary>
    public interface IDbTransExecutor : IDbExecutorBase, IDisposable
    {
        /// <summary>
        /// 提交事务
        /// </summary>
        void Commit();
        /// <summary>
        /// 取消事务
        /// </summary>
        void Rollback();

    }

    #endregion

    #region DataBaseType数据库类型
    /// <summary>
    /// 数据库类型
    /// </summary>
    public enum DatabaseType
    {
        /// <summary>
        /// SQL Server数据库(Microsoft SQL Server)
        /// </summary>
        SqlServer = 0,
        /// <summary>
        /// Oracle数据库
        /// </summary>
        Oracle = 1,
        /// <summary>
        /// MySql数据库
        /// </summary>
        MySql = 2,
    }
    #endregion

    #region 参数方向枚举
    /// <summary>
    /// 参数方向枚举
    /// </summary>
    public enum ParamDir 
    {
        /// <summary>
        /// 存储过程返回值
        /// </summary>
        Return = 0,
        /// <summary>
        /// 输入参数
        /// </summary>
        Input = 1,
        /// <summary>
        /// 输入输出参数
        /// </summary>
        InOut = 2,
        /// <summary>
        /// 输出参数
        /// </summary>
        Output = 3,

    }
    #endregion

    #region RunType枚举
    /// <summary>
    /// 查询类型
    /// </summary>
    public enum RunType
    {
        /// <summary>
        /// 返回查询结果
        /// </summary>
        Query = 0,
        /// <summary>
        /// 只执行操作
        /// </summary>
        Execute = 1,

    }
    #endregion

    #region 日志记录类型
    /// <summary>
    /// 日志记录类型
    /// </summary>
    public enum LogRecordType
    {
        /// <summary>
        /// 使用默认的记录状态,当没有配置Log等级为None或者没有记录SQL命令时默认用:False,反之:True;
        /// </summary>
        Default = 0,

        /// <summary>
        /// 强制不记录
        /// </summary>
        NoRecord = 1,
        /// <summary>
        /// 强制记录
        /// </summary>
        NeedRecord = 2,
    }
    #endregion
    #region 业务类型

    /// <summary>
    /// 指示使用的数据库对象类型
    /// </summary>
    public enum BusinessType {
        /// <summary>
        /// 使用数据库的存储过程
        /// </summary>
        SqlProc = 0,
        /// <summary>
        /// 使用数据库的SQL语句
        /// </summary>
        SqlText = 1
    }
    #endregion
}
