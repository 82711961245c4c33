/*
 * Queries log rows by one of three criteria, organ, role or user ids, chosen with radio buttons,
 * together with a time range and an optional list of menu ids. Construction sets the defaults and
 * links each criterion input to its radio button. The Loaded handler fills the organ and role
 * combos, limited to the current user unless that user is an admin. The query button passes every
 * input to SysMngMiscService.Tellera503IdQuery_btnQuery and binds the returned table to the grid.
 * The menu button opens Tellera503_MenuTree, which writes comma-separated ids into edtMenuId.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Dorsavo.Common;
using Dorsavo.DataEntity;
using Dorsavo.AppService;
using Dorsavo.Controls;
using Dorsavo.Platform.SysMng.Services;

namespace Dorsavo.Platform.SysStat
{
    public partial class Tellera503_IDQuery : UserControl
    {
        public Tellera503_IDQuery()
        {
            InitializeComponent();
            SelfInit();
            this.Loaded += new RoutedEventHandler(Tellera503_IDQuery_Loaded);
        }

        private void SelfInit()
        {
            this.rbOrgan.IsChecked = true;
            this.edtMenuId.Text = string.Empty;
            // The default range is the month up to now.
            this.edtOperTime1.Value = DateTime.Now.AddMonths(-1);
            this.edtOperTime2.Value = DateTime.Now;

            this.dgLoginLog.AutoGenerateColumns = false;

            // All three inputs share one handler, which picks the radio button from the sender.
            this.cmbOrgan.GotFocus += new RoutedEventHandler(cmbOrgan_Enter);
            this.cmbRole.GotFocus += new RoutedEventHandler(cmbOrgan_Enter);
            this.edtUserID.GotFocus += new RoutedEventHandler(cmbOrgan_Enter);
        }

        private void cmbOrgan_Enter(object sender, EventArgs e)
        {
            if(sender == this.cmbOrgan)
                this.rbOrgan.IsChecked = true;
            else if (sender == this.cmbRole)
                this.rbRole.IsChecked = true;
            else if (sender == this.edtUserID)
                this.rbUserID.IsChecked = true;
        }

        private void Tellera503_IDQuery_Loaded(object sender, RoutedEventArgs e)
        {
            // Detaching here makes the combos fill only once, even though WPF raises Loaded again
            // whenever the control is re-added to the visual tree.
            this.Loaded -= Tellera503_IDQuery_Loaded;
            // True when the logged-in user is the admin account; both tree builders receive it.
            bool bFirstOrgan = LoginUserInfo.Current.AdminId == LoginUserInfo.Current.UserId;
            // Admins pass an empty id, other users their own id, to both GetOrganTable and
            // GetRoleTable.
            string adminId = LoginUserInfo.Current.IsAdmin ? "" : LoginUserInfo.Current.UserId;
            TelleraDataTable dtDatas = GlobalService.GetOrganTable(LoginUserInfo.Current.EntCode, adminId);
            Dorsavo.Utils.DbUtils.AddOrganTreeToItems(this.cmbOrgan.Items, dtDatas, LoginUserInfo.Current.OrganId, bFirstOrgan);

            if (this.cmbOrgan.Items.Count > 0)
            {
                this.cmbOrgan.SelectedIndex = 0;
            }

            TelleraDataTable dtRoles = GlobalService.GetRoleTable(LoginUserInfo.Current.EntCode, adminId);
            Dorsavo.Utils.DbUtils.AddRoleTreeToItems(cmbRole.Items, dtRoles, LoginUserInfo.Current.RoleId, bFirstOrgan);

            if (this.cmbRole.Items.Count > 0)
            {
                this.cmbRole.SelectedIndex = 0;
            }
        }

        private void btnMenuIds_Click(object sender, RoutedEventArgs e)
        {
            Tellera503_MenuTree.ShowForm(this.edtMenuId);
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // All three radio states are sent as they are. An unselected combo converts to 0,
                // and an empty time picker makes Value.Value throw, which the catch below reports.
                TelleraDataTable resultTable = SysMngMiscService.Tellera503IdQuery_btnQuery(this.rbOrgan.IsChecked ?? false, this.rbRole.IsChecked ?? false, this.rbUserID.IsChecked ?? false,
                    Dorsavo.DataSource.DbValueConvert.ToInt64(this.cmbOrgan.SelectedValue, 0), Dorsavo.DataSource.DbValueConvert.ToInt64(this.cmbRole.SelectedValue, 0),
                    this.edtUserID.SelectedUserIds, this.edtOperTime1.Value.Value, this.edtOperTime2.Value.Value, this.edtMenuId.Text);

                this.dgLoginLog.ItemsSource = resultTable.DefaultView;

                // An empty table is still bound, which clears earlier rows, before the warning
                // appears.
                if (resultTable.Rows.Count == 0)
                {
                    WpfCtrlUtils.ShowWarning(this, "查询没有数据！");
                }
            }
            catch (Exception ex)
            {
                WpfCtrlUtils.ShowWarning(null, ex.Message);
            }
        }
    }
}
