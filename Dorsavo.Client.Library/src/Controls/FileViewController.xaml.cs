/*
 * Shows a document, spreadsheet, presentation, XPS, PDF or image in one of three viewers. The
 * content can come from a path, a file picker or a byte array, and the control can save the shown
 * content back out. Every load goes through LoadDocument, which clears the previous content,
 * closes any held XpsDocument, picks the viewer from the format and then runs a callback that
 * fills that viewer. Word, Excel and PowerPoint content is first converted to an XPS file in the
 * client temp directory, and from then on the control reports itself as holding XPS. _lastContent,
 * _lastFileType and _lastFileFormat are the state the save methods read, so saving only works
 * after a load has stored content.
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Xps.Packaging;
using Dorsavo.Common;
using Dorsavo.Utils;

namespace Dorsavo.Controls
{
    public partial class FileViewController : UserControl
    {
        /// <summary>
        /// Holds either the path of the shown file (string), its bytes (byte[]) or null; SaveToFile
        /// and SaveToBytes branch on this runtime type and do nothing when it is null.
        /// </summary>
        private object _lastContent;
        private TelleraFileType _lastFileType;
        private TelleraFileFormat _lastFileFormat;
        /// <summary>
        /// Kept open while officeViewer shows its pages; LoadDocument sets the viewer's document to
        /// null before closing it.
        /// </summary>
        private XpsDocument _xpsDocument;

        public FileViewController()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 最后一次加载显示的内容的类型
        /// </summary>
        public TelleraFileType LastFileType
        {
            get { return _lastFileType; }
        }

        /// <summary>
        /// 最后一次加载显示的内容的格式
        /// </summary>
        public TelleraFileFormat LastFileFormat
        {
            get { return _lastFileFormat; }
        }

        /// <summary>
        /// 重置文件控件的内容
        /// </summary>
        /// <param name="promptText">内容为空时的提示文本</param>
        public void ResetContent(string promptText = "")
        {
            // The Undefined format collapses all three viewers and leaves _lastContent null, so
            // after a reset the save methods return false; the callback only shows the prompt
            // panel with the given or default text.
            LoadDocument(TelleraFileFormat.Undefined, (fileType) =>
            {
                pnlNoPrompt.Visibility = Visibility.Visible;
                if (string.IsNullOrEmpty(promptText))
                {
                    lblNoPrompt.Text = "(未上传)";
                }
                else
                {
                    lblNoPrompt.Text = promptText;
                }
            });
        }

        /// <summary>
        /// 根据文件名获取文件格式
        /// </summary>
        /// <param name="fileName"></param>
        public TelleraFileFormat GetFileFormat(string fileName)
        {
            string fileExt = System.IO.Path.GetExtension(fileName);
            if (string.IsNullOrWhiteSpace(fileExt))
            {
                return TelleraFileFormat.Undefined;
            }
            TelleraFileFormat fileFormat;
            // Example: "report.DOCX" gives ".DOCX"; the leading dot is dropped and "DOCX" is
            // matched to the enum names ignoring case, giving Docx. An extension that names no
            // member yields Undefined.
            if (Enum.TryParse<TelleraFileFormat>(fileExt.Substring(1), true, out fileFormat))
            {
                return fileFormat;
            }
            return TelleraFileFormat.Undefined;
        }

        /// <summary>
        /// 清空当前内容，按文件格式切换显示控件后回调加载内容
        /// </summary>
        /// <param name="format">文件格式</param>
        /// <param name="callback">加载内容的回调方法</param>
        private void LoadDocument(TelleraFileFormat format, Action<TelleraFileType> callback)
        {
            // State is cleared before the format check so the save methods can never pick up the
            // previous file's path or bytes.
            this._lastContent = null;
            this._lastFileType = TelleraFileType.UNKNOW;
            // _lastFileFormat starts as the requested format; the conversion branches in LoadFile
            // and LoadBytes later overwrite it with Xps.
            this._lastFileFormat = format;
            this.officeViewer.Document = null;
            if (this._xpsDocument != null)
            {
                this._xpsDocument.Close();
                this._xpsDocument = null;
            }
            this.pdfViewer.LoadEmpty();
            this.imgViewer.SetImageSource((BitmapImage)null);

            bool showOffice = false;
            bool showPdf = false;
            bool showImage = false;
            // Undefined leaves the type UNKNOW and all viewers collapsed. Any format not listed
            // below, such as Bmp or Png, falls to the last branch and is treated as an image.
            if (format == TelleraFileFormat.Undefined)
            {
            }
            else if ((format == TelleraFileFormat.Doc) || (format == TelleraFileFormat.Docx) || (format == TelleraFileFormat.Rtf))
            {
                this._lastFileType = TelleraFileType.DOC;
                showOffice = true;
            }
            else if ((format == TelleraFileFormat.Ppt) || (format == TelleraFileFormat.Pptx))
            {
                this._lastFileType = TelleraFileType.PPT;
                showOffice = true;
            }
            else if ((format == TelleraFileFormat.Xls) || (format == TelleraFileFormat.Xlsx))
            {
                this._lastFileType = TelleraFileType.XLS;
                showOffice = true;
            }
            else if (format == TelleraFileFormat.Xps)
            {
                this._lastFileType = TelleraFileType.XPS;
                // XPS shares officeViewer with the Office formats, because those are only
                // displayed after being converted to XPS.
                showOffice = true;
            }
            else if (format == TelleraFileFormat.Pdf)
            {
                this._lastFileType = TelleraFileType.PDF;
                showPdf = true;
            }
            else
            {
                this._lastFileType = TelleraFileType.IMAGE;
                showImage = true;
            }
            this.officeViewer.Visibility = showOffice ? Visibility.Visible : Visibility.Collapsed;
            this.pdfViewer.Visibility = showPdf ? Visibility.Visible : Visibility.Collapsed;
            this.imgViewer.Visibility = showImage ? Visibility.Visible : Visibility.Collapsed;

            // The callback runs synchronously, after the matching viewer has been made visible,
            // and receives the category chosen here.
            callback(this._lastFileType);
        }

        /// <summary>
        /// 加载文件
        /// </summary>
        /// <param name="fileType">文件类别</param>
        public void LoadFile(TelleraFileType fileType)
        {
            // Zero means no category was requested, so no dialog is shown.
            if (fileType == 0)
            {
                return;
            }
            // fileType is read as a set of flags, and each requested category appends one
            // "|label|patterns" pair. Example: DOC|PDF builds
            // "|WORD…|*.doc;*.docx;*.rtf|PDF…|*.pdf", and Substring(1) below strips the leading
            // separator.
            string filter = "";
            if ((fileType & TelleraFileType.DOC) == TelleraFileType.DOC)
            {
                filter = filter + "|WORD 格式文件(*.doc;*.docx;*.rtf)|*.doc;*.docx;*.rtf";
            }
            if ((fileType & TelleraFileType.PPT) == TelleraFileType.PPT)
            {
                filter = filter + "|PowerPoint 文件(*.ppt;*.pptx)|*.ppt;*.pptx";
            }
            if ((fileType & TelleraFileType.XLS) == TelleraFileType.XLS)
            {
                filter = filter + "|Excel 文件(*.xls;*.xlsx)|*.xls;*.xlsx";
            }
            if ((fileType & TelleraFileType.XPS) == TelleraFileType.XPS)
            {
                filter = filter + "|XPS 格式文件(*.xps)|*.xps";
            }
            if ((fileType & TelleraFileType.PDF) == TelleraFileType.PDF)
            {
                filter = filter + "|PDF 格式文件(*.pdf)|*.pdf";
            }
            if ((fileType & TelleraFileType.IMAGE) == TelleraFileType.IMAGE)
            {
                filter = filter + "|图片文件(*.bmp;*.png;*.jpg;*.jpeg)|*.bmp;*.png;*.jpg;*.jpeg";
            }
            string filePath = FileUtils.SelectFilePath("选择文件", filter.Substring(1));
            // An empty path means the dialog was cancelled; the current content is then left as it
            // was.
            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }
            this.LoadFile(filePath);
        }

        /// <summary>
        /// 加载文件并显示内容
        /// </summary>
        /// <param name="filePath">文件路径，可本地路径，也可网络位置</param>
        public void LoadFile(string filePath)
        {
            // The format comes only from the extension. A file with an unrecognised extension
            // therefore gets the UNKNOW category and reaches the last branch, which opens it in an
            // external process instead of a viewer.
            TelleraFileFormat fileFormat = GetFileFormat(filePath);
            LoadDocument(fileFormat, (fileType) =>
            {
                if ((fileType == TelleraFileType.DOC) || (fileType == TelleraFileType.PPT) || (fileType == TelleraFileType.XLS))
                {
                    // The converted output goes to a .xps file with a random 32-character name in
                    // the client temp directory, so successive loads do not overwrite each other.
                    string xpsFile2 = StringUtils.PathCombine(ClientEntry.TempDir, StringUtils.GetRandomString(32) + ".xps");
                    if (fileType == TelleraFileType.DOC)
                    {
                        DocumentHelper.ConvertWordToXps(filePath, xpsFile2);
                    }
                    else if (fileType == TelleraFileType.XLS)
                    {
                        DocumentHelper.ConvertExcelToXps(filePath, xpsFile2);
                    }
                    else
                    {
                        DocumentHelper.ConvertPptToXps(filePath, xpsFile2);
                    }
                    XpsDocument xdoc = new XpsDocument(xpsFile2, FileAccess.Read);
                    this.officeViewer.Document = xdoc.GetFixedDocumentSequence();
                    this._xpsDocument = xdoc;
                    // filePath is rebound to the converted file, so _lastContent and later saves
                    // refer to the XPS copy. The type and format are switched to XPS to match,
                    // which makes SaveToFile offer an .xps filter.
                    filePath = xpsFile2;
                    this._lastFileType = TelleraFileType.XPS;
                    this._lastFileFormat = TelleraFileFormat.Xps;
                }
                else if (fileType == TelleraFileType.XPS)
                {
                    XpsDocument xdoc = new XpsDocument(filePath, FileAccess.Read);
                    this.officeViewer.Document = xdoc.GetFixedDocumentSequence();
                    // Stored so that the next LoadDocument call closes it.
                    this._xpsDocument = xdoc;
                }
                else if (fileType == TelleraFileType.PDF)
                {
                    pdfViewer.OpenFile(filePath);
                }
                else if (fileType == TelleraFileType.IMAGE)
                {
                    this.imgViewer.LoadFromFile(filePath);
                }
                else
                {
                    string errInfo = "";
                    // For unrecognised formats the file is opened externally, and errInfo carries
                    // the message shown on failure; _lastContent is still set to the path below.
                    if (!FileUtils.StartProcess(filePath, "", false, ref errInfo))
                    {
                        WpfCtrlUtils.ShowWarning(null, errInfo, "提示");
                    }
                }
                // Runs after every branch, so whatever filePath now points to, the original or the
                // converted file, becomes the content SaveToFile copies.
                this._lastContent = filePath;
                this.pnlNoPrompt.Visibility = Visibility.Collapsed;
            });
        }

        /// <summary>
        /// 加载内存对象并显示内容
        /// </summary>
        /// <param name="content">内存对象</param>
        /// <param name="format">内存对象的文件格式</param> 
        public void LoadBytes(byte[] content, TelleraFileFormat format)
        {
            LoadDocument(format, (fileType) =>
            {
                if ((fileType == TelleraFileType.DOC) || (fileType == TelleraFileType.PPT) || (fileType == TelleraFileType.XLS))
                {
                    string fileUuid = StringUtils.GetRandomString(32);
                    // The enum name becomes the extension, e.g. Docx gives "<32 random
                    // chars>.Docx", so the converter receives a file named for its actual format.
                    string tmpFileName = fileUuid + "." + format.ToString();
                    string filePath = StringUtils.PathCombine(ClientEntry.TempDir, tmpFileName);
                    File.WriteAllBytes(filePath, content);
                    string xpsFile;
                    if (fileType == TelleraFileType.DOC)
                    {
                        // Unlike the calls in LoadFile, these converter overloads take no output
                        // path and return the path of the XPS file they produced.
                        xpsFile = DocumentHelper.ConvertWordToXps(filePath);
                    }
                    else if (fileType == TelleraFileType.XLS)
                    {
                        xpsFile = DocumentHelper.ConvertExcelToXps(filePath);
                    }
                    else
                    {
                        xpsFile = DocumentHelper.ConvertPptToXps(filePath);
                    }
                    XpsDocument xdoc = new XpsDocument(xpsFile, FileAccess.Read);
                    this.officeViewer.Document = xdoc.GetFixedDocumentSequence();
                    this._xpsDocument = xdoc;
                    // The converted bytes are kept, so a later save writes XPS data, consistent
                    // with the format switched to Xps.
                    this._lastContent = File.ReadAllBytes(xpsFile);
                    this._lastFileType = TelleraFileType.XPS;
                    this._lastFileFormat = TelleraFileFormat.Xps;
                }
                else if (fileType == TelleraFileType.XPS)
                {
                    MemoryStream ms = new MemoryStream(content);
                    Package pk = Package.Open(ms, FileMode.Open, FileAccess.Read);
                    // The in-memory package is registered in PackageStore under a fixed pack URI
                    // so XpsDocument can resolve it. Any earlier registration under that URI is
                    // removed first, because PackageStore.AddPackage rejects a URI that is already
                    // registered.
                    Uri packageUri = new Uri("pack://InMemoryDocument.xps");
                    PackageStore.RemovePackage(packageUri);
                    PackageStore.AddPackage(packageUri, pk);
                    XpsDocument xdoc = new XpsDocument(pk, CompressionOption.Fast, packageUri.AbsoluteUri);
                    this.officeViewer.Document = xdoc.GetFixedDocumentSequence();
                    xdoc.Close();
                }
                else if (fileType == TelleraFileType.PDF)
                {
                    // The PDF viewer takes a path, so the bytes are first written to a randomly
                    // named temp file.
                    string filePath = StringUtils.PathCombine(ClientEntry.TempDir, StringUtils.GetRandomString(32) + ".pdf");
                    File.WriteAllBytes(filePath, content);
                    this.pdfViewer.OpenFile(filePath);
                }
                else if (fileType == TelleraFileType.IMAGE)
                {
                    MemoryStream ms = new MemoryStream(content);
                    this.imgViewer.LoadFromStream(ms);
                }
                else
                {
                    // Undefined or unmatched formats throw here, after LoadDocument has already
                    // cleared the previous content and hidden the viewers.
                    throw new TelleraException("暂不支持此方法！");
                }
                // Only the Office branch sets _lastContent itself; every other branch stores the
                // original bytes here.
                if (this._lastContent == null)
                {
                    this._lastContent = content;
                }
                this.pnlNoPrompt.Visibility = Visibility.Collapsed;
            });
        }

        /// <summary>
        /// 保存到文件，接收用户浏览到的目标位置
        /// </summary>
        public bool SaveToFile()
        {
            // Undefined means nothing is loaded or the last call was a reset, so no dialog is
            // shown.
            if (_lastFileFormat == TelleraFileFormat.Undefined)
            {
                return false;
            }
            string filter = "";
            switch (_lastFileFormat)
            {
                case TelleraFileFormat.Doc:
                    filter = "WORD 格式文件(*.doc)|*.doc";
                    break;
                case TelleraFileFormat.Docx:
                    filter = "WORD 格式文件(*.docx)|*.docx";
                    break;
                case TelleraFileFormat.Rtf:
                    filter = "WORD 格式文件(*.rtf)|*.rtf";
                    break;
                case TelleraFileFormat.Ppt:
                    filter = "PowerPoint 文件(*.ppt)|*.ppt";
                    break;
                case TelleraFileFormat.Pptx:
                    filter = "PowerPoint 文件(*.pptx)|*.pptx";
                    break;
                case TelleraFileFormat.Xls:
                    filter = "Excel 文件(*.xls)|*.xls";
                    break;
                case TelleraFileFormat.Xlsx:
                    filter = "Excel 文件(*.xlsx)|*.xlsx";
                    break;
                case TelleraFileFormat.Xps:
                    filter = "XPS 格式文件(*.xps)|*.xps";
                    break;
                case TelleraFileFormat.Pdf:
                    filter = "PDF 格式文件(*.pdf)|*.pdf";
                    break;
                case TelleraFileFormat.Bmp:
                    filter = "位图格式文件(*.bmp)|*.bmp";
                    break;
                case TelleraFileFormat.Png:
                    filter = "PNG 图片文件(*.png)|*.png";
                    break;
                // Jpg, Jpeg and any other format not listed above fall to the JPEG filter.
                default:
                    filter = "JPEG 图片文件(*.jpg;*.jpeg)|*.jpg;*.jpeg";
                    break;
            }
            string filePath = FileUtils.SaveFilePath("保存到文件", filter);
            // A cancelled dialog yields an empty path and returns false without writing.
            if (string.IsNullOrEmpty(filePath))
            {
                return false;
            }
            return this.SaveToFile(filePath);
        }

        /// <summary>
        /// 保存到文件
        /// </summary>
        /// <param name="filePath">目标文件路径</param>
        public bool SaveToFile(string filePath)
        {
            bool isSaved = false;
            if (this._lastContent is string)
            {
                string oldFilePath = (string)_lastContent;
                // The case-insensitive comparison skips the copy when the target is the loaded
                // file itself, so a file is never copied onto itself. Example: saving to
                // "C:\A.xps" while "c:\a.xps" is loaded copies nothing but still reports success.
                if (string.Compare(filePath, oldFilePath, true) != 0)
                {
                    // Called with the overwrite flag, so an existing target is replaced.
                    File.Copy(oldFilePath, filePath, true);
                }
                isSaved = true;
            }
            else if (this._lastContent is byte[])
            {
                byte[] content = (byte[])_lastContent;
                File.WriteAllBytes(filePath, content);
                isSaved = true;
            }
            // Only false when _lastContent is null, which is the case after a reset.
            return isSaved;
        }

        /// <summary>
        /// 保存到内存对象
        /// </summary>
        /// <param name="content">输出文件内容</param>
        public bool SaveToBytes(out byte[] content)
        {
            content = null;
            bool r = false;
            // Path-backed content is read from disk at call time, so the bytes reflect the file as
            // it is at that moment.
            if (this._lastContent is string)
            {
                string filePath = (string)_lastContent;
                content = File.ReadAllBytes(filePath);
                r = true;
            }
            else if (this._lastContent is byte[])
            {
                byte[] tmpContent = (byte[])_lastContent;
                // The stored array itself is handed out, not a copy, so changes the caller makes
                // to it also change what later saves write.
                content = tmpContent;
                r = true;
            }
            return r;
        }
    }
}
