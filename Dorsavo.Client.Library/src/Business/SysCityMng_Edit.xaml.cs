/*
 * Edits one region record, a DynamicData row, in a dialog window whose grid is bound directly to
 * that row. The edit type decides the title suffix, whether a duplicate-code check runs on submit,
 * and whether modified data is rolled back on close. Submit checks the name, then checks the code
 * against the rule at CodeRules[1], and in add mode checks code uniqueness. It then saves behind a
 * wait prompt and closes with DialogResult true.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using Dorsavo;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.Windows;
using Dorsavo.Utils;
namespace Dorsavo.Business
{
    /// <summary>
    /// SysCityMng_Edit.xaml 的交互逻辑
    /// </summary>
    public partial class SysCityMng_Edit : DialogWindow
    {
        private int _editType;
        private DynamicData _dataRow;

        /// <summary>
        /// 打开地区管理详细窗体。
        /// </summary>
        /// <param name="owner">父窗口。</param>
        /// <param name="editType">编辑类型（1增加子级2编辑）。</param>
        /// <param name="dataRow">地区数据。</param>
        /// <returns>点击确定按钮返回true，点击取消按钮返回false。</returns>
        public static bool ShowForm(Window owner, int editType, DynamicData dataRow)
        {
            SysCityMng_Edit frm = new SysCityMng_Edit(editType, dataRow);
            return frm.ShowDialog(owner);
        }

        /// <summary>
        /// 构造函数。
        /// </summary>
        /// <param name="editType">编辑类型（1增加子级2编辑）。</param>
        /// <param name="dataRow">地区数据。</param>
        internal SysCityMng_Edit(int editType, DynamicData dataRow)
        {
            InitializeComponent();

            SelfInit(editType, dataRow);
        }

        /// <summary>
        /// 窗体初始化。
        /// </summary>
        /// <param name="editType">编辑类型（1增加子级2编辑）。</param>
        /// <param name="dataRow">地区数据。</param>
        private void SelfInit(int editType, DynamicData dataRow)
        {
            // 获取参数
            _editType = editType;
            _dataRow = dataRow;
            // Only editType 1 is treated as adding a child. Any other value, not only 2, takes the
            // edit path here, in OnClosing and in submit.
            if (editType == 1)
            {
                Title += " - 增加子级";
            }
            else
            {
                Title += " - 修改";
            }

            // 连接数据源
            DataEntities.Add(dataRow);

            // 设置地区编码提示
            lblCodeMask.Text += DbUtils.GetCodeRuleMask(DbUtils.CodeRules[1].CodeRule);
        }

        /// <summary>
        /// 页面加载以后触发的事件。
        /// </summary>
        /// <param name="e">包含事件数据的RoutedEventArgs。</param>
        protected override void PageLoaded(RoutedEventArgs e)
        {
            // 设置地区编码文本框
            edtCityCode.IsReadOnly = true;

            // 设置数据源
            grdData.DataContext = _dataRow;
        }

        /// <summary>
        /// 正在关闭此窗口时发生。
        /// </summary>
        /// <param name="e">包含事件数据的CancelEventArgs。</param>
        protected override void OnClosing(CancelEventArgs e)
        {
            // The base handler runs first, so a cancel it sets is seen by the check below.
            base.OnClosing(e);

            // 编辑时如果没有提交撤销更改
            if (!e.Cancel && IsDataModified && _editType != 1)
            {
                // grdData is bound to the caller's row, so edits land in it directly. When the
                // close goes ahead with modified data in edit mode, RejectChanges restores the
                // row's original values; add mode leaves the row as it is.
                _dataRow.RejectChanges();
            }
        }

        /// <summary>
        /// 确定按钮点击。
        /// </summary>
        protected override void btnSubmitClick()
        {
            // 验证地区名称
            string cityName = DbValueConvert.ToString(_dataRow["CITY_NAME"], "");
            // The name is read from the row, but the code is read from the text box below. Both
            // must pass before anything is saved.
            if (string.IsNullOrWhiteSpace(cityName))
            {
                ShowWarning("请输入地区名称！");
                return;
            }

            // 验证地区编码
            string cityCode = edtCityCode.Text;
            // Uses the same CodeRules[1] rule whose mask is appended to lblCodeMask.
            if (!DbUtils.VerifyCodeValue(DbUtils.CodeRules[1].CodeRule, cityCode))
            {
                ShowWarning("地区编码不符合编码规则！");
                edtCityCode.Focus();
                return;
            }

            if (_editType == 1)
            {
                // 验证地区编码唯一性
                string entCode = DbValueConvert.ToString(_dataRow["ENT_CODE"], "");
                var keyValues = new System.Collections.Generic.Dictionary<string, string>()
                {
                    { "ENT_CODE", entCode },
                    { "CITY_CODE", cityCode }
                };
                // Uniqueness is checked per ENT_CODE and CITY_CODE pair in SYS_CITYCODE, and only
                // when adding; edits skip it.
                if (DbUtils.IsDbKeyExists("SYS_CITYCODE", keyValues))
                {
                    ShowWarning("地区编码已经存在！");
                    edtCityCode.Focus();
                    return;
                }
            }

            // 等待提示
            ShowWaitPrompt("", delegate
            {
                // 保存数据
                DataSaves(0, "");

                // 关闭窗体
                DialogResult = true;

            }, null);
        }

        /// <summary>
        /// 取消按钮点击。
        /// </summary>
        protected override void btnCnacelClick()
        {
            // Setting DialogResult closes the dialog, which runs OnClosing and can roll back
            // edits.
            DialogResult = false;
        }
    }
}
