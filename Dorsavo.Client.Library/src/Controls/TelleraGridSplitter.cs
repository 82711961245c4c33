using System.Windows;
using System.Windows.Controls;

namespace Dorsavo.Controls
{
    public class TelleraGridSplitter : GridSplitter
    {
        static TelleraGridSplitter()
        {
            // Looks up the default style keyed by TelleraGridSplitter instead of GridSplitter's.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TelleraGridSplitter), new FrameworkPropertyMetadata(typeof(TelleraGridSplitter)));
        }
    }
}
