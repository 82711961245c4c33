// Part of the application server stand-in (see Program.cs): ServiceNo 1000, the upgraders' file list
// (FuncNo 1000) and chunked download (FuncNo 2000) of the upgrade folder.
using System;
using System.Collections.Specialized;
using System.IO;
using Dorsavo.Serializers;
using Dorsavo.Utils;

namespace Dorsavo.Stubs.AppServer
{
    class UpgradeService
    {
        const int ChunkSize = 1024 * 1024;
        readonly string _upgradeDir;

        public UpgradeService(string upgradeDir)
        {
            _upgradeDir = string.IsNullOrEmpty(upgradeDir) ? null : Path.GetFullPath(upgradeDir);
        }

        public void Handle(NameValueCollection request, Reply reply)
        {
            string funcNo = request["FuncNo"];
            if (funcNo == "1000")
                reply.Body = GetFileList();
            else if (funcNo == "2000")
                Download(request["FileName"], long.Parse(request["Position"]), reply);
            else
                reply.SetError(404, "功能 " + funcNo + " 不存在！");
        }

        /// <summary>Relative names ('/'-separated) of the files under the upgrade folder.</summary>
        string[] GetFileNames()
        {
            if (_upgradeDir == null || !Directory.Exists(_upgradeDir)) return new string[0];
            string[] files = Directory.GetFiles(_upgradeDir, "*", SearchOption.AllDirectories);
            Array.Sort(files, StringComparer.Ordinal);
            for (int i = 0; i < files.Length; i++)
            {
                files[i] = files[i].Substring(_upgradeDir.Length).TrimStart(Path.DirectorySeparatorChar).Replace(Path.DirectorySeparatorChar, '/');
            }
            return files;
        }

        /// <summary>The list as the upgraders' UpgradeFiles.ReadFromStream reads it: the count, then per
        /// file the StoreBase part, name, MD5, size and time; nothing when there are no files.</summary>
        byte[] GetFileList()
        {
            string[] names = GetFileNames();
            if (names.Length == 0) return null;
            using (var stream = new MemoryStream())
            {
                StoreBase.WriteValue(stream, names.Length);
                foreach (string name in names)
                {
                    var info = new FileInfo(Path.Combine(_upgradeDir, name));
                    new UpgradeFile
                    {
                        Name = name,
                        FileMD5 = Algorism.MD5FileStr(info.FullName),
                        FileSize = info.Length,
                        LastWriteTime = info.LastWriteTime
                    }.SaveToStream(stream);
                }
                return stream.ToArray();
            }
        }

        /// <summary>Up to ChunkSize bytes from the position, with FileTime (ticks) and FileOver.</summary>
        void Download(string fileName, long position, Reply reply)
        {
            if (Array.IndexOf(GetFileNames(), fileName) < 0)
            {
                reply.SetError(404, "文件 " + fileName + " 不存在！");
                return;
            }
            var info = new FileInfo(Path.Combine(_upgradeDir, fileName));
            reply.Body = ReadChunk(info, position, ChunkSize);
            reply.Head["FileTime"] = info.LastWriteTime.Ticks.ToString();
            reply.Head["FileOver"] = (Math.Min(position, info.Length) + reply.Body.Length >= info.Length).ToString();
        }

        /// <summary>Up to maxBuffer bytes of the file from the position (at most its end).</summary>
        internal static byte[] ReadChunk(FileInfo info, long position, int maxBuffer)
        {
            using (FileStream fs = info.OpenRead())
            {
                fs.Position = Math.Min(position, fs.Length);
                var chunk = new byte[Math.Min(maxBuffer, fs.Length - fs.Position)];
                int count = 0;
                while (count < chunk.Length)
                {
                    count += fs.Read(chunk, count, chunk.Length - count);
                }
                return chunk;
            }
        }

        class UpgradeFile : StoreBase
        {
            public string Name;
            public string FileMD5;
            public long FileSize;
            public DateTime LastWriteTime;

            public override void SaveToStream(Stream stream)
            {
                base.SaveToStream(stream);
                WriteValue(stream, Name);
                WriteValue(stream, FileMD5);
                WriteValue(stream, FileSize);
                WriteValue(stream, LastWriteTime);
            }
        }
    }
}
