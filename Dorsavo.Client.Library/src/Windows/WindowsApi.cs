/*
 * Declares Win32 functions from user32.dll and shell32.dll for showing, flashing and focusing
 * windows, finding a window, reading the time of the last user input and posting messages. Window
 * callers pass the raw handle and, for ShowWindowAsync, a ShowWindowType value cast to int.
 * GetFileIconByExt is the one wrapper with logic: it asks the shell for the icon of a file type by
 * extension and returns a managed copy, so the native handle can be released before returning.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Dorsavo.Windows
{
    /// <summary>
    /// Windows API 声明（窗口、输入、文件图标）
    /// </summary>
    public static class WindowsApi
    {
        /// <summary>
        /// ShowWindow 的显示方式
        /// </summary>
        public enum ShowWindowType
        {
            /// <summary>
            /// These numbers are the Win32 show commands; they go to ShowWindowAsync as its int
            /// nCmdShow argument.
            /// </summary>
            SW_HIDE = 0,
            SW_SHOWNORMAL = 1,
            SW_SHOWMINIMIZED = 2,
            SW_SHOWMAXIMIZED = 3,
            SW_SHOW = 5,
            SW_MINIMIZE = 6,
            SW_RESTORE = 9
        }

        /// <summary>
        /// 最后一次输入的时间（GetLastInputInfo 用，调用前 cbSize 须设为结构大小）
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct LASTINPUTINFO
        {
            public int cbSize;
            /// <summary>
            /// Tick count in milliseconds, counted the way GetTickCount counts;
            /// Environment.TickCount minus this value gives the idle time.
            /// </summary>
            public int dwTime;
        }

        [DllImport("user32.dll")]
        public static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);

        [DllImport("user32.dll")]
        public static extern bool FlashWindow(IntPtr hWnd, bool bInvert);

        /// <summary>
        /// Queues the message on the window's thread and returns without waiting for it to be
        /// handled.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool PostMessage(IntPtr hWnd, int msg, int wParam, int lParam);

        /// <summary>
        /// Either argument may be null to match any class or any title; the result is IntPtr.Zero
        /// when no window matches.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        public static extern bool IsIconic(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool IsWindowVisible(IntPtr hWnd);

        /// <summary>
        /// Asynchronous, so a hung target window cannot block the caller.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        #region 文件图标

        /// <summary>
        /// Unicode layout matches the Unicode SHGetFileInfo. The fixed buffer sizes make
        /// Marshal.SizeOf return the structure size the API expects in cbFileInfo.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        private const uint SHGFI_ICON = 0x100;
        private const uint SHGFI_LARGEICON = 0x0;
        private const uint SHGFI_SMALLICON = 0x1;
        private const uint SHGFI_ICONLOCATION = 0x1000;
        private const uint SHGFI_USEFILEATTRIBUTES = 0x10;
        private const uint FILE_ATTRIBUTE_NORMAL = 0x80;

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr hIcon);

        /// <summary>
        /// 按文件扩展名取系统图标（文件不必存在），iconPath 为图标所在的文件
        /// </summary>
        public static Icon GetFileIconByExt(string fileName, bool isLarge, out string iconPath)
        {
            SHFILEINFO info = new SHFILEINFO();
            // SHGFI_USEFILEATTRIBUTES with FILE_ATTRIBUTE_NORMAL makes the shell decide from the
            // extension alone, so "x.pdf" works even if no such file exists.
            uint flags = SHGFI_ICON | SHGFI_ICONLOCATION | SHGFI_USEFILEATTRIBUTES | (isLarge ? SHGFI_LARGEICON : SHGFI_SMALLICON);
            SHGetFileInfo(fileName, FILE_ATTRIBUTE_NORMAL, ref info, (uint)Marshal.SizeOf(info), flags);
            // iconPath is assigned before the handle check, so the caller gets it even when null
            // is returned.
            iconPath = info.szDisplayName;
            if (info.hIcon == IntPtr.Zero)
            {
                return null;
            }
            // Icon.FromHandle does not own the handle, so the icon is cloned first. The native
            // icon is then destroyed, and the returned copy stays valid.
            Icon icon = (Icon)Icon.FromHandle(info.hIcon).Clone();
            DestroyIcon(info.hIcon);
            return icon;
        }

        #endregion
    }
}
