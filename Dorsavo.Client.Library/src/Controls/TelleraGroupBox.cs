using System.Windows;
using System.Windows.Controls;

namespace Dorsavo.Controls
{
    public class TelleraGroupBox : GroupBox
    {
        static TelleraGroupBox()
        {
            // Looks up the default style keyed by TelleraGroupBox instead of GroupBox's.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TelleraGroupBox), new FrameworkPropertyMetadata(typeof(TelleraGroupBox)));
        }
    }
}
