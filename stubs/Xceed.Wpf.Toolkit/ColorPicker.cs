// Stand-in for the Extended WPF Toolkit's ColorPicker, with only the members Dorsavo uses: a button
// showing SelectedColor that drops down the named colors to pick from.
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit
{
    public class ColorPicker : Control
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register("SelectedColor",
            typeof(Color?), typeof(ColorPicker), new FrameworkPropertyMetadata(null,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((ColorPicker)d).UpdateSwatch()));

        private static ControlTemplate _template;

        private Border _swatch;
        private ToggleButton _dropDownButton;

        static ColorPicker()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorPicker), new FrameworkPropertyMetadata(typeof(ColorPicker)));
            IsTabStopProperty.OverrideMetadata(typeof(ColorPicker), new FrameworkPropertyMetadata(false));
        }

        public ColorPicker()
        {
            if (_template == null)
            {
                _template = TemplateHelper.Parse("",
                    "<Grid>" +
                    "<ToggleButton x:Name=\"PART_DropDownButton\" HorizontalContentAlignment=\"Stretch\" Padding=\"3\">" +
                    "<DockPanel>" +
                    "<Path DockPanel.Dock=\"Right\" Margin=\"4,0,0,0\" VerticalAlignment=\"Center\" Data=\"M0,0 L3,3 L6,0 Z\" Fill=\"Black\"/>" +
                    "<Border x:Name=\"PART_Swatch\" MinHeight=\"12\" BorderBrush=\"Gray\" BorderThickness=\"1\"/>" +
                    "</DockPanel>" +
                    "</ToggleButton>" +
                    "<Popup x:Name=\"PART_Popup\" StaysOpen=\"False\" Placement=\"Bottom\" PlacementTarget=\"{Binding ElementName=PART_DropDownButton}\"" +
                    " IsOpen=\"{Binding IsChecked, ElementName=PART_DropDownButton, Mode=TwoWay}\">" +
                    "<Border Background=\"White\" BorderBrush=\"Gray\" BorderThickness=\"1\" Padding=\"2\">" +
                    "<WrapPanel x:Name=\"PART_Colors\" Width=\"252\"/>" +
                    "</Border>" +
                    "</Popup>" +
                    "</Grid>");
            }
            SetCurrentValue(TemplateProperty, _template);
        }

        public Color? SelectedColor
        {
            get { return (Color?)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _swatch = GetTemplateChild("PART_Swatch") as Border;
            _dropDownButton = GetTemplateChild("PART_DropDownButton") as ToggleButton;
            TemplateHelper.BlockToggleWhileOpen(GetTemplateChild("PART_Popup") as Popup, _dropDownButton);
            // The drop-down here lists every public static Color property of the framework's
            // Colors class; the toolkit's ColorPicker instead offers its own available, standard
            // and recent color palettes and an advanced mode with a color canvas.
            WrapPanel colors = GetTemplateChild("PART_Colors") as WrapPanel;
            if (colors != null)
            {
                // One button for each named color of the framework.
                foreach (PropertyInfo property in typeof(Colors).GetProperties(BindingFlags.Public | BindingFlags.Static)
                    .Where(p => p.PropertyType == typeof(Color)))
                {
                    Color color = (Color)property.GetValue(null, null);
                    Button button = new Button
                    {
                        Width = 18,
                        Height = 18,
                        Margin = new Thickness(1),
                        Padding = new Thickness(0),
                        ToolTip = property.Name,
                        Content = new Border { Background = new SolidColorBrush(color) },
                        HorizontalContentAlignment = HorizontalAlignment.Stretch,
                        VerticalContentAlignment = VerticalAlignment.Stretch
                    };
                    button.Click += (s, e) => PickColor(color);
                    colors.Children.Add(button);
                }
            }
            UpdateSwatch();
        }

        private void PickColor(Color color)
        {
            SetCurrentValue(SelectedColorProperty, color);
            if (_dropDownButton != null)
            {
                _dropDownButton.IsChecked = false;
            }
        }

        private void UpdateSwatch()
        {
            if (_swatch != null)
            {
                _swatch.Background = SelectedColor.HasValue ? new SolidColorBrush(SelectedColor.Value) : null;
            }
        }
    }
}
