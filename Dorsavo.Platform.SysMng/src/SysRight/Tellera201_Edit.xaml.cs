/*
 * Edits a department row in a dialog, either as a new subordinate (edit type 1) or as a change to
 * an existing department. ShowForm builds the dialog, and SelfInit stores the row and sets the
 * title and code mask. PageLoaded binds the row to the form, and the city picker and submit
 * handler then read and write that same row. Submit checks the name, the code and, for a new row,
 * its uniqueness before calling DataSaves.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;

using Dorsavo.AppService;
using Dorsavo.Business;
using Dorsavo.Common;
using Dorsavo.Controls;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.Utils;
using Dorsavo.Windows;

namespace Dorsavo.Platform.SysRight
{
    public partial class Tellera201_Edit : DialogWindow
    {
        #region 定义属性

        /// <summary>
        /// When true, PageLoaded collapses the city row of the layout.
        /// </summary>
        private bool _isHideCity;

        /// <summary>
        /// A value of 1 means adding a subordinate; any other value is treated as modifying.
        /// </summary>
        private int _editType;

        /// <summary>
        /// Shared row: bound to grdData, written by the city picker and read on submit.
        /// </summary>
        private DynamicData _dataRow;

        /// <summary>
        /// Filled on the first city picker click and reused by later clicks without another
        /// GlobalService call.
        /// </summary>
        private DataTable _cityTable;

        #endregion


        #region 定义事件

        public static bool ShowForm(Window owner, bool isHideCity, int editType, DynamicData dataRow)
        {
            // Returns what ShowDialog reports; the submit handler sets DialogResult to true after
            // a save, and cancel sets it to false.
            return new Tellera201_Edit(isHideCity, editType, dataRow).ShowDialog(owner);
        }

        internal Tellera201_Edit(bool isHideCity, int editType, DynamicData dataRow)
        {
            InitializeComponent();
            SelfInit(isHideCity, editType, dataRow);
        }

        void SelfInit(bool isHideCity, int editType, DynamicData dataRow)
        {
            _isHideCity = isHideCity;
            _editType = editType;
            _dataRow = dataRow;

            if (editType == 1)
            {
                this.Title += " - 增加下级";
            }
            else
            {
                this.Title += " - 修改";
            }
            // Adds the row to the base dialog's DataEntities collection before anything is bound
            // or saved.
            DataEntities.Add(dataRow);

            // Appends the organ-type code rule's mask to the label, so the hint matches the rule
            // that VerifyCodeValue checks on submit.
            lblCodeMask.Text += DbUtils.GetCodeRuleMask(DbUtils.CodeRules[EMenuCodeRule.OrganType].CodeRule);
        }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            if (_isHideCity)
            {
                // A zero-height row hides the city controls without removing them from the grid.
                rdCity.Height = new GridLength(0);
            }

            // The code cannot be typed here, but submit still validates whatever text the box
            // holds.
            edtOrganCode.IsReadOnly = true;
            grdData.DataContext = _dataRow;
        }

        #endregion


        #region 定义按钮事件和方法（保存，取消）

        private void btnCitySelect_Click(object sender, RoutedEventArgs e)
        {
            if (_cityTable == null)
            {
                // Administrators pass an empty user id to GetCityTable, and other users pass their
                // own id.
                var userId = LoginUserInfo.Current.IsAdmin ? "" : LoginUserInfo.Current.UserId;
                _cityTable = GlobalService.GetCityTable(LoginUserInfo.Current.EntCode, userId);
            }

            DataRow cityRow;
            // A missing CITY_ID becomes an empty string for the picker's initial selection
            // argument.
            var cityId = DbValueConvert.ToString(_dataRow["CITY_ID"], "");
            if (DataTreeSelecter.SelectCity(this, "选择所在行政区域", _cityTable, cityId, out cityRow))
            {
                // Only a confirmed selection writes CITY_ID; cancelling the picker leaves the row
                // unchanged.
                _dataRow["CITY_ID"] = cityRow["CITY_ID"];
            }
        }

        protected override void btnSubmitClick()
        {
            var organName = DbValueConvert.ToString(_dataRow["ORGAN_NAME"], "");
            if (string.IsNullOrWhiteSpace(organName))
            {
                WpfCtrlUtils.ShowWarning(this, "请输入部门名称！");
                return;
            }

            // The code is read from the text box rather than from the row, and the box gets focus
            // when the rule check fails.
            var organCode = edtOrganCode.Text;
            if (!DbUtils.VerifyCodeValue(DbUtils.CodeRules[EMenuCodeRule.OrganType].CodeRule, organCode))
            {
                WpfCtrlUtils.ShowWarning(this, "部门编码不符合编码规则！");
                edtOrganCode.Focus();
                return;
            }

            if (_editType == 1)
            {
                // Uniqueness is checked only when adding, as the ENT_CODE and ORGAN_CODE pair in
                // SYS_ORGAN.
                var whereParams = new System.Collections.Generic.Dictionary<string, string>();
                whereParams["ENT_CODE"] = (string)_dataRow["ENT_CODE"];
                whereParams["ORGAN_CODE"] = organCode;
                if (DbUtils.IsDbKeyExists("SYS_ORGAN", whereParams))
                {
                    WpfCtrlUtils.ShowWarning(this, "部门编码已经存在！");
                    edtOrganCode.Focus();
                    return;
                }

                _dataRow["CITY_ID"] = 0;
            }

            ShowWaitPrompt("");
            try
            {
                DataSaves();
                // This line is reached only if DataSaves does not throw, and the flag is cleared
                // before the dialog closes with true.
                IsDataModified = false;
                DialogResult = true;
            }
            catch (Exception ex)
            {
                // On failure the wait prompt is closed, the exception message is shown, and the
                // dialog stays open for another attempt.
                CloseWaitPrompt();
                ShowWarning(ex.Message);
            }
        }

        protected override void btnCnacelClick()
        {
            // ShowForm then returns false.
            DialogResult = false;
        }

        #endregion
    }
}
