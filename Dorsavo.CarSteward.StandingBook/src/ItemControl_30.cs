/*
 * Car repair record: the edit window sets its title and creates the data control. At construction
 * the control fills the repair-unit combo with the enterprise's RepairInfo business-entity names.
 * Nothing is written to the record here, so new, update and view all start from the stored row.
 */
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Dorsavo.CarSteward.Services;
using Dorsavo.Common;
using Dorsavo.Controls;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.Utils;
using Dorsavo.Windows;

namespace Dorsavo.CarSteward.StandingBook
{
    /// <summary>
    /// ItemControl_30_Edit.xaml 的交互逻辑
    /// </summary>
    public partial class ItemControl_30_Control : UserControl
    {
        #region  构造函数

        public ItemControl_30_Control(ItemControlBase_Edit window)
        {
            this.InitializeComponent();

            SelfInit(window);
        }

        private void SelfInit(ItemControlBase_Edit window)
        {
            #region  维修单位选项

            // Names are added as plain strings, so choosing one stores only the text, not an
            // entity id.
            DataTable dt = ECS_StandingBook_Service.QueryBusiEntTableForDict(
                LoginUserInfo.Current.EntCode, BusiEntType.RepairInfo);
            foreach (DataRow row in dt.Rows)
            {
                string text = DbValueConvert.ToString(row["BUSI_NAME"]);
                this.cmbBusiEnt.Items.Add(text);
            }

            #endregion
        }

        #endregion
    }


    public class ItemControl_30_Edit : ItemControlBase_Edit
    {
        public ItemControl_30_Edit(int editType, DataRow dataRow)
            : base(editType, dataRow)
        {
        }

        #region  虚方法

        protected override void SelfInit()
        {
            // The window's own title is set before the base setup runs.
            this.Title = "车辆维修记录";
            base.SelfInit();
        }

        public override UserControl CreateDataControl()
        {
            return new ItemControl_30_Control(this);
        }

        #endregion
    }
}
