/*
 * Annual inspection record: the edit window sets its title and creates the data control. At
 * construction the control fills the inspection-unit list with business-entity names of the
 * CarInState type. For a new record it sets END_DATE one year ahead in the owning window's row.
 */
using System;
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
using Dorsavo.HotService;

namespace Dorsavo.CarSteward.StandingBook
{
    /// <summary>
    /// ItemControl_22_Edit.xaml 的交互逻辑
    /// </summary>
    public partial class ItemControl_22_Control : UserControl
    {
        #region  构造函数

        public ItemControl_22_Control(ItemControlBase_Edit window)
        {
            this.InitializeComponent();

            SelfInit(window);
        }

        private void SelfInit(ItemControlBase_Edit window)
        {
            #region  年检单位选项

            DataTable dt = ECS_StandingBook_Service.QueryBusiEntTableForDict(
                LoginUserInfo.Current.EntCode, BusiEntType.CarInState);
            foreach (DataRow row in dt.Rows)
            {
                string text = DbValueConvert.ToString(row["BUSI_NAME"]);
                this.cmbBusiEnt.Items.Add(text);
            }

            #endregion

            // Only new records get the default; update and view keep the stored END_DATE. Example:
            // a record created now gets an end date exactly one year from now.
            if (window._editType == ItemControlBase_Edit.Const_EditType_New)
            {
                window._entityRow["END_DATE"] = DateTime.Now.AddYears(1);
            }
        }

        #endregion
    }


    public class ItemControl_22_Edit : ItemControlBase_Edit
    {
        public ItemControl_22_Edit(int editType, DataRow dataRow)
            : base(editType, dataRow)
        {
        }

        #region  虚方法

        protected override void SelfInit()
        {
            // The window's own title is set before the base setup runs.
            this.Title = "车辆年检记录";
            base.SelfInit();
        }

        public override UserControl CreateDataControl()
        {
            return new ItemControl_22_Control(this);
        }

        #endregion
    }
}
