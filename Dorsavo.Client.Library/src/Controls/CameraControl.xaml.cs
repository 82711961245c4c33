/*
 * Captures a still JPEG image from a live camera preview and hands the bytes to a callback set by
 * the caller. At construction it fills the camera combo box with the video input names, or with a
 * placeholder item and disabled buttons when there are none. Selecting a name sets the preview's
 * capture source. A capture button click, or a direct call to Capture, renders the preview to a
 * bitmap, encodes it as JPEG in memory and passes the flag with the bytes to CaptureCallback.
 * IsShowOneButton switches between a single confirm button and the add/replace pair.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using System.IO;

using Dorsavo.DataSource;
using Dorsavo.Utils;

using WPFMediaKit.DirectShow.Controls;

namespace Dorsavo.Controls
{
    /// <summary>
    /// 照相控件 拍错图片为：JPEG格式
    /// </summary>
    public partial class CameraControl : UserControl
    {
        private bool _isShowOneButton;

        /// <summary>
        /// 摄像照相控件
        /// </summary>
        public CameraControl()
        {
            InitializeComponent();
            SelfInit();
        }

        private void SelfInit()
        {
            // Device enumeration is skipped in the designer, so the combo box stays empty there.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // The placeholder is a TextValueItem, not a string, so btnCapture_Click returns
                // early even if a button were enabled.
                if (MultimediaUtil.VideoInputNames.Length == 0)
                {
                    cmbCameras.Items.Add(new TextValueItem("<没有拍照设备>"));
                    btnCaptureAdd.IsEnabled = false;
                    btnCaptureEdit.IsEnabled = false;
                }
                else
                {
                    var cameras = MultimediaUtil.VideoInputNames;
                    cmbCameras.ItemsSource = cameras;
                    cmbCameras.SelectionChanged += new SelectionChangedEventHandler(cmbCameras_SelectionChanged);
                }
                // Setting the index after the handler is attached raises SelectionChanged, so the
                // first camera becomes the preview source.
                cmbCameras.SelectedIndex = 0;
            }
        }

        public bool IsShowOneButton
        {
            get
            {
                return _isShowOneButton;
            }
            set
            {
                _isShowOneButton = value;
                if (value)
                {
                    btnCaptureAdd.Visibility = Visibility.Collapsed;
                    btnCaptureEdit.Content = "确定拍照";
                }
                else
                {
                    btnCaptureAdd.Visibility = Visibility.Visible;
                    btnCaptureEdit.Content = "拍照替换";
                }
            }
        }

        /// <summary>
        /// 拍照完成后回调函数，第一个参数是标识按钮，1：新增 2: 修改
        /// </summary>
        public Action<int, byte[]>  CaptureCallback { get; set; }

        void cmbCameras_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The cast assumes every item is a camera name string; the handler is attached only
            // when real names were loaded.
            rectPlayer.VideoCaptureSource = (string)cmbCameras.SelectedItem;
        }

        private void btnCapture_Click(object sender, RoutedEventArgs e)
        {
            if (!(cmbCameras.SelectedItem is string))
                return;

            // The clicked button's Tag is converted to the int flag that is passed unchanged to
            // the callback.
            int captureId = DbValueConvert.ToInt32((sender as Button).Tag);
            Capture(captureId);
        }

        /// <summary>
        /// 直接用代码拍照
        /// </summary>
        /// <param name="flag">拍照标识用于直接回调</param>
        public void Capture(int flag)
        {
            // The bitmap takes the preview's laid-out size, truncated to whole pixels; at 96 DPI
            // one pixel equals one device-independent unit.
            RenderTargetBitmap bmp = new RenderTargetBitmap((int)rectPlayer.ActualWidth, (int)rectPlayer.ActualHeight,
                                                            96, 96, System.Windows.Media.PixelFormats.Default);

            // Re-arranging at a rectangle starting at 0,0 places the element at the bitmap origin,
            // so Render does not draw it offset by its position in the parent.
            rectPlayer.Measure(rectPlayer.RenderSize);
            rectPlayer.Arrange(new Rect(rectPlayer.RenderSize));
            bmp.Render(rectPlayer);

            //转换为拍照图片
            BitmapEncoder encoder = new JpegBitmapEncoder();
            //拷贝缓冲区
            encoder.Frames.Add(BitmapFrame.Create(bmp));
            //写入流
            using (MemoryStream stream = new MemoryStream())
            {
                encoder.Save(stream);
                // No callback means the image is encoded and dropped; ToArray copies the bytes
                // before the stream is disposed.
                CaptureCallback?.Invoke(flag, stream.ToArray());
            }
        }
    }
}
