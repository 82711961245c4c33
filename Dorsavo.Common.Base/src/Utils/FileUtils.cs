/*
 * Groups file helpers: size, MD5, attribute checks, name validation and appending text, plus the
 * Microsoft.Win32 open and save dialogs and shell launching of files or URLs through Process. The
 * two open-file pickers share SelectFiles. The StartProcess overload without errMsg forwards to
 * the one with it and discards the message.
 */
using System.Diagnostics;
using System.IO;
using System;
using Microsoft.Win32;

namespace Dorsavo.Utils
{
	/// <summary>
	/// 文件助手类
	/// </summary>
	public static class FileUtils
	{
		#region 文件属性

		/// <summary>
		/// 文件大小（字节）
		/// </summary>
		public static long GetFileSize(string fileName)
		{
			// FileInfo.Length throws FileNotFoundException when the file is missing, unlike
			// GetFileMD5.
			return new FileInfo(fileName).Length;
		}

		/// <summary>
		/// 文件的MD5摘要（16进制字符串），文件不存在时为空串
		/// </summary>
		public static string GetFileMD5(string fileName)
		{
			if (!File.Exists(fileName)) return string.Empty;
			return Algorism.MD5FileStr(fileName);
		}

		/// <summary>
		/// 文件是否只读
		/// </summary>
		public static bool IsReadOnly(string fileName)
		{
			// The upgraders ask before a file is first written: a missing file is not read-only.
			return File.Exists(fileName) && (File.GetAttributes(fileName) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly;
		}

		/// <summary>
		/// 去掉文件的只读属性
		/// </summary>
		public static void RemoveReadOnly(string fileName)
		{
			if (!File.Exists(fileName)) return;
			FileAttributes attrs = File.GetAttributes(fileName);
			if ((attrs & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
			{
				// Only the ReadOnly bit is cleared; other attributes such as Hidden are written
				// back unchanged.
				File.SetAttributes(fileName, attrs & ~FileAttributes.ReadOnly);
			}
		}

		/// <summary>
		/// 是否合法的目录名（不含路径分隔符等非法字符）
		/// </summary>
		public static bool IsValidDirName(string name)
		{
			return IsValidFileName(name);
		}

		/// <summary>
		/// 是否合法的文件名（不含路径分隔符等非法字符）
		/// </summary>
		public static bool IsValidFileName(string name)
		{
			// The explicit list rejects these characters even where the platform's invalid-name
			// list lacks some of them; whitespace-only names also fail.
			return !string.IsNullOrWhiteSpace(name) && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
				&& name.IndexOfAny(new char[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }) < 0;
		}

		/// <summary>
		/// 追加文本到文件，文件不存在时创建
		/// </summary>
		public static void WriteTextFile(string fileName, string text)
		{
			File.AppendAllText(fileName, text, StringUtils.DefaultEncoding);
		}

		#endregion

		#region 文件选择

		/// <summary>
		/// 选择一个文件，取消时返回空串
		/// </summary>
		public static string SelectFilePath(string title, string filter, string fileName = "")
		{
			string[] files = SelectFiles(title, filter, fileName, false);
			return files.Length > 0 ? files[0] : string.Empty;
		}

		/// <summary>
		/// 选择多个文件，取消时返回空数组
		/// </summary>
		public static string[] SelectFilePaths(string title, string filter, string fileName = "")
		{
			return SelectFiles(title, filter, fileName, true);
		}

		private static string[] SelectFiles(string title, string filter, string fileName, bool multiselect)
		{
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.Title = title;
			dlg.Filter = filter;
			dlg.FileName = fileName;
			dlg.Multiselect = multiselect;
			// ShowDialog returns bool?, so false and null both count as cancel; FileNames holds
			// one path when Multiselect is off.
			return dlg.ShowDialog() == true ? dlg.FileNames : new string[0];
		}

		/// <summary>
		/// 选择保存的文件，取消时返回空串
		/// </summary>
		public static string SaveFilePath(string title, string filter, string fileName = "")
		{
			SaveFileDialog dlg = new SaveFileDialog();
			dlg.Title = title;
			dlg.Filter = filter;
			dlg.FileName = fileName;
			return dlg.ShowDialog() == true ? dlg.FileName : string.Empty;
		}

		#endregion

		#region 启动进程

		/// <summary>
		/// 打开文件或网址，exited不为空时在进程退出后调用
		/// </summary>
		public static bool StartProcess(string fileName, string arguments, bool waitForExit, EventHandler exited)
		{
			string errMsg = string.Empty;
			return StartProcess(fileName, arguments, waitForExit, ref errMsg, exited);
		}

		/// <summary>
		/// 打开文件或网址，失败时返回false并在errMsg中给出原因
		/// </summary>
		public static bool StartProcess(string fileName, string arguments, bool waitForExit, ref string errMsg, EventHandler exited = null)
		{
			try
			{
				Process proc = new Process();
				proc.StartInfo.FileName = fileName;
				proc.StartInfo.Arguments = arguments;
				// Shell execution lets fileName be a document or URL opened by its associated
				// program, not only an executable.
				proc.StartInfo.UseShellExecute = true;
				if (exited != null)
				{
					// Without EnableRaisingEvents the Exited event is never raised.
					proc.EnableRaisingEvents = true;
					proc.Exited += exited;
				}
				proc.Start();
				if (waitForExit)
				{
					// Blocks the calling thread until the started process ends.
					proc.WaitForExit();
				}
				return true;
			}
			catch (Exception ex)
			{
				// Any exception from setting up or starting the process, including a missing file,
				// is turned into a false result.
				errMsg = ex.Message;
				return false;
			}
		}

		#endregion
	}
}
