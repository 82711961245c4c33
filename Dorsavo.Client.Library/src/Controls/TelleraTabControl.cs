/*
 * Tab control with its own default style key and a HeaderFontSize dependency property, 16 by
 * default, for the template to use. OnApplyTemplate looks up the template part named BottomLine
 * and exposes it through BottomLine, which stays null before the template is applied or when the
 * template has no such Line.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace Dorsavo.Controls
{
    public class TelleraTabControl : TabControl
    {
        static TelleraTabControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TelleraTabControl), new FrameworkPropertyMetadata(typeof(TelleraTabControl)));
        }

        Line _bottomLine;

        public Line BottomLine
        {
            get { return _bottomLine; }
        }

        public static readonly DependencyProperty HeaderFontSizeProperty = DependencyProperty.Register("HeaderFontSize", typeof(double), typeof(TelleraTabControl), new PropertyMetadata(16.0));

        public double HeaderFontSize
        {
            get { return (double)GetValue(HeaderFontSizeProperty); }
            set { SetValue(HeaderFontSizeProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _bottomLine = this.Template.FindName("BottomLine", this) as Line;
        }
    }
}
