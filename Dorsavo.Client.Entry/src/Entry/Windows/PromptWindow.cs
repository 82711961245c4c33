/*
 * Shows an exception in one shared prompt window. Under a lock, ShowWindow either creates the
 * window on first use or restores and focuses the open one. It then fills the window with the
 * exception's own message. A collapsible detail box holds the innermost exception's message, type
 * name and indented stack trace. OnClosed clears the shared reference, so a later call builds a
 * fresh window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Dorsavo.Utils;
using Dorsavo.Windows;
using Dorsavo.Controls;

namespace Dorsavo.Client.Entry.Windows
{
    /// <summary>
    /// 顶层异常提示窗口
    /// </summary>
    public partial class PromptWindow : DialogWindow
    {
        private static PromptWindow _current = null;
        /// <summary>
        /// Serializes ShowWindow callers around the null check and creation of _current, so two
        /// callers cannot both see null and each build a window.
        /// </summary>
        private static object _lockObj = new object();

        public static void ShowWindow(Exception errorObj)
        {
            lock (_lockObj)
            {
                if (_current == null)
                {
                    _current = new PromptWindow();
                    _current.Show();
                }
                else
                {
                    if (_current.WindowState == WindowState.Minimized)
                        _current.WindowState = WindowState.Normal;

                    _current.Focus();
                }

                // Runs on both paths, so a new exception replaces the text shown for any earlier
                // one.
                _current.ShowException(errorObj);
            }

        }

        public PromptWindow()
        {
            this.InitializeComponent();
            SelfInit();
        }

        private void SelfInit()
        {
            this.HasMaximize = false;
            this.HasMinimize = false;
            this.HasBottom = false;
            this.ResizeMode = ResizeMode.NoResize;
        }


        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            _current = null;
        }

        private Exception _errorObj = null;

        private void ShowException(Exception errorObj)
        {
            _errorObj = errorObj;
            this.txtMsg.Text = errorObj.Message;

            Exception rootEx = errorObj;
            // Walks the InnerException chain to its end; the outer message goes to txtMsg while
            // the detail text describes this root cause.
            while (rootEx.InnerException != null)
            {
                rootEx = rootEx.InnerException;
            }

            // Every line break in the stack trace is followed by two spaces, so each frame is
            // indented under a header such as "Not found(FileNotFoundException)". A null
            // StackTrace, as on an exception never thrown, leaves only the header line.
            string info = rootEx.Message + "(" + GetTypeName(rootEx) + ")" + StringUtils.CRLF_STRING + "  " + (rootEx.StackTrace ?? string.Empty).Replace(StringUtils.CRLF_STRING, StringUtils.CRLF_STRING + "  ");

            txtMsgAll.Text = info;
        }

        private static string GetTypeName(Exception ex)
        {
            return ex.GetType().Name;
        }

        private void Button_Close(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Button_ClickView(object sender, RoutedEventArgs e)
        {
            TelleraToolButton btn = (TelleraToolButton)sender;

            // Toggles the detail box and then sets the caption from the new visibility, so the
            // button always offers the opposite action.
            txtMsgAll.Visibility = txtMsgAll.Visibility == Visibility.Collapsed ? Visibility.Visible : Visibility.Collapsed;

            btn.Content = (txtMsgAll.Visibility == Visibility.Collapsed) ? "查看详细>>" : "<<隐藏详细";
        }



    }
}
