/*
 * Dialog for two ledger settings of the current enterprise: the archive mode kept as config item
 * 3207, and the list of users holding right type AuditRightType. On load, a single background task
 * reads both the config value and the user table, and the completion callback checks a mode radio
 * button and binds dgUserList. Choosing a mode writes the clicked button's Tag to config on a
 * thread-pool thread. Adding or removing users calls the right service in the background and then
 * refreshes or trims the grid. IsDataChanged is set after a save, so the caller can check it once
 * the dialog has closed.
 */
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;

using Dorsavo.AppService;
using Dorsavo.CarSteward.Services;
using Dorsavo.Common;
using Dorsavo.DataSource;
using Dorsavo.Platform.Controls;
using Dorsavo.Windows;

namespace Dorsavo.CarSteward.StandingBook
{
    /// <summary>
    /// 后台配置窗口
    /// </summary>
    public partial class Tellera3250_Option : DialogWindow
    {
        private static int AuditRightType = 40;

        public bool IsDataChanged;

        public Tellera3250_Option()
        {
            InitializeComponent();
        }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            ShowWaitPromptAsync("",
                (ee) =>
                {
                    // Element 1 of the returned config value is parsed as an integer, with 0 as
                    // the fallback, which later selects rbModel0.
                    int configValue = DbValueConvert.ToInt32(GlobalService.GetConfigValue(3207, LoginUserInfo.Current.EntCode, "0")[1], 0);
                    DataTable userTable = ECS_UserRightService.GetRightUsers(LoginUserInfo.Current.EntCode, AuditRightType);
                    // Both results travel to the UI callback in one list, read back by position:
                    // index 0 holds the mode and index 1 holds the user table.
                    ee.Result = new List<object> { configValue, userTable };
                },
                (ee) =>
                {
                    List<object> objList = ee.Result as List<object>;
                    // Any nonzero value selects rbModel1, so 1 and 2 both check the second button.
                    if (DbValueConvert.ToInt32(objList[0], 0) == 0)
                    {
                        this.rbModel0.IsChecked = true;
                    }
                    else
                    {
                        this.rbModel1.IsChecked = true;
                    }

                    DataTable userTable = objList[1] as DataTable;
                    this.dgUserList.ItemsSource = userTable.DefaultView;
                    // The first row is selected only when rows exist, so an empty list is left
                    // without a selection.
                    if (userTable.Rows.Count > 0)
                    {
                        this.dgUserList.SelectedIndex = 0;
                    }
                });
        }

        private void rbUseModel1_Click(object sender, RoutedEventArgs e)
        {
            string tag = DbValueConvert.ToString((sender as RadioButton).Tag, "");
            // The save runs on a pool thread so the click returns at once; the Tag of the clicked
            // button is the exact value stored.
            System.Threading.ThreadPool.QueueUserWorkItem(this.SetArchiveMode, tag);
        }

        private void SetArchiveMode(object state)
        {
            // IsDataChanged is set only after SetConfigValue returns; if it throws, the catch ends
            // the method and the flag keeps its earlier value.
            try
            {
                GlobalService.SetConfigValue(3207, LoginUserInfo.Current.EntCode, (string)state, 1, "车辆台帐存档方式");
                this.IsDataChanged = true;
            }
            catch
            {
            }
        }

        private void btnSelectUser_Click(object sender, RoutedEventArgs e)
        {
            string userIds;
            string userNames;
            // The users picked in the selecter arrive as one userIds string, which is passed whole
            // to AddRightUser.
            if (UserSelecterTextBox.ShowUserSelecter(false, false, out userIds, out userNames))
            {
                ShowWaitPromptAsync("",
                    (ee) =>
                    {
                        ECS_UserRightService.AddRightUser(LoginUserInfo.Current.EntCode, AuditRightType, userIds);
                        // The list is reloaded from the service after the add rather than appended
                        // locally, so the grid shows every user now holding the right.
                        DataTable userTable = ECS_UserRightService.GetRightUsers(LoginUserInfo.Current.EntCode, AuditRightType);
                        ee.Result = userTable;
                    },
                    (ee) =>
                    {
                        DataTable userTable = ee.Result as DataTable;
                        this.dgUserList.ItemsSource = userTable.DefaultView;
                        if (userTable.Rows.Count > 0)
                        {
                            this.dgUserList.SelectedIndex = 0;
                        }
                        this.IsDataChanged = true;
                    });
            }

        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            DataRowView row = this.dgUserList.SelectedItem as DataRowView;
            // With no selection, a warning is shown and the service is not called.
            if (row == null)
            {
                this.ShowWarning("请先选择需要移除的人员！");
                return;
            }

            string userIds = DbValueConvert.ToString(row["USER_ID"], "");
            // The row and its table are captured now, so the callback removes the row that was
            // selected at click time even if the selection moves meanwhile.
            DataTable userTable = row.Row.Table;
            ShowWaitPromptAsync("",
                (ee) =>
                {
                    ECS_UserRightService.RemoveRightUser(LoginUserInfo.Current.EntCode, AuditRightType, userIds);
                },
                (ee) =>
                {
                    // The row leaves the grid only after the service call has returned;
                    // AcceptChanges then clears any pending row states in the table.
                    userTable.Rows.Remove(row.Row);
                    userTable.AcceptChanges();
                    this.IsDataChanged = true;
                });
        }
    }
}
