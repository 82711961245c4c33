/*
 * Dialog that shows one driver for adding, editing or viewing, chosen by the edit type passed in.
 * PageLoaded converts the given row view into a bindable DynamicData, binds the form to it and,
 * for add or edit, tracks changes and image picks. Picked head and licence images are held in the
 * entity's Tag and LocalTag until submit. Submit validates, uploads any picked images to their
 * server paths, then inserts or updates the driver in the background and closes with a true
 * result. Closing without a successful submit rolls the entity's changes back.
 */
namespace Dorsavo.CarSteward.Business
{
    using Dorsavo.Common;
    using Dorsavo.Controls;
    using Dorsavo.Converter;
    using Dorsavo.CarSteward.Services;
    using Dorsavo.DataEntity;
    using Dorsavo.DataSource;
    using Dorsavo.HotService;
    using Dorsavo.Utils;
    using Dorsavo.Windows;
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;

    public partial class Tellera3202_Edit : DialogWindow
    {
        /// <summary>
        /// Compared with EDIT_TYPE.INSERT and UPDATE; any other value opens the dialog read-only.
        /// </summary>
        private int _editType;
        /// <summary>
        /// Row from the caller, kept until PageLoaded builds _entityRow from it.
        /// </summary>
        private DataRowView _dataRow;
        /// <summary>
        /// Binding target of grdData; its Tag carries the head picture and its LocalTag the licence
        /// picture picked in this dialog.
        /// </summary>
        private DynamicData _entityRow;

        public Tellera3202_Edit(int editType, DataRowView dataRow)
        {
            this.InitializeComponent();
            // SelfInit comes after InitializeComponent because in view mode it sets properties on
            // the image controls that InitializeComponent creates.
            this.SelfInit(editType, dataRow);
        }

        private void DataRow_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any bound property change marks the dialog dirty, which OnClosed uses to decide on a
            // rollback.
            this.IsDataModified = true;
        }

        protected override void btnCnacelClick()
        {
            // Setting DialogResult closes the window while IsDataModified stays as it is, so
            // OnClosed rolls back any edits.
            base.DialogResult = false;
        }

        protected override void btnSubmitClick()
        {
            if (DataControlHelper.ValidateDatas(this))
            {
                base.ShowWaitPromptAsync("", delegate (DoWorkEventArgs ee) {
                    // Images are uploaded first, to the file names OnImageSelected stored in the
                    // entity, so the record saved below already points to files on the server.
                    string licenseFilename = DbValueConvert.ToString(this._entityRow["LICENSE_FILENAME"], "");
                    string headPic = DbValueConvert.ToString(this._entityRow["HEADPIC_FILENAME"], "");
                    TagImgInfo tag = this._entityRow.LocalTag as TagImgInfo;
                    // Only a picked image is uploaded; one cleared by the user, with HasSelected
                    // false, leaves the server file untouched.
                    if ((tag != null) && tag.HasSelected)
                    {
                        FileFtpService.UploadToServer(licenseFilename, tag.ImgContent, true, "", 0, false);
                    }
                    tag = this._entityRow.Tag as TagImgInfo;
                    if ((tag != null) && tag.HasSelected)
                    {
                        FileFtpService.UploadToServer(headPic, tag.ImgContent, true, "", 0, false);
                    }
                    string name = DbValueConvert.ToString(this._entityRow["DRIVER_NAME"], "");
                    string phone = DbValueConvert.ToString(this._entityRow["DRIVER_PHONE"], "");
                    string shortPhone = DbValueConvert.ToString(this._entityRow["SHORT_PHONE"], "");
                    int sex = DbValueConvert.ToInt32(this._entityRow["DRIVER_SEX"], 0);
                    // Missing dates fall back to DateTime's default value rather than failing.
                    DateTime birthday = DbValueConvert.ToDateTime(this._entityRow["DRIVER_BIRTHDAY"], new DateTime());
                    int driverState = DbValueConvert.ToInt32(this._entityRow["DRIVER_STATE"], 0);
                    string licenseType = DbValueConvert.ToString(this._entityRow["LICENSE_TYPE"], "");
                    DateTime licenseTime = DbValueConvert.ToDateTime(this._entityRow["LICENSE_TIME"], new DateTime());
                    // Insert sends both image file names, while update sends neither.
                    if (this._editType == EDIT_TYPE.INSERT)
                    {
                        long newDriverId = ECS_AppService.InsertDriver_V2(LoginUserInfo.Current.EntCode, name, phone, shortPhone, sex, birthday, driverState, licenseType, licenseTime, licenseFilename, headPic);
                        // The server-issued ID is stored in the entity in place of the 0 the new
                        // row started with.
                        this._entityRow["DRIVER_ID"] = newDriverId;
                    }
                    else
                    {
                        long driverId = DbValueConvert.ToInt64(this._entityRow["DRIVER_ID"], 0L);
                        ECS_AppService.UpdateDriver_V2(name, phone, shortPhone, sex, birthday, driverState, driverId, licenseType, licenseTime);
                    }
                }, delegate (RunWorkerCompletedEventArgs ee) {
                    // Accepting changes and clearing the flag before closing keeps OnClosed from
                    // rejecting the saved values.
                    this._entityRow.AcceptChanges();
                    this.IsDataModified = false;
                    base.DialogResult = true;
                }, null);
            }
        }

        private void ImgHeadPic_OnImageSelected(bool isSelected, string fileName, byte[] imgBytes)
        {
            // The head picture's state lives in the entity's Tag, created on first pick and reused
            // after that.
            TagImgInfo localTag = this._entityRow.Tag as TagImgInfo;
            if (localTag == null)
            {
                this._entityRow.Tag = localTag = new TagImgInfo();
            }
            // A cleared pick stores false here so submit skips the upload.
            localTag.HasSelected = isSelected;
            localTag.ImgContent = imgBytes;
            if (isSelected)
            {
                string oldValue = DbValueConvert.ToString(this._entityRow["HEADPIC_FILENAME"], "");
                // An existing server path is reused so the upload overwrites the old picture;
                // otherwise a new path is made from the picked file's extension, so face.png
                // yields a new path ending in the .png extension.
                if (string.IsNullOrWhiteSpace(oldValue))
                {
                    oldValue = FileFtpService.NewFullPath(Path.GetExtension(fileName), "", 0);
                }
                this._entityRow["HEADPIC_FILENAME"] = oldValue;
                // The stored size is what the list page's Image_Loaded passes when it fetches the
                // picture.
                this._entityRow["HEADPIC_FILESIZE"] = imgBytes.Length;
            }
        }

        private void imgLicensePic_OnImageSelected(bool isSelected, string fileName, byte[] imgBytes)
        {
            // Same flow as the head picture, but kept in LocalTag and the LICENSE_ columns.
            TagImgInfo localTag = this._entityRow.LocalTag as TagImgInfo;
            if (localTag == null)
            {
                this._entityRow.LocalTag = localTag = new TagImgInfo();
            }
            localTag.HasSelected = isSelected;
            localTag.ImgContent = imgBytes;
            if (isSelected)
            {
                string oldValue = DbValueConvert.ToString(this._entityRow["LICENSE_FILENAME"], "");
                if (string.IsNullOrWhiteSpace(oldValue))
                {
                    oldValue = FileFtpService.NewFullPath(Path.GetExtension(fileName), "", 0);
                }
                this._entityRow["LICENSE_FILENAME"] = oldValue;
                this._entityRow["LICENSE_FILESIZE"] = imgBytes.Length;
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // A dirty flag on close means no submit succeeded, so the entity is rolled back to the
            // values it was built with.
            if (base.IsDataModified)
            {
                this._entityRow.RejectChanges();
            }
            base.OnClosed(e);
        }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            // Both pictures get a download button in every mode.
            this.imgHeadPic.ImageButtons |= Dorsavo.Controls.ImageButtons.BtnDownload;
            this.imgLicensePic.ImageButtons |= Dorsavo.Controls.ImageButtons.BtnDownload;
            this.cmbLICENSE_TYPE.Items.Add(new TextValueItem("A1(大型载客汽车)", "A1"));
            this.cmbLICENSE_TYPE.Items.Add(new TextValueItem("A2(牵引车/重型/中型全挂/半挂汽车)", "A2"));
            this.cmbLICENSE_TYPE.Items.Add(new TextValueItem("A3(核载10人以上的城市公共汽车)", "A3"));
            this.cmbLICENSE_TYPE.Items.Add(new TextValueItem("B1(重型载客汽车)", "B1"));
            this.cmbLICENSE_TYPE.Items.Add(new TextValueItem("B2(重型/中型载货汽车)", "B2"));
            this.cmbLICENSE_TYPE.Items.Add(new TextValueItem("C1(小型/微型载客汽车)", "C1"));
            this.cmbLICENSE_TYPE.Items.Add(new TextValueItem("C2(小型/微型自动挡载客汽车)", "C2"));
            this.cmbLICENSE_TYPE.Items.Add(new TextValueItem("C3(低速载货汽车)", "C3"));
            this.cmbLICENSE_TYPE.Items.Add(new TextValueItem("C4(三轮汽车)", "C4"));
            this.cmbLICENSE_TYPE.Items.Add(new TextValueItem("D(排量大于50ml的三轮摩托车)", "D"));
            this.cmbLICENSE_TYPE.Items.Add(new TextValueItem("E(排量大于50ml的二轮摩托车)", "E"));
            this.cmbLICENSE_TYPE.Items.Add(new TextValueItem("F(排量小于等于50ml的摩托车)", "F"));
            this.cmbLICENSE_TYPE.Items.Add(new TextValueItem("M(轮式自行机械车)", "M"));
            this.cmbLICENSE_TYPE.Items.Add(new TextValueItem("N(无轨电车)", "N"));
            this.cmbLICENSE_TYPE.Items.Add(new TextValueItem("P(有轨电车)", "P"));
            // The sex and state choices come from dictionary tables looked up by ID.
            TelleraDataTable dictTable = DictIdToNameConverter.GetDictTable(3);
            TelleraDataTable stateTable = DictIdToNameConverter.GetDictTable(0xbba);
            this.cmbSex.ItemsSource = dictTable.DefaultView;
            this.cmbState.ItemsSource = stateTable.DefaultView;
            this._entityRow = DynamicBuilder.ToDynamicEntity<DynamicData>(this._dataRow);
            this.grdData.DataContext = this._entityRow;
            // Change tracking and the image handlers are wired only for add and edit, after
            // DataContext is set.
            if ((this._editType == EDIT_TYPE.INSERT) || (this._editType == EDIT_TYPE.UPDATE))
            {
                this._entityRow.PropertyChanged += new PropertyChangedEventHandler(this.DataRow_PropertyChanged);
                this.imgLicensePic.OnImageSelected += new Action<bool, string, byte[]>(this.imgLicensePic_OnImageSelected);
                this.imgHeadPic.OnImageSelected += new Action<bool, string, byte[]>(this.ImgHeadPic_OnImageSelected);
            }
            else
            {
                // In view mode the form is read-only and the first child of the bottom panel is
                // hidden.
                DataControlHelper.SetIsDataReadOnly(this.grdData, true);
                base.Bottom.Children[0].Visibility = Visibility.Collapsed;
            }
            // Both stored pictures are requested for display in every mode.
            string fullPath = DbValueConvert.ToString(this._entityRow["LICENSE_FILENAME"], "");
            this.imgLicensePic.DownloadImage(fullPath);
            string headPicPath = DbValueConvert.ToString(this._entityRow["HEADPIC_FILENAME"], "");
            this.imgHeadPic.DownloadImage(headPicPath);
        }

        private void SelfInit(int editType, DataRowView dataRow)
        {
            this._editType = editType;
            this._dataRow = dataRow;
            // Add and edit only change the title suffix and return; every other type falls through
            // to view mode, which also locks both pictures.
            switch (editType)
            {
                case EDIT_TYPE.INSERT:
                    base.Title = base.Title + " - 增加";
                    return;

                case EDIT_TYPE.UPDATE:
                    base.Title = base.Title + " - 修改";
                    return;
            }
            base.Title = base.Title + " - 查看";
            this.imgLicensePic.IsReadOnly = true;
            this.imgHeadPic.IsReadOnly = true;
        }
    }
}
