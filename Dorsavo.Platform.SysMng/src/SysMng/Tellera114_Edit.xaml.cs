/*
 * Modal dialog that adds or edits one category item held in a DynamicData entity. ShowForm builds
 * the window, and SelfInit sets the labels, the flag list and the title from the edit mode, then
 * binds the entity. PageLoaded makes the code read-only and sets the data context. On submit the
 * name and code are validated, a new item's key is checked for duplicates, and DataSaves writes
 * the entity before the dialog closes with true.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit;
using Dorsavo;
using Dorsavo.Windows;
using Dorsavo.Controls;
using Dorsavo.DataSource;
using Dorsavo.DataEntity;
using Dorsavo.Common;
using Dorsavo.Query;
using Dorsavo.Utils;
using Dorsavo.Business;
using Dorsavo.Collections;
using Dorsavo.Converter;
using System.Linq.Expressions;

namespace Dorsavo.Platform.SysMng
{
    public partial class Tellera114_Edit : DialogWindow
    {
        #region 界面参数变量
        private string _customColName;
        private int _editType;
        private DynamicData _dataRow;

        /// <summary>
        /// The constructor takes editType before customColName, the reverse of this method's order;
        /// the result is true after a successful submit.
        /// </summary>
        public static bool ShowForm(System.Windows.Window owner, string customColName, int editType, DynamicData dataRow)
        {
            Tellera114_Edit frm = new Tellera114_Edit(editType, customColName, dataRow);
            return frm.ShowDialog(owner);
        }
        #endregion

        #region 客户端代码
        internal Tellera114_Edit(int editType, string customColName, DynamicData dataRow)
        {
            InitializeComponent();
            SelfInit(editType, customColName, dataRow);
        }

        private void SelfInit(int editType, string customColName, DynamicData dataRow)
        {
            _customColName = customColName;
            _editType = editType;
            _dataRow = dataRow;

            // A blank customColName hides the custom category row by setting its height to 0.
            if (!string.IsNullOrWhiteSpace(customColName))
            {
                //设置自定义类别
                this.lblCustomCol.Text = customColName;
            }
            else
            {
                //隐藏
                this.rdCustomCol.Height = new GridLength(0);
            }

            //实现码表
            ManageFlagToDescConverter.FillItems(this.cmbFlag.Items, 
                DbValueConvert.ToInt32(dataRow["MANAGE_FLAG"], 0));

            //设置标题和编码掩码
            if (editType == 1)
            {
                this.Title += " - 增加下级";
            }
            else
            {
                this.Title += " - 修改";
            }

            //绑定DataRow
            this.DataEntities.Add(dataRow);

            //设置掩码
            this.lblCodeMask.Text+= DbUtils.GetCodeRuleMask("333333");
        }
        #endregion

        #region 控件事件代码
        protected override void PageLoaded(RoutedEventArgs e)
        {
            this.edtCode.IsReadOnly = true;
            this.grdData.DataContext = _dataRow;
        }

        protected override void btnSubmitClick()
        {
            //简单验证
            if (string.IsNullOrWhiteSpace(DbValueConvert.ToString(_dataRow["CATEGORY_NAME"], "")))
            {
                WpfCtrlUtils.ShowWarning(this, "请输入类别名称！");
                return;
            }
            // The code is read from the text box and must fit the same rule whose mask is shown on
            // the form.
            string catCode = this.edtCode.Text;
            if (!DbUtils.VerifyCodeValue("333333", catCode))
            {
                WpfCtrlUtils.ShowWarning(this, "类别编码不符合编码规则！");
                this.edtCode.Focus();
                return;
            }
            //代码已经存在，不允许
            if (_editType == 1)
            {
                Dictionary<string, string> keyFlds = new Dictionary<string, string>();
                keyFlds.Add("TYPE_ID", DbValueConvert.ToString(_dataRow["TYPE_ID"], ""));
                // ENT_CODE is cast directly, so the entity must already hold a string there.
                keyFlds.Add("ENT_CODE", (string)_dataRow["ENT_CODE"]);
                keyFlds.Add("CATEGORY_CODE", catCode);

                // The key is TYPE_ID, ENT_CODE and CATEGORY_CODE together, checked in add mode
                // only.
                if (DbUtils.IsDbKeyExists("SYS_CATEGORY_ITEMS", keyFlds))
                {
                    WpfCtrlUtils.ShowWarning(this, "分类编码已经存在！");
                    this.edtCode.Focus();
                    return;
                }
            }
            //验证通过
            this.ShowWaitPrompt("");
            try
            {
                this.DataSaves(0, "", "");

                this.IsDataModified = false;
                this.DialogResult = true;
            }
            catch (Exception ex)
            {
                // On failure the wait prompt is closed and the dialog stays open for correction.
                this.CloseWaitPrompt();
                this.ShowWarning(ex.Message);
            }
        }

        protected override void btnCnacelClick()
        {
            this.DialogResult = false;
        }
        #endregion
    }
}
