/*
 * Edits one enterprise's record in a form whose grid binds to a dynamic copy of a
 * SYS_ENTERPRISEINFO row. PageLoaded fills the combos and loads the row; in view mode with no row,
 * it loads the login user's own enterprise. It also shows the stored logo. The map dialog and the
 * logo picker write into that copy. btnSubmitClick validates the form, then saves the copy and any
 * newly picked logo behind a wait prompt. Only in the completion step are the edits copied back
 * into the source row.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Dorsavo.DataSource;
using System.Data;
using Dorsavo.Utils;
using Dorsavo.Windows;
using Dorsavo.Query;
using Dorsavo.Controls;
using Dorsavo.Common;
using Dorsavo.AppService;
using Dorsavo.DataEntity;
using Dorsavo.Converter;

namespace Dorsavo.Platform.SysMng
{
    public partial class Tellera105_Control : UserControl
    {
        int OperType;      // 操作类型 0、Add 1、Modify 2、View
        System.Data.DataRow CurrentRow;     // 当前操作用户行
        /// <summary>
        /// Bound copy of CurrentRow; all form edits land here and reach CurrentRow only through
        /// CopyTo after the save.
        /// </summary>
        DynamicData EntityRow;

        public Tellera105_Control()
        {
            InitializeComponent();

            this.OperType = 2;    // 查看
        }

        /// <summary>
        /// operType follows the codes on OperType; currentRow is the row to edit, and it is written
        /// back after a save.
        /// </summary>
        public Tellera105_Control(int operType, DataRow currentRow)
        {
            InitializeComponent();

            this.OperType = operType;
            this.CurrentRow = currentRow;
        }

        /// <summary>
        /// 初始化页
        /// </summary>
        /// <param name="page"></param>
        public void PageLoaded(IPageBaseIntf page)
        {
            // License types are stored as the strings "0" and "10" and matched through
            // SelectedValuePath.
            cmbLicType.Items.Add(new TextValueItem("试用单位", "0"));
            cmbLicType.Items.Add(new TextValueItem("正式单位", "10"));
            cmbLicType.SelectedValuePath = "Value";
            cmbLicType.DisplayMemberPath = "Text";

            imgLogo.HasAdvanced = true;
            imgLogo.MaxImageSize = 100;
            imgLogo.InitShow();

            imgLogo.OnImageSelected += ImgLogo_OnImageSelected;

            // View mode locks only name, license type and day count; the other fields stay
            // editable and are still saved on submit.
            if (OperType == 2 /* View */)
            {
                edtEntName.IsReadOnly = true;
                cmbLicType.IsEnabled = false;
                edtLicDayCount.IsReadOnly = true;

                // With no row given, the login user's own enterprise is loaded, so the form
                // becomes an edit of the user's own unit and the title is changed to match.
                if (CurrentRow == null)
                {
                    TelleraDataTable srcTable = QueryService.ExecuteSelect(
                        OQL.Select(OQL.AllProperty("SYS_ENTERPRISEINFO")).From("SYS_ENTERPRISEINFO")
                        .Where(OQL.Property("ENT_CODE") == OQL.Constant(LoginUserInfo.Current.EntCode)));

                    CurrentRow = srcTable.Rows[0];
                    page.Title = "单位信息修改";
                    cmbEntType.IsEnabled = false;
                }
                else
                {
                    // The same rule applies to a passed-in row: the type of the user's own
                    // enterprise stays locked.
                    if (LoginUserInfo.Current.EntCode == (string)CurrentRow["ENT_CODE"])
                        cmbEntType.IsEnabled = false;
                }
            }

            EntityRow = DynamicBuilder.ToDynamicEntity<DynamicData>(CurrentRow);

            TelleraDataTable dtbEntType = DictIdToNameConverter.GetDictTable(7);
            // A "<无>" row with DICT_ID 0 is put at index 0 so that an enterprise can be left
            // without a type.
            DataRow newRow = dtbEntType.NewRow();
            newRow["ENT_CODE"] = LoginUserInfo.Current.EntCode;
            newRow["DICT_ID"] = 0;
            newRow["DICT_NAME"] = "<无>";
            dtbEntType.Rows.InsertAt(newRow, 0);
            cmbEntType.ItemsSource = dtbEntType.DefaultView;

            // The city tree is built from the "DORSAVO" city table, with 0 passed as the starting
            // node.
            TelleraDataTable cityTable = AppService.GlobalService.GetCityTable("DORSAVO", "");
            DbUtils.AddCityTreeToItems(cmbCityId.Items, cityTable, 0, false);

            grdEntInfo.DataContext = this.EntityRow;

            // The logo is read for the enterprise of the row being shown.
            byte[] imgBytes = Services.SysMngMiscService.Tellera105_GetEntLogo(DbValueConvert.ToString(EntityRow["ENT_CODE"], ""));
            // A null result means no stored logo, and the image control keeps its initial display.
            if (imgBytes != null)
            {
                imgLogo.ShowImagePic(imgBytes);
            }
        }

        /// <summary>
        /// 选择Logo
        /// </summary>
        /// <param name="isSelected"></param>
        /// <param name="fileName"></param>
        /// <param name="bytes"></param>
        private void ImgLogo_OnImageSelected(bool isSelected, string fileName, byte[] bytes)
        {
            if (isSelected)
            {
                // A picked logo is held in Tag until submit; a cancelled pick (isSelected false) keeps
                // the previous bytes.
                imgLogo.Tag = bytes;
            }
        }

        private void btnAddrSelect_Click(object sender, RoutedEventArgs e)
        {
            // Missing or unparsable coordinates become 0, which the dialog treats as no stored
            // position.
            double lng = DbValueConvert.ToDouble(EntityRow["ADDR_LNG"], 0);
            double lat = DbValueConvert.ToDouble(EntityRow["ADDR_LAT"], 0);
            Tellera105_AddrSelect dlg = new Tellera105_AddrSelect(lng, lat);
            // Only a confirmed dialog overwrites the coordinates and the address; cancelling keeps
            // the old values.
            if (dlg.ShowDialog() == true)
            {
                EntityRow["ADDR_LAT"] = dlg.AddrLat;
                EntityRow["ADDR_LNG"] = dlg.AddrLng;
                EntityRow["ADDRESS"] = dlg.PosAddrStr;
            }
        }


        public void btnSubmitClick(IPageBaseIntf page, Action callback)
        {
            if (!DataControlHelper.ValidateDatas(grdEntInfo))
                return;

            // Read once before the wait prompt, so the save step works on the bytes picked at
            // submit time.
            byte[] logoBytes = imgLogo.Tag as byte[];

            page.ShowWaitPromptAsync("", (ee) =>
                {
                    // Both the logo save and the completion step treat the save's result as the
                    // enterprise code.
                    ee.Result = Services.SysMngMiscService.Tellera105_SaveEntInfo(OperType, this.EntityRow);

                    // The logo is saved under the edited enterprise's code.
                    if (logoBytes != null)      // 保存Logo
                    {
                        Services.SysMngMiscService.Tellera105_SaveEntLogo(DbValueConvert.ToString(ee.Result, ""), logoBytes);
                    }
                },
                (ee) =>
                {
                    // Clearing Tag keeps a later submit from saving the same logo again.
                    imgLogo.Tag = null;
                    string entCode = DbValueConvert.ToString(ee.Result, "");
                    // A blank code marks a new enterprise, so it takes the code returned by the
                    // save; an existing code is kept.
                    if (string.IsNullOrWhiteSpace((string)EntityRow["ENT_CODE"]))
                    {
                        EntityRow["ENT_CODE"] = entCode;
                    }

                    // 更新本地库
                    EntityRow.CopyTo(CurrentRow, false);

                    // 如果是更新自己当前单位的则重新加载单位信息
                    if (entCode == LoginUserInfo.Current.EntInfo.EntCode)
                    {
                        LoginUserInfo.Current.ReloadEntInfo();
                    }

                    callback();   // 只是做刷新或关闭
                });
        }

    }
}
