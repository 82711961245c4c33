/*
 * Refuelling registration: the edit window sets its title, runs the base setup and creates the
 * data control. At construction the control fills three lists: a fixed set of fuel grades, the
 * names of the enterprise's oil and gas station business entities, and the enterprise's oil cards.
 * Fuel grade and station are plain strings, while each card item also carries its numeric id.
 */
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Dorsavo.CarSteward.Services;
using Dorsavo.Controls;
using Dorsavo.DataEntity;
using Dorsavo.Utils;
using Dorsavo.Common;
using Dorsavo.Windows;
using Dorsavo.DataSource;

namespace Dorsavo.CarSteward.StandingBook
{
    /// <summary>
    /// ItemControl_11_Edit.xaml 的交互逻辑
    /// </summary>
    public partial class ItemControl_11_Control : UserControl
    {
        #region  构造函数

        public ItemControl_11_Control(ItemControlBase_Edit window)
        {
            this.InitializeComponent();

            // SelfInit runs after InitializeComponent because the combo boxes it fills are created
            // there.
            SelfInit(window);
        }

        private void SelfInit(ItemControlBase_Edit window)
        {
            // Petrol and diesel grades are a fixed list shown in this order, not loaded from data.
            this.cmbOilType.Items.Add("汽油 92#");
            this.cmbOilType.Items.Add("汽油 95#");
            this.cmbOilType.Items.Add("汽油 98#");
            this.cmbOilType.Items.Add("柴油 5#");
            this.cmbOilType.Items.Add("柴油 0#");
            this.cmbOilType.Items.Add("柴油 -10#");
            this.cmbOilType.Items.Add("柴油 -20#");
            this.cmbOilType.Items.Add("柴油 -35#");
            this.cmbOilType.Items.Add("柴油 -50#");

            DataTable dt = ECS_StandingBook_Service.QueryBusiEntTableForDict(
                LoginUserInfo.Current.EntCode, BusiEntType.OilGasStation);
            foreach (DataRow row in dt.Rows)
            {
                string text = DbValueConvert.ToString(row["BUSI_NAME"]);
                this.cmbBusiEnt.Items.Add(text);
            }

            #region  油卡数据 初始化

            // Each card item shows CARD_NUM and keeps CARD_ID as a long value, so a selection
            // carries the card id along with its number.
            DataTable dtOil = ECS_AppService.QueryOilCardTable_V2(LoginUserInfo.Current.EntCode, "");
            foreach (DataRow row in dtOil.Rows)
            {
                long value = DbValueConvert.ToInt64(row["CARD_ID"]);
                string text = DbValueConvert.ToString(row["CARD_NUM"]);

                this.cmbOilCard.Items.Add(new TextValueItem<long>(text, value));
            }

            #endregion
        }

        #endregion
    }


    public class ItemControl_11_Edit : ItemControlBase_Edit
    {
        public ItemControl_11_Edit(int editType, DataRow dataRow)
            : base(editType, dataRow)
        {
        }

        #region  虚方法

        protected override void SelfInit()
        {
            // The window's own title is set before the base setup runs.
            this.Title = "车辆加油登记";
            base.SelfInit();
        }

        public override UserControl CreateDataControl()
        {
            return new ItemControl_11_Control(this);
        }

        #endregion
    }
}
