using System.Windows;
using System.Windows.Controls;

namespace Dorsavo.Controls
{
    public class TelleraButtonBorder : Border
    {
        static TelleraButtonBorder()
        {
            // Looks up the default style keyed by TelleraButtonBorder instead of Border's.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TelleraButtonBorder), new FrameworkPropertyMetadata(typeof(TelleraButtonBorder)));
        }
    }
}
