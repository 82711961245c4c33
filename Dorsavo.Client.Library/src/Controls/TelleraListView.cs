using System.Windows;
using System.Windows.Controls;

namespace Dorsavo.Controls
{
    /// <summary>
    /// Unlike the other Tellera controls, it keeps ListView's own default style.
    /// </summary>
    public class TelleraListView : ListView
    {
        public TelleraListView() 
        {           
        }
    }
}
