using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace Dorsavo.Utils
{
    /// <summary>
    /// 网络相关的公共函数
    /// </summary>
    public static class NetUtils
    {
        /// <summary>
        /// 获取本机的IPv4地址，没有网络地址时返回回环地址
        /// </summary>
        public static string[] GetLocalIPs()
        {
            List<string> ips = new List<string>();
            try
            {
                foreach (IPAddress address in Dns.GetHostAddresses(Dns.GetHostName()))
                {
                    if (address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(address))
                        ips.Add(address.ToString());
                }
            }
            catch (SocketException) { }
            if (ips.Count == 0)
                ips.Add(IPAddress.Loopback.ToString());
            return ips.ToArray();
        }
    }
}
