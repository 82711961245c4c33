/*
 * Builds the edit window for vehicle insurance records. ItemControl_21_Edit sets the title and
 * returns an ItemControl_21_Control from CreateDataControl, passing itself to the control. The
 * control lists business-entity names from the service query made with 3 as the second argument.
 * For a new record it sets the window entity's END_DATE one year ahead of the current moment.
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
    /// 事项控件 - 车辆保险记录 - 内容片
    /// </summary>
    public partial class ItemControl_21_Control : UserControl
    {
        public ItemControl_21_Control(ItemControlBase_Edit window)
        {
            InitializeComponent();

            this.SelfInit(window);
        }

        private void SelfInit(ItemControlBase_Edit window)
        {
            DataTable busiTable = ECS_StandingBook_Service.QueryBusiEntTableForDict(LoginUserInfo.Current.EntCode, 3);
            foreach (DataRow row in busiTable.Rows)
            {
                // Only the name text is added, in row order; the combo keeps no link to the row or
                // its key.
                string busiName = DbValueConvert.ToString(row["BUSI_NAME"], "");

                this.cmbBusiEnt.Items.Add(busiName);
            }

            // Existing records are left untouched; only a new one gets an END_DATE one year from
            // now, including the current time of day.
            if (window._editType == ItemControlBase_Edit.Const_EditType_New)
            {
                window._entityRow["END_DATE"] = DateTime.Now.AddYears(1);
            }
        }
    }

    /// <summary>
    /// 事项控件 - 车辆保险记录 - 编辑窗口
    /// </summary>
    public class ItemControl_21_Edit : ItemControlBase_Edit
    {
        public ItemControl_21_Edit(int editType, DataRow dataRow)
            : base(editType, dataRow)
        {
        }

        protected override void SelfInit()
        {
            base.Title = "车辆保险记录";

            base.SelfInit();
        }

        /// <summary>
        /// Passing this window lets the control inspect _editType and fill _entityRow.
        /// </summary>
        public override UserControl CreateDataControl()
        {
            return new ItemControl_21_Control(this);
        }
    }
}
