/*
 * Edits one car-usage record held in the owning window's _entityRow, covering both sending the car
 * out and receiving it back. ItemControl_10_Edit sets the window title from the record's STATE and
 * edit type, creates the data control, and at save time uploads any chosen photos before choosing
 * the save type. ItemControl_10_Control fills the use-man and driver lists when it first loads and
 * downloads the stored begin and end photos. It then writes driver choices, photo paths, use
 * reasons, target places and GPS mileage straight back into that same row. Photo selections pass
 * from control to window through the row's LocalTag (begin photo) and Tag (end photo), so a photo
 * is uploaded only if it was picked before saving.
 */
using System;
using System.Data;
using System.IO;
using System.Windows;
using System.Windows.Controls;

using Dorsavo.CarSteward.Flows;
using Dorsavo.CarSteward.Services;
using Dorsavo.Common;
using Dorsavo.Controls;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.Utils;
using Dorsavo.Windows;
using Dorsavo.HotService;

namespace Dorsavo.CarSteward.StandingBook
{
    /// <summary>
    /// ItemControl_10_Edit.xaml 的交互逻辑
    /// </summary>
    public partial class ItemControl_10_Control : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        #region  构造函数

        /// <summary>
        /// Owning edit window; every read and write in this control goes to its _entityRow, so the
        /// control keeps no record data of its own.
        /// </summary>
        private ItemControlBase_Edit _window;
        public ItemControl_10_Control(ItemControlBase_Edit window)
        {
            this.InitializeComponent();

            _window = window;
            this.Loaded += ItemControl_10_Control_Loaded;
            // Each image box reports its own selection, so begin and end photos are tracked and
            // uploaded independently.
            imgBeginPic.OnImageSelected += ImgBeginPic_OnImageSelected;
            imgEndPic.OnImageSelected += ImgEndPic_OnImageSelected;
            imgBeginPic.MaxImageSize = 200;
            imgEndPic.MaxImageSize = 200;
        }

        private void ItemControl_10_Control_Loaded(object sender, RoutedEventArgs e)
        {
            // Unhooking makes the setup run only on the first Loaded; Loaded can fire again when
            // the control re-enters the visual tree, and running again would add every combo item
            // twice.
            this.Loaded -= ItemControl_10_Control_Loaded;

            int state = DbValueConvert.ToInt32(_window._entityRow["STATE"], 0);
            // STATE 1 puts the receive section in the top grid row. Any other value keeps the send
            // section on top, including a missing STATE, which converts to 0.
            if (state == 1)
            {
                Grid.SetRow(grdSend, 1);
                Grid.SetRow(grdRecv, 0);
            }
            else
            {
                Grid.SetRow(grdSend, 0);
                Grid.SetRow(grdRecv, 1);
            }

            #region  设置用车日期 和 里程截止时间，供司机

            // Only a new record with STATE 1 gets a default END_DATE, and only while the stored
            // date is at or below DateUtils.DbMinValue; an empty value is compared as
            // default(DateTime).
            if (_window._editType == ItemControlBase_Edit.Const_EditType_New && state == 1)
            {
                if (DbValueConvert.ToDateTime(_window._entityRow["END_DATE"], default(DateTime)) <= DateUtils.DbMinValue)
                {
                    _window._entityRow["END_DATE"] = DateTime.Now;
                }
            }

            #endregion

            #region  用车选项

            // Use-man entries are plain name strings with no id attached, so choosing one stores
            // only the text.
            DataTable dtUseMan = ECS_StandingBook_Service.QueryBusiEntTableForDict(
                LoginUserInfo.Current.EntCode, BusiEntType.UseMan);
            foreach (DataRow row in dtUseMan.Rows)
            {
                string text = DbValueConvert.ToString(row["BUSI_NAME"]);
                this.cmbUseMan.Items.Add(text);
            }

            #endregion

            #region  司机数据 初始化

            // Each driver item carries the name as text, the phone as value and DRIVER_ID as a
            // long in Tag; CmbDriverInfo_SelectionChanged copies these three into the row.
            DataTable driverTable = ECS_AppService.QueryDriveInfoForAudit(LoginUserInfo.Current.EntCode);
            foreach (DataRow row in driverTable.Rows)
            {
                string text = string.Format("{0}", row["PRIMITIVE_NAME"]);
                string value = DbValueConvert.ToString(row["DRIVER_PHONE"]);

                var driverItem = new TextValueItem(text, value);
                driverItem.Tag = DbValueConvert.ToInt64(row["DRIVER_ID"]);
                this.cmbDriverInfo.Items.Add(driverItem);
            }

            // Removing before adding keeps exactly one subscription per event even if this block
            // runs more than once.
            cmbDriverInfo.KeyDown -= CmbDriverInfo_KeyDown;
            cmbDriverInfo.KeyDown += CmbDriverInfo_KeyDown;
            cmbDriverInfo.SelectionChanged -= CmbDriverInfo_SelectionChanged;
            cmbDriverInfo.SelectionChanged += CmbDriverInfo_SelectionChanged;
            // Raising the change makes anything bound to EditMode read it again, and the getter
            // also sets validation and read-only flags on child controls.
            this.OnPropertyChanged("EditMode");

            #endregion

            #region  图片信息

            string oldFilePath = DbValueConvert.ToString(_window._entityRow["BEGIN_PIC_PATH"]);
            // The existing photos are shown from the paths stored in the row; a new photo chosen
            // later reuses these paths.
            this.imgBeginPic.DownloadImage(oldFilePath);

            string oldFilePath2 = DbValueConvert.ToString(_window._entityRow["END_PIC_PATH"]);
            this.imgEndPic.DownloadImage(oldFilePath2);

            #endregion
        }

        // 在下拉框输入的情况
        private void CmbDriverInfo_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Typing free text clears the link to a known driver by resetting DRIVER_ID to 0.
            // While _isDriverSelecting is set, further keys and selection changes are ignored
            // until the deferred write has run.
            if (_isDriverSelecting)
            {
                return;
            }

            _isDriverSelecting = true;
            try
            {
                // 延迟处理
                System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();
                // A fresh one-shot timer defers the row write to a later dispatcher tick; it is
                // stopped on its first tick, so it fires once.
                timer.Interval = TimeSpan.FromMilliseconds(1);
                timer.Tick += (s2, e2) =>
                {
                    try
                    {
                        timer.Stop();

                        _window._entityRow["DRIVER_ID"] = 0;
                    }
                    catch { }
                    finally
                    {
                        // Clearing the flag in finally keeps both driver handlers working even if
                        // the row write throws.
                        _isDriverSelecting = false;
                    }
                };
                timer.Start();
            }
            catch { }
        }

        private void CmbDriverInfo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_isDriverSelecting)
            {
                return;
            }
            // A cleared selection leaves the stored driver fields untouched.
            if (this.cmbDriverInfo.SelectedItem == null)
            {
                return;
            }

            _isDriverSelecting = true;
            try
            {
                // The item is captured now, so the deferred tick writes the driver chosen at this
                // moment even if the selection changes before it runs.
                TextValueItem item = this.cmbDriverInfo.SelectedItem as TextValueItem;

                // 延迟处理
                System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();
                timer.Interval = TimeSpan.FromMilliseconds(1);
                timer.Tick += (s2, e2) =>
                {
                    try
                    {
                        timer.Stop();

                        _window._entityRow["DRIVER_INFO"] = item.Text;
                        _window._entityRow["DRIVER_PHONE"] = item.Value;
                        _window._entityRow["DRIVER_ID"] = item.Tag;
                    }
                    catch { }
                    finally
                    {
                        _isDriverSelecting = false;
                    }
                };
                timer.Start();
            }
            catch { }
        }

        /// <summary>
        /// Begin-photo state lives in the row's LocalTag, created on first use; GetSaveType reads
        /// it to decide whether to upload.
        /// </summary>
        private void ImgBeginPic_OnImageSelected(bool isSelected, string fileName, byte[] imgBytes)
        {
            TagImgInfo tagInfo = _window._entityRow.LocalTag as TagImgInfo;
            if (tagInfo == null)
            {
                _window._entityRow.LocalTag = tagInfo = new TagImgInfo();
            }
            tagInfo.HasSelected = isSelected;
            tagInfo.ImgContent = imgBytes;

            // An existing BEGIN_PIC_PATH is kept so a replacement photo goes to the same file.
            // Only an empty path gets a new one built from the picked file's extension. On
            // deselection the path stays and HasSelected is false, so nothing is uploaded.
            if (isSelected)
            {
                string filePath = DbValueConvert.ToString(_window._entityRow["BEGIN_PIC_PATH"]);
                if (string.IsNullOrWhiteSpace(filePath))
                {
                    filePath = FileFtpService.NewFullPath(Path.GetExtension(fileName));
                }
                _window._entityRow["BEGIN_PIC_PATH"] = filePath;
            }
        }

        /// <summary>
        /// Same as the begin photo, but the state is kept in the row's Tag and the path in
        /// END_PIC_PATH.
        /// </summary>
        private void ImgEndPic_OnImageSelected(bool isSelected, string fileName, byte[] imgBytes)
        {
            TagImgInfo tagInfo = _window._entityRow.Tag as TagImgInfo;
            if (tagInfo == null)
            {
                _window._entityRow.Tag = tagInfo = new TagImgInfo();
            }
            tagInfo.HasSelected = isSelected;
            tagInfo.ImgContent = imgBytes;

            if (isSelected)
            {
                string filePath = DbValueConvert.ToString(_window._entityRow["END_PIC_PATH"]);
                if (string.IsNullOrWhiteSpace(filePath))
                {
                    filePath = FileFtpService.NewFullPath(Path.GetExtension(fileName));
                }
                _window._entityRow["END_PIC_PATH"] = filePath;
            }
        }

        #endregion

        #region  属性

        /// <summary>
        /// Guard shared by the two driver handlers; set while a deferred driver write is pending.
        /// </summary>
        private bool _isDriverSelecting = false;

        #region  EditMode

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                System.ComponentModel.PropertyChangedEventArgs e
                    = new System.ComponentModel.PropertyChangedEventArgs(propertyName);
                PropertyChanged(this, e);
            }
        }

        /// <summary>
        /// New and Update both give 1 when STATE is 0 and 2 otherwise; any other edit type gives 0.
        /// Reading the value also updates the form. End date and end mileage are validated only in
        /// mode 2. The begin photo and its buttons are editable only in mode 1, and the end photo
        /// and second GPS button only in mode 2. Example: Update with STATE 3 gives 2, so the begin
        /// photo is read-only and btnUseReason is disabled.
        /// </summary>
        public int EditMode
        {
            get
            {
                int state = DbValueConvert.ToInt32(_window._entityRow["STATE"], 0);
                int rtMode = 0;
                if (_window._editType == ItemControlBase_Edit.Const_EditType_New)
                {
                    if (state == 0)
                    {
                        rtMode = 1;
                    }
                    else
                    {
                        rtMode = 2;
                    }
                }
                else if (_window._editType == ItemControlBase_Edit.Const_EditType_Update)
                {
                    if (state == 0)
                    {
                        rtMode = 1;
                    }
                    else
                    {
                        rtMode = 2;
                    }
                }

                dpEndDate.ValidateNeed = rtMode == 2;
                edtEndMileage.ValidateNeed = rtMode == 2;
                imgBeginPic.IsReadOnly = _window._editType == ItemControlBase_Edit.Const_EditType_View || rtMode != 1;
                btnUseReason.IsEnabled = !imgBeginPic.IsReadOnly;
                btnTargetPlace.IsEnabled = !imgBeginPic.IsReadOnly;
                btnGetGpsMileage.IsEnabled = !imgBeginPic.IsReadOnly;
                imgEndPic.IsReadOnly = _window._editType == ItemControlBase_Edit.Const_EditType_View || rtMode != 2;
                btnGetGpsMileage2.IsEnabled = !imgEndPic.IsReadOnly;
                return rtMode;
            }
        }

        #endregion

        #endregion

        #region  事件

        private void btnUseReason_Click(object sender, RoutedEventArgs e)
        {
            ApplyResaon_Selecter sele = new ApplyResaon_Selecter(1);
            bool? ret = sele.ShowDialog();
            // The row changes only when the dialog returns true; cancelling or closing leaves
            // USE_REASON as it was.
            if (ret.HasValue && ret.Value == true)
            {
                _window._entityRow["USE_REASON"] = sele.ResaonContent;
            }
        }
        private void btnTargetPlace_Click(object sender, RoutedEventArgs e)
        {
            ApplyAddr_Selecter sele = new ApplyAddr_Selecter(2);
            bool? ret = sele.ShowDialog();
            if (ret.HasValue && ret.Value == true)
            {
                _window._entityRow["TARGET_PLACE"] = sele.AddrContent;
            }
        }

        /// <summary>
        /// Both GPS buttons share this handler. A button Tag of 0 writes BEGIN_MILEAGE and any
        /// other value writes END_MILEAGE, in each case the car's last mileage looked up by
        /// CAR_NUM.
        /// </summary>
        private void btnGetGpsMileage_Click(object sender, RoutedEventArgs e)
        {
            string carNum = DbValueConvert.ToString(_window._entityRow["CAR_NUM"]);
            // Without a car number there is nothing to look up, so the user is warned and no
            // mileage is written.
            if (string.IsNullOrEmpty(carNum))
            {
                _window.ShowWarning("请先选择车辆！");
                return;
            }

            int tag = DbValueConvert.ToInt32((sender as System.Windows.Controls.Button).Tag);
            Double lastMileage = Business.Services.ECS_BusinessService.GetCarLastMileage(carNum);
            if (tag == 0)
            {
                _window._entityRow["BEGIN_MILEAGE"] = lastMileage;
            }
            else
            {
                _window._entityRow["END_MILEAGE"] = lastMileage;
            }
        }

        #endregion

    }


    /// <summary>
    /// Edit window for car-use records; it builds ItemControl_10_Control and handles photo upload
    /// and save type.
    /// </summary>
    public class ItemControl_10_Edit : ItemControlBase_Edit
    {
        public ItemControl_10_Edit(int editType, DataRow dataRow)
            : base(editType, dataRow)
        {
        }

        #region  虚方法

        protected override void SelfInit()
        {
            this.Title = "车辆使用";

            #region  收发车判断

            // STATE 0 is titled as departure (出车) and any other value as return (收车); edit types
            // other than New and Update are titled as view-only.
            int state = DbValueConvert.ToInt32(_dataRow["STATE"], 0);
            if (_editType == ItemControlBase_Edit.Const_EditType_New)
            {
                if (state == 0)
                {
                    this.Title += " - 出车登记";
                }
                else
                {
                    this.Title += " - 收车登记";
                }
            }
            else if (_editType == ItemControlBase_Edit.Const_EditType_Update)
            {
                if (state == 0)
                {
                    this.Title += " - 出车修改";
                }
                else
                {
                    this.Title += " - 收车修改";
                }
            }
            else
            {
                this.Title += " - 查看";
            }

            #endregion
        }

        /// <summary>
        /// Gives 1 when STATE is 0 and 2 otherwise, the same split EditMode uses for New and
        /// Update.
        /// </summary>
        public override int CarState
        { get { return DbValueConvert.ToInt32(_dataRow["STATE"], 0) == 0 ? 1 : 2; } }

        public override UserControl CreateDataControl()
        {
            return new ItemControl_10_Control(this);
        }

        /// <summary>
        /// Photos are uploaded here before the type is returned, to the paths the image handlers
        /// already wrote into the row. The type is SendCar only for a new record whose STATE is 0;
        /// every other case returns RecvCar. STATE is read from the row argument, while the photos
        /// come from _entityRow.
        /// </summary>
        protected override int GetSaveType(DataRow row)
        {
            // 司机出车、收车照片处理
            string beginPicPath = DbValueConvert.ToString(_entityRow["BEGIN_PIC_PATH"]);
            TagImgInfo beginPicInfo = _entityRow.LocalTag as TagImgInfo;
            if (beginPicInfo != null && beginPicInfo.HasSelected)
            {
                FileFtpService.UploadToServer(beginPicPath, beginPicInfo.ImgContent);
            }

            string filePath = DbValueConvert.ToString(_entityRow["END_PIC_PATH"]);
            TagImgInfo tagInfo = _entityRow.Tag as TagImgInfo;
            if (tagInfo != null && tagInfo.HasSelected)
            {
                FileFtpService.UploadToServer(filePath, tagInfo.ImgContent);
            }

            if (_editType == ItemControlBase_Edit.Const_EditType_New)
            {
                if (DbValueConvert.ToInt32(row["STATE"], 0) == 0)
                {
                    return (int)ECS_StandingBook_Service.CarSaveType.SendCar;
                }
                else
                {
                    return (int)ECS_StandingBook_Service.CarSaveType.RecvCar;
                }
            }
            else//修改
            {
                return (int)ECS_StandingBook_Service.CarSaveType.RecvCar;
            }
        }

        #endregion
    }
}
