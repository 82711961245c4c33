/*
 * Uploads, downloads, queries, copies and deletes files on a server and keeps a hidden local cache
 * of downloaded images. The server addresses each file as a target name followed by a sub path.
 * Each operation that talks to the server first splits the full path with SplitFullPath and opens
 * its own client in a using block. It applies serverAddr and serverPort only when they are
 * non-empty or positive, then sends key/value parameters that include a FuncNo. A failed Connect,
 * Send or Receive rethrows the client's LastException. Uploads and downloads move data in chunks
 * keyed by a Position parameter. State shared across calls is the per-process ID, the cache
 * directory and the usable-directory dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Dorsavo.Utils;
using Dorsavo.Query;
using System.Data;
using Dorsavo.Collections;
using Dorsavo.DataSource;
using Dorsavo.AppService;

namespace Dorsavo.HotService
{
    /// <summary>
    /// 文件和Ftp服务
    /// </summary>
    public static class FileFtpService
    {
        #region 变量属性

        /// <summary>
        /// 服务模块号：固定为1110，不得在代码中修改
        /// </summary>
        private static int ServiceNo = 1110;

        /// <summary>
        /// 客户端标识：每次启动都不一样，用于区分不同的客户端
        /// </summary>
        internal static string ID = DateTime.Now.ToString("ssfff");

        /// <summary>
        /// 本地缓存文件目录
        /// </summary>
        private static string CacheFileDir;

        #endregion

        #region 构造函数

        /// <summary>
        /// Runs once, before any static member is first used, so CacheFileDir is set before
        /// LoadImageFilePath or IsInCacheDir read it.
        /// </summary>
        static FileFtpService()
        {
            CacheFileDir = StringUtils.PathCombine(Dorsavo.Common.ClientEntry.TempDir, "CacheFiles");
            // Any failure while creating the directory or changing its attributes is swallowed, so
            // type initialization still succeeds and CacheFileDir keeps its value either way.
            try
            {
                // 保证缓存目录存在并设为隐藏
                if (!Directory.Exists(CacheFileDir))
                {
                    Directory.CreateDirectory(CacheFileDir);
                }
                DirectoryInfo dirInfo = new DirectoryInfo(CacheFileDir);
                // OR-ing in Hidden keeps the attributes the directory already has. This also runs
                // when the directory existed before.
                dirInfo.Attributes |= FileAttributes.Hidden;
            }
            catch { }
        }

        #endregion

        #region 基本路径处理服务

        /// <summary>
        /// 获取完整的文件服务路径
        /// </summary>
        /// <param name="targetName"></param>
        /// <param name="targetPath"></param>
        /// <returns></returns>
        public static string GetFullPath(string targetName, string targetPath)
        {
            // Only targetPath is normalized; targetName is passed through unchanged. For example,
            // ("Docs", "sub/a.jpg") joins "Docs" with "sub\a.jpg". A null targetPath throws here.
            targetPath = targetPath.Replace('/', '\\');
            return StringUtils.PathCombine(targetName, targetPath);
        }

        /// <summary>
        /// 调用该方法时必须指定服务器配置<br/>
        /// 如果没有指定服务器配置，只会返回文件名，而不是完整的路径
        /// </summary>
        /// <param name="ext"></param>
        /// <returns></returns>
        public static string NewFullPath(string ext, string serverAddr = "", int serverPort = 0)
        {
            // GetUsableDir caches by target name, so serverAddr and serverPort only matter on the
            // first call for that name in the process.
            string exceptionDir = GetUsableDir(ConstUtils.FILEFTP_TARGETNAME, serverAddr, serverPort);
            // The name is 32 random characters from StringUtils.GetRandomString followed by ext
            // exactly as given, so ext needs its leading dot, e.g. ".png".
            return StringUtils.PathCombine(StringUtils.PathCombine(ConstUtils.FILEFTP_TARGETNAME, exceptionDir),
                StringUtils.GetRandomString(32) + ext);
        }

        /// <summary>
        /// 拆分服务路径
        /// </summary>
        /// <param name="fullPath"></param>
        /// <param name="targetName"></param>
        /// <param name="targetPath"></param>
        public static void SplitFullPath(string fullPath, out string targetName, out string targetPath)
        {
            // Normalizing first lets callers use either separator.
            fullPath = fullPath.Replace('/', '\\');
            // targetName is everything before the first separator. Example: "Docs/sub/a.jpg"
            // becomes "Docs\sub\a.jpg", which gives targetName "Docs" and targetPath "sub\a.jpg".
            targetName = fullPath.Split(new char[] { '\\' })[0];
            // The +1 skips the separator itself. With no separator, the start index is one past
            // the end of the string and Substring throws ArgumentOutOfRangeException, so every
            // full path needs both a target name and a sub path.
            targetPath = fullPath.Substring(targetName.Length + 1);
        }

        #endregion

        #region 文件上传

        /// <summary>
        /// 上传文件到服务器<br/>
        /// 将客户端本地文件保存到服务器上，支持大文件传送<br/>
        /// 遇到同名文件会直接覆盖，不会提示错误<br/>
        /// 如果遇到写文件异常，会抛出异常信息
        /// </summary>
        /// <param name="fullPath">服务端服务目录，子路径用'/'来分隔</param>
        /// <param name="localFilePath">客户端本地文件路径</param>
        /// <param name="isCheckFileFormat">是否检查文件的格式</param>
        /// <param name="serverAddr">服务器名称或IP，为null或空表示使用配置文件，详细参见 Session.GetHostName</param>
        /// <param name="serverPort">服务器端口，为null表示使用配置文件，详细参见 Session.GetHostName</param>
        public static void UploadToServer(string fullPath, string localFilePath, bool isCheckFileFormat = true,
            string serverAddr = "", int serverPort = 0)
        {
            // fullPath is checked before the local file is opened, so a bad server path fails
            // without touching the disk.
            if (string.IsNullOrEmpty(fullPath))
            {
                throw new ArgumentNullException("fullPath");
            }
            // A freshly opened file stream starts at position 0, so no rewind is needed. It is
            // disposed after the upload, including when the upload throws.
            using (FileStream uploadStream = File.OpenRead(localFilePath))
            {
                FileInfo fileInfo = new FileInfo(localFilePath);
                // The local file's last write time and attributes travel with the upload, and
                // append is always off for this overload.
                UploadToServer(fullPath, uploadStream, fileInfo.LastWriteTime, fileInfo.Attributes,
                    isCheckFileFormat, serverAddr, serverPort, false);
            }
        }

        /// <summary>
        /// 上传文件到服务器<br/>
        /// 将客户端本地文件保存到服务器上，支持大文件传送<br/>
        /// 遇到同名文件会直接覆盖，不会提示错误<br/>
        /// 如果遇到写文件异常，会抛出异常信息
        /// </summary>
        /// <param name="fullPath">服务端服务目录，子路径用'/'来分隔</param>
        /// <param name="uploadStream">上传流</param>
        /// <param name="isCheckFileFormat">是否检查文件的格式</param>
        /// <param name="serverAddr">服务器名称或IP，为null或空表示使用配置文件，详细参见 Session.GetHostName</param>
        /// <param name="serverPort">服务器端口，为null表示使用配置文件，详细参见 Session.GetHostName</param>
        public static void UploadToServer(string fullPath, Stream uploadStream, bool isCheckFileFormat = true,
            string serverAddr = "", int serverPort = 0, bool isAppend = false)
        {
            if (uploadStream == null)
            {
                throw new ArgumentNullException("uploadStream");
            }
            // Rewinding sends the whole stream even if the caller left it at the end, and it
            // requires a seekable stream. The stream is not disposed here; the caller keeps
            // ownership.
            uploadStream.Position = 0;
            // Without a source file, the current time and Normal attributes are sent instead.
            UploadToServer(fullPath, uploadStream, DateTime.Now, FileAttributes.Normal,
                 isCheckFileFormat, serverAddr, serverPort, isAppend);
        }

        /// <summary>
        /// 上传文件到服务器<br/>
        /// 将客户端字节数组保存到服务器上，支持大文件传送<br/>
        /// 遇到同名文件会直接覆盖，不会提示错误<br/>
        /// 如果遇到写文件异常，会抛出异常信息
        /// </summary>
        /// <param name="fullPath">服务端服务目录，子路径用'/'来分隔</param>
        /// <param name="uploadBytes">上传文件的字节数组</param>
        /// <param name="isCheckFileFormat">是否检查文件的格式</param>
        /// <param name="serverAddr">服务器名称或IP，为null或空表示使用配置文件，详细参见 Session.GetHostName</param>
        /// <param name="serverPort">服务器端口，为null表示使用配置文件，详细参见 Session.GetHostName</param>
        public static void UploadToServer(string fullPath, byte[] uploadBytes, bool isCheckFileFormat = true,
            string serverAddr = "", int serverPort = 0, bool isAppend = false)
        {
            if (uploadBytes == null)
            {
                throw new ArgumentNullException("uploadBytes");
            }
            // The MemoryStream wraps the array at position 0 without copying it and is disposed
            // after the call.
            using (MemoryStream uploadStream = new MemoryStream(uploadBytes))
            {
                UploadToServer(fullPath, uploadStream, DateTime.Now, FileAttributes.Normal,
                    isCheckFileFormat, serverAddr, serverPort, isAppend);
            }
        }

        /// <summary>
        /// Shared worker for the three public uploads. It validates, splits the path, optionally
        /// checks or converts the content, then connects. Data goes out in 1 MB chunks, and each
        /// chunk waits for a reply before the next is read.
        /// </summary>
        private static void UploadToServer(string fullPath, Stream uploadStream, DateTime fileTime, FileAttributes fileAttr,
            bool isCheckFileFormat, string serverAddr = "", int serverPort = 0, bool isAppend = false)
        {
            // Rechecked here because the Stream and byte[] overloads reach this worker without
            // checking fullPath themselves.
            if (string.IsNullOrEmpty(fullPath))
            {
                throw new ArgumentNullException("fullPath");
            }
            if (uploadStream == null)
            {
                throw new ArgumentNullException("uploadStream");
            }

            string targetName;
            string targetPath;
            SplitFullPath(fullPath, out targetName, out targetPath);
            // Only the file name part of targetPath is used, to choose the format checks by
            // extension.
            string fileName = StringUtils.GetFileName(targetPath);

            // picStream is the stream actually sent. It is either uploadStream itself or a
            // converted stream created by CheckFileInfo, and only the latter is owned and disposed
            // here.
            Stream picStream = null;
            try
            {
                // 检查文件的格式是否正确
                if (isCheckFileFormat)
                {
                    // A rejection throws from inside this call before any connection is opened,
                    // which is what aborts the upload for rejected files.
                    CheckFileInfo(fileName, uploadStream, out picStream);
                }
                else
                {
                    // With the check off, the stream is sent from wherever its position currently
                    // is.
                    picStream = uploadStream;
                }

                // A new connection is opened for every upload call and disposed when the loop ends
                // or throws.
                using (CommClient commClient = new FtpCommClient())
                {
                    // An empty address and a non-positive port keep whatever defaults the client
                    // already has.
                    if (!string.IsNullOrEmpty(serverAddr))
                    {
                        commClient.ServerAddr = serverAddr;
                    }
                    if (serverPort > 0)
                    {
                        commClient.Port = serverPort;
                    }

                    if (!commClient.Connect())
                    {
                        throw commClient.LastException;
                    }
                    // These parameters are set once and resent unchanged with every chunk; only
                    // Position changes between chunks.
                    commClient.SendParam["ChangeType"] = "Created";
                    commClient.SendParam["IsAppend"] = isAppend.ToString();
                    commClient.SendParam["Name"] = targetPath;
                    commClient.SendParam["IsDir"] = "False";
                    // Length must be readable, so the stream has to be seekable. For a converted
                    // image this is the converted size, not the original.
                    commClient.SendParam["FileSize"] = picStream.Length.ToString();
                    // Times travel as raw ticks, which DownloadFromServer turns back into a
                    // DateTime with new DateTime(ticks).
                    commClient.SendParam["FileTime"] = fileTime.Ticks.ToString();
                    // Attributes travel as their integer flag value.
                    commClient.SendParam["FileAttr"] = ((int)fileAttr).ToString();
                    commClient.SendParam["ServiceNo"] = ServiceNo.ToString();
                    commClient.SendParam["FuncNo"] = "1000"; // Upload
                    if (!string.IsNullOrEmpty(targetName))
                    {
                        commClient.SendParam["TargetName"] = targetName;
                    }
                    commClient.SendParam["ClientID"] = ID; // 支持同名文件缓存隔离
                    // Position is the byte offset of the chunk being sent and starts at zero.
                    commClient.SendParam["Position"] = "0";

                    // One 1,048,576-byte buffer is reused for every chunk.
                    byte[] sendBuffer = new byte[1024 * 1024]; // 1M内存
                    // A zero-length stream reads 0 here, so the loop never runs and no request is
                    // sent after connecting.
                    int readCount = picStream.Read(sendBuffer, 0, sendBuffer.Length);
                    // Example, when each Read fills the buffer: a 2,621,440-byte file goes out as
                    // 1,048,576 bytes at Position 0, 1,048,576 bytes at 1,048,576, and 524,288
                    // bytes at 2,097,152.
                    while (readCount > 0)
                    {
                        // 服务器上的写文件异常不能被 ReceiveParam 捕获，只能通过Receive方法的返回值来捕获
                        if (commClient.Send(commClient.SendParam, sendBuffer, 0, readCount) != 0)
                        {
                            // A non-zero Send result aborts the upload at this chunk. Chunks
                            // accepted earlier are left as they are.
                            throw commClient.LastException;
                        }
                        byte[] sendData; // 写文件成功不返回额外信息
                        // The reply must arrive before the next chunk is read, so chunks are
                        // strictly sequential on this connection.
                        if (commClient.Receive(out sendData) != 0)
                        {
                            throw commClient.LastException;
                        }

                        // After the read that filled sendBuffer, picStream.Position is the end of
                        // the chunk just sent, which is the offset of the next one.
                        commClient.SendParam["Position"] = picStream.Position.ToString();
                        readCount = picStream.Read(sendBuffer, 0, sendBuffer.Length);
                    }
                }
            }
            finally
            {
                // This is a reference comparison: a stream produced by conversion is disposed, but
                // the caller's stream never is.
                if (picStream != null && picStream != uploadStream)
                {
                    picStream.Dispose();
                }
            }
        }

        /// <summary>
        /// picStream starts as the upload stream and is only replaced when a JPEG/PNG mismatch can
        /// be converted. Every rejection goes through RecordErrorPicInfo, which throws, so a normal
        /// return means the file passed.
        /// </summary>
        private static void CheckFileInfo(string fileName, Stream uploadStream, out Stream picStream)
        {
            picStream = uploadStream;

            // 校验文件名的后缀是否正确
            string ext = Path.GetExtension(fileName).ToLower();
            // The extension is lower-cased and wrapped in bars, making this a whole-token match.
            // ".exe" or ".EXE" matches "|.exe|", but ".ex" does not, and an empty extension gives
            // "||", which is not in the list.
            if ("|.exe|.com|.bat|.cmd|.vbs|".Contains("|" + ext + "|"))
            {
                RecordErrorPicInfo(fileName);
            }

            // 校验图片格式是否正确，如果文件的格式不对，则改成标准格式
            if (!"|.jpg|.jpeg|.png|".Contains("|" + ext + "|"))
            {
                // Other extensions, including none, skip all content checks and are sent
                // unchanged.
                return;
            }
            if (ext == ".jpg" || ext == ".jpeg")
            {
                // A .jpg or .jpeg name holding PNG data is converted to JPEG; content that is
                // neither format is rejected.
                if (!ImageUtils.IsJpegFile(uploadStream))
                {
                    if (ImageUtils.IsPngFile(uploadStream))
                    {
                        picStream = ImageUtils.ConvertPicFormat(uploadStream, System.Drawing.Imaging.ImageFormat.Jpeg);
                    }
                    else
                    {
                        RecordErrorPicInfo(fileName);
                    }
                }
            }
            else if (ext == ".png")
            {
                // Mirror of the JPEG case: JPEG data under a .png name is converted to PNG, and
                // anything else is rejected.
                if (!ImageUtils.IsPngFile(uploadStream))
                {
                    if (ImageUtils.IsJpegFile(uploadStream))
                    {
                        picStream = ImageUtils.ConvertPicFormat(uploadStream, System.Drawing.Imaging.ImageFormat.Png);
                    }
                    else
                    {
                        RecordErrorPicInfo(fileName);
                    }
                }
            }

            // 检查图片的格式是否与文件的后缀名一致
            try
            {
                // Rewinding here resets whichever stream picStream now is, so both the sniffed
                // original and a freshly converted stream are read from the start.
                picStream.Position = 0;
                // Only unconverted streams are decoded with System.Drawing to confirm that the
                // real format matches the extension; a converted stream is not decoded again.
                if (picStream == uploadStream)
                {
                    // Image.FromStream throws on data it cannot decode, which lands in the catch
                    // below and rejects the file.
                    using (System.Drawing.Image image = System.Drawing.Image.FromStream(picStream))
                    {
                        if (ext == ".jpg" || ext == ".jpeg")
                        {
                            if (!image.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Jpeg))
                            {
                                RecordErrorPicInfo(fileName);
                            }
                        }
                        else if (ext == ".png")
                        {
                            if (!image.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Png))
                            {
                                RecordErrorPicInfo(fileName);
                            }
                        }
                    }
                    // Decoding moves the position, so it is rewound again before the upload reads.
                    picStream.Position = 0;
                }
            }
            catch
            {
                // This catch also receives the exception that RecordErrorPicInfo throws inside the
                // try. Such a file is therefore logged twice and then rejected by this second
                // call's throw.
                RecordErrorPicInfo(fileName);
            }
        }

        /// <summary>
        /// This always throws TelleraException after logging. Callers rely on that to abort the upload.
        /// </summary>
        private static void RecordErrorPicInfo(string fileName)
        {
            // The same user-facing message is used for every rejection reason; only the log line
            // carries the user, menu and file name.
            string errMsg = "电子档为非正常文件，请重新选择后上传！";
            string info;
            // If reading the current login user throws, the fallback still logs the file name,
            // with NULL placeholders for the user fields.
            try
            {
                info = string.Format(" UserId：{0}；UserName：{1}；MenuId：{2}；FileName：{3}",
                     Dorsavo.Common.LoginUserInfo.Current.UserId, Dorsavo.Common.LoginUserInfo.Current.UserName,
                     Dorsavo.Common.LoginUserInfo.Current.LastMenuId, fileName);
            }
            catch
            {
                info = string.Format(" UserId：{0}；UserName：{1}；MenuId：{2}；FileName：{3}",
                     "NULL", "NULL", "NULL", fileName);
            }
            // The log entry is written before the throw, so the record exists even though the
            // caller only sees the exception.
            Common.LogRecorder.WriteSystemLog("ErrorPicLog.log", info);

            throw new TelleraException(errMsg);
        }

        #endregion

        #region 文件下载

        /// <summary>
        /// 从服务器下载文件到客户端<br/>
        /// 把服务器上的文件内容读取到客户端的指定文件中，支持超大文件的下载<br/>
        /// 遇到同名文件会直接覆盖，不会提示错误<br/>
        /// 如果遇到写文件异常，会抛出异常信息
        /// </summary>
        /// <param name="fullPath">服务端服务目录，子路径用'/'来分隔</param>
        /// <param name="localFilePath">客户端本地文件路径</param>
        /// <param name="serverAddr">服务器名称或IP，为null或空表示使用配置文件，详细参见 Session.GetHostName</param>
        /// <param name="serverPort">服务器端口，为null表示使用配置文件，详细参见 Session.GetHostName</param>
        public static void DownloadFromServer(string fullPath, string localFilePath,
             string serverAddr = "", int serverPort = 0)
        {
            // Only localFilePath is checked here; fullPath is validated by the private worker.
            if (string.IsNullOrEmpty(localFilePath))
            {
                throw new ArgumentNullException("localFilePath");
            }
            
            // Path.GetDirectoryName returns an empty string for a bare file name, and
            // Directory.CreateDirectory rejects an empty path, so localFilePath must include a
            // directory.
            string localDir = Path.GetDirectoryName(localFilePath);
            if (!Directory.Exists(localDir))
            {
                Directory.CreateDirectory(localDir);
            }

            DateTime fileTime;
            FileAttributes fileAttr;
            // FileMode.Create truncates an existing file, and FileShare.ReadWrite lets other
            // handles open it while it is being written. The stream is closed before the time and
            // attributes are applied.
            using (FileStream downloadStream =
                new FileStream(localFilePath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
            {
                DownloadFromServer(fullPath, downloadStream, out fileTime, out fileAttr,
                     serverAddr, serverPort);
            }

            // Setting the time only after the stream is closed keeps the final flush from moving
            // the last write time again.
            FileInfo fileInfo = new FileInfo(localFilePath);
            // When the server reports the file as missing, the file is left empty with its own
            // time, as DateTime.MinValue is no file time, and its attributes are set to 0.
            if (fileTime != DateTime.MinValue) fileInfo.LastWriteTime = fileTime;
            // The server's attribute flags replace the local ones as a whole rather than being
            // merged.
            fileInfo.Attributes = fileAttr;
        }

        /// <summary>
        /// 从服务器下载文件到客户端<br/>
        /// 把服务器上的文件内容读取到客户端的指定流中，支持超大文件的下载<br/>
        /// 遇到同名文件会直接覆盖，不会提示错误<br/>
        /// 如果遇到写文件异常，会抛出异常信息
        /// </summary>
        /// <param name="fullPath">服务端服务目录，子路径用'/'来分隔</param>
        /// <param name="downloadStream">下载流，下载完毕后流的位置会自动重置为起始位置</param>
        /// <param name="serverAddr">服务器名称或IP，为null或空表示使用配置文件，详细参见 Session.GetHostName</param>
        /// <param name="serverPort">服务器端口，为null表示使用配置文件，详细参见 Session.GetHostName</param>
        public static void DownloadFromServer(string fullPath, Stream downloadStream,
             string serverAddr = "", int serverPort = 0)
        {
            // Null is rejected here so the worker never writes to a null stream.
            if (downloadStream == null)
            {
                throw new ArgumentNullException("downloadStream");
            }

            DateTime fileTime;
            FileAttributes fileAttr;
            // Data is written from the stream's current position; the stream is not truncated
            // first.
            DownloadFromServer(fullPath, downloadStream, out fileTime, out fileAttr,
                 serverAddr, serverPort);
            // This rewind needs a seekable stream. It also runs when the server reports the file
            // missing, in which case nothing was written.
            downloadStream.Position = 0;
        }

        /// <summary>
        /// 从服务器下载文件到客户端内存<br/>
        /// 将服务器上的文件内容下载到一个客户端字节数组中<br/>
        /// 如果遇到写文件异常，会抛出异常信息
        /// </summary>
        /// <param name="fullPath">服务端服务目录，子路径用'/'来分隔</param>
        /// <param name="downloadBytes">下载的字节数组</param>
        /// <param name="serverAddr">服务器名称或IP，为null或空表示使用配置文件，详细参见 Session.GetHostName</param>
        /// <param name="serverPort">服务器端口，为null表示使用配置文件，详细参见 Session.GetHostName</param>
        public static void DownloadFromServer(string fullPath, out byte[] downloadBytes,
             string serverAddr = "", int serverPort = 0)
        {
            // A fresh MemoryStream collects the data, so a missing server file yields an empty
            // array instead of an exception.
            using (MemoryStream ms = new MemoryStream())
            {
                DownloadFromServer(fullPath, ms, serverAddr, serverPort);
                // ToArray copies the whole buffer regardless of the position left by the inner
                // call.
                downloadBytes = ms.ToArray();
            }
        }

        /// <summary>
        /// Shared worker for all downloads. It asks for the file from position 0 and reads size,
        /// time and attributes from the first reply. It then keeps requesting from the count of
        /// bytes already received until that count reaches FileSize.
        /// </summary>
        private static void DownloadFromServer(string fullPath, Stream downloadStream,
            out DateTime fileTime, out FileAttributes fileAttr, string serverAddr = "", int serverPort = 0)
        {
            if (string.IsNullOrEmpty(fullPath))
            {
                throw new ArgumentNullException("targetPath");
            }

            string targetName;
            string targetPath;
            SplitFullPath(fullPath, out targetName, out targetPath);

            using (CommClient commClient = new FtpCommClient())
            {
                if (!string.IsNullOrEmpty(serverAddr))
                {
                    commClient.ServerAddr = serverAddr;
                }
                if (serverPort > 0)
                {
                    commClient.Port = serverPort;
                }

                if (!commClient.Connect())
                {
                    throw commClient.LastException;
                }
                commClient.SendParam["FuncNo"] = "2000"; // Download
                if (!string.IsNullOrEmpty(targetName))
                {
                    commClient.SendParam["TargetName"] = targetName;
                }
                commClient.SendParam["Name"] = targetPath;
                commClient.SendParam["SyncAttr"] = "True";

                // packageSize is only sent as MaxBuffer. The loop below never relies on it, since
                // it counts the bytes actually received.
                int packageSize = 1024;
                commClient.SendParam["MaxBuffer"] = packageSize.ToString();
                commClient.SendParam["Position"] = "0";
                // Unlike uploads, this request carries no data body, and ServiceNo is passed to
                // Send directly.
                if (commClient.Send(ServiceNo, String.Empty) != 0)
                {
                    throw commClient.LastException;
                }
                byte[] receiveData;
                // The first reply is treated as carrying both the file metadata and the first
                // block of data.
                int commRet = commClient.Receive(out receiveData);
                // FileNotFound (404) means the file does not exist. The method returns without
                // writing to the stream and without throwing.
                if (commRet == (int)ErrorCode.FileNotFound) // 文件不存在
                {
                    fileTime = DateTime.MinValue;
                    fileAttr = 0;
                    return;
                }
                if (commRet != 0)
                {
                    throw commClient.LastException;
                }
                // These three keys must be present in a successful first reply; Int64.Parse and
                // Int32.Parse throw if a value is missing or not numeric.
                fileTime = new DateTime(Int64.Parse(commClient.ReceivedParam["FileTime"]));
                fileAttr = (FileAttributes)Int32.Parse(commClient.ReceivedParam["FileAttr"]);
                long fileSize = Int64.Parse(commClient.ReceivedParam["FileSize"]);
                // receivedSize counts only bytes written, and it doubles as the Position of the
                // next request.
                long receivedSize = 0;
                do
                {
                    // An empty reply writes nothing and leaves receivedSize unchanged, so the same
                    // position is requested again.
                    if (receiveData != null && receiveData.Length > 0)
                    {
                        downloadStream.Write(receiveData, 0, receiveData.Length);
                        // Each block is flushed as it arrives, so a file target already holds
                        // everything received if a later request fails.
                        downloadStream.Flush();
                        receivedSize += receiveData.Length;
                    }
                    
                    // Example: with FileSize 2,500 and 1,024-byte replies, the total reaches
                    // 1,024, then 2,048, then 2,500. The follow-up requests use Position 1,024 and
                    // 2,048, and the third check returns. A zero-byte file returns on the first
                    // pass without a second request.
                    if (receivedSize >= fileSize)
                    {
                        return;
                    }
                    commClient.SendParam["Position"] = receivedSize.ToString();
                    if (commClient.Send(ServiceNo, String.Empty) != 0)
                    {
                        throw commClient.LastException;
                    }
                }
                while (commClient.Receive(out receiveData) == 0);

                // Reached only when a follow-up Receive returns non-zero. Data already written
                // stays in the stream.
                throw commClient.LastException;
            }
        }

        #endregion

        #region 文件信息操作

        /// <summary>
        /// 服务器检查一个文件是否存在
        /// </summary>
        /// <param name="fullPath">服务端服务目录，子路径用'/'来分隔</param>
        /// <returns></returns>
        public static bool ServerFileExists(string fullPath, string serverAddr = "", int serverPort = 0)
        {
            if (string.IsNullOrEmpty(fullPath))
            {
                throw new ArgumentNullException("targetPath");
            }

            string targetName;
            string targetPath;
            SplitFullPath(fullPath, out targetName, out targetPath);

            // Unlike the other operations, the client here is typed as FtpCommClient directly, but
            // the request flow is the same.
            using (FtpCommClient commClient = new FtpCommClient())
            {
                if (!string.IsNullOrEmpty(serverAddr))
                {
                    commClient.ServerAddr = serverAddr;
                }
                if (serverPort > 0)
                {
                    commClient.Port = serverPort;
                }

                if (!commClient.Connect())
                {
                    throw commClient.LastException;
                }
                commClient.SendParam["FuncNo"] = "5000"; // IsExists
                if (!string.IsNullOrEmpty(targetName))
                {
                    commClient.SendParam["TargetName"] = targetName;
                }
                commClient.SendParam["Name"] = targetPath;
                if (commClient.Send(ServiceNo, String.Empty) != 0)
                {
                    throw commClient.LastException;
                }
                byte[] receiveData;
                if (commClient.Receive(out receiveData) != 0)
                {
                    throw commClient.LastException;
                }
                // Boolean.Parse accepts only "True" or "False" in any letter case, with
                // surrounding white space, and throws on anything else.
                return Boolean.Parse(commClient.ReceivedParam["IsExists"]);
            }
        }

        /// <summary>
        /// 获取文件大小
        /// </summary>
        /// <param name="fullPath"></param>
        /// <returns></returns>
        public static long GetFileSize(string fullPath, string serverAddr = "", int serverPort = 0)
        {
            if (string.IsNullOrEmpty(fullPath))
            {
                throw new ArgumentNullException("fullPath");
            }

            string targetName;
            string targetPath;
            SplitFullPath(fullPath, out targetName, out targetPath);

            using (CommClient commClient = new FtpCommClient())
            {
                if (!string.IsNullOrEmpty(serverAddr))
                {
                    commClient.ServerAddr = serverAddr;
                }
                if (serverPort > 0)
                {
                    commClient.Port = serverPort;
                }

                if (!commClient.Connect())
                {
                    throw commClient.LastException;
                }
                commClient.SendParam["FuncNo"] = "3001";
                if (!string.IsNullOrEmpty(targetName))
                {
                    commClient.SendParam["TargetName"] = targetName;
                }
                commClient.SendParam["Name"] = targetPath;
                if (commClient.Send(ServiceNo, String.Empty) != 0)
                {
                    throw commClient.LastException;
                }
                byte[] receiveData;
                if (commClient.Receive(out receiveData) != 0)
                {
                    throw commClient.LastException;
                }
                // FileSize is parsed as a 64-bit value, so sizes beyond the Int32 range come
                // through. A missing or non-numeric value throws instead of returning a default.
                return Int64.Parse(commClient.ReceivedParam["FileSize"]);
            }
        }

        /// <summary>
        /// 获取文件的MD5值
        /// </summary>
        /// <param name="fullPath">文件的服务器全路径</param>
        /// <returns></returns>
        public static string GetFileMD5(string fullPath, string serverAddr = "", int serverPort = 0)
        {
            if (string.IsNullOrEmpty(fullPath))
            {
                throw new ArgumentNullException("fullPath");
            }

            string targetName;
            string targetPath;
            SplitFullPath(fullPath, out targetName, out targetPath);

            using (CommClient commClient = new FtpCommClient())
            {
                if (!string.IsNullOrEmpty(serverAddr))
                {
                    commClient.ServerAddr = serverAddr;
                }
                if (serverPort > 0)
                {
                    commClient.Port = serverPort;
                }

                if (!commClient.Connect())
                {
                    throw commClient.LastException;
                }
                commClient.SendParam["FuncNo"] = "3002";
                if (!string.IsNullOrEmpty(targetName))
                {
                    commClient.SendParam["TargetName"] = targetName;
                }
                commClient.SendParam["Name"] = targetPath;
                if (commClient.Send(ServiceNo, String.Empty) != 0)
                {
                    throw commClient.LastException;
                }
                byte[] receiveData;
                if (commClient.Receive(out receiveData) != 0)
                {
                    throw commClient.LastException;
                }
                // The hash is returned exactly as the server sends it; LoadImageFilePath compares
                // it with the local hash ignoring case.
                return commClient.ReceivedParam["FileMD5"];
            }
        }

        #endregion

        #region 文件删除

        /// <summary>
        /// 复制目录下的一个文件
        /// </summary>
        /// <param name="fullPath">服务端服务目录，子路径用'/'来分隔</param>
        /// <param name="newFileName">要复制时的文件名，不能包含路径</param>
        /// <param name="serverAddr">服务器名称或IP，为null或空表示使用配置文件，详细参见 Session.GetHostName</param>
        /// <param name="serverPort">服务器端口，为null表示使用配置文件，详细参见 Session.GetHostName</param>
        public static void CopyServerFile(string fullPath, string newFileName, string serverAddr = "", int serverPort = 0)
        {
            if (string.IsNullOrEmpty(fullPath))
            {
                throw new ArgumentNullException("fullPath");
            }

            string targetName;
            string targetPath;
            SplitFullPath(fullPath, out targetName, out targetPath);
            using (CommClient commClient = new FtpCommClient())
            {
                if (!string.IsNullOrEmpty(serverAddr))
                {
                    commClient.ServerAddr = serverAddr;
                }
                if (serverPort > 0)
                {
                    commClient.Port = serverPort;
                }

                if (!commClient.Connect())
                {
                    throw commClient.LastException;
                }
                // The copy stays on the server: only the source path and the new name are sent, no
                // file data.
                commClient.SendParam["FuncNo"] = "1002"; // Copy
                if (!string.IsNullOrEmpty(targetName))
                {
                    commClient.SendParam["TargetName"] = targetName;
                }
                commClient.SendParam["Name"] = targetPath;
                // newFileName is sent as given; nothing on this side checks it for separators.
                commClient.SendParam["NewName"] = newFileName;
                if (commClient.Send(ServiceNo, String.Empty) != 0)
                {
                    throw commClient.LastException;
                }
                byte[] receiveData;
                if (commClient.Receive(out receiveData) != 0)
                {
                    // Any non-zero reply code becomes an exception, so a normal return means the
                    // server accepted the copy.
                    throw commClient.LastException;
                }
            }
        }
        
        /// <summary>
        /// 删除服务目录下的文件<br/>
        /// 文件路不存在时不报错，可以理解为目标文件已经成功被删除（因为最后的结果等于没有文件）
        /// </summary>
        /// <param name="fullPath">服务端服务目录，子路径用'/'来分隔</param>
        /// <param name="serverAddr">服务器名称或IP，为null或空表示使用配置文件，详细参见 Session.GetHostName</param>
        /// <param name="serverPort">服务器端口，为null表示使用配置文件，详细参见 Session.GetHostName</param>
        public static void DeleteFromServer(string fullPath, string serverAddr = "", int serverPort = 0)
        {
            if (string.IsNullOrEmpty(fullPath))
            {
                throw new ArgumentNullException("fullPath");
            }

            string targetName;
            string targetPath;
            SplitFullPath(fullPath, out targetName, out targetPath);
            using (CommClient commClient = new FtpCommClient())
            {
                if (!string.IsNullOrEmpty(serverAddr))
                {
                    commClient.ServerAddr = serverAddr;
                }
                if (serverPort > 0)
                {
                    commClient.Port = serverPort;
                }

                if (!commClient.Connect())
                {
                    throw commClient.LastException;
                }
                // Deletion reuses the upload function 1000, with ChangeType Deleted instead of
                // Created. It sends zero size, zero ticks (DateTime.MinValue.Ticks is 0) and zero
                // attributes.
                commClient.SendParam["ChangeType"] = "Deleted";
                commClient.SendParam["Name"] = targetPath;
                commClient.SendParam["IsDir"] = "False";
                commClient.SendParam["FileSize"] = "0";
                commClient.SendParam["FileTime"] = DateTime.MinValue.Ticks.ToString();
                commClient.SendParam["FileAttr"] = "0";
                // ServiceNo travels inside the parameters here because the Send call below is the
                // overload that takes no service number.
                commClient.SendParam["ServiceNo"] = ServiceNo.ToString();
                commClient.SendParam["FuncNo"] = "1000"; // Upload
                if (!string.IsNullOrEmpty(targetName))
                {
                    commClient.SendParam["TargetName"] = targetName;
                }
                // The same per-process ClientID that uploads use is sent.
                commClient.SendParam["ClientID"] = ID;
                commClient.SendParam["Position"] = "0";
                // No data body is sent; one request and one reply make up the whole operation.
                if (commClient.Send(String.Empty) != 0)
                {
                    throw commClient.LastException;
                }
                byte[] sendData;
                if (commClient.Receive(out sendData) != 0)
                {
                    throw commClient.LastException;
                }
            }
        }

        /// <summary>
        /// 查询条件查到的文件会被删除掉，服务端的文件会被删除
        /// </summary>
        /// <param name="queryNode">查询条件</param>
        /// <param name="fileNameField">文件路径所在的字段名，为空时使用FileName</param>
        public static void DeleteFromServers(QueryNode queryNode, string fileNameField, string serverAddr = "", int serverPort = 0)
        {
            // Whitespace-only field names fall back to FileName, just like empty ones.
            if (string.IsNullOrWhiteSpace(fileNameField))
            {
                fileNameField = "FileName";
            }

            // All matching rows are fetched first, then handed to the DataTable overload, which
            // deletes each named file on the server.
            DataTable fileTable = Dorsavo.AppService.QueryService.ExecuteSelect(queryNode);
            DeleteFromServers(fileTable, fileNameField, serverAddr, serverPort);
        }

        /// <summary>
        /// 表中记录的文件会被删除掉，服务端的文件会被删除
        /// </summary>
        /// <param name="fileTable">文件信息表</param>
        /// <param name="fileNameField">文件路径所在的字段名，为空时使用FileName</param>
        public static void DeleteFromServers(DataTable fileTable, string fileNameField, string serverAddr = "", int serverPort = 0)
        {
            if (string.IsNullOrWhiteSpace(fileNameField))
            {
                fileNameField = "FileName";
            }
            // Each row opens its own connection through DeleteFromServer. An exception stops the
            // loop, so earlier files stay deleted and later rows are not processed.
            foreach (DataRow dr in fileTable.Rows)
            {
                // A column that does not exist makes the DataRow indexer throw ArgumentException.
                // Values that convert to empty or white space are skipped.
                string fileName = DbValueConvert.ToString(dr[fileNameField], "");
                if (!string.IsNullOrWhiteSpace(fileName))
                {
                    FileFtpService.DeleteFromServer(fileName, serverAddr, serverPort);
                }
            }
        }

        /// <summary>
        /// 删除单据具体的文件
        /// </summary>
        /// <param name="fullPaths">要删除的文件的服务器全路径</param>
        public static void DeleteFromServers(List<string> fullPaths, string serverAddr = "", int serverPort = 0)
        {
            // Blank entries are skipped. A null list throws from the foreach, and a failure stops
            // at that entry with the earlier ones already deleted.
            foreach (string s in fullPaths)
            {
                if (!string.IsNullOrWhiteSpace(s))
                {
                    DeleteFromServer(s, serverAddr, serverPort);
                }
            }
        }
        #endregion

        #region 服务器目录数量限制

        /// <summary>
        /// Caches, per target name, the directory name the server returned, for the life of the
        /// process. Keys compare ignoring case under the current culture, so "Docs" and "DOCS"
        /// share one entry.
        /// </summary>
        private static Dictionary<string, string> _usableDirs = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);

        /// <summary>
        ///EMS服务器后台自动创建目录。当UDP包路径格式为“BarCodeRecv\”时，后台则自动使用“BarCodeRecv\Dir9183\”路径
        /// </summary>
        /// <param name="targetName"></param>
        /// <returns></returns>
        public static string GetUsableDir(string targetName, string serverAddr = "", int serverPort = 0)
        {
            // Only the first call for a name contacts a server; later calls with another
            // serverAddr or serverPort still get the cached value. A null targetName throws from
            // ContainsKey. If the server call throws, nothing is stored, so the next call tries
            // again.
            if (!_usableDirs.ContainsKey(targetName))
            {
                _usableDirs[targetName] = PrivateGetUsableDir(targetName, serverAddr, serverPort);
            }
            return _usableDirs[targetName];
        }

        /// <summary>
        /// Asks the server for a directory to use under targetName, sending a MaxCount value, and
        /// returns the DirName reply value unchanged.
        /// </summary>
        private static string PrivateGetUsableDir(string targetName, string serverAddr = "", int serverPort = 0)
        {
            using (CommClient commClient = new FtpCommClient())
            {
                if (!string.IsNullOrEmpty(serverAddr))
                {
                    commClient.ServerAddr = serverAddr;
                }
                if (serverPort > 0)
                {
                    commClient.Port = serverPort;
                }

                if (!commClient.Connect())
                {
                    throw commClient.LastException;
                }
                commClient.SendParam["FuncNo"] = "4000"; // GetUsableDir
                if (!string.IsNullOrEmpty(targetName))
                {
                    commClient.SendParam["TargetName"] = targetName;
                }
                // MaxCount is set to 10000 only when the new client does not already hold a
                // non-empty value for it.
                if (string.IsNullOrEmpty(commClient.SendParam["MaxCount"]))
                {
                    var MaxCount = 10000;
                    commClient.SendParam["MaxCount"] = MaxCount.ToString();
                }
                if (commClient.Send(ServiceNo, String.Empty) != 0)
                {
                    throw commClient.LastException;
                }
                byte[] receiveData;
                if (commClient.Receive(out receiveData) != 0)
                {
                    throw commClient.LastException;
                }
                // GetUsableDir stores this value, so whatever is returned here is reused for that
                // name until the process restarts.
                return commClient.ReceivedParam["DirName"];
            }
        }

        #endregion

        #region 图片查看器

        /// <summary>
        /// 本地从服务器加载图片文件.
        /// </summary>
        /// <param name="fullPath"></param>
        /// <param name="hasSmallImg"></param>
        /// <param name="isCheckMD5">如果传入isCheckMD5为True，则代表检验单的表格，需要检查MD5值，而申报单不需要检查MD5值，这样可以加快申报单打开图片的速度，当文件大
        /// 表格的图片都很大，当选择申报单的表体要费时，申报单的图片文件较小，可以加快速度.</param>
        /// <returns></returns>
        public static string LoadImageFilePath(string fullPath, bool hasSmallImg, bool isCheckMD5)
        {
            // Empty serverMD5 and zero serverSize mean the MD5 or the size is fetched from the
            // server if the chosen check needs it.
            return LoadImageFilePath(fullPath, hasSmallImg, isCheckMD5, "", 0);
        }

        /// <summary>
        /// 本地从服务器加载图片文件.
        /// </summary>
        /// <param name="fullPath"></param>
        /// <param name="hasSmallImg"></param>
        /// <param name="serverMD5"></param>
        /// <returns></returns>
        public static string LoadImageFilePath(string fullPath, bool hasSmallImg, string serverMD5)
        {
            // Supplying the MD5 forces the hash comparison and skips the GetFileMD5 round trip.
            return LoadImageFilePath(fullPath, hasSmallImg, true, serverMD5, 0);
        }

        /// <summary>
        /// 本地从服务器加载图片文件.
        /// </summary>
        /// <param name="fullPath"></param>
        /// <param name="hasSmallImg"></param>
        /// <param name="serverSize"></param>
        /// <returns></returns>
        public static string LoadImageFilePath(string fullPath, bool hasSmallImg, long serverSize)
        {
            // Size mode. A serverSize of 0 counts as unknown, so GetFileSize is called in that
            // case.
            return LoadImageFilePath(fullPath, hasSmallImg, false, "", serverSize);
        }

        /// <summary>
        /// 本地从服务器加载图片文件
        /// </summary>
        /// <param name="fullPath"></param>
        /// <param name="hasSmallImg"></param>
        /// <returns></returns>
        private static string LoadImageFilePath(string fullPath, bool hasSmallImg, bool isCheckMD5, string serverMD5, long serverSize)
        {
            // Serves the image from CacheFileDir when the cached copy still matches the server,
            // and otherwise downloads it. With hasSmallImg the returned path is the thumbnail
            // instead of the full image.
            fullPath = fullPath.Replace('/', '\\');

            // 拆分服务器路径
            string targetName;
            string targetPath;
            SplitFullPath(fullPath, out targetName, out targetPath);

            // 初始化缓存目录等路径
            string localDir = CacheFileDir;
            // The local copy mirrors targetPath under CacheFileDir and leaves out targetName, so
            // the same sub path under two target names shares one cache file.
            string fileName = StringUtils.PathCombine(localDir, targetPath);
            string ext = Path.GetExtension(targetPath);
            string smallFileName;
            // With no extension the suffix is appended, so "sub\scan" gives "sub\scan_Small".
            if (ext == "")
            {
                smallFileName = targetPath + "_Small";
            }
            else
            {
                // Otherwise the suffix goes before the extension: "sub\photo.jpg" gives
                // "sub\photo_Small.jpg". string.Replace changes every occurrence of the extension
                // text in targetPath, not only the last one.
                smallFileName = targetPath.Replace(ext, "_Small" + ext);
            }
            string smallFilePath = StringUtils.PathCombine(localDir, smallFileName);
            // Both resolved paths must stay under CacheFileDir. A targetPath such as "..\..\x.jpg"
            // resolves outside it and is rejected before anything is read or written.
            if (!IsInCacheDir(fileName) || !IsInCacheDir(smallFilePath))
            {
                throw new ArgumentException("fullPath");
            }

            if (isCheckMD5)
            {
                // 检查MD5，如果相同，则不用重新下载文件[注意：当打开的图片比较大或网络比较善涩时，增加MD5检查会让图片查看器的打开图片后有点延迟，但
                //对于大多数图片不是太大并且网络还可以的情况下，MD5检查可以使打开图片更快！]
                string localMD5 = FileUtils.GetFileMD5(fileName);
                // An empty local hash counts as no usable cached copy and goes straight to the
                // download.
                if (!string.IsNullOrEmpty(localMD5))
                {
                    if (string.IsNullOrEmpty(serverMD5))
                    {
                        // This lookup uses the default server, since no address or port reaches
                        // this method.
                        serverMD5 = FileFtpService.GetFileMD5(fullPath);
                    }
                    // Hashes are compared ignoring case, so hex text in either case matches.
                    if (string.Compare(localMD5, serverMD5, true) == 0)
                    {
                        // If the thumbnail is wanted but missing, control falls through, downloads
                        // the full image again and rebuilds the thumbnail.
                        if (hasSmallImg)
                        {
                            FileInfo smallFileInfo = new FileInfo(smallFilePath);
                            if (smallFileInfo.Exists)
                            {
                                return smallFilePath;
                            }
                        }
                        else
                        {
                            // When only the full image is wanted, a matching hash returns the
                            // cached file without any download.
                            return fileName;
                        }
                    }
                }
            }
            else
            {
                // 只要文件存在而文件大小与服务器上的大小一样，就不重新下载文件
                FileInfo fileInfo = new FileInfo(fileName);

                if (fileInfo.Exists)
                {
                    // GetFileSize is also called against the default server.
                    if (serverSize == 0)
                    {
                        serverSize = FileFtpService.GetFileSize(fullPath);
                    }
                    // Only the length is compared, so a changed server file of equal size is still
                    // served from the cache.
                    if (fileInfo.Length == serverSize)
                    {
                        if (hasSmallImg)
                        {
                            FileInfo smallFileInfo = new FileInfo(smallFilePath);
                            if (smallFileInfo.Exists)
                            {
                                return smallFilePath;
                            }
                        }
                        else
                        {
                            return fileName;
                        }
                    }
                }
            }

            // 下载文件
            FileFtpService.DownloadFromServer(fullPath, fileName);

            // The download has just overwritten the cached file and created any missing sub
            // folders; the thumbnail is then rebuilt from it on every download.
            if (hasSmallImg)
            {
                // 讲大图转为小图
                GenerateSmallPic(fileName, smallFilePath);

                return smallFilePath;
            }
            else
            {
                return fileName;
            }
        }

        /// <summary>
        /// 判断本地路径是否位于缓存目录之内
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private static bool IsInCacheDir(string path)
        {
            // Appending a separator stops a sibling such as "CacheFiles2" from passing as inside
            // "CacheFiles". Both sides go through Path.GetFullPath, so ".." segments are resolved
            // before the prefix test, which ignores case.
            string baseDir = Path.GetFullPath(CacheFileDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 将大图转为小图
        /// </summary>
        /// <param name="localFilePath"></param>
        /// <param name="smallFilePath"></param>
        private static void GenerateSmallPic(string localFilePath, string smallFilePath)
        {
            // Any existing thumbnail is removed before the new one is written.
            if (File.Exists(smallFilePath))
            {
                File.Delete(smallFilePath);
            }

            // FileShare.ReadWrite lets other handles read or write the full image while it is
            // being read here.
            using (FileStream fsSource =
                new FileStream(localFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (FileStream fsTarget =
                    new FileStream(smallFilePath, FileMode.Create, FileAccess.Write))
                {
                    // The values 200 and 70 are passed to ImageUtils.CompressImage unchanged, and
                    // its output goes into fsTarget, which FileMode.Create has created or
                    // truncated.
                    ImageUtils.CompressImage(fsSource, 200, 70, fsTarget);
                }
            }
        }

        /// <summary>
        /// 检查账户是否已经退出，如果退出则不能再访问文件服务器
        /// </summary>
        /// <param name="serverAddr"></param>
        /// <param name="port"></param>
        /// <returns></returns>
        public static bool IsLoginServer(string token, string serverAddr = "", int port = 0)
        {
            // Uses a different client type and service number 1101, unlike the file operations.
            // The request carries the token under the key ConstUtils.TokenName.
            using (CommClient commClient = new HSCommClient())
            {
                if (!string.IsNullOrEmpty(serverAddr))
                {
                    commClient.ServerAddr = serverAddr;
                }
                if (port > 0)
                {
                    commClient.Port = port;
                }
                if (!commClient.Connect())
                {
                    throw commClient.LastException;
                }
                commClient.SendParam["FuncNo"] = "1000"; // IsLogin
                commClient.SendParam[ConstUtils.TokenName] = token;
                if (commClient.Send(1101, String.Empty) != 0)
                {
                    throw commClient.LastException;
                }
                byte[] receiveData;
                if (commClient.Receive(out receiveData) != 0)
                {
                    throw commClient.LastException;
                }
                // Only a LoginFlag of exactly 1 counts as logged in. Any other value, including
                // one for which DbValueConvert.ToInt32 falls back to 0, returns false.
                return DbValueConvert.ToInt32(commClient.ReceivedParam["LoginFlag"], 0) == 1;
            }
        }
        #endregion
    }
}
