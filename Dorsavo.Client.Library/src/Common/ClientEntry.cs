/*
 * Sets up the client's process-wide environment and routes unhandled errors. The static
 * constructor derives fixed folder paths beside the executable and creates the log and temp
 * folders. Init hooks three unhandled-exception sources (app domain, WPF dispatcher and Windows
 * Forms threads), and all of them end in Application_ThreadException, which hands the error to
 * UnhandledException subscribers or else logs and shows it. GetBusiClassType builds on
 * GetBusiAssembly, which fills its name table on first use and loads each business DLL lazily.
 */
using Dorsavo.Controls;
using Dorsavo.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using LibApplication = System.Windows.Application;

namespace Dorsavo.Common
{
    public static class ClientEntry
    {
        public static readonly string StartPath;
        public static readonly string StartDir;
        public static readonly string LogDir;
        public static readonly string TempDir;
        private static readonly string ControlDir;
        private static readonly string BusinessDir;
        internal static readonly string SkinsDir;
        internal static readonly string ReportDir;

        static ClientEntry()
        {
            // StartPath is the running executable's file, while StartDir is the app domain base
            // directory used as the root for every folder below.
            StartPath = Process.GetCurrentProcess().MainModule.FileName;
            StartDir = AppDomain.CurrentDomain.BaseDirectory;
            LogDir = StringUtils.PathCombine(StartDir, "Log");
            // Only Log and Temp are created here; the Controls, Business, Skins and Reports paths
            // are just computed and may not exist.
            if (!Directory.Exists(LogDir)) Directory.CreateDirectory(LogDir);
            TempDir = StringUtils.PathCombine(StartDir, "Temp");
            if (!Directory.Exists(TempDir)) Directory.CreateDirectory(TempDir); 
            ControlDir = StringUtils.PathCombine(StartDir, "Controls");
            BusinessDir = StringUtils.PathCombine(StartDir, "Business");
            SkinsDir = StringUtils.PathCombine(StartDir, "Skins");
            ReportDir = StringUtils.PathCombine(StartDir, "Reports");
        }

        /// <summary>
        /// 全局统一异常处理.如果用户没有注册事件, 则默认弹出提示
        /// </summary>
        public static event Action<Exception> UnhandledException;

        /// <summary>
        /// 初始化
        /// </summary>
        internal static void Init()
        {
            CommonUtils.Init(false, "");
            // Removing each handler before adding it lets Init run more than once without the same
            // handler firing twice for one exception.
            AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            LibApplication.Current.DispatcherUnhandledException -= Current_DispatcherUnhandledException;
            LibApplication.Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;
            System.Windows.Forms.Application.ThreadException -= Application_ThreadException;
            System.Windows.Forms.Application.ThreadException += Application_ThreadException;
        }

        /// <summary>
        /// 捕获所有非UI线程的异常
        /// </summary>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var ex = e.ExceptionObject as Exception;
            Application_ThreadException(sender, new ThreadExceptionEventArgs(ex));
        }

        /// <summary>
        /// 捕获所有UI线程的异常
        /// </summary>
        private static void Current_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Marking the exception handled stops WPF from shutting the application down once this
            // handler returns.
            e.Handled = true;
            Application_ThreadException(sender, new ThreadExceptionEventArgs(e.Exception));
        }

        /// <summary>
        /// 捕获所有线程未处理异常
        /// </summary>
        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            // A subscriber replaces the default behavior completely: when one is registered,
            // nothing is logged or shown here.
            if (UnhandledException != null)
            {
                UnhandledException.Invoke(e.Exception);
            }
            else
            {
                // The error is logged without sending mail, then the message box is queued on the
                // WPF dispatcher because this handler can run on a background thread.
                LogRecorder.WriteErrorLog(e.Exception, false);

                LibApplication.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    WpfCtrlUtils.ShowError(null, e.Exception.Message);
                }));
            }
        }

        /// <summary>
        /// Maps a business DLL path relative to BusinessDir to its loaded assembly, or to null
        /// until that DLL is first requested; a null table means it has not been built yet.
        /// </summary>
        private static Dictionary<string, Assembly> BusinessDLLs;

        /// <summary>
        /// 初始化业务相关的文件信息
        /// </summary>
        private static void LoadBusiDLLs()
        {
            // Keys compare case-insensitively, so a request for "orders.DLL" matches a file found
            // as "Orders.dll". After the scan, the library's own assembly is registered under its
            // file name, so it resolves without a load from disk.
            BusinessDLLs = new Dictionary<string, Assembly>(StringComparer.CurrentCultureIgnoreCase);
            if (Directory.Exists(BusinessDir))
            {
                foreach (string fileName in Directory.GetFiles(BusinessDir, "*.dll", SearchOption.AllDirectories))
                {
                    // Strips the business folder and the separator after it, so a file at
                    // Business\Sub\A.dll is keyed as Sub\A.dll.
                    string fname = fileName.Substring(BusinessDir.Length + 1);
                    if (!BusinessDLLs.ContainsKey(fname))
                    {
                        BusinessDLLs.Add(fname, null);
                    }
                }
            }
            //重置
            BusinessDLLs["Dorsavo.Client.Library.dll"] = typeof(ClientEntry).Assembly;
        }

        /// <summary>
        /// 加载业务相关的文件信息
        /// </summary>
        public static Assembly GetBusiAssembly(string assemblyName)
        {
            if (BusinessDLLs == null)
            {
                ClientEntry.LoadBusiDLLs();
            }

            Assembly assembly = null;
            // Names without a .dll extension get one appended: "Orders" becomes "Orders.dll",
            // while "Orders.DLL" is left as is.
            if (!Path.HasExtension(assemblyName) || Path.GetExtension(assemblyName).ToLower() != ".dll")
            {
                assemblyName += ".dll";
            }

            // Only DLLs present when the table was built can be resolved; a file added to the
            // folder later is not picked up.
            if (!BusinessDLLs.ContainsKey(assemblyName))
            {
                throw new PageNotImplementedException(string.Format("业务程序集“{0}”不存在！", assemblyName));
            }

            assembly = BusinessDLLs[assemblyName];
            // The first request for a DLL loads it and caches the assembly in the table; a failed
            // load leaves the entry null, so the next call tries again.
            if (assembly == null)
            {
                string fileName = StringUtils.PathCombine(BusinessDir, assemblyName);
                try
                {
                    assembly = ReflectUtils.LoadCacheAssembly(fileName);
                    BusinessDLLs[assemblyName] = assembly;
                }
                catch (Exception ex)
                {
                    throw new PageNotImplementedException(string.Format("业务程序集“{0}”加载错误：\r\n{1}", assemblyName, ex.Message), ex);
                }
            }

            return assembly;
        }

        /// <summary>
        /// 运行时调用业务算法时，查找指定程序集的业务算法类，必须存在.
        /// </summary>
        public static Type GetBusiClassType(string assemblyName, string typeName, bool isPageCall = true)
        {
            // An empty assembly name skips the extension step and, further down, selects the entry
            // assembly.
            if (!string.IsNullOrWhiteSpace(assemblyName) && (!Path.HasExtension(assemblyName) || Path.GetExtension(assemblyName).ToLower() != ".dll"))
            {
                assemblyName += ".dll";
            }

            // A page file name such as "Pages.Main.xaml" is reduced to the type name "Pages.Main".
            if (Path.GetExtension(typeName).ToLower() == ".xaml")
            {
                typeName = Path.GetFileNameWithoutExtension(typeName);
            }

            Assembly asm;

            //程序集名
            if (!string.IsNullOrWhiteSpace(assemblyName))
            {
                asm = ClientEntry.GetBusiAssembly(assemblyName);
            }
            else
            {
                //为空，则认为是入口程序集
                asm = Assembly.GetEntryAssembly();
            }

            // The lookup ignores case and returns null rather than throwing, so the missing-type
            // error below is the single failure path for an unknown name.
            var busiType = asm.GetType(typeName, false, true);

            if (busiType == null)
            {
                throw new PageNotImplementedException(string.Format("业务类“ {0}”未实现!", typeName));
            }
            // Page calls also require the type to implement IPageBaseIntf; passing isPageCall as
            // false allows any other business class.
            if (isPageCall && !typeof(IPageBaseIntf).IsAssignableFrom(busiType))
            {
                throw new PageNotImplementedException(string.Format("设计时错误：业务类“ {0}”必须实现 {1} 接口!", typeName, typeof(IPageBaseIntf).Name));
            }

            return busiType;
        }
    }
}
