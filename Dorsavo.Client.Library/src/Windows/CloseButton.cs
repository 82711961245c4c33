/*
 * Caption button that, after the base click handling, closes whichever window contains it; the
 * static constructor sets its own type as the default style key so a theme style for CloseButton
 * applies.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Shell;

namespace Dorsavo.Windows
{
    internal class CloseButton : CaptionButton
    {
        static CloseButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CloseButton), new FrameworkPropertyMetadata(typeof(CloseButton)));
        }

        public CloseButton() : base()
        {
            this.ToolTip = "关闭";
        }

        protected override void OnClick()
        {
            base.OnClick();
            SystemCommands.CloseWindow(Window.GetWindow(this));
        }
    }
}
