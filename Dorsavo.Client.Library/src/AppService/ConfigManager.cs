/*
 * Holds the application configuration on the client and moves it to and from the "ConfigManager"
 * service over a connector. ReadAllConfig turns the server's stream into a ConfigManager_Info
 * tree, and SaveAllConfig writes the same fields back in the same order. Each nested item keeps a
 * reference to its owning ConfigManager_Info and reports its own property changes to that owner's
 * DataChanged event. The public Get methods call the server directly for single values and do not
 * read a loaded ConfigManager_Info.
 */
using System;
using System.IO;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Dorsavo.Serializers;

namespace Dorsavo.AppService
{
    /// <summary>
    /// 应用程序配置管理
    /// </summary>
    public static class ConfigManager
    {
        static ConnectorBase _connector = null;

        /// <summary>
        /// The static constructor runs before the first access to any ConfigManager member. So
        /// _connector is set before Invoke can use it, and all calls from this class share that one
        /// connector.
        /// </summary>
        static ConfigManager()
        {
            _connector = ConnectorBase.GetConnector();
        }

        #region 内部类型

        /// <summary>
        /// An in-memory copy of the whole configuration. Its setters reject invalid values with
        /// exceptions, raise PropertyChanged for binding, and also raise DataChanged, which the
        /// child items below feed as well.
        /// </summary>
        public class ConfigManager_Info : INotifyPropertyChanged
        {
            public ConfigManager_Info()
            {
                // The collections are created here and their setters are private, so each list
                // reference stays the same for the object's lifetime. Callers change the contents,
                // not the reference.
                ServiceAssemblys = new ObservableCollection<ConfigManager_ServiceAssembly>();
                SchemaAssemblys = new ObservableCollection<ConfigManager_SchemaAssembly>();
                AppSettings = new ObservableCollection<ConfigManager_AppSetting>();
            }

            private string _appTitle;
            public string AppTitle
            {
                get { return _appTitle; }
                set
                {
                    // IsNullOrWhiteSpace rejects null, "" and blank strings such as "   ", each
                    // with an ArgumentNullException.
                    if (string.IsNullOrWhiteSpace(value))
                    {
                        throw new ArgumentNullException("AppTitle");
                    }

                    _appTitle = value;
                    OnPropertyChanged("AppTitle");
                }
            }

            private int _timeoutTime;
            public int TimeoutTime
            {
                get { return _timeoutTime; }
                set
                {
                    // Zero and any negative value throw, so 1 is the smallest accepted timeout.
                    // Before the first assignment the field still holds its default of 0.
                    if (value <= 0)
                    {
                        throw new ArgumentOutOfRangeException("TimeoutTime");
                    }

                    _timeoutTime = value;
                    OnPropertyChanged("TimeoutTime");
                }
            }

            private int _refreshTime;
            public int RefreshTime
            {
                get { return _refreshTime; }
                set
                {
                    // Zero throws. GetRefreshTime's remark says a value below 0 means no refresh,
                    // so such a value is kept.
                    if (value == 0)
                    {
                        throw new ArgumentOutOfRangeException("RefreshTime");
                    }

                    _refreshTime = value;
                    OnPropertyChanged("RefreshTime");
                }
            }

            private string _disabledMenu;
            public string DisabledMenu
            {
                get { return _disabledMenu; }
                set
                {
                    // DisabledMenu has no check, so null and empty strings are stored and
                    // announced like any other value.
                    _disabledMenu = value;
                    OnPropertyChanged("DisabledMenu");
                }
            }

            /// <summary>
            /// 服务端外置程序集列表
            /// </summary>
            public ObservableCollection<ConfigManager_ServiceAssembly> ServiceAssemblys { get; private set; }

            /// <summary>
            /// 组件外置程序集列表
            /// </summary>
            public ObservableCollection<ConfigManager_SchemaAssembly> SchemaAssemblys { get; private set; }

            /// <summary>
            /// 应用程序设置列表
            /// </summary>
            public ObservableCollection<ConfigManager_AppSetting> AppSettings { get; private set; }

            /// <summary>
            /// 原始的属性更改方法
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// 激活服务端记录日志
            /// </summary>
            /// <param name="propertyName"></param>
            private void OnPropertyChanged(string propertyName)
            {
                // The event args are built only when PropertyChanged has handlers. Otherwise e
                // stays null, and OnDataChanged is still called with that null.
                PropertyChangedEventArgs e = null;
                if (this.PropertyChanged != null)
                {
                    e = new PropertyChangedEventArgs(propertyName);
                    this.PropertyChanged.Invoke(this, e);
                }

                this.OnDataChanged(e);
            }


            /// <summary>
            /// 当数据变更的时候
            /// 此方法用于处理服务端不记录日志的情况
            /// </summary>
            public event PropertyChangedEventHandler DataChanged;

            /// <summary>
            /// 激活服务端记录日志
            /// </summary>
            /// <param name="e"></param>
            internal void OnDataChanged(PropertyChangedEventArgs e)
            {
                // DataChanged is raised for every setter call on this object and on every child
                // built with it as parent, whether or not PropertyChanged has listeners.
                if (DataChanged != null)
                {
                    DataChanged(this, e);
                }
            }
        }

        /// <summary>
        /// One external server-side assembly file name. The constructor only stores the parent; the
        /// caller adds the item to ServiceAssemblys, as ReadAllConfig does.
        /// </summary>
        public class ConfigManager_ServiceAssembly : INotifyPropertyChanged
        {
            public ConfigManager_ServiceAssembly(ConfigManager_Info parent)
            {
                // The parent must not be null: every setter ends in _parent.OnDataChanged, which
                // would throw on a null parent.
                _parent = parent;
            }

            private ConfigManager_Info _parent;

            private string _filename;
            public string Filename
            {
                get { return _filename; }
                set
                {
                    if (string.IsNullOrWhiteSpace(value))
                    {
                        throw new ArgumentNullException("Filename");
                    }

                    _filename = value;
                    OnPropertyChanged("Filename");
                }
            }

            /// <summary>
            /// ToString returns null until Filename has been set.
            /// </summary>
            public override string ToString()
            {
                return Filename;
            }

            public event PropertyChangedEventHandler PropertyChanged;

            private void OnPropertyChanged(string propertyName)
            {
                PropertyChangedEventArgs e = null;
                if (this.PropertyChanged != null)
                {
                    e = new PropertyChangedEventArgs(propertyName);
                    this.PropertyChanged.Invoke(this, e);
                }

                _parent.OnDataChanged(e);
            }
        }

        /// <summary>
        /// This has the same shape and rules as ConfigManager_ServiceAssembly. The difference is
        /// that instances go into SchemaAssemblys and are written in their own block of the stream.
        /// </summary>
        public class ConfigManager_SchemaAssembly : INotifyPropertyChanged
        {
            public ConfigManager_SchemaAssembly(ConfigManager_Info parent)
            {
                _parent = parent;
            }

            private ConfigManager_Info _parent;

            private string _filename;
            public string Filename
            {
                get { return _filename; }
                set
                {
                    if (string.IsNullOrWhiteSpace(value))
                    {
                        throw new ArgumentNullException("Filename");
                    }

                    _filename = value;
                    OnPropertyChanged("Filename");
                }
            }

            public override string ToString()
            {
                return Filename;
            }

            public event PropertyChangedEventHandler PropertyChanged;

            private void OnPropertyChanged(string propertyName)
            {
                PropertyChangedEventArgs e = null;
                if (this.PropertyChanged != null)
                {
                    e = new PropertyChangedEventArgs(propertyName);
                    this.PropertyChanged.Invoke(this, e);
                }

                _parent.OnDataChanged(e);
            }
        }

        /// <summary>
        /// One named setting with a list of name/value entries. Both the setting and its values
        /// report changes to the same owning ConfigManager_Info.
        /// </summary>
        public class ConfigManager_AppSetting : INotifyPropertyChanged
        {
            public ConfigManager_AppSetting(ConfigManager_Info parent)
            {
                _parent = parent;
                // Like the lists on ConfigManager_Info, Values is created once here and cannot be
                // replaced from outside. Entries added to it should be built with the same parent.
                this.Values = new ObservableCollection<ConfigManager_AppValue>();
            }

            private ConfigManager_Info _parent;

            private string _key;
            public string Key
            {
                get { return _key; }
                set
                {
                    if (string.IsNullOrWhiteSpace(value))
                    {
                        throw new ArgumentNullException("Key");
                    }

                    _key = value;
                    OnPropertyChanged("Key");
                }
            }

            public ObservableCollection<ConfigManager_AppValue> Values { get; private set; }

            public event PropertyChangedEventHandler PropertyChanged;

            private void OnPropertyChanged(string propertyName)
            {
                PropertyChangedEventArgs e = null;
                if (this.PropertyChanged != null)
                {
                    e = new PropertyChangedEventArgs(propertyName);
                    this.PropertyChanged.Invoke(this, e);
                }

                _parent.OnDataChanged(e);
            }

            public override string ToString()
            {
                return this.Key;
            }
        }

        /// <summary>
        /// One entry inside a setting. Only Name is required to be non-blank; Value and Desc accept
        /// null or empty text.
        /// </summary>
        public class ConfigManager_AppValue : INotifyPropertyChanged
        {
            public ConfigManager_AppValue(ConfigManager_Info parent)
            {
                _parent = parent;
            }

            private ConfigManager_Info _parent;

            private string _name;
            public string Name
            {
                get { return _name; }
                set
                {
                    if (string.IsNullOrWhiteSpace(value))
                    {
                        throw new ArgumentNullException("Name");
                    }

                    _name = value;
                    OnPropertyChanged("Name");
                }
            }

            private string _value;
            public string Value
            {
                get { return _value; }
                set
                {
                    _value = value;
                    OnPropertyChanged("Value");
                }
            }

            private string _desc;
            public string Desc
            {
                get { return _desc; }
                set
                {
                    _desc = value;
                    OnPropertyChanged("Desc");
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            private void OnPropertyChanged(string propertyName)
            {
                PropertyChangedEventArgs e = null;
                if (this.PropertyChanged != null)
                {
                    e = new PropertyChangedEventArgs(propertyName);
                    this.PropertyChanged.Invoke(this, e);
                }

                _parent.OnDataChanged(e);
            }
        }
        #endregion

        #region 基本方法

        /// <summary>
        /// The server returns one stream, and it is read strictly in the order numbered below. That
        /// order must match SaveAllConfig exactly, or every later field is read from the wrong
        /// position. Because the setters validate, a blank title, a timeout of 0 or less, a refresh
        /// time of 0, or a blank file name, key or value name in the data throws part-way through,
        /// and no ConfigManager_Info is returned.
        /// </summary>
        internal static ConfigManager_Info ReadAllConfig()
        {
            Stream stream = Invoke<Stream>("ReadAllConfig", null, null);

            // This object is local and has no DataChanged subscribers yet, so the setter calls
            // during loading notify nobody.
            var info = new ConfigManager_Info();

            //1.AppTitle
            info.AppTitle = StoreBase.ReadString(stream);
            //2.TimeoutTime
            info.TimeoutTime = StoreBase.ReadInt(stream);
            //3.RefreshTime
            info.RefreshTime = StoreBase.ReadInt(stream);
            //4.DisabledMenu
            info.DisabledMenu = StoreBase.ReadString(stream);
            //5.ServiceAssemblys.Count
            int Count = StoreBase.ReadInt(stream);
            // Each list is stored as a count followed by that many entries. For example, a count
            // of 2 is followed by two file-name strings, and a count of 0 skips the loop.
            for (int i = 0; i < Count; i++)
            {
                ConfigManager_ServiceAssembly item = new ConfigManager_ServiceAssembly(info);
                item.Filename = StoreBase.ReadString(stream);

                info.ServiceAssemblys.Add(item);
            }
            //6.SchemaAssemblys.Count
            Count = StoreBase.ReadInt(stream);
            for (int i = 0; i < Count; i++)
            {
                ConfigManager_SchemaAssembly item = new ConfigManager_SchemaAssembly(info);
                item.Filename = StoreBase.ReadString(stream);

                info.SchemaAssemblys.Add(item);
            }
            //7.AppSettings.Count
            Count = StoreBase.ReadInt(stream);
            for (int i = 0; i < Count; i++)
            {
                ConfigManager_AppSetting item = new ConfigManager_AppSetting(info);
                item.Key = StoreBase.ReadString(stream);
                int ValueCount = StoreBase.ReadInt(stream);
                // The layout of one setting is its Key, a value count, then Name, Value and Desc
                // for each value. For example, "A", 2, n1, v1, d1, n2, v2, d2.
                for (int j = 0; j < ValueCount; j++)
                {
                    ConfigManager_AppValue appValue = new ConfigManager_AppValue(info);
                    appValue.Name = StoreBase.ReadString(stream);
                    appValue.Value = StoreBase.ReadString(stream);
                    appValue.Desc = StoreBase.ReadString(stream);
                    item.Values.Add(appValue);
                }

                info.AppSettings.Add(item);
            }
            return info;
        }

        /// <summary>
        /// Writes the same seven blocks that ReadAllConfig reads, in the same order, into one
        /// in-memory buffer. The buffer is then sent to the server in a single call.
        /// </summary>
        internal static void SaveAllConfig(ConfigManager_Info info)
        {
            MemoryStream stream = new MemoryStream();
            //1.AppTitle
            StoreBase.WriteString(stream, info.AppTitle);
            //2.TimeoutTime
            StoreBase.WriteInt(stream, info.TimeoutTime);
            //3.RefreshTime
            StoreBase.WriteInt(stream, info.RefreshTime);
            //4.DisabledMenu
            StoreBase.WriteString(stream, info.DisabledMenu);
            //5.ServiceAssemblys.Count
            StoreBase.WriteInt(stream, info.ServiceAssemblys.Count);
            foreach (var item in info.ServiceAssemblys)
            {
                //Filename
                StoreBase.WriteString(stream, item.Filename);
            }
            //6.SchemaAssemblys.Count
            StoreBase.WriteInt(stream, info.SchemaAssemblys.Count);
            foreach (var item in info.SchemaAssemblys)
            {
                //Filename
                StoreBase.WriteString(stream, item.Filename);
            }
            //7.AppSettings.Count
            StoreBase.WriteInt(stream, info.AppSettings.Count);
            foreach (var item in info.AppSettings)
            {
                // Each setting is written as its key, then its value count, then the three strings
                // of each value. This nesting matches the nested loops in ReadAllConfig.
                StoreBase.WriteString(stream, item.Key);
                StoreBase.WriteInt(stream, item.Values.Count);
                foreach (var appValue in item.Values)
                {
                    //Name
                    StoreBase.WriteString(stream, appValue.Name);
                    //Value
                    StoreBase.WriteString(stream, appValue.Value);
                    //Desc
                    StoreBase.WriteString(stream, appValue.Desc);
                }
            }

            // The type name sent is "System.IO.MemoryStream". The server's return value is
            // requested as object and is not used.
            Invoke<object>("SaveAllConfig", new string[] { typeof(MemoryStream).FullName }, new object[] { stream });
        }

        /// <summary>
        /// Every call from this class goes through here with an empty typeKey and the service name
        /// "ConfigManager". Parameterless server methods are called with null for both arrays.
        /// Because this method is public, other code can reach any method of that service by name.
        /// </summary>
        public static T Invoke<T>(string methodName, string[] argumentTypes, object[] arguments)
        {
            return _connector.Invoke<T>(string.Empty, "ConfigManager", methodName, argumentTypes, arguments);
        }


        #endregion


        #region 公共方法

        /// <summary>
        /// 获取应用系统标题
        /// </summary>
        /// <returns></returns>
        public static string GetAppTitle()
        {
            return Invoke<string>("GetAppTitle", null, null);
        }

        /// <summary>
        /// 获取应用系统刷新时间，
        /// 小于0则表示不刷新
        /// </summary>
        /// <returns></returns>
        public static int GetRefreshTime()
        {
            // The call asks the server directly each time and returns its integer unchanged, with
            // no local check or caching.
            return Invoke<int>("GetRefreshTime", null, null);
        }

        /// <summary>
        /// 获取应用系统要隐藏的菜单
        /// </summary>
        /// <returns></returns>
        public static string GetDisabledMenu()
        {
            return Invoke<string>("GetDisabledMenu", null, null);
        }

        /// <summary>
        /// 获取某项应用系统设置
        /// </summary>
        /// <param name="key"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static string GetAppConfig(string key, string name)
        {
            // The two type names and the two values are sent in the same order, key first and name
            // second. Changing one array without the other breaks the match on the server side.
            return Invoke<string>("GetAppConfig", new string[] {  typeof(string).FullName,  typeof(string).FullName }, new object[] { key, name });
        }


        #endregion


    }
}
