/*
 * Lists the reminder messages sent to the logged-in user a page at a time and lets the user open
 * one. DataLoad builds a query that joins each message to its sender's name and runs it through
 * the parent page's wait prompt: one step fetches the page and the next binds it to the grid and
 * reports the counts. A double-click, or a direct ViewAwakeMsg call, shows the message and marks
 * an unviewed one as viewed on the server and in the grid.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dorsavo.AppService;
using Dorsavo.Common;
using Dorsavo.Controls;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.Query;

namespace Dorsavo.Platform.Designer.HomeModule
{
    /// <summary>
    /// “提醒管理”页收到的提醒消息列表
    /// </summary>
    public sealed partial class Public_AwakeMsg_List : UserControl
    {
        /// <summary>
        /// 查看过提醒消息后为true，提醒消息角标需要更新
        /// </summary>
        internal Boolean HasMsgChanged = false;
        private IPageBaseIntf _parentPage = null;
        private int _totalNum = -1;

        public Public_AwakeMsg_List()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The callback receives the rows on this page and the total number of matching messages,
        /// and runs only when the load succeeds.
        /// </summary>
        public void DataLoad(IPageBaseIntf parentPage, int currPageNo, int pageSize, Boolean isShowWait, QueryCondition condition, Action<double, double> callback)
        {
            this._parentPage = parentPage;
            this._parentPage.IsShowWait = isShowWait;
            // Each load starts from -1; the paging call fills the total through ref before the
            // completion step reads it.
            this._totalNum = -1;

            // ISLOOKED_NAME is 已查看 where ISLOOKED is 1 and 未查看 for 0 or any other value; the left
            // join keeps a message whose sender has no user row.
            var node = OQL.Select(
                            OQL.Property("A.MSG_ID"),
                            OQL.Property("A.CREATETIME"),
                            OQL.Property("A.CONTENT"),
                            OQL.Property("A.ISLOOKED"),
                            OQL.Property("B.USER_NAME", "SENDER_USERNAME"),
                            Formulas.SimpleCase("ISLOOKED_NAME", OQL.Property("ISLOOKED"), OQL.Constant("未查看"), new CaseItem(OQL.Constant(1), OQL.Constant("已查看")))
                        )
                        .From("SYS_AWAKEMESSAGE", "A")
                        .LeftJoin("SYS_USER", "B").On(OQL.Property("B.USER_ID") == OQL.Property("A.SENDER_USERID"));
            // Every query is limited to the current user's messages, and a caller's condition is
            // ANDed on rather than replacing that limit.
            QueryCondition receiver = OQL.Property("A.RECEIVER_USERID") == OQL.Constant(LoginUserInfo.Current.UserId);
            QueryNode query = condition == null ? node.Where(receiver) : node.Where(receiver & condition);

            this._parentPage.ShowWaitPromptAsync("正在加载提醒消息...",
                (args) =>
                {
                    // Rows are paged by MSG_ID and sorted with the newest CREATETIME first.
                    args.Result = QueryService.DataPagerByIdent(1, query, "MSG_ID", "CREATETIME DESC", currPageNo, pageSize, ref _totalNum);
                },
                (args) =>
                {
                    TelleraDataTable table = (TelleraDataTable)args.Result;
                    this.grdAwakeMsg.ItemsSource = table.DefaultView;
                    // The empty-list prompt shows only when this page has no rows.
                    this.lblPrompt.Visibility = table.Rows.Count == 0 ? Visibility.Visible : Visibility.Collapsed;

                    if (callback != null)
                    {
                        callback(table.Rows.Count, _totalNum);
                    }
                },
                (ex) =>
                {
                    // Only loads that showed the wait prompt report a failure, so a quiet load
                    // fails without a message.
                    if (isShowWait)
                    {
                        this._parentPage.ShowWarning(ex.Message);
                    }
                });
        }

        private void grdAwakeMsg_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (this.grdAwakeMsg.SelectedItem != null)
            {
                this.ViewAwakeMsg();
            }
        }

        /// <summary>
        /// 查看选中的提醒消息，未查看的置为已查看
        /// </summary>
        public void ViewAwakeMsg()
        {
            DataRowView row = this.grdAwakeMsg.SelectedItem as DataRowView;
            if (row == null)
            {
                WpfCtrlUtils.ShowWarning(this, "请选中一条提醒消息后查看！");
                return;
            }

            WpfCtrlUtils.ShowInformation(this, DbValueConvert.ToString(row["CONTENT"], ""));

            // Only an unviewed message is flagged, so opening it again makes no service call.
            if (DbValueConvert.ToInt32(row["ISLOOKED"], 0) == 0)
            {
                SysMessageService.SetAwarkeMessageViewFlag(LoginUserInfo.Current.UserId, DbValueConvert.ToInt64(row["MSG_ID"], 0L));
                row["ISLOOKED"] = 1;
                row["ISLOOKED_NAME"] = "已查看";
                // Accepting the local edit stops the grid row from counting as a pending change,
                // and HasMsgChanged tells the owner that the viewed state has changed.
                row.Row.AcceptChanges();
                this.HasMsgChanged = true;
            }
        }
    }
}
