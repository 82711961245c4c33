/*
 * Converts Word, Excel and PowerPoint files to XPS through the Office COM interop libraries. Each
 * of the three methods works in the same order. It picks the target path and starts a fresh
 * application instance with alerts turned off. It deletes any existing target file, opens the
 * source and exports it as XPS. In nested finally blocks it closes the document without saving,
 * quits the application and forces a garbage collection. Each call starts and ends its own
 * application instance, so calls share no state, and each returns the path the XPS was written to.
 */
using System;
using System.IO;
using Office = Microsoft.Office.Interop;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Interop.Word;

namespace Dorsavo.Utils
{
    public static class DocumentHelper
    {
        /// <summary>
        /// 将Word文档转换成Xps文档
        /// </summary>
        /// <param name="wordFilePath">Word文档源文件</param>
        /// <param name="xpsFilePath">Xps文档目的文件，为空时则是将后缀名修改成 .xps</param>
        /// <returns>Xps 文档</returns>
        public static string ConvertWordToXps(string wordFilePath, string xpsFilePath = "")
        {
            // A null, empty or whitespace target keeps the source's folder and name and only swaps
            // the extension, so report.docx becomes report.xps beside it.
            if (string.IsNullOrWhiteSpace(xpsFilePath))
                xpsFilePath = Path.ChangeExtension(wordFilePath, ".xps");

            // The instance is created before the try, so if construction throws there is nothing
            // to quit; once it exists, the finally block quits it whatever happens during export.
            Microsoft.Office.Interop.Word.Application WordApp = new Microsoft.Office.Interop.Word.Application();

            //被打开时禁止显示警告等对话框
            WordApp.DisplayAlerts = WdAlertLevel.wdAlertsNone;
            Document hDoc = null;
            try
            {
                //如果已存在导出的，则先删除
                if (System.IO.File.Exists(xpsFilePath))
                {
                    // The read-only flag is cleared first because File.Delete throws
                    // UnauthorizedAccessException on a read-only file.
                    FileUtils.RemoveReadOnly(xpsFilePath);
                    System.IO.File.Delete(xpsFilePath);
                }
                object FileName = wordFilePath;
                object miss = System.Type.Missing;
                object ReadOnly = System.Type.Missing;
                // The source path goes in as the Template argument of Documents.Add, and the
                // resulting document becomes the active one, which the next line takes as the
                // document to export.
                WordApp.Documents.Add(ref FileName, ref miss, ref ReadOnly, ref miss);
                hDoc = WordApp.ActiveDocument;
                // Exports the whole document content to XPS, optimized for print, without opening
                // the result, without document properties or bookmarks, keeping IRM settings,
                // adding structure tags and bitmapping missing fonts.
                hDoc.ExportAsFixedFormat(xpsFilePath, WdExportFormat.wdExportFormatXPS, false, WdExportOptimizeFor.wdExportOptimizeForPrint,
                                WdExportRange.wdExportAllDocument, 1, 1, WdExportItem.wdExportDocumentContent,
                                false, true, WdExportCreateBookmarks.wdExportCreateNoBookmarks,
                                true, true,
                                false, ref miss);
            }
            finally
            {
                // hDoc is still null if Add or ActiveDocument threw, so only a document actually
                // obtained is closed, with its changes discarded.
                if (hDoc != null)
                {
                    object objCloseFlag = WdSaveOptions.wdDoNotSaveChanges;
                    object objMissing = System.Type.Missing;
                    hDoc.Close(ref objCloseFlag, ref objMissing, ref objMissing);
                    hDoc = null;
                }

                object opObject = WdSaveOptions.wdDoNotSaveChanges;
                object objMissing2 = System.Type.Missing;
                // Quitting without saving ends the Word instance started above; the managed
                // reference is then dropped before the forced collection.
                WordApp.Quit(ref opObject, ref objMissing2, ref objMissing2);
                WordApp = null;
                GC.Collect();
            }

            return xpsFilePath;
        }

        /// <summary>
        /// 将Excel文档转换成为Xps文档
        /// </summary>
        /// <param name="excelFilePath">Excel文档源文件</param>
        /// <param name="xpsFilePath">Xps文档目的文件，为空时将转化文件的后缀名修改成 .xps</param>
        /// <returns></returns>
        public static string ConvertExcelToXps(string excelFilePath, string xpsFilePath = "")
        {
            if (string.IsNullOrWhiteSpace(xpsFilePath))
                xpsFilePath = Path.ChangeExtension(excelFilePath, ".xps");

            Microsoft.Office.Interop.Excel.Application app = new Microsoft.Office.Interop.Excel.Application();
            // 防止excel弹出问答方框(总是替换,总是继续等)
            app.DisplayAlerts = false;

            try
            {
                if (System.IO.File.Exists(xpsFilePath))
                {
                    FileUtils.RemoveReadOnly(xpsFilePath);
                    System.IO.File.Delete(xpsFilePath);
                }

                // Only the file name is passed; every other Open option keeps the application
                // default.
                Workbook workbook1 = app.Workbooks.Open(excelFilePath
                    , Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing
                    , Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing
                    , Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                // The inner try closes the opened workbook without saving even when the export
                // throws, before the outer finally quits the application.
                try
                {
                    // Every optional argument is missing, so quality, page range and the other
                    // export settings stay at their defaults.
                    workbook1.ExportAsFixedFormat(XlFixedFormatType.xlTypeXPS, xpsFilePath
                                                  , Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                                                  Type.Missing, Type.Missing, Type.Missing);
                }
                finally
                {
                    workbook1.Close(false, Type.Missing, Type.Missing);
                    workbook1 = null;
                }
            }
            finally
            {
                //退出转换
                app.Quit();
                //垃圾回收
                app = null;
                GC.Collect();
            }

            return xpsFilePath;
        }

        /// <summary>
        /// 将PPT文档转换成Xps文档
        /// </summary>
        /// <param name="pptFilePath">PPT文档源文件</param>
        /// <param name="xpsFilePath">Xps文档目的文件，为空时则是将后缀名修改成 .xps</param>
        /// <returns>Xps 文档</returns>
        public static string ConvertPptToXps(string pptFilePath, string xpsFilePath = "")
        {
            if (string.IsNullOrWhiteSpace(xpsFilePath))
                xpsFilePath = Path.ChangeExtension(pptFilePath, ".xps");

            //声明Ppt进程
            Microsoft.Office.Interop.PowerPoint.Application pptApp = new Microsoft.Office.Interop.PowerPoint.Application();
            //被打开时禁止显示警告等对话框
            pptApp.DisplayAlerts = Microsoft.Office.Interop.PowerPoint.PpAlertLevel.ppAlertsNone;

            try
            {
                if (System.IO.File.Exists(xpsFilePath))
                {
                    FileUtils.RemoveReadOnly(xpsFilePath);
                    System.IO.File.Delete(xpsFilePath);
                }

                // Opens the presentation with ReadOnly, Untitled and WithWindow all false, so no
                // window is shown for it.
                Microsoft.Office.Interop.PowerPoint.Presentation ppt = pptApp.Presentations.Open(pptFilePath
                    , Microsoft.Office.Core.MsoTriState.msoFalse
                    , Microsoft.Office.Core.MsoTriState.msoFalse
                    , Microsoft.Office.Core.MsoTriState.msoFalse);
                try
                {
                    object optional = System.Type.Missing;
                    // Exports all slides to XPS with screen intent, no slide frames, no hidden
                    // slides, no document properties, IRM settings kept, structure tags added and
                    // missing fonts bitmapped.
                    ppt.ExportAsFixedFormat(
                        xpsFilePath,
                        PpFixedFormatType.ppFixedFormatTypeXPS,
                        PpFixedFormatIntent.ppFixedFormatIntentScreen,
                        Microsoft.Office.Core.MsoTriState.msoFalse,
                        PpPrintHandoutOrder.ppPrintHandoutVerticalFirst,
                        PpPrintOutputType.ppPrintOutputSlides,
                        Microsoft.Office.Core.MsoTriState.msoFalse,
                        null,
                        PpPrintRangeType.ppPrintAll,
                        "",
                        false,
                        true,
                        true,
                        true,
                        false,
                        optional);
                }
                finally
                {
                    ppt.Close();
                    ppt = null;
                }
            }
            finally
            {
                // Runs whether opening or exporting succeeded or threw, so the PowerPoint instance
                // does not outlive the call.
                pptApp.Quit();
                pptApp = null;
                GC.Collect();
            }

            return xpsFilePath;
        }
    }
}
