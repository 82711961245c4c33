/*
 * Drives a native report engine. Templates are fetched from the server into a local cache, loaded
 * with variables and connection details, and then previewed, printed, page-set, exported as JPEG
 * or designed. Each public wrapper shows a wait prompt and calls InternalLoadReport, and only when
 * that returns 0 does it call one Internal* operation. Those operations take no report argument,
 * so they act on whatever the last load left in the native library. Native messages come back as
 * ANSI buffers that GetPointerStr copies and frees.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Windows.Threading;
using Dorsavo.Common;
using Dorsavo.Controls;
using Dorsavo.DataSource;
using Dorsavo.HotService;
using Dorsavo.Serializers;
using Dorsavo.Windows;


namespace Dorsavo.Utils
{
    public static class ReportPrinter
    {
        #region DLL导入定义

        /// <summary>
        /// Called after a failed print, preview, export, design or image call; a failed load does
        /// not call it.
        /// </summary>
        [DllImport(@".\Controls\TelleraReportPrinter.dll", EntryPoint = "FreeReportForm", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        private static extern Int32 LibFreeReportForm();

        [DllImport(@".\Controls\TelleraReportPrinter.dll", EntryPoint = "LoadReport", SetLastError = true,
            CallingConvention = CallingConvention.StdCall,
            CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        private static extern Int32 LibLoadReport(Int32 appHandle, Int32 connNo, string token, string serverAddr, Int32 port,
            string templateFiles, Int32 isOverlap, string variables, string querySqls, Int32 isDesignCall, out IntPtr retPointer, out Int32 retLength);

        [DllImport(@".\Controls\TelleraReportPrinter.dll", EntryPoint = "PageSetup", SetLastError = true,
            CallingConvention = CallingConvention.StdCall,
            CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        private static extern Int32 LibPageSetup(string setupParams, Int32 showDialog, Int32 printType, out IntPtr retPointer, out Int32 retLength);

        [DllImport(@".\Controls\TelleraReportPrinter.dll", EntryPoint = "PrintReport", SetLastError = true,
            CallingConvention = CallingConvention.StdCall,
            CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        private static extern Int32 LibPrintReport(string printerName, string pageNumbers, Int32 showDialog, Int32 isShowPrompt, out IntPtr retPointer, out Int32 retLength);

        [DllImport(@".\Controls\TelleraReportPrinter.dll", EntryPoint = "PreviewReport", SetLastError = true,
            CallingConvention = CallingConvention.StdCall,
            CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        private static extern Int32 LibPreviewReport(string title, bool canEdit, bool canPrint, out IntPtr retPointer, out Int32 retLength);

        [DllImport(@".\Controls\TelleraReportPrinter.dll", EntryPoint = "ExportToFile", SetLastError = true,
            CallingConvention = CallingConvention.StdCall,
            CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        private static extern Int32 LibExportToFile(string fileName, bool isExportOpen, out IntPtr retPointer, out Int32 retLength);

        [DllImport(@".\Controls\TelleraReportPrinter.dll", EntryPoint = "GetPageCount", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        private static extern Int32 LibGetPageCount(out IntPtr retPointer, out Int32 retLength);

        [DllImport(@".\Controls\TelleraReportPrinter.dll", EntryPoint = "DesignReport", SetLastError = true,
            CallingConvention = CallingConvention.StdCall,
            CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        private static extern Int32 LibDesignReport(string filePath, out IntPtr retPointer, out Int32 retLength);

        [DllImport(@".\Controls\TelleraReportPrinter.dll", EntryPoint = "GetReportJpeg", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        private static extern Int32 LibGetReportJpeg(string filePath, out IntPtr retPointer, out Int32 retLength);

        /// <summary>
        /// Every buffer handed back through retPointer is released through this function, which
        /// GetPointerStr calls right after copying the text.
        /// </summary>
        [DllImport(@".\Controls\TelleraReportPrinter.dll", EntryPoint = "FreePointer", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        private static extern void LibFreePointer(IntPtr dataPointer, Int32 dataLength);

        #endregion

        #region 变量和初始化

        //报表模板缓存列表 <模板本地路径，最后更新日期>
        private static Dictionary<string, string> TemplateList;
        /// <summary>
        /// Taken with Monitor.TryEnter, so a second caller never waits: it gets null or an empty
        /// path at once. Only DesignToJpgStream, BuildToJpgStream and ExportToFile use it;
        /// PageSetup, PrintReport and PreviewReport run without it.
        /// </summary>
        private static Object _lockObj = new Object();

        /// <summary>
        /// Creates the temp and report folders up front so JPEG output and template downloads have
        /// a folder to land in. TemplateList starts empty in each process, so the first use of each
        /// template is checked against the server.
        /// </summary>
        static ReportPrinter()
        {
            if (!Directory.Exists(ClientEntry.TempDir)) Directory.CreateDirectory(ClientEntry.TempDir);
            if (!Directory.Exists(ClientEntry.ReportDir)) Directory.CreateDirectory(ClientEntry.ReportDir);
            TemplateList = new Dictionary<string, string>();
        }

        #endregion

        #region 封装通讯函数

        /// <summary>
        /// Copies exactly retLength bytes as ANSI text and frees the native buffer, so the pointer
        /// must not be used afterwards. Spaces and NUL characters are then trimmed from both ends
        /// of the result.
        /// </summary>
        private static string GetPointerStr(IntPtr retPointer, int retLength)
        {
            string retStr = Marshal.PtrToStringAnsi(retPointer, retLength);
            LibFreePointer(retPointer, retLength);
            return retStr.Trim(' ', '\0');
        }

        /// <summary>
        /// 设计或加载或打印报表
        /// </summary>
        /// <param name="connNo">数据库连接号，不使用数据源时传入-1</param>
        /// <param name="templateFiles">报表模板文件路径（多个以“|”分隔）</param>
        /// <param name="variables">变量参数</param>
        /// <param name="isDesignCall">1-设计调用，0-代码调用</param>
        /// <returns></returns>
        public static Int32 InternalLoadReport(int connNo, string templateFiles, Dictionary<string, object> variables, bool isDesignCall, bool isOverlap)
        {
            if (string.IsNullOrEmpty(templateFiles)) throw new ArgumentNullException("templateFiles");

            string sVariable = GetReportVariables(variables);
            // Normalizes separators, then builds two arrays with matching indices. For example,
            // "sales/day.tpl|sum.tpl" gives the remote names "sales\day.tpl" and "sum.tpl", and
            // the local paths under ReportDir "sales\day.ert" and "sum.ert". Empty segments such
            // as those from "a||b" are dropped from both arrays alike.
            templateFiles = templateFiles.Replace('/', '\\');
            string[] remotePaths = templateFiles.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            // The second split yields an independent array that is rewritten in place below, while
            // remotePaths keeps the server names used for downloading.
            string[] localPaths = templateFiles.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < localPaths.Length; i++)
            {
                localPaths[i] = StringUtils.PathCombine(ClientEntry.ReportDir, localPaths[i]);
                localPaths[i] = Path.ChangeExtension(localPaths[i], ".ert");
                TryDownloadTemplate(localPaths[i], remotePaths[i]);
            }
            // The native loader receives the local paths separated by newlines, not by the '|'
            // that callers use.
            string sFilePath = string.Join("\n", localPaths);

            // Passes the main window handle, the current user's token and the server address and
            // port from HSCommClient's header parameters. A missing key or a non-numeric Port
            // throws here, and the public wrappers catch that and show it as a warning.
            WindowInteropHelper mainWindowHelper = new WindowInteropHelper(WindowBase.MainWindow);
            int appHandle = mainWindowHelper.Handle.ToInt32();
            IntPtr retPointer = IntPtr.Zero;
            Int32 retLength = 0;

            Int32 r = LibLoadReport(appHandle, connNo, LoginUserInfo.Current.Token, HSCommClient.CommHeadParams["Address"], Int32.Parse(HSCommClient.CommHeadParams["Port"]),
                sFilePath, isOverlap ? 1 : 0, sVariable, string.Empty, isDesignCall ? 1 : 0, out retPointer, out retLength);
            // Public wrappers treat only 0 as success. A result of -1 with a message buffer shows
            // that message; other results, or -1 without a buffer, are returned without a dialog.
            if (r == -1 && retPointer != IntPtr.Zero)
            {
                string sError = GetPointerStr(retPointer, retLength);
                WpfCtrlUtils.ShowWarning(null, sError, "报表错误-加载", MessageBoxButton.OK);
            }

            return r;
        }
        //得到报表变量
        private static string GetReportVariables(Dictionary<string, object> variables)
        {
            // Produces one Key=value line per entry, joined by newlines in dictionary enumeration
            // order. For example, {A:"x", B:5, C:null} becomes "A='x'\nB=5\nC=".
            if (variables == null) return string.Empty;

            string variable = string.Empty;
            foreach (KeyValuePair<String, Object> c in variables)
            {
                // The newline goes before every entry except the first, so the result has no
                // trailing separator.
                if (variable != string.Empty)
                    variable += "\n";

                if (c.Value is string)
                {
                    string ps = (string)c.Value;
                    // An empty string is sent as ' ' rather than ''. Quotes are added only on a
                    // side that lacks one, so "'abc" becomes "'abc'" and "'abc'" stays as it is.
                    if (ps == string.Empty) ps = " ";
                    if (!ps.StartsWith("'")) ps = "'" + ps;
                    if (!ps.EndsWith("'")) ps += "'";
                    variable += c.Key + "=" + ps;
                }
                else if (c.Value is DateTime)
                {
                    DateTime dt = (DateTime)c.Value;
                    // Dates earlier than DateUtils.DbMinValue are clamped up to it, so
                    // DateTime.MinValue is sent as DbMinValue's text.
                    if (dt < DateUtils.DbMinValue) dt = DateUtils.DbMinValue;
                    variable += c.Key + "='" + DateUtils.DateTimeToStr(dt) + "'";
                }
                else if (c.Value is Guid)
                {
                    Guid gid = (Guid)c.Value;
                    variable += c.Key + "='" + gid.ToString() + "'";
                }
                else
                {
                    // Any other type is sent unquoted through ToString(), and null becomes an
                    // empty value, giving "Key=".
                    Object ps = c.Value;
                    if (ps == null) ps = string.Empty;
                    variable += c.Key + "=" + ps.ToString();
                }
            }
            return variable;
        }

        /// <summary>
        /// 尝试下载模板
        /// </summary>
        /// <param name="localFilePath"></param>
        /// <param name="templateFile"></param>
        private static void TryDownloadTemplate(string localFilePath, string templateFile)
        {
            // On the first use of a path in this process, it reuses the local file only if its MD5
            // matches the server's; otherwise it deletes the file, downloads it and records the
            // MD5 of the downloaded copy. Later uses do not contact the server and only compare
            // the local MD5 with the recorded one. On a mismatch the entry is forgotten and the
            // loop returns to the first-use branch, which always exits, so the body runs at most
            // twice.
            while (true)
            {
                if (!TemplateList.ContainsKey(localFilePath))   //还没有下载过该模板
                {
                    string localDir = Path.GetDirectoryName(localFilePath);
                    if (!Directory.Exists(localDir)) Directory.CreateDirectory(localDir);

                    if (File.Exists(localFilePath))   //检查本地有没有相同MD5的文件
                    {
                        string serverMD5 = UserFileService.GetFileMD5(templateFile, false, "Reports");
                        string localMD5 = Algorism.MD5FileStr(localFilePath);
                        if (serverMD5 == localMD5)
                        {
                            TemplateList[localFilePath] = serverMD5;
                            return;
                        }
                        else
                        {
                            // Clears the read-only attribute so that File.Delete does not fail on
                            // a protected cached template.
                            if ((File.GetAttributes(localFilePath) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                            {
                                File.SetAttributes(localFilePath, File.GetAttributes(localFilePath) & ~FileAttributes.ReadOnly);
                            }
                            File.Delete(localFilePath);
                        }
                    }

                    // If the download throws, no entry is recorded, so the next load tries the
                    // server again. The recorded hash is computed from the downloaded file, not
                    // taken from the server.
                    UserFileService.DownloadFile(localFilePath, templateFile, false, "Reports", 0, null);
                    string newMD5 = Algorism.MD5FileStr(localFilePath);
                    TemplateList[localFilePath] = newMD5;
                    break;
                }
                else
                {
                    string localMD5 = "";
                    if (File.Exists(localFilePath))
                    {
                        localMD5 = Algorism.MD5FileStr(localFilePath);
                    }

                    // Only a changed or missing local file triggers a re-download here. A newer
                    // template on the server goes unnoticed for this path until the process
                    // restarts.
                    if (localMD5 != TemplateList[localFilePath])
                    {
                        WpfCtrlUtils.ShowWarning(null, "报表模板已不存在或被修改，将重新从服务器下载！", "", MessageBoxButton.OK);
                        TemplateList.Remove(localFilePath);
                        if (File.Exists(localFilePath))
                        {
                            if ((File.GetAttributes(localFilePath) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                            {
                                File.SetAttributes(localFilePath, File.GetAttributes(localFilePath) & ~FileAttributes.ReadOnly);
                            }
                            File.Delete(localFilePath);
                        }
                        continue;
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// 页面设置
        /// </summary>
        /// <param name="setupParams">页面设置参数</param>
        /// <param name="showDialog">是否弹出对话框，1-是，0-否</param>
        /// <param name="printType">打印类型，0-初始模板，1-过程页模板</param>
        public static string InternalPageSetup(string setupParams, Int32 showDialog, Int32 printType)
        {
            IntPtr retPointer = IntPtr.Zero;
            Int32 retLength = 0;

            // All callers shown pass printType 0. The returned string is what PageSetup and
            // PrintReport store back into setupParams, and a -1 result yields an empty string
            // after the warning.
            Int32 r = LibPageSetup(setupParams, showDialog, printType, out retPointer, out retLength);
            string retStr = GetPointerStr(retPointer, retLength);
            if (r == -1)
            {
                WpfCtrlUtils.ShowWarning(null, retStr, "报表错误-页面设置", MessageBoxButton.OK);
                return string.Empty;
            }
            return retStr;
        }

        /// <summary>
        /// 报表打印
        /// </summary>
        public static string InternalPrintReport(string printerName, string pageNumbers, Int32 showDialog, Int32 isShowPrompt)
        {
            IntPtr retPointer = IntPtr.Zero;
            Int32 retLength = 0;

            Int32 r = 0;
            r = LibPrintReport(printerName, pageNumbers, showDialog, isShowPrompt, out retPointer, out retLength);
            string retStr = string.Empty;
            // Without a message buffer the result is empty whatever r is. PrintReport reads an
            // empty result as failure and otherwise uses the text as the printer name.
            if (retPointer != IntPtr.Zero)
            {
                retStr = GetPointerStr(retPointer, retLength);
                if (r == -1)
                {
                    // Frees the loaded report form before showing the message, so a later
                    // operation needs a fresh InternalLoadReport.
                    LibFreeReportForm();
                    WpfCtrlUtils.ShowWarning(null, retStr, "报表错误-打印", MessageBoxButton.OK);
                    return string.Empty;
                }
            }
            return retStr;
        }

        /// <summary>
        /// 报表预览
        /// </summary>
        public static void InternalPreviewReport(string title, bool canEdit, bool canPrint)
        {
            IntPtr retPointer = IntPtr.Zero;
            Int32 retLength = 0;

            Int32 r = LibPreviewReport(title, canEdit, canPrint, out retPointer, out retLength);
            // Preview returns nothing; a failure only frees the form and shows the native message.
            if (r == -1 && retPointer != IntPtr.Zero)
            {
                string retStr = GetPointerStr(retPointer, retLength);
                LibFreeReportForm();
                WpfCtrlUtils.ShowWarning(null, retStr, "报表错误-预览", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// 报表导出到文件
        /// </summary>
        /// <param name="isShowDialog">是否弹出对话框，1-是，0-否</param>
        /// <param name="fileName">文件名</param>
        /// <param name="isExportOpen">是否导出后打开，1-是，0-否</param>
        /// <returns></returns>
        public static string InternalExportToFile(bool isShowDialog, string fileName, bool isExportOpen)
        {
            // Names the output file. A null or empty name becomes a 32-hex-digit GUID with ".tmp",
            // and a name without an extension gets ".tmp". Either way the extension is then
            // replaced by ".jpg", so "report" becomes TempDir\report.jpg when no dialog is shown.
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = Guid.NewGuid().ToString("N") + ".tmp";
            }
            if (!Path.HasExtension(fileName))
            {
                fileName += ".tmp";
            }
            string savePath = string.Empty;
            if (!isShowDialog)
            {
                savePath = StringUtils.PathCombine(ClientEntry.TempDir, fileName);
                savePath = Path.ChangeExtension(savePath, ".jpg");
            }
            else
            {
                fileName = Path.ChangeExtension(fileName, ".jpg");
                // With the dialog, the .jpg name is only the suggested file name; cancelling gives
                // an empty path and returns before the native export runs.
                savePath = FileUtils.SelectFilePath("导出为 JPEG 图片", "JPEG 图片文件(*.jpg;*.jpeg)|*.jpg;*.jpeg", fileName);
                if (string.IsNullOrEmpty(savePath)) return string.Empty;
            }

            IntPtr retPointer = IntPtr.Zero;
            Int32 retLength = 0;

            Int32 r = LibExportToFile(savePath, isExportOpen, out retPointer, out retLength);
            if (r == -1 && retPointer != IntPtr.Zero)
            {
                string retStr = GetPointerStr(retPointer, retLength);
                LibFreeReportForm();
                WpfCtrlUtils.ShowWarning(null, retStr, "报表错误-导出", MessageBoxButton.OK);
                return string.Empty;
            }
            // Success returns the path handed to the native export; failure and cancel both return
            // an empty string.
            return savePath;
        }

        /// <summary>
        /// 获取报表页数
        /// </summary>
        /// <returns></returns>
        public static Int32 InternalGetPageCount()
        {
            IntPtr retPointer = IntPtr.Zero;
            Int32 retLength = 0;

            // The page count is the return value itself, so -1 is both the error signal and what
            // the caller receives after the warning.
            Int32 r = LibGetPageCount(out retPointer, out retLength);
            if (r == -1 && retPointer != IntPtr.Zero)
            {
                string retStr = GetPointerStr(retPointer, retLength);
                WpfCtrlUtils.ShowWarning(null, retStr, "报表错误-获取页数", MessageBoxButton.OK);
            }
            return r;
        }

        /// <summary>
        /// 报表设计或生成为JPG
        /// </summary>
        /// <param name="isDesign">是否设计</param>
        /// <returns>所生成图片的流列表</returns>
        public static List<Stream> InternalDesignOrBuildJpeg(bool isDesign)
        {
            // A fresh GUID prefix keeps this call's output apart from earlier files in TempDir,
            // because the search below collects every JPEG whose name starts with that prefix.
            string fileMatch = Guid.NewGuid().ToString("N");
            string fileName = StringUtils.PathCombine(ClientEntry.TempDir, fileMatch + ".jpg");

            IntPtr retPointer = IntPtr.Zero;
            Int32 retLength = 0;
            Int32 r = 0;
            if (isDesign)
            {
                r = LibDesignReport(fileName, out retPointer, out retLength);
            }
            else
            {
                r = LibGetReportJpeg(fileName, out retPointer, out retLength);
            }
            if (r == -1 && retPointer != IntPtr.Zero)
            {
                string retStr = GetPointerStr(retPointer, retLength);
                LibFreeReportForm();
                string title = "报表错误-" + (isDesign ? "设计" : "生成图片");
                WpfCtrlUtils.ShowWarning(null, retStr, title, MessageBoxButton.OK);
                return null;
            }
            // Directory.GetFiles does not guarantee any order, so the streams follow whatever
            // order the file system lists. The JPEG files stay in TempDir; the returned streams
            // are in-memory copies, and null means no matching file was found.
            string[] files = Directory.GetFiles(ClientEntry.TempDir, fileMatch + "*.jpg");
            if (files.Length == 0) return null;

            List<Stream> strs = new List<Stream>();
            for (int i = 0; i < files.Length; i++)
            {
                strs.Add(new MemoryStream(File.ReadAllBytes(files[i])));
            }

            return strs;
        }

        #endregion

        #region 扩充

        /// <summary>
        /// 获取操作系统中所安装的打印机
        /// </summary>
        public static string[] GetPrinterNames()
        {
            List<string> prns = new List<string>();
            foreach (string printerName in System.Drawing.Printing.PrinterSettings.InstalledPrinters)
            {
                prns.Add(printerName);
            }
            return prns.ToArray();
        }

        /// <summary>
        /// 页面设置
        /// </summary>
        public static bool PageSetup(IPageBaseIntf parent, int connNo, string templateFiles, Dictionary<string, object> variables, ref string setupParams, bool isOverlap = false)
        {
            // Returns true only when the report loaded and the page-setup dialog ran (showDialog
            // 1), and setupParams is replaced even if page setup failed and returned "".
            // CloseWaitPrompt can run up to three times on one path, once before the dialog and
            // again in catch and finally, so it must tolerate repeated calls.
            try
            {
                if (parent != null) parent.ShowWaitPrompt(string.Empty);
                // A nonzero load result returns false without a message of its own;
                // InternalLoadReport has already shown any native error.
                if (InternalLoadReport(connNo, templateFiles, variables, false, isOverlap) == 0)
                {
                    if (parent != null) parent.CloseWaitPrompt();
                    setupParams = InternalPageSetup(setupParams, 1, 0);
                    return true;
                }
            }
            catch (Exception ex)
            {
                if (parent != null) parent.CloseWaitPrompt();
                WpfCtrlUtils.ShowWarning(null, "调用报表错误：" + ex.Message, "", MessageBoxButton.OK);
            }
            finally
            {
                if (parent != null) parent.CloseWaitPrompt();
            }
            return false;
        }

        /// <summary>
        /// 直接打印报表
        /// </summary>
        public static bool PrintReport(IPageBaseIntf parent, int connNo, string templateFiles, Dictionary<string, object> variables,
            ref string printName, ref string setupParams,
            bool isOverlap = false, bool isShowDialog = false, bool isShowPrompt = false)
        {
            try
            {
                if (parent != null) parent.ShowWaitPrompt(string.Empty);
                if (InternalLoadReport(connNo, templateFiles, variables, false, isOverlap) == 0)
                {
                    if (parent != null) parent.CloseWaitPrompt();
                    // A saved setup string is applied silently, while an empty or whitespace one
                    // opens the dialog. Either way the result overwrites setupParams before
                    // printing.
                    if (!string.IsNullOrWhiteSpace(setupParams))
                    {
                        setupParams = InternalPageSetup(setupParams, 0, 0);
                    }
                    else
                    {
                        setupParams = InternalPageSetup(setupParams, 1, 0);
                    }
                    string printedName = InternalPrintReport(printName, string.Empty, isShowDialog ? 1 : 0, isShowPrompt ? 1 : 0);
                    // An empty result counts as failure and leaves printName unchanged; otherwise
                    // the engine's returned name replaces it.
                    if (string.IsNullOrEmpty(printedName)) return false;
                    printName = printedName;
                    return true;
                }
            }
            catch (Exception ex)
            {
                if (parent != null) parent.CloseWaitPrompt();
                WpfCtrlUtils.ShowWarning(null, "调用报表错误：" + ex.Message, "", MessageBoxButton.OK);
            }
            finally
            {
                if (parent != null) parent.CloseWaitPrompt();
            }
            return false;
        }

        /// <summary>
        /// 直接预览报表
        /// </summary>
        public static void PreviewReport(IPageBaseIntf parent, string title, int connNo, string templateFiles, Dictionary<string, object> variables, bool isOverlap = false, bool canEdit = false, bool canPrint = true)
        {
            try
            {
                if (parent != null) parent.ShowWaitPrompt(string.Empty);
                if (InternalLoadReport(connNo, templateFiles, variables, false, isOverlap) == 0)
                {
                    if (parent != null) parent.CloseWaitPrompt();
                    // Runs only after a successful load; failures inside the preview are reported
                    // by InternalPreviewReport, and this method returns nothing either way.
                    InternalPreviewReport(title, canEdit, canPrint);
                }
            }
            catch (Exception ex)
            {
                if (parent != null) parent.CloseWaitPrompt();
                WpfCtrlUtils.ShowWarning(null, "调用报表错误：" + ex.Message, "", MessageBoxButton.OK);
            }
            finally
            {
                if (parent != null) parent.CloseWaitPrompt();
            }
        }

        /// <summary>
        /// 报表设计转为图片
        /// </summary>
        public static List<Stream> DesignToJpgStream(IPageBaseIntf parent, int connNo, string templateFiles, Dictionary<string, object> variables, bool isOverlap)
        {
            //必须同步锁，运行到这个函数会把线程让出去，导致线程顺序就乱了。异步时尤其要加锁
            if (!Monitor.TryEnter(_lockObj)) return null;
            // The lock check runs before this try, so the Monitor.Exit in finally only runs when
            // the lock was actually taken. This is the one wrapper that loads with isDesignCall
            // set to true.
            try
            {
                if (parent != null) parent.ShowWaitPrompt(string.Empty);
                if (InternalLoadReport(connNo, templateFiles, variables, true, isOverlap) == 0)
                {
                    if (parent != null) parent.CloseWaitPrompt();
                    return InternalDesignOrBuildJpeg(true);
                }
            }
            catch (Exception ex)
            {
                if (parent != null) parent.CloseWaitPrompt();
                WpfCtrlUtils.ShowWarning(null, "调用报表错误：" + ex.Message, "", MessageBoxButton.OK);
            }
            finally
            {
                if (parent != null) parent.CloseWaitPrompt();
                Monitor.Exit(_lockObj);
            }
            return null;
        }
        /// <summary>
        /// 加载报表后将每一个报表页生成JPEG流
        /// </summary>
        /// <param name="parent">指定父窗体，支持IPageBaseIntf接口即可</param>
        /// <param name="connNo">数据源连接号</param>
        /// <param name="templateFiles">模板文件列表，用“|”隔开</param>
        /// <param name="variables">变量列表</param>
        /// <param name="isOverlap">是否覆盖重复变量，false-增加，true-覆盖</param>
        /// <returns></returns>
        public static List<Stream> BuildToJpgStream(IPageBaseIntf parent, int connNo, string templateFiles, Dictionary<string, object> variables, bool isOverlap)
        {
            //必须同步锁，运行到这个函数会把线程让出去，导致线程顺序就乱了。异步时尤其要加锁
            if (!Monitor.TryEnter(_lockObj)) return null;
            try
            {
                if (parent != null) parent.ShowWaitPrompt(string.Empty);
                if (InternalLoadReport(connNo, templateFiles, variables, false, isOverlap) == 0)
                {
                    // Unlike DesignToJpgStream, the wait prompt stays up while the images are
                    // generated and is closed only in finally.
                    return InternalDesignOrBuildJpeg(false);
                }
            }
            catch (Exception ex)
            {
                if (parent != null) parent.CloseWaitPrompt();
                WpfCtrlUtils.ShowWarning(null, "调用报表错误：" + ex.Message, "", MessageBoxButton.OK);
            }
            finally
            {
                if (parent != null) parent.CloseWaitPrompt();

                Monitor.Exit(_lockObj);
            }
            return null;
        }
        
        /// <summary>
        /// 报表导出到文件
        /// </summary>
        /// <param name="fileName">文件名</param>
        /// <param name="isExportOpen">是否导出后打开，1-是，0-否</param>
        public static string ExportToFile(IPageBaseIntf parent, int connNo, string templateFiles, Dictionary<string, object> variables, bool isOverlap, bool isShowDialog, string fileName, bool isExportOpen)
        {
            string savedPath = string.Empty;
            //必须同步锁，运行到这个函数会把线程让出去，导致线程顺序就乱了。异步时尤其要加锁
            if (!Monitor.TryEnter(_lockObj)) return savedPath;
            try
            {
                if (parent != null) parent.ShowWaitPrompt(string.Empty);
                if (InternalLoadReport(connNo, templateFiles, variables, false, isOverlap) == 0)
                {
                    savedPath = InternalExportToFile(isShowDialog, fileName, isExportOpen);
                }
            }
            catch (Exception ex)
            {
                if (parent != null) parent.CloseWaitPrompt();
                WpfCtrlUtils.ShowWarning(null, "调用报表错误：" + ex.Message, "", MessageBoxButton.OK);
            }
            finally
            {
                if (parent != null) parent.CloseWaitPrompt();
                Monitor.Exit(_lockObj);
            }
            return savedPath;
        }

        #endregion
    }
}
