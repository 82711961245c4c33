/*
 * Edits one SYS_USER record in a dialog whose behaviour depends on an edit-type value: add,
 * modify, self-service or read-only view. ShowForm builds the dialog from a user entity and organ
 * and role tables supplied by the caller. The parameterless constructor instead serves the
 * logged-in user, whose row and tables are queried in LoadUserData. PageLoaded sets the title and,
 * for adds, reads how new user IDs are obtained, then runs LoadUserData to bind the controls. On
 * submit, btnSubmitClick checks the ID, phone, email and password, uploads any chosen head picture
 * and then saves, so the picture's file name is written with the row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;

using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.Query;
using Dorsavo.AppService;
using Dorsavo.Utils;
using Dorsavo.Common;
using Dorsavo.Controls;
using Dorsavo.Converter;
using Dorsavo.Windows;

namespace Dorsavo.Platform.SysRight
{
    /// <summary>
    /// 用户资料编辑
    /// </summary>
    public partial class Tellera203_Edit : DialogWindow
    {
        /// <summary>
        /// Placeholder put in the password box by LoadUserData; if the box still holds exactly this
        /// value on submit, USER_PSWD is left as it was.
        /// </summary>
        private String _dummyPassword = Dorsavo.Utils.StringUtils.GetRandomString(16);
        private Int32 _editType;
        private DynamicData _userEntity;

        private DataTable _organTable;
        private DataTable _roleTable;

        private Boolean _isShowRole;
        private Boolean _isShowOrgan;
        /// <summary>
        /// Read from configuration when adding. With 0, IDs come from the USER_ID sequence and the
        /// ID box is read-only; with any other value the user may type an ID, which is checked
        /// against SYS_USER on submit.
        /// </summary>
        private Int32 _userIdNewType;

        /// <summary>
        /// 显示对话框
        /// </summary>
        public static Boolean ShowForm(Int32 editType, DynamicData userEntity, DataTable organTable, DataTable roleTable,
            Boolean isShowRole = true, Boolean isShowOrgan = true)
        {
            Tellera203_Edit dialog = new Tellera203_Edit(editType, userEntity, organTable, roleTable, isShowRole, isShowOrgan);
            Boolean? dialogResult = dialog.ShowDialog();
            // ShowDialog returns a nullable Boolean, so a null result counts as false, the same as
            // cancelling.
            if (dialogResult == true)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// I: 构造函数
        /// </summary>
        private Tellera203_Edit(Int32 editType, DynamicData userEntity, DataTable organTable, DataTable roleTable,
            Boolean isShowRole, Boolean isShowOrgan)
        {
            InitializeComponent();
            _editType = editType;
            _userEntity = userEntity;

            _organTable = organTable;
            _roleTable = roleTable;
            _isShowRole = isShowRole;
            _isShowOrgan = isShowOrgan;
        }

        /// <summary>
        /// I: 构造函数(仅用于修改自身资料)
        /// </summary>
        public Tellera203_Edit()
        {
            InitializeComponent();
            // Used without ShowForm, so _isShowRole and _isShowOrgan keep their default false and
            // LoadUserData keeps the organ, role and headship rows hidden; the entity and tables
            // are also loaded there.
            _editType = (Int32)DataEntity.EnumDataEntityOper.SELF;
            rdOrgan.Height = new GridLength(0);
            rdRole.Height = new GridLength(0);
            rdHeadship.Height = new GridLength(0);
            cbAuthorizeHandon.Visibility = Visibility.Collapsed;
            cbIsOrganLeader.Visibility = Visibility.Collapsed;
            lblPswdPrompt.Visibility = Visibility.Collapsed;
        }

        #region 重载

        /// <summary>
        /// O: 窗口装载
        /// </summary>
        protected override void PageLoaded(RoutedEventArgs e)
        {
            // Adds Remove to the picture control's button flags and hooks selection, so chosen
            // bytes reach UploadHeadPic through the entity's LocalTag.
            imgHeadPic.ImageButtons |= Dorsavo.Controls.ImageButtons.Remove;
            imgHeadPic.OnImageSelected += ImgHeadPic_OnImageSelected;
            lblUserIdPrompt.Visibility = Visibility.Collapsed;

            if (_editType == (Int32)DataEntity.EnumDataEntityOper.ADD)
            {
                Title = Title + " - 增加";
                lblPswdPrompt.Visibility = Visibility.Visible;
                
                // Element 0 of the result is a success flag and element 1 holds either the error
                // text or the value; a failure aborts loading with an exception, and "0" is passed
                // as the default.
                List<Object> result = GlobalService.GetConfigValue(10L, LoginUserInfo.Current.EntCode, "0");
                if ((Boolean)result[0] == false)
                    throw new TelleraException((String)result[1]);
                // With 0 as the fallback for an unconvertible value, the dialog falls back to
                // sequence IDs, which also makes the prompt label visible.
                _userIdNewType = DbValueConvert.ToInt32(result[1], 0);
                if (_userIdNewType == 0)
                {
                    lblUserIdPrompt.Visibility = Visibility.Visible;
                }
            }
            else if (_editType == (Int32)DataEntity.EnumDataEntityOper.MODIFY)
            {
                Title = Title + " - 修改";
            }
            else if (_editType == (Int32)DataEntity.EnumDataEntityOper.SELF)
            {
                Title = "用户信息 - " + LoginUserInfo.Current.UserName;
            }
            else
            {
                Title = Title + " - 查看";
            }

            if (LoginUserInfo.Current.IsAdmin == false)
            {
                cbAuthorizeHandon.Visibility = Visibility.Collapsed;   // 只有系统管理员才允许修改
            }

            // Loading runs behind a wait prompt with an empty message, after the title and
            // visibility settings above are in place.
            ShowWaitPrompt(String.Empty, LoadUserData);
        }
        /// <summary>
        /// 选择图片事件
        /// </summary>
        private void ImgHeadPic_OnImageSelected(Boolean isSelected, String fileName, Byte[] imgBytes)
        {
            // Selection state lives on the entity's LocalTag and is created on first use, so
            // UploadHeadPic can read it from the same entity at submit time.
            var imgInfo = _userEntity.LocalTag as Dorsavo.Controls.TagImgInfo;
            if (imgInfo == null)
            {
                _userEntity.LocalTag = imgInfo = new Dorsavo.Controls.TagImgInfo();
            }
            imgInfo.HasSelected = isSelected;
            imgInfo.ImgContent = imgBytes;
        }

        /// <summary>
        /// O: 提交
        /// </summary>
        protected override void btnSubmitClick()
        {
            // Control-level validation across the whole tab control comes first; a failure stops
            // submission before any database query.
            if (DataControlHelper.ValidateDatas(tabControl1) == false)
            {
                return;
            }

            // 用户ID的相关验证
            String userid = DbValueConvert.ToString(_userEntity["USER_ID"], "");
            if (_editType == (Int32)DataEntity.EnumDataEntityOper.ADD)
            {
                // A sequence ID is taken when IDs are not user-entered, or when the user left the
                // box blank; for example, type 1 with an empty box still gets a sequence ID.
                if (_userIdNewType == 0 || String.IsNullOrWhiteSpace(userid))
                {
                    List<Object> result = GlobalService.GetSequenceMaxId((Int32)EnumSequenceDef.USER_ID);
                    if ((Boolean)result[0] == false)
                        throw new TelleraException((String)result[1]);

                    _userEntity["USER_ID"] = userid = ((String)result[1]);  // 先提前获取ID
                }
                else
                {
                    Dictionary<String, String> keys = new Dictionary<String, String> { { "USER_ID", userid } };
                    // A typed ID must not already exist in SYS_USER; otherwise the ID box is
                    // focused and submission stops.
                    if (DbUtils.IsDbKeyExists("SYS_USER", keys) == true)
                    {
                        WpfCtrlUtils.SetControlFocus(edtUserId);
                        WpfCtrlUtils.ShowWarning(this, "输入的用户 ID 已经存在！", "", MessageBoxButton.OK);
                        return;
                    }
                }

                // 若不显示行政机构或岗位, 则默认取第一项
                if (_isShowOrgan == false && DbValueConvert.ToInt64(_userEntity["ORGAN_ID"], 0L) == 0L
                     && _organTable.Rows.Count > 0)
                {
                    // This happens only when the organ row is hidden and ORGAN_ID is empty or 0;
                    // an empty organ table leaves ORGAN_ID unset.
                    _userEntity["ORGAN_ID"] = _organTable.Rows[0]["ORGAN_ID"];
                }
                if (_isShowRole == false && DbValueConvert.ToInt64(_userEntity["ROLE_ID"], 0L) == 0L
                     && _roleTable.Rows.Count > 0)
                {
                    _userEntity["ROLE_ID"] = _roleTable.Rows[0]["ROLE_ID"];
                }
            }

            // 手机号码的验证
            String mobilePhoneNum = DbValueConvert.ToString(_userEntity["MOBILEPHONE"], "");
            if (String.IsNullOrWhiteSpace(mobilePhoneNum) == false)
            {
                // A blank number skips these checks entirely; only a non-blank number is
                // format-checked and then tested for duplicates.
                if (VerifyUtils.IsValidMobilePhone(mobilePhoneNum, false) == false)
                {
                    WpfCtrlUtils.SetControlFocus(edtPhone);
                    WpfCtrlUtils.ShowWarning(this, "输入的手机号码无效！", "", MessageBoxButton.OK);
                    return;
                }

                // 检测重复
                QueryNode query;
                // Modify and self edits exclude the user's own row, so keeping an unchanged number
                // is not a clash; any other edit type counts every row.
                if (_editType == (Int32)DataEntity.EnumDataEntityOper.MODIFY ||
                   _editType == (Int32)DataEntity.EnumDataEntityOper.SELF)
                {
                    query = OQL.Select(Formulas.Count(false, OQL.Property("USER_ID")))
                        .From("SYS_USER")
                        .Where(OQL.Property("MOBILEPHONE") == OQL.Constant(mobilePhoneNum)
                            & OQL.Property("USER_ID") != OQL.Constant(userid));
                }
                else
                {
                    query = OQL.Select(Formulas.Count(false, OQL.Property("USER_ID")))
                        .From("SYS_USER")
                        .Where(OQL.Property("MOBILEPHONE") == OQL.Constant(mobilePhoneNum));
                }
                if (QueryService.ExecuteScalar(query).ToInt32() > 0)
                {
                    WpfCtrlUtils.SetControlFocus(edtPhone);
                    WpfCtrlUtils.ShowWarning(this, "输入的手机号码已存在！", "", MessageBoxButton.OK);
                    return;
                }
            }

            // 邮箱地址的验证
            String mailAdress = DbValueConvert.ToString(_userEntity["EMAIL"], "");
            if (String.IsNullOrWhiteSpace(mailAdress) == false)
            {
                if (VerifyUtils.IsValidMail(mailAdress) == false)
                {
                    WpfCtrlUtils.SetControlFocus(edtEmail);
                    WpfCtrlUtils.ShowWarning(this, "输入的电子邮件无效！", "", MessageBoxButton.OK);
                    return;
                }

                // 检测重复
                QueryNode query;
                // The email duplicate check uses the same own-row exclusion as the phone check.
                if (_editType == (Int32)DataEntity.EnumDataEntityOper.MODIFY ||
                   _editType == (Int32)DataEntity.EnumDataEntityOper.SELF)
                {
                    query = OQL.Select(Formulas.Count(false, OQL.Property("USER_ID")))
                        .From("SYS_USER")
                        .Where(OQL.Property("EMAIL") == OQL.Constant(mailAdress)
                            & OQL.Property("USER_ID") != OQL.Constant(userid));
                }
                else
                {
                    query = OQL.Select(Formulas.Count(false, OQL.Property("USER_ID")))
                        .From("SYS_USER")
                        .Where(OQL.Property("EMAIL") == OQL.Constant(mailAdress));
                }
                if (QueryService.ExecuteScalar(query).ToInt32() > 0)
                {
                    WpfCtrlUtils.SetControlFocus(edtEmail);
                    WpfCtrlUtils.ShowWarning(this, "输入的电子邮件已存在！", "", MessageBoxButton.OK);
                    return;
                }
            }

            if (_editType == (Int32)DataEntity.EnumDataEntityOper.ADD ||
                _editType == (Int32)DataEntity.EnumDataEntityOper.MODIFY)
            {
                // Only add and modify touch the password, because LoadUserData disables the box in
                // SELF and VIEW. The 24-character limit applies to the plain text before
                // encryption.
                if (edtUserPswd.Password != _dummyPassword)  // 新的密码内容
                {
                    if (edtUserPswd.Password.Length > 24)
                    {
                        this.ShowWarning("密码最大长度不能超过 24 位！", "", MessageBoxButton.OK);
                        return;
                    }
                    // The entity receives only the encrypted form.
                    _userEntity["USER_PSWD"] = GlobalService.EncryptPswd(edtUserPswd.Password);
                }
            }

            // 上传头像
            UploadHeadPic(_userEntity);

            // The upload runs first, so a newly generated HEADPIC_FILENAME is saved with the row;
            // DialogResult is set only after DataSaves returns.
            ShowWaitPrompt("", () =>
            {
                DataSaves();
                if (_editType == (Int32)DataEntity.EnumDataEntityOper.SELF)
                {
                    // For a self edit, the logged-in user's cached data is refreshed from the
                    // saved entity, with USER_PSWD passed in the key array.
                    _userEntity.CopyTo(LoginUserInfo.Current.DataDict, false, new String[] { "USER_PSWD" });
                }
                DialogResult = true;
            });
        }

        /// <summary>
        /// 上传头像
        /// </summary>
        private void UploadHeadPic(DynamicData data)
        {
            // Nothing is uploaded unless the last selection callback reported a selected image.
            var imgInfo = data.LocalTag as Dorsavo.Controls.TagImgInfo;
            if (imgInfo != null && imgInfo.HasSelected == true)
            {
                String fileName = DbValueConvert.ToString(data["HEADPIC_FILENAME"], "");    // VARCHAR(80) -- 头像文件
                
                // An existing file name is reused, so a new picture replaces the file at the same
                // path; only a user without one gets a new .jpg path.
                if (String.IsNullOrEmpty(fileName))
                {
                    data["HEADPIC_FILENAME"] = fileName = Dorsavo.HotService.FileFtpService.NewFullPath(
                        ".jpg", "", 0);   // 上传图片为 jpg 格式
                }

                Dorsavo.HotService.FileFtpService.UploadToServer(fileName, imgInfo.ImgContent,
                    true, "", 0, false);
            }
        }

        /// <summary>
        /// O: 取消
        /// </summary>
        protected override void btnCnacelClick()
        {
            DialogResult = false;
        }
        #endregion

        /// <summary>
        /// I: 工作线程
        /// </summary>
        private void LoadUserData()
        {
            // 工作线程装载数据
            if (_editType == (Int32)DataEntity.EnumDataEntityOper.SELF)
            {
                // For a self-service edit, the base data is read-only and the password box is
                // disabled. The user's row is re-queried by the login user ID and replaces any
                // entity passed in, along with the organ and role tables.
                DataControlHelper.SetIsDataReadOnly(grdBaseData, true); // 基本资料不允许修改
                edtUserPswd.IsEnabled = false;
                String userid = LoginUserInfo.Current.UserId;
                try
                {
                    TelleraDataTable userTable = QueryService.ExecuteSelect(
                        OQL.Select(OQL.AllProperty("SYS_USER"))
                        .From("SYS_USER")
                        .Where(OQL.Property("USER_ID") == OQL.Constant(userid)));
                    userTable.TableName = "SYS_USER";
                    userTable.SetPrimaryKey("USER_ID");
                    // Rows[0] throws when no row matches; that error, like any query error, is
                    // only shown as a warning and loading continues.
                    _userEntity = userTable.Rows[0].ToDynamicEntity<DynamicData>();
                    _organTable = GlobalService.GetOrganTable(LoginUserInfo.Current.EntCode, userid); // 所属的行政机构
                    _roleTable = GlobalService.GetRoleTable(LoginUserInfo.Current.EntCode, userid);  // 所属的岗位
                }
                catch (Exception ex)
                {
                    ShowWarning(ex.Message, "", MessageBoxButton.OK);
                }
            }
            else if (_editType == (Int32)DataEntity.EnumDataEntityOper.VIEW)
            {
                // In read-only view, the first bottom-bar child is disabled, along with all tab
                // data, the password box and the picture.
                Bottom.Children[0].IsEnabled = false;
                DataControlHelper.SetIsDataReadOnly(tabControl1, true); // 只能查看
                edtUserPswd.IsEnabled = false;

                imgHeadPic.IsReadOnly = true;
            }

            // 数据装载

            DbUtils.AddOrganTreeToItems(cmbOrganId.Items, _organTable, 0L, false);
            DbUtils.AddRoleTreeToItems(cmbRoleId.Items, _roleTable, 0L, false);
            // The role row is hidden, with its required check off so a hidden field cannot block
            // submit, when roles are not shown, or when the table is empty but the user already
            // has a role. For example, an empty table with ROLE_ID 5 hides the row, while ROLE_ID
            // 0 keeps it.
            if (_isShowRole == false ||
                (_roleTable.Rows.Count == 0 && DbValueConvert.ToInt64(_userEntity["ROLE_ID"], 0L) > 0L))
            {
                rdRole.Height = new GridLength(0); // 不显示
                cmbRoleId.ValidateNeed = false;
            }
            else
            {
                rdRole.Height = new GridLength(32);
                cmbRoleId.ValidateNeed = true;
            }
            // Organs follow the same rule; hiding the organ row also hides headship and both organ
            // checkboxes.
            if (_isShowOrgan == false ||
                (_organTable.Rows.Count == 0 && DbValueConvert.ToInt64(_userEntity["ORGAN_ID"], 0L) > 0L))
            {
                rdOrgan.Height = new GridLength(0);
                rdHeadship.Height = new GridLength(0);
                cmbOrganId.ValidateNeed = false;
                cmbHeadShip.ValidateNeed = false;
                cbAuthorizeHandon.Visibility = Visibility.Collapsed;
                cbIsOrganLeader.Visibility = Visibility.Collapsed;
            }
            else
            {
                rdOrgan.Height = new GridLength(32);
                rdHeadship.Height = new GridLength(32);
                cmbOrganId.ValidateNeed = true;
                cmbHeadShip.ValidateNeed = true;
                // The handover checkbox stays an admin-only option even when the organ row is
                // shown.
                cbAuthorizeHandon.Visibility = LoginUserInfo.Current.IsAdmin ? Visibility.Visible : Visibility.Collapsed;
                cbIsOrganLeader.Visibility = Visibility.Visible;
            }
            cmbState.Items.Add(new Dorsavo.Utils.TextValueItem<Int32>("正常", 0));
            cmbState.Items.Add(new Dorsavo.Utils.TextValueItem<Int32>("已禁止", 1));
            cmbSex.ItemsSource = DictIdToNameConverter.GetDictTable(3).DefaultView;

            // Both grids bind to the same entity, so edits write straight into _userEntity, which
            // btnSubmitClick then reads.
            grdBaseData.DataContext = _userEntity;
            grdLinkData.DataContext = _userEntity;

            edtUserPswd.Password = _dummyPassword;   // 显示虚拟密码
            DataEntities.Add(_userEntity);
            // The ID is editable only when adding with user-entered IDs; for example, ADD with
            // type 1 focuses the ID box, and every other case focuses the name box.
            edtUserId.IsReadOnly = (_editType != (Int32)DataEntity.EnumDataEntityOper.ADD || _userIdNewType == 0);
            if (edtUserId.IsReadOnly == false)
            {
                edtUserId.Focus();
            }
            else
            {
                edtUserName.Focus();
            }

            // 头像-获取照片
            String headPic = DbValueConvert.ToString(_userEntity["HEADPIC_FILENAME"], "");
            // An existing picture is downloaded only when the row names a file.
            if (String.IsNullOrEmpty(headPic) == false)
            {
                imgHeadPic.DownloadImage(headPic);
            }
        }
    }
}
