// Stand-in for ICSharpCode.TextEditor's document, with only the members Dorsavo uses: the text and
// the highlighting strategy chosen for it.
namespace ICSharpCode.TextEditor.Document
{
    public interface IDocument
    {
        IHighlightingStrategy HighlightingStrategy { get; set; }

        string TextContent { get; set; }
    }
}
