/*
 * A dialog for recording several charges at once for one car, one reimbursed user and one charge
 * date. On load it sets the date to now, fills the user list with the enterprise's driver users,
 * and binds the charge grid to an empty batch table from the service. Save checks the car, the
 * user and the date in that order, then sends the whole table with those values to
 * BatchRecordCharge behind a wait prompt.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Dorsavo.Common;
using Dorsavo.DataEntity;
using Dorsavo.Utils;
using Dorsavo.Windows;
using Dorsavo.CarSteward.Services;
using Dorsavo.DataSource;

namespace Dorsavo.CarSteward.Business.Pages
{
    public partial class Tellera3101_Batch : WindowBase
    {
        /// <summary>
        /// Created once in PageLoaded and bound to dgChargeList through its DefaultView, so rows
        /// edited in the grid land in this table; btnSave_Click submits it as a whole.
        /// </summary>
        private TelleraDataTable _chargeTable;

        public Tellera3101_Batch()
        {
            InitializeComponent();
        }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            dpChargeTime.Value = DateTime.Now;

            TelleraDataTable table = ECS_AppService.QueryDriverUserTable(LoginUserInfo.Current.EntCode);
            cmbUserList.ItemsSource = table.DefaultView;

            _chargeTable = ECS_AppService.GetBatchChargeTable();
            dgChargeList.ItemsSource = _chargeTable.DefaultView;
        }

        //保存
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            //判断车辆
            string carNum = cmbCarList.CarNum;
            // The first missing input shows its own warning and stops the save, so at most one
            // warning appears per click.
            if (string.IsNullOrEmpty(carNum))
            {
                ShowWarning("请选择车辆！");
                return;
            }

            //判断费用报销人
            DataRowView drv = cmbUserList.SelectedItem as DataRowView;
            if (drv == null)
            {
                ShowWarning("请选择费用报销人员！");
                return;
            }

            //判断时间
            if (dpChargeTime.Value == null)
            {
                ShowWarning("请选择费用日期！");
                return;
            }

            // Values are read into locals before the prompt starts, so the work delegate uses what
            // was selected at click time.
            string userId = DbValueConvert.ToString(drv["USER_ID"]);
            string userName = DbValueConvert.ToString(drv["USER_NAME"]);
            DateTime chargeTime = dpChargeTime.Value.Value;

            ShowWaitPromptAsync("保存中...", e2 =>
                                                  {
                                                      ECS_AppService.BatchRecordCharge(
                                                          LoginUserInfo.Current.EntCode, userId, userName, carNum,
                                                          chargeTime, _chargeTable);
                                                  }, e2 =>
                                                         {
                                                             // Runs only after BatchRecordCharge returns; setting
                                                             // DialogResult to true reports success to the code
                                                             // that opened this window.
                                                             ShowInformation("费用提交成功，等待审核。");
                                                             DialogResult = true;
                                                         });
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Cleared first, so Close runs with the window marked as unmodified.
            IsDataModified = false;

            Close();
        }
    }
}
