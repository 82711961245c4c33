/*
 * Tool bar with its own default style key that, on its first Loaded event, hides the template's
 * OverflowGrid part and clears its MainPanelBorder part's margin. The handler unsubscribes itself
 * so this runs once, and any part the applied template lacks is skipped; sender is this tool bar,
 * as the handler is attached to its own Loaded event.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Dorsavo.Controls
{
    public class TelleraToolBar : ToolBar
    {
        static TelleraToolBar()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TelleraToolBar), new FrameworkPropertyMetadata(typeof(TelleraToolBar)));
        }

        public TelleraToolBar()
        {
            Loaded += new RoutedEventHandler(TelleraToolBar_Loaded);
        }

        void TelleraToolBar_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded -= new RoutedEventHandler(TelleraToolBar_Loaded);

            ToolBar sourceToolBar = sender as ToolBar;
            FrameworkElement overflowGrid = sourceToolBar.Template.FindName("OverflowGrid", sourceToolBar) as FrameworkElement;

            if (overflowGrid != null)
            {
                overflowGrid.Visibility = Visibility.Collapsed;
            }

            FrameworkElement mainPanelBorder = sourceToolBar.Template.FindName("MainPanelBorder", sourceToolBar) as FrameworkElement;

            if (mainPanelBorder != null)
            {
                mainPanelBorder.Margin = new Thickness();
            }
        }
    }
}
