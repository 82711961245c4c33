/*
 * Shows a header text with an edit button that appears while the mouse is over it. Clicking the
 * button swaps the label for a text box, and losing focus swaps it back. The control is its own
 * DataContext and raises PropertyChanged for Header. BeginEdit and EndEdit run the same switches
 * as the click and lost-focus handlers.
 */
using System.ComponentModel;

using Dorsavo;
namespace Dorsavo.Business
{
    /// <summary>
    /// CodeTreeHeaderControl.xaml 的交互逻辑
    /// </summary>
    public sealed partial class CodeTreeHeaderControl : System.Windows.Controls.Grid, INotifyPropertyChanged
    {
        /// <summary>
        /// 构造函数。
        /// </summary>
        /// <param name="header">标题文本。</param>
        public CodeTreeHeaderControl(string header)
        {
            InitializeComponent();
            // Makes this instance the binding source, so bindings in the markup resolve against
            // its own properties such as Header.
            this.DataContext = this;

            Header = header;
        }

        private string _header;

        /// <summary>
        /// 获取或设置标题文本。
        /// </summary>
        public string Header
        {
            get
            {
                return _header;
            }
            set
            {
                // Null is stored as an empty string, so Header never returns null. The
                // notification fires on every set, even when the text is unchanged.
                _header = value ?? "";
                Notify("Header");
            }
        }

        /// <summary>
        /// 开始编辑。
        /// </summary>
        public void BeginEdit()
        {
            // The click handler never reads sender or e, so passing null works.
            btnHeader_Click(null, null);
        }

        /// <summary>
        /// 结束编辑。
        /// </summary>
        public void EndEdit()
        {
            // Only swaps the text box back to the label; nothing is committed here.
            edtHeader_LostFocus(null, null);
        }

        /// <summary>
        /// 属性修改事件。
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// 属性修改通知。
        /// </summary>
        /// <param name="propertyName">属性名称。</param>
        private void Notify(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        // 鼠标移入
        private void pnlHeader_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            btnHeader.Visibility = System.Windows.Visibility.Visible;
        }

        // 鼠标移出
        private void pnlHeader_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Hidden, unlike Collapsed, keeps the button's layout space, so the header does not
            // shift as the mouse enters and leaves.
            btnHeader.Visibility = System.Windows.Visibility.Hidden;
        }

        // 点击编辑按钮
        private void btnHeader_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            lblHeader.Visibility = System.Windows.Visibility.Hidden;
            edtHeader.Visibility = System.Windows.Visibility.Visible;
            // Focusing the text box means the later loss of focus raises LostFocus, which switches
            // back to the label.
            edtHeader.Focus();
        }

        // 文本框取消焦点
        private void edtHeader_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            edtHeader.Visibility = System.Windows.Visibility.Hidden;
            lblHeader.Visibility = System.Windows.Visibility.Visible;
        }
    }
}
