/*
 * Base dialog for adding, changing or viewing one ledger record. It wraps the passed DataRow in a
 * DynamicData copy, lets the subclass set the title and supply its data control, and binds the
 * window to the copy. Once the window has loaded, in add or change mode, any property change on
 * the copy marks the data as modified. Submit validates the fields and saves the copy on a
 * background thread with the subclass's save type. It then stores the returned key in the copy and
 * copies the copy onto the original row. View mode makes the data read-only, disables car
 * selection and collapses the first bottom button.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;

using Dorsavo.CarSteward.Controls;
using Dorsavo.CarSteward.Services;
using Dorsavo.Controls;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.Windows;

namespace Dorsavo.CarSteward.StandingBook
{
    /// <summary>
    /// 台账记录编辑窗口的基类：车辆和日期在此编辑，其余内容由子类的数据控件提供。
    /// 窗口编辑行的副本，保存成功后才写回原行。
    /// </summary>
    public partial class ItemControlBase_Edit : DialogWindow
    {
        /// <summary>
        /// 查看
        /// </summary>
        public const int Const_EditType_View = 0;

        /// <summary>
        /// 新增
        /// </summary>
        public const int Const_EditType_New = 1;

        /// <summary>
        /// 修改
        /// </summary>
        public const int Const_EditType_Update = 2;

        /// <summary>
        /// Holds one of the Const_EditType_ values; any other value is handled like view, both in
        /// the title and in PageLoaded.
        /// </summary>
        internal int _editType;
        internal DataRow _dataRow;
        internal DynamicData _entityRow;

        public ItemControlBase_Edit(int editType, DataRow dataRow)
        {
            InitializeComponent();

            _editType = editType;
            _dataRow = dataRow;
            _entityRow = DynamicBuilder.ToDynamicEntity<DynamicData>(dataRow);

            // SelfInit runs before CreateDataControl, so a subclass's title is in place first. A
            // null control, as ItemControl_12_Edit gives, leaves the panel empty.
            SelfInit();

            // The data control may write default values into _entityRow while it is built.
            pnlData.Content = CreateDataControl();
            // The DataContext is set only after the data control has been built, so the bindings
            // see any defaults it wrote into the copy.
            grdData.DataContext = _entityRow;
        }

        #region  虚方法

        /// <summary>
        /// 子类先设置 Title，再调用此方法加上编辑方式
        /// </summary>
        protected virtual void SelfInit()
        {
            if (_editType == Const_EditType_New)
            {
                this.Title += " - 增加";
            }
            else if (_editType == Const_EditType_Update)
            {
                this.Title += " - 修改";
            }
            else
            {
                this.Title += " - 查看";
            }
        }

        /// <summary>
        /// 台账项自己的数据控件，放在车辆和日期之下
        /// </summary>
        public virtual UserControl CreateDataControl()
        {
            return null;
        }

        /// <summary>
        /// 选择车辆时的车辆状态，0 表示全部
        /// </summary>
        public virtual int CarState
        {
            get { return 0; }
        }

        /// <summary>
        /// 保存方式（ECS_StandingBook_Service.CarSaveType）；在后台线程中调用
        /// </summary>
        protected virtual int GetSaveType(DataRow row)
        {
            return (int)ECS_StandingBook_Service.CarSaveType.Normal;
        }

        #endregion

        protected override void PageLoaded(RoutedEventArgs e)
        {
            // The car is chosen only for a new record that has none yet.
            btnSelCar.IsEnabled = _editType == Const_EditType_New
                && string.IsNullOrEmpty(DbValueConvert.ToString(_entityRow["CAR_NUM"], ""));

            if (_editType == Const_EditType_New || _editType == Const_EditType_Update)
            {
                // The handler is attached after construction, so defaults written while the data
                // control was built do not mark the record as modified.
                _entityRow.PropertyChanged += new PropertyChangedEventHandler(DataRow_PropertyChanged);
            }
            else
            {
                _entityRow.IsReadOnly = true;
                DataControlHelper.SetIsDataReadOnly(this.grdData, true);
                btnSelCar.IsEnabled = false;
                this.Bottom.Children[0].Visibility = Visibility.Collapsed;
            }
        }

        private void DataRow_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IsDataModified = true;
        }

        private void btnSelCar_Click(object sender, RoutedEventArgs e)
        {
            CarSelectWindow f = new CarSelectWindow(DbValueConvert.ToString(_entityRow["CAR_NUM"], ""), true, CarState);
            if (f.ShowDialog() == true)
            {
                _entityRow["CAR_NUM"] = f.SelectedRow["CAR_NUM"];
                _entityRow["PLATE_NUMBER"] = f.SelectedRow["PLATE_NUMBER"];
            }
        }

        /// <summary>
        /// Closing with unsaved edits rolls back the copy.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            if (IsDataModified)
            {
                // After a successful save IsDataModified is already false, so the saved values are
                // kept.
                _entityRow.RejectChanges();
            }

            base.OnClosed(e);
        }

        protected override void btnSubmitClick()
        {
            if (DataControlHelper.ValidateDatas(this) == false)
            {
                return;
            }

            ShowWaitPromptAsync("",
                (ee) =>
                {
                    // GetSaveType runs on the background thread and is given the original row, not
                    // the edited copy.
                    ee.Result = ECS_StandingBook_Service.SaveTableRecord(_entityRow, GetSaveType(_dataRow));
                },
                (ee) =>
                {
                    // A new record takes the key the server gave it.
                    _entityRow[_entityRow.PrimaryKey[0]] = ee.Result;

                    // Copying happens after the key is set, so the caller's row receives the
                    // server's key as well.
                    _entityRow.CopyTo(_dataRow, false);
                    // This is cleared before DialogResult closes the window, so OnClosed does not
                    // reject the values that were just saved.
                    this.IsDataModified = false;
                    this.DialogResult = true;
                });
        }

        protected override void btnCnacelClick()
        {
            this.DialogResult = false;
        }
    }
}
