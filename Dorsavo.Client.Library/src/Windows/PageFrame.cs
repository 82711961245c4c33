/*
 * Manages one window's wait overlay, permission prompt, change tracking and saving. WindowBase
 * builds it in OnApplyTemplate, hands it the template's wait container and scale transform, and
 * forwards its own members here. Wait prompts are counted. Each ShowWaitPrompt adds one, each
 * CloseWaitPrompt removes one, and the busy state clears only when the count is back at zero.
 * Synchronous work runs on the UI thread from a short timer. ShowWaitPromptAsync runs work on a
 * pool thread and posts the result back through SynContext. Change tracking combines a manual flag
 * with the row state of DataEntities and the status of DataTables, both created lazily.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Dorsavo.AppService;
using Dorsavo.Controls;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;

namespace Dorsavo.Windows
{
    /// <summary>
    /// 子窗口类的内部管理类，负责界面创建时的基本处理以及相应的事务处理
    /// </summary>
    public class PageFrame
    {
        /// <summary>
        /// Default wait text, used whenever the prompt text passed in is null, empty or only
        /// whitespace.
        /// </summary>
        internal static readonly string BusyPromptText = "处理中请等待...";
        /// <summary>
        /// Read by WindowBase.InternalSet to fill an empty window title at load time.
        /// </summary>
        internal static readonly string SDefaultPageTitle = "未定标题";
        /// <summary>
        /// Format string for the close confirmation; {0} receives the window Title in
        /// WindowBase.IsCanClose.
        /// </summary>
        internal static readonly string CloseModifiedPrompt = "【{0}】 数据已更改，\r\n按 【是】 放弃改变并关闭，按 【否】 不关闭界面。";
        /// <summary>
        /// Fallback text for ShowRightPrompt when the caller passes null or an empty string.
        /// </summary>
        private static readonly string SRightMessage = "您没有本界面的操作权限！";

        /// <summary>
        /// Makes the permission check in ReviewRight run at most once per frame; later calls return
        /// at once, even with a different menuId.
        /// </summary>
        private bool _isReviewed;       //是否已经检查了权限
        /// <summary>
        /// Nesting depth of open wait prompts, never below zero. Two ShowWaitPrompt calls followed
        /// by one CloseWaitPrompt leave it at 1, so the overlay stays.
        /// </summary>
        private int _showWaitCount;     //显示等待提示的次数
        /// <summary>
        /// Created lazily in the first delayed tick and shared by nested prompts. It is nulled when
        /// the count returns to zero, so the next prompt builds a fresh timer.
        /// </summary>
        private DispatcherTimer _timeCounter;       //UI线程调用产生的秒计数
        /// <summary>
        /// Text of the most recent prompt; the per-second tick appends the elapsed seconds to it,
        /// so with nesting the last caller's text wins.
        /// </summary>
        private string _promptString;               //等待提示的上次字符串
        /// <summary>
        /// Seconds shown beside the prompt; reset to 0 only when the overlay is fully closed.
        /// </summary>
        private int _promptSeconds;                 //等待提示产生的秒数

        /// <summary>
        /// When false, ShowWaitPrompt neither shows the overlay nor changes the count; it just runs
        /// the callback synchronously.
        /// </summary>
        internal bool IsShowWait { get; set; } = true;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="parentPage">父窗口（当前的界面主体）</param>
        /// <param name="contentRoot">等待处理的容器</param>
        /// <param name="contentScaler">缩放处理对象</param>
        internal PageFrame(IPageBaseIntf parentPage, WpfWaitHelper contentRoot, ScaleTransform contentScaler)
        {
            // ContentRoot is dereferenced by every prompt, permission and dialog path in this
            // class, so it must hold the template's wait container.
            ParentPage = parentPage;
            ContentRoot = contentRoot;
            ContentScaler = contentScaler;
        }

        /// <summary>
        /// 异步线程特殊处理的静态变量
        /// </summary>
        public static SynchronizationContext SynContext { get; private set; } = SynchronizationContext.Current;

        #region 基础属性定义
        /// <summary>
        /// 界面函数的父窗口
        /// </summary>
        public IPageBaseIntf ParentPage { get; private set; }

        /// <summary>
        /// BUSI等待控件的容器
        /// </summary>
        internal WpfWaitHelper ContentRoot { get; private set; }

        /// <summary>
        /// 缩放容器
        /// </summary>
        internal ScaleTransform ContentScaler { get; private set; }
        #endregion

        /// <summary>
        /// 显示没有权限的提示
        /// </summary>
        /// <param name="rightMessage">显示的文字提示</param>
        public void ShowRightPrompt(string rightMessage)
        {
            // The page's current content is dropped, so once the prompt is shown the page's own
            // controls are gone for good.
            ContentRoot.Content = null;
            TextBlock promptLabel = new TextBlock();
            // Only null or empty falls back to the default text; a whitespace-only message is
            // shown as given.
            if (String.IsNullOrEmpty(rightMessage))
            {
                rightMessage = SRightMessage;
            }
            promptLabel.Text = rightMessage;
            promptLabel.FontSize = 20;
            promptLabel.Foreground = new SolidColorBrush(Colors.Red);
            promptLabel.HorizontalAlignment = HorizontalAlignment.Center;
            promptLabel.VerticalAlignment = VerticalAlignment.Center;
            ContentRoot.Content = promptLabel;
        }

        /// <summary>
        /// 复核权限，如果没有权限则在当前界面提示
        /// </summary>
        /// <param name="menuId">权限编号</param>
        public void ReviewRight(int menuId)
        {
            ReviewRight(menuId, null);
        }

        /// <summary>
        /// 复核权限，如果没有权限则在当前界面提示
        /// </summary>
        /// <param name="menuId">权限编号</param>
        /// <param name="rightMessage">没有权限时候的提示信息</param>
        public void ReviewRight(int menuId, string rightMessage)
        {
            if (_isReviewed)
            {
                return;
            }
            // The flag is set before the check, so a page that does have the right is also never
            // checked again.
            _isReviewed = true;
            // Only a failed check changes the UI, replacing the whole content with the red prompt.
            if (!GlobalService.HasMenuRight(menuId))
            {
                ShowRightPrompt(rightMessage);
            }
        }

        /// <summary>
        /// 显示等待提示（见外部接口文档）
        /// </summary>
        /// <param name="promptText">等待提示文字</param>
        public void ShowWaitPrompt(string promptText = "")
        {
            // Without a callback nothing closes the overlay automatically; the caller must pair
            // this with one CloseWaitPrompt.
            ShowWaitPrompt(promptText, null);
        }

        /// <summary>
        /// 显示等待提示（见外部接口文档）
        /// </summary>
        /// <param name="promptText">等待提示文字</param>
        /// <param name="callback">当控件真正显示等待提示后执行的相应内容</param>
        /// <param name="errorCallback">执行callBack出现异常时执行的处理内容，如果为空则用对话消息提示异常</param>
        public void ShowWaitPrompt(string promptText, Action callback, Action<Exception> errorCallback = null)
        {
            if (IsShowWait)
            {
                // The count rises before anything is shown. A callback path is closed again by
                // ExecuteCallback; otherwise the caller must close it.
                _showWaitCount++;
                if (String.IsNullOrWhiteSpace(promptText))
                {
                    promptText = BusyPromptText;
                }
                // Sets the overlay text and remembers it as the base text for the seconds counter.
                ContentRoot.BusyContent = _promptString = promptText;
                ContentRoot.Cursor = Cursors.Wait;
                ContentRoot.IsBusy = true;
                // Forces a layout pass now so the busy overlay is measured before the delay
                // starts.
                ContentRoot.UpdateLayout();
                // The 200 ms delay lets the dispatcher render the overlay before the callback runs
                // on the same UI thread. The callback then runs from this timer's tick, not inside
                // ShowWaitPrompt.
                DispatcherTimer delayTime = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(200) };
                delayTime.Tick += (o, e) =>
                {
                    ((DispatcherTimer)o).Stop();
                    // Only the first of several nested prompts creates the seconds timer; later
                    // ones reuse it.
                    if (_timeCounter == null)
                    {
                        _timeCounter = new DispatcherTimer();
                        _timeCounter.Interval = TimeSpan.FromSeconds(1);
                        _timeCounter.Tick += (oo, ee) =>
                        {
                            // Each second the text is rebuilt from the base text, e.g. after three
                            // ticks it reads the prompt followed by "(3秒)".
                            _promptSeconds++;
                            ContentRoot.BusyContent = String.Format("{0}({1}秒)", _promptString, _promptSeconds);
                            ContentRoot.UpdateLayout();
                        };
                    }
                    // The seconds timer starts only if it isn't already running and a prompt is
                    // still open.
                    if (!_timeCounter.IsEnabled && _showWaitCount > 0)
                    {
                        _timeCounter.Start();
                    }
                    // The callback runs synchronously on the UI thread, so the seconds timer
                    // cannot tick while it blocks. Its count appears only for time spent outside
                    // the callback.
                    ExecuteCallback(callback, errorCallback);     //执行自身UI线程的回调函数
                };
                delayTime.Start();
            }
            else
            {
                // With IsShowWait off the callback runs before this method returns, not after a
                // delay.
                ExecuteCallback(callback, errorCallback);     //执行自身UI线程的回调函数
            }
        }

        /// <summary>
        /// 执行Callback函数
        /// </summary>
        /// <param name="callback">回调函数</param>
        /// <param name="errorCallback">错误回调函数</param>
        private void ExecuteCallback(Action callback, Action<Exception> errorCallback = null)
        {
            try
            {
                callback?.Invoke();
            }
            catch (Exception ex)
            {
                // Exceptions from the callback are not rethrown. They go to errorCallback if
                // given, otherwise to a warning dialog on ContentRoot.
                if (errorCallback != null)
                {
                    errorCallback(ex);     //执行自身UI线程的回调函数
                }
                else
                {
                    WpfCtrlUtils.ShowWarning(ContentRoot, ex.Message);      //没有异常回调,则抛出对话异常
                }
            }
            finally
            {
                // Closing only when a callback existed pairs this close with the increment in
                // ShowWaitPrompt. A prompt opened without a callback stays open for the caller to
                // close.
                if (callback != null)    //如果没有内容委托则不结束提示窗口
                {
                    CloseWaitPrompt();       //无论成功失败都要关闭
                }
            }
        }

        /// <summary>
        /// 异步线程的等待处理执行（见接口文档）
        /// </summary>
        /// <param name="promptText">等待提示文字</param>
        /// <param name="workCallback">处理线程</param>
        /// <param name="completedCallback">处理完成后的回调函数</param>
        /// <param name="errorCallback">处理线程异常时回调函数</param>
        public void ShowWaitPromptAsync(
            string promptText, Action<DoWorkEventArgs> workCallback,
            Action<RunWorkerCompletedEventArgs> completedCallback = null, Action<Exception> errorCallback = null)
        {
            // The prompt is opened without a callback, so the count rises by one and the close
            // posted back after the work balances it.
            if (IsShowWait)
            {
                ShowWaitPrompt(promptText);
            }
            // Work runs on a pool thread, so workCallback must not touch WPF elements, which
            // belong to the UI thread; it returns data through the args.
            ThreadPool.QueueUserWorkItem(new WaitCallback(
                (object state) =>
                {
                    // The work item is queued with null state, so Argument is null; workCallback
                    // reports back only through Result and Cancel.
                    DoWorkEventArgs workArgs = new DoWorkEventArgs(state);
                    try
                    {
                        //执行后台处理，处理完成后传导到UI线程进行回调
                        workCallback?.Invoke(workArgs);
                        // Result and Cancel are copied into completed args with a null Error.
                        // completedCallback runs only on this success path.
                        RunWorkerCompletedEventArgs args0 = new RunWorkerCompletedEventArgs(workArgs.Result, null, workArgs.Cancel);
                        // Post is asynchronous; the pool thread returns at once, and the
                        // completion runs later on the context captured in SynContext.
                        SynContext.Post(new SendOrPostCallback(
                            (object state2) =>
                            {
                                // The overlay closes before completedCallback runs, so it is gone
                                // even if that callback throws.
                                CloseWaitPrompt();    //无论成功失败都要关闭
                                try
                                {
                                    RunWorkerCompletedEventArgs args = (RunWorkerCompletedEventArgs)state2;
                                    // An exception thrown here is routed to errorCallback, or
                                    // shown as a warning, like a failure of the work itself.
                                    completedCallback?.Invoke(args);
                                }
                                catch (Exception ex)
                                {
                                    if (errorCallback != null)
                                    {
                                        errorCallback(ex);
                                    }
                                    else
                                    {
                                        WpfCtrlUtils.ShowWarning(ContentRoot, ex.Message);      //没有异常回调,则抛出对话异常
                                    }
                                }
                            }), args0);
                    }
                    catch (Exception ex)
                    {
                        // A failed work item still posts to the UI thread. The exception travels
                        // in Error, and completedCallback is skipped on this path.
                        RunWorkerCompletedEventArgs args0 = new RunWorkerCompletedEventArgs(workArgs.Result, ex, workArgs.Cancel);
                        SynContext.Post(new SendOrPostCallback(
                            (object state2) =>
                            {
                                CloseWaitPrompt();    //无论成功失败都要关闭
                                RunWorkerCompletedEventArgs args = (RunWorkerCompletedEventArgs)state2;
                                if (errorCallback != null)
                                {
                                    errorCallback(args.Error);
                                }
                                else
                                {
                                    WpfCtrlUtils.ShowWarning(ContentRoot, args.Error.Message);      //没有异常回调,则抛出对话异常
                                }
                            }), args0);
                    }
                }), null);                
        }

        /// <summary>
        /// 关闭等待提示
        /// </summary>
        public void CloseWaitPrompt()
        {
            // The decrement is floored at zero, so extra closes cannot make the count negative.
            try
            {
                if (_showWaitCount > 0)
                {
                    _showWaitCount--;
                }
                // While outer prompts are still open, the return skips both the timer teardown and
                // the busy reset below.
                if (_showWaitCount > 0)
                {
                    return;
                }
                if (_timeCounter != null)
                {
                    if (_timeCounter.IsEnabled)
                    {
                        _timeCounter.Stop();
                    }
                    _promptSeconds = 0;
                }
                // Dropping the timer lets the next prompt create a fresh one with its seconds
                // starting from zero.
                _timeCounter = null;
            }
            catch
            {
                //这里出现的异常一般是由于没有控制好异步线程的时间产生的非关键异常，实际使用无影响
            }
            // Reached only when no prompt remains open, because the early return exits the method
            // before this point.
            ContentRoot.Cursor = Cursors.Arrow;
            ContentRoot.IsBusy = false;
        }

        #region 处理数据变化与更新
        /// <summary>
        /// Manual flag that callers set through IsDataModified; it is combined with, not replaced
        /// by, the row state checks.
        /// </summary>
        private bool _isDataModified;

        /// <summary>
        /// 获取是否数据已经被改动
        /// </summary>
        public bool IsDataModified
        {
            get
            {
                // Reads the backing fields directly, so it never creates the lazy collections; the
                // first modified entity returns true at once.
                if (_dataEntities != null && _dataEntities.Count > 0)
                {
                    foreach (var entity in _dataEntities)
                    {
                        // Bit test on the row state, so only the Modified flag counts here; rows
                        // in other states fall through to the checks below.
                        if ((entity.RowState & System.Data.DataRowState.Modified) == System.Data.DataRowState.Modified)
                        {
                            return true;
                        }
                    }
                }
                if (_dataTables != null && _dataTables.Count > 0)
                {
                    foreach (var item in _dataTables)
                    {
                        if (item.DataStatus == DataStatus.Changed)
                        {
                            return true;
                        }
                    }
                }
                return _isDataModified;
            }
            // Setting false clears only the manual flag; modified entities or changed tables still
            // make the getter return true.
            set
            {
                _isDataModified = value;
            }
        }

        /// <summary>
        /// 设置数据状态
        /// </summary>
        /// <param name="isAcceptChange">数据是否更新到原始状态</param>
        private void SetDataChangeFlag(bool isAcceptChange)
        {
            // Accept makes current values the new original state; reject restores originals. Each
            // entity is handled individually, the data set as a whole.
            if (_dataEntities != null && _dataEntities.Count > 0)
            {
                foreach (var entity in _dataEntities)
                {
                    if (isAcceptChange)
                    {
                        entity.AcceptChanges();
                    }
                    else
                    {
                        entity.RejectChanges();
                    }
                }
            }
            if (_dataTables != null && _dataTables.Count > 0)
            {
                if (isAcceptChange)
                {
                    _dataTables.AcceptChanges();
                }
                else
                {
                    _dataTables.RejectChanges();
                }
            }
        }

        /// <summary>
        /// Both stay null until DataEntities or DataTables is read, and every reader in this class
        /// checks for null first.
        /// </summary>
        private List<DynamicData> _dataEntities;
        private TelleraDataSet _dataTables;

        /// <summary>
        /// 获取对象的数据处理集合
        /// </summary>
        public List<DynamicData> DataEntities
        {
            get
            {
                //数据集是惰性初始化
                if (_dataEntities == null)
                {
                    _dataEntities = new List<DynamicData>();
                }
                return _dataEntities;
            }
        }

        /// <summary>
        /// 获取对象的数据集合
        /// </summary>
        public TelleraDataSet DataTables
        {
            get
            {
                //数据集是惰性初始化
                if (_dataTables == null)
                {
                    _dataTables = new TelleraDataSet();
                }
                return _dataTables;
            }
        }

        /// <summary>
        /// 将数组从改变的状态更新成原始状态
        /// </summary>
        public void DataRejectChanges()
        {
            // Only entity and table state is rolled back; the manual _isDataModified flag keeps
            // its value.
            SetDataChangeFlag(false);
        }

        /// <summary>
        /// 保存数据，将当前数据的修改内容传导到数据库
        /// </summary>
        /// <param name="connNo">数据连接的编号</param>
        /// <param name="beforeSql">保存数据前需要执行的SQL语句</param>
        /// <param name="afterSql">数据保存后需要执行的SQL语句（执行顺序是先保存动态对象，接着保存表数据，最后执行本SQL）</param>
        /// <param name="sqlParameters">执行SQL语句的参数，适用于beforeSql和afterSql两种</param>
        /// <returns>是否存储成功</returns>
        public bool DataSaves(int connNo = 0, string beforeSql = "", string afterSql = "", List<EDbParameter> sqlParameters = null)
        {
            // Every table's constraints are checked before anything is written; the first failing
            // table stops the save.
            if (_dataTables != null)
            {
                foreach (var table in _dataTables)
                {
                    string error = String.Empty;
                    if (!table.CheckConstrain(true, ref error))
                    {
                        //此处的判断就是当保存处于后台线程时，出现数据异常需要中断处理，而在主线程中的保存则给出提示让用户自行处理
                        if (Thread.CurrentThread.ManagedThreadId == WindowBase.MainThread.ManagedThreadId)
                        {
                            WpfCtrlUtils.ShowError(ContentRoot, error);
                        }
                        else
                        {
                            throw new TelleraException(error);
                        }
                        return false;
                    }
                }
            }
            // The possibly null lazy fields are passed as they are. If this call throws, the flags
            // below are not reset and the data keeps reporting modified.
            DataService.DataSaves(connNo, true, _dataEntities, _dataTables, beforeSql, afterSql, sqlParameters);
            _isDataModified = false;
            // Accepting changes after a successful write makes IsDataModified read false until the
            // next edit.
            SetDataChangeFlag(true);
            return true;
        }

        /// <summary>
        /// 保存数据，将当前数据的修改内容传导到数据库
        /// </summary>
        /// <param name="connNo">数据连接的编号</param>
        /// <param name="beforeSql">保存数据前需要执行的SQL语句</param>
        /// <param name="afterSql">数据保存后需要执行的SQL语句（执行顺序是先保存动态对象，接着保存表数据，最后执行本SQL）</param>
        /// <param name="sqlParameters">执行SQL语句的参数，适用于beforeSql和afterSql两种</param>
        public void DataSaveWithWait(int connNo = 0, string beforeSql = "", string afterSql = "", List<EDbParameter> sqlParameters = null)
        {
            // Runs the save on the UI thread after the overlay delay. The bool from DataSaves is
            // discarded, and a thrown exception appears as a warning titled "数据保存失败".
            ShowWaitPrompt("数据保存中...", () =>
            {
                DataSaves(connNo, beforeSql, afterSql, sqlParameters);
            }, (Exception ex) =>
            {
                WpfCtrlUtils.ShowWarning(ContentRoot, ex.Message, "数据保存失败");
            });
        }
        #endregion
    }
}
