namespace Dorsavo.DynamicExprs
{
    using System.Windows;
    using Dorsavo.Windows;

    /// <summary>
    /// ExprAddWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ExprAddWindow : DialogWindow
    {
        /// <summary>
        /// Initializes a new instance of the ExprAddWindow class.
        /// </summary>
        public ExprAddWindow()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Zero-based index of the chosen entry in cmbAddType, or -1 when nothing is selected;
        /// callers depend on the order of the combo's items.
        /// </summary>
        public int AddType
        {
            get { return cmbAddType.SelectedIndex; }
        }

        protected override void btnSubmitClick()
        {
            this.DialogResult = true;
        }

        protected override void btnCnacelClick()
        {
            this.DialogResult = false;
        }
    }
}
