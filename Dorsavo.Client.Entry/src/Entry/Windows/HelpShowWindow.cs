/*
 * Keeps at most one help window open at a time. On the first call, the static ShowWindow creates
 * the window and centres it in the work area. On later calls it restores the open window from
 * minimized and focuses it. Either way it then sets the title and loads the given file into it.
 * Closing the window clears the static reference, so the next call builds a new one.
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
    /// 相关帮助窗口
    /// </summary>
    public partial class HelpShowWindow : WindowBase
    {
        /// <summary>
        /// 是否处于显示中
        /// </summary>
        private static HelpShowWindow _current = null;

        public static void ShowWindow(string title, string localFilePath)
        {
            if (_current == null)
            {
                _current = new HelpShowWindow();
                // Centring uses the size set by InitializeComponent: with a work area 1920 wide at
                // Left 0 and a window 800 wide, Left = 0 + (1920 - 800) / 2 = 560.
                _current.Left = SystemParameters.WorkArea.Left + (SystemParameters.WorkArea.Width - _current.Width) / 2;
                _current.Top = SystemParameters.WorkArea.Top + (SystemParameters.WorkArea.Height - _current.Height) / 2;
                _current.Show(null);
            }
            else
            {
                if (_current.WindowState == WindowState.Minimized)
                    _current.WindowState = WindowState.Normal;

                _current.Focus();
            }
            // Title and file are applied on both paths, so a repeat call replaces what the open
            // window shows.
            _current.Title = title;
            _current.fcController.LoadFile(localFilePath);
        }

        private HelpShowWindow()
        {
            this.InitializeComponent();

            this.HasMinimize = false;
        }


        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            _current = null;
        }

    }
}
