/*
 * Edit dialog for other-expense records, with no data control of its own. It sets its title before
 * the base appends the edit mode, for example 其他费用登记 - 修改.
 */
using System.Data;

namespace Dorsavo.CarSteward.StandingBook
{
    /// <summary>
    /// 其他费用登记 - 编辑窗口；只有车辆和日期，没有自己的数据控件
    /// </summary>
    public class ItemControl_12_Edit : ItemControlBase_Edit
    {
        public ItemControl_12_Edit(int editType, DataRow dataRow)
            : base(editType, dataRow)
        {
        }

        protected override void SelfInit()
        {
            this.Title = "其他费用登记";
            base.SelfInit();
        }
    }
}
