// Stand-in for the Extended WPF Toolkit's DropDownButton, with only the members Dorsavo uses: a
// button that opens its DropDownContent below it (IsOpen) and raises Click.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Xceed.Wpf.Toolkit
{
    public class DropDownButton : ContentControl
    {
        public static readonly DependencyProperty DropDownContentProperty = DependencyProperty.Register("DropDownContent",
            typeof(object), typeof(DropDownButton), new PropertyMetadata(null));

        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register("IsOpen", typeof(bool),
            typeof(DropDownButton), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent("Click", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(DropDownButton));

        private static ControlTemplate _template;

        static DropDownButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DropDownButton), new FrameworkPropertyMetadata(typeof(DropDownButton)));
            IsTabStopProperty.OverrideMetadata(typeof(DropDownButton), new FrameworkPropertyMetadata(false));
        }

        public DropDownButton()
        {
            if (_template == null)
            {
                _template = TemplateHelper.Parse("TargetType=\"ContentControl\"",
                    "<Grid>" +
                    "<ToggleButton x:Name=\"PART_DropDownButton\" Padding=\"6,2\">" +
                    "<DockPanel>" +
                    "<Path DockPanel.Dock=\"Right\" Margin=\"4,0,0,0\" VerticalAlignment=\"Center\" Data=\"M0,0 L3,3 L6,0 Z\" Fill=\"Black\"/>" +
                    "<ContentPresenter Content=\"{TemplateBinding Content}\" ContentTemplate=\"{TemplateBinding ContentTemplate}\" VerticalAlignment=\"Center\"/>" +
                    "</DockPanel>" +
                    "</ToggleButton>" +
                    "<Popup x:Name=\"PART_Popup\" StaysOpen=\"False\" Placement=\"Bottom\" PlacementTarget=\"{Binding ElementName=PART_DropDownButton}\">" +
                    "<Border Background=\"White\" BorderBrush=\"Gray\" BorderThickness=\"1\">" +
                    "<ContentPresenter x:Name=\"PART_ContentPresenter\"/>" +
                    "</Border>" +
                    "</Popup>" +
                    "</Grid>");
            }
            SetCurrentValue(TemplateProperty, _template);
        }

        public object DropDownContent
        {
            get { return GetValue(DropDownContentProperty); }
            set { SetValue(DropDownContentProperty, value); }
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        /// <summary>
        /// Click is a plain routed event here; the toolkit's DropDownButton also implements
        /// ICommandSource with Command, CommandParameter and CommandTarget, which this stub lacks.
        /// </summary>
        public event RoutedEventHandler Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ToggleButton button = GetTemplateChild("PART_DropDownButton") as ToggleButton;
            Popup popup = GetTemplateChild("PART_Popup") as Popup;
            ContentPresenter presenter = GetTemplateChild("PART_ContentPresenter") as ContentPresenter;
            if (button != null)
            {
                button.SetBinding(ToggleButton.IsCheckedProperty, new Binding("IsOpen") { Source = this, Mode = BindingMode.TwoWay });
                // The press first flips IsOpen, then Click is raised.
                button.Click += (s, e) => RaiseEvent(new RoutedEventArgs(ClickEvent, this));
            }
            if (popup != null)
            {
                popup.SetBinding(Popup.IsOpenProperty, new Binding("IsOpen") { Source = this, Mode = BindingMode.TwoWay });
            }
            if (presenter != null)
            {
                presenter.SetBinding(ContentPresenter.ContentProperty, new Binding("DropDownContent") { Source = this });
            }
            TemplateHelper.BlockToggleWhileOpen(popup, button);
        }
    }
}
