/*
 * A dialog for editing a remark: the given text fills the box, Remark reads the box as currently
 * typed, and submit or cancel closes it with DialogResult true or false.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Dorsavo.DynamicExprs
{
    public partial class ExprRemarker : Dorsavo.Windows.DialogWindow
    {
        public ExprRemarker(string remark)
        {
            InitializeComponent();
            this.edtRemark.Text = remark;
        }

        public string Remark { get { return this.edtRemark.Text; } }

        protected override void btnSubmitClick()
        {
            DialogResult = true;
        }

        protected override void btnCnacelClick()
        {
            DialogResult = false;
        }
    }
}
