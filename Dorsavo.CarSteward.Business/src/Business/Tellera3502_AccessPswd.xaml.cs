/*
 * Asks for the access password of a protected cloud-disk file or folder and closes with a true
 * result only when it matches.
 */
using System.Data;
using System.Windows;
using Dorsavo.DataSource;
using Dorsavo.Utils;
using Dorsavo.Windows;

namespace Dorsavo.CarSteward.Business {
    /// <summary>
    /// 对话框界面：输入公共云盘文件/目录的访问口令
    /// </summary>
    public partial class Tellera3502_AccessPswd : DialogWindow {
        /// <summary>
        /// The file row whose FILENAME is shown in the prompt and whose ACCESSPSWD holds the stored
        /// hash.
        /// </summary>
        DataRow _fileRow;   //要访问的文件/目录

        internal Tellera3502_AccessPswd(DataRow fileRow) {
            InitializeComponent();
            _fileRow = fileRow;
        }

        protected override void PageLoaded(RoutedEventArgs e) {
            lblPrompt.Text = string.Format("【{0}】设置了访问口令，请输入：", _fileRow["FILENAME"]);
            edtAccessPswd.Focus();
        }

        protected override void btnSubmitClick() {
            //口令以MD5形式保存
            string accessPswd = DbValueConvert.ToString(_fileRow["ACCESSPSWD"], "");
            // The stored value is an MD5 hash, so the typed password is hashed before the two are
            // compared. On a mismatch the dialog stays open and focus returns to the input.
            if (Algorism.MD5Digest(edtAccessPswd.Password) != accessPswd) {
                base.ShowWarning("访问口令不正确！");
                edtAccessPswd.Focus();
                return;
            }
            this.DialogResult = true;
        }

        protected override void btnCnacelClick() {
            this.DialogResult = false;
        }
    }
}
