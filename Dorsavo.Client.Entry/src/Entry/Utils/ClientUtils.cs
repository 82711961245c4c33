/*
 * Helps the client's startup work with the embedded browser control and the Windows registry. Init
 * compares the stored browser version with the installed one; when they differ and the process is
 * an administrator, it writes the per-executable FeatureControl values under HKLM and saves the
 * config. When the process is not an administrator, Init returns false, and RestartAsAdmin can
 * relaunch the executable elevated. AddIETrustSite adds a domain to the current user's trusted
 * zone, and MyHttpProxy applies the configured proxy to WinINet for this process.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Windows.Interop;
using Dorsavo.Common;
using Dorsavo.DataSource;
using Dorsavo.Utils;

namespace Dorsavo.Client.Entry.Utils
{
    internal static class ClientUtils
    {
        #region Init()

        /// <summary>
        /// Returns false only when the versions differ and the process is not an administrator. Any
        /// exception returns true so that startup goes on. With IE 11 installed and no stored
        /// value, ReadFromFile gives 10, so the versions differ and the registry values are
        /// rewritten.
        /// </summary>
        public static bool Init()
        {
            try
            {
                if (CommonUtils.IsDebegerAttached)
                    return true;

                int sysIE = GetIEVersion();
                if (AppConfig.IEVersion != sysIE)
                {
                    // The FeatureControl values live under HKLM, which needs administrator rights
                    // to write.
                    if (!IsAdministrator())
                        return false;

                    AppConfig.IEVersion = sysIE;
                    SetWebBrowserVersion(sysIE);
                    AppConfig.SaveToFile();
                }

                return true;
            }
            catch
            {
                return true;
            }
        }

        private static bool IsAdministrator()
        {
            WindowsIdentity wid = WindowsIdentity.GetCurrent();
            WindowsPrincipal prp = new WindowsPrincipal(wid);
            return prp.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// The "runas" verb asks Windows for elevation; the current application then shuts down,
        /// whether or not the new process accepts the prompt.
        /// </summary>
        public static void RestartAsAdmin(string[] args)
        {
            ProcessStartInfo csinfo = new ProcessStartInfo();

            csinfo.FileName = Common.ClientEntry.StartPath;
            csinfo.Arguments = string.Join(" ", args);
            csinfo.Verb = "runas";
            Process.Start(csinfo);

            System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// The 64-bit branch reads the WOW64 view. svcVersion is preferred over Version, and only
        /// the major part is kept, so "11.0.9600" gives 11.
        /// </summary>
        public static int GetIEVersion()
        {
            string regKeyName;
            if (Environment.Is64BitOperatingSystem)
                regKeyName = @"Software\Wow6432Node\Microsoft\Internet Explorer";
            else
                regKeyName = @"Software\Microsoft\Internet Explorer";

            using (RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(regKeyName))
            {
                object oValue = key.GetValue("svcVersion");
                if (oValue == null)
                    oValue = key.GetValue("Version");

                return DbValueConvert.ToString(oValue, "").Split('.')[0].ToInt32();
            }
        }

        /// <summary>
        /// 修改WebBrowser版本
        /// </summary>
        /// <param name="version">IE实际版本</param>
        public static void SetWebBrowserVersion(int version)
        {
            try
            {
                // Emulation values are the version times 1000, so version 10 writes 10000.
                WriteWebBrowserRegKey("FEATURE_BROWSER_EMULATION", version * 1000);
                //允许AxtiveX挂载到现有的ActiveX
                WriteWebBrowserRegKey("FEATURE_ACTIVEX_REPURPOSEDETECTION", 1);
                //禁止LMZ图片
                WriteWebBrowserRegKey("FEATURE_BLOCK_LMZ_IMG", 1);
                //禁止LMZ对象
                WriteWebBrowserRegKey("FEATURE_BLOCK_LMZ_OBJECT", 1);
                //禁止LMZ脚本文件
                WriteWebBrowserRegKey("FEATURE_BLOCK_LMZ_SCRIPT", 1);
                //跨域重定向
                WriteWebBrowserRegKey("FEATURE_CROSS_DOMAIN_REDIRECT_MITIGATION", 1);
                //允许脚本粘贴操作
                WriteWebBrowserRegKey("FEATURE_ENABLE_SCRIPT_PASTE_URLACTION_IF_PROMPT", 1);
                //加强本地锁定, 禁止访问其他文件
                WriteWebBrowserRegKey("FEATURE_LOCALMACHINE_LOCKDOWN", 1);
                //使用硬件加速
                WriteWebBrowserRegKey("FEATURE_GPU_RENDERING", 1);
            }
            catch
            {
            }
        }

        [DebuggerHidden]
        private static void WriteWebBrowserRegKey(string key, double value)
        {
            string regKeyName;
            if (Environment.Is64BitOperatingSystem)
                regKeyName = @"Software\Wow6432Node\Microsoft\Internet Explorer\Main\FeatureControl";
            else
                regKeyName = @"Software\Microsoft\Internet Explorer\Main\FeatureControl";

            using (RegistryKey key1 = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(regKeyName))
            {
                using (RegistryKey key2 = key1.CreateSubKey(key))
                {
                    string appName = System.IO.Path.GetFileName(Common.ClientEntry.StartPath);
                    key2.SetValue(appName, value, RegistryValueKind.DWord);
                }
            }
        }

        /// <summary>
        /// 添加浏览器受信任的站点
        /// </summary>
        /// <param name="domain">域名</param>
        public static void AddIETrustSite(string domain)
        {
            #region 参数验证
            if (string.IsNullOrWhiteSpace(domain))
                return;

            if (domain.StartsWith("http://", StringComparison.CurrentCultureIgnoreCase))
                domain = domain.Substring(7);
            else if (domain.StartsWith("https://", StringComparison.CurrentCultureIgnoreCase))
                domain = domain.Substring(8);

            int idx;
            idx = domain.IndexOf(':');
            if (idx > 0)
                domain = domain.Substring(0, idx);
            else
            {
                idx = domain.IndexOf('/');
                if (idx > 0)
                    domain = domain.Substring(0, idx);
            }

            if (domain.StartsWith("localhost", StringComparison.CurrentCultureIgnoreCase)
                || domain.StartsWith("127.0.0.1", StringComparison.CurrentCultureIgnoreCase))
                return;

            string[] ss = domain.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            if (ss.Length < 3)
                return;
            #endregion

            #region 拆分域名
            // The last two labels form the parent key and the rest form the subdomain key:
            // "a.b.c.d" gives "c.d" and "a.b".
            int cnt = ss.Length;
            string serv = ss[--cnt];
            serv = ss[--cnt] + "." + serv;

            int i = 0;
            string subDomain = ss[i++];
            while (i < cnt)
                subDomain += "." + ss[i++];
            #endregion

            string regKeyName;
            if (Environment.Is64BitOperatingSystem)
                regKeyName = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap\Domains";
            else
                regKeyName = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap\Domains";

            // The key is opened (or created) with write access, as CreateSubKey needs it.
            using (RegistryKey key1 = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(regKeyName))
            {
                using (RegistryKey key2 = key1.CreateSubKey(serv + @"\" + subDomain))
                {
                    // Zone 2 is the Trusted Sites zone; both schemes are mapped to it.
                    key2.SetValue("http", 2, RegistryValueKind.DWord);
                    key2.SetValue("https", 2, RegistryValueKind.DWord);
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Sets the WinINet proxy for this process from AppConfig's agent settings.
    /// </summary>
    internal static class MyHttpProxy
    {
        /// <summary>
        /// Field order matches the native INTERNET_PROXY_INFO structure that InternetSetOption
        /// reads.
        /// </summary>
        private struct INTERNET_PROXY_INFO
        {
            public Int32 dwAccessType;
            public IntPtr proxy;
            public IntPtr proxyBypass;
        };

        private const int INTERNET_OPEN_TYPE_PROXY = 3;

        //Sets or retrieves the global proxy setting (version 4 or 5).
        private const int INTERNET_OPTION_PROXY = 38;

        [DllImport("wininet.dll", SetLastError = true)]
        private static extern bool InternetSetOption(IntPtr hInternet, Int32 dwOption, IntPtr lpBuffer, Int32 dwBufferLength);

        public static void RefreshIESettings()
        {
            string strProxy = string.Empty;
            // When UseAgent is false, an empty proxy string is passed.
            if (AppConfig.UseAgent)
                strProxy = string.Format(@"{0}:{1}", AppConfig.AgentAddr, AppConfig.AgentPort);

            INTERNET_PROXY_INFO info;
            // INTERNET_OPEN_TYPE_PROXY is used whether UseAgent is on or off; only the proxy
            // string changes.
            info.dwAccessType = INTERNET_OPEN_TYPE_PROXY;
            info.proxy = Marshal.StringToHGlobalAnsi(strProxy);
            info.proxyBypass = Marshal.StringToHGlobalAnsi(@"local");

            //Allocates a block of memory from the operating system heap for the INTERNET_PROXY_INFO.
            IntPtr lpBuffer = Marshal.AllocCoTaskMem(Marshal.SizeOf(info));
            //Marshals data from a managed object of type INTERNET_PROXY_INFO to a block of memory pointed to by lpBuffer.
            Marshal.StructureToPtr(info, lpBuffer, true);
            //Sets an Internet option.
            InternetSetOption(IntPtr.Zero, INTERNET_OPTION_PROXY, lpBuffer, Marshal.SizeOf(info));
        }
    }
}
