/*
 * Displays one field of the form designer, bound to its field row, and raises RemoveEvent when its
 * remove image is clicked. The control does not remove itself or the row; whoever handles the
 * event must do that. Two static helpers give the default name and input hint for a FIELD_TYPE
 * value, so other designer code can label new fields without an instance.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dorsavo.CarSteward.Model.OAFlow;
using Dorsavo.Utils;

namespace Dorsavo.CarSteward.Business.Pages.OAFlow
{
    /// <summary>
    /// 表单设计中的一个字段控件: shows the name, required mark and hint of one form field row.
    /// </summary>
    public partial class Tellera3941_Control : UserControl
    {
        public Tellera3941_Control()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 字段行
        /// </summary>
        public DataRowView FieldRow { get; private set; }

        /// <summary>
        /// 删除字段事件
        /// </summary>
        public event Action<Tellera3941_Control, DataRowView> RemoveEvent;

        /// <summary>
        /// 绑定字段行
        /// </summary>
        public void SetBindData(DataRowView row)
        {
            FieldRow = row;
            // The row becomes the DataContext, so the XAML bindings read the name, required flag
            // and hint straight from the row's columns.
            this.DataContext = row;
        }

        private void imgRemove_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The event carries both the control and its row, so the handler can drop the row from
            // its table and the control from its panel.
            if (RemoveEvent != null)
                RemoveEvent(this, FieldRow);
        }

        /// <summary>
        /// 字段类型的缺省名称
        /// </summary>
        public static string FieldTypeToName(int fieldType)
        {
            // The name is the Description attribute of the enum member, for example 21 gives "金额".
            return ((TelleraFieldType)fieldType).GetEnumDescription();
        }

        /// <summary>
        /// 字段类型的缺省输入提示
        /// </summary>
        public static string FieldTypeToHint(int fieldType)
        {
            // Selection-type fields (single or multiple choice, date, department, contact) get
            // "请选择". TEXT, MULTI_TEXT, NUMBER, MONEY and any unknown number fall to "请输入".
            switch ((TelleraFieldType)fieldType)
            {
                case TelleraFieldType.MSELECT:
                case TelleraFieldType.MULVALUE:
                case TelleraFieldType.DATE:
                case TelleraFieldType.SELECT_DEPT:
                case TelleraFieldType.SELECT_CONTACT:
                    return "请选择";
                case TelleraFieldType.PROMPT_TEXT:
                    return "请输入说明文字";
                case TelleraFieldType.IMAGES:
                    return "请添加图片";
                default:
                    return "请输入";
            }
        }
    }
}
