/*
 * Shows an image that is fetched by server path and MD5 on a background thread. InitLoad stores
 * the path and MD5. It starts the fetch at once if the image element has already loaded; otherwise
 * the element's Loaded event starts it. The worker calls FileFtpService.LoadImageFilePath. The
 * completion handler runs back on the UI thread, drops any result whose path or MD5 no longer
 * match the fields, then decodes the file and keeps its bytes. A double-click passes those bytes
 * to the shared ImageViewer for the large view.
 */
using Dorsavo.HotService;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace Dorsavo.Controls
{
    /// <summary>
    /// 带异步加载功能的图片控件
    /// </summary>
    public partial class AsyncImage : Grid
    {
        /// <summary>
        /// Set by the first Loaded event and never cleared, so a later InitLoad call starts loading
        /// itself instead of waiting for another Loaded event.
        /// </summary>
        bool _isLoaded;
        ImageViewer _imgViewer;
        string _fullPath;
        string _fileMD5;
        /// <summary>
        /// Bytes of the last image that decoded; null until a load succeeds.
        /// </summary>
        byte[] _imageBytes;
        public AsyncImage()
        {
            InitializeComponent();
            imgView.Loaded += ImgView_Loaded;
            imgView.MouseDown += ImgView_MouseDown;
        }
        /// <summary>
        /// 初始化加载
        /// </summary>
        /// <param name="imgViewer">与大图模式共用的ImageViewer</param>
        /// <param name="fullPath">文件全路径</param>
        /// <param name="fileMD5">文件MD5，如果相等则使用缓存的文件而不重新下载</param>
        public void InitLoad(ImageViewer imgViewer, string fullPath, string fileMD5)
        {
            lblPrompt.Text = "图片加载中...";
            lblPrompt.Visibility = Visibility.Visible;
            _imgViewer = imgViewer;
            _fullPath = fullPath;
            // Null is stored as an empty string, so the value sent to the service and the value
            // compared on completion are the same string.
            _fileMD5 = fileMD5 ?? "";
            // Before the first Loaded event only the fields are set, and the Loaded handler picks
            // them up.
            if (_isLoaded)
                ImgView_Loaded(null, null);
        }

        private void ImgView_Loaded(object sender, RoutedEventArgs e)
        {
            _isLoaded = true;
            if (string.IsNullOrWhiteSpace(_fullPath))
            {
                lblPrompt.Visibility = Visibility.Visible;
                lblPrompt.Text = "图片未上传";
                return;
            }
            // Local copies tie this worker and its completion check to the values at start, even
            // if InitLoad changes the fields meanwhile.
            string path = _fullPath;
            string md5 = _fileMD5;
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (oo, ee) =>
            {
                // This runs on a worker thread and uses the path captured when the load started.
                string fileName = FileFtpService.LoadImageFilePath(path, true, md5);//-- 下载图片
                ee.Result = fileName;
            };
            bw.RunWorkerCompleted += (oo, ee) =>
            {
                ((BackgroundWorker)oo).Dispose();
                // Result check: if InitLoad is called with path A and then path B before A
                // finishes, A's completion returns here, so only B's image is shown.
                if (path != _fullPath || md5 != _fileMD5)
                    return;
                if (ee.Error != null)
                    return;
                string fileName = ee.Result as string;
                // A blank result, a missing file and a zero-length file are all shown as an
                // invalid image.
                if (string.IsNullOrWhiteSpace(fileName) || !File.Exists(fileName) || Dorsavo.Utils.FileUtils.GetFileSize(fileName) == 0)
                {
                    lblPrompt.Visibility = Visibility.Visible;
                    lblPrompt.Text = "图片无效";
                    return;
                }
                try
                {
                    // File.ReadAllBytes closes the file before decoding, and the kept bytes are
                    // reused for the large view.
                    _imageBytes = File.ReadAllBytes(fileName);
                    BitmapImage ss = new BitmapImage();
                    ss.BeginInit();
                    ss.StreamSource = new MemoryStream(_imageBytes);
                    ss.EndInit();
                    imgView.Source = ss;
                    lblPrompt.Visibility = Visibility.Collapsed;
                }
                catch (Exception ex)
                {
                    lblPrompt.Visibility = Visibility.Visible;
                    lblPrompt.Text = ex.Message;
                }
            };
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// 显示大图窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImgView_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a double-click with both a shown source and kept bytes opens the large view.
            if (e.ClickCount != 2) return;//-- 鼠标双击
            if (imgView.Source == null) return;
            if (_imageBytes == null) return;// 图像还没加载
            if (_imgViewer == null)
            {
                return;
            }
            // A new MemoryStream is made on each open, so the viewer gets its own stream over the
            // same bytes.
            _imgViewer.LoadFromStream(new MemoryStream(_imageBytes));
            _imgViewer.ShowMaxWindow();
        }
    }
}
