// Stand-in for ICSharpCode.TextEditor's highlighting strategies, with only the members Dorsavo uses.
// The plain text box underneath colours nothing; a strategy only carries the language's name.
namespace ICSharpCode.TextEditor.Document
{
    public interface IHighlightingStrategy
    {
        string Name { get; }
    }

    public static class HighlightingStrategyFactory
    {
        /// <summary>The strategy for a language name such as "Python" or "TSQL".</summary>
        public static IHighlightingStrategy CreateHighlightingStrategy(string name)
        {
            return new NamedHighlightingStrategy(string.IsNullOrEmpty(name) ? "Default" : name);
        }

        private class NamedHighlightingStrategy : IHighlightingStrategy
        {
            public NamedHighlightingStrategy(string name)
            {
                Name = name;
            }

            public string Name { get; private set; }
        }
    }
}
