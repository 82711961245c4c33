// Stand-in for ICSharpCode.TextEditor's LineViewerStyle, with only the members Dorsavo uses.
namespace ICSharpCode.TextEditor.Document
{
    public enum LineViewerStyle
    {
        None
    }
}
