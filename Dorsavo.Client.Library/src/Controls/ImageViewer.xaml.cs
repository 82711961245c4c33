/*
 * User control that shows one bitmap and lets the user zoom, fit, restore, rotate and drag it,
 * with an optional full-screen view and first, previous, next and last buttons. Zoom state lives
 * in imgView.Width and Height: the zoom buttons, the wheel and the fit loop scale both in 10%
 * steps, restore resets them to the pixel size, and ShowRatioText derives the percentage from
 * Width alone. Rotation and panning live in the rtAngleRotate and ttMovePosition transforms.
 * Loading goes through SetImageSource, which resets rotation and size and queues a one-time fit;
 * the save methods copy the bitmap's original StreamSource bytes, so rotation and zoom are never
 * saved.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO;
using System.Windows.Threading;
using System.Windows.Media.Imaging;
using Dorsavo.Common;
using System.ComponentModel;
using Dorsavo.AppService;
using Dorsavo.Query;
using Dorsavo.Business;

namespace Dorsavo.Controls
{
    public partial class ImageViewer : UserControl
    {
        #region Constructor

        /// <summary>
        /// 是否允许单击查看图片时，自动最大化窗口
        /// </summary>
        public bool IsAllowMax { get; set; } = true;

        /// <summary>
        /// Backing field for IsToolBarVisible; the setter shows or collapses bdrToolBar on every
        /// assignment, even when the value is unchanged.
        /// </summary>
        bool _isToolBarVisible = true;

        public ImageViewer()
        {
            InitializeComponent();

            // The navigation panel stays hidden until SetImgNavCallback supplies a handler.
            pnlNav.Visibility = Visibility.Collapsed;

            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // Double-click opening of the full-screen view is wired only at run time, not in
                // the designer.
                imgView.MouseDown += new MouseButtonEventHandler(ImgView_MouseDown);
            }
        }

        /// <summary>
        /// 是否显示工具栏
        /// </summary>
        public bool IsToolBarVisible
        {
            get { return _isToolBarVisible; }
            set
            {
                _isToolBarVisible = value;
                if (value)
                {
                    bdrToolBar.Visibility = Visibility.Visible;
                }
                else
                {
                    bdrToolBar.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// 是否有图片
        /// </summary>
        public bool HasImage
        {
            get { return imgView.Source != null; }
        }

        /// <summary>
        /// 设置当前图片切换回调函数
        /// </summary>
        /// <param name="navCallback"></param>
        public void SetImgNavCallback(Action<int> navCallback)
        {
            pnlNav.Visibility = Visibility.Visible;
            _navCallback = navCallback;
        }

        /// <summary>
        /// 设置图片
        /// </summary>
        /// <param name="source"></param>
        public void SetImageSource(BitmapImage source)
        {
            // Rotation is cleared before the new image arrives, so an earlier rotation does not
            // carry over to it.
            rtAngleRotate.CenterX = 0;
            rtAngleRotate.CenterY = 0;
            rtAngleRotate.Angle = 0;

            imgView.Visibility = Visibility.Visible;

            imgView.Source = source;

            // Sizes imgView to the bitmap's pixel dimensions and resets the pan offset before any
            // fitting happens.
            btnRestore_Click(null, null);
            
            // Removing first keeps at most one pending handler if several images are set before
            // layout runs; that handler fits the image on the next size change and then detaches
            // itself.
            imgView.SizeChanged -= new SizeChangedEventHandler(imgView_SizeChanged);
            imgView.SizeChanged += new SizeChangedEventHandler(imgView_SizeChanged);
        }

        void imgView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            imgView.SizeChanged -= new SizeChangedEventHandler(imgView_SizeChanged);
            
            btnFitting_Click(null, null);
        }

        /// <summary>
        /// 从文件装入
        /// </summary>
        /// <param name="filePath"></param>
        public void LoadFromFile(string filePath)
        {
            using (FileStream fileStream = File.OpenRead(filePath))
            {
                BitmapImage source = new BitmapImage();
                MemoryStream memoryStream = new MemoryStream();

                // The file is copied to memory so it can be closed when the using block ends;
                // memoryStream is left open because it stays the bitmap's StreamSource, which
                // SaveToFile and SaveToStream read back.
                fileStream.CopyTo(memoryStream);
                memoryStream.Position = 0;

                source.BeginInit();
                // OnLoad makes the whole image decode during EndInit rather than on first use.
                source.CacheOption = BitmapCacheOption.OnLoad;
                source.StreamSource = memoryStream;
                source.EndInit();

                SetImageSource(source);
            }
        }

        /// <summary>
        /// 从流装入
        /// </summary>
        /// <param name="stream"></param>
        public void LoadFromStream(Stream stream)
        {
            BitmapImage source = new BitmapImage();

            source.BeginInit();
            // The caller's stream itself becomes StreamSource, which the save methods later rewind
            // and copy.
            source.StreamSource = stream;
            source.EndInit();

            SetImageSource(source);
        }

        /// <summary>
        /// 保存为文件
        /// </summary>
        /// <param name="filePath"></param>
        public void SaveToFile(string filePath)
        {
            BitmapImage source = imgView.Source as BitmapImage;

            using (FileStream fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            {
                // The original encoded bytes are written, so rotation and zoom are not part of the
                // output; a non-seekable stream is copied from its current position.
                if (source.StreamSource.CanSeek)
                {
                    source.StreamSource.Position = 0;
                }

                source.StreamSource.CopyTo(fileStream);
            }
        }

        /// <summary>
        /// 保存到流
        /// </summary>
        /// <param name="stream"></param>
        public void SaveToStream(Stream stream)
        {
            BitmapImage source = imgView.Source as BitmapImage;

            // Same copy as SaveToFile; the caller's stream is written to but neither rewound nor
            // closed here.
            if (source.StreamSource.CanSeek)
            {
                source.StreamSource.Position = 0;
            }

            source.StreamSource.CopyTo(stream);
        }

        #endregion

        #region Public Method

        /// <summary>
        /// 全屏显示
        /// </summary>
        /// <returns></returns>
        public bool ShowMaxWindow()
        {
            if (imgView.Source == null)
            {
                return false;
            }

            // Content is null only while LayoutRoot sits in the full-screen window, so a call made
            // then, such as a double-click inside that window, closes it and returns false.
            if (Content == null)
            {
                // 当前已经处于最大化状态，关闭之
                _maxWin.Close();
                return false;
            }

            _maxWin = new Window();

            // The current size is saved so the Closed handler can put the normal view back at the
            // same zoom.
            _imgWidth = imgView.Width;
            _imgHeight = imgView.Height;
            // LayoutRoot is detached from this control before it becomes the window's content,
            // since a WPF element can have only one logical parent.
            Content = null;

            _maxWin.Title = "最大化查看图片";
            _maxWin.Content = LayoutRoot;
            _maxWin.WindowState = WindowState.Maximized;
            _maxWin.WindowStyle = WindowStyle.None;
            _maxWin.ShowInTaskbar = false;

            _maxWin.Loaded += (ss, ee) =>
            {
                btnRestore_Click(null, null);

                // Fitting waits 100 ms after Loaded, giving layout time to measure svViewer;
                // btnFitting_Click does nothing while its ActualWidth or ActualHeight is 0.
                DispatcherTimer timer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(100) };

                timer.Tick += (s2, e2) =>
                {
                    timer.Stop();
                    btnFitting_Click(null, null);
                };

                timer.Start();
            };

            _maxWin.Closed += (ss, ee) =>
            {
                _maxWin.Content = null;
                Content = LayoutRoot;

                imgView.Width = _imgWidth;
                imgView.Height = _imgHeight;
                ShowRatioText();
            };

            // ShowDialog blocks until the window closes, so true is returned only after the Closed
            // handler has restored the normal view.
            _maxWin.ShowDialog();

            return true;
        }

        #endregion

        #region Private Method

        void ImgView_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a double-click opens the view, and only while IsAllowMax is true.
            if (!IsAllowMax || e.ClickCount != 2)
            {
                return;
            }

            ShowMaxWindow();
        }

        /// <summary>
        /// 显示当前缩放比率文本
        /// </summary>
        void ShowRatioText()
        {
            if (imgView.Source != null)
            {
                // Uses width alone; for example, an image 800 pixels wide shown at 660 gives 82.5,
                // rounded up to 83%.
                double ratio = Math.Ceiling(imgView.Width / ((imgView.Source as BitmapImage).PixelWidth) * 100);

                lblRatio.Text = string.Format("缩放比例: {0}%", ratio);
            }
            else
            {
                lblRatio.Text = "缩放比例: 100%";
            }
        }

        private void btnMax_Click(object sender, RoutedEventArgs e)
        {
            if (imgView.Source == null)
            {
                return;
            }

            // Both sides scale by the same factor, keeping the aspect ratio; there is no upper
            // limit.
            imgView.Width = imgView.Width * 1.1;
            imgView.Height = imgView.Height * 1.1;

            ShowRatioText();
        }

        private void btnMin_Click(object sender, RoutedEventArgs e)
        {
            if (imgView.Source == null)
            {
                return;
            }

            // Shrinking stops once either side is under 24, which also ends the fit loop for very
            // small viewers.
            if (imgView.Width < 24 || imgView.Height < 24)
            {
                return;
            }

            imgView.Width = imgView.Width * 0.9;
            imgView.Height = imgView.Height * 0.9;

            ShowRatioText();
        }

        /// <summary>
        /// Set while btnFitting_Click runs, guarding it against re-entry while its loop is resizing
        /// the image.
        /// </summary>
        bool _isImgOperating;
        Window _maxWin;
        double _imgWidth;       // 原宽度
        double _imgHeight;      // 原高度
        Action<int> _navCallback;       // 导航单击回调函数

        private void btnFitting_Click(object sender, RoutedEventArgs e)
        {
            if (_isImgOperating)
            {
                return;
            }

            if (imgView.Source == null)
            {
                return;
            }

            _isImgOperating = true;

            try
            {
                // Before layout the viewer has no size, and comparing against 0 would shrink the
                // image down to the 24-pixel floor; this early return still runs the finally
                // block.
                if (svViewer.ActualWidth == 0 || svViewer.ActualHeight == 0)
                {
                    return;
                }

                ttMovePosition.X = 0;
                ttMovePosition.Y = 0;

                // 使当前图片最大边不超过查看器可视范围
                if (imgView.Width > svViewer.ActualWidth || imgView.Height > svViewer.ActualHeight)
                {
                    // Shrinks in 10% steps until both sides fit or either side reaches the
                    // 24-pixel floor.
                    while ((imgView.Width > svViewer.ActualWidth || imgView.Height > svViewer.ActualHeight) && imgView.Width >= 24 && imgView.Height >= 24)
                    {
                        this.btnMin_Click(null, null);
                    }
                }
                else if (imgView.Width < svViewer.ActualWidth && imgView.Height < svViewer.ActualHeight)
                {
                    // Grows while both sides are smaller, so the last step can overshoot: with a
                    // 1000 by 800 viewer and a 600 by 400 image, widths go 660, 726, 798.6, 878.5,
                    // 966.3, 1062.9 and stop there.
                    while (imgView.Width < svViewer.ActualWidth && imgView.Height < svViewer.ActualHeight)
                    {
                        this.btnMax_Click(null, null);
                    }
                }
            }
            finally
            {
                _isImgOperating = false;
            }
        }

        private void btnRestore_Click(object sender, RoutedEventArgs e)
        {
            if (imgView.Source == null)
            {
                return;
            }

            ttMovePosition.X = 0;
            ttMovePosition.Y = 0;

            BitmapImage source = imgView.Source as BitmapImage;

            // Pixel dimensions are used, not the DPI-scaled size, so 100% in ShowRatioText means
            // one image pixel per device-independent unit.
            imgView.Width = source.PixelWidth;
            imgView.Height = source.PixelHeight;

            ShowRatioText();
        }

        private void btnLeftAngle_Click(object sender, RoutedEventArgs e)
        {
            if (imgView.Source == null)
            {
                return;
            }

            // The pivot is the centre of the current display size, so the image turns in place at
            // its present zoom.
            rtAngleRotate.CenterX = imgView.Width / 2;
            rtAngleRotate.CenterY = imgView.Height / 2;

            // Angles step through -90, -180 and -270, then back to 0; together with the right
            // rotation, the angle stays a multiple of 90 between -270 and 270.
            if (rtAngleRotate.Angle > -270)
            {
                rtAngleRotate.Angle -= 90;
            }
            else
            {
                rtAngleRotate.Angle = 0;
            }
        }

        private void btnRightAngle_Click(object sender, RoutedEventArgs e)
        {
            if (imgView.Source == null)
            {
                return;
            }

            rtAngleRotate.CenterX = imgView.Width / 2;
            rtAngleRotate.CenterY = imgView.Height / 2;

            // Mirrors the left rotation: 90, 180, 270, then back to 0.
            if (rtAngleRotate.Angle < 270)
            {
                rtAngleRotate.Angle += 90;
            }
            else
            {
                rtAngleRotate.Angle = 0;
            }
        }

        private void imgView_ImageOpened(object sender, RoutedEventArgs e)
        {
            btnFitting_Click(null, null);
        }

        private void imgView_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // A zero delta changes nothing.
            if (e.Delta < 0)
            {
                this.btnMin_Click(null, null);
            }
            else if (e.Delta > 0)
            {
                this.btnMax_Click(null, null);
            }
        }

        #region 手型拖曳滚动效果

        bool _isMouseDown;
        Point _beginPoint;

        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (imgView.Source != null)
            {
                // Dragging starts only when the image overflows the viewer on either side;
                // positions are taken relative to the window root rather than the moving image.
                if (imgView.Width > svViewer.ActualWidth || imgView.Height > svViewer.ActualHeight)
                {
                    _isMouseDown = true;

                    _beginPoint = e.GetPosition(null);
                    imgView.Cursor = Cursors.Hand;
                    imgView.CaptureMouse();
                }
            }
        }

        private void imgView_MouseMove(object sender, MouseEventArgs e)
        {
            if (imgView.Source != null && _isMouseDown)
            {
                Point movePoint = e.GetPosition(null);

                // Pointer deltas are remapped by the current angle: at 90 or -270 degrees a move
                // of (+10, 0) changes the translation by (0, -10), at 180 both signs flip, and at
                // 0 the delta is applied unchanged.
                if (Math.Abs(rtAngleRotate.Angle) == 90 || Math.Abs(rtAngleRotate.Angle) == 270)
                {
                    if (rtAngleRotate.Angle == 90 || rtAngleRotate.Angle == -270)
                    {
                        ttMovePosition.X += (movePoint.Y - _beginPoint.Y);
                        ttMovePosition.Y -= (movePoint.X - _beginPoint.X);
                    }
                    else
                    {
                        ttMovePosition.X -= (movePoint.Y - _beginPoint.Y);
                        ttMovePosition.Y += (movePoint.X - _beginPoint.X);
                    }
                }
                else if (Math.Abs(rtAngleRotate.Angle) == 180)
                {
                    ttMovePosition.X -= (movePoint.X - _beginPoint.X);
                    ttMovePosition.Y -= (movePoint.Y - _beginPoint.Y);
                }
                else
                {
                    ttMovePosition.X += (movePoint.X - _beginPoint.X);
                    ttMovePosition.Y += (movePoint.Y - _beginPoint.Y);
                }

                // Storing the new point makes each move apply only the distance since the previous
                // event.
                _beginPoint = movePoint;
            }
        }

        private void imgView_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (imgView.Source != null && _isMouseDown)
            {
                imgView.ReleaseMouseCapture();
                imgView.Cursor = Cursors.Arrow;
                _isMouseDown = false;
            }
        }

        private void imgView_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the image ends the drag; the null arguments are harmless because the handler
            // never reads them.
            imgView_MouseLeftButtonUp(null, null);
        }

        #endregion

        #region 导航按钮事件

        private void btnFirst_Click(object sender, RoutedEventArgs e)
        {
            if (_navCallback != null)
            {
                // Each navigation button passes its own code to the callback: first 1, previous 2,
                // next 3, last 4.
                _navCallback(1);
            }
        }

        private void btnPrev_Click(object sender, RoutedEventArgs e)
        {
            if (_navCallback != null)
            {
                _navCallback(2);
            }
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            if (_navCallback != null)
            {
                _navCallback(3);
            }
        }

        private void btnLast_Click(object sender, RoutedEventArgs e)
        {
            if (_navCallback != null)
            {
                _navCallback(4);
            }
        }

        #endregion
    }

    #endregion
}
