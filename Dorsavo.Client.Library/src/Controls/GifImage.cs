/*
 * An Image that animates multi-frame bitmaps. Setting IsRunning to true takes the decoder from the
 * current Source BitmapFrame, resets to frame 0 and starts a 100 ms DispatcherTimer if there is
 * more than one frame. Each tick moves to the next frame and assigns it to Source, and setting
 * IsRunning to false stops the timer.
 */
using System;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Dorsavo.Controls
{
    /// <summary>
    /// Groups the request, the destination stream, the response stream and the read buffer of one
    /// web load.
    /// </summary>
    internal class WebReadState
    {
        public WebRequest webRequest;
        public MemoryStream memoryStream;
        public Stream readStream;
        public byte[] buffer;
    }

    public class GifImageExceptionRoutedEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Not set by the constructor; it stays null until whoever raises the event assigns it.
        /// </summary>
        public Exception ErrorException;
        public GifImageExceptionRoutedEventArgs(RoutedEvent routedEvent, object obj)
            : base(routedEvent, obj)
        { }
    }

    /// <summary>
    /// 动画GIF图片：IsRunning为真时逐帧播放Source中的各帧
    /// </summary>
    public class TelleraGifImage : Image
    {
        /// <summary>
        /// The callback fires only when the value changes, so setting true while already running
        /// does not restart from frame 0.
        /// </summary>
        public static readonly DependencyProperty IsRunningProperty = DependencyProperty.Register("IsRunning", typeof(bool), typeof(TelleraGifImage),
            new PropertyMetadata(false, (d, e) => ((TelleraGifImage)d).OnIsRunningChanged((bool)e.NewValue)));

        /// <summary>
        /// One fixed delay for every frame, ten frames per second; delays stored in the image are
        /// not read.
        /// </summary>
        private readonly DispatcherTimer _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
        private BitmapDecoder _decoder;
        private int _frameIndex;

        public TelleraGifImage()
        {
            _timer.Tick += Timer_Tick;
        }

        public bool IsRunning
        {
            get { return (bool)GetValue(IsRunningProperty); }
            set { SetValue(IsRunningProperty, value); }
        }

        private void OnIsRunningChanged(bool running)
        {
            if (running)
            {
                var frame = Source as BitmapFrame;
                // Any Source that is not a BitmapFrame leaves _decoder null, and the animation
                // never starts.
                _decoder = frame == null ? null : frame.Decoder;
                _frameIndex = 0;
                if (_decoder != null && _decoder.Frames.Count > 1)
                    _timer.Start();
            }
            else
                _timer.Stop();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // The timer runs only with a non-null decoder; with 4 frames the index goes 1, 2, 3,
            // 0, 1.
            _frameIndex = (_frameIndex + 1) % _decoder.Frames.Count;
            // Each assigned frame comes from the same decoder, so Source stays a BitmapFrame and
            // re-enabling IsRunning finds the decoder again.
            Source = _decoder.Frames[_frameIndex];
        }
    }
}
