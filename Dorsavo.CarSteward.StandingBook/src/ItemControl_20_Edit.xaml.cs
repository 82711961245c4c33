/*
 * Builds the edit window for vehicle maintenance records. ItemControl_20_Edit sets the window
 * title and, through CreateDataControl, supplies an ItemControl_20_Control that is given the
 * window itself. That control fills its business-entity combo box from the service query made with
 * 2 as the second argument. When the record is new, it also presets END_DATE on the window's
 * entity row to one year after the current moment.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;

using Dorsavo.CarSteward.Services;
using Dorsavo.Common;
using Dorsavo.DataSource;

namespace Dorsavo.CarSteward.StandingBook
{
    /// <summary>
    /// 事项控件 - 车辆保养记录 - 内容片
    /// </summary>
    public partial class ItemControl_20_Control : UserControl
    {
        public ItemControl_20_Control(ItemControlBase_Edit window)
        {
            InitializeComponent();

            this.SelfInit(window);
        }

        private void SelfInit(ItemControlBase_Edit window)
        {
            DataTable busiTable = ECS_StandingBook_Service.QueryBusiEntTableForDict(LoginUserInfo.Current.EntCode, 2);
            foreach (DataRow row in busiTable.Rows)
            {
                // Each row contributes only its BUSI_NAME text, added in row order, so the combo
                // items carry no key back to the entity row.
                string busiName = DbValueConvert.ToString(row["BUSI_NAME"], "");

                this.cmbBusiEnt.Items.Add(busiName);
            }

            // Only a new record gets the default, so an existing record keeps its stored END_DATE;
            // the value keeps the current time of day as well as the date.
            if (window._editType == ItemControlBase_Edit.Const_EditType_New)
            {
                window._entityRow["END_DATE"] = DateTime.Now.AddYears(1);
            }
        }
    }

    /// <summary>
    /// 事项控件 - 车辆保养记录 - 编辑窗口
    /// </summary>
    public class ItemControl_20_Edit : ItemControlBase_Edit
    {
        public ItemControl_20_Edit(int editType, DataRow dataRow)
            : base(editType, dataRow)
        {
        }

        protected override void SelfInit()
        {
            base.Title = "车辆保养记录";

            base.SelfInit();
        }

        /// <summary>
        /// The control gets this window so it can read _editType and write defaults into
        /// _entityRow.
        /// </summary>
        public override UserControl CreateDataControl()
        {
            return new ItemControl_20_Control(this);
        }
    }
}
