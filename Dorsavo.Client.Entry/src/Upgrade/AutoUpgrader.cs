/*
 * Checks a server for changed client files, downloads them in resumable chunks into a "$$Temp"
 * folder, and moves them into the program folder when the WPF application exits. BeginUpgrade
 * drives the run: it fetches the server's file list, compares each entry's MD5 with the local copy
 * and any temp copy, saves the pending list as UpgradeFiles.xml, downloads, then calls
 * UpgradeToLocal. Once every pending file is complete, a timer asks the user whether to update
 * now, and the Exit handler swaps the files, clears the temp folder and may start a restart
 * helper. The static IsRunning flag is shared: the Begining and Ended states set it, and the run
 * throws a cancel exception whenever it is found false.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.IO;
using System.Diagnostics;

using Dorsavo.AppService;
using Dorsavo.HotService;
using Dorsavo.HotService.Upgrade;
using Dorsavo.Common;
using Dorsavo.Utils;
using Dorsavo.Windows;
using System.Threading;

namespace Dorsavo.Client.Upgrade
{
    /// <summary>
    /// 自动更新类。
    /// </summary>
    public sealed class AutoUpgrader
    {
        #region 事件区域

        public event Action<AutoUpgrader/*sender*/, CompleteFlag/*flag*/, string/*state*/> StateEvent;
        private void OnStateEvent(CompleteFlag flag, string state)
        {
            this.LastStatePrompt = state;

            // IsRunning is static, so these states toggle it for every instance, and every cancel
            // check in the download path reads it.
            if (flag == CompleteFlag.Begining) IsRunning = true;
            else if (flag == CompleteFlag.Ended) IsRunning = false;

            if (StateEvent != null)
                StateEvent(this, flag, state);
        }
        internal string LastStatePrompt;

        /// <summary>
        /// The first argument is the total number of entries in the file's list, not the current
        /// file's index; the last is a percentage from 0 to 100.
        /// </summary>
        public event Action<int/*fileCount*/, string/*fileName*/, string/*size*/, int/*per*/> FileProgress;
        private void OnFileProgress(int totalCount, string fileName, string sizeStr, int per)
        {
            if (FileProgress != null)
                FileProgress(totalCount, fileName, sizeStr, per);
        }

        #endregion

        #region 属性区域

        /// <summary>
        /// Static, so every connection opened by any instance uses this address and port.
        /// </summary>
        public static string ServerAddr { get; set; } = "127.0.0.1";

        public static int Port { get; set; } = 8000;

        public bool IsManual { get; set; }

        #endregion

        #region 成员区域

        /// <summary>
        /// Passed to every Send, for both the list request and chunk requests; the FuncNo send
        /// parameter is what differs between them.
        /// </summary>
        private static readonly int ServiceNo = 1000;

        internal static bool IsRunning = false;
        internal static bool IsExiting = false;
        /// <summary>
        /// Set by the user's answer in Close_Callback and read at exit to decide whether
        /// RestartApplication runs.
        /// </summary>
        private static bool IsRestartApp = false;

        private string LocalPath { get; set; }
        private string TempDirectory { get; set; }
        private string TempFilePath { get; set; }
        private UpgradeFiles LocalFiles { get; set; }
        private UpgradeFiles ServerFiles { get; set; }
        private Timer _closeTimer = null;
        private const int WM_CLOSE = 0x0010;

        #endregion

        #region 构造函数

        public AutoUpgrader()
        {
            // The temp folder sits under the start folder and holds the pending-file record, so
            // clearing the temp folder at exit removes that record too.
            this.LocalPath = ClientEntry.StartDir;

            this.TempDirectory = StringUtils.PathCombine(this.LocalPath, "$$Temp");
            this.TempFilePath = StringUtils.PathCombine(this.TempDirectory, "UpgradeFiles.xml");
        }

        #endregion

        #region 方法区域

        #region 升级

        /// <summary>
        /// 开始升级
        /// </summary>
        public void BeginUpgrade()
        {
            // 1、读取服务器的更新状态
            OnStateEvent(CompleteFlag.Begining, "检查更新文件．．．");

            byte[] serverBytes; // 服务器的更新状态文件
            bool isDown; // 是否需要更新
            // Step 1 sends an empty request tagged FuncNo 1000 and receives the server's file list
            // as bytes. A nonzero return code rethrows the client's last exception. An empty reply
            // ends the run as up to date, and the Ended state clears IsRunning. IsRunning is
            // checked between steps so that clearing it stops the run by throwing.
            using (CommClient client = new CommClient())
            {
                client.SendTimeout = 60;  // 发送1分钟超时
                client.ReceiveTimeout = 120;//接收2分钟超时
                client.ServerAddr = ServerAddr;
                client.Port = Port;
                client.SendParam["FuncNo"] = "1000";

                if (!client.Connect()) throw client.LastException;

                int code = client.Send(ServiceNo, string.Empty);
                if (code != 0)
                    throw client.LastException;

                if (!IsRunning) throw new TelleraException("更新已被取消！");

                code = client.Receive(out serverBytes);
                if (code != 0)
                    throw client.LastException;

                if (!IsRunning) throw new TelleraException("更新已被取消！");

                if (serverBytes == null || serverBytes.Length == 0)
                {
                    OnStateEvent(CompleteFlag.Ended, "当前系统已经是最新版本！");
                    return;
                }
            }

            // 2、获取本地的更新状态
            if (File.Exists(this.TempFilePath))
            {
                // Record left by an earlier unfinished run. IsTempFileExists uses it to decide
                // whether a partial temp file may be resumed.
                this.LocalFiles = new UpgradeFiles();
                using (FileStream stream = File.OpenRead(this.TempFilePath))
                {
                    this.LocalFiles.ReadFromStream(stream);
                }
            }

            // 3、比较更新状态，进行文件下载
            this.ServerFiles = new UpgradeFiles();
            using (MemoryStream stream = new MemoryStream(serverBytes))
            {
                this.ServerFiles.ReadFromStream(stream);
            }
            if (!IsRunning) throw new TelleraException("更新已被取消！");

            // An entry whose local MD5 matches is marked None. Otherwise IsTempFileExists marks it
            // NeedDown or TempExists and may set a resume position.
            isDown = false;
            bool hasTempFile = false;
            foreach (UpgradeFile file in this.ServerFiles)
            {
                if (IsLocalNeedDownload(file))
                {
                    isDown = true;
                    hasTempFile |= IsTempFileExists(file);
                }
                if (!IsRunning) throw new TelleraException("更新已被取消！");
            }

            if (isDown)
            {
                if (!Directory.Exists(this.TempDirectory)) Directory.CreateDirectory(this.TempDirectory);

                // 清除未更新的文件内容
                for (int i = this.ServerFiles.Count - 1; i >= 0; i--)
                {
                    // The loop walks backwards so RemoveAt does not shift entries not yet visited.
                    // Afterwards ServerFiles holds only files still needing work, which is the
                    // total UpgradeToLocal counts against.
                    if (this.ServerFiles[i].Flag == UpgradeFlag.None) this.ServerFiles.RemoveAt(i);
                }

                // 写入临时文件
                if (FileUtils.IsReadOnly(this.TempFilePath)) FileUtils.RemoveReadOnly(this.TempFilePath);
                // The list is saved before downloading so a later run can read it back as
                // LocalFiles.
                using (FileStream stream = new FileStream(this.TempFilePath, FileMode.Create, FileAccess.Write))
                {
                    this.ServerFiles.SaveToStream(stream);
                }

                // 开始进行下载
                int fileCount = 0;
                foreach (UpgradeFile file in this.ServerFiles)
                {
                    if (file.Flag == UpgradeFlag.NeedDown)
                        fileCount++;
                }

                OnStateEvent(CompleteFlag.Downing, "下载更新文件．．．");
                // Entries already marked TempExists are skipped. Each NeedDown entry is fetched in
                // turn over its own connection.
                foreach (UpgradeFile file in this.ServerFiles)
                {
                    if (file.Flag == UpgradeFlag.NeedDown)
                    {
                        BeginDownloadFile(file);
                    }
                }

                OnStateEvent(CompleteFlag.Downing, "更新程序文件．．．");
                // 进行文件覆盖操作，需要重新启动程序
                UpgradeToLocal();
            }
            else
            {
                OnStateEvent(CompleteFlag.Ended, "当前系统已经是最新版本！");
            }
        }

        #region 文件处理 - 判断文件、下载文件、保存文件
        /// <summary>
        /// Resolves the combined path and the base folder to full paths and throws unless the
        /// result starts with the base plus a separator, ignoring case. For example, base C:\App
        /// with ..\x.dll resolves to C:\x.dll and is rejected. With sub\x.dll it returns the
        /// combined C:\App\sub\x.dll.
        /// </summary>
        private static string CombineInDirectory(string baseDir, string fileName)
        {
            string combined = StringUtils.PathCombine(baseDir, fileName);
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(combined);
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                throw new TelleraException("更新文件名无效：" + fileName);
            return combined;
        }

        /// <summary>
        /// Returns true when the local file is missing or its MD5 string differs, leaving the flag
        /// for IsTempFileExists to set. A match marks the entry None, so it is dropped from the
        /// list later.
        /// </summary>
        private bool IsLocalNeedDownload(UpgradeFile file)
        {
            string filePath = CombineInDirectory(this.LocalPath, file.Name);

            if (!File.Exists(filePath))
                return true;

            string localMD5 = Algorism.MD5FileStr(filePath);
            string serverMD5 = file.FileMD5;
            if (localMD5 != serverMD5)
                return true;

            file.Flag = UpgradeFlag.None;
            return false;
        }

        /// <summary>
        /// Returns true when a usable temp copy exists. A complete copy whose MD5 equals the
        /// server's gets flag TempExists. A partial copy to resume gets NeedDown, with Position set
        /// to its length.
        /// </summary>
        private bool IsTempFileExists(UpgradeFile file)
        {
            string tempPath = CombineInDirectory(this.TempDirectory, file.Name);

            if (!File.Exists(tempPath))
            {
                file.Flag = UpgradeFlag.NeedDown;
                return false;
            }

            string tempMD5 = Algorism.MD5FileStr(tempPath);
            string serverMD5 = file.FileMD5;
            if (tempMD5 != serverMD5)
            {
                // 这里要注意：有的临时文件中，存在要更新的文件相同，但是大小不同的情况
                // 而客户机的本地临时文件是以客户机的更新记录为准
                if (this.LocalFiles != null)
                {
                    foreach (UpgradeFile local in this.LocalFiles)
                    {
                        if (string.Compare(local.Name, file.Name, true) == 0)
                        {
                            if (local.FileMD5 == file.FileMD5)
                            {
                                file.Flag = UpgradeFlag.NeedDown;
                                FileInfo tempInfo = new FileInfo(tempPath);
                                file.Position = tempInfo.Length;
                                return true;
                            }
                            break;
                        }
                    }
                }

                file.Flag = UpgradeFlag.NeedDown;
                return false;
            }

            file.Flag = UpgradeFlag.TempExists;
            return true;
        }

        /// <summary>
        /// Rounds up to whole kilobytes, using the current culture's group separators. For example,
        /// 1500 bytes gives 1.46, ceiling 2, "2 KB", and 0 bytes gives "0 KB".
        /// </summary>
        private static string GetSizeStr(long byteSize)
        {
            double kBSize = Math.Ceiling(byteSize / 1024.0);
            return kBSize.ToString("N0") + " KB";
        }

        private void BeginDownloadFile(UpgradeFile file)
        {
            if (!IsRunning) throw new TelleraException("更新已被取消！");

            OnFileProgress(file.Parent.Count, file.Name, GetSizeStr(file.FileSize), 0);

            // 7.2.1 文件大小为0时，创建一个空的文件。
            if (file.FileSize == 0)
            {
                // An empty file needs no server request: null content with fileOver true creates
                // the temp file and marks it TempExists.
                SaveToFile(file, null, file.LastWriteTime, true);
                OnFileProgress(file.Parent.Count, file.Name, GetSizeStr(file.FileSize), 100);
                return;
            }

            // 7.2.2 文件分块下载，并显示进度
            using (CommClient client = new CommClient())
            {
                client.SendTimeout = 60;  // 发送1分钟超时
                client.ReceiveTimeout = 120;//接收2分钟超时
                client.ServerAddr = ServerAddr;
                client.Port = Port;
                // FuncNo 2000 plus the file name select the file. Each round then sends the
                // current Position so the server replies with the chunk from that offset.
                client.SendParam["FuncNo"] = "2000";
                client.SendParam["FileName"] = file.Name;
                if (!client.Connect()) throw client.LastException;

                while (true)
                {
                    if (!IsRunning) throw new TelleraException("更新已被取消！");

                    client.SendParam["Position"] = file.Position.ToString();

                    int code = client.Send(ServiceNo, string.Empty);
                    if (code != 0)
                        throw client.LastException;

                    if (!IsRunning) throw new TelleraException("更新已被取消！");

                    byte[] buffer;
                    code = client.Receive(out buffer);
                    if (code != 0)
                        throw client.LastException;

                    if (!IsRunning) throw new TelleraException("更新已被取消！");

                    // FileTime is parsed as a tick count and FileOver as boolean text; malformed
                    // values throw here.
                    DateTime fileTime = new DateTime(long.Parse(client.ReceivedParam["FileTime"]));
                    bool fileOver = bool.Parse(client.ReceivedParam["FileOver"]);

                    code = SaveToFile(file, buffer, fileTime, fileOver);
                    // Percent of bytes written so far; for example, Position 512000 of FileSize
                    // 1024000 gives 50. FileSize is nonzero here because the zero case returned
                    // earlier.
                    int progess = (int)((file.Position * 100) / file.FileSize);
                    OnFileProgress(file.Parent.Count, file.Name, GetSizeStr(file.FileSize), progess);

                    // SaveToFile returns 0 once the server flags the end of the file; 1 means
                    // request the next chunk.
                    if (code == 0)
                        break;
                }
            }
        }

        private int SaveToFile(UpgradeFile file, byte[] fileContent, DateTime fileTime, bool fileOver)
        {
            string destPath = CombineInDirectory(this.TempDirectory, file.Name);
            string dir = Path.GetDirectoryName(destPath);
            if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);

            if (FileUtils.IsReadOnly(destPath)) FileUtils.RemoveReadOnly(destPath);

            // Position 0 creates or truncates the temp file, so a fresh download never appends to
            // stale bytes. A nonzero Position, from a resume or earlier chunks, appends.
            FileStream fs;
            if (file.Position == 0)
                fs = new FileStream(destPath, FileMode.Create, FileAccess.Write, FileShare.None);
            else
                fs = new FileStream(destPath, FileMode.Append, FileAccess.Write, FileShare.None);

            try
            {
                if (fileContent != null &&
                    fileContent.Length > 0)
                {
                    fs.Write(fileContent, 0, fileContent.Length);
                    fs.Flush();

                    // Position grows only by bytes written, and the next chunk request sends it.
                    file.Position += fileContent.Length; // 设置文件的偏移量
                }

                if (fileOver)
                {
                    file.Flag = UpgradeFlag.TempExists;
                    return 0;
                }

                return 1;
            }
            finally
            {
                fs.Dispose();

                // Applied after the stream is disposed, on every chunk; MinValue skips it.
                if (fileTime != DateTime.MinValue)
                    File.SetLastWriteTime(destPath, fileTime);
            }
        }
        #endregion

        #region 更新操作 - 更新到客户端
        /// <summary>
        /// Counts entries marked TempExists. Only when that count equals the whole pending list
        /// does it arm the exit-time swap. Otherwise it saves the list, with each Position, back to
        /// UpgradeFiles.xml so a retry can resume, and reports the run ended.
        /// </summary>
        private void UpgradeToLocal()
        {
            // 判断更新文件是否都已经存在
            int UpgradedCount = 0;
            foreach (UpgradeFile file in this.ServerFiles)
            {
                if (file.Flag == UpgradeFlag.TempExists)
                    UpgradedCount++;
            }

            // 更新文件已经下载成功，关闭客户端，进行文件覆盖
            if (UpgradedCount == this.ServerFiles.Count)
            {
                // The handler is attached on the UI dispatcher. Removing it before adding keeps
                // repeated runs from attaching it twice.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    Application.Current.Exit -= Application_Exit;
                    Application.Current.Exit += Application_Exit;
                }));

                IsExiting = true;

                if (this._closeTimer == null)
                {
                    // First fires after two seconds; the callback disposes the timer before
                    // prompting, so it does not fire again.
                    this._closeTimer = new Timer(new TimerCallback(Close_Callback), null, TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(2));
                }
                return;
            }
            else
            {
                using (FileStream stream = new FileStream(this.TempFilePath, FileMode.Create, FileAccess.Write))
                {
                    this.ServerFiles.SaveToStream(stream);
                }
                OnStateEvent(CompleteFlag.Ended, "更新未完成，请再次尝试更新！");
                return;
            }
        }

        /// <summary>
        /// Runs on a timer thread, so the prompt is marshalled to the UI thread. Answering No
        /// leaves the Exit handler attached, so files are still swapped in when the application
        /// later exits, just without a restart.
        /// </summary>
        private void Close_Callback(object state)
        {
            _closeTimer.Dispose();
            _closeTimer = null;

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (Application.Current.MainWindow == null) return;
                Window owner = Application.Current.MainWindow;

                MessageBoxResult boxResult = MessageBox.Show(owner, "系统已从服务器下载新版本程序，需要立即更新吗？",
                    "系统更新", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (boxResult == MessageBoxResult.No)
                {
                    IsRestartApp = false;
                    return;
                }

                IsRestartApp = true;
                try
                {
                    // 退出程序
                    WindowInteropHelper ower = new WindowInteropHelper(owner);
                    // Shutdown leads to the Exit event and so to Application_Exit, and WM_CLOSE is
                    // also posted to the main window. If either throws, the user is told to exit
                    // by hand.
                    Application.Current.Shutdown();
                    WindowsApi.PostMessage(ower.Handle, WM_CLOSE, 0, 0);
                }
                catch
                {
                    MessageBox.Show(owner, "系统已从服务器下载新版本程序，但不能自动关闭程序，\r\n需要手动退出程序。手动退出后，系统会自动重启。",
                        "系统更新", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }));
        }

        /// <summary>
        /// Stops the prompt timer, moves each downloaded file into place, empties the temp folder
        /// while ignoring any delete error, and starts the restart helper only if the user chose
        /// Yes.
        /// </summary>
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            IsExiting = true;
            if (this._closeTimer != null)
            {
                this._closeTimer.Dispose();
                this._closeTimer = null;
            }

            // 1、覆盖文件到客户端
            foreach (UpgradeFile file in this.ServerFiles)
            {
                OverwriteFile(file);
            }

            // 2、删除临时目录
            try
            {
                // Files are deleted first, then each subfolder recursively; the temp folder itself
                // remains.
                string[] files = Directory.GetFiles(this.TempDirectory, "*", SearchOption.AllDirectories);
                foreach (string file in files)
                {
                    File.Delete(file);
                }

                string[] dirs = Directory.GetDirectories(this.TempDirectory);
                foreach (string dir in dirs)
                {
                    Directory.Delete(dir, true);
                }
            }
            catch
            {
            }

            if (IsRestartApp)
                RestartApplication();
        }

        /// <summary>
        /// Entries without a temp file are skipped. File.Move does not replace an existing file, so
        /// the current file is first renamed to name.tmp after any older .tmp is deleted. For
        /// example, app.dll becomes app.dll.tmp, then $$Temp\app.dll moves to app.dll.
        /// </summary>
        private void OverwriteFile(UpgradeFile file)
        {
            string sourPath = CombineInDirectory(this.TempDirectory, file.Name);
            if (!File.Exists(sourPath)) return;

            string destPath = CombineInDirectory(this.LocalPath, file.Name);
            string dir = Path.GetDirectoryName(destPath);
            if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);

            string bakName = destPath + ".tmp";
            if (File.Exists(bakName))
            {
                if (FileUtils.IsReadOnly(bakName)) FileUtils.RemoveReadOnly(bakName);
                File.Delete(bakName);
            }
            if (File.Exists(destPath)) File.Move(destPath, bakName);
            File.Move(sourPath, destPath);

            if (string.Compare(Path.GetExtension(destPath), ".ocx", true) == 0)
            {
                try
                {
                    // An .ocx file is registered silently with regsvr32, and a failure to start it
                    // is ignored.
                    Process.Start("Regsvr32.exe", string.Format(@"/s ""{0}""", destPath));
                }
                catch
                {
                }
            }

            file.Flag = UpgradeFlag.UpgradeOK;

            // A backup that cannot be deleted now is handed to DeleteFile's hidden batch job.
            if (File.Exists(bakName))
            {
                try
                {
                    File.Delete(bakName);
                }
                catch
                {
                    // 不能删除时待处理
                    DeleteFile(bakName);
                }
            }
        }

        /// <summary>
        /// Writes a uniquely named batch file beside the target. The batch repeats del until the
        /// file is gone, then deletes itself. It runs hidden, with that folder as working directory
        /// so the bare file names resolve.
        /// </summary>
        private static void DeleteFile(string filePath)
        {
            if (FileUtils.IsReadOnly(filePath)) FileUtils.RemoveReadOnly(filePath);
            string rootDir = Path.GetDirectoryName(filePath);
            string tmpBat = StringUtils.PathCombine(rootDir, "$$" + Guid.NewGuid().ToString("N") + ".bat");

            StringBuilder builder = new StringBuilder();
            builder.AppendLine(":try");
            builder.AppendLine("del \"" + Path.GetFileName(filePath) + "\"");
            builder.AppendLine("if exist \"" + Path.GetFileName(filePath) + "\" goto try");
            builder.AppendLine("del \"" + Path.GetFileName(tmpBat) + "\"");

            File.WriteAllText(tmpBat, builder.ToString(), Encoding.UTF8);

            ProcessStartInfo info = new ProcessStartInfo(tmpBat);
            info.WorkingDirectory = rootDir;
            info.WindowStyle = ProcessWindowStyle.Hidden;

            Process.Start(info);
        }

        /// <summary>
        /// Writes the embedded helper to the start folder if it is missing or its size differs from
        /// the embedded bytes. It then starts the helper hidden, passing the current process id and
        /// the quoted start path.
        /// </summary>
        private static void RestartApplication()
        {
            string restartApp = StringUtils.PathCombine(ClientEntry.StartDir, "Dorsavo.Client.Restart.exe");
            byte[] resourceBytes = Entry.Properties.Resources.Dorsavo_Client_Restart;

            if (!File.Exists(restartApp))
            {
                File.WriteAllBytes(restartApp, resourceBytes);
            }
            else
            {
                FileInfo info = new FileInfo(restartApp);

                if (info.Length != resourceBytes.Length)
                    File.WriteAllBytes(restartApp, resourceBytes);
            }

            string param = Process.GetCurrentProcess().Id.ToString() + " \"" + ClientEntry.StartPath + "\"";
            ProcessStartInfo startInfo = new ProcessStartInfo(restartApp, param);
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            Process.Start(startInfo);
        }
        #endregion

        #endregion

        #endregion
    }
}
