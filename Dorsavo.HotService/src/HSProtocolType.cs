/*
 * Transport choice for CommClient; PassThrough has the same value as TCP.
 */
using Dorsavo.Common;

namespace Dorsavo.HotService
{
    /// <summary>
    /// 热服务协议类型
    /// </summary>
    public enum HSProtocolType
    {
        TCP = 0,
        UDP = 1,
        PassThrough = TCP
    }
}
