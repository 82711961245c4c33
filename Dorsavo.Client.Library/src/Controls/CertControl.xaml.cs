/*
 * Lets a user keep a master list of document types and, for each type, a list of pages whose files
 * live on a file server. BindCertTable supplies the parent page and both tables. Selecting a
 * master row in dgCertList filters the detail table's DefaultView to that row's key, and the
 * filtered view feeds lbCertPages and fileViewer. Page content comes from camera captures
 * (CaptureCallback) or from a chosen local file (SelectLocalFile) and is kept in a TagImgInfo on
 * the detail row's LocalTag, with HasSelected marking content not yet uploaded. The owner then
 * calls CheckCertInfo, DeleteAttachs and StartUpAttach to validate, remove server files of deleted
 * pages and upload pending content; OnUpload, OnDownload and OnGetUsableDir can replace the
 * default FileFtpService calls.
 */
using Dorsavo.AppService;
using Dorsavo.Common;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.HotService;
using Dorsavo.Utils;
using Dorsavo.Windows;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Dorsavo.Controls
{
    public partial class CertControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Master table of document types, set by BindCertTable. Its DefaultView is the grid's
        /// ItemsSource, and RefreshData() and StartUpAttach read the table back from ItemsSource
        /// rather than from this field.
        /// </summary>
        private TelleraDataTable _masterTable;
        /// <summary>
        /// Detail table of pages. Its DefaultView RowFilter is replaced on every master selection
        /// change, so every loop over DefaultView in this control (page numbering, renumbering,
        /// AddNew) sees only the pages of the selected type.
        /// </summary>
        private TelleraDataTable _detailTable;
        /// <summary>
        /// Backing field for IsReadOnly; SetButtonEnabled reads it directly.
        /// </summary>
        private bool _isReadOnly;
        private bool _isOnlySelectImage;

        //上传附件、资料文档的目录名
        private string _newUsableDir;

        /// <summary>
        /// Parent page set by BindCertTable and used for prompts. The type delete and file
        /// selection paths call it without a null check, so they expect BindCertTable to have run
        /// first.
        /// </summary>
        private IPageBaseIntf _parent;
        //标记是否已经显示拍照设备
        private bool _isCameraShowed;
        //拍照窗口
        private CameraWindow _cameraWindow;

        /// <summary>
        /// Sets defaults through the property setters, which touch named XAML elements.
        /// </summary>
        public CertControl()
        {
            // Must run before the setters below, because IsReadOnly and CanShowTypeButtons act on
            // buttons and panels created here.
            InitializeComponent();

            //默认是可以编辑的
            this.IsReadOnly = false;
            //默认不显示标注的资料类型处理按钮
            this.CanShowTypeButtons = false;
            this.IsOnlySelectImage = false;

            //默认普通请求的文件服务目标
            FtpTargetName = ConstUtils.FILEFTP_TARGETNAME;
            // MaxImageSize is in kilobytes: 800 means a picked image over 800 * 1024 = 819200
            // bytes triggers the shrink prompt. ZoomOutPixel is the width handed to the resize
            // step.
            MaxImageSize = 800;
            ZoomOutPixel = 1024;
        }

        #region Public Methods

        /// <summary>
        /// Only the IsReadOnly setter raises this event in this control.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // With no subscriber the delegate is null, so the event is raised only when someone
            // listens.
            if (this.PropertyChanged != null)
            {
                PropertyChangedEventArgs args = new PropertyChangedEventArgs(propertyName);
                this.PropertyChanged(this, args);
            }
        }

        //是否只读模式
        public bool IsReadOnly
        {
            get
            {
                return _isReadOnly;
            }
            // Assigning the field before SetButtonEnabled matters, because that method reads
            // _isReadOnly rather than the incoming value.
            set
            {
                _isReadOnly = value;
                this.SetButtonEnabled();
                this.OnPropertyChanged("IsReadOnly");
            }
        }

        //是否允许显示“新增资料项”、“删除资料项”按钮
        public bool CanShowTypeButtons
        {
            // Holds no backing field; the state is read from and written to the panel's
            // Visibility.
            get
            {
                return this.pnlTypeButtons.Visibility == Visibility.Visible;
            }
            set
            {
                if (value)
                {
                    this.pnlTypeButtons.Visibility = Visibility.Visible;
                }
                else
                {
                    this.pnlTypeButtons.Visibility = Visibility.Collapsed;
                }
            }
        }

        //根据IsReadOnly属性设置控件的状态
        private void SetButtonEnabled()
        {
            // Every editing button follows !_isReadOnly. The grid takes the flag itself.
            btnTypeAdd.IsEnabled = !(_isReadOnly);
            btnTypeDel.IsEnabled = !(_isReadOnly);
            dgCertList.IsReadOnly = _isReadOnly;
            btnShowCamera.IsEnabled = !(_isReadOnly);
            // Capture buttons need both an editable control and a visible camera. For example,
            // when IsReadOnly is false but the camera is hidden, both stay disabled.
            btnCaptureAdd.IsEnabled = !(_isReadOnly) && _isCameraShowed;
            btnCaptureEdit.IsEnabled = !(_isReadOnly) && _isCameraShowed;
            btnAddCert.IsEnabled = !(_isReadOnly);
            btnEditCert.IsEnabled = !(_isReadOnly);
            btnDelCert.IsEnabled = !(_isReadOnly);
        }

        /// <summary>
        ///上传附件到目标名对应的FTP目录
        /// </summary>
        public string FtpTargetName { get; set; }

        /// <summary>
        ///提示仅只显示图片，不处理word、excel、PPT、PDF等文件
        /// </summary>
        public bool IsOnlySelectImage
        {
            get
            {
                return _isOnlySelectImage;
            }
            set
            {
                _isOnlySelectImage = value;
            }
        }

        /// <summary>
        /// 大于此值前提示压缩图片
        /// </summary>
        public int MaxImageSize { get; set; }
        /// <summary>
        /// 压缩到此分辨率宽度以下
        /// </summary>
        public int ZoomOutPixel { get; set; }

        /// <summary>
        /// 是否有资料文件已经选择了还未上传到文件服务器
        /// </summary>
        public bool HasFileUploading
        {
            // Returns true as soon as any detail row carries a TagImgInfo with HasSelected set,
            // meaning content was picked or captured but UpAllAttach has not yet sent it and
            // cleared the flag. Rows are checked regardless of their RowState.
            get
            {
                if (_detailTable == null || _detailTable.Rows.Count == 0)
                {
                    return false;
                }
                foreach (TelleraDataRow detailRow in _detailTable.Rows)
                {
                    TagImgInfo tag = detailRow.LocalTag as TagImgInfo;
                    if (tag != null && tag.HasSelected)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Column names that link master and detail rows. They are placed unquoted into filter
        /// strings and compared as strings in SetUploadedCount.
        /// </summary>
        private string MasterKeyName { get; set; }
        private string DetailRelationKeyName { get; set; }

        /// <summary>
        /// Resolved on first use and cached for the life of the control, so every new file name
        /// built here shares one directory. A subscribed OnGetUsableDir takes precedence over
        /// FileFtpService.GetUsableDir.
        /// </summary>
        private string NewUsableDir
        {
            get
            {
                if (_newUsableDir == null)
                {
                    if (this.OnGetUsableDir != null)
                    {
                        _newUsableDir = this.OnGetUsableDir.Invoke(FtpTargetName);
                    }
                    else
                    {
                        _newUsableDir = FileFtpService.GetUsableDir(FtpTargetName, "", 0);
                    }
                }
                return _newUsableDir;
            }
        }

        /// <summary>
        /// 创建上传文件相对根目录的过程
        /// </summary>
        public event Func<string, string> OnGetUsableDir;

        /// <summary>
        /// Raised after a new master row has been committed with its default columns. This control
        /// does not set the master key itself.
        /// </summary>
        public event Action<DataRowView> AddMasterRow;

        /// <summary>
        /// Raised after a new detail row gets its PAGENUM. The control sets no other column at that
        /// point, including the relation key, so the handler can fill the rest.
        /// </summary>
        public event Action<DataRowView> AddDetailRow;

        /// <summary>
        /// Replaces FileFtpService.UploadToServer. It receives the row's FILENAME and a
        /// MemoryStream over the content, and the stream is disposed as soon as the handler
        /// returns.
        /// </summary>
        public event Action<string, Stream> OnUpload;

        /// <summary>
        /// Replaces FileFtpService.DownloadFromServer. A null or empty result is reported in the
        /// viewer as missing content.
        /// </summary>
        public event Func<string, byte[]> OnDownload;

        /// <summary>
        /// 设置控件要显示的表
        /// </summary>
        /// <param name="masterKeyName">主表主键名</param>
        /// <param name="detailRelationKeyName">明细表关联键名</param>
        /// <param name="masterTable">主表</param>
        /// <param name="detailTable">明细表</param>
        public void BindCertTable(IPageBaseIntf parent, string masterKeyName, string detailRelationKeyName, TelleraDataTable masterTable, TelleraDataTable detailTable)
        {
            // Binding order: store the tables, hook the parent window's close, then either clear
            // the view for a null master table or hide the camera and load the rows. _detailTable
            // is stored even when masterTable is null.
            _parent = parent;
            MasterKeyName = masterKeyName;
            DetailRelationKeyName = detailRelationKeyName;

            _masterTable = masterTable;
            _detailTable = detailTable;

            WindowBase win = _parent as WindowBase;
            if (win != null)
            {
                // Removing before adding keeps exactly one subscription when BindCertTable is
                // called repeatedly with the same window.
                win.Closed -= win_Closed;
                win.Closed += win_Closed;
            }

            //清空
            if (masterTable == null)
            {
                // Calling the selection handler with no selected item resets the file viewer.
                this.dgCertList.ItemsSource = null;
                dgCertList_SelectionChanged(null, null);
                return;
            }

            // Tag "1" together with a null sender forces the hide branch of btnShowCamera_Click.
            // Each bind therefore starts with the camera hidden, the capture buttons disabled and
            // the button offering to show the camera.
            btnShowCamera.Tag = "1";
            btnShowCamera_Click(null, null);

            //赋值
            RefreshData(masterTable);
        }

        /// <summary>
        /// Unsubscribes itself so the window is not kept referenced, then hides the camera window
        /// through its static method.
        /// </summary>
        private void win_Closed(object sender, EventArgs e)
        {
            WindowBase win = (WindowBase)sender;
            win.Closed -= win_Closed;
            CameraWindow.HideWindow();
        }

        /// <summary>
        /// Stores the page count in every master row's LocalTag, rebinds the grid and selects the
        /// first row so the detail list follows. An empty table gets an explicit call to the
        /// selection handler to clear the pages and viewer.
        /// </summary>
        private void RefreshData(TelleraDataTable masterTable)
        {
            foreach (TelleraDataRow masterRow in masterTable.Rows)
            {
                SetUploadedCount(masterRow);
            }
            this.dgCertList.ItemsSource = masterTable.DefaultView;
            if (masterTable.Rows.Count > 0)
            {
                this.dgCertList.SelectedIndex = 0;
            }
            else
            {
                this.dgCertList_SelectionChanged(null, null);
            }
        }

        /// <summary>
        /// Public entry that reloads whatever table is currently bound. It does nothing when the
        /// grid has no source.
        /// </summary>
        public void RefreshData()
        {
            if (dgCertList.ItemsSource == null)
            {
                return;
            }
            TelleraDataTable masterTable = (dgCertList.ItemsSource as DataView).Table as TelleraDataTable;
            RefreshData(masterTable);
        }

        /// <summary>
        /// Stores in the master row's LocalTag the number of non-deleted detail rows whose relation
        /// key equals the master key, or 0 for a deleted master row. Example: for master key "A"
        /// with detail rows A, A (deleted) and B, the count is 1. Both keys are cast to string
        /// before comparing.
        /// </summary>
        private void SetUploadedCount(TelleraDataRow masterRow)
        {
            masterRow.LocalTag = masterRow.RowState == DataRowState.Deleted ? 0 : _detailTable.AsEnumerable().Where(r => r.RowState != DataRowState.Deleted && (string)r[DetailRelationKeyName] == (string)masterRow[MasterKeyName]).Count();
        }

        /// <summary>
        /// Checks only master rows flagged ISNEED and stops at the first failure, setting errMsg
        /// and returning false. Each such row needs a non-blank CERTNAME, at least PAPERCOUNT
        /// detail rows, and a FILENAME on every detail row. Example: PAPERCOUNT 2 with one page
        /// fails with the page-count message.
        /// </summary>
        public bool CheckCertInfo(ref string errMsg, Func<string, DataRow[], bool> isCheckCallback = null)
        {
            DataView masterView = dgCertList.ItemsSource as DataView;
            if (masterView == null || _detailTable == null)
            {
                errMsg = "没有资料数据表！";
                return false;
            }
            foreach (DataRowView masterRowView in masterView)
            {
                // A missing or DBNull ISNEED counts as false, so such a row is skipped.
                if (!DbValueConvert.ToBoolean(masterRowView["ISNEED"], false))
                {
                    //非必传件，不检查
                    continue;
                }
                string masterName = DbValueConvert.ToString(masterRowView["CERTNAME"], "");
                if (string.IsNullOrWhiteSpace(masterName))
                {
                    errMsg = "请输入资料名称！";
                    return false;
                }
                string masterKeyValue = DbValueConvert.ToString(masterRowView[MasterKeyName], "");
                // DataTable.Select with only a filter returns current rows, so pages already
                // deleted do not count toward PAPERCOUNT.
                DataRow[] detailRows = _detailTable.Select(string.Format("{0} = '{1}'", DetailRelationKeyName, masterKeyValue));
                // A callback that returns false skips the page checks for that type. With no
                // callback, every required type is checked.
                if (isCheckCallback == null || isCheckCallback.Invoke(masterName, detailRows))
                {
                    int paperCount = DbValueConvert.ToInt32(masterRowView["PAPERCOUNT"], 0);
                    if (detailRows.Length < paperCount)
                    {
                        errMsg = string.Format("需上传【{0}】并满足所需页数！", masterName);
                        return false;
                    }
                    foreach (DataRow detailRow in detailRows)
                    {
                        if (string.IsNullOrEmpty(DbValueConvert.ToString(detailRow["FILENAME"], "")))
                        {
                            errMsg = string.Format("请上传【{0}】的第{1}页资料！", masterName, detailRow["PAGENUM"]);
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 删除表记录前删除相关附件
        /// </summary>
        public void DeleteAttachs()
        {
            // Must run before the deletions are accepted, because afterwards the deleted rows no
            // longer exist and GetChanges returns nothing.
            if (_detailTable == null)
            {
                return;
            }
            //删除分页明细表里对应的附件
            DataTable changedTable = _detailTable.GetChanges(DataRowState.Deleted);
            if (changedTable != null && changedTable.Rows.Count > 0)
            {
                foreach (DataRow detailRow in changedTable.Rows)
                {
                    // The copies returned by GetChanges are deleted rows whose current values
                    // can't be read, so the server path comes from the Original version.
                    FileFtpService.DeleteFromServer(DbValueConvert.ToString(detailRow["FILENAME", DataRowVersion.Original], ""));
                }
            }
        }

        /// <summary>
        /// 启动上传附件到附件服务器
        /// </summary>
        /// <returns>true:有附件上传操作；false:无附件上传操作</returns>
        public bool StartUpAttach(Action<int> startCallback, Action<int> stepCallback)
        {
            if (_detailTable == null)
            {
                return false;
            }
            List<TelleraDataRow> needUpRows = new List<TelleraDataRow>();
            // EndEdit also commits rows that SelectLocalFile leaves in edit mode. A row qualifies
            // only when it has pending content (HasSelected) and is not deleted.
            foreach (TelleraDataRow detailRow in _detailTable.Rows)
            {
                detailRow.EndEdit();
                TagImgInfo tag = detailRow.LocalTag as TagImgInfo;
                if (tag != null && tag.HasSelected && detailRow.RowState != DataRowState.Deleted)
                {
                    needUpRows.Add(detailRow);
                }
            }
            return this.StartUpAttach(needUpRows, startCallback, stepCallback);
        }

        /// <summary>
        /// 启动上传附件到附件服务器
        /// </summary>
        public bool StartUpAttach(List<TelleraDataRow> needUpRows, Action<int> startCallback, Action<int> stepCallback)
        {
            // Takes the master table from the grid's ItemsSource, so a master table must be bound
            // before this is called.
            TelleraDataTable masterTable = (dgCertList.ItemsSource as DataView).Table as TelleraDataTable;
            // A master table with unsaved changes is saved before any file is sent. This
            // branch returns true even when needUpRows is empty.
            if (masterTable.DataStatus == DataStatus.Changed)
            {
                // Wraps only the master table in a new data set so that it is saved on its own
                // before any page file is sent.
                TelleraDataSet dataSet = new TelleraDataSet();
                dataSet.Add(masterTable);
                //要先保存主表记录
                DataService.DataSaves(0, true, null, dataSet);
                this.UpAllAttach(needUpRows, startCallback, stepCallback);
                return true;
            }
            else
            {
                return this.UpAllAttach(needUpRows, startCallback, stepCallback);
            }
        }

        /// <summary>
        /// Sends each row's TagImgInfo content under its FILENAME and clears HasSelected
        /// afterwards. Returns true when at least one row was sent and false for an empty list. An
        /// exception from an upload leaves the remaining rows with HasSelected still set.
        /// </summary>
        private bool UpAllAttach(List<TelleraDataRow> needUpRows, Action<int> startCallback, Action<int> stepCallback)
        {
            if (needUpRows.Count > 0)
            {
                int stepNum = 0;
                foreach (TelleraDataRow detailRow in needUpRows)
                {
                    // The step number is reported before each upload, so three rows give step
                    // callbacks 1, 2 and 3.
                    stepNum++;
                    if (stepCallback != null)
                    {
                        stepCallback.Invoke(stepNum);
                    }

                    // FILENAME holds the server path built by SelectLocalFile or CaptureCallback.
                    string fileName = DbValueConvert.ToString(detailRow["FILENAME"], "");
                    TagImgInfo tag = detailRow.LocalTag as TagImgInfo;
                    using (MemoryStream ms = new MemoryStream(tag.ImgContent))
                    {
                        if (this.OnUpload != null)
                        {
                            this.OnUpload.Invoke(fileName, ms);
                        }
                        else
                        {
                            FileFtpService.UploadToServer(fileName, ms);
                        }
                    }
                    // Cleared only after the upload call returns, so HasFileUploading then reports
                    // false for this row.
                    tag.HasSelected = false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Expects the row's LocalTag to be a TagImgInfo, which both callers ensure. The viewer
        /// format is derived from the FILENAME extension. Empty content clears the viewer.
        /// </summary>
        private void ShowCertFile(TelleraDataRow row)
        {
            TagImgInfo tag = row.LocalTag as TagImgInfo;
            if (tag.ImgContent == null || tag.ImgContent.Length == 0)
            {
                fileViewer.ResetContent("");
            }
            else
            {
                string fileName = DbValueConvert.ToString(row["FILENAME"], "");
                TelleraFileFormat format = fileViewer.GetFileFormat(fileName);
                fileViewer.LoadBytes(tag.ImgContent, format);
            }
        }
        #endregion

        #region 事件处理

        //新增一次资料类型
        private void btnTypeAdd_Click(object sender, RoutedEventArgs e)
        {
            // The new row becomes the selected item, which re-filters the page list to the new
            // row's key.
            DataView masterView = dgCertList.ItemsSource as DataView;
            if (masterView == null)
            {
                return;
            }
            dgCertList.SelectedItem = AddTypeRow(masterView, null);
        }

        /// <summary>
        /// Adds a master row through the view and fills CERTNAME, PAPERCOUNT and ISNEED, either
        /// copied from configRow or set to an empty name, one page and not required. The edit is
        /// committed before AddMasterRow is raised.
        /// </summary>
        private DataRowView AddTypeRow(DataView masterView, TelleraDataRow configRow = null)
        {
            DataRowView masterRowView = masterView.AddNew();
            masterRowView.BeginEdit();
            if (configRow == null)
            {
                masterRowView["CERTNAME"] = string.Empty;
                masterRowView["PAPERCOUNT"] = 1;
                masterRowView["ISNEED"] = false;
            }
            else
            {
                masterRowView["CERTNAME"] = configRow["CERTNAME"];
                masterRowView["PAPERCOUNT"] = configRow["PAPERCOUNT"];
                masterRowView["ISNEED"] = configRow["ISNEED"];
            }
            masterRowView.EndEdit();
            if (AddMasterRow != null)
            {
                this.AddMasterRow.Invoke(masterRowView);
            }
            return masterRowView;
        }

        //删除选中的资料类型
        private void btnTypeDel_Click(object sender, RoutedEventArgs e)
        {
            // Required types are refused and the user must confirm. The matching detail rows are
            // marked deleted first, then the master row. Server files are removed later by
            // DeleteAttachs.
            DataRowView masterRowView = dgCertList.SelectedItem as DataRowView;
            if (masterRowView == null)
            {
                return;
            }
            //是标注的资料类型不能删除
            if (DbValueConvert.ToBoolean(masterRowView["ISNEED"], false))
            {
                _parent.ShowWarning("必传件不能删除！", "", MessageBoxButton.OK);
                return;
            }
            if (_parent.ShowQuestion("确定删除当前资料项吗？", "", MessageBoxButton.YesNo) == MessageBoxResult.No)
            {
                return;
            }
            string masterKeyValue = DbValueConvert.ToString(masterRowView[MasterKeyName], "");
            // Select returns only current rows, so pages already deleted are not deleted again.
            foreach (DataRow detailRow in _detailTable.Select(string.Format("{0} = '{1}'", DetailRelationKeyName, masterKeyValue)))
            {
                ((TelleraDataRow)detailRow).Delete();
            }
            masterRowView.Delete();
        }

        //切换索引选择资料类型
        private void dgCertList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With no selected type the viewer is cleared. Otherwise DefaultView is filtered to
            // the selected key. The list is bound to the same DefaultView object only once,
            // because later filter changes update it in place. Then the first page is selected, or
            // the viewer is cleared when the type has no pages.
            DataRowView masterRowView = dgCertList.SelectedItem as DataRowView;
            if (masterRowView == null)
            {
                fileViewer.ResetContent("");
                return;
            }
            _detailTable.DefaultView.RowFilter = string.Format("{0} = '{1}'", DetailRelationKeyName, masterRowView[MasterKeyName]);
            if (lbCertPages.ItemsSource == null)
            {
                lbCertPages.ItemsSource = _detailTable.DefaultView;
            }
            if (_detailTable.DefaultView.Count > 0)
            {
                lbCertPages.SelectedIndex = 0;
            }
            else
            {
                lbCertPages_SelectionChanged(null, null);
            }
        }

        //切换索引选择单页资料
        private void lbCertPages_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Shows the selected page. Content is fetched from the server only when the row has no
            // TagImgInfo yet, and is then cached on the row with HasSelected left false so it is
            // not re-uploaded.
            DataRowView detailRow = lbCertPages.SelectedItem as DataRowView;
            if (detailRow == null)
            {
                fileViewer.ResetContent("");
                return;
            }
            //不处理空文件
            if (DbValueConvert.ToInt32(detailRow["FILETYPE"], 0) == 0)
            {
                fileViewer.ResetContent("");
                return;
            }

            TelleraDataRow row = detailRow.Row as TelleraDataRow;
            TagImgInfo tag = row.LocalTag as TagImgInfo;
            if (tag == null)
            {
                // Download failures and exceptions are shown in the viewer rather than raised.
                string fileName = DbValueConvert.ToString(detailRow["FILENAME"], "");
                try
                {
                    byte[] imgContent;
                    if (this.OnDownload != null)
                    {
                        imgContent = this.OnDownload.Invoke(fileName);
                    }
                    else
                    {
                        FileFtpService.DownloadFromServer(fileName, out imgContent);
                    }
                    // Empty content leaves LocalTag null, so the next selection of this page tries
                    // the download again.
                    if (imgContent == null || imgContent.Length == 0)
                    {
                        fileViewer.ResetContent("资料不存在，需重新上传！");
                    }
                    else
                    {
                        ((TelleraDataRow)detailRow.Row).LocalTag = tag = new TagImgInfo();
                        tag.ImgContent = imgContent;

                        ShowCertFile(row);
                    }
                }
                catch (Exception ex)
                {
                    fileViewer.ResetContent(ex.Message);
                }
            }
            else
            {
                ShowCertFile(row);
            }
        }

        //显示拍照按键
        private void btnShowCamera_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the camera using the button's Tag. Tag "1" or a null sender hides it and
            // disables the capture buttons. Tag "0" from a click opens the camera window after a
            // 200 ms delay. Example: Tag "0" clicked shows the camera, sets the label to "隐藏拍照设备"
            // and flips Tag to "1"; the next click hides it and sets Tag back to "0".
            string flag = DbValueConvert.ToString(btnShowCamera.Tag, "");
            if (flag == "1" || sender == null)
            {
                flag = "1";
                _isCameraShowed = false;
                SetButtonEnabled();
                CameraWindow.HideWindow();
            }
            else
            {
                if (_parent != null)
                {
                    _parent.ShowWaitPrompt("显示拍照设备...");
                }
                // The timer is stopped on its first tick, so the open runs once, on the UI thread,
                // after the wait prompt has had a chance to appear.
                DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();
                timer.Tick += (ss, ee) =>
                {
                    try
                    {
                        timer.Stop();
                        _cameraWindow = CameraWindow.ShowWindow(CaptureCallback, false);
                        // Removing before adding keeps a single Closed subscription for this
                        // window object.
                        _cameraWindow.Closed -= CameraWindow_Closed;
                        _cameraWindow.Closed += CameraWindow_Closed;
                        _isCameraShowed = true;
                        SetButtonEnabled();
                    }
                    catch (Exception ex)
                    {
                        this.ShowError(ex.Message);
                    }
                    finally
                    {
                        if (_parent != null)
                        {
                            // Runs whether or not opening the camera failed, so the wait prompt is
                            // always closed.
                            _parent.CloseWaitPrompt();
                        }
                    }
                };
                //这里采用异步加载资料，不然屏幕要长时间锁定
                timer.Interval = TimeSpan.FromMilliseconds(200);
                timer.Start();
            }

            if (flag == "1")
            {
                btnShowCamera.Content = "显示拍照设备";
            }
            else
            {
                btnShowCamera.Content = "隐藏拍照设备";
            }
            // Flips Tag so that the next click takes the other branch.
            btnShowCamera.Tag = flag == "1" ? "0" : "1";
        }

        /// <summary>
        /// Closing the camera window runs the hide branch (null sender), so the button text, Tag
        /// and capture buttons return to the hidden state.
        /// </summary>
        private void CameraWindow_Closed(object sender, EventArgs e)
        {
            this.btnShowCamera_Click(null, null);
        }

        //拍照回调
        private void CaptureCallback(int flag, byte[] imgContent)
        {
            if (_detailTable == null)
            {
                return;
            }
            DataRowView detailRow = null;
            if (flag == 1)
            {//有新照片就增加一行记录
                detailRow = _detailTable.DefaultView.AddNew();
                detailRow.BeginEdit();

                int maxPageNum = 0;
                foreach (DataRowView curRow in _detailTable.DefaultView)
                {
                    int curPageNum = DbValueConvert.ToInt32(curRow["PAGENUM"], 0);
                    if (curPageNum > maxPageNum)
                    {
                        maxPageNum = curPageNum;
                    }
                }
                detailRow["PAGENUM"] = maxPageNum + 1;
                detailRow.EndEdit();
                if (AddDetailRow != null)
                {
                    this.AddDetailRow.Invoke(detailRow);
                }
            }
            else
            {//有照片编辑就不需要增加行记录
                detailRow = lbCertPages.SelectedItem as DataRowView;
                if (detailRow == null)
                {
                    return;
                }
            }

            // Content is stored on the row and HasSelected is set, so the capture is sent by the
            // next StartUpAttach.
            TagImgInfo tag = ((TelleraDataRow)detailRow.Row).LocalTag as TagImgInfo;
            if (tag == null)
            {
                ((TelleraDataRow)detailRow.Row).LocalTag = tag = new TagImgInfo();
            }
            tag.HasSelected = true;

            tag.ImgContent = imgContent;
            detailRow.BeginEdit();

            detailRow["UPTIME"] = DbUtils.GetServerDateTime(1);
            detailRow["FILETYPE"] = (int)TelleraFileFormat.Jpg;
            // An existing FILENAME is kept, so a recapture reuses the page's server path. A new
            // one has the form FtpTargetName\NewUsableDir\<32 hex digits>.jpg.
            if (DbValueConvert.IsNullOrDbNullOrStrEmpty(detailRow["FILENAME"]))
            {
                string newFileName = Guid.NewGuid().ToString("N") + ".jpg";
                newFileName = string.Format(@"{0}\{1}\{2}", FtpTargetName, NewUsableDir, newFileName);
                detailRow["FILENAME"] = newFileName;
            }
            // The MD5 is computed from the stored content, after any replacement.
            detailRow["FILE_MD5"] = Algorism.MD5Digest(tag.ImgContent);

            // A new page is selected and the type's page count is recomputed. An edited page is
            // redrawn by the selection handler, which finds the tag and shows the new content.
            if (flag == 1)
            {
                lbCertPages.SelectedItem = detailRow;

                DataRowView masterRowView = dgCertList.SelectedItem as DataRowView;
                TelleraDataRow masterRow = masterRowView.Row as TelleraDataRow;
                SetUploadedCount(masterRow);
            }
            else
            {
                this.lbCertPages_SelectionChanged(null, null);
            }
            detailRow.EndEdit();
        }

        //点击拍照按键
        private void btnCapture_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag selects the capture type. The capture buttons are enabled only
            // while _isCameraShowed is true, which is set together with _cameraWindow.
            int typeIndex = DbValueConvert.ToInt32((sender as Button).Tag, 0);
            _cameraWindow.Capture(typeIndex);
        }

        //相册选择
        private bool SelectLocalFile(TelleraDataRow row)
        {
            TagImgInfo tag = row.LocalTag as TagImgInfo;
            try
            {
                string filter = "图片文件(*.jpg;*.png)|*.jpg;*.jpeg;*.png";
                if (!this.IsOnlySelectImage)
                {
                    filter += "|WORD 文件(*.doc;*.docx)|*.doc;*.docx";
                    filter += "|PPT 文件(*.ppt;*.pptx)|*.ppt;*.pptx";
                    filter += "|Excel 文件(*.xls;*.xlsx)|*.xls;*.xlsx";
                    filter += "|PDF 文件(*.pdf)|*.pdf";
                    filter += "|XPS 文件(*.xps)|*.xps";
                }
                string path = FileUtils.SelectFilePath("选择文件", filter);
                if (string.IsNullOrEmpty(path))
                {
                    return false;
                }
                string ext = Path.GetExtension(path);
                // The extension must name an TelleraFileFormat member, ignoring case. An unknown
                // extension makes Enum.Parse throw, and the catch below shows that as a warning.
                TelleraFileFormat format = (TelleraFileFormat)Enum.Parse(typeof(TelleraFileFormat), ext.Substring(1), true);

                FileInfo fi = new FileInfo(path);
                bool isImage = false;
                // Size rules apply only to image formats, and only when MaxImageSize is positive.
                // With ZoomOutPixel positive the user may accept shrinking; otherwise an oversize
                // image is rejected. Example: 900 KB (921600 bytes) against 800 KB is over the
                // limit.
                if (format == TelleraFileFormat.Png || format == TelleraFileFormat.Jpg || format == TelleraFileFormat.Jpeg || format == TelleraFileFormat.Bmp)
                {
                    if (this.MaxImageSize > 0)
                    {
                        isImage = true;
                        if (fi.Length > this.MaxImageSize * 1024)
                        {
                            if (this.ZoomOutPixel > 0)
                            {
                                if (_parent.ShowQuestion(string.Format("图片文件大小超过 {0} K，需要自动缩小吗？", this.MaxImageSize), "", MessageBoxButton.YesNo) == MessageBoxResult.No)
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                _parent.ShowWarning(string.Format("图片文件大小超过 {0} K，请重新选择！", this.MaxImageSize), "", MessageBoxButton.OK);
                                return false;
                            }
                        }
                    }
                }
                // The whole file is read into the tag, and HasSelected marks it for the next
                // upload.
                using (FileStream fileStream = fi.OpenRead())
                {
                    byte[] imgContent = new byte[fileStream.Length];
                    fileStream.Read(imgContent, 0, (int)fileStream.Length);
                    if (tag == null)
                    {
                        row.LocalTag = tag = new TagImgInfo();
                    }
                    tag.HasSelected = true;
                    tag.ImgContent = imgContent;
                }
                // Resizes only images still over the limit by byte length, to the ZoomOutPixel
                // width.
                if (isImage && tag.ImgContent.Length > this.MaxImageSize * 1024 && this.ZoomOutPixel > 0)
                {
                    using (MemoryStream ms = new MemoryStream(tag.ImgContent))
                    {
                        tag.ImgContent = ImageUtils.AutoImageResolution(ms, this.ZoomOutPixel);
                    }
                }
                else
                {
                    if (!isImage)
                    {//docx,pptx,excel等文件转成xps
                        if (format == TelleraFileFormat.Doc || format == TelleraFileFormat.Docx || format == TelleraFileFormat.Rtf
                            || format == TelleraFileFormat.Ppt || format == TelleraFileFormat.Pptx
                            || format == TelleraFileFormat.Xls || format == TelleraFileFormat.Xlsx)
                        {
                            // Word, Excel and PowerPoint files are converted to an XPS file in the
                            // temp directory named after the source file. The XPS bytes replace
                            // the content and path is switched, so a newly built FILENAME gets the
                            // .xps extension.
                            string destPath = StringUtils.PathCombine(ClientEntry.TempDir, Path.GetFileNameWithoutExtension(path) + ".xps");
                            if (format == TelleraFileFormat.Doc || format == TelleraFileFormat.Docx || format == TelleraFileFormat.Rtf)
                            {
                                DocumentHelper.ConvertWordToXps(path, destPath);
                            }
                            else if (format == TelleraFileFormat.Xls || format == TelleraFileFormat.Xlsx)
                            {
                                DocumentHelper.ConvertExcelToXps(path, destPath);
                            }
                            else
                            {
                                DocumentHelper.ConvertPptToXps(path, destPath);
                            }
                            tag.ImgContent = File.ReadAllBytes(destPath);
                            format = TelleraFileFormat.Xps;
                            path = destPath;
                        }
                    }
                }

                // The row is left in edit mode; StartUpAttach calls EndEdit on every detail row
                // before collecting uploads.
                row.BeginEdit();
                row["UPTIME"] = DbUtils.GetServerDateTime(0);
                row["FILETYPE"] = (int)format;
                if (DbValueConvert.IsNullOrDbNullOrStrEmpty(row["FILENAME"]))
                {
                    string newFileName = Guid.NewGuid().ToString("N") + Path.GetExtension(path);
                    newFileName = string.Format(@"{0}\{1}\{2}", FtpTargetName, NewUsableDir, newFileName);
                    row["FILENAME"] = newFileName;
                }
                row["FILE_MD5"] = Algorism.MD5Digest(tag.ImgContent);
                return true;
            }
            catch (Exception ex)
            {
                _parent.ShowWarning(ex.Message, "", MessageBoxButton.OK);
                return false;
            }
        }

        //添加一页资料
        private void btnAddCert_Click(object sender, RoutedEventArgs e)
        {
            // Needs a selected type. The page row is added and numbered before the file is chosen,
            // so a cancelled selection leaves the new row without a file, which CheckCertInfo
            // reports for required types.
            if (_detailTable == null || !(dgCertList.SelectedItem is DataRowView))
            {
                return;
            }
            DataRowView detailRow = _detailTable.DefaultView.AddNew();
            detailRow.BeginEdit();

            int maxPageNum = 0;
            foreach (DataRowView curRow in _detailTable.DefaultView)
            {
                int curPageNum = DbValueConvert.ToInt32(curRow["PAGENUM"], 0);
                if (curPageNum > maxPageNum)
                {
                    maxPageNum = curPageNum;
                }
            }
            detailRow["PAGENUM"] = maxPageNum + 1;
            detailRow.EndEdit();
            if (AddDetailRow != null)
            {
                this.AddDetailRow.Invoke(detailRow);
            }

            TelleraDataRow row = detailRow.Row as TelleraDataRow;
            if (SelectLocalFile(row))
            {
                lbCertPages.SelectedItem = detailRow;

                DataRowView masterView = dgCertList.SelectedItem as DataRowView;
                SetUploadedCount((TelleraDataRow)masterView.Row);
            }
        }

        //编辑选中页资料
        private void btnEditCert_Click(object sender, RoutedEventArgs e)
        {
            // Replaces the selected page's content through SelectLocalFile, keeping its FILENAME,
            // then redraws it through the selection handler.
            DataRowView detailRow = lbCertPages.SelectedItem as DataRowView;
            if (detailRow == null)
            {
                return;
            }
            TelleraDataRow row = detailRow.Row as TelleraDataRow;
            if (SelectLocalFile(row))
            {
                lbCertPages_SelectionChanged(null, null);
            }
        }

        //删除选中页
        private void btnDelCert_Click(object sender, RoutedEventArgs e)
        {
            // After the user confirms, the page is deleted, which removes it from DefaultView. The
            // remaining pages of the type are renumbered 1..n in view order; for example pages 1,
            // 2 and 3 with 2 deleted become 1 and 2. The first page is then selected and the
            // type's count recomputed.
            DataRowView detailRow = lbCertPages.SelectedItem as DataRowView;
            if (detailRow == null)
            {
                return;
            }
            if (this.ShowQuestion("确定删除当前资料页？", "", MessageBoxButton.YesNo) == MessageBoxResult.No)
            {
                return;
            }
            detailRow.Delete();
            if (_detailTable.DefaultView.Count > 0)
            {
                int curNum = 0;
                foreach (DataRowView curRow in _detailTable.DefaultView)
                {
                    curRow["PAGENUM"] = curNum = curNum + 1;
                }
                lbCertPages.SelectedIndex = 0;
            }
            TelleraDataRow masterRow = (dgCertList.SelectedItem as DataRowView).Row as TelleraDataRow;
            SetUploadedCount(masterRow);
        }

        /// <summary>
        /// Detaches this control's Content so it can be hosted in a modal MaxShowWindow titled from
        /// the containing tab or page. ShowDialog blocks until that window closes, and then the
        /// content is put back.
        /// </summary>
        private void btnMaxWin_Click(object sender, RoutedEventArgs e)
        {
            object content = this.Content;
            this.Content = null;
            string strTitle = "";
            if (this.Parent is TabItem)
            {
                strTitle = (this.Parent as TabItem).Header.ToString();
            }
            else if (this.Parent is FabTabItem)
            {
                strTitle = (this.Parent as FabTabItem).Header.ToString();
            }
            else if (this.Parent is IPageBaseIntf)
            {
                strTitle = (this.Parent as IPageBaseIntf).Title;
            }
            btnMaxWin.Visibility = Visibility.Collapsed;
            Window win = new MaxShowWindow(strTitle, content);
            win.Closed += MaxWin_Closed;
            win.ShowDialog();
            this.Content = content;
        }

        private void MaxWin_Closed(object sender, EventArgs e)
        {
            // Restores the button hidden while the content was shown in the larger window.
            btnMaxWin.Visibility = Visibility.Visible;
        }
        #endregion
    }
}
