/*
 * Runs the role statistics query over a date range and binds the returned rows to a grid. The
 * range defaults to one month ago through now when the control first loads. The query button sends
 * only the two dates to the service and warns when the table is empty or the call fails.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Dorsavo.Controls;
using Dorsavo.DataEntity;
using Dorsavo.Platform.SysMng.Services;

namespace Dorsavo.Platform.SysStat
{
    public partial class Tellera502_StateRole : UserControl
    {
        public Tellera502_StateRole()
        {
            InitializeComponent();

            // 用于初始化控件的值
            SelfInit();

            this.Loaded += new RoutedEventHandler(Tellera502_StateRole_Loaded);
        }

        private void SelfInit()
        {
            // Only the grid columns declared explicitly are displayed.
            dgLoginLog.AutoGenerateColumns = false;
        }

        private void Tellera502_StateRole_Loaded(object sender, RoutedEventArgs e)
        {
            // The handler removes itself, so reloading the control does not reset a range the user
            // has already edited.
            this.Loaded -= new RoutedEventHandler(Tellera502_StateRole_Loaded);
            // The start date is one calendar month back, so 10 May gives 10 April.
            edtLoginTime1.Value = DateTime.Now.AddMonths(-1);
            edtLoginTime2.Value = DateTime.Now;
        }
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            // An exception from the service, or from reading an empty date picker, is shown as a
            // warning instead of propagating.
            try
            {
                // 点击查询后调用，参数为查询select框里面的内容
                TelleraDataTable dt = SysMngMiscService.Tellera502StateRole_btnQuery(
                    edtLoginTime1.Value.Value, edtLoginTime2.Value.Value);
                // 用查询到的结果绑定到 dgLoginLog 控件
                dgLoginLog.ItemsSource = dt.DefaultView;
                // 如果没有数据，则弹出 查询没有数据 的消息框
                if (dt.Rows.Count == 0)
                {
                    // The warning appears after the empty table is bound, so the grid is already
                    // cleared.
                    WpfCtrlUtils.ShowWarning(this, "查询没有数据！", "", MessageBoxButton.OK);
                }
            }
            catch (Exception ex)
            {
                // 出现异常则弹出警告框，显示异常的Message
                WpfCtrlUtils.ShowWarning(this, ex.Message, "", MessageBoxButton.OK);
            }
        }
    }
}
