/*
 * Button that a data read-only flag can lock, separately from IsEnabled. While IsDataReadOnly is
 * true it drops clicks and swallows left and right mouse presses. It takes part in the
 * data-control validation contract by always passing, since ValidateNeed is false and ValidateData
 * returns true.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorsavo.Controls
{
    /// <summary>
    /// 自定义Button.
    /// </summary>
    public class TelleraButton : Button, IDataControlIntf
    {
        static TelleraButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TelleraButton),
                new FrameworkPropertyMetadata(typeof(TelleraButton)));
        }

        /// <summary>
        /// Hides the base property, so only code typed as TelleraButton sees IsEnabled combined
        /// with the read-only flag; the setter still writes the real enabled state.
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
                    // The change is reported through the element's dependency-property
                    // notification under IsEnabledProperty, with the old and new read-only flags
                    // as its values.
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
        /// Skipping base.OnClick means no Click event is raised and no Command runs, whether the
        /// press came from the mouse or the keyboard.
        /// </summary>
        protected override void OnClick()
        {
            if (_isDataReadOnly)
            {
                return;
            }
            base.OnClick();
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
