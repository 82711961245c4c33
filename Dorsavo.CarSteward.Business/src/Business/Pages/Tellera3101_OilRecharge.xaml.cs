/*
 * Lets the user pick or type an oil card and then submit a recharge order for it. The window can
 * be opened with a card key, which pre-fills the card number, name and phone from the enterprise's
 * card table. It can also fill those fields from the card selection dialog. The recharge button is
 * enabled only while the agreement checkbox is ticked. Clicking it validates the card number and
 * phone in turn and derives the card type and order type. It then sends the order on a background
 * call and closes with a true dialog result once the call succeeds.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

using Dorsavo.Utils;
using Dorsavo.Windows;
using Dorsavo.Common;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;

using Dorsavo.CarSteward.Services;
using Dorsavo.CarSteward.Business.Services;

namespace Dorsavo.CarSteward.Business.Pages
{
    /// <summary>
    /// 油卡充值
    /// </summary>
    public partial class Tellera3101_OilRecharge : WindowBase
    {
        /// <summary>
        /// Key of the card to pre-fill on load. A value of zero or less leaves the form empty for
        /// manual entry.
        /// </summary>
        long _cardKeyId;

        public Tellera3101_OilRecharge(long cardKeyId)
        {
            InitializeComponent();

            this._cardKeyId = cardKeyId;
        }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            //根据CARD_KEY_ID取得油卡信息
            if (_cardKeyId > 0)
            {
                // The lookup is scoped to the current enterprise code. If no row comes back, the
                // fields stay blank rather than raising an error.
                TelleraDataTable dt = ECS_AppService.QueryOilCardTableForId(
                    Dorsavo.Common.LoginUserInfo.Current.EntCode, this._cardKeyId);

                if (dt.Rows.Count > 0)
                {
                    edtCardId.Text = DbValueConvert.ToString(dt.Rows[0]["CARD_NUM"], "");
                    edtCardName.Text = DbValueConvert.ToString(dt.Rows[0]["CARD_NAME"], "");
                    edtCardTel.Text = DbValueConvert.ToString(dt.Rows[0]["CARD_TEL"], "");
                }
            }
        }
        /// <summary>
        /// Keeps the recharge button in step with the checkbox. Unticking it disables the button
        /// again, so an order cannot be sent without the agreement ticked.
        /// </summary>
        private void cbWY_Click(object sender, RoutedEventArgs e)
        {
            if (cbWY.IsChecked == true)
            {
                btnRecharge.IsEnabled = true;
            }
            else
            {
                btnRecharge.IsEnabled = false;
            }
        }

        /// <summary>
        /// Each check shows a warning and returns before anything is sent. The order of checks is
        /// card number, then number format, then phone presence, then phone format.
        /// </summary>
        private void btnRecharge_Click(object sender, RoutedEventArgs e)
        {
            int cardType = 0;

            string oilCardId = edtCardId.Text.Trim();
            if (string.IsNullOrEmpty(oilCardId))
            {
                ShowWarning(
                    "请输入或选择油卡卡号！",
                    "", MessageBoxButton.OK);
                return;
            }

            // A number is accepted only with exactly 16 characters starting "90", or exactly 19
            // starting "100011". For example, a 17-character number starting "90" fails both tests
            // and reaches the warning.
            if (oilCardId.Length == 16 && oilCardId.StartsWith("90"))
            {
                //中石油
            }
            else if (oilCardId.Length == 19 && oilCardId.StartsWith("100011"))
            {
                //中石化
            }
            else
            {
                ShowWarning(
                    "请正确输入油卡卡号：\r\n" +
                    "1、中石化：以 100011 开头的 19 位卡号；\r\n" +
                    "2、中石油：以 90 开头的 16 位卡号。",
                    "", MessageBoxButton.OK);
                return;
            }

            // Format validation has already passed, so the length alone tells the two card kinds
            // apart: 16 gives type 2 and 19 gives type 1.
            if (oilCardId.Length == 16)
            {
                cardType = 2;   //中石油
            }
            else
            {
                cardType = 1;   //中石化
            }

            #region //油卡信息
            // The card name is optional and is sent as typed, even when empty.
            string gasCardName = edtCardName.Text.Trim();
            #endregion

            #region //联系方式
            string gasCardTel = edtCardTel.Text.Trim();
            if (string.IsNullOrEmpty(gasCardTel))
            {
                ShowWarning(
                    "请输入联系手机！",
                    "", MessageBoxButton.OK);
                return;
            }

            // The phone must be non-empty and must pass the mobile-number check before any order
            // type is read.
            if (!Dorsavo.Utils.VerifyUtils.IsValidMobilePhone(gasCardTel, false))
            {
                ShowWarning(
                    "输入的联系手机错误！",
                    "", MessageBoxButton.OK);
                return;
            }
            #endregion

            #region //订单类型和基本金额
            // Radio buttons rb2 to rb4 map to order types 2 to 4. Any other state, including none
            // checked, gives type 1.
            int orderType = 0;
            if (rb2.IsChecked == true)
            {
                orderType = 2;
            }
            else if (rb3.IsChecked == true)
            {
                orderType = 3;
            }
            else if (rb4.IsChecked == true)
            {
                orderType = 4;
            }
            else
            {
                orderType = 1;
            }
            #endregion

            // The service call runs inside the wait prompt's first delegate. The second delegate
            // receives its result and updates the window.
            ShowWaitPromptAsync(
                "",
                ee =>
                {
                    // All arguments are captured as locals before this point, so the background
                    // work does not read any controls.
                    ee.Result = ECS_CarIntf_Service.YKCZ_API_OnlineOrder(cardType, oilCardId, gasCardTel, gasCardName, orderType);
                },
                ee =>
                {
                    //充值提交成功
                    TelleraDataTable dt = ee.Result as TelleraDataTable;
                    // The message is built from ORDER_NAME in the first row of the returned table.
                    string prompt = (string)dt.Rows[0]["ORDER_NAME"];
                    ShowInformation(string.Format("{0}：提交成功。", prompt), "", MessageBoxButton.OK);
                    // A true dialog result closes this window and reports success to whoever
                    // opened it with ShowDialog.
                    DialogResult = true;
                },
                null);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The three fields are overwritten only when the selector returns true. Cancelling it
        /// leaves any typed values as they were.
        /// </summary>
        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            Tellera3101_OilSelect oilSelect = new Tellera3101_OilSelect();

            if (oilSelect.ShowDialog() == true)
            {
                edtCardId.Text = DbValueConvert.ToString(oilSelect.SelectedRow["CARD_NUM"], "");
                edtCardName.Text = DbValueConvert.ToString(oilSelect.SelectedRow["CARD_NAME"], "");
                edtCardTel.Text = DbValueConvert.ToString(oilSelect.SelectedRow["CARD_TEL"], "");
            }
        }

        /// <summary>
        /// Opens the agreement modally, so this window waits until the agreement is closed.
        /// </summary>
        private void TelleraLinkLabel_Click(object sender, RoutedEventArgs e)
        {
            Tellera3101_OilProtocol dlg = new Tellera3101_OilProtocol();
            dlg.ShowDialog();
        }
    }
}
