/*
 * ComboBox with a data read-only lock and optional required-value validation. Either
 * IsDataReadOnly or the base IsReadOnly blocks keys, mouse presses and the drop-down, so the user
 * cannot change the selection. ValidateData checks the typed text for editable boxes and the
 * selected item otherwise. On failure it moves focus to the box and shows ValidateMessage through
 * WpfCtrlUtils.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorsavo.Controls
{
    /// <summary>
    /// 自定义ComboBox.
    /// </summary>
    public class TelleraComboBox : ComboBox,IDataControlIntf
    {
        /// <summary>
        /// Hides the base property. Only callers typed as TelleraComboBox see the read-only lock
        /// combined with IsEnabled.
        /// </summary>
        public new bool IsEnabled
        {
            get { return base.IsEnabled && !_isDataReadOnly; }
            set { base.IsEnabled = value; }
        }

        private bool _isDataReadOnly = false;
        [Category("TelleraDataControl"), DefaultValue(false)]
        public virtual bool IsDataReadOnly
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

        /// <summary>
        /// When false, ValidateData passes unless it is called with isForce set.
        /// </summary>
        [Category("TelleraDataControl"), DefaultValue(false)]
        public bool ValidateNeed { get; set; }


        [Category("TelleraDataControl"), DefaultValue(null)]
        public string ValidateMessage { get; set; }

        /// <summary>
        /// Returns true without any check when validation is off and not forced. Example:
        /// ValidateNeed false with isForce true still runs the checks; an editable box holding only
        /// spaces fails, and so does a non-editable box whose SelectedItem is null.
        /// </summary>
        public bool ValidateData(bool isForce)
        {
            if (!ValidateNeed && !isForce)
            {
                return true;
            }
            // An editable box is judged by its Text alone, so typed text that matches no item
            // still passes.
            if (this.IsEditable)
            {
                if (string.IsNullOrWhiteSpace(this.Text))
                {
                    WpfCtrlUtils.SetControlFocus(this);
                    WpfCtrlUtils.ShowWarning(this, ValidateMessage, string.Empty);
                    return false;
                }
                return true;
            }
            if (this.SelectedItem == null)
            {
                WpfCtrlUtils.SetControlFocus(this);
                WpfCtrlUtils.ShowWarning(this, ValidateMessage, string.Empty);
                return false;
            }
            return true;
        }

        static TelleraComboBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TelleraComboBox),
                new FrameworkPropertyMetadata(typeof(TelleraComboBox)));
        }

        /// <summary>
        /// Swallowing keys stops arrow keys and typing from changing the selection while locked.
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
        protected override void OnDropDownOpened(EventArgs e)
        {
            // The drop-down has already opened when this runs, so it is closed again rather than
            // prevented.
            if (_isDataReadOnly || this.IsReadOnly)
            {
                this.IsDropDownOpen = false;
                return;
            }
            base.OnDropDownOpened(e);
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
