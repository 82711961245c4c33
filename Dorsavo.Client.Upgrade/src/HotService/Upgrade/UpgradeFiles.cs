/*
 * Holds the manifest entries and serializes them as a count followed by each entry in order.
 * ReadFromStream clears the collection first and creates each entry with this collection as its
 * parent, which is where AutoUpgrader gets file.Parent.Count.
 */
using System;
using System.IO;
using Dorsavo.Utils;
using Dorsavo.Serializers;

namespace Dorsavo.HotService.Upgrade
{
    /// <summary>
    /// 需要升级的文件集合
    /// </summary>
    internal class UpgradeFiles : System.Collections.ObjectModel.Collection<UpgradeFile>
    {
        public const string ConfigFile = "UpgradeFiles.xml";

        public UpgradeFiles() { }

        public void SaveToStream(Stream stream)
        {
            StoreBase.WriteValue(stream, this.Count);
            foreach (UpgradeFile file in this.Items)
            {
                file.SaveToStream(stream);
            }
        }

        public void ReadFromStream(Stream stream)
        {
            this.Clear();
            int count = StoreBase.ReadValue(stream, 0);
            for (int i = 0; i < count; i++)
            {
                UpgradeFile file = new UpgradeFile(this);
                file.ReadFromStream(stream);
                this.Items.Add(file);
            }
        }
    }
}
