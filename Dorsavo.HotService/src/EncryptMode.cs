/*
 * Encryption choices whose names travel in the Encrypt-Mode header, where DES turns on encryption.
 */
using Dorsavo.Common;

namespace Dorsavo.HotService
{
    /// <summary>
    /// 加密模式
    /// </summary>
    public enum EncryptMode
    {
        None=0,
        DES = 1
    }
}
