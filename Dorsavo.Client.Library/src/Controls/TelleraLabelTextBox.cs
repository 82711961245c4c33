/*
 * Text box that adds a Label string and a LabelPosition to TelleraTextBox as dependency
 * properties, so both can be bound and styled; the control's own default style decides how they
 * appear.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dorsavo.Controls
{
    public class TelleraLabelTextBox : TelleraTextBox
    {
        /// <summary>
        /// Defaults to an empty string; LabelPosition below defaults to Left.
        /// </summary>
        public static readonly DependencyProperty LabelProperty = 
            DependencyProperty.Register("Label", typeof(string), typeof(TelleraLabelTextBox), new PropertyMetadata(string.Empty));
        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        public static readonly DependencyProperty LabelPositionProperty =
            DependencyProperty.Register("LabelPosition", typeof(LabelPosition), typeof(TelleraLabelTextBox), new PropertyMetadata(LabelPosition.Left));
        public LabelPosition LabelPosition
        {
            get { return (LabelPosition)GetValue(LabelPositionProperty); }
            set { SetValue(LabelPositionProperty, value); }
        }


        /// <summary>
        /// Without this override the control would use the TelleraTextBox style and never show the
        /// label.
        /// </summary>
        static TelleraLabelTextBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TelleraLabelTextBox),
                new FrameworkPropertyMetadata(typeof(TelleraLabelTextBox)));
        }
    }
}
