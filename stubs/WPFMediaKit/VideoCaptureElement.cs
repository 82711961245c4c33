// Stand-in for WPFMediaKit's VideoCaptureElement, with only the members Dorsavo uses. It reaches no
// capture device: it keeps the source name it is given and shows a black picture.
using System.Windows;
using System.Windows.Media;

namespace WPFMediaKit.DirectShow.Controls
{
    public class VideoCaptureElement : FrameworkElement
    {
        public static readonly DependencyProperty VideoCaptureSourceProperty = DependencyProperty.Register("VideoCaptureSource",
            typeof(string), typeof(VideoCaptureElement), new PropertyMetadata(null));

        /// <summary>The name of the video input to show, one of MultimediaUtil.VideoInputNames.</summary>
        public string VideoCaptureSource
        {
            get { return (string)GetValue(VideoCaptureSourceProperty); }
            set { SetValue(VideoCaptureSourceProperty, value); }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(Brushes.Black, null, new Rect(RenderSize));
        }
    }
}
