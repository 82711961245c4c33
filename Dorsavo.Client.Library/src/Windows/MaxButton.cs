/*
 * Caption button that toggles its window between maximized and restored and keeps its tooltip
 * matching the current state. The tooltip is set once on Loaded, then again on each StateChanged
 * of the window, which the button subscribes to while rendering; the click reads WindowState and
 * issues the opposite system command.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Shell;

namespace Dorsavo.Windows
{
    internal class MaxButton : CaptionButton
    {
        static MaxButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MaxButton), new FrameworkPropertyMetadata(typeof(MaxButton)));
        }

        public MaxButton()
        {
            Loaded += MaxButton_Loaded;
        }

        private void MaxButton_Loaded(object sender, RoutedEventArgs e)
        {
            // Detaching here makes this an initial sync only; later tooltip updates come from
            // StateChanged.
            Loaded -= MaxButton_Loaded;
            var win = Window.GetWindow(this);
            if (win == null)
            {
                return;
            }
            Window_StateChanged(win, null);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            var window = Window.GetWindow(this);
            if (window == null)
            {
                return;
            }
            // Removing before adding keeps repeated render passes from stacking handlers.
            window.StateChanged -= Window_StateChanged;
            window.StateChanged += Window_StateChanged;
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            // Example: a maximized window gets the restore tooltip; a normal or minimized one gets
            // the maximize tooltip.
            if ((sender as Window).WindowState == WindowState.Maximized)
            {
                this.ToolTip = "还原";
            }
            else
            {
                this.ToolTip = "最大化";
            }

            
        }
        protected override void OnClick()
        {
            base.OnClick();
            Window window = Window.GetWindow(this);

            if (window.WindowState == WindowState.Maximized)
            {
                SystemCommands.RestoreWindow(window);
            }
            else
            {
                SystemCommands.MaximizeWindow(window);
            }
        }
    }
}
