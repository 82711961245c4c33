using Dorsavo.Serializers;
using System.Windows;
using Dorsavo.Common;
using Dorsavo.Controls;
using Dorsavo.Windows;
using System.Windows.Threading;

namespace Dorsavo.Client.Upgrade
{
    /// <summary>
    /// Download progress of a file; Begining is 0, so a default value means not started.
    /// </summary>
    public enum CompleteFlag
    {
        /// <summary>
        /// 开始
        /// </summary>
        Begining = 0,
        /// <summary>
        /// 下载中
        /// </summary>
        Downing,
        /// <summary>
        /// 下载完毕
        /// </summary>
        Ended
    }
}
