// Stand-in for the Extended WPF Toolkit's BusyIndicator, with only the members Dorsavo uses: while
// IsBusy, the content is disabled and covered by an overlay showing BusyContent.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Setting IsBusy shows or hides the overlay at once and disables or enables the content, with
    /// no progress bar and no delay, where the toolkit's indicator shows an animated progress bar
    /// after its DisplayAfter delay; the template is parsed once and shared by every instance.
    /// </summary>
    public class BusyIndicator : ContentControl
    {
        public static readonly DependencyProperty IsBusyProperty = DependencyProperty.Register("IsBusy", typeof(bool),
            typeof(BusyIndicator), new PropertyMetadata(false, (d, e) => ((BusyIndicator)d).UpdateBusyState()));

        public static readonly DependencyProperty BusyContentProperty = DependencyProperty.Register("BusyContent",
            typeof(object), typeof(BusyIndicator), new PropertyMetadata(null));

        private static ControlTemplate _template;

        private ContentPresenter _content;
        private FrameworkElement _overlay;

        static BusyIndicator()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BusyIndicator), new FrameworkPropertyMetadata(typeof(BusyIndicator)));
            IsTabStopProperty.OverrideMetadata(typeof(BusyIndicator), new FrameworkPropertyMetadata(false));
        }

        public BusyIndicator()
        {
            if (_template == null)
            {
                _template = TemplateHelper.Parse("TargetType=\"ContentControl\"",
                    "<Grid>" +
                    "<ContentPresenter x:Name=\"PART_Content\" Content=\"{TemplateBinding Content}\" ContentTemplate=\"{TemplateBinding ContentTemplate}\"/>" +
                    "<Grid x:Name=\"PART_Overlay\" Background=\"#80FFFFFF\" Visibility=\"Collapsed\">" +
                    "<Border HorizontalAlignment=\"Center\" VerticalAlignment=\"Center\" Padding=\"16,10\" Background=\"White\" BorderBrush=\"Gray\" BorderThickness=\"1\">" +
                    "<ContentPresenter x:Name=\"PART_BusyContent\"/>" +
                    "</Border>" +
                    "</Grid>" +
                    "</Grid>");
            }
            SetCurrentValue(TemplateProperty, _template);
        }

        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }

        public object BusyContent
        {
            get { return GetValue(BusyContentProperty); }
            set { SetValue(BusyContentProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _content = GetTemplateChild("PART_Content") as ContentPresenter;
            _overlay = GetTemplateChild("PART_Overlay") as FrameworkElement;
            ContentPresenter busyContent = GetTemplateChild("PART_BusyContent") as ContentPresenter;
            if (busyContent != null)
            {
                busyContent.SetBinding(ContentPresenter.ContentProperty, new Binding("BusyContent") { Source = this });
            }
            UpdateBusyState();
        }

        private void UpdateBusyState()
        {
            if (_overlay != null)
            {
                _overlay.Visibility = IsBusy ? Visibility.Visible : Visibility.Collapsed;
            }
            if (_content != null)
            {
                _content.IsEnabled = !IsBusy;
            }
        }
    }
}
