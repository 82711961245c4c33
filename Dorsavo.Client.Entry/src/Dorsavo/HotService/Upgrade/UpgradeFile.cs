/*
 * Holds one upgrade file's metadata (name, MD5 text, size, last write time) and writes and reads
 * it through the StoreBase stream helpers, after whatever the base class stores. Flag and Position
 * are set in the constructor and kept in memory only, because neither is written nor read.
 */
using System;
using System.IO;
using Dorsavo.Common;
using Dorsavo.Utilities;
using Dorsavo.Serializers;

namespace Dorsavo.HotService.Upgrade
{
    internal class UpgradeFile : StoreBase
    {
        public UpgradeFile(UpgradeFiles parent)
        {
            this.Parent = parent;
            this.Flag = UpgradeFlag.None;
            this.Position = 0;
        }

        internal UpgradeFiles Parent { get; set; }
        string _name;
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                // Drops one leading backslash, so "\\bin\\a.dll" is stored as "bin\\a.dll"; a null
                // value makes StartsWith throw.
                if (_name.StartsWith("\\")) _name = _name.Substring(1);
            }
        }
        public string FileMD5 { get; set; }
        public long FileSize { get; set; }
        public DateTime LastWriteTime { get; set; }

        internal UpgradeFlag Flag { get; set; }
        internal long Position { get; set; }

        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);

            WriteValue(stream, Name);
            WriteValue(stream, FileMD5);
            WriteValue(stream, FileSize);
            WriteValue(stream, LastWriteTime);
        }
        public override void ReadFromStream(Stream stream)
        {
            base.ReadFromStream(stream);

            // Fields are read back in exactly the order SaveToStream writes them, so reordering
            // either side misreads every later field.
            this.Name = ReadValue(stream, string.Empty);
            this.FileMD5 = ReadValue(stream, string.Empty);
            this.FileSize = ReadValue(stream, (long)0);
            this.LastWriteTime = ReadValue(stream, DateTime.MinValue);
        }
    }
}
