/*
 * Keeps one shared topmost window that hosts the camera control. The window is created on the
 * first ShowWindow and reused until it is closed. ShowWindow installs the callback and button mode
 * and shows the window; HideWindow clears the callback and hides it. Closing drops the static
 * reference, so the next ShowWindow builds a new window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Dorsavo.Windows;

using Dorsavo.DataSource;
using Dorsavo.Utils;

namespace Dorsavo.Controls
{
    /// <summary>
    /// 照相窗口
    /// </summary>
    public partial class CameraWindow : WindowBase
    {
        /// <summary>
        /// Shared instance, null before the first show and after the window is closed.
        /// </summary>
        static CameraWindow _window;

        /// <summary>
        /// 启动照相窗口
        /// </summary>
        public new static CameraWindow ShowWindow(Action<int, byte[]> captureCallback, bool isShowOneButton=false)
        {
            if (_window == null)
                _window = new CameraWindow();

            // Replaces any earlier callback, so only the latest caller receives captures.
            _window.cameraControl.CaptureCallback = captureCallback;
            if (_window.WindowState == WindowState.Minimized)
                _window.WindowState = WindowState.Normal;

            _window.cameraControl.IsShowOneButton = isShowOneButton;
            _window.Show();

            return _window;
        }

        /// <summary>
        /// 隐藏窗口
        /// </summary>
        public new static void HideWindow()
        {
            if (_window != null)
            {
                // With the callback cleared, captures made while the window is hidden reach no
                // one.
                _window.cameraControl.CaptureCallback = null;
                _window.Hide();
            }
        }

		/// <summary>
		/// 摄像照相窗口
		/// </summary>
		internal CameraWindow()
		{
			this.InitializeComponent();
            this.Topmost = true;
            this.WindowStartupLocation=WindowStartupLocation.Manual;
            // Places the window in the top-right corner of the work area with a 5-unit margin,
            // using the Width set at initialization.
            Left = SystemParameters.WorkArea.Right - Width - 5;
            Top = SystemParameters.WorkArea.Top + 5;
		}
        
        protected override void OnStateChanged(EventArgs e)
        {
            base.OnStateChanged(e);
            // Minimizing is immediately undone, so the window stays visible until hidden or
            // closed.
            if (WindowState == WindowState.Minimized)
                WindowState = WindowState.Normal;
        }

        /// <summary>
        /// 直接用代码拍照
        /// </summary>
        /// <param name="flag">拍照标识用于直接回调</param>
        public void Capture(int flag)
        {
            cameraControl.Capture(flag);
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Resetting the reference keeps a closed window from being reused.
            _window = null;
        }
    }
}
