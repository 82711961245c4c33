/*
 * CheckBox that honours a data read-only lock kept apart from IsEnabled: while locked, clicks,
 * Checked notifications and mouse presses are stopped before the base class sees them. It reports
 * no validation requirement, so ValidateData always succeeds.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorsavo.Controls
{
    public class TelleraCheckBox : CheckBox , IDataControlIntf
    {
        /// <summary>
        /// Hides the base property. Only callers typed as TelleraCheckBox see the read-only lock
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
                    // Setting the same value does nothing; a real change raises the element's
                    // property-changed hook keyed by IsEnabledProperty, carrying the old and new
                    // read-only flags.
                    DependencyPropertyChangedEventArgs ea = new DependencyPropertyChangedEventArgs(IsEnabledProperty,
                        _isDataReadOnly, value);
                    _isDataReadOnly = value;
                    this.OnPropertyChanged(ea);
                }
            }
        }

        [Category("TelleraDataControl"), Browsable(false)]
        public bool ValidateNeed
        {
            get { return false; }
        }

        [Category("TelleraDataControl"), Browsable(false)]
        public string ValidateMessage
        {
            get { return string.Empty; }
        }

        public bool ValidateData(bool isForce)
        {
            return true;
        }

        /// <summary>
        /// The base CheckBox toggles IsChecked from OnClick, so returning early here keeps a locked
        /// box from changing state on a user click or Space.
        /// </summary>
        protected override void OnClick()
        {
            if (_isDataReadOnly)
            {
                return;
            }
            base.OnClick();
        }

        /// <summary>
        /// By the time OnChecked runs, IsChecked has already become true; while locked only the
        /// Checked routed event is withheld, so code that sets IsChecked still changes the value.
        /// </summary>
        protected override void OnChecked(RoutedEventArgs e)
        {
            if (_isDataReadOnly)
            {
                e.Handled = true;
                return;
            }
            base.OnChecked(e);
        }
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            if (_isDataReadOnly)
            {
                e.Handled = true;
                return;
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            if (_isDataReadOnly)
            {
                e.Handled = true;
                return;
            }
            base.OnMouseRightButtonDown(e);
        }
    }
}
