// Stand-in for ICSharpCode.TextEditor's TextEditorControl, with only the members Dorsavo uses: a
// multi-line WinForms TextBox in a fixed-width font. The display switches are kept as set; a plain
// text box shows no line numbers, rulers or markers.
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using ICSharpCode.TextEditor.Document;

namespace ICSharpCode.TextEditor
{
    public class TextEditorControl : UserControl
    {
        private readonly TextBox _textBox;
        private readonly TextBoxDocument _document;

        public TextEditorControl()
        {
            _textBox = new TextBox
            {
                Multiline = true,
                AcceptsTab = true,
                AcceptsReturn = true,
                WordWrap = false,
                ScrollBars = ScrollBars.Both,
                Dock = DockStyle.Fill,
                Font = new Font(FontFamily.GenericMonospace, 10f)
            };
            Controls.Add(_textBox);
            _document = new TextBoxDocument(_textBox);
            Encoding = Encoding.UTF8;
        }

        public override string Text
        {
            get { return _textBox.Text; }
            set { _textBox.Text = value ?? string.Empty; }
        }

        public IDocument Document
        {
            get { return _document; }
        }

        public bool IsReadOnly
        {
            get { return _textBox.ReadOnly; }
            set { _textBox.ReadOnly = value; }
        }

        /// <summary>The encoding of the script text read and written through the editor.</summary>
        public Encoding Encoding { get; set; }

        public bool ConvertTabsToSpaces { get; set; }

        public LineViewerStyle LineViewerStyle { get; set; }

        public bool IsIconBarVisible { get; set; }

        public bool ShowEOLMarkers { get; set; }

        public bool ShowHRuler { get; set; }

        public bool ShowInvalidLines { get; set; }

        public bool ShowLineNumbers { get; set; }

        public bool ShowMatchingBracket { get; set; }

        public bool ShowSpaces { get; set; }

        public bool ShowTabs { get; set; }

        public bool ShowVRuler { get; set; }

        /// <summary>The document is the text of the text box.</summary>
        private class TextBoxDocument : IDocument
        {
            private readonly TextBox _textBox;

            public TextBoxDocument(TextBox textBox)
            {
                _textBox = textBox;
            }

            public IHighlightingStrategy HighlightingStrategy { get; set; }

            public string TextContent
            {
                get { return _textBox.Text; }
                set { _textBox.Text = value ?? string.Empty; }
            }
        }
    }
}
