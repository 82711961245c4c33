/*
 * Traffic accident record: the edit window sets its title and creates the data control. The
 * control fills two fixed lists, accident severity and share of responsibility, without any data
 * lookup. Nothing is written to the record, so edit types differ only in what the base window
 * does.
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
    /// ItemControl_31_Edit.xaml 的交互逻辑
    /// </summary>
    public partial class ItemControl_31_Control : UserControl
    {
        #region  构造函数

        public ItemControl_31_Control(ItemControlBase_Edit window)
        {
            this.InitializeComponent();

            SelfInit(window);
        }

        private void SelfInit(ItemControlBase_Edit window)
        {
            // Severity levels run from most to least serious: extraordinarily serious, major,
            // ordinary.
            this.cmbProp.Items.Add("特大事故");
            this.cmbProp.Items.Add("重大事故");
            this.cmbProp.Items.Add("一般事故");

            // Responsibility runs from full through main, equal and minor to none.
            this.cmbDuty.Items.Add("全部责任");
            this.cmbDuty.Items.Add("主要责任");
            this.cmbDuty.Items.Add("同等责任");
            this.cmbDuty.Items.Add("次要责任");
            this.cmbDuty.Items.Add("无责任");
        }

        #endregion
    }


    public class ItemControl_31_Edit : ItemControlBase_Edit
    {
        public ItemControl_31_Edit(int editType, DataRow dataRow)
            : base(editType, dataRow)
        {
        }

        #region  虚方法

        protected override void SelfInit()
        {
            this.Title = "交通事故记录";
            base.SelfInit();
        }

        public override UserControl CreateDataControl()
        {
            return new ItemControl_31_Control(this);
        }

        #endregion
    }
}
