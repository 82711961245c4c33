/*
 * Lets the user choose the receiver for a flow's next node, enter a handling remark and add CC
 * users. PageLoaded reads the next node's id, its name and the remark-required flag from the first
 * receiver row, then binds the grid to the receiver table. A next node id of 0, including the case
 * with no receiver rows, is treated as the end of the flow: the CC section is hidden and the CC
 * table is emptied. On submit the dialog sets SelectedUserRow, DealRemark and CCUserIds for the
 * caller and closes with DialogResult true.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using Dorsavo.CarSteward.Business.Pages.OAFlow;
using Dorsavo.CarSteward.Business.Services;
using Dorsavo.CarSteward.Services;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.Platform.Controls;
using Dorsavo.Utils;
using Dorsavo.Windows;

namespace Dorsavo.CarSteward.Business
{
    /// <summary>
    /// 选择接收人
    /// </summary>
    public partial class Tellera3601_SelectRecver : DialogWindow
    {
        /// <summary>
        /// This holds the row from the receiver table, so the caller also sees the _SELECTED
        /// column. It is null when the table had no rows.
        /// </summary>
        public DataRow SelectedUserRow;
        public string DealRemark = "";
        /// <summary>
        /// Taken from ccUserList at submit time.
        /// </summary>
        public string CCUserIds = "";

        private bool _showDealRemark;
        private bool _remarkNeed;

        private int _nextNodeId;
        private TelleraDataTable _recvTable;
        /// <summary>
        /// Shared with ccUserList through SetBindCCUsers, so rows added here show in that control.
        /// </summary>
        TelleraDataTable _ccTable;

        private bool _isApprove;

        public Tellera3601_SelectRecver(bool showDealRemark, TelleraDataTable recvTable, TelleraDataTable ccTable, bool isApprove)
        {
            InitializeComponent();

            this._showDealRemark = showDealRemark;
            this._recvTable = recvTable;
            this._ccTable = ccTable;
            this._isApprove = isApprove;
        }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            // The column is added to the table object passed in by the caller, and it marks the
            // single selected receiver.
            _recvTable.Columns.Add("_SELECTED", typeof(bool));
            foreach (DataRow recvRow in _recvTable.Rows)
            {
                recvRow["_SELECTED"] = false;
            }
            if (_recvTable.Rows.Count > 0)
            {
                // The node id and remark flag are taken from row 0 only; if there are no rows they
                // keep their defaults, 0 and false.
                _nextNodeId = DbValueConvert.ToInt32(_recvTable.Rows[0]["NEXT_NODEID"], 0);
                _remarkNeed = DbValueConvert.ToBoolean(_recvTable.Rows[0]["CURR_REMARK_NEED"], false);
            }

            //下一节点名称
            if (_recvTable.Rows.Count > 0)
            {
                lblNodeName.Text = DbValueConvert.ToString(_recvTable.Rows[0]["NEXT_NODENAME"], "");
            }
            else
            {
                lblNodeName.Text = "<结束>";
            }

            //处理意见
            if (_showDealRemark)
            {
                gbDealRemark.Visibility = System.Windows.Visibility.Visible;
                // The remark is required only when it is shown and the next node asks for it;
                // submit checks both flags.
                if (_remarkNeed)
                {
                    gbDealRemark.Header = "处理意见(必须输入)";
                }
                if (_isApprove)
                {
                    edtDealRemark.Text = "同意";
                }
                else
                {
                    edtDealRemark.Text = "不同意";
                }
            }
            else
            {
                gbDealRemark.Visibility = System.Windows.Visibility.Collapsed;
            }

            //抄送
            if (_nextNodeId == 0) //结束
            {
                gbCCUsers.Visibility = System.Windows.Visibility.Collapsed;
                // Clearing the table and then calling AcceptChanges removes the rows for good, so
                // an end node carries no CC users.
                _ccTable.Rows.Clear();
                _ccTable.AcceptChanges();
            }
            else
            {
                ccUserList.SetBindCCUsers(false, _ccTable);
            }

            //绑定接收人
            dgRecvUsers.ItemsSource = _recvTable.DefaultView;
            // A single candidate is selected automatically, and the selection handler marks it as
            // _SELECTED.
            if (_recvTable.Rows.Count == 1)
            {
                dgRecvUsers.SelectedIndex = 0;
            }
        }

        private void btnCCUserAdd_Click(object sender, RoutedEventArgs e)
        {
            List<DataRow> userRows = null;
            if (UserSelecterTextBox.ShowUserSelecter(false, false, out userRows))
            {
                foreach (DataRow drUser in userRows)
                {
                    string userId = DbValueConvert.ToString(drUser["USER_ID"], "");
                    // Single quotes are doubled for the DataTable.Select filter syntax, so an id
                    // a'b becomes CC_USERID='a''b'. A user who is already listed is skipped, which
                    // keeps the CC list free of duplicates.
                    if (_ccTable.Select(string.Format("CC_USERID='{0}'", userId.Replace("'", "''"))).Length > 0)
                    {
                        continue;
                    }

                    DataRow newRow = _ccTable.NewRow();
                    newRow["CC_USERID"] = drUser["USER_ID"];
                    newRow["CC_USERNAME"] = drUser["USER_NAME"];
                    newRow["HEADPIC_FILENAME"] = drUser["HEADPIC_FILENAME"];
                    newRow["HEADPIC_FILESIZE"] = drUser["HEADPIC_FILESIZE"];
                    newRow["ORGAN_NAME"] = drUser["ORGAN_NAME"];
                    newRow["HEADSHIP_NAME"] = drUser["HEADSHIP_NAME"];
                    _ccTable.Rows.Add(newRow);
                }
                // Committing the added rows leaves them in the Unchanged state.
                _ccTable.AcceptChanges();
            }
        }

        protected override void btnSubmitClick()
        {
            string dealRemark = this.edtDealRemark.Text.Trim();
            // Rows.Count is checked because a null selection is expected when there are no
            // candidates.
            if (_showDealRemark && _remarkNeed && string.IsNullOrWhiteSpace(dealRemark))
            {
                this.ShowWarning("请输入处理意见！");
                return;
            }

            this.DealRemark = dealRemark;
            DataRowView selRow = (dgRecvUsers.SelectedItem as DataRowView);
            // A receiver is required whenever there are candidates; at the end node there are no
            // rows and no receiver is selected.
            if (selRow == null && _recvTable.Rows.Count > 0)
            {
                this.ShowWarning("请选择接收人！");
                return;
            }

            // At the end node, where there are no rows, this sets SelectedUserRow to null.
            this.SelectedUserRow = selRow != null ? selRow.Row : null;
            this.CCUserIds = this.ccUserList.GetCCUserIds();

            this.DialogResult = true;
        }

        private void dgRecvUsers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Each row view is compared by reference with SelectedItem, so exactly one row is
            // marked true, or none when nothing is selected.
            foreach (DataRowView drRow in dgRecvUsers.ItemsSource)
            {
                if (drRow == dgRecvUsers.SelectedItem)
                {
                    drRow["_SELECTED"] = true;
                }
                else
                {
                    drRow["_SELECTED"] = false;
                }
            }
        }

        protected override void btnCnacelClick()
        {
            this.DialogResult = false;
        }
    }
}
