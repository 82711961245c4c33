/*
 * Communication client preset for the file service. A static table of header parameters supplies
 * the server endpoint and every other header value to each instance. The table is filled with the
 * local IP at type load, and Address and Port must be added elsewhere. A forced-login status ends
 * the application.
 */
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;

using Dorsavo.Controls;
using Dorsavo.Serializers;
using Dorsavo.Utils;
using Dorsavo.DataSource;
using Dorsavo.Common;

namespace Dorsavo.HotService
{
    public class HSCommClient : CommClient
    {
        /// <summary>报文头的通用参数：IP、供应商代码、供应商名称。
        /// 第1项必需是IP地址。</summary>
        public static Dictionary<string, string> CommHeadParams;
        static bool IsAddressParsed;
        static HSCommClient()
        {
            CommHeadParams = new Dictionary<string, string>();
            string[] ips = NetUtils.GetLocalIPs();
            // With two or more local addresses the second one is used, otherwise the first.
            if (ips.Length > 1)
                CommHeadParams[ConstUtils.ClientIpName] = ips[1];
            else
                CommHeadParams[ConstUtils.ClientIpName] = ips[0];
        }

        public HSCommClient()
        {
            SendTimeout = 60;   //超时请加大些，因上传较大文件时需要时间。
            ReceiveTimeout = 120;

            // Address and Port must be in CommHeadParams before the first instance is built, or
            // the dictionary indexer throws KeyNotFoundException.
            ServerAddr = CommHeadParams["Address"];
            Port = DbValueConvert.ToInt32(CommHeadParams["Port"], 0);
            if (!IsAddressParsed)
            {
                IPAddress address;
                // A host name is resolved once per process and replaced in the shared table by its
                // first IP. This instance still uses the name read above; later instances get the
                // IP.
                if (!IPAddress.TryParse(ServerAddr, out address))
                {
                    var hostEntry = Dns.GetHostEntry(ServerAddr);     //若是域名，则解析其IP。
                    string ipStr = hostEntry.AddressList[0].ToString();
                    CommHeadParams["Address"] = ipStr;
                }
                IsAddressParsed = true;
            }

            foreach (var pair in CommHeadParams)
            {
                // Address and Port are matched case-insensitively and kept out of the message
                // header; all other entries, including the client IP, are copied.
                if (string.Compare("Address", pair.Key, true) != 0 && string.Compare("Port", pair.Key, true) != 0)
                    SendParam[pair.Key] = pair.Value;  //set head value
            }
        }

        protected override void OnError()
        {
            // A status of int.MaxValue is handled as a forced login: the user is warned, the
            // current login is reset and the application shuts down without the base error
            // handling.
            if (LastStatusCode == int.MaxValue) //这是强制登录错误。
            {
                WpfCtrlUtils.ShowWarning(null, "点 [确定] 按钮后系统将退出！", "", System.Windows.MessageBoxButton.OK);
                LoginUserInfo.Current = new LoginUserInfo(null, "");
                System.Windows.Application.Current.Shutdown();
                return;
            }

            base.OnError();
        }
    }
}
