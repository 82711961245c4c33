/*
 * Abstract serializable base that query condition groups and query properties derive from.
 */
namespace Dorsavo.Query
{
    public abstract class ExpressionBase : SerializeBase
    {
        protected ExpressionBase() { }
    }
}
