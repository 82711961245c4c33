// Stand-in for the Extended WPF Toolkit's RichTextBox; Dorsavo only tests for the type, so it is the
// framework's RichTextBox under the toolkit's name.
namespace Xceed.Wpf.Toolkit
{
    public class RichTextBox : System.Windows.Controls.RichTextBox
    {
    }
}
