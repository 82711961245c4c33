/*
 * Wraps each help-line request in one short round trip over an HSCommClient: connect, fill
 * SendParam with a FuncNo code and its arguments, Send to ServiceNo, Receive, then decode the
 * reply. Queries turn the reply body into a DataTable or TelleraDataSet through
 * StoreBase.FromBytes. Saves send a serialized table or dictionary as the body and only check the
 * reply's error code. DownloadFile and UploadFile move file data in chunks on one connection,
 * passing a Position parameter each time. Any failure of Connect, Send or Receive throws the
 * client's LastException, and the using block still disposes the connection.
 */
using System;
using System.IO;
using System.Data;
using System.Collections.Generic;
using Dorsavo.Serializers;
using Dorsavo.DataEntity;
using Dorsavo.AppService;
using Dorsavo.Common;

namespace Dorsavo.HotService
{
    ///<summary>
    /// 热线服务公共函数
    ///</summary>
    public static class FeedbackService
    {
        /// <summary>
        /// Service number passed to every Send in this class, and also sent as a "ServiceNo"
        /// parameter by UploadFile; it is static and not readonly, so changing it redirects every
        /// later request.
        /// </summary>
        private static int ServiceNo = 100;

        /// <summary>
        /// 查询反馈问题表
        /// </summary>
        /// <param name="maxCount">最大查询数量</param>
        /// <param name="findText">关键查询字符</param>
        /// <returns>返回数据表</returns>
        public static DataTable QueryFeedback(int maxCount, string findText)
        {
            // Each call opens and disposes its own connection; no client is shared between methods
            // or calls.
            using (CommClient client = new HSCommClient())
            {
                // Connect reports failure by returning false, so the exception to throw is taken
                // from LastException.
                if (!client.Connect())
                    throw client.LastException;

                client.SendParam["FuncNo"] = "1000";
                client.SendParam["MaxCount"] = maxCount.ToString();
                // The EntCode key is always sent, as an empty string when no user is logged in.
                if (LoginUserInfo.Current.IsLogin)
                    client.SendParam["EntCode"] = LoginUserInfo.Current.EntInfo.EntCode;
                else
                    client.SendParam["EntCode"] = "";

                client.SendParam["FindText"] = findText;
                // The request has an empty body; every argument travels in SendParam.
                if (client.Send(ServiceNo, "") != (int)ErrorCode.None)
                    throw client.LastException;

                byte[] resultBuf;
                if (client.Receive(out resultBuf) != (int)ErrorCode.None)
                    throw client.LastException;

                // The cast throws InvalidCastException if the reply body does not decode to a
                // DataTable.
                return (DataTable)StoreBase.FromBytes(resultBuf);
            }
        }

        /// <summary>
        /// 查询所有附件
        /// </summary>
        /// <param name="feedbackId">反馈表FeedbackId</param>
        /// <returns>返回附件数据集</returns>
        public static TelleraDataSet QueryAllAttach(string feedbackId)
        {
            using (CommClient client = new HSCommClient())
            {
                if (!client.Connect())
                    throw client.LastException;

                client.SendParam["FuncNo"] = "1001";
                client.SendParam["FeedbackId"] = feedbackId;

                if (client.Send(ServiceNo, "") != (int)ErrorCode.None)
                    throw client.LastException;

                byte[] resultBuf;
                if (client.Receive(out resultBuf) != (int)ErrorCode.None)
                    throw client.LastException;

                // Unlike the other queries, this reply is cast to TelleraDataSet.
                return (TelleraDataSet)StoreBase.FromBytes(resultBuf);
            }
        }

        /// <summary>
        /// 查询附件表架构
        /// </summary>
        /// <returns>返回数据表</returns>
        public static DataTable QueryAttachSchema()
        {
            using (CommClient client = new HSCommClient())
            {
                if (!client.Connect())
                    throw client.LastException;

                // FuncNo is the only parameter this request sends.
                client.SendParam["FuncNo"] = "1002";

                if (client.Send(ServiceNo, "") != (int)ErrorCode.None)
                    throw client.LastException;

                byte[] resultBuf;
                if (client.Receive(out resultBuf) != (int)ErrorCode.None)
                    throw client.LastException;

                return (DataTable)StoreBase.FromBytes(resultBuf);
            }
        }


        /// <summary>
        /// 查询帮助表
        /// </summary>
        /// <param name="parentId">上级目录Id</param>
        /// <returns>返回数据表</returns>
        public static DataTable QueryHelp(string parentId)
        {
            using (CommClient client = new HSCommClient())
            {
                if (!client.Connect())
                    throw client.LastException;

                client.SendParam["FuncNo"] = "1100";
                client.SendParam["ParentId"] = parentId;

                if (client.Send(ServiceNo, "") != (int)ErrorCode.None)
                    throw client.LastException;

                byte[] resultBuf;
                if (client.Receive(out resultBuf) != (int)ErrorCode.None)
                    throw client.LastException;

                return (DataTable)StoreBase.FromBytes(resultBuf);
            }
        }


        /// <summary>
        /// 取得服务器上可用的目录
        /// </summary>
        /// <param name="targetName">目标目录名</param>
        /// <returns>返回路径</returns>
        public static string GetUsableDir(string targetName)
        {
            using (CommClient client = new HSCommClient())
            {
                if (!client.Connect())
                    throw client.LastException;

                client.SendParam["FuncNo"] = "2000";
                // TargetName is left out entirely when null or empty, rather than sent empty.
                if (!string.IsNullOrEmpty(targetName))
                    client.SendParam["TargetName"] = targetName;
                // MaxCount is set to 10000 only when SendParam yields an empty value for that key.
                if (string.IsNullOrEmpty(client.SendParam["MaxCount"]))
                {
                    int maxCount = 10000;
                    client.SendParam["MaxCount"] = maxCount.ToString();
                }
                if (client.Send(ServiceNo, string.Empty) != (int)ErrorCode.None)
                    throw client.LastException;

                byte[] resultBuf;
                if (client.Receive(out resultBuf) != (int)ErrorCode.None)
                    throw client.LastException;

                // The result comes from the DirName reply parameter; the reply body is not
                // decoded.
                return client.ReceivedParam["DirName"];
            }
        }

        /// <summary>
        /// 下载带路径的文件到本地流
        /// </summary>
        /// <param name="fullPath">服务器路径</param>
        /// <param name="downloadStream">下载流</param>
        public static void DownloadFile(string fullPath, System.IO.Stream downloadStream)
        {
            // A null or empty path is rejected before any connection is made.
            if (string.IsNullOrEmpty(fullPath))
                throw new System.ArgumentNullException("fullPath");

            string targetName, fileName;
            // The directory part goes out as TargetName and the file name as Name.
            FileFtpService.SplitFullPath(fullPath, out targetName, out fileName);

            using (CommClient client = new HSCommClient())
            {
                if (!client.Connect())
                    throw client.LastException;

                client.SendParam["FuncNo"] = "2001";
                if (!string.IsNullOrEmpty(targetName))
                    client.SendParam["TargetName"] = targetName;
                client.SendParam["Name"] = fileName;
                // The first request asks for data from offset 0; later requests reuse the same
                // SendParam and change only Position.
                client.SendParam["SyncAttr"] = true.ToString();
                client.SendParam["MaxBuffer"] = "1024";
                client.SendParam["Position"] = 0.ToString();

                if (client.Send(ServiceNo, string.Empty) != (int)ErrorCode.None)
                    throw client.LastException;

                // 接收服务器返回
                byte[] buffer;
                // FileNotFound is not an error here: the method returns without writing anything
                // to the stream.
                int errorCode = client.Receive(out buffer);
                if (errorCode == (int)ErrorCode.FileNotFound)
                    return;      // 文件不存在则直接返回
                else if (errorCode != (int)ErrorCode.None)
                    throw client.LastException;

                // The total size comes from the first reply; Int64.Parse throws if FileSize is
                // missing or not numeric.
                long fileSize = Int64.Parse(client.ReceivedParam["FileSize"]);
                long downloadedSize = 0;

                // 循环接收数据
                do
                {
                    // The first pass writes the data carried by the initial reply, then each later
                    // pass writes the chunk just received. For example, a 2500-byte file sent in
                    // 1024-byte chunks writes 1024, 2048 and then 2500 bytes in total, and the
                    // method returns at 2500.
                    if (buffer != null && buffer.Length > 0)
                    {
                        downloadStream.Write(buffer, 0, buffer.Length);
                        // Flushing after every chunk pushes data to the caller's stream as it
                        // arrives.
                        downloadStream.Flush();
                        downloadedSize += buffer.Length;
                    }

                    // downloadedSize 应即文件 Position
                    if (downloadedSize >= fileSize)
                        return;

                    // The next request starts at the number of bytes already written.
                    client.SendParam["Position"] = downloadedSize.ToString();
                    if (client.Send(ServiceNo, string.Empty) != (int)ErrorCode.None)
                        throw client.LastException;
                }
                while (client.Receive(out buffer) == (int)ErrorCode.None);

                // Reached only when a Receive inside the loop fails; a complete download returns
                // from inside the loop.
                throw client.LastException;
            }
        }

        /// <summary>
        /// 上传本地流到指定路径的文件
        /// </summary>
        /// <param name="fullPath">服务器路径</param>
        /// <param name="uploadStream">上传流</param>
        public static void UploadFile(string fullPath, System.IO.Stream uploadStream)
        {
            // fullPath is checked before it is split and uploadStream after, but both checks run
            // before connecting.
            if (string.IsNullOrEmpty(fullPath))
                throw new System.ArgumentNullException("fullPath");

            string targetName, fileName;
            FileFtpService.SplitFullPath(fullPath, out targetName, out fileName);

            if (uploadStream == null)
                throw new System.ArgumentNullException("uploadStream");

            using (CommClient client = new HSCommClient())
            {
                if (!client.Connect())
                    throw client.LastException;

                client.SendParam["FuncNo"] = "2002";
                client.SendParam["ChangeType"] = "Created";
                client.SendParam["Name"] = fileName;
                client.SendParam["IsDir"] = false.ToString();
                // FileSize comes from uploadStream.Length, which throws NotSupportedException on a
                // stream that cannot seek.
                client.SendParam["FileSize"] = uploadStream.Length.ToString();
                // FileTime is the local time of the upload, in DateTime ticks.
                client.SendParam["FileTime"] = DateTime.Now.Ticks.ToString();
                client.SendParam["FileAttr"] = ((int)FileAttributes.Normal).ToString();
                client.SendParam["ServiceNo"] = ServiceNo.ToString();

                if (!string.IsNullOrEmpty(targetName))
                    client.SendParam["TargetName"] = targetName;
                // ClientID is taken from FileFtpService.ID.
                client.SendParam["ClientID"] = FileFtpService.ID;
                client.SendParam["Position"] = 0.ToString();

                // A 1 MB buffer is read once and then refilled before each chunk is sent.
                byte[] buffer = new byte[1048576];    // 使用1MB的缓存
                // An empty stream reads 0 here, so the loop never runs and no data request is sent
                // after connecting.
                int readLen = uploadStream.Read(buffer, 0, buffer.Length);

                // 上传文件数据
                while (readLen > 0)
                {
                    // This Send overload takes the current parameter set together with the filled
                    // part of the buffer, so each chunk carries its own Position.
                    if (client.Send(client.SendParam, buffer, 0, readLen) != (int)ErrorCode.None)
                        throw client.LastException;

                    byte[] resultBuf;
                    if (client.Receive(out resultBuf) != (int)ErrorCode.None)
                        throw client.LastException;

                    // After the read, the stream's Position is the offset of the next chunk. For
                    // example, after a full first chunk it is 1048576, which is sent with the
                    // second chunk.
                    client.SendParam["Position"] = uploadStream.Position.ToString();
                    readLen = uploadStream.Read(buffer, 0, buffer.Length);
                }
            }
        }





        /// <summary>
        /// 保存反馈表
        /// </summary>
        /// <param name="feedbackId">问题反馈表JOB_ID</param>
        /// <param name="sysId">系统表识ID</param>
        /// <param name="feedbackType">问题反馈类型</param>
        /// <param name="linkInfo">联系方式</param>
        /// <param name="feedbackContent">反馈问题内容</param>
        /// <param name="attachTable">附件数据表</param>
        public static void SaveFeedbackTable(int sysId, string feedbackId, int feedbackType, string linkInfo, string feedbackContent, DataTable attachTable)
        {
            using (CommClient client = new HSCommClient())
            {
                if (!client.Connect())
                    throw client.LastException;

                client.SendParam["FuncNo"] = "3000";
                client.SendParam["SYS_ID"] = sysId.ToString();
                client.SendParam["FeedbackId"] = feedbackId;

                // The enterprise code and user name are read from the current login without the
                // IsLogin check that QueryFeedback makes.
                client.SendParam["EntCode"] = LoginUserInfo.Current.EntInfo.EntCode;
                client.SendParam["USER_NAME"] = LoginUserInfo.Current.UserName;
                client.SendParam["FeedbackType"] = feedbackType.ToString();
                client.SendParam["LinkInfo"] = linkInfo;

                // The text is sent as Base64 of its UTF-8 bytes so any characters fit in a
                // parameter value. For example, "hi" becomes bytes 0x68 0x69 and then "aGk=".
                string strContent = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(feedbackContent));
                client.SendParam["FeedbackContent"] = strContent;

                // The attachment table is serialized as the request body.
                byte[] attachBytes = StoreBase.ToBytes(attachTable, false);

                if (client.Send(ServiceNo, attachBytes) != (int)ErrorCode.None)
                    throw client.LastException;

                byte[] resultBuf;
                // Only the error code matters; the reply body is not read.
                if (client.Receive(out resultBuf) != (int)ErrorCode.None)
                    throw client.LastException;
            }
        }

        /// <summary>
        /// 保存回复内容
        /// </summary>
        /// <param name="feedbackId">问题反馈表JOB_ID</param>
        /// <param name="replyContent">回复文字内容</param>
        /// <param name="attachTable">附件表</param>
        public static void SaveReplyTable(string feedbackId, string replyContent, DataTable attachTable)
        {
            using (CommClient client = new HSCommClient())
            {
                if (!client.Connect())
                    throw client.LastException;

                client.SendParam["FuncNo"] = "3001";
                client.SendParam["FeedbackId"] = feedbackId;

                // The reply is attributed to the current user's UserId.
                client.SendParam["Reply_USERID"] = Dorsavo.Common.LoginUserInfo.Current.UserId;

                // Same Base64-of-UTF-8 encoding as the feedback content.
                string strContent = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(replyContent));
                client.SendParam["ReplyContent"] = strContent;

                byte[] attachBytes = StoreBase.ToBytes(attachTable, false);

                if (client.Send(ServiceNo, attachBytes) != (int)ErrorCode.None)
                    throw client.LastException;

                byte[] resultBuf;
                if (client.Receive(out resultBuf) != (int)ErrorCode.None)
                    throw client.LastException;
            }
        }

        /// <summary>
        /// 保存帮助内容
        /// </summary>
        /// <param name="rowDict">字段更新字典</param>
        public static void SaveHelpRow(Dictionary<string, object> rowDict)
        {
            using (CommClient client = new HSCommClient())
            {
                if (!client.Connect())
                    throw client.LastException;

                client.SendParam["FuncNo"] = "3100";
                // The entire dictionary is serialized as the body, so the field names and values
                // are decided by the caller.
                byte[] sendBuf = StoreBase.ToBytes(rowDict, false);
                if (client.Send(ServiceNo, sendBuf) != (int)ErrorCode.None)
                    throw client.LastException;

                byte[] resultBuf;
                if (client.Receive(out resultBuf) != (int)ErrorCode.None)
                    throw client.LastException;
            }
        }

        /// <summary>
        /// 删除帮助内容
        /// </summary>
        /// <param name="helpRow">帮助数据行</param>
        /// <param name="rserRootName">帮助内容保存目录</param>
        public static void DeleteHelpRow(DataRow helpRow, string rserRootName)
        {
            using (CommClient client = new HSCommClient())
            {
                if (!client.Connect())
                    throw client.LastException;

                client.SendParam["FuncNo"] = "3101";
                client.SendParam["UserRootName"] = rserRootName;
                // The (string) casts throw InvalidCastException if the column holds DBNull, while
                // IsDir goes through ToString and accepts any value.
                client.SendParam["HelpId"] = (string)helpRow["HelpId"];
                client.SendParam["IsDir"] = helpRow["IsDir"].ToString();
                client.SendParam["FileName"] = (string)helpRow["FileName"];
                
                if (client.Send(ServiceNo, "") != (int)ErrorCode.None)
                    throw client.LastException;

                byte[] resultBuf;
                if (client.Receive(out resultBuf) != (int)ErrorCode.None)
                    throw client.LastException;
            }
        }

        /// <summary>
        /// 修改帮助顺序号
        /// </summary>
        /// <param name="currHelpId">当前HelpId</param>
        /// <param name="prevHelpId">相邻的HelpId</param>
        public static void ChangeHelpOrderNum(string currHelpId, string prevHelpId)
        {
            using (CommClient client = new HSCommClient())
            {
                if (!client.Connect())
                    throw client.LastException;

                client.SendParam["FuncNo"] = "3102";
                // The two help ids are only passed along to the server.
                client.SendParam["CurrHelpId"] = currHelpId;
                client.SendParam["PrevHelpId"] = prevHelpId;

                if (client.Send(ServiceNo, "") != (int)ErrorCode.None)
                    throw client.LastException;

                byte[] resultBuf;
                if (client.Receive(out resultBuf) != (int)ErrorCode.None)
                    throw client.LastException;
            }
        }
    }
}
