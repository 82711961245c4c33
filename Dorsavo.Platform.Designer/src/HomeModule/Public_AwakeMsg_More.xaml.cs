/*
 * Pages through reminder messages on two tabs: received reminders, loaded through the AwakeMsgAll
 * list control, and reminders the current user sent, queried directly into dgAwakeMsgMy. The
 * refresh handlers load nothing themselves; they reset their pager to page 1 so its PageChanged
 * handler reloads, and a filter change calls that handler directly. The sent-messages tab is
 * loaded only the first time the tab selection changes. Deleting a sent message sets
 * HasMsgChanged, which together with the list control's own flag becomes the dialog result on
 * close.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.ComponentModel;

using Dorsavo.DataSource;
using Dorsavo.Windows;
using Dorsavo.Common;
using Dorsavo.Controls;
using Dorsavo.Query;
using Dorsavo.AppService;
using Dorsavo.DataEntity;

using Dorsavo.Platform.Services;

namespace Dorsavo.Platform.Designer.HomeModule
{
    public sealed partial class Public_AwakeMsg_More : WindowBase
    {
        public Public_AwakeMsg_More()
        {
            InitializeComponent();
        }

        #region 窗口处理

        /// <summary>
        /// Set only after a successful delete of a sent message; combined with
        /// AwakeMsgAll.HasMsgChanged when the window closes.
        /// </summary>
        private bool HasMsgChanged = false;

        /// <summary>
        /// Record total passed by ref to the sent-messages paging query and used for its page
        /// count; both refresh handlers reset it to -1, so the two tabs share one value.
        /// </summary>
        private int _totalNum = -1;

        protected override void PageLoaded(RoutedEventArgs e)
        {
            dpPagerAll.PageSize = 30;
            dpPagerMy.PageSize = 30;

            // Indexes are set before the SelectionChanged handlers are attached below, so these
            // defaults do not start any loads of their own.
            tcAwakeMsg.SelectedIndex = 0;
            cmbFilterAll.SelectedIndex = 0;
            cmbFilterMy.SelectedIndex = 0;

            // Only the received tab is loaded on open; the sent tab waits for the first tab
            // switch.
            btnRefreshAll_Click(null, null);

            cmbFilterAll.SelectionChanged += new SelectionChangedEventHandler(cmbFilterAll_SelectionChanged);
            cmbFilterMy.SelectionChanged += new SelectionChangedEventHandler(cmbFilterMy_SelectionChanged);

            tcAwakeMsg.SelectionChanged += new SelectionChangedEventHandler(tcAwakeMsg_SelectionChanged);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            //这里返回值：如果当前页面处理过页面提醒，则返回true,framework里调用提醒消息角标的更新
            base.OnClosing(e);
            this.DialogResult = (this.HasMsgChanged || this.AwakeMsgAll.HasMsgChanged);
        }

        private void tcAwakeMsg_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The handler detaches itself, so only the first tab switch loads the sent list; after
            // that it reloads only through its own refresh, filter and pager.
            tcAwakeMsg.SelectionChanged -= new SelectionChangedEventHandler(tcAwakeMsg_SelectionChanged);
            btnRefreshMy_Click(null, null);
        }
        
        #endregion

        #region “所有消息”处理

        //刷新所有数据
        private void btnRefreshAll_Click(object sender, RoutedEventArgs e)
        {
            // Resetting PageCount to 1 before PageIndex keeps index 1 in range, so the pager's
            // PageChanged handler reloads from the first page.
            _totalNum = -1;
            dpPagerAll.PageCount = 1;
            dpPagerAll.PageIndex = 1;
        }

        //查看提醒消息
        private void btnViewAll_Click(object sender, RoutedEventArgs e)
        {
            AwakeMsgAll.ViewAwakeMsg();
        }

        //过滤
        private void cmbFilterAll_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.dpPagerAll_PageChanged(null, null);
        }

        //分页加载
        private void dpPagerAll_PageChanged(object sender, PageChangedEventArgs e)
        {
            // Filter index 1 keeps unread reminders (ISLOOKED = 0), index 2 keeps read ones
            // (ISLOOKED = 1), and any other index passes a null condition, which shows all of
            // them.
            int currPageNo = dpPagerAll.PageIndex; //获取当前选中的页数
            int pageSize = dpPagerAll.PageSize;
            QueryCondition condition = null;
            if (cmbFilterAll.SelectedIndex == 1)
            {
                condition = OQL.Property("ISLOOKED") == OQL.Constant(0);
            }
            else if (cmbFilterAll.SelectedIndex == 2)
            {
                condition = OQL.Property("ISLOOKED") == OQL.Constant(1);
            }

            AwakeMsgAll.DataLoad(this, currPageNo, pageSize, true, condition,
                (rowCount, totalNum) =>
                {
                    // totalNum arrives as a double, so the division keeps its fraction: 61 records
                    // at 30 per page gives Ceiling(2.03) = 3 pages.
                    this.dpPagerAll.PageCount = (int)Math.Ceiling(totalNum / pageSize);

                    // When rows exist but the pager sits on page 0, it is moved to page 1 with the
                    // handler detached, so the correction does not run this load a second time.
                    if (this.dpPagerAll.PageCount > 0 && this.dpPagerAll.PageIndex == 0)
                    {
                        this.dpPagerAll.PageChanged -= new PageChangedEventHandler(this.dpPagerAll_PageChanged);
                        this.dpPagerAll.PageIndex = 1;
                        this.dpPagerAll.PageChanged += new PageChangedEventHandler(this.dpPagerAll_PageChanged);
                    }
                });
        }

        #endregion

        #region “我的发送”消息处理

        //刷新消息
        private void btnRefreshMy_Click(object sender, RoutedEventArgs e)
        {
            _totalNum = -1;
            dpPagerMy.PageCount = 1;
            dpPagerMy.PageIndex = 1;
        }

        //删除消息
        private void btnDeleteMy_Click(object sender, RoutedEventArgs e)
        {
            // Requires a selected row; the confirmation warns that the receiver will not see the
            // reminder if they have not read it yet.
            if (dgAwakeMsgMy.SelectedIndex == -1)
            {
                this.ShowWarning("请先选择提醒消息！");
                return;
            }
            if (this.ShowQuestion("这里删除提醒后，如果对方未查看则不能看到。\r\n确定要删除此条提醒消息吗？") == MessageBoxResult.No)
            {
                return;
            }
            DataRow row = (dgAwakeMsgMy.SelectedItem as DataRowView).Row;
            DataTable table = row.Table;
            // A MSG_ID that cannot be converted becomes 0, and that value is still sent to the
            // delete call.
            long awakeMsgId = DbValueConvert.ToInt64(row["MSG_ID"], 0);
            this.ShowWaitPromptAsync(null,
                (args) =>
                {
                    // Runs in the asynchronous work step; the row is removed only in the
                    // completion step, after the service call returns.
                    PlatformDesingerService.Public_AwakeMsg_More_Delete(awakeMsgId); //删除公共功能“提醒管理”页“我发出的”提醒消息
                },
                (args) =>
                {
                    // Removing the row and calling AcceptChanges takes it out of the grid's view
                    // at once without another query.
                    table.Rows.Remove(row);
                    table.AcceptChanges();

                    this.HasMsgChanged = true;
                });
        }

        //查看过滤
        private void cmbFilterMy_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.dpPagerMy_PageChanged(null, null);
        }

        //分页加载消息
        private void dpPagerMy_PageChanged(object sender, PageChangedEventArgs e)
        {
            // The CASE column maps ISLOOKED 1 to "已查看" and any other value to "未查看"; the left join
            // keeps messages whose receiver has no SYS_USER row, leaving RECEIVER_USERNAME empty.
            var node = OQL.Select(
                            OQL.Property("A.MSG_ID"), //主键
                            OQL.Property("A.CREATETIME"), //远程提醒发送时间
                            OQL.Property("A.CONTENT"), //远程提醒消息内容
                            OQL.Property("B.USER_NAME", "RECEIVER_USERNAME"),
                            Formulas.SimpleCase("ISLOOKED_NAME", OQL.Property("ISLOOKED"), OQL.Constant("未查看"), new CaseItem(OQL.Constant(1), OQL.Constant("已查看")))
                        )
                        .From("SYS_AWAKEMESSAGE", "A")
                        .LeftJoin("SYS_USER", "B").On(OQL.Property("B.USER_ID") == OQL.Property("A.RECEIVER_USERID"));
            QueryNode query;
            // Every branch limits results to messages sent by the logged-in user; indexes 1 and 2
            // also require unread (0) or read (1), matching the received-tab filter.
            if (cmbFilterMy.SelectedIndex == 1)
            {
                query = node.Where((OQL.Property("A.SENDER_USERID") == OQL.Constant(LoginUserInfo.Current.UserId)) & (OQL.Property("A.ISLOOKED") == OQL.Constant(0)));
            }
            else if (cmbFilterMy.SelectedIndex == 2)
            {
                query = node.Where((OQL.Property("A.SENDER_USERID") == OQL.Constant(LoginUserInfo.Current.UserId)) & (OQL.Property("A.ISLOOKED") == OQL.Constant(1)));
            }
            else
            {
                query = node.Where(OQL.Property("A.SENDER_USERID") == OQL.Constant(LoginUserInfo.Current.UserId));
            }

            try
            {
                // Pages by the MSG_ID key, newest CREATETIME first, and writes the record total
                // back into _totalNum through ref.
                TelleraDataTable dt = QueryService.DataPagerByIdent(1, query, "MSG_ID", "CREATETIME DESC", dpPagerMy.PageIndex, dpPagerMy.PageSize, ref _totalNum);
                dgAwakeMsgMy.ItemsSource = dt.DefaultView;
                // The cast to double avoids integer division: 45 records at 30 per page gives
                // Ceiling(1.5) = 2 pages.
                dpPagerMy.PageCount = (int)Math.Ceiling((double)_totalNum / dpPagerMy.PageSize);

                if (dpPagerMy.PageCount > 0 && dpPagerMy.PageIndex == 0)
                {
                    dpPagerMy.PageChanged -= new PageChangedEventHandler(dpPagerMy_PageChanged);
                    dpPagerMy.PageIndex = 1;
                    dpPagerMy.PageChanged += new PageChangedEventHandler(dpPagerMy_PageChanged);
                }
            }
            catch (Exception ex)
            {
                // Any query failure only shows its message; the grid and pager keep their previous
                // state.
                this.ShowWarning(ex.Message);
            }
        }

        #endregion

    }
}
