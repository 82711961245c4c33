/*
 * Holds process-wide settings that Init stores once and the properties read back, plus the
 * application's exception types. Init must run before IsHttpWeb or StartDir is read, or those
 * getters throw DesignException, and Init also initialises ReflectUtils. The rights, design and
 * database exceptions derive from TelleraException. The timeout exception derives from
 * TimeoutException instead.
 */
using System;
using System.Diagnostics;
using Dorsavo.Utils;

namespace Dorsavo
{
    public static class CommonUtils
    {
        /// <summary>
        /// Stays null until Init runs, and IsHttpWeb treats null as "not initialised".
        /// </summary>
        static bool? _isHttpWeb = null;
        static string _startDir = null;
        public static readonly string HomePage = "http://www.vendor-home.example";

        /// <summary>
        /// Caches Debugger.IsAttached on first read, so a debugger attached later in the process is
        /// not reflected.
        /// </summary>
        private static bool? _isDebegerAttached;
        public static void Init(bool isHttpWeb, string startDir = "")
        {
            _isHttpWeb = isHttpWeb;
            // A blank or whitespace-only startDir falls back to the app domain base directory, so
            // StartDir passes its guard after any Init call.
            if (string.IsNullOrWhiteSpace(startDir))
                startDir = AppDomain.CurrentDomain.BaseDirectory;
            _startDir = startDir;

            ReflectUtils.Init();
        }

        public static bool IsDebegerAttached
        {
            get
            {
                if (_isDebegerAttached == null)
                    _isDebegerAttached = Debugger.IsAttached;
                return _isDebegerAttached.Value;
            }
        }

        public static bool IsWindowsVistaOrNewer
        {
            // True only on NT-platform systems with major version 6 or higher. For example, 6.1
            // gives true and 5.1 gives false.
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 6; }
        }

        public static bool IsHttpWeb
        {
            get
            {
                if (_isHttpWeb == null)
                    throw new DesignException("IsHttpWeb 未初始化！");
                return _isHttpWeb.Value;
            }
        }

        public static string StartDir
        {
            get
            {
                if (string.IsNullOrEmpty(_startDir))
                    throw new DesignException("StartDir 未初始化！");
                return _startDir;
            }
        }
    }

    //权限异常的基类
    public class RightsException : TelleraException
    {
        public RightsException(string message) : base(message) { }
        public RightsException(string message, Exception inner) : base(message, inner) { }
    }

    //设计异常的基类
    public class DesignException : TelleraException
    {
        public DesignException(string message) : base(message) { }
        public DesignException(string message, Exception inner) : base(message, inner) { }
    }

    //超时异常的类型
    public class TelleraTimeoutException : TimeoutException
    {
        internal const string TIMEOUT_ERROR = "请重新登录(服务重启或帐号已登录)！";

        /// <summary>
        /// A null message also falls back to TIMEOUT_ERROR, so every instance carries text.
        /// </summary>
        public TelleraTimeoutException() : base(TIMEOUT_ERROR) { }
        public TelleraTimeoutException(string message)
            : base(message == null ? TIMEOUT_ERROR : message)
        { }
    }

    public class DbConnException : TelleraException
    {
        private const string sDbConnError = "访问{0} 数据库失败，网络或数据库不可访问！";

        public DbConnException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// connNo fills the {0} slot in the message template. For example, 2 gives the text with
        /// "2" inserted. The message-only constructor leaves ConnNo at 0.
        /// </summary>
        public DbConnException(int connNo, Exception inner)
            : base(string.Format(sDbConnError, connNo), inner)
        {
            ConnNo = connNo;
        }

        public int ConnNo { get; private set; }
    }
}
