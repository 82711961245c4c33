/*
 * Checks an update server for a manifest of files and compares each entry with the local install
 * by MD5. Changed files are downloaded into a $$Temp folder with resumable chunked requests, and
 * they are moved into place when the WPF application exits. BeginUpgrade drives the whole
 * sequence: fetch the manifest, validate its paths, classify each entry, save the trimmed
 * manifest, download, then let UpgradeToLocal decide whether to hook Application.Exit. Progress is
 * carried in each UpgradeFile's Flag and Position. The static IsRunning flag is polled between
 * steps, so clearing it from other code makes the next check throw.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Threading;
using System.Windows;
using Dorsavo.Common;
using Dorsavo.Utils;
using Dorsavo.Windows;
using Dorsavo.HotService;
using Dorsavo.HotService.Upgrade;
using Dorsavo.Client.Upgrade.Utils;

namespace Dorsavo.Client.Upgrade
{
    public sealed class AutoUpgrader
    {
        /// <summary>
        /// Sent with every request; the FuncNo parameter tells the requests apart, with "1000" for
        /// the manifest and "2000" for a file chunk.
        /// </summary>
        static readonly int ServiceNo = 1000;

        /// <summary>
        /// 大厅客户端服务器地址
        /// </summary>
        public static string ServerAddr { get; set; } = "127.0.0.1";
        /// <summary>
        /// 大厅客户端服务器通讯端口
        /// </summary>
        public static int Port { get; set; } = 8000;
        /// <summary>
        /// Shared by all instances. OnStateEvent sets it true on Begining and false on Ended, and
        /// every cancellation check reads it.
        /// </summary>
        internal static bool IsRunning = false;
        internal static bool IsExiting = false;

        /// <summary>
        /// 是否用户手动更新
        /// </summary>
        public bool IsManual { get; set; }
        private string LocalPath { get; set; }
        private string TempDirectory { get; set; }
        private string TempFilePath { get; set; }
        private UpgradeFiles LocalFiles { get; set; }
        private UpgradeFiles ServerFiles { get; set; }
        internal string LastStatePrompt;

        /// <summary>
        /// Both temp paths are derived from the start directory, so the manifest copy lives inside
        /// the temp folder and is removed along with it in Application_Exit.
        /// </summary>
        public AutoUpgrader()
        {
            LocalPath = ClientEntry.StartDir;
            TempDirectory = StringUtils.PathCombine(LocalPath, "$$Temp");
            TempFilePath = StringUtils.PathCombine(TempDirectory, UpgradeFiles.ConfigFile);
        }

        public event Action<AutoUpgrader, CompleteFlag, string> StateEvent;
        /// <summary>
        /// The prompt and IsRunning are updated before handlers run, so a handler that reads
        /// LastStatePrompt or IsRunning sees the new state.
        /// </summary>
        private void OnStateEvent(CompleteFlag flag, string state)
        {
            LastStatePrompt = state;
            if (flag == CompleteFlag.Begining) IsRunning = true;
            else if (flag == CompleteFlag.Ended) IsRunning = false;
            if (StateEvent != null) StateEvent(this, flag, state);
        }

        public event Action<int, string, string, int> FileProgress;
        /// <summary>
        /// totalCount is the size of the manifest collection, not the index of the current file.
        /// </summary>
        private void OnFileProgress(int totalCount, string fileName, string sizeStr, int per)
        {
            if (FileProgress != null) FileProgress(totalCount, fileName, sizeStr, per);
        }

        /// <summary>
        /// Runs synchronously on the calling thread. Failures and cancellation surface as
        /// exceptions without an Ended state being raised, so the caller has to report them itself.
        /// </summary>
        public void BeginUpgrade()
        {
            OnStateEvent(CompleteFlag.Begining, "检查更新文件．．．");
            byte[] fileContent;
            using (CommClient client = new CommClient())
            {
                client.SendTimeout = 60;
                client.ReceiveTimeout = 120;
                client.ServerAddr = ServerAddr;
                client.Port = Port;
                client.SendParam["FuncNo"] = "1000";
                if (!client.Connect()) throw client.LastException;
                int r = client.Send(ServiceNo, string.Empty);
                if (r != 0) throw client.LastException;
                if (!IsRunning) throw new TelleraException("更新已被取消！");
                r = client.Receive(out fileContent);
                if (r != 0) throw client.LastException;
                if (!IsRunning) throw new TelleraException("更新已被取消！");
                // An empty manifest reply ends the check with no upgrade and skips all later
                // steps.
                if (fileContent == null || fileContent.Length == 0)
                {
                    OnStateEvent(CompleteFlag.Ended, "当前系统已经是最新版本！");
                    return;
                }
            }
            // A manifest saved by an earlier, interrupted run. IsTempFileExists uses it to decide
            // whether a partial temp file came from the same server version.
            if (File.Exists(TempFilePath))
            {
                LocalFiles = new UpgradeFiles();
                using (FileStream fsCfg = File.OpenRead(TempFilePath))
                {
                    LocalFiles.ReadFromStream(fsCfg);
                }
            }
            ServerFiles = new UpgradeFiles();
            using (MemoryStream ms = new MemoryStream(fileContent))
            {
                ServerFiles.ReadFromStream(ms);
            }
            if (!IsRunning) throw new TelleraException("更新已被取消！");

            bool needUpgrade = false;
            bool hasTemp = false;
            // All names are validated before any file is hashed or written, so one bad entry
            // aborts the run untouched. For example, a name such as "..\x.dll" resolves outside
            // both folders and throws.
            foreach (UpgradeFile file in ServerFiles)
            {
                if (string.IsNullOrEmpty(file.Name)
                    || !IsInsideDirectory(LocalPath, StringUtils.PathCombine(LocalPath, file.Name))
                    || !IsInsideDirectory(TempDirectory, StringUtils.PathCombine(TempDirectory, file.Name)))
                {
                    throw new TelleraException("更新文件路径无效：" + file.Name);
                }
            }
            // IsLocalNeedDownload marks up-to-date files None. For files that differ,
            // IsTempFileExists then sets NeedDown or TempExists and may set a resume Position.
            foreach (UpgradeFile file in ServerFiles)
            {
                if (IsLocalNeedDownload(file))
                {
                    needUpgrade = true;
                    hasTemp |= IsTempFileExists(file);
                }
                if (!IsRunning) throw new TelleraException("更新已被取消！");
            }
            if (needUpgrade)
            {
                if (!Directory.Exists(TempDirectory)) Directory.CreateDirectory(TempDirectory);
                // The loop runs backwards so RemoveAt does not shift entries that are still
                // unvisited. Afterwards the collection lists only files to replace, which the
                // count test in UpgradeToLocal depends on.
                for (int i = ServerFiles.Count - 1; i >= 0; i--)
                {
                    if (ServerFiles[i].Flag == UpgradeFlag.None) ServerFiles.RemoveAt(i); 
                }
                //覆盖配置文件
                if (FileUtils.IsReadOnly(TempFilePath)) FileUtils.RemoveReadOnly(TempFilePath);
                // The manifest is written before any download starts, so a run that is cut off
                // leaves it behind as LocalFiles for the next attempt.
                using (FileStream fsCfg = new FileStream(TempFilePath, FileMode.Create, FileAccess.Write))
                {
                    ServerFiles.SaveToStream(fsCfg);
                }
                OnStateEvent(CompleteFlag.Downing, "下载更新文件．．．");
                // TempExists entries already have a complete, matching temp copy and are not
                // fetched again.
                foreach (UpgradeFile file in ServerFiles)
                {
                    if (file.Flag == UpgradeFlag.NeedDown)
                    {
                        BeginDownloadFile(file);
                    }
                }
                OnStateEvent(CompleteFlag.Downing, "更新程序文件．．．");
                UpgradeToLocal();
            }
            else
            {
                OnStateEvent(CompleteFlag.Ended, "当前系统已经是最新版本！");
            }
        }

        /// <summary>
        /// Both paths are made absolute, and the root gets a trailing separator. This keeps
        /// "C:\App2\x" from matching root "C:\App". The comparison ignores case, and an empty
        /// baseDir means the current directory.
        /// </summary>
        private static bool IsInsideDirectory(string baseDir, string path)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path);
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A missing file always needs download. A matching hash marks the entry None; a mismatch
        /// leaves Flag for IsTempFileExists to set.
        /// </summary>
        private bool IsLocalNeedDownload(UpgradeFile file)
        {
            string path = StringUtils.PathCombine(LocalPath, file.Name);
            if (!File.Exists(path)) return true;

            string localMD5 = Algorism.MD5FileStr(path);
            string serverMD5 = file.FileMD5;
            if (localMD5 != serverMD5)
            {
                return true;
            }
            else
            {
                file.Flag = UpgradeFlag.None;
                return false;
            }
        }

        /// <summary>
        /// Returns true when the temp copy can be used, either complete (TempExists) or resumable.
        /// Resuming is allowed only if the previous manifest has the same name, ignoring case, with
        /// the same MD5. In that case Position becomes the temp file's length; for example, 40960
        /// bytes on disk means the next request starts at 40960.
        /// </summary>
        private bool IsTempFileExists(UpgradeFile file)
        {
            string path = StringUtils.PathCombine(TempDirectory, file.Name);
            if (!File.Exists(path))
            {
                file.Flag = UpgradeFlag.NeedDown;
                return false;
            }

            string tempMD5 = Algorism.MD5FileStr(path);
            string serverMD5 = file.FileMD5;
            if (tempMD5 != serverMD5)
            {
                if (LocalFiles != null)
                {
                    foreach (UpgradeFile localFile in LocalFiles)
                    {
                        if (string.Compare(localFile.Name, file.Name, true) == 0)
                        {
                            if (localFile.FileMD5 == file.FileMD5)
                            {
                                file.Flag = UpgradeFlag.NeedDown;
                                FileInfo fi = new FileInfo(path);
                                file.Position = fi.Length;
                                return true;
                            }
                            // A same-named entry with a different MD5 ends the search, and the
                            // file is downloaded from its current Position.
                            break;
                        }
                    }
                }
                file.Flag = UpgradeFlag.NeedDown;
                return false;
            }
            else
            {
                file.Flag = UpgradeFlag.TempExists;
                return true;
            }
        }

        /// <summary>
        /// Rounds up to whole kilobytes: 1500 bytes gives 1.46, then 2, so "2 KB". Zero gives "0
        /// KB".
        /// </summary>
        private static string GetSizeStr(long byteSize)
        {
            double kSize = Math.Ceiling(byteSize / 1024.0);
            return kSize.ToString("N0") + " KB";
        }

        /// <summary>
        /// Zero-length files are written as empty without contacting the server. Other files are
        /// fetched over one connection, and each request sends the current Position. Each reply
        /// carries FileTime as ticks and FileOver, and the loop stops once SaveToFile returns 0.
        /// </summary>
        private void BeginDownloadFile(UpgradeFile file)
        {
            if (!IsRunning) throw new TelleraException("更新已被取消！");
            OnFileProgress(file.Parent.Count, file.Name, GetSizeStr(file.FileSize), 0);
            if (file.FileSize == 0L)
            {
                SaveToFile(file, null, file.LastWriteTime, true);
                OnFileProgress(file.Parent.Count, file.Name, GetSizeStr(file.FileSize), 100);
            }
            else
            {
                using (CommClient client = new CommClient())
                {
                    client.SendTimeout = 60;
                    client.ReceiveTimeout = 120;
                    client.ServerAddr = ServerAddr;
                    client.Port = Port;
                    client.SendParam["FuncNo"] = "2000";
                    client.SendParam["FileName"] = file.Name;
                    if (!client.Connect()) throw client.LastException;
                    while (true)
                    {
                        if (!IsRunning) throw new TelleraException("更新已被取消！");
                        client.SendParam["Position"] = file.Position.ToString();
                        int r = client.Send(ServiceNo, string.Empty);
                        if (r != 0) throw client.LastException;
                        if (!IsRunning) throw new TelleraException("更新已被取消！");

                        byte[] fileContent;
                        r = client.Receive(out fileContent);
                        if (r != 0) throw client.LastException;
                        if (!IsRunning) throw new TelleraException("更新已被取消！");

                        // Missing or malformed FileTime or FileOver parameters throw here, which
                        // aborts the upgrade.
                        DateTime fileTime = new DateTime(long.Parse(client.ReceivedParam["FileTime"]));
                        bool fileOver = bool.Parse(client.ReceivedParam["FileOver"]);
                        r = this.SaveToFile(file, fileContent, fileTime, fileOver);

                        // FileSize is nonzero in this branch, and the product is computed in long.
                        // For example, Position 51200 of 204800 gives 25.
                        int per = (int)((file.Position * 100) / file.FileSize);
                        OnFileProgress(file.Parent.Count, file.Name, GetSizeStr(file.FileSize), per);

                        if (r == 0)
                        {
                            break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Position 0 truncates the temp file; otherwise the chunk is appended. This is why
        /// Position must equal the temp file's length. Returns 0 and marks TempExists when the
        /// server signals the end, and returns 1 to request another chunk.
        /// </summary>
        private int SaveToFile(UpgradeFile file, byte[] fileContent, DateTime fileTime, bool fileOver)
        {
            string filePath = StringUtils.PathCombine(TempDirectory, file.Name);
            string dir = Path.GetDirectoryName(filePath);
            if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
            if (FileUtils.IsReadOnly(filePath)) FileUtils.RemoveReadOnly(filePath);
            FileStream fs;
            if (file.Position == 0L)
                fs = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None);
            else
                fs = new FileStream(filePath, FileMode.Append, FileAccess.Write, FileShare.None);
            try
            {
                if (fileContent != null && fileContent.Length > 0)
                {
                    fs.Write(fileContent, 0, fileContent.Length);
                    fs.Flush();
                    file.Position += fileContent.Length;
                }
                if (fileOver)
                {
                    file.Flag = UpgradeFlag.TempExists;
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
            finally
            {
                fs.Dispose();
                // The write time is applied only after the stream is closed, so later writes
                // cannot overwrite it. DateTime.MinValue skips setting it.
                if (fileTime != DateTime.MinValue) File.SetLastWriteTime(filePath, fileTime);
            }
        }

        /// <summary>
        /// The upgrade is scheduled only when every remaining entry is TempExists. Otherwise the
        /// manifest is rewritten with its current flags and positions, and the user is asked to
        /// retry.
        /// </summary>
        private void UpgradeToLocal()
        {
            int tmpCount = 0;
            foreach (UpgradeFile file in ServerFiles)
            {
                if (file.Flag == UpgradeFlag.TempExists) tmpCount++;
            }
            if (tmpCount == ServerFiles.Count)
            {
                // The Exit subscription is made through the application's dispatcher. Removing the
                // handler before adding it keeps a single subscription if this runs more than
                // once.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    Application.Current.Exit -= Application_Exit;
                    Application.Current.Exit += Application_Exit;
                }));
                OnStateEvent(CompleteFlag.Ended, "下载完成，关闭后自动更新．");
            }
            else
            {
                using (FileStream fsCfg = new FileStream(TempFilePath, FileMode.Create, FileAccess.Write))
                {
                    ServerFiles.SaveToStream(fsCfg);
                }
                OnStateEvent(CompleteFlag.Ended, "更新未完成，请再次尝试更新！");
            }
        }

        private Timer _closeTimer;
        /// <summary>
        /// Replaces each target file while the application shuts down, then empties the temp folder
        /// but keeps the folder itself. Errors while clearing are ignored, and the saved manifest
        /// is deleted with the rest.
        /// </summary>
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            IsExiting = true;
            if (_closeTimer != null)
            {
                _closeTimer.Dispose();
                _closeTimer = null;
            }
            foreach (UpgradeFile file in ServerFiles)
            {
                OverwriteFile(file);
            }
            try
            {
                string[] fileList = Directory.GetFiles(TempDirectory, "*", SearchOption.AllDirectories);
                foreach (string f in fileList)
                {
                    File.Delete(f);
                }
                string[] dirList = Directory.GetDirectories(TempDirectory);
                foreach (string d in dirList)
                {
                    Directory.Delete(d, true);
                }
            }
            catch { } 
        }

        /// <summary>
        /// The old target is first renamed to .tmp, and any leftover .tmp is removed, because
        /// File.Move throws when its destination exists. Only then is the new file moved in. Files
        /// ending in .ocx are re-registered silently with regsvr32.
        /// </summary>
        private void OverwriteFile(UpgradeFile file)
        {
            string tmpFilePath = StringUtils.PathCombine(TempDirectory, file.Name);
            if (!File.Exists(tmpFilePath)) return;

            string destFilePath = StringUtils.PathCombine(LocalPath, file.Name);
            string destDir = Path.GetDirectoryName(destFilePath);
            if (!Directory.Exists(destDir)) Directory.CreateDirectory(destDir);
            string tmpName = destFilePath + ".tmp";
            if (File.Exists(tmpName))
            {
                if (FileUtils.IsReadOnly(tmpName)) FileUtils.RemoveReadOnly(tmpName);
                File.Delete(tmpName);
            }
            if (File.Exists(destFilePath)) File.Move(destFilePath, tmpName);
            File.Move(tmpFilePath, destFilePath);

            if (string.Compare(Path.GetExtension(destFilePath), ".ocx", true) == 0)
            {
                try
                {
                    System.Diagnostics.Process.Start("Regsvr32.exe", string.Format("/s \"{0}\"", destFilePath));
                }
                catch { }
            }
            file.Flag = UpgradeFlag.UpgradeOK;

            if (File.Exists(tmpName))
            {
                try
                {
                    File.Delete(tmpName);
                }
                catch
                {
                    // If the old file cannot be deleted now, DeleteFile hands its removal to a
                    // separate process.
                    DeleteFile(tmpName);
                }
            }
        }

        /// <summary>
        /// Writes a uniquely named batch file next to the target and starts it hidden, with that
        /// folder as working directory so the bare file names resolve. The script retries del until
        /// the file is gone, then deletes itself.
        /// </summary>
        private static void DeleteFile(string filePath)
        {
            if (FileUtils.IsReadOnly(filePath)) FileUtils.RemoveReadOnly(filePath);
            string dir = Path.GetDirectoryName(filePath);
            string bat = StringUtils.PathCombine(dir, "$$" + Guid.NewGuid().ToString("N") + ".bat");
            StringBuilder script = new StringBuilder();
            script.AppendLine(":try");
            script.AppendLine("del \"" + Path.GetFileName(filePath) + "\"");
            script.AppendLine("if exist \"" + Path.GetFileName(filePath) + "\" goto try");
            script.AppendLine("del \"" + Path.GetFileName(bat) + "\"");
            File.WriteAllText(bat, script.ToString(), Encoding.UTF8);

            System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo(bat);
            psi.WorkingDirectory = dir;
            psi.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
            System.Diagnostics.Process.Start(psi);
        }
    }
}
