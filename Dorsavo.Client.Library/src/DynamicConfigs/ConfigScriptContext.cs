/*
 * Holds a type key and an optional configuration name and writes them to the stream as two
 * consecutive strings. Derived contexts extend this record by calling the base methods first.
 * Dispose is empty and virtual so that subclasses can release what they own.
 */
namespace Dorsavo.DynamicConfigs
{
    using System;
    using System.IO;
    using Dorsavo.Serializers;

    /// <summary>
    /// 脚本配置上下文
    /// </summary>
    public class ConfigScriptContext : IStoreBase, IDisposable
    {
        /// <summary>
        /// 键
        /// </summary>
        public string TypeKey { get; set; } = "";

        /// <summary>
        /// The parameterless constructor leaves TypeKey as the empty string and ConfigName as null.
        /// </summary>
        public ConfigScriptContext()
            : base()
        {
        }

        public ConfigScriptContext(string typeKey)
        {
            this.TypeKey = typeKey;
        }

        /// <summary>
        /// Chains to the one-argument constructor, so TypeKey is set before ConfigName.
        /// </summary>
        public ConfigScriptContext(string typeKey, string conifgName)
            : this(typeKey)
        {
            this.ConfigName = conifgName;
        }

        /// <summary>
        /// 方案名称, 为空时, 表示使用缺省方案。针对某个方案在配置界面可针对变量设置默认值(切换值)和脚本
        /// </summary>
        public string ConfigName { get; set; }

        /// <summary>
        /// 保存到流中
        /// </summary>
        /// <param name="stream"></param>
        public virtual void SaveToStream(Stream stream)
        {
            StoreBase.WriteString(stream, this.TypeKey);
            StoreBase.WriteString(stream, this.ConfigName);
        }

        /// <summary>
        /// 从流中读取
        /// </summary>
        /// <param name="stream"></param>
        public virtual void ReadFromStream(Stream stream)
        {
            // Fields are read in the order SaveToStream writes them; swapping the two reads would
            // load the key into the name.
            this.TypeKey = StoreBase.ReadString(stream);
            this.ConfigName = StoreBase.ReadString(stream);
        }

        public virtual void Dispose()
        {
        }
    }
}
