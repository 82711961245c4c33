/*
 * Shows the oil card recharge agreement in a dialog. When the window loads, its embedded web
 * browser opens one of two policy pages on the same site, chosen by the logged-in enterprise's
 * REG_APP flag.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

using Dorsavo.Utils;
using Dorsavo.Windows;
using Dorsavo.Common;
using Dorsavo.DataEntity;

using Dorsavo.CarSteward.Services;

namespace Dorsavo.CarSteward.Business.Pages
{
    /// <summary>
    /// 油卡充值协议
    /// </summary>
    public partial class Tellera3101_OilProtocol : WindowBase
    {
        public Tellera3101_OilProtocol()
        {
            InitializeComponent();
        }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            string url = "http://www.carsteward.example/PrivacyPolicy/";
            // Only a REG_APP value that converts to 1 selects the QYGC page, and any other value
            // selects the ECS page.
            if (DataSource.DbValueConvert.ToInt32(LoginUserInfo.Current.EntInfo["REG_APP"], 0) == 1)
            {
                url += "QYGC_OilRechargePolicy.html";
            }
            else
            {
                url += "ECS_OilRechargePolicy.html";
            }

            // The page name is appended to the fixed base address, so both pages must sit in the
            // same folder.
            this.webBrowser.Navigate(url);
        }
    }
}
