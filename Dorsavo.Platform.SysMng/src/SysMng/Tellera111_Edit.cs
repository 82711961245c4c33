/*
 * Modal editor for one configuration row, opened through ShowForm with the row as a DynamicData
 * entity. SelfInit chooses the input by MANAGE_TYPE: type 1 fills a drop-down from VALUE_RANGE and
 * VALUE_DESC, type 2 adds a button that opens a picker window named in VALUE_SELECTURL, type 3
 * adds a button that opens the expression list and keeps the text read-only, and any other type is
 * free text. The picker buttons write their result back into _entityRow. Submit saves CONFIG_VALUE
 * through GlobalService and closes the dialog with true, which ShowForm reports to the caller.
 */
namespace Dorsavo.Platform.SysMng
{
    using Dorsavo.AppService;
    using Dorsavo.Common;
    using Dorsavo.Controls;
    using Dorsavo.DataEntity;
    using Dorsavo.DataSource;
    using Dorsavo.DynamicExprs;
    using Dorsavo.Utils;
    using Dorsavo.Windows;
    using System;
    using System.CodeDom.Compiler;
    using System.Data;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using System.Windows.Shapes;

    public partial class Tellera111_Edit : DialogWindow
    {
        /// <summary>
        /// Entity being edited. The value button and submit both read and write its fields.
        /// </summary>
        private DynamicData _entityRow;
        private DataTable _configTable;

        private Tellera111_Edit(DynamicData entityRow, DataTable configTable)
        {
            this.InitializeComponent();
            this.SelfInit(entityRow, configTable);
        }

        /// <summary>
        /// Handles the value button, which SelfInit shows only for MANAGE_TYPE 2 and 3. The type 2
        /// branch relies on the Tag that SelfInit set from VALUE_SELECTURL.
        /// </summary>
        private void btnConfigValue_Click(object sender, RoutedEventArgs e)
        {
            int manageType = DbValueConvert.ToInt32(this._entityRow["MANAGE_TYPE"], 0);
            if (manageType == 2)
            {
                // VALUE_SELECTURL has the form "assembly;window". The window part is used as a
                // file name without its extension, then matched case-insensitively against type
                // names in that assembly. If the string has fewer than two parts, an error is shown.
                string[] urlParts = ((string) this.btnConfigValue.Tag).Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                if (urlParts.Length < 2)
                {
                    WpfCtrlUtils.ShowError(this, "参数选择窗口配置不正确！", "", MessageBoxButton.OK);
                    return;
                }
                // Example: "Biz.Module;Views/PickColor.xaml" looks up the assembly Biz.Module and
                // a type named PickColor in any letter case. The first type whose name matches is
                // used.
                Assembly busiAssembly = ClientEntry.GetBusiAssembly(urlParts[0]);
                if (busiAssembly == null)
                {
                    WpfCtrlUtils.ShowError(this, $"没有找到程序集{urlParts[0]}！", "", MessageBoxButton.OK);
                    return;
                }
                string name = System.IO.Path.GetFileNameWithoutExtension(urlParts[1]);
                Type windowType = null;
                foreach (Type candidate in busiAssembly.GetTypes())
                {
                    if (string.Compare(candidate.Name, name, StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        windowType = candidate;
                        break;
                    }
                }
                if (windowType == null)
                {
                    WpfCtrlUtils.ShowError(this, $"在程序集{urlParts[0]}中没有找到窗口类{urlParts[1]}！", "", MessageBoxButton.OK);
                    return;
                }
                string configValue = DbValueConvert.ToString(this._entityRow["CONFIG_VALUE"], "");
                // The picker must derive from WindowBase and have a parameterless constructor. The
                // value is exchanged through TelleraContext["CONFIG_VALUE"] in both directions.
                WindowBase configWindow = (WindowBase) Activator.CreateInstance(windowType);
                configWindow.TelleraContext["CONFIG_VALUE"] = configValue;
                // Only a confirmed picker writes its CONFIG_VALUE back into the entity; a
                // cancelled one leaves the entity untouched.
                if (configWindow.ShowDialog(this))
                {
                    this._entityRow["CONFIG_VALUE"] = configWindow.TelleraContext["CONFIG_VALUE"];
                }
            }
            else if (manageType == 3)
            {
                // The row's SYS_ID is passed to the expression list, and the current CONFIG_VALUE
                // goes along as the current expression id.
                int exprOid = DbValueConvert.ToInt32(this._entityRow["SYS_ID"], 0);
                string currExprId = DbValueConvert.ToString(this._entityRow["CONFIG_VALUE"], "");
                ExprListMain exprForm = new ExprListMain("参数表达式", true, exprOid, "SystemConfig", "参数表达式", currExprId);
                if (exprForm.ShowDialog() == true)
                {
                    // On confirmation the chosen expression id becomes the value, and its name
                    // with a prefix becomes CONFIG_DESC, which submit sends along.
                    this._entityRow["CONFIG_VALUE"] = exprForm.CurrExprId;
                    this._entityRow["CONFIG_DESC"] = string.Format("参数表达式：{0}", exprForm.CurrExprName);
                }
            }
        }

        protected override void btnCnacelClick()
        {
            // Cancelling closes the dialog with false, which ShowForm reports as not saved.
            base.DialogResult = false;
        }

        /// <summary>
        /// Saves the entity's value. A blank or whitespace value needs confirmation, and answering
        /// No returns focus to the drop-down without saving.
        /// </summary>
        protected override void btnSubmitClick()
        {
            string value = DbValueConvert.ToString(this._entityRow["CONFIG_VALUE"], "");
            if (string.IsNullOrWhiteSpace(value) && (WpfCtrlUtils.ShowWarning(this, "参数值为空，确定为空吗？", "", MessageBoxButton.YesNo) == MessageBoxResult.No))
            {
                this.cmbConfigValues.Focus();
            }
            else
            {
                // These fields are captured by the delegate below. The enterprise code is empty
                // for admins, matching how the page loaded the rows.
                long configId = DbValueConvert.ToInt64(this._entityRow["CONFIG_ID"], 0L);
                string entCode = LoginUserInfo.Current.IsAdmin ? "" : LoginUserInfo.Current.EntCode;
                int manageFlag = DbValueConvert.ToInt32(this._entityRow["MANAGE_FLAG"], 0);
                string configDesc = DbValueConvert.ToString(this._entityRow["CONFIG_DESC"], "");
                base.ShowWaitPrompt("", delegate {
                    GlobalService.SetConfigValue(configId, entCode, value, manageFlag, configDesc);
                    // AcceptChanges and closing with true come after the save, so they run only if
                    // SetConfigValue returns without throwing.
                    this._entityRow.AcceptChanges();
                    this.DialogResult = true;
                }, null);
            }
        }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            this.edtConfigID.IsReadOnly = true;
            this.edtConfigName.IsReadOnly = true;
            this.grdData.DataContext = this._entityRow;
        }

        /// <summary>
        /// Returns true only when the dialog closed with DialogResult true; a null result counts as
        /// false.
        /// </summary>
        public static bool ShowForm(DynamicData _entityRow, DataTable configTable)
        {
            if (!new Tellera111_Edit(_entityRow, configTable).ShowDialog().GetValueOrDefault())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Chooses the controls for the value by MANAGE_TYPE. A missing type counts as 0 and falls
        /// to the free-text layout.
        /// </summary>
        private void SelfInit(DynamicData entityRow, DataTable configTable)
        {
            this._entityRow = entityRow;
            this._configTable = configTable;
            string configValue = DbValueConvert.ToString(this._entityRow["CONFIG_VALUE"], "");
            int manageType = DbValueConvert.ToInt32(this._entityRow["MANAGE_TYPE"], 0);
            if (manageType == 1)
            {
                this.edtConfigValue.Visibility = Visibility.Collapsed;
                this.cmbConfigValues.Visibility = Visibility.Visible;
                this.btnConfigValue.Visibility = Visibility.Collapsed;
                string[] values = DbValueConvert.ToString(this._entityRow["VALUE_RANGE"], "").Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
                string[] descs = DbValueConvert.ToString(this._entityRow["VALUE_DESC"], "").Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
                // Descriptions are paired with values by position, as in the page's _TAG logic. A
                // missing description falls back to the value itself.
                for (int i = 0; i < values.Length; i++)
                {
                    TextValueItem item = new TextValueItem(i < descs.Length ? descs[i] : values[i], values[i]);
                    this.cmbConfigValues.Items.Add(item);
                    // The item whose value equals CONFIG_VALUE exactly is selected, and if several
                    // match the last one stays selected. If none matches, the drop-down starts
                    // with no selection.
                    if (values[i] == configValue)
                    {
                        this.cmbConfigValues.SelectedItem = item;
                    }
                }
            }
            else if (manageType == 2)
            {
                this.edtConfigValue.Visibility = Visibility.Visible;
                this.cmbConfigValues.Visibility = Visibility.Collapsed;
                this.btnConfigValue.Visibility = Visibility.Visible;
                // btnConfigValue_Click reads the picker address back from this Tag.
                this.btnConfigValue.Tag = DbValueConvert.ToString(this._entityRow["VALUE_SELECTURL"], "");
                this.edtConfigValue.IsReadOnly = false;
            }
            else if (manageType == 3)
            {
                this.edtConfigValue.Visibility = Visibility.Visible;
                this.cmbConfigValues.Visibility = Visibility.Collapsed;
                this.btnConfigValue.Visibility = Visibility.Visible;
                // Expression values are set only through the expression list, so the text box is
                // read-only.
                this.edtConfigValue.IsReadOnly = true;
            }
            else
            {
                this.edtConfigValue.Visibility = Visibility.Visible;
                this.cmbConfigValues.Visibility = Visibility.Collapsed;
                this.btnConfigValue.Visibility = Visibility.Collapsed;
                this.edtConfigValue.IsReadOnly = false;
            }
        }
    }
}
