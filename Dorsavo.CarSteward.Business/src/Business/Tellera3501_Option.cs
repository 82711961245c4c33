/*
 * Loads the current user's private cloud-file options into this dialog and saves them back on
 * submit. PageLoaded binds the first row of the fetched table to the layout and copies the stored
 * password into the password box by hand. On submit, a new password is hashed with MD5 before
 * saving. The save runs inside a wait prompt, which also records MaxTransferCount and closes the
 * dialog with a true result.
 */
using System.Windows;
using Dorsavo.Windows;
using Dorsavo.Controls;
using Dorsavo.HotService;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using System.Data;
using System.Windows.Controls;
using Dorsavo.Utils;
using Dorsavo.CarSteward.Services;
using Dorsavo.Common;

namespace Dorsavo.CarSteward.Business {
    /// <summary>
    /// 对话框界面：个人网盘设置
    /// </summary>
    public partial class Tellera3501_Option : DialogWindow {
        internal Tellera3501_Option() {
            InitializeComponent();
        }

        public int MaxTransferCount { get; private set; }   //最大同时传输数

        protected override void PageLoaded(RoutedEventArgs e) {
            DataTable detailInfoTable = ECS_CloudFileService.GetPrivateOptions(LoginUserInfo.Current.UserId);
            // Takes Rows[0], so an empty options table throws here.
            DynamicData detailInfo = DynamicBuilder.ToDynamicEntity<DynamicData>(detailInfoTable.Rows[0]);
            LayoutRoot.DataContext = detailInfo;
            edtEntryPassword.Password = DbValueConvert.ToString(detailInfo["ENTRYPASSWORD"]);
            lblPswdPrompt.Visibility = (edtEntryPassword.Password != "" ? Visibility.Visible : Visibility.Collapsed);

            edtEntryPassword.Focus();
        }

        protected override void btnSubmitClick() {
            DynamicData detailInfo = LayoutRoot.DataContext as DynamicData;

            //获取口令是否被修改过
            string inputedPswd = edtEntryPassword.Password;
            // An empty input is passed on as an empty string, and input equal to the stored value
            // is sent unchanged, so it is not hashed twice.
            if (!string.IsNullOrEmpty(inputedPswd)) {
                string oldPswd = DbValueConvert.ToString(detailInfo["ENTRYPASSWORD"]);

                if (inputedPswd != oldPswd) {
                    // Writes the digest to both the entity and the local, which is what
                    // SetPrivateOptions receives.
                    detailInfo["ENTRYPASSWORD"] = inputedPswd = Algorism.MD5Digest(inputedPswd);
                }
            }

            base.ShowWaitPrompt("", () => {
                // MaxTransferCount is set only on a successful submit, so callers should read it
                // only after a true DialogResult.
                MaxTransferCount = DbValueConvert.ToInt32(detailInfo["TRANSFERTHREADCOUNT"]);

                ECS_CloudFileService.SetPrivateOptions(LoginUserInfo.Current.UserId, DbValueConvert.ToBoolean(detailInfo["HASENTRYPSWD"]),
                    inputedPswd, MaxTransferCount);

                this.DialogResult = true;
            });
        }

        protected override void btnCnacelClick() {
            this.DialogResult = false;
        }
    }
}
