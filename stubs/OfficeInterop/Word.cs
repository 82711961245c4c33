// Stand-in for Word (Office is not here): only the members Dorsavo.Common.Base calls.
namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// Documents.Add only checks that the template file exists and makes the new document the
    /// application's ActiveDocument; export writes one blank XPS page instead of Word's rendering;
    /// Quit only clears ActiveDocument and Close does nothing.
    /// </summary>
    public enum WdAlertLevel { wdAlertsNone = 0 }
    public enum WdExportFormat { wdExportFormatXPS = 18 }
    public enum WdExportOptimizeFor { wdExportOptimizeForPrint = 0 }
    public enum WdExportRange { wdExportAllDocument = 0 }
    public enum WdExportItem { wdExportDocumentContent = 0 }
    public enum WdExportCreateBookmarks { wdExportCreateNoBookmarks = 0 }
    public enum WdSaveOptions { wdDoNotSaveChanges = 0 }

    public class Application
    {
        private readonly Documents _documents;

        public Application()
        {
            _documents = new Documents(this);
        }

        public WdAlertLevel DisplayAlerts { get; set; }

        public Documents Documents { get { return _documents; } }

        public Document ActiveDocument { get; internal set; }

        public void Quit(ref object saveChanges, ref object originalFormat, ref object routeDocument)
        {
            ActiveDocument = null;
        }
    }

    public class Documents
    {
        private readonly Application _app;

        internal Documents(Application app)
        {
            _app = app;
        }

        /// <summary>A new document based on the template file.</summary>
        public Document Add(ref object template, ref object newTemplate, ref object documentType, ref object visible)
        {
            XpsExport.CheckSource((string)template);
            Document doc = new Document();
            _app.ActiveDocument = doc;
            return doc;
        }
    }

    public class Document
    {
        internal Document()
        {
        }

        public void ExportAsFixedFormat(string outputFileName, WdExportFormat format, bool openAfterExport,
            WdExportOptimizeFor optimizeFor, WdExportRange range, int from, int to, WdExportItem item,
            bool includeDocProps, bool keepIrm, WdExportCreateBookmarks createBookmarks, bool docStructureTags,
            bool bitmapMissingFonts, bool useIso19005, ref object fixedFormatExtClassPtr)
        {
            XpsExport.WriteBlankPage(outputFileName);
        }

        public void Close(ref object saveChanges, ref object originalFormat, ref object routeDocument)
        {
        }
    }
}
