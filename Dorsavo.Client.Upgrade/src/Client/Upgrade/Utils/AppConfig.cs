/*
 * Holds the client's connection settings as static state. The static constructor sets defaults,
 * ReadFromFile overrides them from the appSettings of Dorsavo.Client.Entry.config under
 * ClientEntry.StartDir, and SaveToFile writes them back. The setters for server address and port,
 * and for their Curr overrides, also copy each value into HSCommClient.CommHeadParams.
 * CurrServerAddr and CurrServerPort fall back to ServerAddr and ServerPort until a command-line
 * argument sets them.
 */
using System;
using System.Configuration;
using Dorsavo.Utils;
using Dorsavo.Common;
using Dorsavo.DataSource;
using Dorsavo.HotService;

namespace Dorsavo.Client.Upgrade.Utils {
    internal static class AppConfig {
        private static readonly string CfgFilePath;
        private static readonly string Default_ServerAddr;
        private static readonly int Default_ServerPort;
        private static string _currServerAddr, _serverAddr;
        private static int _currServerPort, _serverPort;
        /// <summary>
        /// A null or empty override falls back to ServerAddr. The setter writes the same "Address"
        /// entry as ServerAddr, so that header holds whichever was assigned last.
        /// </summary>
        public static string CurrServerAddr {
            get {
                if (string.IsNullOrEmpty(_currServerAddr)) return ServerAddr;
                return _currServerAddr;
            }
            internal set {
                _currServerAddr = value;
                HSCommClient.CommHeadParams["Address"] = value;
            }
        }
        /// <summary>
        /// A port of 0 means no override, so ServerPort is returned.
        /// </summary>
        public static int CurrServerPort {
            get {
                if (_currServerPort == 0) return ServerPort;
                return _currServerPort;
            }
            internal set {
                _currServerPort = value;
                HSCommClient.CommHeadParams["Port"] = value.ToString();
            }
        }
        /// <summary>
        /// 大厅在线服务器的地址
        /// </summary>
        public static string ServerAddr {
            get { return _serverAddr; }
            set {
                _serverAddr = value;
                HSCommClient.CommHeadParams["Address"] = value;
            }
        }
        /// <summary>
        /// 大厅在线服务器的端口
        /// </summary>
        public static int ServerPort {
            get { return _serverPort; }
            set {
                _serverPort = value;
                HSCommClient.CommHeadParams["Port"] = value.ToString();
            }
        }
        /// <summary>
        /// 大厅在线服务器的列表
        /// </summary>
        internal static string ServerAddrList { get; set; }
        public static bool UseAgent = false;	//是否使用代理来连接大厅
        public static string AgentAddr = "";	//代理地址
        public static int AgentPort;	//代理端口
        /// <summary>
        /// The backing fields are assigned directly here, so CommHeadParams gets no entries until a
        /// setter runs. AgentPort starts at the same 8000 as the server port.
        /// </summary>
        static AppConfig() {
            Default_ServerAddr = "127.0.0.1";
            Default_ServerPort = 8000;
            _currServerPort = 0;
            _serverAddr = Default_ServerAddr;
            _serverPort = Default_ServerPort;
            AgentPort = Default_ServerPort;
            CfgFilePath = StringUtils.PathCombine(ClientEntry.StartDir, "Dorsavo.Client.Entry.config");
        }

        [System.Diagnostics.DebuggerHidden]
        private static string GetAppSettingValue(Configuration config, string key, string defValue) {
            try {
                return config.AppSettings.Settings[key].Value;
            }
            catch {
                return defValue;
            }
        }
        /// <summary>
        /// Updates an existing key. If the lookup fails, the key is added instead.
        /// </summary>
        private static void SetAppSettingValue(Configuration config, string key, string value) {
            try {
                config.AppSettings.Settings[key].Value = value;
            }
            catch {
                config.AppSettings.Settings.Add(key, value);
            }
        }

        public static bool ReadFromFile(string[] args) {
            // Returns false and leaves every value unchanged when the file is missing. Each key
            // falls back to the value already held, so absent keys keep their defaults.
            if (!System.IO.File.Exists(CfgFilePath)) return false;
            ExeConfigurationFileMap fileMap = new ExeConfigurationFileMap();
            fileMap.ExeConfigFilename = CfgFilePath;
            Configuration config = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
            ServerAddr = GetAppSettingValue(config, "ServerAddr", ServerAddr);
            ServerAddrList = GetAppSettingValue(config, "ServerAddrList", ServerAddrList ?? "");
            ServerPort = DbValueConvert.ToInt32(GetAppSettingValue(config, "ServerPort", ServerPort.ToString()), 0);
            UseAgent = DbValueConvert.ToBoolean(GetAppSettingValue(config, "UseAgent", UseAgent.ToString()), false);
            AgentAddr = GetAppSettingValue(config, "AgentAddr", AgentAddr);
            AgentPort = DbValueConvert.ToInt32(GetAppSettingValue(config, "AgentPort", AgentPort.ToString()), 0);

            if (args != null && args.Length > 0) {
                string[] ss = args[0].Split(new char[] { ':' });
                CurrServerAddr = ss[0];
                if (ss.Length > 1) CurrServerPort = int.Parse(ss[1]);
            }
            return true;
        }
        public static void SaveToFile() {
            // The read-only attribute is cleared so Save can write the file. CurrServerAddr and
            // CurrServerPort are not stored, so an override from args lasts only for the process.
            FileUtils.RemoveReadOnly(CfgFilePath);
            ExeConfigurationFileMap fileMap = new ExeConfigurationFileMap();
            fileMap.ExeConfigFilename = CfgFilePath;
            Configuration config = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
            SetAppSettingValue(config, "ServerAddr", ServerAddr);
            SetAppSettingValue(config, "ServerAddrList", ServerAddrList);
            SetAppSettingValue(config, "ServerPort", ServerPort.ToString());
            SetAppSettingValue(config, "UseAgent", UseAgent.ToString());
            SetAppSettingValue(config, "AgentAddr", AgentAddr);
            SetAppSettingValue(config, "AgentPort", AgentPort.ToString());
            config.Save();
        }
    }
}
