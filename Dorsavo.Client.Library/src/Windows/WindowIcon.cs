/*
 * Icon area of a window caption that opens the system menu on a single click and closes the window
 * on a left double-click.
 */
using System.Windows.Shell;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
namespace Dorsavo.Windows
{
    internal class WindowIcon : ContentControl
    {
        static WindowIcon()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(WindowIcon), new FrameworkPropertyMetadata(typeof(WindowIcon)));
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            var window = Window.GetWindow(this) as WindowBase;   
            // A caption height of 0 means the caption is hidden, so the icon then does nothing.
            if (window.CaptionHeight == 0)
            {
                return;
            }
            if (e.ClickCount == 1)
            {
                // The system menu opens one pixel right of and below the clicked point, converted
                // to screen coordinates.
                Point point = this.PointToScreen(e.GetPosition(this));
                point.X += 1;
                point.Y += 1;
                SystemCommands.ShowSystemMenu(window, point);
            }
            if (e.ClickCount == 2 && e.ChangedButton == MouseButton.Left)
            {
                window.Close();
            }
        }
    }
}
