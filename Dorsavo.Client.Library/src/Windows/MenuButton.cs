/*
 * Caption button that only sets its own type as the default style key and a fixed tooltip; it adds
 * no click behaviour beyond what the base class provides.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Shell;

namespace Dorsavo.Windows
{
    internal class MenuButton : CaptionButton
    {
        static MenuButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MenuButton), new FrameworkPropertyMetadata(typeof(MenuButton)));
        }

        public MenuButton()
            : base()
        {
            this.ToolTip = "菜单";
        }
    }
}
