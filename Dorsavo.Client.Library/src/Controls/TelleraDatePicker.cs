/*
 * Date-time picker built on the Xceed DateTimePicker, with a data read-only lock and optional
 * required-value validation. While IsDataReadOnly or IsReadOnly is set, it swallows keys, mouse
 * presses and right clicks and forces the popup shut. OnApplyTemplate looks up the popup and the
 * optional Today and Confirm buttons in the template. Today sets the current date and time, and
 * Confirm closes the popup.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls.Primitives;

namespace Dorsavo.Controls
{
    /// <summary>
    /// 自定义日期组件
    /// </summary>
    public class TelleraDatePicker : Xceed.Wpf.Toolkit.DateTimePicker, IDataControlIntf
    {
        /// <summary>
        /// Hides the base property. Only callers typed as TelleraDatePicker see the read-only lock
        /// combined with IsEnabled.
        /// </summary>
        public new bool IsEnabled
        {
            get { return base.IsEnabled && !_isDataReadOnly; }
            set { base.IsEnabled = value; }
        }

        private bool _isDataReadOnly = false;
        [Category("TelleraDataControl"), DefaultValue(false)]
        public bool IsDataReadOnly
        {
            get { return _isDataReadOnly; }
            set
            {
                if (value != _isDataReadOnly)
                {
                    DependencyPropertyChangedEventArgs ea = new DependencyPropertyChangedEventArgs(IsEnabledProperty,
                        _isDataReadOnly, value);
                    _isDataReadOnly = value;
                    this.OnPropertyChanged(ea);
                }
            }
        }

        [Category("TelleraDataControl"), DefaultValue(false)]
        public bool ValidateNeed { get; set; }


        [Category("TelleraDataControl"), DefaultValue(null)]
        public string ValidateMessage { get; set; }

        public bool ValidateData(bool isForce)
        {
            // Validation runs when ValidateNeed is set or isForce is passed; it fails only on a
            // null Value, after focusing the picker and showing ValidateMessage.
            if (!ValidateNeed && !isForce) {
                return true;
            }
            if (!Value.HasValue)
            {
                WpfCtrlUtils.SetControlFocus(this);
                WpfCtrlUtils.ShowWarning(this, ValidateMessage, string.Empty);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Each stays null when the template lacks that part; then the button's handler is not
        /// attached, or, for the popup, Confirm does nothing.
        /// </summary>
        private Popup PART_Popup;
        private TelleraToolButton btnToDay;
        private TelleraToolButton btnConfirm;

        static TelleraDatePicker()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TelleraDatePicker),
                new FrameworkPropertyMetadata(typeof(TelleraDatePicker)));
        }

        public TelleraDatePicker() { 
        }

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Parts are matched by name and type, so a part of another type counts as missing.
            this.PART_Popup = base.GetTemplateChild("PART_Popup") as Popup;
            this.btnToDay = base.GetTemplateChild("PART_TODAY") as TelleraToolButton;
            if (this.btnToDay != null)
            {
                this.btnToDay.Click += BtnToDay_Click;
            }
            this.btnConfirm = base.GetTemplateChild("PART_CONFIRM") as TelleraToolButton;
            if (this.btnConfirm != null)
            {
                this.btnConfirm.Click += BtnConfirm_Click;
            }
        }

        private void BtnToDay_Click(object sender, RoutedEventArgs e)
        {
            // DateTime.Now carries the time of day as well as the date.
            this.Value = DateTime.Now;
        }

        private void BtnConfirm_Click(object sender, RoutedEventArgs e)
        {
            if (this.PART_Popup != null)
            {
                // Closing the popup directly leaves the chosen Value as it is.
                this.PART_Popup.IsOpen = false;
            }
        }

        /// <summary>
        /// Swallowing keys stops typing and arrow-key changes to Value while locked.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (_isDataReadOnly || this.IsReadOnly)
            {
                e.Handled = true;
                return;
            }
            base.OnKeyDown(e);
        }

        /// <summary>
        /// IsOpen has already changed when this runs, so a locked picker sets it back to false and
        /// skips the base handling; the nested change back to false comes here again and sets a
        /// value it already holds.
        /// </summary>
        protected override void OnIsOpenChanged(bool oldValue, bool newValue)
        {
            if (_isDataReadOnly || this.IsReadOnly)
            {
                this.IsOpen = false;
                return;
            }
            base.OnIsOpenChanged(oldValue, newValue);
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            if (_isDataReadOnly || this.IsReadOnly)
            {
                e.Handled = true;
                return;
            }
            base.OnMouseDown(e);
        }

        /// <summary>
        /// The preview event travels downward first, so marking it handled keeps ordinary handlers
        /// in the template's text box and buttons from receiving the press.
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            if (_isDataReadOnly || this.IsReadOnly)
            {
                e.Handled = true;
                return;
            }
            base.OnPreviewMouseDown(e);
        }

        /// <summary>
        /// The wheel spins the value only while the picker has the focus, so only then is it
        /// stopped while locked; elsewhere it still scrolls the page.
        /// </summary>
        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            if ((_isDataReadOnly || this.IsReadOnly) && this.IsKeyboardFocusWithin)
            {
                e.Handled = true;
                return;
            }
            base.OnPreviewMouseWheel(e);
        }

        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            if (_isDataReadOnly || this.IsReadOnly)
            {
                e.Handled = true;
                return;
            }
            base.OnMouseRightButtonDown(e);
        }
    }
}
