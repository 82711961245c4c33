/*
 * Runs a modal dialog that adds (edit type 1) or modifies (edit type 2) one dictionary item row.
 * ShowForm builds the window, and the constructor's SelfInit stores the arguments, then
 * CreateAndShow fills the manage-flag list and builds up to two value editors from the type row's
 * NAME_VALUE_TYPE text. PageLoaded binds the grid to the item row and sets the first focus. On
 * submit, the ID, duplicate-key and blank-name checks run first. Only when all of them pass does
 * CheckSaveValue copy each value editor back into the row, and DialogResult is set to true, which
 * ShowForm hands back to the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Dorsavo.Controls;
using Dorsavo.DataSource;
using Dorsavo.Windows;
using Xceed.Wpf.Toolkit;
using Dorsavo.Converter;
using Dorsavo.Utils;

namespace Dorsavo.Business
{
    /// <summary>
    /// SysDictMng_Edit.xaml 的交互逻辑
    /// </summary>
    public partial class SysDictMng_Edit : DialogWindow
    {
        /// <summary>
        /// 1 means add: the ID is editable and is checked for duplicates on submit. 2 means modify
        /// and makes the ID read-only.
        /// </summary>
        private int _editType;
        /// <summary>
        /// Type row whose NAME_VALUE_TYPE text decides which value editors are built and how they
        /// are labelled.
        /// </summary>
        private DataRow _typeRow;
        /// <summary>
        /// Item row being edited. The grid is bound to it, and the value editors write into it on
        /// submit.
        /// </summary>
        private DataRowView _dictRow;
        /// <summary>
        /// Editors built at run time for DICT_VALUE1 and DICT_VALUE2. Each stays null when the type
        /// defines no such value, and CheckSaveValue skips a null editor.
        /// </summary>
        private Control _value1Control;
        private Control _value2Control;

        /// <summary>
        /// Returns what the dialog window reports. btnSubmitClick sets DialogResult to true only
        /// after every check passes, and cancel sets it to false.
        /// </summary>
        internal static bool ShowForm(Window owner, int editType, DataRow typeRow, DataRowView dictRow)
        {
            SysDictMng_Edit form = new SysDictMng_Edit(editType, typeRow, dictRow);
            return form.ShowDialog(owner);
        }

        private SysDictMng_Edit(int editType, DataRow typeRow, DataRowView dictRow)
        {
            InitializeComponent();
            // Must run after InitializeComponent, because it uses named controls such as
            // cmbManageFlag, edtDictId and grdData.
            SelfInit(editType, typeRow, dictRow);
        }

        private void SelfInit(int editType, DataRow typeRow, DataRowView dictRow)
        {
            _editType = editType;
            _typeRow = typeRow;
            _dictRow = dictRow;
            if (editType == 1)
            {
                Title += " - 增加";
            }
            else
            {
                Title += " - 修改";
            }
            CreateAndShow();
        }

        private void CreateAndShow()
        {
            // The row's MANAGE_FLAG, or 0 when it can't be converted, is handed over with the item
            // collection. The items are then shown by their Text and selected by their Value.
            ManageFlagToDescConverter.FillItems(cmbManageFlag.Items, _dictRow["MANAGE_FLAG"].ToInt32(0));
            cmbManageFlag.DisplayMemberPath = "Text";
            cmbManageFlag.SelectedValuePath = "Value";

            // DICT_ID is part of the key checked in SYS_DICTITEMS, so it is locked when an
            // existing item is modified.
            edtDictId.IsReadOnly = (_editType == 2);

            // Holds one or two specs of the form name=type[=max[=min]], separated by '|'. For
            // example, 'Weight=Decimal=999.99=0.5|Active=Boolean' gives a decimal editor from 0.5
            // to 999.99 for DICT_VALUE1 and a check box for DICT_VALUE2. Blank text hides both
            // value rows.
            string nameAndType = _typeRow["NAME_VALUE_TYPE"].ToString("");
            if (!string.IsNullOrWhiteSpace(nameAndType))
            {
                // Empty entries are dropped, so a doubled or trailing '|' adds no spec. Any spec
                // after the second is ignored.
                string[] types = nameAndType.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                _value1Control = CreateValueControl(types[0], lblDictValue1, "DICT_VALUE1", 2 );
                if (types.Length > 1)
                {
                    _value2Control = CreateValueControl(types[1], lblDictValue2, "DICT_VALUE2", 3);
                }
                else
                {
                    // A zero-height row definition hides the grid row of a value the type doesn't
                    // use.
                    rdDictValue2.Height = new GridLength(0);
                }
            }
            else
            {
                rdDictValue1.Height = new GridLength(0);
                rdDictValue2.Height = new GridLength(0);
            }
        }

        /// <summary>
        /// Parses one spec, sets the label from its name part, and builds an editor for its type.
        /// The editor is seeded from the row's field, placed in the given grid row and returned.
        /// </summary>
        private Control CreateValueControl(string nameTypeStr, TextBlock label, string fieldName, int row)
        {
            Control valueControl;
            string[] nameType = nameTypeStr.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
            label.Text = nameType[0];
            // The type name is matched to GeneralDbType ignoring case, so 'int32' works as well as
            // 'Int32'. An unknown name makes Enum.Parse throw.
            GeneralDbType dataType = (GeneralDbType)Enum.Parse(typeof(GeneralDbType), nameType[1], true);
            if (dataType == GeneralDbType.Boolean)
            {
                // The check box shows the name as its own content, so the separate label is
                // blanked to avoid showing the name twice.
                valueControl = new TelleraCheckBox() { IsChecked = _dictRow[fieldName].ToBoolean(false), Content = nameType[0], VerticalAlignment = VerticalAlignment.Center };
                label.Text = string.Empty;
            }
            else if (dataType == GeneralDbType.DateTime || dataType == GeneralDbType.Date)
            {
                DateTimePicker ctrl = new DateTimePicker();
                // The optional third and fourth parts are the maximum and minimum, parsed with the
                // current culture. Without them, the range runs from DateUtils.DbMinValue up to
                // DateTime.MaxValue.
                if (nameType.Length > 2)
                {
                    ctrl.Maximum = DateTime.Parse(nameType[2]);
                }
                else
                {
                    ctrl.Maximum = DateTime.MaxValue;
                }
                if (nameType.Length > 3)
                {
                    ctrl.Minimum = DateTime.Parse(nameType[3]);
                }
                else
                {
                    ctrl.Minimum = DateUtils.DbMinValue;
                }
                // A missing or unconvertible stored value starts the picker at default(DateTime).
                ctrl.Value = _dictRow[fieldName].ToDateTime(default(DateTime));
                ctrl.Height = 23;
                valueControl = ctrl;
            }
            else if (dataType == GeneralDbType.Int32)
            {
                IntegerUpDown ctrl = new IntegerUpDown();
                if (nameType.Length > 2)
                {
                    ctrl.Maximum = int.Parse(nameType[2]);
                }
                else
                {
                    ctrl.Maximum = int.MaxValue;
                }
                if (nameType.Length > 3)
                {
                    ctrl.Minimum = int.Parse(nameType[3]);
                }
                else
                {
                    // Numeric editors default to a minimum of 0, so negatives need an explicit
                    // fourth part. For example, 'Offset=Int32=100=-100' allows -100 through 100.
                    ctrl.Minimum = 0;
                }
                ctrl.Value = _dictRow[fieldName].ToInt32(0);
                ctrl.Height = 23;
                valueControl = ctrl;
            }
            else if (dataType == GeneralDbType.Int64)
            {
                LongUpDown ctrl = new LongUpDown();
                if (nameType.Length > 2)
                {
                    ctrl.Maximum = long.Parse(nameType[2]);
                }
                else
                {
                    ctrl.Maximum = long.MaxValue;
                }
                if (nameType.Length > 3)
                {
                    ctrl.Minimum = long.Parse(nameType[3]);
                }
                else
                {
                    ctrl.Minimum = 0;
                }
                ctrl.Value = _dictRow[fieldName].ToInt64(0);
                ctrl.Height = 23;
                valueControl = ctrl;
            }
            else if (dataType == GeneralDbType.Decimal)
            {
                DecimalUpDown ctrl = new DecimalUpDown();
                if (nameType.Length > 2)
                {
                    ctrl.Maximum = decimal.Parse(nameType[2]);
                }
                else
                {
                    ctrl.Maximum = decimal.MaxValue;
                }
                if (nameType.Length > 3)
                {
                    ctrl.Minimum = decimal.Parse(nameType[3]);
                }
                else
                {
                    ctrl.Minimum = decimal.Zero;
                }
                // A missing or unconvertible stored value starts the editor at zero, which lies
                // inside the default range.
                ctrl.Value = _dictRow[fieldName].ToDecimal(decimal.Zero);
                ctrl.Height = 23;
                valueControl = ctrl;
            }
            else if (dataType == GeneralDbType.String)
            {
                // Strings get a plain text box with no range or length limit.
                valueControl = new TelleraTextBox() { Text = _dictRow[fieldName].ToString("") };
            }
            else
            {
                // Any other GeneralDbType value stops the dialog from being built, with an
                // exception naming the type text.
                throw new TelleraException(string.Format("字典值不支持数据类型 {0}！", nameType[1]));
            }

            // Tag holds the target column name, which CheckSaveValue reads when it writes the
            // value back.
            valueControl.Tag = fieldName;
            Grid.SetRow(valueControl, row);
            grdData.Children.Add(valueControl);
            return valueControl;
        }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            // The grid's bound fields now read from the item row. Focus goes to the ID when adding
            // and to the name when the ID is read-only.
            grdData.DataContext = _dictRow;
            if (!edtDictId.IsReadOnly)
            {
                edtDictId.Focus();
            }
            else
            {
                edtDictName.Focus();
            }
        }

        /// <summary>
        /// The checks run in order, and each failure returns with the dialog still open. The ID
        /// must parse as an int above 0. When adding, the TYPE_ID, ENT_CODE and DICT_ID key must
        /// not already exist in SYS_DICTITEMS. A blank name must be confirmed.
        /// </summary>
        protected override void btnSubmitClick()
        {
            int dictId;
            // Inputs such as '0', '-5' or 'abc' all fail here.
            if (!int.TryParse(edtDictId.Text, out dictId) || dictId <= 0)
            {
                this.ShowWarning("数据字典项 ID 不能小于等于 0！");
                edtDictId.Focus();
                return;
            }
            if (_editType == 1)
            {
                // TYPE_ID and ENT_CODE come from the row, so the duplicate test uses the same
                // values the new row carries.
                Dictionary<string, string> keys = new Dictionary<string, string>
                                                  {
                                                      {"TYPE_ID", _dictRow["TYPE_ID"].ToString()},
                                                      {"ENT_CODE", _dictRow["ENT_CODE"].ToString()},
                                                      {"DICT_ID", dictId.ToString()}
                                                  };
                if (DbUtils.IsDbKeyExists("SYS_DICTITEMS", keys, null))
                {
                    this.ShowWarning("输入的字典项 ID 已经存在！");
                    edtDictId.Focus();
                    return;
                }
            }
            // The name is read from the row rather than from the text box.
            if (string.IsNullOrWhiteSpace(_dictRow["DICT_NAME"].ToString("")))
            {
                if (this.ShowWarning("字典项名称为空，确定为空吗？", "", MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    edtDictName.Focus();
                    return;
                }
            }
            // Both calls are made every time. With a single-value type, the second is a no-op and
            // DICT_VALUE2 keeps its value.
            CheckSaveValue(_value1Control);
            CheckSaveValue(_value2Control);

            DialogResult = true;
        }

        /// <summary>
        /// Writes the editor's value into the column named by its Tag. A check box stores the text
        /// "1" or "0", and a cleared decimal editor stores 0.
        /// </summary>
        private void CheckSaveValue(Control valueControl)
        {
            if (valueControl != null)
            {
                string field = valueControl.Tag as string;
                if (valueControl is TelleraCheckBox)
                {
                    _dictRow[field] = (valueControl as TelleraCheckBox).IsChecked == true ? "1" : "0";
                }
                else if (valueControl is DateTimePicker)
                {
                    _dictRow[field] = (valueControl as DateTimePicker).Value;
                }
                else if (valueControl is IntegerUpDown)
                {
                    _dictRow[field] = (valueControl as IntegerUpDown).Value;
                }
                else if (valueControl is LongUpDown)
                {
                    _dictRow[field] = (valueControl as LongUpDown).Value;
                }
                else if (valueControl is DecimalUpDown)
                {
                    _dictRow[field] = (valueControl as DecimalUpDown).Value ?? 0;
                }
                else
                {
                    _dictRow[field] = (valueControl as TelleraTextBox).Text;
                }
            }
        }

        protected override void btnCnacelClick()
        {
            // The caller takes false as a cancel: an added row is deleted and a modified row has
            // its changes rejected.
            DialogResult = false;
        }
    }
}
