/*
 * Extends the WPF radio button with a data lock that, while on, swallows key presses, left and
 * right mouse presses and clicks so the user cannot change its checked state, and reports the
 * control as disabled through the hiding IsEnabled. The validation members are fixed so validation
 * always passes. Turning the lock on or off pushes a change notice for IsEnabledProperty through
 * OnPropertyChanged without touching the base value.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace Dorsavo.Controls
{
    /// <summary>
    /// RadioButton 控件的功能增强
    /// </summary>
    public class TelleraRadioButton : System.Windows.Controls.RadioButton, IDataControlIntf
    {
        /// <summary>
        /// 是否只读数据
        /// </summary>
        private bool _isDataReadOnly;

        public TelleraRadioButton()
        {
        }

        /// <summary>
        /// 是否启用
        /// </summary>
        public new bool IsEnabled
        {
            // The new modifier hides the base member only for callers typed as TelleraRadioButton;
            // bindings and base-typed code read base.IsEnabled without the data lock.
            get { return base.IsEnabled && (!_isDataReadOnly); }
            set { base.IsEnabled = value; }
        }

        /// <summary>
        /// 是否只读数据
        /// </summary>
        [Category("TelleraDataControl")]
        [DefaultValue(false)]
        public bool IsDataReadOnly
        {
            get { return _isDataReadOnly; }
            set
            {
                if (value != _isDataReadOnly)
                {
                    bool oldValue = _isDataReadOnly;
                    _isDataReadOnly = value;
                    // Routes a made-up IsEnabledProperty change through the property-change
                    // handler so code watching that property reacts; base.IsEnabled keeps its
                    // value, and setting the same value returns early without any notice.
                    OnPropertyChanged(new DependencyPropertyChangedEventArgs(IsEnabledProperty, oldValue, value));
                }
            }
        }

        /// <summary>
        /// 是否需要验证数据
        /// </summary>
        [Category("TelleraDataControl")]
        [Browsable(false)]
        public bool ValidateNeed
        {
            get { return false; }
        }

        /// <summary>
        /// 无内容时的提示信息
        /// </summary>
        [Category("TelleraDataControl")]
        [Browsable(false)]
        public string ValidateMessage
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// 验证数据内容是否符合要求
        /// </summary>
        /// <param name="isForce">总是验证</param>
        /// <returns></returns>
        public bool ValidateData(bool isForce)
        {
            // Nothing is checked, so a forced call also succeeds.
            return true;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (_isDataReadOnly)
            {
                // Marking the event handled keeps the base key handling from running, and with it
                // keyboard checking.
                e.Handled = true;
                return;
            }
            base.OnKeyDown(e);
        }

        protected override void OnClick()
        {
            // Skipping base.OnClick leaves IsChecked as it is and raises no Click, whatever path
            // called OnClick.
            if (_isDataReadOnly) return;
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
