/*
 * Shows and edits a table of attachment rows. It has two views: a detail grid with a file viewer
 * and camera capture, or a simple thumbnail list with a context menu. BindAttachTable attaches the
 * table's DefaultView. Choosing a file or capturing a photo keeps the bytes on the row's LocalTag
 * as a TagImgInfo, sets HasSelected, and writes a generated server path to FILENAME (and to
 * FILENAME_SMALL when that column exists). Before a save, callers run CheckAttachInfo,
 * DeleteAttachs and StartUpAttach, which remove and upload files through the file service. The
 * OnUpload, OnDownload and OnGetUsableDir handlers can replace the default upload, download and
 * directory lookup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;

using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.Utils;

namespace Dorsavo.Controls
{
	public partial class AttachControl : UserControl, INotifyPropertyChanged
	{
		#region 事件
		/// <summary>
		/// Of the setters shown here, only IsOnlySelectImage raises this event; the other
		/// properties change their state without notifying.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;
		protected virtual void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				var ev = new PropertyChangedEventArgs(propertyName);
				PropertyChanged(this, ev);
			}
		}
		#endregion

		#region 属性
		string _ftpTargetName;
		/// <summary>
		/// Null or empty falls back to ConstUtils.FILEFTP_TARGETNAME on the next read, so assigning
		/// an empty string restores the default. The value becomes the first segment of every
		/// generated FILENAME.
		/// </summary>
		public string FtpTargetName
		{
			get
			{
				if (string.IsNullOrEmpty(_ftpTargetName))
				{
					_ftpTargetName = ConstUtils.FILEFTP_TARGETNAME;
				}
				return _ftpTargetName;
			}
			set
			{
				_ftpTargetName = value;
			}
		}

		string _newUsableDir = null;		//上传文件时，临时可用目录
		/// <summary>
		/// Resolved lazily on the first generated path and then cached for the life of the control,
		/// so a later FtpTargetName change does not affect it. A null result is not cached and is
		/// looked up again on the next use. A handler on OnGetUsableDir takes precedence over the
		/// file service.
		/// </summary>
		private string NewUsableDir
		{
			get
			{
				if (_newUsableDir == null)
				{
					if (OnGetUsableDir != null)
					{
						_newUsableDir = OnGetUsableDir(FtpTargetName);
					}
					else
					{
						_newUsableDir = Dorsavo.HotService.FileFtpService.GetUsableDir(FtpTargetName);
					}
				}
				return _newUsableDir;
			}
		}

		bool _isDetailStyle = false;
		/// <summary>
		/// 获取或设置是否详细样式
		/// </summary>
		public bool IsDetailStyle
		{
			get { return _isDetailStyle; }
			// BindAttachTable reads _isDetailStyle to decide whether the grid or the list receives
			// the view, so this must be set before binding.
			set
			{
				_isDetailStyle = value;
				if (value)
				{
                    this.grdDetail.Visibility = Visibility.Visible;
                    this.grdSimple.Visibility = Visibility.Collapsed;
				}
				else
				{
                    this.grdDetail.Visibility = Visibility.Collapsed;
                    this.grdSimple.Visibility = Visibility.Visible;
				}
			}
		}

        bool _isReadonly = false;
        /// <summary>
        /// 获取或设置是否只读
        /// </summary>
        public bool IsReadOnly
        {
            get { return _isReadonly; }
            // SetButtonEnabled runs first because it reads _isReadonly. The rest switches between
            // the read-only and editable name columns and hides or shows the row select column,
            // the capture panel and the simple add button.
            set
            {
                _isReadonly = value;
                SetButtonEnabled();
                this.dgAttachList.IsReadOnly = value;
                if (value)
                {
                    this.bdrButtons.Visibility = Visibility.Collapsed;
                    this.colAttachNameReadonly.Visibility = Visibility.Visible;
                    this.colAttachNameEditable.Visibility = Visibility.Collapsed;
                    this.colSelAttach.Visibility = Visibility.Collapsed;
					this.pnlCapture.Visibility = Visibility.Collapsed;

                    this.btnSimpleAdd.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.bdrButtons.Visibility = Visibility.Visible;
                    this.colAttachNameReadonly.Visibility = Visibility.Collapsed;
                    this.colAttachNameEditable.Visibility = Visibility.Visible;
                    this.colSelAttach.Visibility = Visibility.Visible;
					this.pnlCapture.Visibility = Visibility.Visible;

                    this.btnSimpleAdd.Visibility = Visibility.Visible;
                }
            }
        }

        bool _nameIsReadonly = false;
        /// <summary>
        /// 获取或设置附件名称是否只读，之所以加这个属性，是为了知识库控件和检测原始资料能共用
        /// 因为知识库只能添加和删除附件，不能编辑，而检测原始资料能编辑附件名称
        /// </summary>
        public bool NameIsReadonly
        {
            get { return _isReadonly || _nameIsReadonly; }
            // Setting IsReadOnly to false makes bdrButtons visible regardless of this flag, so
            // this property has to be set after IsReadOnly to keep the buttons hidden.
            set { _nameIsReadonly = value;
            if (value || _isReadonly)
            {
                this.bdrButtons.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.bdrButtons.Visibility = Visibility.Visible;
            }
            }
        }

        /// <summary>
        /// True only while a camera window has been shown and not yet hidden. The capture add and
        /// edit buttons depend on it, because btnCapture_Click needs _cameraWindow.
        /// </summary>
        bool _isCameraShowed = false;
        /// <summary>
        /// Add and delete also need the name to be editable. Per-row select buttons are not reached
        /// here; btnSelAttach_Loaded sets them as they load.
        /// </summary>
        private void SetButtonEnabled()
        {
            btnShowCamera.IsEnabled = !_isReadonly;
            btnCaptureAdd.IsEnabled = !_isReadonly && _isCameraShowed;
            btnCaptureEdit.IsEnabled = !_isReadonly && _isCameraShowed;
            btnAddAttach.IsEnabled = !_isReadonly && !_nameIsReadonly;
            btnDelAttach.IsEnabled = !_isReadonly && !_nameIsReadonly;
            btnSimpleAdd.IsEnabled = !_isReadonly;
        }

        bool _isOnlySelectImage = false;
        /// <summary>
        /// 获取或设置查看附件时，是否只是选择图片
        /// </summary>
        public bool IsOnlySelectImage
        {
            get { return _isOnlySelectImage; }
            // Besides the list template, this flag narrows the file dialogs to images and makes
            // downloads read from the local image folder (keyed by FILE_MD5) instead of the file
            // service.
            set {
                _isOnlySelectImage = value;
                if (value)
                {
                    lbAttachs.ItemTemplate = ((DataTemplate)lbAttachs.Resources["ImageTemplate"]);
                }
                else
                {
                    lbAttachs.ItemTemplate = ((DataTemplate)lbAttachs.Resources["TextTemplate"]);
                }

                OnPropertyChanged("IsOnlySelectImage");
            }
        }

        /// <summary>
        /// 获取或设置选择图片后，是否最大大小限制
        /// </summary>
        public int MaxImageSize { get; set; }

        /// <summary>
        /// 获取或设置选择图片后，出现图片大小超过指定大小时，是否将长宽缩小倍数，不为零表示将长宽中，在超过该像素数的像素进行缩小
        /// </summary>
        public int ZoomOutPixel { get; set; }

        /// <summary>
        /// 获取附件数据
        /// </summary>
        public DataView DataView { get; private set; }

		/// <summary>
		/// True when any visible row holds chosen or captured content still marked HasSelected.
		/// UpAllAttach clears the flag after uploading, and content that was merely downloaded
		/// never sets it. Each row must be a TelleraDataRow or the cast throws.
		/// </summary>
		public bool HasImageUploading
		{
			get
			{
				DataView dataView = this.DataView;
				if (dataView == null || dataView.Count == 0)
					return false;

				foreach (DataRowView rowView in dataView)
				{
					TagImgInfo imgInfo = ((TelleraDataRow)rowView.Row).LocalTag as TagImgInfo;
					if (imgInfo != null && imgInfo.HasSelected)
						return true;
				}

				return false;
			}
		}

        /// <summary>
        /// 通知增加一行
        /// </summary>
        public event Action<DataRowView> AddNewRow;

		//通知打算删除某附件行
		public event Action<DataRowView> DeletingAttachRow;

        /// <summary>
        /// 获取自定义临时目录
        /// </summary>
        public event Func<string, string> OnGetUsableDir;

        /// <summary>
        /// 附件关联的自定处理上传动作
        /// </summary>
        public event Action<string, Stream> OnUpload;

        /// <summary>
        /// 附件关联的自定处理下载动作
        /// </summary>
        public event Func<string, byte[]> OnDownload;


        #endregion

        #region 方法
        /// <summary>
        /// The property setters touch named elements, so they must run after InitializeComponent.
        /// MaxImageSize is compared as MaxImageSize * 1024 bytes, so 800 allows files up to 819200
        /// bytes.
        /// </summary>
        public AttachControl()
        {
            InitializeComponent();

			this.IsReadOnly = false;
            this.IsDetailStyle = true;

            this.IsOnlySelectImage = false;
            this.MaxImageSize = 800;		//800K
            this.ZoomOutPixel = 1024;       //1024
        }

		/// <summary>
		/// Used only to show and close the wait prompt while the camera window opens.
		/// </summary>
		IPageBaseIntf _parent = null;
        /// <summary>
        /// The control works on attachTable.DefaultView, so row changes made here land directly in
        /// the caller's table. A null table clears the active list and the viewer. In detail style
        /// the Tag is set to "1" and the click runs with a null sender, which hides any camera
        /// window and resets the button caption. Selecting index 0 raises the selection handler to
        /// load the first attachment; an empty table calls the handler directly so the viewer or
        /// empty prompt is reset.
        /// </summary>
        public void BindAttachTable(IPageBaseIntf parent, DataTable attachTable)
        {
			_parent = parent;

            if (attachTable == null)
            {
                DataView = null;
                if (_isDetailStyle)
                {
                    dgAttachList.ItemsSource = null;
                    dgAttachList_SelectionChanged(null, null);
                }
                else
                {
                    lbAttachs.ItemsSource = null;
                }
            }
            else
            {
                DataView = attachTable.DefaultView;
                if (_isDetailStyle)
                {
					this.btnShowCamera.Tag = "1";
					this.btnShowCamera_Click(null, null);

                    this.dgAttachList.ItemsSource = attachTable.DefaultView;
                    if (attachTable.Rows.Count > 0)
                    {
                        this.dgAttachList.SelectedIndex = 0;
                    }
                    else
                    {
                        dgAttachList_SelectionChanged(null, null);
                    }
                }
                else
                {
                    this.lbAttachs.ItemsSource = attachTable.DefaultView;
                    if (attachTable.Rows.Count > 0)
                    {
                        this.lbAttachs.SelectedIndex = 0;
                    }
                    else
                    {
                        this.lbAttachs_SelectionChanged(null, null);
                    }
                }
            }
        }

        /// <summary>
        /// 附件校验
        /// </summary>
        /// <param name="errMsg"></param>
        /// <returns> 0 - 表示无误
        ///           1 - 没有附件
        ///           2 - 附件信息不全
        ///          </returns>
        public int CheckAttachInfo(bool isNeedAttach, ref string errMsg)
        {
            // A null view returns 1 even when isNeedAttach is false.
            DataView dataView = this.DataView;
            if (dataView == null)
            {
                errMsg = "附件表为空！";
                return 1;
            }

            if (isNeedAttach && dataView.Count == 0)
            {
                errMsg = "没有增加附件！";
                return 1;
            }

            // Counts only non-deleted rows, so the message numbers match what the user sees. For
            // example, if the second remaining row has no FILENAME, the message names row 2.
            int enableCount = 0;
            foreach (DataRowView rowView in dataView)
            {
                if ((rowView.Row.RowState & DataRowState.Deleted) == DataRowState.Deleted)
                {
                    continue;
                }

                enableCount++;

                // Rows added with btnAddAttach have no FILENAME until a file is chosen, so they
                // stop validation here.
                if (string.IsNullOrEmpty(DbValueConvert.ToString(rowView["FILENAME"], "")))
                {
                    errMsg = string.Format("请上传第 {0} 行附件！", enableCount);
                    return 2;
                }
                else if (string.IsNullOrWhiteSpace(DbValueConvert.ToString(rowView["ATTACHNAME"], "")))
                {
                    errMsg = string.Format("请输入第 {0} 行附件名称！", enableCount);
                    return 2;
                }

                // Commits pending edits on rows that passed; the first invalid row returns before
                // later rows are ended.
                rowView.EndEdit();
            }

            return 0;
        }

        /// <summary>
        /// 删除附件，在保存报告之前调用
        /// </summary>
        public void DeleteAttachs()
        {
            // Must run before the table's AcceptChanges, because afterwards GetChanges finds no
            // deleted rows and the server files stay.
            DataView dataView = this.DataView;
            if (dataView == null)
            {
                return;
            }

            // Rows added and then deleted before AcceptChanges are detached rather than marked
            // Deleted, so they never appear here. Deleted rows can only be read through
            // DataRowVersion.Original.
            DataTable tableDelete = dataView.Table.GetChanges(DataRowState.Deleted);
            if (tableDelete != null && tableDelete.Rows.Count > 0)
            {
                foreach (DataRow rowDelete in tableDelete.Rows)
                {
                    //删除目标附件
                    string attachFtpPath = DbValueConvert.ToString(rowDelete["FILENAME", DataRowVersion.Original], "");
                    if (!string.IsNullOrWhiteSpace(attachFtpPath))
                    {
                        Dorsavo.HotService.FileFtpService.DeleteFromServer(attachFtpPath);
                    }

					if (tableDelete.Columns.Contains("FILENAME_SMALL"))
					{
						attachFtpPath = DbValueConvert.ToString(rowDelete["FILENAME_SMALL", DataRowVersion.Original], "");
						if (!string.IsNullOrWhiteSpace(attachFtpPath))
						{
							Dorsavo.HotService.FileFtpService.DeleteFromServer(attachFtpPath);
						}
					}
                }
            }
        }

        /// <summary>
        /// 启动所有附件上传任务，在保存报告之前调用
        /// </summary>
		/// <param name="startCallback">上传开始前回调，回调参数：待上传附件总数</param>
		/// <param name="stepCallback">单步完成后回调，回调参数：当前进度值</param>
        public bool StartUpAttach(Action<int> startCallback, Action<int> stepCallback)
        {
            // EndEdit on every row commits pending edits first, so FILENAME and the tag are final
            // before rows are collected. Returns false for a null view or when nothing is marked
            // HasSelected.
            DataView dataView = this.DataView;
            if (dataView == null)
            {
                return false;
            }

			List<DataRow> needUpRows = new List<DataRow>();
            foreach (DataRowView rowView in dataView)
            {
				rowView.EndEdit();
				
				TagImgInfo tag = ((TelleraDataRow)rowView.Row).LocalTag as TagImgInfo;
				if (tag != null && tag.HasSelected)
				{
 					needUpRows.Add(rowView.Row);
				}
            }

            return StartUpAttach(needUpRows, startCallback, stepCallback);
        }

		/// <summary>
		/// The list must not be null. Each row must be an TelleraDataRow whose LocalTag is a TagImgInfo
		/// with content, because UpAllAttach casts and reads it without checks.
		/// </summary>
		public bool StartUpAttach(List<DataRow> needUpRows, Action<int> startCallback, Action<int> stepCallback)
		{
			// For example, three rows give startCallback(3) and then stepCallback(1), (2), (3).
			if (needUpRows.Count > 0)
			{
				if (startCallback != null)
				{
					startCallback(needUpRows.Count);
				}
				UpAllAttach(needUpRows, stepCallback);
				return true;
			}

			return false;
		}

        /// <summary>
        /// Each row is reported before its upload starts, so the step value is the 1-based index of
        /// the file now being sent. An exception from an upload propagates to the caller.
        /// </summary>
        void UpAllAttach(List<DataRow> needUpRows, Action<int> stepCallback)
        {
            int progressIndex = 0;
            foreach (var rowView in needUpRows)
            {
				progressIndex++;
				if (stepCallback != null)
				{
					stepCallback(progressIndex);
				}

				string filePath = DbValueConvert.ToString(rowView["FILENAME"], "");
				TagImgInfo tag = ((TelleraDataRow)rowView).LocalTag as TagImgInfo;

				// When OnUpload has a handler, it replaces the file service entirely; the stream
				// is disposed right after the call returns.
				using (MemoryStream ms = new MemoryStream(tag.ImgContent))
				{
					if (OnUpload != null)
					{
						OnUpload(filePath, ms);
					}
					else
					{
						Dorsavo.HotService.FileFtpService.UploadToServer(filePath, ms);						
					}
				}

				// The thumbnail is sent only when the column exists, its path is set and
				// GenerateSmallImage produced bytes, which happens only for images.
				if (rowView.Table.Columns.Contains("FILENAME_SMALL"))
				{
					filePath = DbValueConvert.ToString(rowView["FILENAME_SMALL"], "");
					if (!string.IsNullOrWhiteSpace(filePath) && tag.SmallImgContent != null)
					{
						using (MemoryStream ms = new MemoryStream(tag.SmallImgContent))
						{
							if (OnUpload != null)
							{
								OnUpload(filePath, ms);
							}
							else
							{
								Dorsavo.HotService.FileFtpService.UploadToServer(filePath, ms);
							}
						}
					}
				}

				// Cleared only after the row's uploads complete, so a failure leaves this row and
				// all later rows flagged for the next StartUpAttach.
				tag.HasSelected = false;
            }
        }

        /// <summary>
        /// 显示附件内容
        /// </summary>
        /// <param name="row"></param>
        private void ShowAttachFile(TelleraDataRow row)
        {
            // Callers make sure LocalTag is a TagImgInfo. The display format comes from the
            // extension of the server path in FILENAME, not from FILETYPE.
            TagImgInfo tag = row.LocalTag as TagImgInfo;
            byte[] fileContent = tag.ImgContent;
            if (fileContent == null || fileContent.Length == 0)
            {
                fileViewer.ResetContent("");
                return;
            }

			string strFilePath = DbValueConvert.ToString(row["FILENAME"], "");

			TelleraFileFormat format = fileViewer.GetFileFormat(strFilePath);
			fileViewer.LoadBytes(tag.ImgContent, format);
		}

        /// <summary>
        /// 当前选择的附件有变化
        /// </summary>
        private void dgAttachList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Also called directly with null arguments to refresh the viewer after content changes
            // without a selection change.
            DataRowView rowView = dgAttachList.SelectedItem as DataRowView;
            if (rowView == null)
            {
                fileViewer.ResetContent("");
                return;
            }

			// btnAddAttach sets FILETYPE to 0 on a row that has no file yet, so such rows show a
			// blank viewer instead of trying a download.
			if (DbValueConvert.ToInt32(rowView["FILETYPE"], 0) == 0)
            {
                fileViewer.ResetContent("");
                return;
            }

            TelleraDataRow row = rowView.Row as TelleraDataRow;
            TagImgInfo tag = row.LocalTag as TagImgInfo;
            if (tag == null)
            {
				// First view of a stored attachment downloads it once and caches it on the row.
				// Later selections reuse the cached bytes.
				string filePath = DbValueConvert.ToString(rowView["FILENAME"], "");
				try
				{
					byte[] fileContent;
					if (OnDownload != null)
					{
						fileContent = OnDownload(filePath);
					}
					else
					{
						if (!IsOnlySelectImage)
						{
							Dorsavo.HotService.FileFtpService.DownloadFromServer(filePath, out fileContent);
						}
						else
						{
							//知识库是指向图片文件夹
							string md5 = DbValueConvert.ToString(rowView["FILE_MD5"], "");
							fileContent = File.ReadAllBytes(Dorsavo.HotService.FileFtpService.LoadImageFilePath(filePath,false,md5));
						}
					}

					if (fileContent == null || fileContent.Length == 0)
					{
						fileViewer.ResetContent("资料不存在，需重新上传！");
						return;
					}

					((TelleraDataRow)rowView.Row).LocalTag = tag = new TagImgInfo();
					tag.ImgContent = fileContent;

					ShowAttachFile(row);
				}
				catch (Exception ex)
				{
					// Download or read errors appear in the viewer instead of a message box.
					fileViewer.ResetContent(ex.Message);
				}
            }
            else
            {
                ShowAttachFile(row);
            }
        }


        /// <summary>
        /// 显示/隐藏拍照设备
        /// </summary>
        private void btnShowCamera_Click(object sender, RoutedEventArgs e)
        {
            // Tag "1" means the camera is shown and the next click hides it. A null sender (from
            // BindAttachTable or CameraWindow_Closed) always takes the hide path.
            string tagFlag = DbValueConvert.ToString(this.btnShowCamera.Tag, "");
			if (tagFlag == "1" || sender == null)
            {
                tagFlag = "1";

				this._isCameraShowed = false;
				this.SetButtonEnabled();
				CameraWindow.HideWindow();
            }
            else
            {
				//多摄像机弹出比较慢，为了避免界面控件看到混乱，采用通用等待窗口消除之
				if (_parent != null)
				{
					// The window is opened on a 200 ms DispatcherTimer tick so the wait prompt can
					// render first. Stopping the timer on the first tick makes it fire once.
					_parent.ShowWaitPrompt("显示拍照设备...");
				}
				System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();
				timer.Tick += (ss, ee) =>
				{
					try
					{
						timer.Stop();

						// _cameraWindow is set only here, so btnCapture_Click depends on a show
						// having succeeded.
						_cameraWindow = CameraWindow.ShowWindow(this.CaptureCallback, false);
						// Removing before adding keeps a single subscription even when the same
						// window object is handed back on a later show.
						_cameraWindow.Closed -= CameraWindow_Closed;
						_cameraWindow.Closed += CameraWindow_Closed;

						this._isCameraShowed = true;
						this.SetButtonEnabled();
					}
					catch (Exception ex)
					{
						WpfCtrlUtils.ShowError(this, ex.Message);
					}
					finally
					{
						if (_parent != null)
						{
							_parent.CloseWaitPrompt();
						}
					}
				};
				timer.Interval = TimeSpan.FromMilliseconds(200);
				timer.Start();
            }

			// Caption and Tag flip at once, before the timer shows the window. After a hide, Tag
			// becomes "0" and the caption offers to show the camera again.
			if (tagFlag == "1")
			{
				this.btnShowCamera.Content = "显示拍照设备";
			}
			else
			{
				this.btnShowCamera.Content = "隐藏拍照设备";
			}
			this.btnShowCamera.Tag = (tagFlag == "1" ? "0" : "1");
        }

		/// <summary>
		/// Closing the camera window goes through the hide path so the flags, buttons and caption
		/// match.
		/// </summary>
		void CameraWindow_Closed(object sender, EventArgs e)
		{
			btnShowCamera_Click(null, null);
		}
		CameraWindow _cameraWindow = null;

		/// <summary>
        /// 拍照回调，拍照操作，只可添加和修改一行
        /// </summary>
        /// <param name="flag"> 1:增加 2:修改</param>
        private void CaptureCallback(int flag, byte[] imgContent)
        {
            // Flag 1 appends a row through AddNew and raises AddNewRow so the caller can fill its
            // own columns. Any other flag replaces the selected row of the active list and does
            // nothing without a selection.
            DataView dataView = this.DataView;
            if (dataView == null)
            {
                return;
            }

            DataRowView rowView = null;
            if (flag == 1)
            {
                rowView = dataView.AddNew();
                if (AddNewRow != null)
                {
                    AddNewRow(rowView);
                }
            }
            else
            {
                if (_isDetailStyle)
                {
                    rowView = dgAttachList.SelectedItem as DataRowView;
                }
                else
                {
                    rowView = lbAttachs.SelectedItem as DataRowView;
                }
                if (rowView == null)
                {
                    return;
                }
            }

			TagImgInfo tag = ((TelleraDataRow)rowView.Row).LocalTag as TagImgInfo;
            if (tag == null)
            {
                ((TelleraDataRow)rowView.Row).LocalTag = tag = new TagImgInfo();
            }
			// HasSelected marks the photo for upload by StartUpAttach.
			tag.HasSelected = true;
            tag.ImgContent = imgContent;

            rowView.BeginEdit();
            rowView["ATTACHTIME"] = DbUtils.GetServerDateTime();
            if (DbValueConvert.IsNullOrDbNullOrStrEmpty(rowView["ATTACHNAME"]))
            {
                rowView["ATTACHNAME"] = "拍照图片";
            }
            rowView["FILETYPE"] = (int)TelleraFileFormat.Jpg;
            // For example, replacing a row whose FILENAME ends in ".png" gives it a new ".jpg"
            // path instead of overwriting the png.
            if (DbValueConvert.IsNullOrDbNullOrStrEmpty(rowView["FILENAME"]) || !HasFileExtension(rowView, ".jpg"))
            {
				// A new server path has the form "{FtpTargetName}\{NewUsableDir}\{32 hex
				// digits}.jpg". A replaced capture keeps an existing .jpg FILENAME, so the upload
				// overwrites the same server file.
				string strFile = Guid.NewGuid().ToString("N") + ".jpg";
				strFile = string.Format("{0}\\{1}\\{2}", FtpTargetName, NewUsableDir, strFile);

				rowView["FILENAME"] = strFile;
            }

            // FILE_MD5 and FILE_SIZE always describe the bytes that will be uploaded. FILE_SIZE is
            // written only when the table has that column.
            rowView["FILE_MD5"] = Algorism.MD5Digest(tag.ImgContent);
            if (rowView.DataView.Table.Columns.Contains("FILE_SIZE"))
            {
                rowView["FILE_SIZE"] = tag.ImgContent.Length;
            }

			// Must follow the FILENAME assignment, because the thumbnail path is derived from it.
			GenerateSmallImage(rowView, tag, true);

            rowView.EndEdit();

            // Selecting a new row raises the selection handler. On a replace the selection does
            // not change, so the handler is called directly. In simple style the list is not
            // refreshed here.
            if (_isDetailStyle)
            {
                if (flag == 1)
                {
                    dgAttachList.SelectedItem = rowView;
                }
                else
                {
                    dgAttachList_SelectionChanged(null, null);
                }
            }
        }

		/// <summary>
		/// Whether the row's server path FILENAME ends in the given extension; a file of another
		/// type gets a new server path.
		/// </summary>
		private static bool HasFileExtension(DataRowView rowView, string extension)
		{
			// Path.GetExtension includes the dot, so the argument must start with one. An empty
			// FILENAME yields "", which never matches.
			return string.Equals(Path.GetExtension(DbValueConvert.ToString(rowView["FILENAME"], "")), extension, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Does nothing when the table has no FILENAME_SMALL column. FILENAME must already be set,
		/// because the path is built from it.
		/// </summary>
		private void GenerateSmallImage(DataRowView rowView, TagImgInfo tag, bool isImage)
		{
			if (rowView.DataView.Table.Columns.Contains("FILENAME_SMALL"))
			{
				if (isImage)
				{
					// An existing thumbnail path is kept, so a replaced image overwrites the same
					// thumbnail on upload.
					if (DbValueConvert.IsNullOrDbNullOrStrEmpty(rowView["FILENAME_SMALL"]))
					{
						// Slashes are normalized before the suffix is inserted. For example,
						// "T/D/abc.jpg" becomes "T\D\abc_Small.jpg", and a name without an
						// extension simply gets "_Small" appended.
						string strFilePath = (rowView["FILENAME"] as string).Replace("/", "\\");
						string ext = Path.GetExtension(strFilePath);
						string strFile;
						if (ext == "")
						{
							strFile = strFilePath + "_Small";
						}
						else
						{
							strFile = strFilePath.Replace(ext, "_Small" + ext);
						}
						rowView["FILENAME_SMALL"] = strFile;
					}

					using (MemoryStream inMs = new MemoryStream(tag.ImgContent))
					{
						using (MemoryStream outMs = new MemoryStream())
						{
							Dorsavo.Utils.ImageUtils.CompressImage(inMs, 200, 70, outMs);
							tag.SmallImgContent = outMs.ToArray();
						}
					}
				}
				else
				{
					// For non-images the thumbnail bytes are cleared, so UpAllAttach skips the
					// thumbnail upload; the FILENAME_SMALL value is left as it is.
					tag.SmallImgContent = null;
				}
			}
		}

		private void btnCapture_Click(object sender, RoutedEventArgs e)
		{
			// The flag comes from the button's Tag. CaptureCallback treats 1 as an add and
			// anything else as a replace of the selected row.
			int tag = DbValueConvert.ToInt32((sender as Button).Tag);
			this._cameraWindow.Capture(tag);
		}

		//增加附件
		private void btnAddAttach_Click(object sender, RoutedEventArgs e)
		{
			// Adds a placeholder row with FILETYPE 0 and no file. The user then picks the file
			// with the row's select button.
			DataView dataView = this.dgAttachList.ItemsSource as DataView;
			if (dataView == null)
			{
				return;
			}
			DataRowView rowView = dataView.AddNew();
			if (AddNewRow != null)
			{
				AddNewRow(rowView);
			}

			rowView["FILETYPE"] = 0;
			rowView.EndEdit();

			// Selecting the new row runs the selection handler, which blanks the viewer because
			// FILETYPE is 0.
			this.dgAttachList.SelectedItem = rowView;
		}

		//删除附件
		private void btnDelAttach_Click(object sender, RoutedEventArgs e)
		{
			DataRowView rowView = this.dgAttachList.SelectedItem as DataRowView;
			if (rowView == null)
			{
				return;
			}

			if (WpfCtrlUtils.ShowQuestion(this, "确定删除当前附件？") == MessageBoxResult.No)
				return;

			// Raised before Delete so handlers can still read the row's values.
			if (DeletingAttachRow != null)
				DeletingAttachRow(rowView);

			// A row not yet saved is removed outright. A saved row is marked Deleted, and its
			// server files are removed only when DeleteAttachs runs.
			rowView.Delete();

		}

		//选择附件
		private void btnSelAttach_Click(object sender, RoutedEventArgs e)
		{
			if (_isReadonly)
			{
				return;
			}

			// The button sits in a grid row template, so its DataContext is the row it edits.
			DataRowView rowView = (sender as Button).DataContext as DataRowView;
			TagImgInfo tag = ((TelleraDataRow)rowView.Row).LocalTag as TagImgInfo;

			try
			{
				Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();
				ofd.Filter = "图片文件(*.jpg;*.png)|*.jpg;*.jpeg;*.png";
                if (!IsOnlySelectImage)
                {
                    ofd.Filter += "|WORD 文件(*.doc;*.docx)|*.doc;*.docx";
                    ofd.Filter += "|PPT 文件(*.ppt;*.pptx)|*.ppt;*.pptx";
                    ofd.Filter += "|Excel 文件(*.xls,*.xlsx)|*.xls;*.xlsx";
                    ofd.Filter += "|PDF 文件(*.pdf)|*.pdf";
                    ofd.Filter += "|XPS 文件(*.xps)|*.xps";
                }
				ofd.Multiselect = false;
				ofd.FilterIndex = 1;
				ofd.DereferenceLinks = true;
				if (ofd.ShowDialog() != true)
				{
					return;
				}

				string strFile = ofd.FileName;
				FileInfo fileInfo = new FileInfo(strFile);
				string strExt = Path.GetExtension(strFile);
				// The extension must match an TelleraFileFormat name, ignoring case. Any other
				// extension, or none at all, throws and ends up in the warning below.
				TelleraFileFormat format = (TelleraFileFormat)Enum.Parse(typeof(TelleraFileFormat), strExt.Substring(1), true);
				// The size check is keyed on the chosen filter: index 1 is the image filter. For
				// example, with MaxImageSize 800 a 1 MB jpg asks whether to shrink it when
				// ZoomOutPixel is positive, and otherwise is refused.
				if (ofd.FilterIndex == 1)
				{
                    if (this.MaxImageSize > 0 && fileInfo.Length > this.MaxImageSize * 1024)
                    {
                        if (this.ZoomOutPixel > 0)
                        {
                            if (WpfCtrlUtils.ShowQuestion(this, string.Format("图片文件大小超过 {0} K，需要自动缩小吗？", this.MaxImageSize)) == MessageBoxResult.No)
                            {
                                return;
                            }
                        }
                        else
                        {
                            WpfCtrlUtils.ShowWarning(this, string.Format("图片文件大小超过 {0} K，请重新选择！", this.MaxImageSize));
                            return;
                        }
                    }
				}

                using (FileStream fs = fileInfo.OpenRead())
                {
                    byte[] buffer = new byte[fs.Length];
                    fs.Read(buffer, 0, (int)fs.Length);
					if (tag == null)
					{
						((TelleraDataRow)rowView.Row).LocalTag = tag = new TagImgInfo();
					}
					// Any previous content on the tag is replaced, and the row is marked for
					// upload.
					tag.HasSelected = true;
                    tag.ImgContent = buffer;
                }

                // Shrinking is checked again against the loaded byte count, so it only runs after
                // the user agreed above.
                if (ofd.FilterIndex == 1 && this.ZoomOutPixel > 0 && tag.ImgContent.Length > this.MaxImageSize * 1024)
                {
                    using (MemoryStream inMs = new MemoryStream(tag.ImgContent))
                    {
                        tag.ImgContent = Dorsavo.Utils.ImageUtils.AutoImageResolution(inMs, this.ZoomOutPixel);
                    }
                }

				// Office files are converted to XPS in the client temp directory, and the row then
				// carries the XPS. For example, "plan.docx" becomes TempDir\plan.xps with FILETYPE
				// Xps and a FILENAME ending in ".xps".
				if (ofd.FilterIndex > 1)
				{
					//将Office文档转为XPS
					if (format == TelleraFileFormat.Doc || format == TelleraFileFormat.Docx || format == TelleraFileFormat.Rtf ||
						format == TelleraFileFormat.Ppt || format == TelleraFileFormat.Pptx || format == TelleraFileFormat.Xls || format == TelleraFileFormat.Xlsx)
					{
						string strDestFile = StringUtils.PathCombine(Dorsavo.Common.ClientEntry.TempDir, Path.GetFileNameWithoutExtension(strFile) + ".xps");
						if (format == TelleraFileFormat.Doc || format == TelleraFileFormat.Docx || format == TelleraFileFormat.Rtf)
						{
							DocumentHelper.ConvertWordToXps(strFile, strDestFile);
						}
						else if (format == TelleraFileFormat.Xls || format == TelleraFileFormat.Xlsx)
						{
							DocumentHelper.ConvertExcelToXps(strFile, strDestFile);
						}
						else
						{
							DocumentHelper.ConvertPptToXps(strFile, strDestFile);
						}

						tag.ImgContent = File.ReadAllBytes(strDestFile);

						format = TelleraFileFormat.Xps;
						strFile = strDestFile;
					}
				}

				rowView.BeginEdit();
				rowView["ATTACHTIME"] = DbUtils.GetServerDateTime();
				// A name the user already typed into the grid is kept; only an empty name is taken
				// from the file.
				if (DbValueConvert.IsNullOrDbNullOrStrEmpty(rowView["ATTACHNAME"]))
				{
					rowView["ATTACHNAME"] = Path.GetFileNameWithoutExtension(strFile);
				}
				rowView["FILETYPE"] = (int)format;
				// FILENAME is generated when it is empty or its extension differs, so replacing a
				// file of the same type keeps the server path and the upload overwrites that file.
				if (DbValueConvert.IsNullOrDbNullOrStrEmpty(rowView["FILENAME"]) || !HasFileExtension(rowView, Path.GetExtension(strFile)))
				{
					string filePath = Guid.NewGuid().ToString("N") + Path.GetExtension(strFile);
					filePath = string.Format("{0}\\{1}\\{2}", FtpTargetName, NewUsableDir, filePath);

					rowView["FILENAME"] = filePath;
				}

				rowView["FILE_MD5"] = Algorism.MD5Digest(tag.ImgContent);
				if (rowView.DataView.Table.Columns.Contains("FILE_SIZE"))
				{
					rowView["FILE_SIZE"] = tag.ImgContent.Length;
				}

				// Only the image filter produces a thumbnail; other types clear any earlier
				// thumbnail bytes.
				GenerateSmallImage(rowView, tag, ofd.FilterIndex==1);

				rowView.EndEdit();

				// The selection does not change here, so the viewer is refreshed directly.
				this.dgAttachList_SelectionChanged(null, null);
			}
			catch (Exception ex)
			{
				// Failures from reading, parsing the extension, converting or resizing appear as a
				// warning.
				WpfCtrlUtils.ShowWarning(this, ex.Message);
			}
		}

		/// <summary>
		/// SetButtonEnabled cannot reach buttons created inside row templates, so each one takes
		/// its enabled state as it loads.
		/// </summary>
		private void btnSelAttach_Loaded(object sender, RoutedEventArgs e)
		{
            (sender as Button).IsEnabled = !_isReadonly;
		}

		private void btnMaxWin_Click(object sender, RoutedEventArgs e)
		{
			// The content is detached first because a WPF element can have only one logical
			// parent. Once ShowDialog returns, the content is put back into this control.
			object content = this.Content;
			this.Content = null;
            
			
			string name = "";			
			// The dialog title comes from whichever supported container hosts the control;
			// otherwise it is empty.
			if (this.Parent is TabItem)
			{
				name = (this.Parent as TabItem).Header.ToString();
			}
            else if (this.Parent is FabTabItem)
            {
                name = (this.Parent as FabTabItem).Header.ToString();
            }
			else if (this.Parent is IPageBaseIntf)
			{
				name = (this.Parent as IPageBaseIntf).Title;
			}

			btnMaxWin.Visibility = Visibility.Collapsed;
			Window win = new Dorsavo.Windows.MaxShowWindow(name, content);
			win.Closed += MaxWin_Closed;
			win.ShowDialog();
			this.Content = content;			
		}

		/// <summary>
		/// Restores the maximize button that btnMaxWin_Click hid while the dialog was open.
		/// </summary>
		void MaxWin_Closed(object sender, EventArgs e)
		{
			btnMaxWin.Visibility = Visibility.Visible;
		}

        private void lbAttachs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Despite its name, this handler only toggles the empty-list prompt. Thumbnails load
            // in imgSimple_Loaded and full content in miSimpleOpen_Click.
            DataView dataView = this.lbAttachs.ItemsSource as DataView;
            if (dataView == null || dataView.Count == 0)
            {
                this.pnlSimpleNoPrompt.Visibility = Visibility.Visible;
            }
            else
            {
                this.pnlSimpleNoPrompt.Visibility = Visibility.Collapsed;
            }
        }

        //增加附件
        private void btnSimpleAdd_Click(object sender, RoutedEventArgs e)
        {
			if (_isReadonly)
			{
				return;
			}
            // Without a bound table there is nowhere to add a row.
            if (this.DataView == null)
            {
                return;
            }

            SimpleSetAttach(1);
        }

		/// <summary>
		/// 快速设置附件信息
		/// </summary>
		/// <param name="flag">1 增加 2 更新</param>
		private void SimpleSetAttach(int flag)
		{
			// Follows the same steps as btnSelAttach_Click, but manages the row itself. Flag 1
			// creates the row only after the dialog and size checks pass, so cancelling adds
			// nothing; any other flag replaces the selected list item.
			Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();
			ofd.Filter = "图片文件(*.jpg;*.png)|*.jpg;*.jpeg;*.png";
			if (!IsOnlySelectImage)
			{				
				ofd.Filter += "|WORD 文件(*.doc;*.docx)|*.doc;*.docx";
				ofd.Filter += "|PPT 文件(*.ppt;*.pptx)|*.ppt;*.pptx";
				ofd.Filter += "|Excel 文件(*.xls;*.xlsx)|*.xls;*.xlsx";
				ofd.Filter += "|PDF 文件(*.pdf)|*.pdf";
                ofd.Filter += "|XPS 文件(*.xps)|*.xps";
			}
			ofd.Multiselect = false;
			ofd.FilterIndex = 1;
			ofd.DereferenceLinks = true;
			if (ofd.ShowDialog() != true)
			{
				return;
			}

			string strFile = ofd.FileName;
			FileInfo fileInfo = new FileInfo(strFile);
			string strExt = Path.GetExtension(strFile);
			TelleraFileFormat format = (TelleraFileFormat)Enum.Parse(typeof(TelleraFileFormat), strExt.Substring(1), true);
			if (ofd.FilterIndex == 1)
			{
				if (this.MaxImageSize > 0 && fileInfo.Length > this.MaxImageSize * 1024)
				{
					if (this.ZoomOutPixel > 0)
					{
						if (WpfCtrlUtils.ShowQuestion(this, string.Format("图片文件大小超过 {0} K，需要自动缩小吗？", this.MaxImageSize)) == MessageBoxResult.No)
						{
							return;
						}
					}
					else
					{
						WpfCtrlUtils.ShowWarning(this, string.Format("图片文件大小超过 {0} K，请重新选择！", this.MaxImageSize));
						return;
					}
				}
			}

			// Declared outside the try so the catch can discard a row that flag 1 created.
			DataRowView rowView = null;
			try
			{
				if (flag == 1)
				{
					rowView = DataView.AddNew();
					AddNewRow?.Invoke(rowView);
				}
				else
				{
					// The context menu enables Replace only when an item is selected.
					rowView = this.lbAttachs.SelectedItem as DataRowView;
				}

				TagImgInfo tag = ((TelleraDataRow)rowView.Row).LocalTag as TagImgInfo;
				if (tag == null)
				{
					((TelleraDataRow)rowView.Row).LocalTag = tag = new TagImgInfo();
				}

				using (FileStream fs = fileInfo.OpenRead())
				{
					byte[] buffer = new byte[fs.Length];
					fs.Read(buffer, 0, (int)fs.Length);

					tag.HasSelected = true;
					tag.ImgContent = buffer;
				}

				if (ofd.FilterIndex == 1 && this.ZoomOutPixel > 0 && tag.ImgContent.Length > this.MaxImageSize * 1024)
				{
					using (MemoryStream inMs = new MemoryStream(tag.ImgContent))
					{
						tag.ImgContent = Dorsavo.Utils.ImageUtils.AutoImageResolution(inMs, this.ZoomOutPixel);
					}
				}

				if (ofd.FilterIndex > 1)
				{
					//将Office文档转为XPS
					if (format == TelleraFileFormat.Doc || format == TelleraFileFormat.Docx || format == TelleraFileFormat.Rtf ||
						format == TelleraFileFormat.Ppt || format == TelleraFileFormat.Pptx ||
						format == TelleraFileFormat.Xls || format == TelleraFileFormat.Xlsx)
					{
						string strDestFile = StringUtils.PathCombine(Dorsavo.Common.ClientEntry.TempDir, Path.GetFileNameWithoutExtension(strFile) + ".xps");
						if (format == TelleraFileFormat.Doc || format == TelleraFileFormat.Docx || format == TelleraFileFormat.Rtf)
						{
							DocumentHelper.ConvertWordToXps(strFile, strDestFile);
						}
						else if (format == TelleraFileFormat.Xls || format == TelleraFileFormat.Xlsx)
						{
							DocumentHelper.ConvertExcelToXps(strFile, strDestFile);
						}
						else
						{
							DocumentHelper.ConvertPptToXps(strFile, strDestFile);
						}

						tag.ImgContent = File.ReadAllBytes(strDestFile);

						format = TelleraFileFormat.Xps;
						strFile = strDestFile;
					}
				}

				rowView.BeginEdit();
                rowView["ATTACHTIME"] = DbUtils.GetServerDateTime();
                rowView["FILETYPE"] = (int)format;
                // On replace, the name stays the same, and so does the server path for a file of the
                // same type, so the upload overwrites the existing file.
                if (flag == 1)
                {
                    rowView["ATTACHNAME"] = StringUtils.GetFileName(strFile);
                }
                // An added row always gets a fresh GUID-based path. A replacement keeps its path
                // unless the file type changed.
                if (flag == 1 || !HasFileExtension(rowView, Path.GetExtension(strFile)))
                {
					string filePath = Guid.NewGuid().ToString("N") + Path.GetExtension(strFile);
					filePath = string.Format("{0}\\{1}\\{2}", FtpTargetName, NewUsableDir, filePath);

					rowView["FILENAME"] = filePath;
                }

                rowView["FILE_MD5"] = Algorism.MD5Digest(tag.ImgContent);
                if (rowView.DataView.Table.Columns.Contains("FILE_SIZE"))
                {
                    rowView["FILE_SIZE"] = tag.ImgContent.Length;
                }

				GenerateSmallImage(rowView, tag, ofd.FilterIndex == 1);

                rowView.EndEdit();

                // Selects the new or replaced row so the list shows it.
                this.lbAttachs.SelectedItem = rowView;
			}
			catch (Exception ex)
			{
				if (flag == 1 && rowView != null)
				{
					// Deleting the newly added row discards it, so a failed add leaves no empty
					// entry behind.
					rowView.Delete();
				}				
				WpfCtrlUtils.ShowWarning(this, ex.Message);
			}
		}

        //加载所有小图片
        private void imgSimple_Loaded(object sender, RoutedEventArgs e)
        {
            Image img = sender as Image;
            DataRowView rowView = img.DataContext as DataRowView;
			// Only jpg, jpeg and png rows get a thumbnail; other types keep the template's default
			// image.
			TelleraFileFormat format = (TelleraFileFormat)DbValueConvert.ToInt32(rowView["FILETYPE"], 0);
			if (format != TelleraFileFormat.Jpg && format != TelleraFileFormat.Jpeg && format != TelleraFileFormat.Png)
				return;

			TagImgInfo tag = ((TelleraDataRow)rowView.Row).LocalTag as TagImgInfo;
			if (tag == null)
			{
				// Without cached content, the thumbnail path is preferred and the full file is the
				// fallback. The bytes go to SmallImgContent or ImgContent depending on which one
				// was fetched.
				bool targetIsSmall = false;
				string filePath = "";
				if (rowView.DataView.Table.Columns.Contains("FILENAME_SMALL"))
				{
					filePath = DbValueConvert.ToString(rowView["FILENAME_SMALL"], "");
				}
				if (string.IsNullOrEmpty(filePath))
				{
					filePath = DbValueConvert.ToString(rowView["FILENAME"], "");
				}
				else
				{
					targetIsSmall = true;
				}
				byte[] fileContent;
				// The source is OnDownload, the file service, or the local image folder when
				// IsOnlySelectImage is true.
				if (OnDownload != null)
				{
					fileContent = OnDownload(filePath);
				}
				else
				{
					if (!IsOnlySelectImage)
					{
						Dorsavo.HotService.FileFtpService.DownloadFromServer(filePath, out fileContent);
					}
					else
					{
						//知识库是指向图片文件夹
						string md5 = DbValueConvert.ToString(rowView["FILE_MD5"], "");
						fileContent = File.ReadAllBytes(Dorsavo.HotService.FileFtpService.LoadImageFilePath(filePath, false, md5));
					}
				}

				((TelleraDataRow)rowView.Row).LocalTag = tag = new TagImgInfo();
				if (targetIsSmall)
				{
					tag.SmallImgContent = fileContent;
				}
				else
				{
					tag.ImgContent = fileContent;
				}
			}

			// The thumbnail is preferred for display; full content is used when no thumbnail
			// exists.
			byte[] buffer= tag.SmallImgContent!=null? tag.SmallImgContent: tag.ImgContent;
            if (buffer != null && buffer.Length != 0)
            {
                try
                {
                    System.Windows.Media.Imaging.BitmapImage bmpi = new System.Windows.Media.Imaging.BitmapImage();
                    bmpi.BeginInit();
                    bmpi.StreamSource = new MemoryStream(buffer);
                    bmpi.EndInit();
                    img.Source = bmpi;
                }
				catch
                {
                }
            }
        }

		private void lbAttachs_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			miSimpleOpen_Click(sender, e);
		}

		/// <summary>
		/// Open and save need only a selection. Rename, replace and delete also require the control
		/// to be editable.
		/// </summary>
		private void cmSimple_Opened(object sender, RoutedEventArgs e)
		{
			bool enabled0 = this.lbAttachs.SelectedIndex >= 0;
			this.miSimpleOpen.IsEnabled = enabled0;
			this.miSimpleSave.IsEnabled = enabled0;

			bool enabled = enabled0 && !IsReadOnly;

			this.miSimpleRename.IsEnabled = enabled;
			this.miSimpleReplace.IsEnabled = enabled;
			this.miSimpleDel.IsEnabled = enabled;
		}

		private void miSimpleOpen_Click(object sender, RoutedEventArgs e)
		{
			if (this.lbAttachs.SelectedItem == null)
			{
				return;
			}
			DataRowView rowView = this.lbAttachs.SelectedItem as DataRowView;
			TelleraDataRow row = rowView.Row as TelleraDataRow;
			TagImgInfo tag = row.LocalTag as TagImgInfo;
			// Full content is fetched when nothing is cached or only a thumbnail is. This fetch
			// goes straight to the file service or the local image folder.
			if (tag == null || tag.ImgContent == null)
			{
				string strFilePath = DbValueConvert.ToString(rowView["FILENAME"], "");
				byte[] attachContent;
				if (!IsOnlySelectImage)
				{
					Dorsavo.HotService.FileFtpService.DownloadFromServer(strFilePath, out attachContent);
				}
				else
				{
					//知识库是指向图片文件夹
					string md5 = DbValueConvert.ToString(rowView["FILE_MD5"], "");
					attachContent = File.ReadAllBytes(Dorsavo.HotService.FileFtpService.LoadImageFilePath(strFilePath, false, md5));
				}

				if (tag == null)
				{
					row.LocalTag = tag = new TagImgInfo();
				}
				tag.ImgContent = attachContent;
			}

			// In image mode the picture opens in a modal viewer. Otherwise the bytes are written
			// to the temp directory and opened by FileUtils.StartProcess.
			if (IsOnlySelectImage)
			{
				if (tag.ImgContent.Length == 0)
				{
					return;
				}

				try
				{
					System.Windows.Media.Imaging.BitmapImage bmpi = new System.Windows.Media.Imaging.BitmapImage();
					bmpi.BeginInit();
					bmpi.StreamSource = new MemoryStream(tag.ImgContent);
					bmpi.EndInit();

					ImageViewer iv = new ImageViewer();
					iv.IsAllowMax = false;
					iv.SetImageSource(bmpi);

					Window win = new Dorsavo.Windows.MaxShowWindow("最大化查看图片", iv);
					win.ShowDialog();
				}
				catch(Exception ex)
				{
					WpfCtrlUtils.ShowWarning(this, ex.Message);
				}
			}
			else
			{
				try
				{
					string fileDir, fileName;
					HotService.FileFtpService.SplitFullPath(DbValueConvert.ToString(rowView["FILENAME"], ""), out fileDir, out fileName);

					// The temp file is named after the file part of the server path, so each
					// attachment gets its own temp file.
					string fullPath = StringUtils.PathCombine(Dorsavo.Common.ClientEntry.TempDir, fileName);
					string folderPath = Path.GetDirectoryName(fullPath);
					if (!Directory.Exists(folderPath))
					{
						Directory.CreateDirectory(folderPath);
					}

					File.WriteAllBytes(fullPath, tag.ImgContent);
					string retErr = "";
					if (!Dorsavo.Utils.FileUtils.StartProcess(fullPath, "", false, ref retErr))
					{
						throw new Dorsavo.TelleraException(retErr);
					}
				}
				catch (Exception ex)
				{
					WpfCtrlUtils.ShowWarning(this, ex.Message);
				}
			}
		}
		

		private void miSimpleSave_Click(object sender, RoutedEventArgs e)
		{
			if (this.lbAttachs.SelectedItem == null)
			{
				return;
			}
			DataRowView rowView = this.lbAttachs.SelectedItem as DataRowView;
			TelleraDataRow row = rowView.Row as TelleraDataRow;

			// The suggested name combines the stem of ATTACHNAME with the extension of FILENAME.
			// For example, "site photo" with "T\D\abc.jpg" suggests "site photo.jpg".
			string attachFileName = Path.GetFileNameWithoutExtension((string)row["ATTACHNAME"]);
			string saveExt = Path.GetExtension((string)row["FILENAME"]);
			attachFileName += saveExt;
			string filter = string.Format("所有文件(*{0})|*{0}", saveExt);
			string saveFilePath = Dorsavo.Utils.FileUtils.SaveFilePath("保存附件", filter, attachFileName);
			if (string.IsNullOrWhiteSpace(saveFilePath))
			{
				return;
			}

			TagImgInfo tag = row.LocalTag as TagImgInfo;
			try
			{
				// Content is fetched the same way as in miSimpleOpen_Click and cached on the row
				// before it is written.
				if (tag == null || tag.ImgContent == null)
				{
					string strFilePath = DbValueConvert.ToString(row["FILENAME"], "");
					byte[] attachContent;
					if (!IsOnlySelectImage)
					{
						Dorsavo.HotService.FileFtpService.DownloadFromServer(strFilePath, out attachContent);
					}
					else
					{
						//知识库是指向图片文件夹
						string md5 = DbValueConvert.ToString(row["FILE_MD5"], "");
						attachContent = File.ReadAllBytes(Dorsavo.HotService.FileFtpService.LoadImageFilePath(strFilePath, false, md5));
					}

					if (tag == null)
					{
						row.LocalTag = tag = new TagImgInfo();
					}
					tag.ImgContent = attachContent;
				}

				File.WriteAllBytes(saveFilePath, tag.ImgContent);
			}
			catch(Exception ex)
			{
				WpfCtrlUtils.ShowWarning(this, ex.Message);
			}
		}

		private void miSimpleRename_Click(object sender, RoutedEventArgs e)
		{
			if (this.lbAttachs.SelectedItem == null)
			{
				return;
			}
			// The box starts with the name without its extension, and the original extension is
			// always put back. For example, "plan.pdf" renamed to "final.txt" is stored as
			// "final.pdf".
			DataRowView rowView = this.lbAttachs.SelectedItem as DataRowView;
			string origName = DbValueConvert.ToString(rowView["ATTACHNAME"], "");
			string orig2Name = Path.GetFileNameWithoutExtension(origName);
			WpfCtrlUtils.ShowInputBox(null, "重命名附件名...", "名称", orig2Name, delegate(bool flag, string value)
			{
				// Nothing changes when the callback's flag is false or the value is blank.
				if (!flag || string.IsNullOrWhiteSpace(value))
				{
					return;
				}

				value = Path.GetFileNameWithoutExtension(value) + Path.GetExtension(origName);
				rowView.BeginEdit();
				rowView["ATTACHNAME"] = value;
				rowView.EndEdit();
			});		
		}

		private void miSimpleReplace_Click(object sender, RoutedEventArgs e)
		{
			// Flag 2 replaces the selected item's content, keeping its name and, for the same file
			// type, its server path.
			SimpleSetAttach(2);
		}

		private void miSimpleDel_Click(object sender, RoutedEventArgs e)
		{
			DataRowView rowView = this.lbAttachs.SelectedItem as DataRowView;
			if (rowView == null)
			{
				return;
			}

			if (WpfCtrlUtils.ShowQuestion(this, "确定删除当前附件吗？") == MessageBoxResult.No)
				return;

			// As in the detail view, handlers see the row before Delete, and server files are
			// removed later by DeleteAttachs.
			if (DeletingAttachRow != null)
				DeletingAttachRow(rowView);

			rowView.Delete();
		}
		#endregion

	}
}
