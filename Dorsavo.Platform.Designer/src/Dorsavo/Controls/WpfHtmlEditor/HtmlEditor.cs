// Stand-in for the HTML editor library (Dorsavo.Controls.WpfHtmlEditor) that is not here: the bulletin
// HTML is edited as plain text and, read-only, shown in the WebBrowser.
using System.Windows;
using System.Windows.Controls;

namespace Dorsavo.Controls.WpfHtmlEditor
{
    /// <summary>
    /// HTML内容编辑框：可编辑时编辑HTML文本，只读时以浏览器显示HTML
    /// </summary>
    public class HtmlEditor : UserControl
    {
        /// <summary>
        /// The editor always exists and stays the Content except while read-only.
        /// </summary>
        private readonly TextBox _edtHtml;
        /// <summary>
        /// Created on the first switch to read-only and reused after that.
        /// </summary>
        private WebBrowser _browser;
        /// <summary>
        /// Holds the HTML shown while read-only; the setters keep it non-null.
        /// </summary>
        private string _contentHtml = string.Empty;
        private bool _isReadOnly;

        public HtmlEditor()
        {
            _edtHtml = new TextBox();
            _edtHtml.AcceptsReturn = true;
            _edtHtml.AcceptsTab = true;
            _edtHtml.TextWrapping = TextWrapping.Wrap;
            _edtHtml.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            this.Content = _edtHtml;
        }

        /// <summary>
        /// HTML内容
        /// </summary>
        public string ContentHtml
        {
            // While editable, the live TextBox text is returned, so unsaved typing is included.
            get { return _isReadOnly ? _contentHtml : _edtHtml.Text; }
            set
            {
                _contentHtml = value ?? string.Empty;
                _edtHtml.Text = _contentHtml;
                if (_isReadOnly)
                {
                    ShowHtml();
                }
            }
        }

        /// <summary>
        /// 只读时显示HTML，不能编辑
        /// </summary>
        public bool IsReadOnly
        {
            get { return _isReadOnly; }
            set
            {
                if (_isReadOnly == value) return;
                if (value)
                {
                    // Takes the typed text before swapping Content, so edits made before locking
                    // are kept.
                    _contentHtml = _edtHtml.Text;
                    _isReadOnly = true;
                    if (_browser == null)
                    {
                        _browser = new WebBrowser();
                    }
                    this.Content = _browser;
                    ShowHtml();
                }
                else
                {
                    _isReadOnly = false;
                    // Puts the stored HTML back, since ContentHtml may have been set while
                    // read-only.
                    _edtHtml.Text = _contentHtml;
                    this.Content = _edtHtml;
                }
            }
        }

        /// <summary>
        /// Hides UIElement.Focus, so only calls made through an HtmlEditor reference reach the
        /// TextBox.
        /// </summary>
        public new bool Focus()
        {
            return _isReadOnly ? base.Focus() : _edtHtml.Focus();
        }

        /// <summary>
        /// Called only while read-only, by which time _browser has already been created.
        /// </summary>
        private void ShowHtml()
        {
            // NavigateToString takes no empty text.
            _browser.NavigateToString(_contentHtml.Length == 0 ? "<html></html>" : _contentHtml);
        }
    }
}
