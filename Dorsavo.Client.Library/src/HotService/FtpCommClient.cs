/*
 * Points HSCommClient connections at a file server whose "host:port" address is read once from a
 * system parameter when the type is first used. Each new instance takes that host and port and
 * sends the static username and password as request parameters. The first instance whose host is
 * not an IP literal resolves it through DNS and stores the first address for later instances.
 */
using System;
using System.Net;
using Dorsavo.DataSource;

namespace Dorsavo.HotService
{    /// <summary>
    /// 文件服务器客户端连接对象，提供和文件服务器通讯的基本功能
    ///</summary>
    public class FtpCommClient : HSCommClient
    {
        /// <summary>
        /// Runs once before first use, so the address is loaded only once per process.
        /// </summary>
        static FtpCommClient()
        {
            FtpUsername = "";
            FtpPassword = "";
            LoadFtpServerAddr();
        }

        static bool FtpAddressParsed;
        static string FtpServerAddr;
        static int FtpServerPort;
        internal static string FtpUsername;
        internal static string FtpPassword;
        /// <summary>
        /// 获取服务器地址
        /// </summary>
        private static void LoadFtpServerAddr()
        {
            // If the stored value is blank, FtpServerAddr stays null and instances keep the base
            // class's server settings.
            string serverAddr = DbValueConvert.ToString(Dorsavo.AppService.GlobalService.GetSysParam(12, "127.0.0.1:8000")[1], "");
            if (string.IsNullOrWhiteSpace(serverAddr)) return;
            // Text before the first ':' is the host, and the second part is the port.
            string[] list = serverAddr.Split(':');
            FtpServerAddr = list[0];
            // A value without a port uses 8000. A non-numeric port falls back to the 0 passed to
            // the converter.
            if (list.Length > 1)
                FtpServerPort = DbValueConvert.ToInt32(list[1], 0);
            else
                FtpServerPort = 8000;
        }

        /// <summary>
        /// 连接服务器
        ///</summary>
        public FtpCommClient() : base()
        {
            if (!string.IsNullOrEmpty(FtpServerAddr))
            {
                ServerAddr = FtpServerAddr;
                Port = FtpServerPort;
                // Only the first instance with an address runs this check. If the DNS lookup
                // throws, the flag stays false and the next instance tries again.
                if (!FtpAddressParsed)  // 只转换一次对象地址
                {
                    IPAddress ipAddr;
                    if (!IPAddress.TryParse(ServerAddr, out ipAddr))    // 不是IP地址
                        FtpServerAddr = Dns.GetHostEntry(ServerAddr).AddressList[0].ToString();
                    FtpAddressParsed = true;
                }
            }

            // The credentials are set on every instance, after the base constructor has run.
            SendParam["Username"] = FtpUsername;
            SendParam["Password"] = FtpPassword;
        }
    }
}
