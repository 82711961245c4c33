/*
 * Loads and saves one enterprise's automatic violation-query settings: whether querying is on, the
 * cycle in days, and the last run time. PageLoaded fills the dialog from the first row of the
 * config returned for the logged-in enterprise and locks the inputs for member level 1 or below.
 * btnSubmitClick reads the chosen values on the UI thread, saves them in the background and closes
 * with DialogResult true once the save finishes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Dorsavo.CarSteward.Business.Services;
using Dorsavo.Common;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.Platform.Controls;
using Dorsavo.Utils;
using Dorsavo.Windows;
using Xceed.Wpf.Toolkit;

namespace Dorsavo.CarSteward.Business
{
    /// <summary>
    /// 自动违章查询配置
    /// </summary>
    public partial class Tellera3205_QueryCyc : DialogWindow
    {
        public Tellera3205_QueryCyc()
        {
            InitializeComponent();
        }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            // Every field below is read from Rows[0], so the service must return at least one row.
            TelleraDataTable telleraTable = ECS_CarIntf_Service.WZCX_GetAutoQueryConfig(LoginUserInfo.Current.EntCode);

            //是否启用
            bool openState = DbValueConvert.ToBoolean(telleraTable.Rows[0]["OPEN_STATE"], false);
            if (!openState)
            {
                rbState0.IsChecked = true;
            }
            else
            {
                rbState1.IsChecked = true;
            }

            //查询周期
            edtCycDay.Value = DbValueConvert.ToInt32(telleraTable.Rows[0]["CYC_DAY"], 0);
            // The cycle has a floor of 7 days, so a stored 3, or a missing value converted to 0,
            // is shown as 7.
            if (edtCycDay.Value.Value < 7)
            {
                edtCycDay.Value = 7;
            }

            //上次查询
            DateTime lastTime = DbValueConvert.ToDateTime(telleraTable.Rows[0]["LAST_QUERYTIME"], new DateTime());
            // A missing time converts to new DateTime(), which is not later than DbMinValue, so it
            // falls through to the never-queried text.
            if (lastTime > DateUtils.DbMinValue)
            {
                lblLastQueryTime.Text = "上次自动查询时间：" + DateUtils.DateToStr(lastTime);
            }
            else
            {
                lblLastQueryTime.Text = "上次自动查询时间：<未自动查询过>";
            }

            //会员等级
            int memberLevel = DbValueConvert.ToInt32(telleraTable.Rows[0]["MEMBER_LEVEL"], 0);
            // Calling the close handler with null arguments hides the member prompt, because the
            // handler ignores its arguments.
            if (memberLevel > 1 && openState)
            {
                btnClosePrompt_Click(null, null);
            }
            // At level 1 or below the inputs are locked, so the values loaded above cannot be
            // changed.
            if (memberLevel <= 1)
            {
                rbState0.IsEnabled = false;
                rbState1.IsEnabled = false;
                edtCycDay.IsReadOnly = true;
            }
        }

        private void btnClosePrompt_Click(object sender, RoutedEventArgs e)
        {
            bdrMemberPrompt.Visibility = System.Windows.Visibility.Collapsed;
        }

        protected override void btnSubmitClick()
        {
            // A radio button's IsChecked is nullable, so an unset value counts as disabled.
            bool openState = rbState1.IsChecked ?? false;
            int cycDay = edtCycDay.Value.Value;

            // Both values are captured before this call so the background delegate does not read
            // the controls; the dialog closes only in the completion callback, after the save.
            this.ShowWaitPromptAsync("", delegate(DoWorkEventArgs ee)
            {
                ECS_CarIntf_Service.WZCX_SaveAutoQueryConfig(LoginUserInfo.Current.EntCode, openState, cycDay);
            }, delegate(RunWorkerCompletedEventArgs ee)
            {
                this.DialogResult = true;
            });
        }

        protected override void btnCnacelClick()
        {
            this.DialogResult = false;
        }
    }
}
