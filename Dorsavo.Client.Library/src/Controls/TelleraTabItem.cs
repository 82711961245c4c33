using System.Windows;
using System.Windows.Controls;

namespace Dorsavo.Controls
{
    public class TelleraTabItem : TabItem
    {
        static TelleraTabItem()
        {
            // Looks up the default style keyed by TelleraTabItem instead of TabItem's.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TelleraTabItem), new FrameworkPropertyMetadata(typeof(TelleraTabItem)));
        }
    }
}
