/*
 * Name-keyed list of configuration variables whose indexers read and write the variables' Values
 * rather than the variable objects. A write through an indexer to an existing variable raises
 * ItemChanged around the assignment. Listeners get the changing event before the new value is set
 * and the changed event after it. The stream form is a count followed by each variable's own
 * record.
 */
namespace Dorsavo.DynamicConfigs
{
    using System.IO;
    using Dorsavo.Collections;
    using Dorsavo.Serializers;

    /// <summary>
    /// 配置变量集合
    /// </summary>
    public class ConfigVariableCollection : NamedEventCollection<ConfigVariable>, IStoreBase
    {
        /// <summary>
        /// 取值
        /// </summary>
        public new object this[int index]
        {
            get
            {
                // Reading out of range yields null instead of throwing, while the setter below
                // throws; a null can also mean a variable whose Value is null.
                if (index < 0 || index >= this.Count)
                {
                    return null;
                }

                return base[index].Value;
            }
            set
            {
                if (index < 0 || index >= this.Count)
                {
                    throw new System.ArgumentOutOfRangeException("index");
                }

                ConfigVariable item = base[index];
                // The new object is compared by reference with the current effective Value, so
                // assigning the very same object raises no events.
                if (value != item.Value)
                {
                    // The event carries the position so listeners can tell which variable changed.
                    NamedCollectionChangeEventArgs e = new NamedCollectionChangeEventArgs(NamedCollectionChangeType.ItemChanged, index);
                    this.OnCollectionChanging(e);

                    item.Value = value;

                    this.OnCollectionChanged(e);
                }
            }
        }

        /// <summary>
        /// 取值
        /// </summary>
        public new object this[string key]
        {
            get
            {
                if (!this.Contains(key))
                {
                    return null;
                }
                return base[key].Value;
            }
            set
            {
                // Example: setting this["Limit"] = 5 when no Limit exists creates a variable named
                // Limit with Value 5 and appends it through Add, instead of raising ItemChanged.
                if (!this.Contains(key))
                {
                    ConfigVariable newItem = new ConfigVariable(key);
                    newItem.Value = value;
                    this.Add(newItem);
                    return;
                }

                ConfigVariable item = base[key];
                if (value != item.Value)
                {
                    // The key indexer has no position of its own, so it looks one up to build the
                    // same event as the int indexer.
                    int index = this.IndexOf(item);
                    NamedCollectionChangeEventArgs e = new NamedCollectionChangeEventArgs(NamedCollectionChangeType.ItemChanged, index);
                    this.OnCollectionChanging(e);

                    item.Value = value;
                    this.OnCollectionChanged(e);
                }
            }
        }

        /// <summary>
        /// 获得指定名称的值
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool TryGetValue(string name, out object value)
        {
            // Unlike the string indexer, this tells a missing name (false) apart from a present
            // variable whose Value is null (true, with null).
            ConfigVariable item;
            if (this.TryGet(name, out item))
            {
                value = item.Value;
                return true;
            }

            value = null;
            return false;
        }

        /// <summary>
        /// 从流中读取
        /// </summary>
        /// <param name="stream"></param>
        public void ReadFromStream(Stream stream)
        {
            // Clearing first makes a read replace the contents; the count then says how many
            // variable records follow.
            this.Clear();

            int count = StoreBase.ReadInt(stream);
            for (int i = 0; i < count; i++)
            {
                ConfigVariable item = new ConfigVariable();
                item.ReadFromStream(stream);
                this.Add(item);
            }
        }

        /// <summary>
        /// 保存到流中
        /// </summary>
        /// <param name="stream"></param>
        public void SaveToStream(Stream stream)
        {
            // The count is written before the items so ReadFromStream knows how many records to
            // read back; an empty collection writes just a zero.
            StoreBase.WriteInt(stream, this.Count);
            foreach (ConfigVariable item in this)
            {
                item.SaveToStream(stream);
            }
        }
    }
}
