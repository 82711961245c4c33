/*
 * Asks for a date range before a car's ledger is printed. It shows the plate number and starts the
 * range at January 1 of the current year, ending today. Submit closes with true only when the
 * fields validate and the begin day is not after the end day; callers then read BeginDate, EndDate
 * and IsPrintTemplate.
 */
using System;
using Dorsavo.Controls;
using Dorsavo.Windows;

namespace Dorsavo.CarSteward.StandingBook.Controls
{
    /// <summary>
    /// 打印台账：选择日期范围（默认本年初至今天）
    /// </summary>
    public partial class ItemControl_1_PrintDate : DialogWindow
    {
        public ItemControl_1_PrintDate(string plateNumber)
        {
            InitializeComponent();

            lblPlateNumber.Text = "车牌号码：" + plateNumber;
            dpBeginDate.Value = new DateTime(DateTime.Now.Year, 1, 1);
            dpEndDate.Value = DateTime.Now.Date;
        }

        public DateTime BeginDate
        {
            get { return dpBeginDate.Value.Value; }
        }

        public DateTime EndDate
        {
            get { return dpEndDate.Value.Value; }
        }

        public bool IsPrintTemplate
        {
            get { return chkTemplate.IsChecked == true; }
        }

        protected override void btnSubmitClick()
        {
            if (DataControlHelper.ValidateDatas(this) == false)
            {
                return;
            }
            // Only the dates are compared, so a range that begins and ends on the same day is
            // accepted.
            if (BeginDate.Date > EndDate.Date)
            {
                this.ShowWarning("开始日期不能晚于结束日期！");
                return;
            }
            this.DialogResult = true;
        }
    }
}
