/*
 * Lets the user take an image from a file, the clipboard or a camera, shows it, and reports it to
 * the owner through OnImageSelected; it can also show an image downloaded by path. Picked images
 * all go through LoadImage. LoadImage checks the size against MaxImageSize, then on a short
 * DispatcherTimer tick it may shrink the image to ZoomOutPixel and passes it to ShowImagePic.
 * ShowImagePic is the only place that stores _imgBytes, and it does so only after the bytes decode
 * to a bitmap of nonzero size. LoadImage's event and the save and copy handlers rely on that
 * field. HasAdvanced picks which of two viewers shows the image, and IsReadOnly disables the
 * editing buttons and the context menu.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using Dorsavo.Common;
using Dorsavo.Utils;
using System.Drawing.Imaging;
using System.Windows.Threading;
using Dorsavo.HotService;

namespace Dorsavo.Controls
{
    /// <summary>
    /// 图片选择控件，使用“图片预览控件”预览和放大缩小图片。
    /// </summary>
    public partial class ImageSelecter : UserControl
    {
        bool _isShowTopBar;
        ImageButtons _imageButtons;
        bool _hasAdvanced;
        bool _isReadOnly;
        /// <summary>
        /// The bytes of the image shown last. Set only by ShowImagePic on success, and cleared by
        /// the remove button.
        /// </summary>
        byte[] _imgBytes;
        
        public ImageSelecter()
        {
            InitializeComponent();
            btnPicSel.Click += btnPicSel_Click;
            btnPicPaste.Click += btnPicPaste_Click;
            this.btnPicCamera.Click += BtnPicCamera_Click;
            this.btnPicRemove.Click += BtnPicRemove_Click;

            // The setters run here so the toolbar, buttons, viewers and menu match the defaults:
            // Select and Paste buttons, an 800 K limit and shrinking to 1024.
            IsShowTopBar = true;
            HasAdvanced = true;
            IsReadOnly = false;
            ImageButtons = ImageButtons.Select | ImageButtons.Paste;
            MaxImageSize = 800;
            ZoomOutPixel = 1024;
        }

        #region Properties etc. ..
        /// <summary>
        /// 是否显示顶部按钮工具条
        /// </summary>
        public virtual bool IsShowTopBar
        {
            get { return _isShowTopBar; }
            set
            {
                _isShowTopBar = value;
                if (value)
                {
                    bdrTopBar.Visibility = Visibility.Visible;
                }
                else
                {
                    bdrTopBar.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// 顶部显示哪些图片操作按钮
        /// </summary>
        public ImageButtons ImageButtons
        {
            get { return _imageButtons; }
            set
            {
                _imageButtons = value;
                // Each flag sets one button's visibility by itself; for example, Select | Paste
                // shows those two and hides Camera, Remove and Download.
                if (value.HasFlag(ImageButtons.Select))
                {
                    btnPicSel.Visibility = Visibility.Visible;
                }
                else
                {
                    btnPicSel.Visibility = Visibility.Collapsed;
                }

                if (value.HasFlag(ImageButtons.Paste))
                {
                    btnPicPaste.Visibility = Visibility.Visible;
                }
                else
                {
                    btnPicPaste.Visibility = Visibility.Collapsed;
                }

                if (value.HasFlag(ImageButtons.Camera))
                {
                    btnPicCamera.Visibility = Visibility.Visible;
                    // 窗口关闭后隐藏摄像头窗口
                    Window win = WpfCtrlUtils.GetParentWindow(this);
                    if (win != null)
                        win.Closed += Win_Closed;
                }
                else
                {
                    btnPicCamera.Visibility = Visibility.Collapsed;
                }

                btnPicRemove.Visibility = value.HasFlag(ImageButtons.Remove) ? Visibility.Visible : Visibility.Collapsed;
                btnPicDownload.Visibility = value.HasFlag(ImageButtons.BtnDownload) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private void Win_Closed(object sender, EventArgs e)
        {
            CameraWindow.HideWindow();
        }

        /// <summary>
        /// 是否使用下载加载方式的图片控件，否则为完全加载方式
        /// </summary>
        public virtual bool HasAdvanced
        {
            get { return _hasAdvanced; }
            set
            {
                _hasAdvanced = value;
                // Only one of the two viewers is visible, and ShowImagePic reads _hasAdvanced to
                // decide which one gets the image.
                if (value)
                {
                    imgViewer.Visibility = Visibility.Visible;
                    imgViewer2.Visibility = Visibility.Collapsed;
                }
                else
                {
                    imgViewer.Visibility = Visibility.Collapsed;
                    imgViewer2.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// 是否是只读图像，不可修改内容
        /// </summary>
        public virtual bool IsReadOnly
        {
            get { return _isReadOnly; }
            set
            {
                _isReadOnly = value;
                btnPicSel.IsEnabled = !value;
                btnPicPaste.IsEnabled = !value;
                btnPicCamera.IsEnabled = !value;
                btnPicRemove.IsEnabled = !value;

                // Read-only removes the cmImage menu, and imgViewer2 gets the same menu object or
                // null as imgViewer.
                if (value)
                    imgViewer.ContextMenu = null;
                else
                    imgViewer.ContextMenu = LayoutRoot.Resources["cmImage"] as ContextMenu;
                imgViewer2.ContextMenu = imgViewer.ContextMenu;
            }
        }
        /// <summary>
        /// 设置最大的图片尺寸，单位K，如果图像大于此值，则弹出对话框提示压缩
        /// </summary>
        public int MaxImageSize { get; set; }
        /// <summary>
        /// 图片自动压缩大小，0为不压缩。
        /// </summary>
        public int ZoomOutPixel { get; set; }
        /// <summary>
        /// 选择了图片后触发此事件，参数为true某个参数为文件名，否则为下载图片
        /// </summary>
        public event Action<bool, string, byte[]> OnImageSelected;
        /// <summary>
        /// OnImageSelected receives true and a file name for an image the user picked, false and an
        /// empty name for a download, and false with null bytes after a removal.
        /// </summary>
        protected void RaiseOnImageSelected(bool isSelected, string fileName, byte[] imgBytes)
        {
            if (OnImageSelected != null)
                OnImageSelected(isSelected, fileName, imgBytes);
        }
        #endregion

        #region Functions ..
        /// <summary>
        /// 初始显示的状态
        /// </summary>
        public void InitShow()
        {
            // Leaves _imgBytes unchanged; BtnPicRemove_Click clears it after calling this.
            imgViewer.Visibility = Visibility.Collapsed;
            imgViewer2.Visibility = Visibility.Collapsed;
            lblNoPicPrompt.Text = "(无图片)";
            lblNoPicPrompt.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// 获取图片并显示。图像须已经上传。格式：0000-00-00/124553XAS256DFASD256432.jpg（必须包含日期目录）
        /// </summary>
        /// <param name="fullPath"></param>
        public void DownloadImage(string fullPath)
        {
            // An empty MD5 is passed on for the service to compare.
            DownloadImage(fullPath, "");
        }
        /// <summary>
        /// 获取图片并显示。图像须已经上传。fullPath格式：0000-00-00/124553XAS256DFASD256432.jpg（必须包含日期目录）。serverMD5为如果已经缓存使用的图片MD5，如果相等则使用缓存图片。可以为null
        /// </summary>
        /// <param name="fullPath"></param>
        /// <param name="serverMD5"></param>
        public void DownloadImage(string fullPath, string serverMD5)
        {
            // Everything is hidden first, so only the outcome of this call becomes visible.
            lblNoPicPrompt.Visibility = Visibility.Collapsed;
            imgViewer.Visibility = Visibility.Collapsed;
            imgViewer2.Visibility = Visibility.Collapsed;
            if (string.IsNullOrWhiteSpace(fullPath))
            {
                lblNoPicPrompt.Text = "图片还未上传！";
                lblNoPicPrompt.Visibility = Visibility.Visible;
                return;
            }
            try
            {
                // Runs on the caller's thread. Any failure in the service call or the file read is
                // caught below and shown in the prompt.
                string fn = FileFtpService.LoadImageFilePath(fullPath, false, serverMD5);
                var bts = File.ReadAllBytes(fn);
                ShowImagePic(bts);
                // False and an empty name let the owner tell a download apart from a user pick.
                RaiseOnImageSelected(false, string.Empty, bts);
            }
            catch (Exception ex)
            {
                lblNoPicPrompt.Text = "下载图片错误：" + ex.Message;
                lblNoPicPrompt.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// 显示图片到界面
        /// </summary>
        /// <param name="imgBytes"></param>
        public void ShowImagePic(byte[] imgBytes)
        {
            lblNoPicPrompt.Visibility = Visibility.Collapsed;
            imgViewer.Visibility = Visibility.Collapsed;
            imgViewer2.Visibility = Visibility.Collapsed;
            // Null means the image was never uploaded; a zero-length array means it is broken or
            // gone.
            if (imgBytes == null || imgBytes.Length == 0)
            {
                if (imgBytes == null)
                {
                    lblNoPicPrompt.Text = "图片还未上传！";
                }
                else
                {
                    lblNoPicPrompt.Text = "图片错误或已不存在！";
                }
                lblNoPicPrompt.Visibility = Visibility.Visible;
                return;
            }
            BitmapImage img;
            img = Dorsavo.Utils.ImageUtils.CreateBitmapImage(imgBytes);
            // A zero pixel dimension means the bytes did not give a usable image. _imgBytes keeps
            // its old value, and LoadImage's reference check depends on that.
            if (img.PixelHeight == 0 || img.PixelWidth == 0)
            {
                lblNoPicPrompt.Text = "该图片存在问题，需重新上传！\r\n可能格式不对(不能只改后缀为png/jpg)";
                lblNoPicPrompt.Visibility = Visibility.Visible;
                return;
            }
            if (_hasAdvanced)
            {
                imgViewer.SetImageSource(img);
                imgViewer.Visibility = Visibility.Visible;
            }
            else
            {
                imgViewer2.Source = img;
                imgViewer2.Visibility = Visibility.Visible;
            }
            // Stored last, after the viewer has the image, so a reference match with this field
            // means the display succeeded.
            _imgBytes = imgBytes;
        }
        /// <summary>
        /// 上传图片内容到服务器
        /// </summary>
        /// <param name="fullPath"></param>
        /// <param name="imgContent"></param>
        public static void UploadImage(string fullPath, byte[] imgContent)
        {
            // The stream is disposed in finally. Upload errors are shown in a dialog and not
            // rethrown.
            MemoryStream mem = new MemoryStream(imgContent);
            try
            {
                FileFtpService.UploadToServer(fullPath, mem);
            }
            catch (Exception ex)
            {
                WpfCtrlUtils.ShowError(null, "上传图片错误：" + ex.Message);
            }
            finally
            {
                mem.Dispose();
            }
        }
        #endregion

        #region 客户端函数
        private void btnPicSel_Click(object sender, RoutedEventArgs e)
        {
            // An empty result means the dialog was cancelled.
            string fn = FileUtils.SelectFilePath("选择图片", "图片文件(*.jpg;*.png)|*.jpg;*.jpeg;*.png");
            if (string.IsNullOrEmpty(fn))
                return;
            var bs = File.ReadAllBytes(fn);
            LoadImage(bs, fn);
        }

        private void btnPicPaste_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Gives the user a message when the clipboard has no image, instead of a null
                // result.
                if (!Clipboard.ContainsImage())
                {
                    WpfCtrlUtils.ShowError(null, "剪贴板没有包含图像！");
                    return;
                }
                BitmapSource bitImg = Clipboard.GetImage();
                if (bitImg == null)
                    return;
                var bytes = ImageUtils.BitmapSourceToBytes(bitImg);
                // 粘贴图片到内存，随意生成名字
                using (MemoryStream ms = new MemoryStream(bytes))
                {
                    // A non-JPEG paste (for example PNG) is re-encoded as JPEG so the bytes match
                    // the .jpg name below. The rewind is needed because the check read from the
                    // stream.
                    if (!ImageUtils.IsJpegFile(ms))
                    {
                        // 可能是 png 格式，转化为jpg
                        ms.Position = 0;
                        bytes = ImageUtils.ConvertPicFormat(ms, System.Drawing.Imaging.ImageFormat.Jpeg).ToArray();
                    }
                }

                // A random 32-character name with a .jpg extension stands in for a file name,
                // since a paste has none.
                var fn = StringUtils.GetRandomString(32) + ".jpg";
                LoadImage(bytes, fn);
            }
            catch (Exception ex)
            {
                WpfCtrlUtils.ShowError(null, ex.Message);
            }
        }

        private void BtnPicCamera_Click(object sender, RoutedEventArgs e)
        {
            // The camera window calls CaptureCallback with each captured image.
            CameraWindow.ShowWindow(CaptureCallback);
        }
        /// <summary>
        /// Clears the shown picture and withdraws a picture picked earlier, so the owner has no
        /// new picture to keep.
        /// </summary>
        private void BtnPicRemove_Click(object sender, RoutedEventArgs e)
        {
            InitShow();
            _imgBytes = null;
            RaiseOnImageSelected(false, string.Empty, null);
        }
        /// <summary>
        /// Camera bytes get a random .jpg name the same way as pasted images; flag is not read.
        /// </summary>
        private void CaptureCallback(int flag, byte[] imgBytes)
        {
            string fn = StringUtils.GetRandomString(32) + ".jpg";
            LoadImage(imgBytes, fn);
        }

        private void LoadImage(byte[] imgBytes, string filePath)
        {
            // Example: with MaxImageSize 800, a 900 K image has 921600 bytes, which is more than
            // 819200. With ZoomOutPixel 1024 the user is asked to shrink it and No cancels; with 0
            // it is rejected with a warning.
            if (this.MaxImageSize > 0 && imgBytes.Length > (this.MaxImageSize * 1024))
            {
                if (this.ZoomOutPixel > 0)
                {
                    if (WpfCtrlUtils.ShowQuestion(this, string.Format("图片文件大小超过 {0} K，需要自动缩小吗？", this.MaxImageSize))
                        == MessageBoxResult.No)
                        return;
                }
                else
                {
                    WpfCtrlUtils.ShowWarning(this, string.Format("图片文件大小超过 {0} K，请重新选择！", this.MaxImageSize));
                    return;
                }
            }
            // 显示
            lblNoPicPrompt.Visibility = Visibility.Visible;
            imgViewer.Visibility = Visibility.Collapsed;
            imgViewer2.Visibility = Visibility.Collapsed;
            // The current prompt is saved so it can be restored once loading ends.
            var oldPrompt = lblNoPicPrompt.Text;
            lblNoPicPrompt.Text = "正在加载图片...";
            this.Cursor = Cursors.Wait;

            // A 10 ms one-shot timer puts the decoding off to a later dispatcher pass, so the
            // loading prompt and wait cursor are drawn before the UI thread is busy.
            var timer = new System.Windows.Threading.DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(10);
            timer.Tick += (ss, ee) =>
                {
                    timer.Stop();
                    try
                    {
                        byte[] newImageBytes = null;
                        if (this.ZoomOutPixel > 0)
                        {
                            using (MemoryStream mem = new MemoryStream(imgBytes))
                            {
                                // A null result from AutoImageResolution falls back to the
                                // original bytes below.
                                newImageBytes = ImageUtils.AutoImageResolution(mem, this.ZoomOutPixel);
                            }
                        }
                        if (newImageBytes == null)
                            newImageBytes = imgBytes;
                        ShowImagePic(newImageBytes);
                        // ShowImagePic stores the bytes by reference only on success, so the event
                        // is raised only when this image is actually shown.
                        if (ReferenceEquals(_imgBytes, newImageBytes))
                            RaiseOnImageSelected(true, filePath, newImageBytes);
                    }
                    catch (Exception ex)
                    {
                        WpfCtrlUtils.ShowError(null, ex.Message);
                    }
                    finally
                    {
                        // The old prompt comes back only if the loading text is still there; an
                        // error text written by ShowImagePic stays.
                        if (lblNoPicPrompt.Text == "正在加载图片...")
                            lblNoPicPrompt.Text = oldPrompt;
                        this.Cursor = Cursors.Arrow;
                    }
                };
            timer.Start();
        }

        private void imgSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Saving writes the stored bytes unchanged, which may be the shrunk version rather
                // than the original file.
                if (_imgBytes == null || _imgBytes.Length == 0)
                {
                    WpfCtrlUtils.ShowError(null, "没有图像！");
                    return;
                }
                string fn = FileUtils.SaveFilePath("保存图像", "所有图像(*.jpg)|*.jpg;*.jpeg");
                if (string.IsNullOrWhiteSpace(fn))
                    return;
                File.WriteAllBytes(fn, this._imgBytes);
            }
            catch (Exception ex)
            {
                WpfCtrlUtils.ShowError(null, ex.Message);
            }
        }

        private void imgCopy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_imgBytes == null || _imgBytes.Length == 0)
                {
                    WpfCtrlUtils.ShowError(null, "没有图像！");
                    return;
                }
                // The stored bytes are decoded again into a new bitmap for the clipboard.
                Clipboard.SetImage(ImageUtils.CreateBitmapImage(this._imgBytes));
                WpfCtrlUtils.ShowInformation(null, "图像复制到剪贴板。");
            }
            catch (Exception ex)
            {
                WpfCtrlUtils.ShowError(null, ex.Message);
            }
        }
        #endregion
    }
}
