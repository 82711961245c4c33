// Part of the application server stand-in (see Program.cs): the file services, whose files are kept
// in the folder Files beside the stand-in. ServiceNo 1110 (FileFtpService: Files\<TargetName>\...),
// 1101 (whether a session key is logged in), 1102 (UserFileService, the cloud disk: Files\Users\<user
// or UserRootName>\... and Files\Common\<ENT_CODE>\...) and 100 (feedback: its attachments in
// Files\Feedback\<TargetName>\...; its feedback, attachment and help lists answer empty tables, and
// the feedback and help it is sent are not kept). Uploads and downloads go in chunks at the Position
// the client sends; a download answers FileTime, FileAttr and FileSize with each chunk.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Dorsavo.Serializers;
using Dorsavo.Utils;

namespace Dorsavo.Stubs.AppServer
{
    class FileServices
    {
        const int ChunkSize = 1024 * 1024;
        readonly string _root;
        readonly AppServices _appServices;

        public FileServices(string dataDir, AppServices appServices)
        {
            _root = Path.Combine(Path.GetFullPath(dataDir), "Files");
            _appServices = appServices;
        }

        public void Handle(string serviceNo, NameValueCollection request, byte[] body, Reply reply)
        {
            string name = request["Name"];
            string ftpPath = serviceNo == "1110" ? PathIn(request["TargetName"], name) : PathIn("Feedback", request["TargetName"], name);
            string userRoot = PathIn(UserRoot(request));
            string userPath = PathIn(UserRoot(request), name);
            string newUserPath = PathIn(UserRoot(request), request["NewName"]);
            switch (serviceNo + "." + request["FuncNo"])
            {
                case "1101.1000":
                    reply.Head["LoginFlag"] = _appServices.IsSession(request["DORSAVO_TOKEN"]) ? "1" : "0";
                    break;
                case "1110.1000":
                case "100.2002":
                    if (request["ChangeType"] == "Deleted") File.Delete(ftpPath);
                    else Upload(ftpPath, request, body);
                    break;
                case "1110.2000":
                case "100.2001":
                    Download(ftpPath, request, reply);
                    break;
                case "1110.1002":
                    File.Copy(ftpPath, PathIn(request["TargetName"], request["NewName"]), true);
                    break;
                case "1110.3001":
                    reply.Head["FileSize"] = new FileInfo(ftpPath).Length.ToString();
                    break;
                case "1110.3002":
                    reply.Head["FileMD5"] = Algorism.MD5FileStr(ftpPath);
                    break;
                case "1110.5000":
                    reply.Head["IsExists"] = File.Exists(ftpPath).ToString();
                    break;
                case "1110.4000":
                case "100.2000":
                    reply.Head["DirName"] = UsableDir(ftpPath, int.Parse(request["MaxCount"]));
                    break;
                case "1102.1000":
                    Directory.CreateDirectory(userPath);
                    break;
                case "1102.1001":
                case "1102.1002":
                    Directory.Move(userPath, newUserPath);
                    break;
                case "1102.1003":
                    Directory.Delete(userPath, true);
                    break;
                case "1102.1004":
                    reply.Body = List(userRoot, userPath, true, false, false);
                    break;
                case "1102.1005":
                    reply.Body = List(userRoot, userPath, false, true, request["IsIncludeAll"] == "True");
                    break;
                case "1102.1006":
                    reply.Body = List(userRoot, userPath, true, true, false);
                    break;
                case "1102.1007":
                    reply.Body = List(userRoot, userRoot, false, true, true, request["FindText"]);
                    break;
                case "1102.2000":
                case "1102.2001":
                    File.Move(userPath, newUserPath);
                    break;
                case "1102.2002":
                    File.Delete(userPath);
                    break;
                case "1102.2003":
                    reply.Head["IsExists"] = File.Exists(userPath).ToString();
                    break;
                case "1102.3000":
                    using (MD5 md5 = MD5.Create())
                    using (FileStream stream = File.OpenRead(userPath))
                        reply.Body = md5.ComputeHash(stream);
                    break;
                case "1102.3001":
                    Upload(userPath, request, body);
                    break;
                case "1102.3002":
                    Download(userPath, request, reply);
                    break;
                // The lists of the feedback service: the empty tables of its client's methods.
                case "100.1000":
                    reply.Body = StoreBase.ToBytes(_appServices.Answer("FeedbackService", "QueryFeedback", null, new object[0]), false);
                    break;
                case "100.1001":
                    reply.Body = StoreBase.ToBytes(_appServices.Answer("FeedbackService", "QueryAllAttach", null, new object[0]), false);
                    break;
                case "100.1002":
                    reply.Body = StoreBase.ToBytes(_appServices.Answer("FeedbackService", "QueryAttachSchema", null, new object[0]), false);
                    break;
                case "100.1100":
                    reply.Body = StoreBase.ToBytes(_appServices.Answer("FeedbackService", "QueryHelp", null, new object[0]), false);
                    break;
                case "100.3000":
                case "100.3001":
                case "100.3100":
                case "100.3101":
                case "100.3102":
                    break;
                default:
                    reply.SetError(404, "功能 " + request["FuncNo"] + " 不存在！");
                    break;
            }
        }

        /// <summary>The cloud-disk folder of the request: the enterprise's shared one, or the user's
        /// (UserRootName, else the user id).</summary>
        static string UserRoot(NameValueCollection request)
        {
            if (request["IsCommonFile"] == "1") return Path.Combine("Common", request["ENT_CODE"] ?? "");
            return Path.Combine("Users", string.IsNullOrWhiteSpace(request["UserRootName"]) ? request["DORSAVO_USERID"] ?? "" : request["UserRootName"]);
        }

        /// <summary>The full path of the parts (names with '\' or '/') under Files.</summary>
        string PathIn(params string[] parts)
        {
            string path = _root;
            foreach (string part in parts.Where(p => !string.IsNullOrEmpty(p)))
                path = Path.Combine(path, part.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar).TrimStart(Path.DirectorySeparatorChar));
            return Path.GetFullPath(path);
        }

        /// <summary>Writes the chunk at Position (the first chunk starts the file anew; with IsAppend
        /// it goes at the end); the file takes FileTime.</summary>
        static void Upload(string path, NameValueCollection request, byte[] body)
        {
            long position = long.Parse(request["Position"] ?? "0");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            bool isAppend = request["IsAppend"] == "True";
            using (var fs = new FileStream(path, position == 0 && !isAppend ? FileMode.Create : FileMode.OpenOrCreate, FileAccess.Write))
            {
                fs.Position = isAppend ? fs.Length : position;
                fs.Write(body ?? new byte[0], 0, body == null ? 0 : body.Length);
            }
            long fileTime;
            if (long.TryParse(request["FileTime"], out fileTime) && fileTime > 0) File.SetLastWriteTime(path, new DateTime(fileTime));
        }

        /// <summary>Up to MaxBuffer (else 1 MiB) bytes from Position, with FileTime, FileAttr and
        /// FileSize; a missing file answers the status the client reads as "no such file".</summary>
        static void Download(string path, NameValueCollection request, Reply reply)
        {
            if (!File.Exists(path))
            {
                reply.SetError(404, "文件 " + request["Name"] + " 不存在！");
                return;
            }
            var info = new FileInfo(path);
            int maxBuffer;
            if (!int.TryParse(request["MaxBuffer"], out maxBuffer) || maxBuffer <= 0) maxBuffer = ChunkSize;
            reply.Body = UpgradeService.ReadChunk(info, long.Parse(request["Position"] ?? "0"), maxBuffer);
            reply.Head["FileTime"] = info.LastWriteTime.Ticks.ToString();
            reply.Head["FileAttr"] = ((int)info.Attributes).ToString();
            reply.Head["FileSize"] = info.Length.ToString();
        }

        /// <summary>The directories (count, then name, creation and last write time each) and the
        /// files (count, then name, size, creation and last write time each) under the folder, as
        /// UserFileService reads them; names are the paths under the user's folder (root), with '\'.
        /// With findText, the files below the folder whose name holds it.</summary>
        static byte[] List(string root, string folder, bool dirs, bool files, bool all, string findText = null)
        {
            var option = all ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            using (var stream = new MemoryStream())
            {
                if (dirs)
                {
                    string[] names = Directory.Exists(folder) ? Directory.GetDirectories(folder) : new string[0];
                    StoreBase.WriteValue(stream, names.Length);
                    foreach (string name in names)
                    {
                        StoreBase.WriteValue(stream, RelativeName(root, name));
                        StoreBase.WriteDateTime(stream, Directory.GetCreationTime(name), true);
                        StoreBase.WriteDateTime(stream, Directory.GetLastWriteTime(name), true);
                    }
                }
                if (files)
                {
                    string[] names = (Directory.Exists(folder) ? Directory.GetFiles(folder, "*", option) : new string[0])
                        .Where(n => findText == null || Path.GetFileName(n).IndexOf(findText, StringComparison.OrdinalIgnoreCase) >= 0).ToArray();
                    StoreBase.WriteValue(stream, names.Length);
                    foreach (string name in names)
                    {
                        var info = new FileInfo(name);
                        StoreBase.WriteValue(stream, RelativeName(root, name));
                        StoreBase.WriteValue(stream, info.Length);
                        StoreBase.WriteDateTime(stream, info.CreationTime, true);
                        StoreBase.WriteDateTime(stream, info.LastWriteTime, true);
                    }
                }
                return stream.ToArray();
            }
        }

        static string RelativeName(string root, string path)
        {
            return path.Substring(root.Length).TrimStart(Path.DirectorySeparatorChar).Replace(Path.DirectorySeparatorChar, '\\');
        }

        /// <summary>The last numbered folder under the target that holds fewer than maxCount
        /// entries, or the next number.</summary>
        static string UsableDir(string target, int maxCount)
        {
            for (int i = 1; ; i++)
            {
                string dir = Path.Combine(target, i.ToString());
                if (!Directory.Exists(dir) || Directory.GetFileSystemEntries(dir).Length < maxCount) return i.ToString();
            }
        }
    }
}
