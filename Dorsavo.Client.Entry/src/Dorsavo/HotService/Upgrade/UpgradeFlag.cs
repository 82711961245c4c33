using Dorsavo.Serializers;

namespace Dorsavo.HotService.Upgrade
{
    /// <summary>
    /// 客户端升级文件的状态。
    /// </summary>
    enum UpgradeFlag : int
    {
        /// <summary>
        /// 没有任何状态信息，也就是没有升级过。
        /// </summary>
        None = 0,
        /// <summary>
        /// 需要下载
        /// </summary>
        NeedDown = 1,
        /// <summary>
        /// 临时文件已存在
        /// </summary>
        TempExists = 2,
        /// <summary>
        /// 升级成功
        /// </summary>
        UpgradeOK = 3
    }
}
