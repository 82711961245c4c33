/*
 * Lets the user bind a car record to one of its enterprise's device phone numbers, or clear the
 * binding. On load, the combo gets an empty-valued unbind entry followed by each DEVICEPHONE the
 * service returns for the record's ENT_CODE. Submit asks for confirmation when that empty value is
 * chosen and runs BindCarDevicePhone in the background. On completion it writes the new number
 * into the passed entity and closes with a true result.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using Dorsavo.Common;
using Dorsavo.Controls;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.Utils;
using Dorsavo.Windows;
using Dorsavo.CarSteward.Services;

namespace Dorsavo.CarSteward.Business
{
    /// <summary>
    /// Tellera3201_Bind.xaml 的交互逻辑
    /// </summary>
    public partial class Tellera3201_Bind : DialogWindow
    {
        /// <summary>
        /// The caller's entity, shown as is and updated in place only after the bind completes.
        /// </summary>
        private DynamicData _memberEntity;

        public Tellera3201_Bind(DynamicData memberEntity)
        {
            InitializeComponent();

            _memberEntity = memberEntity;
        }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            this.grdBaseData.DataContext = _memberEntity;

            // A missing ENT_CODE becomes an empty string before the device query.
            string entCode = DbValueConvert.ToString(_memberEntity["ENT_CODE"], "");
            TelleraDataTable deviceTable = ECS_Member_Service.QueryEntOutDevices(entCode);
            List<TextValueItem> deviceDatas = new List<TextValueItem>();
            // Always the first entry; its empty value is what submit treats as a request to
            // unbind.
            TextValueItem logoptItem = new TextValueItem("<解绑现有设备号>", "");
            deviceDatas.Add(logoptItem);
            foreach (DataRow dvRow in deviceTable.Rows)
            {
                // The phone number serves as both the shown text and the value.
                logoptItem = new TextValueItem((string)dvRow["DEVICEPHONE"], (string)dvRow["DEVICEPHONE"]);
                deviceDatas.Add(logoptItem);
            }
            this.cmbNewDevicePhone.ItemsSource = deviceDatas;
        }

        protected override void btnSubmitClick()
        {
            TextValueItem selItem = this.cmbNewDevicePhone.SelectedItem as TextValueItem;
            if (selItem == null)
            {
                base.ShowWarning("需选择要绑定的设备号！");
                return;
            }
            string newDevicePhone = DbValueConvert.ToString(selItem.Value, "");
            // Only the empty value triggers the question; answering No cancels, while Yes
            // continues with an empty number, which unbinds.
            if (string.IsNullOrEmpty(newDevicePhone) && (base.ShowQuestion("新设备号为空时将解绑原设备号，确定解绑吗？", "", MessageBoxButton.YesNo) == MessageBoxResult.No))
            {
                return;
            }

            // Read on the UI side so the background delegate only uses captured locals.
            string carNum = DbValueConvert.ToString(_memberEntity["CAR_NUM"], "");
            base.ShowWaitPromptAsync("正在操作...",
                delegate(DoWorkEventArgs ee)
                {
                    ECS_Member_Service.BindCarDevicePhone(carNum, newDevicePhone);
                },
                delegate(RunWorkerCompletedEventArgs ee)
                {
                    // Set only in the completion callback, so the entity is unchanged while the
                    // server call is still running.
                    _memberEntity["DEVICEPHONE"] = newDevicePhone;

                    _memberEntity.AcceptChanges();
                    this.DialogResult = true;
                }
                );
        }

        protected override void btnCnacelClick()
        {
            this.DialogResult = false;
        }
    }
}
