/*
 * Adds a Document string to the data context and appends it after everything the base writes. Its
 * stream record is therefore type key, config name, variables, data objects, then the document.
 */
namespace Dorsavo.DynamicConfigs
{
    using System.IO;
    using Dorsavo.Serializers;

    /// <summary>
    /// 标签转换上下文
    /// </summary>
    public class TagConvertContext : ConfigDataContext
    {
        public TagConvertContext()
            : base()
        {
        }

        public TagConvertContext(string typeKey)
            : base(typeKey)
        {
        }

        public TagConvertContext(string typeKey, string conifgName)
            : base(typeKey, conifgName)
        {
        }

        /// <summary>
        /// 文档
        /// </summary>
        public string Document { get; set; }

        /// <summary>
        /// 保存到流中
        /// </summary>
        /// <param name="stream"></param>
        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);
            StoreBase.WriteString(stream, this.Document);
        }

        /// <summary>
        /// 从流中读取
        /// </summary>
        /// <param name="stream"></param>
        public override void ReadFromStream(Stream stream)
        {
            // The base part must be read in full before the document string, matching the order
            // SaveToStream writes.
            base.ReadFromStream(stream);
            this.Document = StoreBase.ReadString(stream);
        }
    }
}
