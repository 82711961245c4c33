// Stand-in for ICSharpCode.TextEditor's highlighting strategies, with only the members Dorsavo uses.
// The plain text box underneath colours nothing, so every language gets the same empty strategy.
namespace ICSharpCode.TextEditor.Document
{
    public interface IHighlightingStrategy
    {
    }

    public static class HighlightingStrategyFactory
    {
        /// <summary>The strategy for a language name such as "Python" or "TSQL".</summary>
        public static IHighlightingStrategy CreateHighlightingStrategy(string name)
        {
            return new PlainHighlightingStrategy();
        }

        private class PlainHighlightingStrategy : IHighlightingStrategy
        {
        }
    }
}
