// Stand-in for Microsoft Office (not here): opening checks that the source file exists, and
// exporting writes a valid one-page XPS document with a blank page in place of Office's rendering.
using System.IO;
using System.Windows.Xps.Packaging;

namespace Microsoft.Office.Interop
{
    internal static class XpsExport
    {
        internal static void CheckSource(string path)
        {
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("The document was not found.", path);
            }
        }

        internal static void WriteBlankPage(string xpsPath)
        {
            using (XpsDocument doc = new XpsDocument(xpsPath, FileAccess.ReadWrite))
            {
                IXpsFixedDocumentSequenceWriter seq = doc.AddFixedDocumentSequence();
                IXpsFixedDocumentWriter fixedDoc = seq.AddFixedDocument();
                IXpsFixedPageWriter page = fixedDoc.AddFixedPage();
                System.Xml.XmlWriter xml = page.XmlWriter;
                xml.WriteStartElement("FixedPage", "http://schemas.microsoft.com/xps/2005/06");
                xml.WriteAttributeString("Width", "816");
                xml.WriteAttributeString("Height", "1056");
                xml.WriteAttributeString("xml", "lang", null, "und");
                xml.WriteEndElement();
                page.Commit();
                fixedDoc.Commit();
                seq.Commit();
            }
        }
    }
}
