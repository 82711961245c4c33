// Stand-in for the Extended WPF Toolkit's NumericUpDown, with only the members Dorsavo uses: a
// number typed in a text box or stepped by one with two buttons, kept within Minimum and Maximum.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Xceed.Wpf.Toolkit.Primitives;

namespace Xceed.Wpf.Toolkit
{
    public abstract class NumericUpDown<T> : UpDownBase<T>
    {
        private static ControlTemplate _template;

        protected NumericUpDown()
        {
            if (_template == null)
            {
                _template = TemplateHelper.Parse("",
                    "<DockPanel>" +
                    "<UniformGrid DockPanel.Dock=\"Right\" Rows=\"2\" Width=\"16\">" +
                    "<RepeatButton x:Name=\"PART_IncreaseButton\" Focusable=\"False\" Padding=\"0\"><Path Data=\"M0,4 L4,0 L8,4 Z\" Fill=\"Black\"/></RepeatButton>" +
                    "<RepeatButton x:Name=\"PART_DecreaseButton\" Focusable=\"False\" Padding=\"0\"><Path Data=\"M0,0 L4,4 L8,0 Z\" Fill=\"Black\"/></RepeatButton>" +
                    "</UniformGrid>" +
                    "<Grid>" +
                    "<TextBox x:Name=\"PART_TextBox\" VerticalContentAlignment=\"Center\"/>" +
                    "<ContentPresenter x:Name=\"PART_Watermark\" Margin=\"5,0\" VerticalAlignment=\"Center\" IsHitTestVisible=\"False\" TextElement.Foreground=\"Gray\"/>" +
                    "</Grid>" +
                    "</DockPanel>");
            }
            SetCurrentValue(TemplateProperty, _template);
        }

        /// <summary>Value plus (or, decreasing, minus) one; no value counts as 0.</summary>
        internal abstract T AddIncrement(T value, bool decrease);

        /// <summary>
        /// Only the two repeat buttons step the value here; the toolkit's controls also step on the
        /// Up and Down keys and on the mouse wheel, none of which this stub handles.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            RepeatButton increase = GetTemplateChild("PART_IncreaseButton") as RepeatButton;
            if (increase != null)
            {
                increase.Click += (s, e) => Spin(false);
            }
            RepeatButton decrease = GetTemplateChild("PART_DecreaseButton") as RepeatButton;
            if (decrease != null)
            {
                decrease.Click += (s, e) => Spin(true);
            }
        }

        private void Spin(bool decrease)
        {
            if (IsReadOnly)
            {
                return;
            }
            CommitText();
            SetCurrentValue(ValueProperty, AddIncrement(Value, decrease));
        }
    }
}
