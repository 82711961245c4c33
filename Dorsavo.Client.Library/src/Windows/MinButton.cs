/*
 * Caption button that minimizes its containing window when clicked, after running the base click
 * handling, and sets its own type as the default style key so a theme style for MinButton applies.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Shell;

namespace Dorsavo.Windows
{
    internal class MinButton : CaptionButton
    {
        static MinButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MinButton), new FrameworkPropertyMetadata(typeof(MinButton)));
        }

        public MinButton()
            : base()
        {
            this.ToolTip = "最小化";
        }

        protected override void OnClick()
        {
            base.OnClick();
            SystemCommands.MinimizeWindow(Window.GetWindow(this));
        }
    }
}
