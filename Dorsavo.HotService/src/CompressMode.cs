/*
 * Compression choices whose names travel in the Compress-Mode header, where GZip turns on
 * compression.
 */
using System.ComponentModel;
using Dorsavo.Common;

namespace Dorsavo.HotService
{
    /// <summary>
    /// 压缩模式
    /// </summary>
    public enum CompressMode
    {
        [Description("<无>")]
        None = 0,
        [Description("GZip压缩")]
        GZip = 1
    }
}
