// Stand-in for the Office shared types (Office is not here): only what Dorsavo.Common.Base uses.
namespace Microsoft.Office.Core
{
    public enum MsoTriState
    {
        msoFalse = 0
    }
}
