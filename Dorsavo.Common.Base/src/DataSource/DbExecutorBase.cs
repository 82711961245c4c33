/*
 * Base class for a database executor, holding the connection settings, the command settings with
 * input parameters, and the results of the last run. Derived classes implement Execute(ref
 * TelleraDataSet), and the other Execute overloads and ExecuteAsync all lead into it. Each setter
 * raises IsConnectionChanged or IsPropertyChanged only when its stored value actually changes; the
 * flags start true and nothing here clears them. ResetResult either wipes the previous run's
 * results or records a failure, and in both cases it drops DataSet and empties OutParams.
 */
using System;
using System.Data;
using Dorsavo.DataEntity;
using System.ComponentModel;
using System.Data.Common;

namespace Dorsavo.DataSource
{
    /// <summary>
    /// 数据库访问对象基类
    /// </summary>
    public abstract class DbExecutorBase : IDbExecutorBase, IDisposable
    {
        #region Fields

        private Exception _lastException;
        private TelleraDataSet _dataSet;
        /// <summary>
        /// Created on first use by OutParams, and protected so derived executors can fill it.
        /// </summary>
        protected EDbParamCollection _outParams = null;

        private int _connNo;
        private bool _startTrans;
        private IsolationLevel _isolationLevel = IsolationLevel.ReadCommitted;

        private BusinessType _businessType;
        private RunType _runType;
        private string _sqlText;
        private int _commandTimeout;
        protected EDbParamCollection _inParams;

        #endregion

        /// <summary>
        /// 构造
        /// </summary>
        public DbExecutorBase(int connNo)
        {
            //初始化
            ResetResult(false, null);
            // Settings go through the property setters, which may raise the change flags; those
            // flags already start true.
            ConnNo = connNo;
            StartTrans = false;
            IsolationLevel = IsolationLevel.ReadCommitted;
            BusinessType = BusinessType.SqlProc;
            RunType = RunType.Query;
            CommandTimeout = 30;
        }

        protected bool IsConnectionChanged { get; set; } = true;
        protected internal bool IsPropertyChanged { get; set; } = true;
        protected internal bool IsValueChanged { get; set; } = true;

        /// <summary>
        /// Only the two parameter collections are emptied here; SuppressFinalize keeps a finalizer
        /// from running for this object.
        /// </summary>
        public virtual void Dispose()
        {
            if (_inParams != null)
                _inParams.Clear();
            if (_outParams != null)
                _outParams.Clear();
            GC.SuppressFinalize(this);
        }

        #region 执行结果

        public int LastResult { get; protected set; }

        public int LastErrorNo { get; protected set; }

        public string LastErrorMsg { get; protected set; }

        public Exception LastException
        {
            get
            {
                // When a failure was recorded as a number and message only, as ExecuteAsync does
                // or a derived class may, an exception is built from LastErrorMsg on first read
                // and cached from then on.
                if(_lastException == null && LastErrorNo != 0)
                {
                    _lastException = new TelleraException(LastErrorMsg);
                }
                return _lastException;
            }
            protected set 
            {
                _lastException = value;
            }
        }

        public TelleraDataSet DataSet
        {
            get { return _dataSet; }
            protected set { _dataSet = value; }
        }

        public TelleraDataTable DataTable
        {
            get
            {
                // The first table of the last result, or null when there is no result or it holds
                // no tables.
                if (_dataSet != null && _dataSet.Count > 0)
                {
                    return _dataSet[0];
                }
                return null;
            }
        }

        public object DataScalar
        {
            get
            {
                TelleraDataTable dt = DataTable;
                if (dt != null && dt.Rows.Count > 0)
                {
                    // The first column of the first row; it can be DBNull.Value, and it is null
                    // when there is no table or no rows.
                    return dt.Rows[0][0];
                }
                return null;
            }
        }

        public EDbParamCollection OutParams
        {
            get
            {
                if (_outParams == null)
                {
                    _outParams = new EDbParamCollection();
                }
                return _outParams;
            }
        }

        public LogRecordType LogRecordType { get; set; }

        /// <summary>
        /// 重置结果
        /// </summary>
        protected virtual void ResetResult(bool isException, Exception ex)
        {
            // On failure the message is taken from the outer exception. A DbConnException is
            // unwrapped once so that a provider DbException inside it can supply ErrorCode. When
            // no code is found the number is -1, so LastErrorNo reads nonzero after any recorded
            // failure; LastResult is left as it was.
            if (isException)
            {
                LastException = ex;
                LastErrorMsg = ex.Message;
                if (ex is DbConnException)
                    ex = ex.InnerException;
                if (ex is DbException)
                    LastErrorNo = ((DbException)ex).ErrorCode;
                if (LastErrorNo == 0) LastErrorNo = -1;
            }
            else
            {
                LastResult = 0;
                LastErrorNo = 0;
                LastErrorMsg = string.Empty;
                LastException = null;
            }
            if (DataSet != null)
            {
                DataSet = null;
            }
            if (_outParams != null)
            {
                _outParams.Clear();
            }
        }

        #endregion

        #region 参数属性

        /// <summary>
        /// 连接号
        /// </summary>
        public virtual int ConnNo
        {
            get { return _connNo; }
            set
            {
                // Negative numbers are stored as 0, and the flag is raised only if the stored
                // number changes: setting -3 when ConnNo is 0 leaves no change.
                if (value < 0) value = 0;
                if (_connNo != value)
                {
                    _connNo = value;
                    IsConnectionChanged = true;
                }
            }
        }

        /// <summary>
        /// 是否启用事务
        /// </summary>
        public bool StartTrans
        {
            get { return _startTrans; }
            set
            {
                if (_startTrans != value)
                {
                    _startTrans = value;
                    IsConnectionChanged = true;
                }
            }
        }

        /// <summary>
        /// 事务隔离级别
        /// </summary>
        public IsolationLevel IsolationLevel
        {
            get { return _isolationLevel; }
            set
            {
                if (_isolationLevel != value)
                {
                    _isolationLevel = value;
                    IsConnectionChanged = true;
                }
            }
        }

        public BusinessType BusinessType
        {
            get
            {
                return _businessType;
            }
            set
            {
                if (_businessType != value)
                {
                    _businessType = value;
                    IsPropertyChanged = true;
                }
            }
        }

        public RunType RunType
        {
            get
            {
                return _runType;
            }
            set
            {
                if (_runType != value)
                {
                    _runType = value;
                    IsPropertyChanged = true;
                }
            }
        }

        public string SqlText
        {
            get { return _sqlText; }
            set
            {
                if (_sqlText != value)
                {
                    _sqlText = value;
                    IsPropertyChanged = true;
                }
            }
        }

        public int CommandTimeout
        {
            get { return _commandTimeout; }
            set
            {
                if (_commandTimeout != value)
                {
                    // The comparison runs before the clamp, so setting -5 while the timeout is 0
                    // stores 0 yet still raises IsPropertyChanged.
                    if (value < 0) value = 0;
                    _commandTimeout = value;
                    IsPropertyChanged = true;
                }
            }
        }

        public EDbParamCollection InParams
        {
            get
            {
                if (_inParams == null)
                {
                    // The collection is given this executor as its owner when it is created.
                    _inParams = new EDbParamCollection(this);
                }
                return _inParams;
            }
        }

        public object Tag { get; set; }

        #endregion
        
        #region 调用方法

        /// <summary>
        /// Passes a null dataset reference; what comes back depends on the derived Execute.
        /// </summary>
        public int Execute()
        {
            TelleraDataSet dataSet = null;
            return Execute(ref dataSet);
        }

        /// <summary>
        /// 执行
        /// </summary>
        /// <param name="dataSet"></param>
        /// <returns></returns>
        public abstract int Execute(ref TelleraDataSet dataSet);

        /// <summary>
        /// Runs Execute on a BackgroundWorker and calls callback once it finishes, whether or not
        /// it failed; callback must not be null.
        /// </summary>
        public void ExecuteAsync(Action<IDbExecutorBase> callback)
        {
            //初始化
            BackgroundWorker worker = new BackgroundWorker();
            //cmd获取数据库数据
            worker.DoWork += (o, e) =>
            {
                // Runs on a thread-pool thread, and any exception thrown by Execute ends up in
                // e.Error of the completed event.
                var cmd = (DbExecutorBase)(e.Argument);
                cmd.Execute();
            };
            //执行后释放资源
            worker.RunWorkerCompleted += (o, e) =>
            {
                // BackgroundWorker raises this through the synchronization context captured at
                // RunWorkerAsync, so on a UI thread the callback runs on that UI thread.
                var worker1 = (BackgroundWorker)(o);
                worker1.Dispose();
                var cmd = this;
                if(e.Error != null)
                {
                    // An exception that escaped Execute is recorded as error number -1 with its
                    // message and the exception itself.
                    cmd.LastErrorNo = -1;
                    cmd.LastErrorMsg = e.Error.Message;
                    cmd.LastException = e.Error;
                }
                //执行完毕即返回,返回后在执行回调
                callback.Invoke(cmd);
            };
            //异步执行
            worker.RunWorkerAsync(this);
        }

        /// <summary>
        /// 执行
        /// </summary>
        /// <param name="dataTable"></param>
        /// <returns></returns>
        public int Execute(ref TelleraDataTable dataTable)
        {
            // The table is wrapped in a new dataset so that one Execute path serves both
            // overloads; when null is passed, a table named DataTable1 is created and handed back
            // through the ref.
            TelleraDataSet dataSet = new TelleraDataSet();
            if (dataTable == null)
            {
                dataTable = new TelleraDataTable("DataTable1");
            }
            dataSet.Add(dataTable);
            return Execute(ref dataSet);
        }

        #endregion
    }
}
