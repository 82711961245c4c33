/*
 * Shows exceptions in one shared error window, which is created on first use and reused after
 * that. ShowWindow creates the window or restores it, then passes each exception to ShowException.
 * ShowException shows the innermost exception and queues a log entry on the thread pool. OnClosed
 * clears the shared reference, so the next error opens a new window. The buttons send the error by
 * mail, close the window, or shut down the application.
 */
using System;
using System.Threading;
using System.Windows;

using Dorsavo.Common;
using Dorsavo.Controls;
using Dorsavo.Client.Entry.Properties;
using Dorsavo.AppService;
using Dorsavo.Utils;

namespace Dorsavo.Client.Entry.Windows
{
    public partial class ErrorWindow: Window
    {
        //当前错误窗口。
        private static ErrorWindow _current;
        /// <summary>
        /// Serializes ShowWindow so that two callers at the same time cannot each create a window
        /// and overwrite _current.
        /// </summary>
        private static object _lockObj = new object();

        /// <summary>
        /// Outermost exception from the last ShowException call; the mail button sends this one,
        /// not the innermost one on screen.
        /// </summary>
        private Exception _errorObj;
        /// <summary>
        /// Time of the last queued log write. It starts at MinValue, so the first error in a new
        /// window is always logged.
        /// </summary>
        private DateTime _lastTime = DateTime.MinValue;

        /// <summary>
        /// 显示错误窗口。
        /// </summary>
        /// <param name="errorObj"></param>
        public static void ShowWindow(Exception errorObj)
        {
            lock (_lockObj)
            {
                if (_current == null)
                {
                    _current = new ErrorWindow();

                    _current.Show();
                }
                else
                {
                    if (_current.WindowState == WindowState.Minimized)
                    {
                        _current.WindowState = WindowState.Normal;
                    }
                    _current.Focus();
                }

                // Runs for a new window and a reused one alike, so the window shows the latest
                // exception.
                _current.ShowException(errorObj);
            }
        }

        private ErrorWindow()
        {
            InitializeComponent();

            SelfInit();
        }

        private void SelfInit()
        {
            this.Icon = ImageUtils.IconToImageSource(Properties.Resources.AppLogo);
            this.ShowInTaskbar = false;
            this.WindowState = WindowState.Normal;
            this.WindowStyle = WindowStyle.SingleBorderWindow;
            this.ResizeMode = ResizeMode.NoResize;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }
        
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            _current = null;
        }

        private void ShowException(Exception errorObj)
        {
            _errorObj = errorObj;
            this.Title = errorObj.Message;

            Exception exception = errorObj;
            // Walks down to the innermost exception, while the title above still shows the outer
            // message.
            while (exception.InnerException != null)
            {
                exception = exception.InnerException;
            }
            // Builds the message, the type name in parentheses, and the stack trace with each line
            // indented by two spaces. For example, an IOException "Disk full" with frames F1 and
            // F2 gives "Disk full(IOException)", "  F1" and "  F2" on three lines. A null stack
            // trace becomes empty text.
            string text = exception.Message + "(" + GetTypeName(exception) + ")" + StringUtils.CRLF_STRING + "  " + (exception.StackTrace ?? string.Empty).Replace(StringUtils.CRLF_STRING, StringUtils.CRLF_STRING + "  ");
            this.edtErrorInfo.Text = text;

            // An error within 500 ms of the last logged one still updates the text above, but
            // returns before logging.
            try
            {
                //避免 UI 线程重复保存日志造成堵塞。
                if ((DateTime.Now - _lastTime).TotalMilliseconds < 500)
                    return;
                _lastTime = DateTime.Now;

                // The entry combines the user ID, last menu ID and message, and is written with
                // the stack trace on a pool thread. The empty catch stops any failure here, such
                // as reading LoginUserInfo, from reaching the caller.
                string eventName = string.Format("客户端错误；用户ID：{0}；菜单ID：{1}；错误描述：{2}",
                    LoginUserInfo.Current.UserId, LoginUserInfo.Current.LastMenuId, exception.Message);

                //避免 UI 线程写日志报错导致线程阻塞。
                ThreadPool.QueueUserWorkItem(new WaitCallback(ThreadWriteHSErrorLog),
                    new TextValueItem(eventName, exception.StackTrace));
            }
            catch
            {
            }
        }

        private static string GetTypeName(Exception ex)
        {
            return ex.GetType().Name;
        }

        /// <summary>
        /// Callback on a pool thread. It swallows every exception, because an unhandled exception
        /// on a pool thread ends the process.
        /// </summary>
        private static void ThreadWriteHSErrorLog(object state)
        {
            try
            {
                var item = state as TextValueItem;
                GlobalService.WriteHSErrorLog(item.Text, item.Value);
            }
            catch (Exception)
            {
            }
        }

        private void btnExit_Click(object sender, EventArgs e)
        {
            // Shuts down the whole application only after the user confirms.
            MessageBoxResult meaRst = WpfCtrlUtils.ShowWarning(this, "如有未保存的数据则退出时将丢失，确定要退出本系统吗？", "", MessageBoxButton.YesNo);
            if (meaRst == MessageBoxResult.Yes)
            {
                try
                {
                    Application.Current.Shutdown();
                }
                catch
                {
                }
            }
        }

        private void btnMail_Click(object sender, EventArgs e)
        {
            var sd = false;
            try
            {
                // An exception while sending counts as failure and leaves sd false.
                sd = LogRecorder.SendErrorMail(_errorObj);
            }
            catch
            {
            }

            // Only a successful send disables the button, which prevents duplicate reports. After
            // a failure the button stays enabled so the user can retry.
            if (sd)
            {
                //禁用按钮。
                this.btnMail.IsEnabled = false;
                WpfCtrlUtils.ShowInformation(this, "错误报告发送成功，感谢您对本软件的关心与支持。", "", MessageBoxButton.OK);
            }
            else
            {
                WpfCtrlUtils.ShowWarning(this, "错误报告发送错误，可能未连上外网或网络故障。\r\n\r\n您可以记录下错误信息以其它方式联系开发公司！", "", MessageBoxButton.OK);
            }
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
