/*
 * User control pairing a TelleraComboBox with a TelleraButton, where the list shows the dictionary
 * table for DictType. The table is fetched through DictIdToNameConverter and bound when DictType
 * changes or the control loads, by whichever first finds the list empty. Validation and read-only
 * state are passed through to the inner combo box. The button either raises ButtonClick or, with
 * no subscribers, looks up the SYS_DICTMASTER row for DictType and opens WindowDictEditor on it.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Dorsavo.DataEntity;
using Dorsavo.Converter;
using Dorsavo.Query;
using Dorsavo.Business;
using Dorsavo.Common;
using Dorsavo.AppService;

namespace Dorsavo.Controls
{
    /// <summary>
    /// 自定义字典选择框控件
    /// </summary>
    public partial class TelleraDictComboBox : UserControl, INotifyPropertyChanged, IDataControlIntf
    {
        public static readonly DependencyProperty SelectedValueProperty = DependencyProperty.Register("SelectedValue", typeof(int), typeof(TelleraDictComboBox), new PropertyMetadata(0));

        public TelleraDictComboBox()
        {
            InitializeComponent();

            Loaded += new RoutedEventHandler(TelleraDictComboBox_Loaded);
            btnButton.Click += new RoutedEventHandler(OnButton_Click);
        }

        void TelleraDictComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            LoadDictTable();
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChangedEventArgs e = new PropertyChangedEventArgs(propertyName);
                PropertyChanged(this, e);
            }
        }

        #endregion

        #region Public Property

        bool _isDataReadOnly = false;
        /// <summary>
        /// 数据只读
        /// </summary>
        [Category("TelleraDataControl")]
        [DefaultValue(false)]
        public bool IsDataReadOnly
        {
            get { return _isDataReadOnly; }
            set
            {
                // The inner combo box receives the value only when it actually changes and the
                // combo box exists.
                if (value != _isDataReadOnly)
                {
                    _isDataReadOnly = value;
                    if (cmbComboBox != null)
                    {
                        cmbComboBox.IsDataReadOnly = value;
                    }
                }
            }
        }

        /// <summary>
        /// 需要数据验证
        /// </summary>
        [Category("TelleraDataControl")]
        [DefaultValue(false)]
        public bool ValidateNeed
        {
            get;
            set;
        }

        /// <summary>
        /// 验证不通过时的消息
        /// </summary>
        [Category("TelleraDataControl")]
        [DefaultValue(null)]
        public string ValidateMessage
        {
            get;
            set;
        }

        /// <summary>
        /// 对当前值进行验证
        /// </summary>
        /// <returns>true：通过；false：不通过</returns>
        public bool ValidateData(bool isForce)
        {
            // The current ValidateNeed and ValidateMessage are copied on every call, so changes to
            // them take effect at the next validation without separate syncing.
            cmbComboBox.ValidateNeed = this.ValidateNeed;
            cmbComboBox.ValidateMessage = this.ValidateMessage;
            return cmbComboBox.ValidateData(isForce);
        }

        /// <summary>
        /// 选定值
        /// </summary>
        public int SelectedValue
        {
            get { return (int)GetValue(SelectedValueProperty); }
            set { SetValue(SelectedValueProperty, value); }
        }

        /// <summary>
        /// 取下拉框
        /// </summary>
        public TelleraComboBox ComboBox
        {
            get { return cmbComboBox; }
        }

        /// <summary>
        /// 取维护按钮
        /// </summary>
        public TelleraButton Button
        {
            get { return btnButton; }
        }

        int _dictType;
        /// <summary>
        /// 字典类型
        /// </summary>
        public int DictType
        {
            get { return _dictType; }
            set
            {
                // Assigning the same value does nothing, so the table is not fetched again.
                if (_dictType != value)
                {
                    _dictType = value;
                    LoadDictTable();
                }
            }
        }

        TelleraDataTable _dictTable;

        void LoadDictTable()
        {
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            // Binds only while ItemsSource is null, so whichever of the DictType setter and the
            // Loaded handler runs first supplies the table, and later calls leave the bound items
            // as they are.
            if (cmbComboBox.ItemsSource == null)
            {
                _dictTable = DictIdToNameConverter.GetDictTable(DictType);
                // The combo box shows the table's DefaultView, while _dictTable keeps the same
                // table for the editor opened by the button.
                cmbComboBox.ItemsSource = _dictTable.DefaultView;
            }
        }

        #endregion

        #region 数据处理事件

        /// <summary>
        /// 按钮单击事件
        /// </summary>
        public event EventHandler<RoutedEventArgs> ButtonClick;

        void OnButton_Click(object sender, RoutedEventArgs e)
        {
            // A disabled control ignores clicks.
            if (!IsEnabled)
            {
                return;
            }

            // Any ButtonClick subscriber replaces the built-in editor behaviour entirely.
            if (ButtonClick != null)
            {
                ButtonClick(sender, e);
            }
            else
            {
                // With DictType 0 or negative, the click has no effect.
                if (DictType > 0)
                {
                    // 检查字典类型
                    QueryNode node = OQL.Select(OQL.AllProperty("SYS_DICTMASTER"))
                        .From("SYS_DICTMASTER")
                        .Where(OQL.Property("TYPE_ID") == OQL.Constant(DictType));

                    TelleraDataTable masterTable = QueryService.ExecuteSelect(node);

                    // A type with no master row raises DesignException instead of opening the
                    // editor.
                    if (masterTable.Rows.Count == 0)
                    {
                        throw new DesignException(string.Format("设计时错误：字典类型“{0}”不存在！", DictType));
                    }

                    // Fetched here when LoadDictTable never filled it, such as when ItemsSource
                    // was assigned from outside.
                    if (_dictTable == null)
                    {
                        _dictTable = DictIdToNameConverter.GetDictTable(DictType);
                    }
                    // The first master row and the dictionary table are passed with no owner
                    // window.
                    WindowDictEditor.Show(null, masterTable.Rows[0], _dictTable);
                }
            }
        }

        #endregion
    }
}
