/*
 * Lets an administrator view and edit platform configuration. btnReload_Click loads a
 * ConfigManager_Info into _info and binds it: framework fields through grdFramework's DataContext,
 * and three collections to list controls (service DLLs, schema DLLs, and custom keys whose Values
 * fill dgAppValues). The add, edit and delete handlers change those bound collections in place.
 * Each DataChanged event from _info marks the page modified. btnSave_Click validates _info and
 * saves it. Every handler relies on _info or on list ItemsSource values set by a load, so nothing
 * works until one succeeds.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Dorsavo.AppService;
using static Dorsavo.AppService.ConfigManager;
using Dorsavo.Common;
using Dorsavo.Controls;

namespace Dorsavo.Client.Entry.Pages
{
    public partial class Tellera102 : Dorsavo.Windows.PageBase
    {
        public Tellera102()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Configuration bound to the page and later saved; null until the first successful load
        /// and replaced on each reload.
        /// </summary>
        ConfigManager_Info _info;

        protected override void PageLoaded(RoutedEventArgs e)
        {
            // Save stays disabled until a load succeeds, so a non-admin user, who returns below,
            // never gets a usable Save button.
            btnSave.IsEnabled = false;

            if (!LoginUserInfo.Current.IsAdmin)
            {
                this.PageFrame.ShowRightPrompt("您不是系统管理员，不能配置平台参数！");
                return;
            }
            // The initial load reuses the reload handler, which ignores its sender and arguments.
            btnReload_Click(null, null);
        }

        #region 自定义配置
        private void lbKeyList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lbKeyList.SelectedItem == null)
            {
                dgAppValues.ItemsSource = null;
                return;
            }
            // The grid shows the key's own Values collection, so grid edits change that AppSetting
            // directly; the first value is preselected.
            var val = (lbKeyList.SelectedItem as ConfigManager_AppSetting).Values;
            dgAppValues.ItemsSource = val;
            dgAppValues.SelectedItem = val.FirstOrDefault();
        }

        private void btnKeyAdd_Click(object sender, RoutedEventArgs e)
        {
            // ItemsSource is null before any load, which turns adding into a no-op.
            var keyList = lbKeyList.ItemsSource as ObservableCollection<ConfigManager_AppSetting>;
            if (keyList == null) return;

            WpfCtrlUtils.ShowInputBox(null, "请输入自定义配置KEY...", "自定义配置KEY", string.Empty, (ret, value) =>
                {
                    if (ret)
                    {
                        var item = new ConfigManager_AppSetting(_info);
                        item.Key = value;
                        keyList.Add(item);
                        // Selecting the new key raises SelectionChanged, which binds its Values to
                        // dgAppValues, so the call below adds the first value to this new key.
                        lbKeyList.SelectedItem = item;

                        btnValueAdd_Click(null, null);
                    }
                });
        }

        private void btnKeyEdit_Click(object sender, RoutedEventArgs e)
        {
            var item = lbKeyList.SelectedItem as ConfigManager_AppSetting;
            if (item == null) return;

            WpfCtrlUtils.ShowInputBox(null, "请输入自定义配置KEY...", "自定义配置KEY", item.Key, (ret, value) =>
                {
                    if (ret)
                    {
                        // Key is assigned directly, so the list is rebound (null, then the same
                        // collection) to redraw the changed text, and the item is selected again
                        // afterwards.
                        item.Key = value;
                        lbKeyList.ItemsSource = null;
                        lbKeyList.ItemsSource = _info.AppSettings;
                        lbKeyList.SelectedItem = item;
                    }
                });
        }

        private void btnKeyDel_Click(object sender, RoutedEventArgs e)
        {
            if (lbKeyList.SelectedItem == null) return;

            if (this.ShowQuestion("您确定要删除当前自定义配置吗？") == MessageBoxResult.No) return;
            var list = lbKeyList.ItemsSource as ObservableCollection<ConfigManager_AppSetting>;
            list.Remove(lbKeyList.SelectedItem as ConfigManager_AppSetting);
            // Selection moves to the last remaining key, or to null when none remain, which clears
            // dgAppValues.
            lbKeyList.SelectedItem = list.LastOrDefault();
        }

        private void btnValueAdd_Click(object sender, RoutedEventArgs e)
        {
            var valueList = dgAppValues.ItemsSource as ObservableCollection<ConfigManager_AppValue>;
            if (valueList == null) return;

            // The placeholder name "value" lets the row pass the empty-name check on save; focus,
            // selection and current column place editing on the new row's first column.
            var val = new ConfigManager_AppValue(_info);
            val.Name = "value";
            valueList.Add(val);
            dgAppValues.Focus();
            dgAppValues.SelectedItem = val;
            dgAppValues.CurrentColumn = dgAppValues.Columns[0];
        }

        private void btnValueDel_Click(object sender, RoutedEventArgs e)
        {
            if (dgAppValues.SelectedItem == null) return;

            var valueList = dgAppValues.ItemsSource as ObservableCollection<ConfigManager_AppValue>;
            // Each key keeps at least one value, so deleting the only one is refused before any
            // confirmation is asked.
            if (valueList.Count == 1)
            {
                this.ShowWarning("不能删除最后一个自定义值配置！");
                return;
            }

            if (this.ShowQuestion("您确定要删除当前自定义值配置吗？") == MessageBoxResult.No) return;
            valueList.Remove(dgAppValues.SelectedItem as ConfigManager_AppValue);
        }
        #endregion

        #region 服务 DLL
        private void btnServiceDllAdd_Click(object sender, RoutedEventArgs e)
        {
            var dlls = lbServiceDllList.ItemsSource as ObservableCollection<ConfigManager_ServiceAssembly>;
            if (dlls == null) return;

            WpfCtrlUtils.ShowInputBox(null, "请输入服务 DLL 名称...", "服务DLL名称", string.Empty, (ret, value) =>
                {
                    if (ret)
                    {
                        // Unlike keys, a new DLL entry has no value list to start, so only the
                        // selection follows.
                        var item = new ConfigManager_ServiceAssembly(_info);
                        item.Filename = value;
                        dlls.Add(item);
                        lbServiceDllList.SelectedItem = item;
                    }
                });
        }

        private void btnServiceDllEdit_Click(object sender, RoutedEventArgs e)
        {
            var dll = lbServiceDllList.SelectedItem as ConfigManager_ServiceAssembly;
            if (dll == null) return;

            WpfCtrlUtils.ShowInputBox(null, "请输入服务 DLL 名称...", "服务DLL名称", dll.Filename, (ret, value) =>
                {
                    if (ret)
                    {
                        // Same rebind-and-reselect step as for keys, so the edited name is
                        // redrawn.
                        dll.Filename = value;
                        lbServiceDllList.ItemsSource = null;
                        lbServiceDllList.ItemsSource = _info.ServiceAssemblys;
                        lbServiceDllList.SelectedItem = dll;
                    }
                });
        }

        private void btnServiceDllDel_Click(object sender, RoutedEventArgs e)
        {
            if (lbServiceDllList.SelectedItem == null) return;

            if (this.ShowQuestion("您确定要删除当前服务DLL配置吗？") == MessageBoxResult.No) return;
            var list = lbServiceDllList.ItemsSource as ObservableCollection<ConfigManager_ServiceAssembly>;
            list.Remove(lbServiceDllList.SelectedItem as ConfigManager_ServiceAssembly);
            // Selection falls to the last remaining DLL entry, or none.
            lbServiceDllList.SelectedItem = list.LastOrDefault();
        }
        #endregion

        #region 架构 DLL
        private void btnSchemaDllAdd_Click(object sender, RoutedEventArgs e)
        {
            var dlls = lbSchemaDllList.ItemsSource as ObservableCollection<ConfigManager_SchemaAssembly>;
            if (dlls == null) return;

            WpfCtrlUtils.ShowInputBox(null, "请输入架构 DLL 名称...", "架构DLL名称", string.Empty, (ret, value) =>
                {
                    if (ret)
                    {
                        var item = new ConfigManager_SchemaAssembly(_info);
                        item.Filename = value;
                        dlls.Add(item);
                        lbSchemaDllList.SelectedItem = item;
                    }
                });
        }

        private void btnSchemaDllEdit_Click(object sender, RoutedEventArgs e)
        {
            var dll = lbSchemaDllList.SelectedItem as ConfigManager_SchemaAssembly;
            if (dll == null) return;

            WpfCtrlUtils.ShowInputBox(null, "请输入架构 DLL 名称...", "架构DLL名称", dll.Filename, (ret, value) =>
            {
                if (ret)
                {
                    // Same rebind-and-reselect step as for keys, so the edited name is redrawn.
                    dll.Filename = value;
                    lbSchemaDllList.ItemsSource = null;
                    lbSchemaDllList.ItemsSource = _info.SchemaAssemblys;
                    lbSchemaDllList.SelectedItem = dll;
                }
            });
        }

        private void btnSchemaDllDel_Click(object sender, RoutedEventArgs e)
        {
            if (lbSchemaDllList.SelectedItem == null) return;

            if (this.ShowQuestion("您确定要删除当前架构DLL配置吗？") == MessageBoxResult.No) return;
            var list = lbSchemaDllList.ItemsSource as ObservableCollection<ConfigManager_SchemaAssembly>;
            list.Remove(lbSchemaDllList.SelectedItem as ConfigManager_SchemaAssembly);
            // Selection falls to the last remaining DLL entry, or none.
            lbSchemaDllList.SelectedItem = list.LastOrDefault();
        }
        #endregion

        #region 保存和刷新配置
        private void btnReload_Click(object sender, RoutedEventArgs e)
        {
            // Save is re-enabled only at the end of a successful load; the error branch keeps it
            // off.
            btnSave.IsEnabled = false;

            this.ShowWaitPrompt("加载配置...", () =>
                {
                    var info = ConfigManager.ReadAllConfig();
                    // The handler is removed from the previous object first, so an old
                    // configuration can no longer mark the page modified and repeated reloads do
                    // not stack handlers.
                    if (_info != null) _info.DataChanged -= Info_DataChanged;
                    _info = info;

                    grdFramework.DataContext = _info;
                    lbServiceDllList.ItemsSource = _info.ServiceAssemblys;
                    // Each list selects its first entry only when it has one; selecting the first
                    // key also fills dgAppValues through SelectionChanged.
                    if (_info.ServiceAssemblys.Count > 0)
                        lbServiceDllList.SelectedItem = _info.ServiceAssemblys[0];

                    lbSchemaDllList.ItemsSource = _info.SchemaAssemblys;
                    if (_info.SchemaAssemblys.Count > 0)
                        lbSchemaDllList.SelectedItem = _info.SchemaAssemblys[0];

                    lbKeyList.ItemsSource = _info.AppSettings;
                    if (_info.AppSettings.Count > 0)
                        lbKeyList.SelectedItem = _info.AppSettings[0];

                    // Subscribed only after all controls are bound to the new object.
                    _info.DataChanged += Info_DataChanged;

                    btnSave.IsEnabled = true;
                },
                ex =>
                {
                    btnSave.IsEnabled = false;

                    string msg = "读取配置错误：" + ex.Message;
                    this.ShowError(msg, "", MessageBoxButton.OK);
                });
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Checks run in order and stop at the first failure with a warning; SaveAllConfig is
            // reached only when all pass.
            if (string.IsNullOrWhiteSpace(_info.AppTitle))
            {
                this.ShowWarning("框架显示标题不能为空！", "", MessageBoxButton.OK);
                return;
            }

            if (_info.TimeoutTime <= 0)
            {
                this.ShowWarning("Session 超时时间只能为大于零的整数！", "", MessageBoxButton.OK);
                return;
            }

            if (_info.RefreshTime <= 0)
            {
                this.ShowWarning("刷新间隔时间只能为大于零的整数！", "", MessageBoxButton.OK);
                return;
            }

            // Refresh must be strictly below timeout: TimeoutTime 20 with RefreshTime 20 is
            // rejected, while 30 with 20 passes.
            if (_info.TimeoutTime <= _info.RefreshTime)
            {
                this.ShowWarning("刷新间隔时间必须小于 Session 超时时间,否则 Session 会自动过期！", "", MessageBoxButton.OK);
                return;
            }

            foreach (var item in _info.ServiceAssemblys)
            {
                // Whitespace-only names count as empty here, as for keys and value names below.
                if (string.IsNullOrWhiteSpace(item.Filename))
                {
                    this.ShowWarning("服务DLL名称不能为空！", "", MessageBoxButton.OK);
                    return;
                }
            }

            foreach (var item in _info.SchemaAssemblys)
            {
                if (string.IsNullOrWhiteSpace(item.Filename))
                {
                    this.ShowWarning("架构DLL名称不能为空！", "", MessageBoxButton.OK);
                    return;
                }
            }

            foreach (var item in _info.AppSettings)
            {
                if (string.IsNullOrWhiteSpace(item.Key))
                {
                    this.ShowWarning("自定义配置键不能为空！", "", MessageBoxButton.OK);
                    return;
                }

                foreach (var val in item.Values)
                {
                    if (string.IsNullOrWhiteSpace(val.Name))
                    {
                        this.ShowWarning("自定义配置中值的名称不能为空！", "", MessageBoxButton.OK);
                        return;
                    }
                }
            }

            // Compares each key with every later one using ordinal, case-sensitive string
            // equality, so "A" and "a" both pass. For keys [x, y, x], i=0 and j=2 match and x is
            // reported. With zero or one key the loop does not run.
            for (int i = 0; i < _info.AppSettings.Count - 1; i++)
            {
                for (int j = i + 1; j < _info.AppSettings.Count; j++)
                {
                    if (_info.AppSettings[i].Key == _info.AppSettings[j].Key)
                    {
                        this.ShowWarning(string.Format("自定义配置中键 [{0}] 重复！", _info.AppSettings[i].Key), "", MessageBoxButton.OK);
                        return;
                    }
                }
            }

            this.ShowWaitPrompt("保存配置...", () =>
                {
                    // IsDataModified is cleared only after SaveAllConfig returns, so a failed save
                    // leaves the page marked modified.
                    ConfigManager.SaveAllConfig(_info);
                    this.IsDataModified = false;
                    this.ShowInformation("保存配置成功，部分新配置在重启服务器后才能生效。", "", MessageBoxButton.OK);
                },
                ex =>
                {
                    this.ShowWarning("保存配置错误：" + ex.Message, "", MessageBoxButton.OK);
                });
        }

        private void Info_DataChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Any property change reported by the bound configuration marks the page as having
            // unsaved changes.
            this.IsDataModified = true;
        }
        #endregion
    }
}
