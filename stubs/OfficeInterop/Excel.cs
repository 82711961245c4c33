// Stand-in for Excel (Office is not here): only the members Dorsavo.Common.Base calls.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Open only checks that the file exists; export writes one blank XPS page, not Excel's
    /// rendered workbook; Quit and Close do nothing.
    /// </summary>
    public enum XlFixedFormatType { xlTypeXPS = 1 }

    public class Application
    {
        private readonly Workbooks _workbooks = new Workbooks();

        public bool DisplayAlerts { get; set; }

        public Workbooks Workbooks { get { return _workbooks; } }

        public void Quit()
        {
        }
    }

    public class Workbooks
    {
        internal Workbooks()
        {
        }

        public Workbook Open(string fileName, object updateLinks, object readOnly, object format, object password,
            object writeResPassword, object ignoreReadOnlyRecommended, object origin, object delimiter,
            object editable, object notify, object converter, object addToMru, object local, object corruptLoad)
        {
            XpsExport.CheckSource(fileName);
            return new Workbook();
        }
    }

    public class Workbook
    {
        internal Workbook()
        {
        }

        public void ExportAsFixedFormat(XlFixedFormatType type, object fileName, object quality,
            object includeDocProperties, object ignorePrintAreas, object from, object to,
            object openAfterPublish, object fixedFormatExtClassPtr)
        {
            XpsExport.WriteBlankPage((string)fileName);
        }

        public void Close(object saveChanges, object fileName, object routeWorkbook)
        {
        }
    }
}
