/*
 * Keeps the client's settings in static fields, loads them from a config file next to the
 * executable, and writes them back. ReadFromFile fills each field from the file's appSettings and
 * uses the field's current value when a key is missing. A host:port command-line argument then
 * overrides the server for this session only. The server address and port setters also copy the
 * value into HSCommClient.CommHeadParams, so whichever setter runs last decides what those headers
 * carry. Both loading and saving end by syncing the startup-folder shortcut with AutoRun, and
 * SetWindowInfo applies the saved geometry to the main window.
 */
using Dorsavo.DataSource;
using Dorsavo.HotService;
using Dorsavo.Utils;
using Dorsavo.Windows;
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Windows;
using Dorsavo.Client.Entry.Utils;
using Dorsavo.Common;

namespace Dorsavo.Client.Entry
{
    internal static class AppConfig
    {
        private static readonly string CfgFilePath = StringUtils.PathCombine(ClientEntry.StartDir, "Dorsavo.Client.Entry.config");
        private static readonly string Default_ServerAddr = "127.0.0.1";
        private static readonly int Default_ServerPort = 8000;
        /// <summary>
        /// Used in SetWindowInfo as the fallback size and the centring base when the saved geometry
        /// is rejected.
        /// </summary>
        internal static readonly Size FormMinSize = new Size(800, 500);

        /// <summary>
        /// Session-only override taken from the command line; SaveToFile never writes it, so only
        /// ServerAddr survives a restart.
        /// </summary>
        private static string _currServerAddr = null;
        public static string CurrServerAddr
        {
            // Null or empty means no override, so callers get the persisted ServerAddr.
            get { return string.IsNullOrEmpty(_currServerAddr) ? ServerAddr : _currServerAddr; }
            internal set
            {
                _currServerAddr = value;
                HSCommClient.CommHeadParams["Address"] = value;
            }
        }

        /// <summary>
        /// Zero means no override, so CurrServerPort falls back to ServerPort.
        /// </summary>
        private static int _currServerPort = 0;
        public static int CurrServerPort
        {
            get { return _currServerPort == 0 ? ServerPort : _currServerPort; }
            internal set
            {
                _currServerPort = value;
                HSCommClient.CommHeadParams["Port"] = value.ToString();
            }
        }

        private static string _serverAddr = Default_ServerAddr;
        public static string ServerAddr
        {
            get { return _serverAddr; }
            // Also rewrites the Address header, replacing any value a CurrServerAddr assignment
            // put there earlier.
            set { _serverAddr = value; HSCommClient.CommHeadParams["Address"] = value; }
        }

        private static int _serverPort = Default_ServerPort;
        public static int ServerPort
        {
            get { return _serverPort; }
            set { _serverPort = value; HSCommClient.CommHeadParams["Port"] = value.ToString(); }
        }

        /// <summary>
        /// Null until ReadFromFile runs; it is read and saved as one raw string and never split
        /// here.
        /// </summary>
        internal static string ServerAddrList { get; set; }

        /// <summary>
        /// Proxy settings that MyHttpProxy.RefreshIESettings turns into an addr:port proxy string
        /// when UseAgent is true.
        /// </summary>
        public static bool UseAgent = false;
        public static string AgentAddr = "";
        public static int AgentPort = Default_ServerPort;

        public static string SkinName = "Default";

        public static bool AutoRun = true;
        public static bool AutoUpgrade = true;
        public static bool MinToTray = true;
        public static bool ExitToTray = false;
        /// <summary>
        /// Zero until ReadFromFile runs; ClientUtils.Init compares it with the installed browser
        /// version to decide whether the registry needs rewriting.
        /// </summary>
        public static int IEVersion = 0;

        /// <summary>
        /// All zero before loading, so SetWindowInfo sees a width under 100 and falls back to a
        /// centred default window.
        /// </summary>
        public static double FormLastLeft = 0;
        public static double FormLastTop = 0;
        public static double FormLastWidth = 0;
        public static double FormLastHeight = 0;
        public static WindowState FormLastState = WindowState.Maximized;

        public static string LastUserId = "";
        public static string AutoLoginPswd = "";
        public static int AutoLoginExpireDay = 7;
        /// <summary>
        /// Stays MinValue when the stored text is missing or cannot be parsed.
        /// </summary>
        public static DateTime LastLoginTime = DateTime.MinValue;

        #region 从文件读取Config
        /// <summary>
        /// The indexer returns null for a missing key, so reading .Value throws and defValue is
        /// returned; DebuggerHidden stops the debugger from stepping into that expected failure.
        /// </summary>
        [DebuggerHidden]
        private static string GetAppSettingValue(Configuration config, string key, string defValue)
        {
            try
            {
                return config.AppSettings.Settings[key].Value;
            }
            catch
            {
                return defValue;
            }
        }

        /// <summary>
        /// Updates an existing key in place; a missing key makes the indexer return null, and the
        /// exception path adds the key instead.
        /// </summary>
        private static void SetAppSettingValue(Configuration config, string key, string value)
        {
            try
            {
                config.AppSettings.Settings[key].Value = value;
            }
            catch
            {
                config.AppSettings.Settings.Add(key, value);
            }
        }

        /// <summary>
        /// Returns false when no config file exists, leaving every field at its default except any
        /// command-line server; returns true after a full load.
        /// </summary>
        public static bool ReadFromFile(string[] args)
        {
            if (!File.Exists(CfgFilePath))
            {
                // With no file, only the command-line server is applied and the shortcut is
                // written for the default AutoRun of true.
                if (args != null && args.Length > 0)
                {
                    // An argument such as "host:9000" gives address "host" and port 9000; a bare
                    // "host" changes only the address.
                    string[] servAddr = args[0].Split(':');
                    CurrServerAddr = servAddr[0];
                    if (servAddr.Length > 1)
                        CurrServerPort = int.Parse(servAddr[1]);
                }
                WriteRunShortcut(AutoRun);
                return false;
            }

            ExeConfigurationFileMap configMap = new ExeConfigurationFileMap();
            configMap.ExeConfigFilename = CfgFilePath;
            Configuration _configuration = ConfigurationManager.OpenMappedExeConfiguration(configMap, ConfigurationUserLevel.None);

            ServerAddr = GetAppSettingValue(_configuration, "ServerAddr", ServerAddr);
            ServerAddrList = GetAppSettingValue(_configuration, "ServerAddrList", ServerAddrList ?? "");
            ServerPort = GetAppSettingValue(_configuration, "ServerPort", ServerPort.ToString()).ToInt32();
            UseAgent = GetAppSettingValue(_configuration, "UseAgent", UseAgent.ToString()).ToBoolean();
            AgentAddr = GetAppSettingValue(_configuration, "AgentAddr", AgentAddr);
            AgentPort = GetAppSettingValue(_configuration, "AgentPort", AgentPort.ToString()).ToInt32();

            // Applied after ServerAddr and ServerPort are read because those setters also write
            // the headers; in the other order the file values would overwrite the command-line
            // ones in CommHeadParams.
            if (args != null && args.Length > 0)
            {
                string[] servAddr = args[0].Split(':');
                CurrServerAddr = servAddr[0];
                if (servAddr.Length > 1)
                    CurrServerPort = int.Parse(servAddr[1]);
            }
            SkinName = GetAppSettingValue(_configuration, "SkinName", SkinName);
            AutoRun = GetAppSettingValue(_configuration, "AutoRun", AutoRun.ToString()).ToBoolean();
            // Ignores the stored value; SaveToFile also always writes true.
            AutoUpgrade = true;
            MinToTray = GetAppSettingValue(_configuration, "MinToTray", MinToTray.ToString()).ToBoolean();
            ExitToTray = GetAppSettingValue(_configuration, "ExitToTray", ExitToTray.ToString()).ToBoolean();

            // The default used when the file has no IEVersion key is the installed version capped
            // at 10, so an installed 11 defaults to 10.
            int ieVer = ClientUtils.GetIEVersion();
            if (ieVer > 10)
                ieVer = 10;
            IEVersion = GetAppSettingValue(_configuration, "IEVersion", ieVer.ToString()).ToInt32();

            FormLastLeft = GetAppSettingValue(_configuration, "FormLastLeft", FormLastLeft.ToString()).ToDouble();
            FormLastTop = GetAppSettingValue(_configuration, "FormLastTop", FormLastTop.ToString()).ToDouble();
            FormLastWidth = GetAppSettingValue(_configuration, "FormLastWidth", FormLastWidth.ToString()).ToDouble();
            FormLastHeight = GetAppSettingValue(_configuration, "FormLastHeight", FormLastHeight.ToString()).ToDouble();
            // Enum.Parse throws if the stored text is not a WindowState name.
            FormLastState = (WindowState)Enum.Parse(typeof(WindowState), GetAppSettingValue(_configuration, "FormLastState", FormLastState.ToString()));

            AutoLoginExpireDay = GetAppSettingValue(_configuration, "AutoLoginExpireDay", AutoLoginExpireDay.ToString()).ToInt32();
            LastUserId = GetAppSettingValue(_configuration, "LastUserId", LastUserId);

            string str = GetAppSettingValue(_configuration, "LastLoginTime", string.Empty);
            if (!string.IsNullOrWhiteSpace(str))
                DateTime.TryParse(str, out LastLoginTime);

            AutoLoginPswd = GetAppSettingValue(_configuration, "AutoLoginPswd", string.Empty);

            // Runs on every load so the startup shortcut matches the AutoRun value just read.
            WriteRunShortcut(AutoRun);

            return true;
        }

        /// <summary>
        /// Call after ReadFromFile; otherwise the zero fields fail the size check and the window
        /// opens centred at 800x500 and maximized.
        /// </summary>
        internal static void SetWindowInfo(Window mainWindow)
        {
            // A negative Left, which a window saved on a monitor to the left of the primary one
            // has, also triggers the reset. On a 1920x1080 primary screen the reset gives Left 560
            // and Top 290.
            if (FormLastLeft < 0 || FormLastTop < 0 || FormLastWidth < 100 || FormLastHeight < 100)
            {
                FormLastLeft = (SystemParameters.PrimaryScreenWidth - FormMinSize.Width) / 2;
                FormLastTop = (SystemParameters.PrimaryScreenHeight - FormMinSize.Height) / 2;
                FormLastWidth = FormMinSize.Width;
                FormLastHeight = FormMinSize.Height;
                FormLastState = WindowState.Maximized;
            }

            mainWindow.Left = FormLastLeft;
            mainWindow.Top = FormLastTop;
            mainWindow.Width = FormLastWidth;
            mainWindow.Height = FormLastHeight;
            mainWindow.WindowState = FormLastState;
        }

        /// <summary>
        /// Keeps a .lnk named after the assembly title in the user's Startup folder while autoRun
        /// is true and removes it otherwise.
        /// </summary>
        private static void WriteRunShortcut(bool autoRun)
        {
            string startupDir = Environment.GetFolderPath(Environment.SpecialFolder.Startup);
            string startLink = StringUtils.PathCombine(startupDir, AboutUtils.AssemblyTitle + ".lnk");
            // Clears the read-only flag first so that both the overwrite and the delete below can
            // succeed.
            if (File.Exists(startLink))
                FileUtils.RemoveReadOnly(startLink);

            if (autoRun)
            {
                FileShortcut fileLink = new FileShortcut();
                if (File.Exists(startLink))
                    fileLink.Load(startLink);

                fileLink.Path = ClientEntry.StartPath;
                fileLink.WorkingDirectory = ClientEntry.StartDir;
                fileLink.Description = AboutUtils.AssemblyDescription;

                fileLink.Save(startLink);
            }
            else
            {
                if (File.Exists(startLink))
                    File.Delete(startLink);
            }
        }
        #endregion

        /// <summary>
        /// Rewrites every setting, creating missing keys. It clears the file's read-only flag first
        /// so that Save can overwrite the file.
        /// </summary>
        public static void SaveToFile()
        {
            FileUtils.RemoveReadOnly(CfgFilePath);

            ExeConfigurationFileMap configMap = new ExeConfigurationFileMap();
            configMap.ExeConfigFilename = CfgFilePath;
            Configuration _configuration = ConfigurationManager.OpenMappedExeConfiguration(configMap, ConfigurationUserLevel.None);

            SetAppSettingValue(_configuration, "ServerAddr", ServerAddr);
            SetAppSettingValue(_configuration, "ServerAddrList", ServerAddrList);
            SetAppSettingValue(_configuration, "ServerPort", ServerPort.ToString());
            SetAppSettingValue(_configuration, "UseAgent", UseAgent.ToString());
            SetAppSettingValue(_configuration, "AgentAddr", AgentAddr);
            SetAppSettingValue(_configuration, "AgentPort", AgentPort.ToString());
            SetAppSettingValue(_configuration, "SkinName", SkinName);
            SetAppSettingValue(_configuration, "AutoRun", AutoRun.ToString());
            SetAppSettingValue(_configuration, "AutoUpgrade", true.ToString());
            SetAppSettingValue(_configuration, "MinToTray", MinToTray.ToString());
            SetAppSettingValue(_configuration, "ExitToTray", ExitToTray.ToString());
            SetAppSettingValue(_configuration, "IEVersion", IEVersion.ToString());
            SetAppSettingValue(_configuration, "FormLastLeft", FormLastLeft.ToString());
            SetAppSettingValue(_configuration, "FormLastTop", FormLastTop.ToString());
            SetAppSettingValue(_configuration, "FormLastWidth", FormLastWidth.ToString());
            SetAppSettingValue(_configuration, "FormLastHeight", FormLastHeight.ToString());
            SetAppSettingValue(_configuration, "FormLastState", FormLastState.ToString());
            SetAppSettingValue(_configuration, "AutoLoginExpireDay", AutoLoginExpireDay.ToString());
            SetAppSettingValue(_configuration, "LastUserId", LastUserId);
            // Written with DateTimeToStr and read back with DateTime.TryParse in ReadFromFile.
            SetAppSettingValue(_configuration, "LastLoginTime", LastLoginTime.DateTimeToStr());
            SetAppSettingValue(_configuration, "AutoLoginPswd", AutoLoginPswd);

            // The shortcut is synced before the file is saved, so an exception from Save still
            // leaves the shortcut matching AutoRun.
            WriteRunShortcut(AutoRun);

            _configuration.Save();
        }
    }
}
