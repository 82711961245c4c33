/*
 * Appends timestamped entries to log files in the client log folder and reports errors by mail
 * through GlobalService. WriteSystemLog does all file work under one lock, so concurrent writers
 * do not interleave. The information and error writers each pick a fixed file name and call it.
 * When a file write fails, that failure is mailed instead, and the mail body carries machine and
 * version details plus the innermost exception.
 */
using Dorsavo.AppService;
using Dorsavo.Controls;
using Dorsavo.Utils;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security;
using System.Security.Principal;
using System.Text;

namespace Dorsavo.Common
{
    public static class LogRecorder
    {
        private static object _writeLock;

        static LogRecorder()
        {
            _writeLock = new object();
        }

        public static bool WriteSystemLog(string logFileName, string message)
        {
            lock (_writeLock)
            {
                // The folder is checked again here because it may have been removed since
                // ClientEntry created it at start-up.
                if (!Directory.Exists(ClientEntry.LogDir))
                {
                    Directory.CreateDirectory(ClientEntry.LogDir);
                }
                string fileName = StringUtils.PathCombine(ClientEntry.LogDir, logFileName);
                FileInfo info = new FileInfo(fileName);
                if (info.Exists)
                {
                    // The read-only flag is cleared first so neither the delete nor the later
                    // write is refused. Files over 10 MiB (0x400 × 0x400 × 10 = 10,485,760 bytes)
                    // are then deleted, so the next write starts a fresh file.
                    if (info.IsReadOnly)
                    {
                        info.IsReadOnly = false;
                    }
                    if (info.Length > (0x400 * 0x400 * 10L))     // 10M
                    {
                        info.Delete();
                    }
                }
                message = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + message + StringUtils.CRLF_STRING;
                try
                {
                    FileUtils.WriteTextFile(fileName, message);
                    return true;
                }
                catch (Exception exception)
                {
                    // A failed write returns whether the mail about that failure was sent, so true
                    // does not always mean the entry reached the file.
                    return LogRecorder.SendErrorMail(exception);
                }
            }
        }

        public static bool WriteInformationLog(string message)
        {
            return LogRecorder.WriteSystemLog("Information.log", message);
        }

        public static bool WriteErrorLog(Exception error, bool isSendMail)
        {
            bool ok = false;
            if (isSendMail)
            {
                ok = LogRecorder.SendErrorMail(error);
            }
            string errorMessage = StringUtils.CRLF_STRING + "错误描述(" + error.GetType().Name + ")：" + error.Message
                + StringUtils.CRLF_STRING + "方法名称：" + error.TargetSite
                + StringUtils.CRLF_STRING + "堆栈信息：" + StringUtils.CRLF_STRING + error.StackTrace;
            // The result is true if either the mail or the file write succeeded; with isSendMail
            // false it reflects only the file write.
            ok |= LogRecorder.WriteSystemLog("ErrorLog.log", errorMessage);
            return ok;
        }

        /// <summary>
        /// 发送错误邮件
        /// </summary>
        public static bool SendErrorMail(Exception ex)
        {
            string errSubject = "Client--" + ex.Message;
            string errContent = LogRecorder.GetErrorMessage(ex);
            return GlobalService.SendErrorMail(errSubject,errContent);
        }

        private static string GetErrorMessage(Exception error)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            builder.AppendLine("AppPath: " + ClientEntry.StartDir);
            builder.AppendLine("AppName: " + AboutUtils.AssemblyTitle);
            builder.AppendLine("AppVersion: " + AboutUtils.AssemblyVersion);
            builder.AppendLine("MachineName: " + Environment.MachineName);
            builder.AppendLine("OSVersion: " + Environment.OSVersion);
            builder.AppendLine("NetVersion: " + Environment.Version);
            builder.AppendLine("----错误信息".PadRight(40, '-'));
            // Only the innermost exception's message and stack go into the body; the outer message
            // appears only in the subject built by SendErrorMail.
            while (error.InnerException != null)
            {
                error = error.InnerException;
            }
            builder.AppendLine(error.Message);
            builder.AppendLine("\t" + error.StackTrace);
            builder.AppendLine();
            return builder.ToString();
        }
    }
}
