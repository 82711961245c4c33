// Stand-in for PowerPoint (Office is not here): only the members Dorsavo.Common.Base calls.
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    /// <summary>
    /// Open only checks the file exists, ignoring its window and read-only switches; export writes
    /// one blank XPS page instead of PowerPoint's rendered slides; Quit and Close do nothing.
    /// </summary>
    public enum PpAlertLevel { ppAlertsNone = 1 }
    public enum PpFixedFormatType { ppFixedFormatTypeXPS = 1 }
    public enum PpFixedFormatIntent { ppFixedFormatIntentScreen = 1 }
    public enum PpPrintHandoutOrder { ppPrintHandoutVerticalFirst = 1 }
    public enum PpPrintOutputType { ppPrintOutputSlides = 1 }
    public enum PpPrintRangeType { ppPrintAll = 1 }

    public class PrintRange
    {
    }

    public class Application
    {
        private readonly Presentations _presentations = new Presentations();

        public PpAlertLevel DisplayAlerts { get; set; }

        public Presentations Presentations { get { return _presentations; } }

        public void Quit()
        {
        }
    }

    public class Presentations
    {
        internal Presentations()
        {
        }

        public Presentation Open(string fileName, MsoTriState readOnly, MsoTriState untitled, MsoTriState withWindow)
        {
            XpsExport.CheckSource(fileName);
            return new Presentation();
        }
    }

    public class Presentation
    {
        internal Presentation()
        {
        }

        public void ExportAsFixedFormat(string path, PpFixedFormatType formatType, PpFixedFormatIntent intent,
            MsoTriState frameSlides, PpPrintHandoutOrder handoutOrder, PpPrintOutputType outputType,
            MsoTriState printHiddenSlides, PrintRange printRange, PpPrintRangeType rangeType, string slideShowName,
            bool includeDocProperties, bool keepIrm, bool docStructureTags, bool bitmapMissingFonts,
            bool useIso19005, object externalExporter)
        {
            XpsExport.WriteBlankPage(path);
        }

        public void Close()
        {
        }
    }
}
