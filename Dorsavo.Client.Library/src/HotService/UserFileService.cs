/*
 * Client side of a remote file service. Each public call opens its own FtpCommClient and fills the
 * request parameters with a function code, the item names and the caller's identity from
 * SetDirParams. It sends the request under ServiceNo and throws the client's LastException on any
 * failed step. Listing calls decode a binary reply with StoreBase into FileRemoteInfo items, while
 * transfers loop over position-tagged chunks with a progress callback that can cancel. The
 * path-based download stages data in a per-user temp file so it can resume, then swaps it into
 * place with a backup; the DownloadDB overloads read a blob column through QueryService instead.
 */
using System;
using System.Linq;
using System.IO;
using System.ComponentModel;
using System.Collections.Specialized;
using Dorsavo.Serializers;
using Dorsavo.Controls;
using Dorsavo.DataSource;
using Dorsavo.Common;
using Dorsavo.Utils;
using Dorsavo.Query;
using Dorsavo.AppService;

namespace Dorsavo.HotService
{
    /// <summary>
    /// 文件操作工具类。
    /// </summary>
    public static class UserFileService
    {
        /// <summary>
        /// Used as the service number of every request in this class; the FuncNo parameter selects
        /// the operation.
        /// </summary>
        static readonly int ServiceNo;     //服务编号为常量。
        static readonly string ID;
        /// <summary>构造函数</summary>
        static UserFileService()
        {
            ServiceNo = 1102;
            // Seconds and milliseconds at type initialization, e.g. 07.123 seconds gives "07123".
            // It is sent only by UploadFile, as ClientId.
            ID = DateTime.Now.ToString("ssfff");
        }

        /// <summary>设置目录操作参数。</summary>
        /// <param name="isCommonFile">是否共享文件。</param>
        /// <param name="userRootName">指定主目录。缺省为登录用户的主目录。</param>
        static void SetDirParams(NameValueCollection inputParam, bool isCommonFile, string userRootName)
        {
            // Identity goes into every request, so LoginUserInfo.Current must be set before any
            // call here.
            inputParam[ConstUtils.UserIdName] = LoginUserInfo.Current.UserId;
            inputParam[ConstUtils.TokenName] = LoginUserInfo.Current.Token;

            // When isCommonFile is true, userRootName is ignored and the shared area is chosen by
            // the enterprise code instead.
            if (isCommonFile)
            {
                inputParam["IsCommonFile"] = "1";  //1-共享文件; 0或缺省-非共享文件。

                //当IsCommonFile=1时，指定企业代码。
                inputParam["ENT_CODE"] = LoginUserInfo.Current.EntCode;     //客户端传输的企业代码。
            }
            else if (!string.IsNullOrWhiteSpace(userRootName))
            {
                // A blank or whitespace-only name leaves this parameter out entirely.
                inputParam["UserRootName"] = userRootName;   //当IsCommonFile=0时有效, 用户的主目录。
            }
        }

        /// <summary>创建目录。</summary>
        /// <param name="isCommonFile">是否共享文件。</param>
        /// <param name="userRootName">指定主目录。缺省为登录用户的主目录。</param>
        public static void CreateDirectory(string name, bool isCommonFile = false, string userRootName = "")
        {
            // Each call uses its own connection, disposed by the using block even when an
            // exception is thrown.
            using (FtpCommClient client = new FtpCommClient())
            {
                // Connect reports failure by returning false; the client's LastException is
                // rethrown so callers see the underlying error.
                if (!client.Connect())
                    throw client.LastException;

                client.SendParam["FuncNo"] = "1000";
                client.SendParam["Name"] = name;
                SetDirParams(client.SendParam, isCommonFile, userRootName);

                // A non-zero status from Send or Receive means failure: the method throws and the
                // connection is disposed on the way out.
                if (client.Send(ServiceNo) != 0)
                    throw client.LastException;

                string sReturn;
                // The string reply is not inspected; a zero status alone counts as success.
                if (client.Receive(out sReturn) != 0)
                    throw client.LastException;
            }
        }

        /// <summary>移动文件。</summary>
        /// <param name="name">源目录名称。</param>
        /// <param name="newName">目标目录名称。</param>
        /// <param name="isCommonFile">是否共享文件。</param>
        /// <param name="userRootName">指定主目录。缺省为登录用户的主目录。</param>
        public static void MoveDirectory(string name, string newName, bool isCommonFile = false, string userRootName = "")
        {
            using (FtpCommClient client = new FtpCommClient())
            {
                if (!client.Connect())
                    throw client.LastException;

                // MoveDirectory and RenameDirectory send the same parameters and differ only in
                // function code.
                client.SendParam["FuncNo"] = "1001";
                client.SendParam["Name"] = name;
                client.SendParam["NewName"] = newName;
                SetDirParams(client.SendParam, isCommonFile, userRootName);

                if (client.Send(ServiceNo) != 0)
                    throw client.LastException;

                string sReturn;
                if (client.Receive(out sReturn) != 0)
                    throw client.LastException;
            }
        }

        /// <summary>重命名文件。</summary>
        /// <param name="name">源目录名称。</param>
        /// <param name="newName">目标目录名称。</param>
        /// <param name="isCommonFile">是否共享文件。</param>
        /// <param name="userRootName">指定主目录。缺省为登录用户的主目录。</param>
        public static void RenameDirectory(string name, string newName, bool isCommonFile = false, string userRootName = "")
        {
            using (FtpCommClient client = new FtpCommClient())
            {
                if (!client.Connect())
                    throw client.LastException;

                client.SendParam["FuncNo"] = "1002";
                client.SendParam["Name"] = name;
                client.SendParam["NewName"] = newName;
                SetDirParams(client.SendParam, isCommonFile, userRootName);

                if (client.Send(ServiceNo) != 0)
                    throw client.LastException;

                string sReturn;
                if (client.Receive(out sReturn) != 0)
                    throw client.LastException;
            }
        }

        /// <summary>删除目录。</summary>
        /// <param name="name">源目录名称。</param>
        /// <param name="isCommonFile">是否共享文件。</param>
        /// <param name="userRootName">指定主目录。缺省为登录用户的主目录。</param>
        public static void DeleteDirectory(string name, bool isCommonFile = false, string userRootName = "")
        {
            using (FtpCommClient client = new FtpCommClient())
            {
                if (!client.Connect())
                    throw client.LastException;

                client.SendParam["FuncNo"] = "1003";
                client.SendParam["Name"] = name;
                SetDirParams(client.SendParam, isCommonFile, userRootName);

                if (client.Send(ServiceNo) != 0)
                    throw client.LastException;

                string sReturn;
                if (client.Receive(out sReturn) != 0)
                    throw client.LastException;
            }
        }

        /// <summary>获取目录列表。</summary>
        /// <param name="name">目标目录名称。</param>
        public static BindingList<FileRemoteInfo> GetDirectories(string name, bool isCommonFile = false, string userRootName = "")
        {
            byte[] bytes;
            using (FtpCommClient client = new FtpCommClient())
            {
                if (!client.Connect())
                    throw client.LastException;

                client.SendParam["FuncNo"] = "1004";
                client.SendParam["Name"] = name;
                SetDirParams(client.SendParam, isCommonFile, userRootName);

                if (client.Send(ServiceNo) != 0)
                    throw client.LastException;

                // A binary payload is received here and decoded after the connection is closed.
                if (client.Receive(out bytes) != 0)
                    throw client.LastException;
            }
            
            var container = new BindingList<FileRemoteInfo>();
            using (MemoryStream memoryStream = new MemoryStream(bytes))
            {
                // The reply is a count followed, per directory, by its name and two date-times in
                // that order. Reading any field out of order would misalign every later entry.
                int dirCount = StoreBase.ReadValue(memoryStream, 0);
                for (int i = 0; i < dirCount; i++)
                {
                    var dirName = StoreBase.ReadValue(memoryStream, "");
                    var creationTime = StoreBase.ReadDateTime(memoryStream, true);
                    var lastWriteTime = StoreBase.ReadDateTime(memoryStream, true);
                    // Directories get IsDir true and size 0.
                    container.Add(new FileRemoteInfo(dirName, true, 0, creationTime, lastWriteTime));
                }
            }

            return container;
        }

        /// <summary>获取文件列表。</summary>
        /// <param name="name">目标目录名称。</param>
        /// <param name="isIncludeAll">是否包括所有公开文件。</param>
        public static BindingList<FileRemoteInfo> GetFiles(string name, bool isIncludeAll, bool isCommonFile = false, string userRootName = "")
        {
            byte[] bytes;
            using (FtpCommClient client = new FtpCommClient())
            {
                if (!client.Connect())
                    throw client.LastException;

                client.SendParam["FuncNo"] = "1005";
                client.SendParam["Name"] = name;
                // bool.ToString gives "True" or "False".
                client.SendParam["IsIncludeAll"] = isIncludeAll.ToString();
                SetDirParams(client.SendParam, isCommonFile, userRootName);

                if (client.Send(ServiceNo) != 0)
                    throw client.LastException;

                if (client.Receive(out bytes) != 0)
                    throw client.LastException;
            }

            var container = new BindingList<FileRemoteInfo>();
            using (MemoryStream memoryStream = new MemoryStream(bytes))
            {
                // Per file the payload holds the name, a 64-bit size and two date-times.
                int fileCount = StoreBase.ReadValue(memoryStream, 0);
                for (int i = 0; i < fileCount; i++)
                {
                    var fileName = StoreBase.ReadValue(memoryStream, "");
                    var size = StoreBase.ReadValue(memoryStream, 0L);
                    var creationTime = StoreBase.ReadDateTime(memoryStream, true);
                    var lastWriteTime = StoreBase.ReadDateTime(memoryStream, true);
                    // Entries with the .scc extension, in any letter case, are dropped only after
                    // their fields are read, so the stream stays aligned. E.g. "Form.SCC" is
                    // skipped while "form.scc.txt" has extension ".txt" and is kept.
                    if (string.Compare(Path.GetExtension(fileName), ".scc", true) != 0)
                        container.Add(new FileRemoteInfo(fileName, false, size, creationTime, lastWriteTime));
                }
            }

            return container;
        }

        /// <summary>获取目录和文件列表。</summary>
        /// <param name="name">目标目录名称。</param>
        public static BindingList<FileRemoteInfo> GetDirAndFiles(string name, bool isCommonFile = false, string userRootName = "")
        {
            byte[] bytes;
            using (FtpCommClient client = new FtpCommClient())
            {
                if (!client.Connect())
                    throw client.LastException;

                client.SendParam["FuncNo"] = "1006";
                client.SendParam["Name"] = name;
                SetDirParams(client.SendParam, isCommonFile, userRootName);

                if (client.Send(ServiceNo) != 0)
                    throw client.LastException;

                if (client.Receive(out bytes) != 0)
                    throw client.LastException;
            }

            var container = new BindingList<FileRemoteInfo>();
            using (MemoryStream memoryStream = new MemoryStream(bytes))
            {
                // The directory block comes first, followed by a file count and a file block in
                // the GetFiles layout.
                int dirCount = StoreBase.ReadValue(memoryStream, 0);
                for (int i = 0; i < dirCount; i++)
                {
                    var dirName = StoreBase.ReadValue(memoryStream, "");
                    var creationTime = StoreBase.ReadDateTime(memoryStream, true);
                    var lastWriteTime = StoreBase.ReadDateTime(memoryStream, true);
                    container.Add(new FileRemoteInfo(dirName, true, 0, creationTime, lastWriteTime));
                }

                int fileCount = StoreBase.ReadValue(memoryStream, 0);
                for (int i = 0; i < fileCount; i++)
                {
                    var fileName = StoreBase.ReadValue(memoryStream, "");
                    var size = StoreBase.ReadValue(memoryStream, 0L);
                    var creationTime = StoreBase.ReadDateTime(memoryStream, true);
                    var lastWriteTime = StoreBase.ReadDateTime(memoryStream, true);
                    if( string.Compare(Path.GetExtension(fileName), ".scc", true) != 0 )
                        container.Add(new FileRemoteInfo(fileName, false, size, creationTime, lastWriteTime));
                }
            }

            return container;
        }

        /// <summary>搜索文件列表。</summary>
        /// <param name="findText">查找目录或文件名称关键字。</param>
        public static BindingList<FileRemoteInfo> FindFiles(string findText)
        {
            byte[] bytes;
            using (FtpCommClient client = new FtpCommClient())
            {
                if (!client.Connect())
                    throw client.LastException;

                client.SendParam["FuncNo"] = "1007";
                client.SendParam["FindText"] = findText;
                // Search sends neither IsCommonFile nor UserRootName, so callers cannot pick the
                // shared area or another home directory.
                SetDirParams(client.SendParam, false, "");

                if (client.Send(ServiceNo) != 0)
                    throw client.LastException;

                if (client.Receive(out bytes) != 0)
                    throw client.LastException;
            }

            var container = new BindingList<FileRemoteInfo>();
            using (MemoryStream memoryStream = new MemoryStream(bytes))
            {
                int fileCount = StoreBase.ReadValue(memoryStream, 0);
                for (int i = 0; i < fileCount; i++)
                {
                    var fileName = StoreBase.ReadValue(memoryStream, "");
                    var size = StoreBase.ReadValue(memoryStream, 0L);
                    var creationTime = StoreBase.ReadDateTime(memoryStream, true);
                    var lastWriteTime = StoreBase.ReadDateTime(memoryStream, true);
                    if (string.Compare(Path.GetExtension(fileName), ".scc", true) != 0)
                        container.Add(new FileRemoteInfo(fileName, false, size, creationTime, lastWriteTime));
                }
            }

            return container;
        }

        /// <summary>文件名称重命名。</summary>
        /// <param name="name">文件原名称。该文件的主目录由SERVICE参数中的ID组成。</param>
        /// <param name="newName">文件新名称。该文件的主目录由SERVICE参数中的ID组成。</param>
        /// <param name="isCommonFile">是否共享文件。</param>
        /// <param name="userRootName">指定主目录。缺省为登录用户的主目录。</param>
        public static void MoveFile(string name, string newName, bool isCommonFile = false, string userRootName = "")
        {
            using (FtpCommClient client = new FtpCommClient())
            {
                if (!client.Connect())
                    throw client.LastException;

                // MoveFile and RenameFile send the same parameters and differ only in function
                // code.
                client.SendParam["FuncNo"] = "2000";
                client.SendParam["Name"] = name;
                client.SendParam["NewName"] = newName;
                SetDirParams(client.SendParam, isCommonFile, userRootName);

                if (client.Send(ServiceNo) != 0)
                    throw client.LastException;

                string sReturn;
                if (client.Receive(out sReturn) != 0)
                    throw client.LastException;
            }
        }

        /// <summary>文件名称重命名。</summary>
        /// <param name="name">文件原名称。该文件的主目录由SERVICE参数中的ID组成。</param>
        /// <param name="newName">文件新名称。该文件的主目录由SERVICE参数中的ID组成。</param>
        /// <param name="isCommonFile">是否共享文件。</param>
        /// <param name="userRootName">指定主目录。缺省为登录用户的主目录。</param>
        public static void RenameFile(string name, string newName, bool isCommonFile = false, string userRootName = "")
        {
            using (FtpCommClient client = new FtpCommClient())
            {
                if (!client.Connect())
                    throw client.LastException;

                client.SendParam["FuncNo"] = "2001";
                client.SendParam["Name"] = name;
                client.SendParam["NewName"] = newName;
                SetDirParams(client.SendParam, isCommonFile, userRootName);

                if (client.Send(ServiceNo) != 0)
                    throw client.LastException;

                string sReturn;
                if (client.Receive(out sReturn) != 0)
                    throw client.LastException;
            }
        }

        /// <summary>文件删除。</summary>
        /// <param name="name">文件名称。该文件的主目录由SERVICE参数中的ID组成。</param>
        /// <param name="isCommonFile">是否共享文件。</param>
        /// <param name="userRootName">指定主目录。缺省为登录用户的主目录。</param>
        public static void DeleteFile(string name, bool isCommonFile = false, string userRootName = "")
        {
            using (FtpCommClient client = new FtpCommClient())
            {
                if (!client.Connect())
                    throw client.LastException;

                client.SendParam["FuncNo"] = "2002";
                client.SendParam["Name"] = name;
                SetDirParams(client.SendParam, isCommonFile, userRootName);

                if (client.Send(ServiceNo) != 0)
                    throw client.LastException;

                string sReturn;
                if (client.Receive(out sReturn) != 0)
                    throw client.LastException;
            }
        }

        /// <summary>获取文件是否存在。</summary>
        /// <param name="name">文件名称。该文件的主目录由SERVICE参数中的ID组成。</param>
        /// <param name="isCommonFile">是否共享文件。</param>
        /// <param name="userRootName">指定主目录。缺省为登录用户的主目录。</param>
        public static bool FileExists(string name, bool isCommonFile = false, string userRootName = "")
        {
            using (FtpCommClient client = new FtpCommClient())
            {
                if (!client.Connect())
                    throw client.LastException;

                client.SendParam["FuncNo"] = "2003";
                client.SendParam["Name"] = name;
                SetDirParams(client.SendParam, isCommonFile, userRootName);

                if (client.Send(ServiceNo) != 0)
                    throw client.LastException;

                byte[] bytes;
                // The payload is ignored; the answer comes back as the IsExists reply parameter.
                if (client.Receive(out bytes) != 0)
                    throw client.LastException;

                // bool.Parse accepts "true" or "false" in any letter case, with surrounding
                // whitespace, and throws FormatException for any other text.
                return bool.Parse(client.ReceivedParam["IsExists"]);
            }
        }

        /// <summary>获取文件MD5值。</summary>
        /// <param name="name">文件名称。该文件的主目录由SERVICE参数中的ID组成。</param>
        /// <param name="isCommonFile">是否共享文件。</param>
        /// <param name="userRootName">指定主目录。缺省为登录用户的主目录。</param>
        public static string GetFileMD5(string name, bool isCommonFile = false, string userRootName = "")
        {
            using (FtpCommClient client = new FtpCommClient())
            {
                if (!client.Connect())
                    throw client.LastException;

                client.SendParam["FuncNo"] = "3000";
                client.SendParam["Name"] = name;
                SetDirParams(client.SendParam, isCommonFile, userRootName);

                if (client.Send(ServiceNo) != 0)
                    throw client.LastException;

                byte[] bytes;
                if (client.Receive(out bytes) != 0)
                    throw client.LastException;

                // The reply bytes are returned as hex text.
                return StringUtils.ByteToHexStr(bytes);
            }
        }

        /// <summary>文件上传。</summary>
        /// <param name="localFilePath">本地文件路径。</param>
        /// <param name="name">文件名称。该文件的主目录由SERVICE参数中的ID组成。</param>
        /// <param name="isCommonFile">是否共享文件。</param>
        /// <param name="userRootName">指定主目录。缺省为登录用户的主目录。</param>
        /// <param name="propressCallback">进度条回调函数。返回true表示取消上传。</param>
        public static void UploadFile(string localFilePath, string name, bool isCommonFile = false, string userRootName = "", long startPosition = 0, 
            Func<long, long, bool> propressCallback = null)
        {
            using (FtpCommClient client = new FtpCommClient())
            {
                if (!client.Connect())
                    throw client.LastException;

                // Size, time and attributes come from the local file; a missing file makes
                // fi.Length throw FileNotFoundException.
                FileInfo fi = new FileInfo(localFilePath);
                // Chunks are sent with the parameter collection and no service number argument, so
                // the number is carried as a parameter.
                client.SendParam["ServiceNo"] = ServiceNo.ToString();
                client.SendParam["FuncNo"] = "3001";
                client.SendParam["ClientId"] = ID;                  //客户端区分数据包标志。
                client.SendParam["Name"] = name;
                SetDirParams(client.SendParam, isCommonFile, userRootName);

                long fileSize = fi.Length;
                client.SendParam["FileSize"] = fileSize.ToString();                 //文件大小。
                // Ticks and the attribute flags as an integer let the receiver restore the same
                // time and attributes; DownloadFile reads them back in this form.
                client.SendParam["FileTime"] = fi.LastWriteTime.Ticks.ToString();   //文件上次时间
                client.SendParam["FileAttr"] = ((int)fi.Attributes).ToString();     //文件属性
                // Position tells the server where the chunk belongs. A startPosition above 0
                // resumes at that byte offset.
                client.SendParam["Position"] = startPosition.ToString();

                using (FileStream localStream = fi.OpenRead())
                {
                    if (startPosition > 0)
                        localStream.Position = startPosition;
                    
                    // 1 << 20 is 1,048,576 bytes per chunk. A 2.5 MiB file sent from position 0
                    // goes out as chunks of 1,048,576, 1,048,576 and 524,288 bytes, tagged with
                    // positions 0, 1,048,576 and 2,097,152.
                    byte[] bytes = new byte[1 << 20];    //每片数据大小。
                    int readLen = localStream.Read(bytes, 0, bytes.Length);
                    // An empty file, or a startPosition at or past the end, reads 0 bytes, so no
                    // chunk is sent at all.
                    while (readLen > 0)
                    {
                        if (client.Send(client.SendParam, bytes, 0, readLen) != 0)
                            throw client.LastException;

                        byte[] recvBytes;
                        // Each chunk waits for its reply before the next is read, so only one
                        // chunk is in flight.
                        if (client.Receive(out recvBytes) != 0)
                            throw client.LastException;

                        // The callback gets the total size and the local read position. Returning
                        // true stops without sending further chunks.
                        if (propressCallback != null && propressCallback(fileSize, localStream.Position))
                            return;

                        // After the read, the stream position is the end of the chunk just sent,
                        // which is where the next chunk starts.
                        client.SendParam["Position"] = localStream.Position.ToString();
                        readLen = localStream.Read(bytes, 0, bytes.Length);
                    }
                }
            }
        }

        /// <summary>文件流下载。</summary>
        /// <param name="localStream">本地文件流的处理器。</param>
        /// <param name="name">文件名称。该文件的主目录由SERVICE参数中的ID组成。</param>
        /// <param name="fileTime">文件的上次修改时间。</param>
        /// <param name="fileAttr">文件的属性。</param>
        /// <param name="isCommonFile">是否共享文件。</param>
        /// <param name="userRootName">指定主目录。缺省为登录用户的主目录。</param>
        /// <param name="propressCallback">进度条回调函数。返回true表示取消下载。</param>
        public static void DownloadFile(Stream localStream, string name,
            out DateTime fileTime, out FileAttributes fileAttr,
            bool isCommonFile = false, string userRootName = "", long startPosition = 0,
            Func<long, long, bool> propressCallback = null)
        {
            using (FtpCommClient client = new FtpCommClient())
            {
                if (!client.Connect())
                    throw client.LastException;

                client.SendParam["FuncNo"] = "3002";
                client.SendParam["Name"] = name;
                SetDirParams(client.SendParam, isCommonFile, userRootName);

                // Asks for at most 1024 per reply. The loop does not depend on reply size and
                // stops by comparing its running total with FileSize.
                client.SendParam["MaxBuffer"] = "1024";             //每次接收最大缓冲区大小。
                client.SendParam["Position"] = startPosition.ToString();

                if (client.Send(ServiceNo) != 0)
                    throw client.LastException;

                byte[] bytes = null;
                if (client.Receive(out bytes) != 0)
                    throw client.LastException;

                // The first reply carries the metadata: last write time as ticks, attributes as an
                // integer and the total size. These out values are set before any data is written,
                // so a cancelled download still returns them.
                fileTime = new DateTime(long.Parse(client.ReceivedParam["FileTime"]));
                fileAttr = (FileAttributes)int.Parse(client.ReceivedParam["FileAttr"]);
                long fileSize = long.Parse(client.ReceivedParam["FileSize"]);
                // The count starts at startPosition, so progress and the stop test cover the whole
                // file, not just this session.
                long currentLen = startPosition;

                // A null or empty reply ends the loop even if fewer than FileSize bytes have
                // arrived.
                while (bytes != null && bytes.Length > 0)
                {
                    localStream.Write(bytes, 0, bytes.Length);
                    // Each chunk is pushed to the underlying stream before the next request, so a
                    // partial file holds everything received.
                    localStream.Flush();
                    currentLen += bytes.Length;

                    if (propressCallback != null && propressCallback(fileSize, currentLen))
                        return;

                    // With FileSize 3000 and 1024-byte replies, currentLen goes 1024, 2048, 3000
                    // and the loop stops without a fourth request.
                    if (currentLen >= fileSize)
                        break;

                    // Each further request resends the same parameters with the new offset.
                    client.SendParam["Position"] = currentLen.ToString();
                    if (client.Send(ServiceNo) != 0)
                        throw client.LastException;

                    if (client.Receive(out bytes) != 0)
                        throw client.LastException;
                }
            }
        }

        /// <summary>文件下载。</summary>
        /// <param name="localFilePath">本地文件名。</param>
        /// <param name="name">文件名称。该文件的主目录由SERVICE参数中的ID组成。</param>
        /// <param name="isCommonFile">是否共享文件。</param>
        /// <param name="userRootName">指定主目录。缺省为登录用户的主目录。</param>
        /// <param name="propressCallback">进度条回调函数。返回true表示取消下载。</param>
        public static void DownloadFile(string localFilePath, string name, bool isCommonFile = false, string userRootName = "", long startPosition = 0, 
            Func<long, long, bool> propressCallback = null)
        {
            // The temp name depends only on the user id and remote name, so a later call for the
            // same file finds the same partial data. For user "u1" and "a.txt" the digest input is
            // "u1.a.txt".
            string uniqFile = Algorism.MD5Digest(LoginUserInfo.Current.UserId + "." + name);
            string tempFile = StringUtils.PathCombine(ClientEntry.TempDir, uniqFile + ".tmp");
            // Read-only is cleared so the temp file can be opened for writing or deleted below.
            if (File.Exists(tempFile))
                FileUtils.RemoveReadOnly(tempFile);

            try
            {
                DateTime fileTime;
                FileAttributes fileAttr;
                Stream fileStream;
                // Resume happens only when a non-zero startPosition is given and the temp file
                // exists; otherwise the temp file is created or truncated and the download starts
                // at byte 0.
                if (startPosition == 0 || !File.Exists(tempFile))
                {
                    startPosition = 0;
                    fileStream = new FileStream(tempFile, FileMode.Create, FileAccess.Write);
                }
                else
                {
                    fileStream = new FileStream(tempFile, FileMode.Open, FileAccess.Write);
                    if (startPosition > 0)
                        fileStream.Position = startPosition;
                }

                bool cancelled = false;
                // The wrapper keeps the callback's last answer, so after the inner call returns
                // the method can tell a cancel from a finished download.
                Func<long, long, bool> callback = propressCallback == null ? null :
                    (Func<long, long, bool>)((total, current) => cancelled = propressCallback(total, current));
                try
                {
                    DownloadFile(fileStream, name, out fileTime, out fileAttr, isCommonFile, userRootName, startPosition, callback);
                }
                finally
                {
                    // Closing in finally releases the temp file before it is deleted, stamped or
                    // moved below.
                    fileStream.Close();
                }
                // A cancelled download keeps the partial temp file so it can be resumed later.
                if (cancelled)
                    return;
                // Time and attributes are stamped on the temp file so they travel with it when it
                // is moved into place; zero attributes are left alone.
                File.SetLastWriteTime(tempFile, fileTime);
            	if( fileAttr > 0 )
                	File.SetAttributes(tempFile, fileAttr);
            }
            catch
            {
                // Any failure, including one while resuming, deletes the temp file, so the next
                // attempt starts from byte 0.
                if (File.Exists(tempFile))
                    File.Delete(tempFile);
                throw;
            }

            string dir = Path.GetDirectoryName(localFilePath);
            if( !Directory.Exists(dir) )
                Directory.CreateDirectory(dir);
            // An existing target is first renamed to a random .bak name in the same directory, so
            // it can be restored if moving the temp file in fails.
            if( File.Exists(localFilePath) )
            {
                string bakFile = StringUtils.PathCombine(dir, Guid.NewGuid().ToString("N") + ".bak");
                File.Move(localFilePath, bakFile);
                try
                {
                    File.Move(tempFile, localFilePath);
                    FileUtils.RemoveReadOnly(bakFile);
                    // The backup is deleted only after the new file is in place.
                    File.Delete(bakFile);
                }
                catch
                {
                    // Puts the previous file back under its own name before rethrowing.
                    File.Move(bakFile, localFilePath);
                    throw;
                }                
            }
            else
            {
                File.Move(tempFile, localFilePath);
            }
        }

        /// <summary>文件下载。</summary>
        /// <param name="name">文件名称。该文件的主目录由SERVICE参数中的ID组成。</param>
        /// <param name="isCommonFile">是否共享文件。</param>
        /// <param name="userRootName">指定主目录。缺省为登录用户的主目录。</param>
        public static void DownloadFile(IPageBaseIntf owner, string name, bool isCommonFile = false, string userRootName = "")
        {
            string localFilePath;
            using (System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog())
            {
                // The dialog filter follows the remote extension, e.g. "report.pdf" gives
                // "所有文件(*.pdf)|*.pdf"; a name without one gets "*.*".
                string ext = Path.GetExtension(name);
                if (string.IsNullOrEmpty(ext))
                    ext = ".*";
                saveFileDialog.DefaultExt = ext;
                saveFileDialog.Filter = string.Format("所有文件(*{0})|*{0}", ext);
                // Cancelling the dialog returns without downloading.
                if (saveFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return;

                localFilePath = saveFileDialog.FileName;
            }

            // The first delegate downloads with start position 0, so any earlier temp file is
            // truncated; the second shows the success message.
            owner.ShowWaitPromptAsync(
                "正在下载文件, 请稍候...",
                (e) =>
                {
                    DownloadFile(localFilePath, name, isCommonFile, userRootName);
                },
                (e) =>
                {
                    owner.ShowInformation("下载成功。", "", System.Windows.MessageBoxButton.OK);
                },
                null);
        }

        /// <summary>下载数据库中文档的文件流</summary>
        public static void DownloadDB(Stream saveStream, int connNo, string tableName, string keyName, string keyValue, string fileField)
        {
            // Selects the column fileField from tableName where keyName equals keyValue.
            // ExecuteScalar returns one value, which is converted to a byte array.
            var node = OQL.Select(OQL.Property(fileField)).From(tableName).
                Where(OQL.Property(keyName) == OQL.Constant(keyValue));
            byte[] bytes = DbValueConvert.ToBlob(QueryService.ExecuteScalar(connNo, node));
            // The whole blob is written in one call and the stream is left open for the caller.
            saveStream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>从数据库中下载文件。</summary>
        public static void DownloadDB(string localFilePath, int connNo, string tableName, string keyName, string keyValue, string fileField, string fileExt = ".*")
        {
            var node = OQL.Select(OQL.Property(fileField)).From(tableName).
                Where(OQL.Property(keyName) == OQL.Constant(keyValue));
            byte[] bytes = DbValueConvert.ToBlob(QueryService.ExecuteScalar(connNo, node));

            string dir = Path.GetDirectoryName(localFilePath);
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);
            // Read-only is cleared so FileMode.Create can overwrite and truncate the existing
            // file.
            if( File.Exists(localFilePath) )
                FileUtils.RemoveReadOnly(localFilePath);

            using( Stream localStream = new FileStream(localFilePath, FileMode.Create, FileAccess.Write) )
            {
                localStream.Write(bytes, 0, bytes.Length);
            }
        }

        /// <summary>下载数据库中文档的文件流</summary>
        public static void DownloadDB(IPageBaseIntf owner, int connNo, string tableName, string keyName, string keyValue, string fileField, string fileExt = ".*")
        {
            string localFilePath;
            using (System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog())
            {
                // A null or empty fileExt falls back to ".*", giving the filter "所有文件(*.*)|*.*".
                if (string.IsNullOrEmpty(fileExt))
                    fileExt = ".*";
                saveFileDialog.DefaultExt = fileExt;
                saveFileDialog.Filter = string.Format("所有文件(*{0})|*{0}", fileExt);
                if (saveFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return;

                localFilePath = saveFileDialog.FileName;
            }

            owner.ShowWaitPromptAsync(
                "正在下载文件, 请稍候...",
                (e) =>
                {
                    // The extension passed to this method only shapes the dialog; the download
                    // itself writes the blob to the chosen path as is.
                    DownloadDB(localFilePath, connNo, tableName, keyName, keyValue, fileField);
                },
                (e) =>
                {
                    owner.ShowInformation("下载成功。", "", System.Windows.MessageBoxButton.OK);
                },
                null);
        }
    }
}
