/*
 * Holds the list of upgrade file entries and writes or reads it as a count followed by each
 * entry's own serialized data. Reading clears the list and rebuilds it entry by entry, so it must
 * see the same order and format that saving wrote.
 */
using System.Collections.ObjectModel;
using System.IO;
using Dorsavo.Serializers;
using System;
using System.Linq;

namespace Dorsavo.HotService.Upgrade
{
    /// <summary>
    /// 升级文件集
    /// </summary>
    class UpgradeFiles : Collection<UpgradeFile>
    {
        public const string ConfigFile = "UpgradeFiles.xml";

        public UpgradeFiles()
        {
        }

        /// <summary>
        /// 将配置文件保存到流
        /// </summary>
        /// <param name="stream"></param>
        public void SaveToStream(Stream stream)
        {
            // The count is written first so that ReadFromStream knows how many entries follow.
            StoreBase.WriteValue(stream, this.Count);

            foreach (UpgradeFile file in this.Items)
            {
                file.SaveToStream(stream);
            }
        }

        /// <summary>
        /// 从配置文件流中读取文件。
        /// </summary>
        /// <param name="stream"></param>
        public void ReadFromStream(Stream stream)
        {
            this.Clear();

            int count = StoreBase.ReadValue(stream, 0);

            // A count of zero or less leaves the list empty.
            for (int i = 0; i < count; i++)
            {
                // Each entry is created with this collection as its owner before it reads its own
                // fields.
                UpgradeFile file = new UpgradeFile(this);
                file.ReadFromStream(stream);
                this.Items.Add(file);
            }
        }
    }
}
