/*
 * UpgradeFile holds one entry of an upgrade file list: its relative name, MD5, size and last write
 * time, plus an in-memory Flag and Position. It persists through StoreBase. SaveToStream writes
 * the base data, then Name, FileMD5, FileSize and LastWriteTime, and ReadFromStream reads them
 * back in that same order, so the two methods must change together. Parent, Flag and Position are
 * never written, so reading only sets the four stored fields.
 */
using System;
using System.IO;
using Dorsavo.Client.Upgrade;
using Dorsavo.Serializers;

namespace Dorsavo.HotService.Upgrade
{
    /// <summary>
    /// 实例是UpFiles的部分
    /// 对应一个升级文件实例
    /// </summary>
    internal class UpgradeFile : StoreBase
    {
        /// <summary>
        /// 实例化需要提供父文件
        /// </summary>
        /// <param name="parent"></param>
        public UpgradeFile( UpgradeFiles parent)
        {
            this.Parent = parent;
            // A new entry starts as None at position 0, and neither value comes from the stream.
            this.Flag = UpgradeFlag.None;
            this.Position = 0;
        }
        /// <summary>
        /// 获得当前升级文件的对象
        /// </summary>
        internal UpgradeFiles Parent { get; set; }

        /// <summary>
        /// 获得升级文件相对路径，使用相对路径与MD5来确定升级文件
        /// </summary>
        private string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                // Only one leading backslash is removed, so "\bin\a.dll" becomes "bin\a.dll". A
                // null value throws here, because StartsWith is called on it.
                if (_name.StartsWith("\\")) _name = _name.Substring(1);
            }
        }

        /// <summary>
        /// 获得当前文件的MD5值，用于判断是否是Right文件
        /// </summary>
        public string FileMD5 {  get; set; }

        /// <summary>
        /// 获得文件的大小
        /// </summary>
        public Int64 FileSize { get; set; }

        /// <summary>
        /// 获得文件的修改时间
        /// </summary>
        public DateTime LastWriteTime { get; set; }
        
        /// <summary>
        /// 获得升级文件的状态
        /// </summary>
        internal UpgradeFlag Flag { get; set; }


        /// <summary>
        /// 获得当前文件读取位置
        /// </summary>
        internal Int64 Position { get; set; }

        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);
            WriteValue(stream, this.Name);
            WriteValue(stream, this.FileMD5);
            WriteValue(stream, this.FileSize);
            WriteValue(stream, this.LastWriteTime);
        }

        public override void ReadFromStream(Stream stream)
        {
            base.ReadFromStream(stream);
            // Assigning through the Name setter strips a stored leading backslash again. Each read
            // must match the order and type of the matching write in SaveToStream.
            this.Name = ReadValue(stream, string.Empty);
            this.FileMD5 = ReadValue(stream, string.Empty);
            this.FileSize = ReadValue(stream, (Int64)0);
            this.LastWriteTime = ReadValue(stream, DateTime.MinValue);
        }
    }

    /// <summary>
    /// 升级文件状态
    /// </summary>
    internal enum UpgradeFlag
    {
        /// <summary>
        /// None is the value the UpgradeFile constructor assigns.
        /// </summary>
        None,
        /// <summary>
        /// 需要下载
        /// </summary>
        NeedDown,
        /// <summary>
        /// 临时文件已存在
        /// </summary>
        TempExists,
        /// <summary>
        /// 升级成功
        /// </summary>
        UpgradeOK
    }
}
