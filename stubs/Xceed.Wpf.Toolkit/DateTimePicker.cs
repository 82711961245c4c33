// Stand-in for the Extended WPF Toolkit's DateTimePicker, with only the members Dorsavo uses: a date
// and time typed in a text box or picked from a calendar in a drop-down, kept within Minimum and Maximum.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Xceed.Wpf.Toolkit.Primitives;
using Calendar = System.Windows.Controls.Calendar;

namespace Xceed.Wpf.Toolkit
{
    public class DateTimePicker : UpDownBase<DateTime?>
    {
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register("IsOpen", typeof(bool),
            typeof(DateTimePicker), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((DateTimePicker)d).OnIsOpenChanged((bool)e.OldValue, (bool)e.NewValue)));

        private static ControlTemplate _template;

        private Calendar _calendar;
        private ToggleButton _dropDownButton;
        private bool _isSyncingCalendar;

        public DateTimePicker()
        {
            if (_template == null)
            {
                _template = TemplateHelper.Parse("",
                    "<Grid>" +
                    "<DockPanel>" +
                    "<ToggleButton x:Name=\"PART_DropDownButton\" DockPanel.Dock=\"Right\" Width=\"18\" Focusable=\"False\"><Path Data=\"M0,0 L4,4 L8,0 Z\" Fill=\"Black\"/></ToggleButton>" +
                    "<Grid>" +
                    "<TextBox x:Name=\"PART_TextBox\" VerticalContentAlignment=\"Center\"/>" +
                    "<ContentPresenter x:Name=\"PART_Watermark\" Margin=\"5,0\" VerticalAlignment=\"Center\" IsHitTestVisible=\"False\" TextElement.Foreground=\"Gray\"/>" +
                    "</Grid>" +
                    "</DockPanel>" +
                    "<Popup x:Name=\"PART_Popup\" StaysOpen=\"False\" Placement=\"Bottom\" PlacementTarget=\"{Binding ElementName=PART_TextBox}\">" +
                    "<Calendar x:Name=\"PART_Calendar\"/>" +
                    "</Popup>" +
                    "</Grid>");
            }
            SetCurrentValue(TemplateProperty, _template);
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            Popup popup = GetTemplateChild("PART_Popup") as Popup;
            _dropDownButton = GetTemplateChild("PART_DropDownButton") as ToggleButton;
            // The drop-down holds only a Calendar, so the time of day can only be typed; the
            // toolkit's DateTimePicker also shows a time picker below the calendar and spinner
            // buttons beside the text.
            _calendar = GetTemplateChild("PART_Calendar") as Calendar;
            if (popup != null)
            {
                popup.SetBinding(Popup.IsOpenProperty, new Binding("IsOpen") { Source = this, Mode = BindingMode.TwoWay });
            }
            if (_dropDownButton != null)
            {
                _dropDownButton.SetBinding(ToggleButton.IsCheckedProperty, new Binding("IsOpen") { Source = this, Mode = BindingMode.TwoWay });
                _dropDownButton.IsEnabled = !IsReadOnly;
            }
            TemplateHelper.BlockToggleWhileOpen(popup, _dropDownButton);
            if (_calendar != null)
            {
                _calendar.SelectedDatesChanged += Calendar_SelectedDatesChanged;
                // The calendar keeps the mouse after a click; let it go so the next click reaches the page.
                _calendar.PreviewMouseUp += (s, e) =>
                {
                    if (Mouse.Captured is CalendarItem)
                    {
                        Mouse.Capture(null);
                    }
                };
            }
        }

        /// <summary>On opening, the calendar shows the date held.</summary>
        protected virtual void OnIsOpenChanged(bool oldValue, bool newValue)
        {
            if (newValue && _calendar != null)
            {
                _isSyncingCalendar = true;
                try
                {
                    _calendar.SelectedDate = Value.HasValue ? Value.Value.Date : (DateTime?)null;
                    _calendar.DisplayDate = Value.HasValue ? Value.Value.Date : DateTime.Today;
                }
                finally
                {
                    _isSyncingCalendar = false;
                }
            }
        }

        /// <summary>A day picked in the calendar keeps the time of day held, and closes the drop-down.</summary>
        private void Calendar_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_isSyncingCalendar || !_calendar.SelectedDate.HasValue)
            {
                return;
            }
            TimeSpan time = Value.HasValue ? Value.Value.TimeOfDay : TimeSpan.Zero;
            SetCurrentValue(ValueProperty, _calendar.SelectedDate.Value.Date + time);
            SetCurrentValue(IsOpenProperty, false);
        }

        internal override void OnIsReadOnlyChanged()
        {
            base.OnIsReadOnlyChanged();
            if (_dropDownButton != null)
            {
                _dropDownButton.IsEnabled = !IsReadOnly;
            }
        }

        internal override bool TryParseText(string text, out DateTime? value)
        {
            value = null;
            if (string.IsNullOrWhiteSpace(text))
            {
                return true;
            }
            DateTime result;
            if (!DateTime.TryParse(text.Trim(), CultureInfo.CurrentCulture, DateTimeStyles.None, out result))
            {
                return false;
            }
            value = result;
            return true;
        }

        internal override string FormatValue(DateTime? value)
        {
            // The text uses the culture's general pattern, short date with long time; the toolkit
            // formats by its Format and FormatString properties, which this stub lacks.
            return value.HasValue ? value.Value.ToString(CultureInfo.CurrentCulture) : string.Empty;
        }
    }
}
