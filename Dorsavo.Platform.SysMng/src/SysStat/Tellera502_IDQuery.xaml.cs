/*
 * Runs a query filtered by organ, role or user IDs over a time range and shows the rows in a grid.
 * The constructor sets defaults: the organ radio is checked and the range runs from one month ago
 * to now. It also makes focusing any filter input check that filter's radio button. On the first
 * Loaded, the organ and role combos are filled from tables scoped to the current user, or to
 * everything for an admin. The query button sends the radio states, selected ids, user IDs and
 * both dates to the service. It binds the result and warns when the result is empty or the query
 * fails.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Dorsavo.AppService;
using Dorsavo.DataEntity;
using Dorsavo.Controls;
using Dorsavo.DataSource;
using Dorsavo.Common;
using Dorsavo.Platform.SysMng.Services;
using Dorsavo.Utils;

namespace Dorsavo.Platform.SysStat
{
    public partial class Tellera502_IDQuery : UserControl
    {
        public Tellera502_IDQuery()
        {
            InitializeComponent();

            // 用于初始化控件的值
            SelfInit();

            this.Loaded += new RoutedEventHandler(Tellera502_IDQuery_Loaded);
        }

        private void SelfInit()
        {
            rbOrgan.IsChecked = true;
            // For example, opening the control on 15 March gives a range of 15 February to the
            // current moment.
            edtLoginTime1.Value = DateTime.Now.AddMonths(-1);
            edtLoginTime2.Value = DateTime.Now;

            // With auto-generation off, the grid shows only the columns declared for it.
            dgLoginLog.AutoGenerateColumns = false;

            // The three inputs share one focus handler, which picks the radio to check by sender.
            cmbOrgan.GotFocus += new RoutedEventHandler(cmbOrgan_Enter);
            cmbRole.GotFocus += new RoutedEventHandler(cmbOrgan_Enter);
            edtUserID.GotFocus += new RoutedEventHandler(cmbOrgan_Enter);
        }

        /// <summary>
        /// Declared with EventArgs, which a RoutedEventHandler still accepts because
        /// RoutedEventArgs derives from it.
        /// </summary>
        private void cmbOrgan_Enter(object sender, EventArgs e)
        {
            if (sender == cmbOrgan)
            {
                rbOrgan.IsChecked = true;
            }
            else if (sender == cmbRole)
            {
                rbRole.IsChecked = true;
            }
            else if (sender == edtUserID)
            {
                rbUserID.IsChecked = true;
            }
        }

        private void Tellera502_IDQuery_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing makes the combos fill only once, even if the control is loaded again.
            this.Loaded -= new RoutedEventHandler(Tellera502_IDQuery_Loaded);
            // 绑定机构树
            bool bIsAdmin = LoginUserInfo.Current.IsAdmin;
            // An admin passes an empty user id to get the unscoped tables, and anyone else passes
            // their own id.
            string strUserId = LoginUserInfo.Current.IsAdmin ? "" : LoginUserInfo.Current.UserId;
            TelleraDataTable dt = GlobalService.GetOrganTable(LoginUserInfo.Current.EntCode, strUserId);
            // An admin gets root id 0, and anyone else is anchored at their own organ.
            long lUserOrganId = bIsAdmin ? 0 : LoginUserInfo.Current.OrganId;
            DbUtils.AddOrganTreeToItems(cmbOrgan.Items, dt, lUserOrganId, bIsAdmin);
            // The first item is selected only when the tree produced at least one item.
            if (cmbOrgan.Items.Count > 0)
            {
                cmbOrgan.SelectedIndex = 0;
            }

            // 绑定角色树
            TelleraDataTable dtRole = GlobalService.GetRoleTable(LoginUserInfo.Current.EntCode, strUserId);
            // The variable named for the organ is reused here to hold the role id for the role
            // tree.
            lUserOrganId = bIsAdmin ? 0 : LoginUserInfo.Current.RoleId;
            DbUtils.AddRoleTreeToItems(cmbRole.Items, dtRole, lUserOrganId, bIsAdmin);
            if (cmbRole.Items.Count > 0)
            {
                cmbRole.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Any exception, including an unset date whose .Value throws, ends in the warning box in
        /// the catch block.
        /// </summary>
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // 点击查询后调用，参数为查询select框里面的内容
                TelleraDataTable dt = SysMngMiscService.Tellera502IdQuery_btnQuery(rbOrgan.IsChecked ?? false,
                    rbRole.IsChecked ?? false, rbUserID.IsChecked ?? false,
                    DbValueConvert.ToInt64(cmbOrgan.SelectedValue, 0),
                    DbValueConvert.ToInt64(cmbRole.SelectedValue, 0),
                    edtUserID.SelectedUserIds,
                    edtLoginTime1.Value.Value, edtLoginTime2.Value.Value);
                // 用查询到的结果绑定到 dgLoginLog 控件
                dgLoginLog.ItemsSource = dt.DefaultView;
                // 如果没有数据，则弹出 查询没有数据 的消息框
                if (dt.Rows.Count == 0)
                {
                    // The empty table is still bound first, so the grid is cleared before the
                    // warning appears.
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
