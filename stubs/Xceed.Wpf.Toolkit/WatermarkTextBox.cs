// Stand-in for the Extended WPF Toolkit's WatermarkTextBox, with only the members Dorsavo uses: a
// TextBox that shows its Watermark while it is empty and has no keyboard focus.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit
{
    public class WatermarkTextBox : TextBox
    {
        /// <summary>
        /// Only Watermark is declared here, while the toolkit's control also has WatermarkTemplate,
        /// KeepWatermarkOnGotFocus and SelectAllOnGotFocus. So in this stub the watermark always
        /// hides on keyboard focus, and its content shows through a plain ContentPresenter.
        /// </summary>
        public static readonly DependencyProperty WatermarkProperty = DependencyProperty.Register("Watermark", typeof(object),
            typeof(WatermarkTextBox), new PropertyMetadata(null));

        private static ControlTemplate _template;

        private ContentPresenter _watermark;

        static WatermarkTextBox()
        {
            // No theme style: the plain template below and these defaults give the look.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(WatermarkTextBox), new FrameworkPropertyMetadata(typeof(WatermarkTextBox)));
            BackgroundProperty.OverrideMetadata(typeof(WatermarkTextBox), new FrameworkPropertyMetadata(Brushes.White));
            BorderBrushProperty.OverrideMetadata(typeof(WatermarkTextBox), new FrameworkPropertyMetadata(Brushes.Gray));
            BorderThicknessProperty.OverrideMetadata(typeof(WatermarkTextBox), new FrameworkPropertyMetadata(new Thickness(1)));
            PaddingProperty.OverrideMetadata(typeof(WatermarkTextBox), new FrameworkPropertyMetadata(new Thickness(2, 1, 2, 1)));
        }

        public WatermarkTextBox()
        {
            if (_template == null)
            {
                _template = TemplateHelper.Parse("TargetType=\"TextBox\"",
                    "<Border Background=\"{TemplateBinding Background}\" BorderBrush=\"{TemplateBinding BorderBrush}\" BorderThickness=\"{TemplateBinding BorderThickness}\">" +
                    "<Grid Margin=\"{TemplateBinding Padding}\">" +
                    "<ContentPresenter x:Name=\"PART_Watermark\" Margin=\"2,0\" VerticalAlignment=\"Top\" IsHitTestVisible=\"False\" TextElement.Foreground=\"Gray\"/>" +
                    "<ScrollViewer x:Name=\"PART_ContentHost\" Focusable=\"False\"/>" +
                    "</Grid>" +
                    "</Border>");
            }
            SetCurrentValue(TemplateProperty, _template);
        }

        public object Watermark
        {
            get { return GetValue(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _watermark = GetTemplateChild("PART_Watermark") as ContentPresenter;
            if (_watermark != null)
            {
                _watermark.SetBinding(ContentPresenter.ContentProperty, new Binding("Watermark") { Source = this });
            }
            UpdateWatermark();
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            UpdateWatermark();
        }

        protected override void OnIsKeyboardFocusedChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsKeyboardFocusedChanged(e);
            UpdateWatermark();
        }

        private void UpdateWatermark()
        {
            if (_watermark != null)
            {
                bool show = string.IsNullOrEmpty(Text) && !IsKeyboardFocused;
                _watermark.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }
}
