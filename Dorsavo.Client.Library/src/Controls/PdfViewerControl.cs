// Stand-in for a PDF renderer: no PDF rendering library is available, so the control shows the
// file's name and opens it in the system's PDF program on request.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Dorsavo.Controls
{
    /// <summary>
    /// PDF文件显示控件
    /// </summary>
    public class PdfViewerControl : UserControl
    {
        private readonly TextBlock _text = new TextBlock { Margin = new Thickness(8), TextWrapping = TextWrapping.Wrap };
        private string _filePath;

        public PdfViewerControl()
        {
            Content = _text;
        }

        /// <summary>
        /// 清空显示
        /// </summary>
        public void LoadEmpty()
        {
            _filePath = null;
            _text.Inlines.Clear();
        }

        /// <summary>
        /// 显示指定的PDF文件
        /// </summary>
        public void OpenFile(string filePath)
        {
            LoadEmpty();
            _filePath = filePath;
            var link = new Hyperlink(new Run(System.IO.Path.GetFileName(filePath)));
            link.Click += (s, e) => System.Diagnostics.Process.Start(_filePath);
            _text.Inlines.Add(new Run("PDF 文件："));
            _text.Inlines.Add(link);
        }
    }
}
