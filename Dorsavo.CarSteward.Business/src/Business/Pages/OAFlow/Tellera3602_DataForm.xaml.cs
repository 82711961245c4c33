/*
 * Builds an application form from a field-definition table, creating one input control per row in
 * the order of the table's default view and stacking them in pnlFields. SetBindForm must run
 * first: it stores the page that the other two methods use, and it rebuilds the panel on every
 * call. FieldNeedIsOK and SaveAllAttachs then walk the same panel children: the first checks
 * required fields through Tellera3602_FieldIntf, and the second starts the uploads of the picture
 * fields.
 */
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Dorsavo.CarSteward.Model.OAFlow;
using Dorsavo.Controls;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;

namespace Dorsavo.CarSteward.Business.Pages.OAFlow
{
    /// <summary>
    /// 申请表单: one Tellera3602_* field control per row of the instance's form table, in the
    /// table's order.
    /// </summary>
    public partial class Tellera3602_DataForm : UserControl
    {
        /// <summary>
        /// The page passed to the last SetBindForm call. FieldNeedIsOK shows its warnings through
        /// it, so it stays null until SetBindForm has run.
        /// </summary>
        private IPageBaseIntf _page;

        public Tellera3602_DataForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 绑定表单; a null table clears the form.
        /// </summary>
        public void SetBindForm(IPageBaseIntf page, TelleraDataTable formTable, bool isReadOnly = false)
        {
            _page = page;
            // Controls from an earlier binding are removed first, so binding twice never
            // duplicates fields.
            pnlFields.Children.Clear();
            if (formTable == null)
            {
                return;
            }

            foreach (DataRowView row in formTable.DefaultView)
            {
                FrameworkElement fieldCtrl;
                // A null or unreadable FIELD_TYPE converts to 0, which is TEXT and falls to the
                // default branch. TEXT, MULTI_TEXT, SELECT_DEPT, SELECT_CONTACT and any value
                // outside the enum all get the multi-line text box.
                switch ((TelleraFieldType)DbValueConvert.ToInt32(row["FIELD_TYPE"], 0))
                {
                    case TelleraFieldType.PROMPT_TEXT:
                        // 说明文字: only the text set in the designer is shown.
                        fieldCtrl = new TextBlock { Text = DbValueConvert.ToString(row["FIELD_HINT"], ""), TextWrapping = TextWrapping.Wrap };
                        break;
                    case TelleraFieldType.NUMBER:
                    case TelleraFieldType.MONEY:
                        fieldCtrl = new Tellera3602_Money();
                        break;
                    case TelleraFieldType.MSELECT:
                    case TelleraFieldType.MULVALUE:
                        fieldCtrl = new Tellera3602_MultiBox();
                        break;
                    case TelleraFieldType.DATE:
                        fieldCtrl = new Tellera3602_DateTime();
                        break;
                    case TelleraFieldType.IMAGES:
                        fieldCtrl = new Tellera3602_Attachs();
                        break;
                    default:
                        fieldCtrl = new Tellera3602_MultiTextBox();
                        break;
                }

                // Only controls that implement the field interface get the row and the read-only
                // flag. The PROMPT_TEXT TextBlock does not, so it takes no data and is never
                // checked.
                Tellera3602_FieldIntf fieldIntf = fieldCtrl as Tellera3602_FieldIntf;
                if (fieldIntf != null)
                {
                    fieldIntf.SetBindData(page, row, isReadOnly);
                }
                fieldCtrl.Margin = new Thickness(0, 3, 0, 3);
                pnlFields.Children.Add(fieldCtrl);
            }
        }

        /// <summary>
        /// 必填字段是否都已填写; the first field that is not names itself in a warning.
        /// </summary>
        public bool FieldNeedIsOK()
        {
            // Fields are checked in panel order, and checking stops at the first failure, so the
            // user sees only one warning at a time. An empty panel passes.
            foreach (UIElement child in pnlFields.Children)
            {
                Tellera3602_FieldIntf fieldIntf = child as Tellera3602_FieldIntf;
                string errMsg = "";
                // Each field writes its own message into errMsg, and that text becomes the
                // warning.
                if (fieldIntf != null && !fieldIntf.FieldNeedIsOK(ref errMsg))
                {
                    _page.ShowWarning(errMsg);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 上传并保存所有图片字段的附件
        /// </summary>
        public void SaveAllAttachs()
        {
            // Only picture-field controls are started. Other children are passed over.
            foreach (UIElement child in pnlFields.Children)
            {
                Tellera3602_Attachs attachs = child as Tellera3602_Attachs;
                if (attachs != null)
                {
                    attachs.StartUpAttach();
                }
            }
        }
    }
}
