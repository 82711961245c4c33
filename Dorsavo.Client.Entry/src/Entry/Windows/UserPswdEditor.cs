/*
 * Modal dialog for changing the logged-in user's password, whose ShowWindow returns the result of
 * ShowDialog. PageLoaded fills the user id and name from the current login and caps the three
 * password boxes at 24 characters. Submit validates the new password and then calls the user
 * service with the id, old and new password. A successful update sets DialogResult true, and
 * cancel sets it false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Dorsavo.Utils;
using Dorsavo.Windows;
using Dorsavo.AppService;

namespace Dorsavo.Client.Entry.Windows
{
    public partial class UserPswdEditor : DialogWindow
    {
        public static bool ShowWindow(Window owner)
        {
            UserPswdEditor win = new UserPswdEditor();
            return win.ShowDialog(owner);
        }

        private UserPswdEditor()
        {
            this.InitializeComponent();
            SelfInit();
        }

        private void SelfInit()
        {
            this.HasMinimize = false;
            this.HasMaximize = false;
        }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            edtUserId.Text = Common.LoginUserInfo.Current.UserId;
            edtUserName.Text = Common.LoginUserInfo.Current.UserName;

            this.edtOldPswd.MaxLength = 24;
            // Both new-password boxes copy the old box's limit, so changing the single value of 24
            // changes all three.
            this.edtNewPswd.MaxLength = this.edtOldPswd.MaxLength;
            this.edtNewPswd2.MaxLength = this.edtOldPswd.MaxLength;

        }

        protected override void btnSubmitClick()
        {
            // Checks run in order (empty, mismatch, then length), and each failure warns and
            // returns without touching DialogResult. The old password is not validated here; it
            // goes to UpdatePassword exactly as typed.
            if (this.edtNewPswd.Password == string.Empty)
            {
                this.ShowWarning("新密码不能为空，请输入！", string.Empty);
                return;
            }

            if (this.edtNewPswd.Password != this.edtNewPswd2.Password)
            {
                this.ShowWarning("新密码两次输入不一致，请重新输入！", string.Empty);
                return;
            }

            if (this.edtNewPswd.Password.Length > 24)
            {
                this.ShowWarning("密码最大长度不能超过 24 位！");
                return;
            }

            try
            {
                this.ShowWaitPrompt("修改密码中...");

                UserService.UpdatePassword(edtUserId.Text, edtOldPswd.Password, edtNewPswd.Password);

                this.ShowInformation("修改密码成功。");

                this.DialogResult = true;
            }
            catch (Exception ex)
            {
                // Any failure from the service, such as a rejected old password, is shown as a
                // warning, and DialogResult is left unset; finally closes the wait prompt on
                // success and failure alike.
                this.ShowWarning(ex.Message);
            }
            finally
            {
                this.CloseWaitPrompt();
            }
        }

        protected override void btnCnacelClick()
        {
            this.DialogResult = false;
        }

    }
}
