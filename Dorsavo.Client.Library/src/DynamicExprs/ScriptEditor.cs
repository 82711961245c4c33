/*
 * Modal dialog that shows a script in a text editor set up for Python highlighting with line
 * numbers and few other visual aids. It returns the edited text through Script after the user
 * confirms.
 */
namespace Dorsavo.DynamicExprs
{
    using System.Windows;
    using Dorsavo.Utils;
    using ICSharpCode.TextEditor.Document;

    /// <summary>
    /// ScriptEditor.xaml 的交互
    /// </summary>
    public partial class ScriptEditor
    {
        public ScriptEditor(string script)
        {
            this.InitializeComponent();

            // The text is set in the constructor, before PageLoaded configures the editor's
            // display options.
            this.edtScript.Text = script;
        }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            this.edtScript.AllowDrop = false;
            // Python highlighting is looked up by name from the editor library's built-in
            // definitions.
            this.edtScript.Document.HighlightingStrategy = HighlightingStrategyFactory.CreateHighlightingStrategy("Python");
            this.edtScript.Encoding = StringUtils.DefaultEncoding;
            this.edtScript.LineViewerStyle = LineViewerStyle.None;
            this.edtScript.ConvertTabsToSpaces = false;
            this.edtScript.IsIconBarVisible = false;
            this.edtScript.ShowEOLMarkers = false;
            this.edtScript.ShowHRuler = false;
            this.edtScript.ShowInvalidLines = false;
            this.edtScript.ShowLineNumbers = true;
            this.edtScript.ShowMatchingBracket = false;
            this.edtScript.ShowSpaces = false;
            this.edtScript.ShowTabs = false;
            this.edtScript.ShowVRuler = false;
            this.edtScript.IsReadOnly = false;
        }

        public string Script
        {
            // Reads the live editor text, so callers should read it after the dialog closes with a
            // true result.
            get { return this.edtScript.Text; }
        }

        protected override void btnSubmitClick()
        {
            this.DialogResult = true;
        }

        protected override void btnCnacelClick()
        {
            this.DialogResult = false;
        }
    }
}
