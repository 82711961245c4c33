/*
 * Runs a menu statistics query for one organ over a time range, and requires a chosen list of menu
 * ids. Construction sets an empty menu list and a default range of the last month. The Loaded
 * handler fills the organ combo, limited to the current user unless that user is an admin. The
 * query button refuses an empty menu list, otherwise calls
 * SysMngMiscService.Tellera503StateOrgan_btnQuery and binds the result to the grid.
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
    public partial class Tellera503_StateOrgan : UserControl
    {
        public Tellera503_StateOrgan()
        {
            InitializeComponent();
            SelfInit();
            this.Loaded += new RoutedEventHandler(Tellera503_StateOrgan_Loaded);
        }

        private void SelfInit()
        {
            this.dgMenuLog.AutoGenerateColumns = false;

            this.edtMenuId.Text = string.Empty;
            this.edtOperTime1.Value = DateTime.Now.AddMonths(-1);
            this.edtOperTime2.Value = DateTime.Now;
        }

        private void Tellera503_StateOrgan_Loaded(object sender, RoutedEventArgs e)
        {
            // Detaching keeps the organ combo from filling again when WPF raises Loaded on a later
            // re-attach.
            this.Loaded -= Tellera503_StateOrgan_Loaded;
            bool bFirstOrgan = LoginUserInfo.Current.AdminId == LoginUserInfo.Current.UserId;

            // An empty id for admins and the user's own id otherwise decides which organs
            // GetOrganTable returns.
            string adminId = LoginUserInfo.Current.IsAdmin ? "" : LoginUserInfo.Current.UserId;

            TelleraDataTable dtDatas = GlobalService.GetOrganTable(LoginUserInfo.Current.EntCode, adminId);
            Dorsavo.Utils.DbUtils.AddOrganTreeToItems(this.cmbOrgan.Items, dtDatas, LoginUserInfo.Current.OrganId, bFirstOrgan);

            if (this.cmbOrgan.Items.Count > 0)
            {
                this.cmbOrgan.SelectedIndex = 0;
            }
        }

        private void btnMenuIds_Click(object sender, EventArgs e)
        {
            Tellera503_MenuTree.ShowForm(this.edtMenuId);
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            // Only an exactly empty text is rejected; whitespace passes through to the service.
            if (this.edtMenuId.Text == string.Empty)
            {
                WpfCtrlUtils.ShowWarning(null, "请选择要统计的菜单!");
                this.edtMenuId.Focus();
                return;
            }

            try
            {
                // An unselected organ converts to 0, and an empty time picker throws on
                // Value.Value, which the catch reports.
                TelleraDataTable resultTable = SysMngMiscService.Tellera503StateOrgan_btnQuery(Dorsavo.DataSource.DbValueConvert.ToInt64(this.cmbOrgan.SelectedValue, 0), this.edtOperTime1.Value.Value, this.edtOperTime2.Value.Value, this.edtMenuId.Text);
                this.dgMenuLog.ItemsSource = (resultTable.DefaultView);

                if (resultTable.Rows.Count == 0)
                {
                    WpfCtrlUtils.ShowWarning(this, "查询没有数据！");
                }
            }
            catch (Exception ex)
            {
                WpfCtrlUtils.ShowWarning(this, ex.Message);
            }
        }
    }
}
