/*
 * Extends a WPF ListBox with a data read-only mode and a required-selection check. While the
 * private read-only flag is set, input that could change the selection is marked handled before
 * the base ListBox sees it. The control is not disabled, so its children keep their own enabled
 * state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorsavo.Controls
{
    public class TelleraListBox : ListBox, IDataControlIntf
    {
        /// <summary>
        /// Points the default style key at this type, so a theme style keyed to TelleraListBox is
        /// used instead of the ListBox one.
        /// </summary>
        static TelleraListBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TelleraListBox), new FrameworkPropertyMetadata(typeof(TelleraListBox)));
        }

        private bool _isDataReadOnly = false;

        /// <summary>
        /// Hides the base property, so only references typed as TelleraListBox see read-only as
        /// disabled; WPF and base-typed code read the inherited value.
        /// </summary>
        public new bool IsEnabled
        {
            get
            {
                // With base enabled true and read-only true, the result is false.
                return base.IsEnabled && !_isDataReadOnly;
            }
            set
            {
                base.IsEnabled = value;
            }
        }

        /// <summary>
        /// 获取或设置一个值，该值指示控件是否为只读--【控件只读，不影响子元素的IsEnabled状态】
        /// </summary>
        [System.ComponentModel.Category("TelleraDataControl")]
        [System.ComponentModel.DefaultValue(false)]
        public bool IsDataReadOnly
        {
            get
            {
                return _isDataReadOnly;
            }
            set
            {
                // Only a real change is reported, through OnPropertyChanged keyed on
                // IsEnabledProperty.
                if (value != _isDataReadOnly)
                {
                    var oldValue = _isDataReadOnly;
                    _isDataReadOnly = value;
                    OnPropertyChanged(new DependencyPropertyChangedEventArgs(UIElement.IsEnabledProperty, oldValue, value));
                }
            }
        }

        [System.ComponentModel.Category("TelleraDataControl")]
        [System.ComponentModel.DefaultValue(false)]
        public bool ValidateNeed { get; set; }

        [System.ComponentModel.Category("TelleraDataControl")]
        [System.ComponentModel.DefaultValue(null)]
        public string ValidateMessage { get; set; }

        public bool ValidateData(bool isForce)
        {
            // Forcing overrides ValidateNeed: with ValidateNeed false, isForce true and nothing
            // selected, the result is false.
            if (!this.ValidateNeed && !isForce)
            {
                return true;
            }

            if (this.SelectedItem == null)
            {
                // Focus moves to the list before the warning is shown.
                WpfCtrlUtils.SetControlFocus(this);
                WpfCtrlUtils.ShowWarning(this, this.ValidateMessage, "", MessageBoxButton.OK);
                return false;
            }

            return true;
        }

        protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            // Swallowing keys stops keyboard navigation from changing the selection.
            if (this._isDataReadOnly)
            {
                e.Handled = true;
                return;
            }
            base.OnKeyDown(e);
        }

        protected override void OnPreviewMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            var source = e.OriginalSource as DependencyObject;
            // Only presses inside an item container are stopped here, so presses elsewhere, such
            // as on the scroll bar, go on.
            if (this._isDataReadOnly && source != null && this.ContainerFromElement(source) is ListBoxItem)
            {
                e.Handled = true;
                return;
            }
            base.OnPreviewMouseDown(e);
        }

        protected override void OnMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            // The bubbling press is swallowed whatever element it came from.
            if (this._isDataReadOnly)
            {
                e.Handled = true;
                return;
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseRightButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            if (this._isDataReadOnly)
            {
                e.Handled = true;
                return;
            }
            base.OnMouseRightButtonDown(e);
        }
    }
}
