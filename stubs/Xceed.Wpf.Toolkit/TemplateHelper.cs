// Stand-in for the Extended WPF Toolkit: builds the plain default templates of the stand-in controls.
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

namespace Xceed.Wpf.Toolkit
{
    internal static class TemplateHelper
    {
        private const string Namespaces =
            " xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"" +
            " xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\"";

        /// <summary>
        /// Parses a ControlTemplate written as XAML; the text is the template's inner part and
        /// attributes goes on the ControlTemplate element itself.
        /// </summary>
        internal static ControlTemplate Parse(string attributes, string content)
        {
            string xaml = "<ControlTemplate" + Namespaces + " " + attributes + ">" + content + "</ControlTemplate>";
            return (ControlTemplate)XamlReader.Parse(xaml);
        }

        /// <summary>
        /// While the popup is open its toggle takes no clicks, so the click that closes the popup
        /// does not open it again.
        /// </summary>
        internal static void BlockToggleWhileOpen(Popup popup, ToggleButton toggle)
        {
            if (popup == null || toggle == null)
            {
                return;
            }
            popup.Opened += (s, e) => toggle.IsHitTestVisible = false;
            popup.Closed += (s, e) => toggle.IsHitTestVisible = true;
        }
    }
}
