using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Input;
using Dorsavo.Common;
using Dorsavo.Controls;
using Dorsavo.DataSource;
using Dorsavo.Windows;

namespace Dorsavo.Platform.Controls
{
    /// <summary>
    /// 选择用户的文本框: shows the names of the users picked in the user selecter window of the
    /// system-management plug-in and keeps their ids.
    /// </summary>
    public class UserSelecterTextBox : TelleraTextBox
    {
        private const string SelecterAssembly = "Dorsavo.Platform.SysMng.dll";
        private const string SelecterType = "Dorsavo.Platform.SysRight.Tellera203_Selecter";

        public UserSelecterTextBox()
        {
            this.IsReadOnly = true;
            this.SelectedUserIds = "";
        }

        /// <summary>
        /// Comma-separated USER_ID values of the chosen users; empty when none is chosen.
        /// </summary>
        public string SelectedUserIds { get; set; }

        /// <summary>
        /// A double click opens the selecter; a cancelled selecter keeps the earlier choice.
        /// </summary>
        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            string userIds;
            string userNames;
            if (ShowUserSelecter(false, false, out userIds, out userNames))
            {
                this.SelectedUserIds = userIds;
                this.Text = userNames;
            }
        }

        /// <summary>
        /// 打开选择用户窗口, returning the SYS_USER rows chosen.
        /// </summary>
        public static bool ShowUserSelecter(bool isShowRole, bool isSingleSelect, out List<DataRow> userRows)
        {
            userRows = null;
            Type selecterType = ClientEntry.GetBusiClassType(SelecterAssembly, SelecterType, false);
            WindowBase selecter = (WindowBase)Activator.CreateInstance(selecterType);
            selecter.TelleraContext["IsShowRole"] = isShowRole ? 1 : 0;
            selecter.TelleraContext["IsSingleSelect"] = isSingleSelect ? 1 : 0;
            if (!selecter.ShowDialog(null))
            {
                return false;
            }
            userRows = (List<DataRow>)selecterType.GetProperty("SelectedRows").GetValue(selecter, null);
            return true;
        }

        /// <summary>
        /// 打开选择用户窗口, returning the chosen ids and names, each joined by commas.
        /// </summary>
        public static bool ShowUserSelecter(bool isShowRole, bool isSingleSelect, out string userIds, out string userNames)
        {
            userIds = "";
            userNames = "";
            List<DataRow> userRows;
            if (!ShowUserSelecter(isShowRole, isSingleSelect, out userRows))
            {
                return false;
            }
            userIds = string.Join(",", userRows.Select(row => DbValueConvert.ToString(row["USER_ID"], "")));
            userNames = string.Join(",", userRows.Select(row => DbValueConvert.ToString(row["USER_NAME"], "")));
            return true;
        }

        /// <summary>
        /// 打开单选用户窗口
        /// </summary>
        public static bool ShowUserSingleSelecter(out string userId, out string userName)
        {
            return ShowUserSelecter(false, true, out userId, out userName);
        }
    }
}
