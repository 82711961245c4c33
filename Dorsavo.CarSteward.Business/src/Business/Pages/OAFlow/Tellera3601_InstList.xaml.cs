/*
 * Shows one kind of workflow instance list in a WPF user control, with filters, a paged grid, a
 * detail pane and action buttons; the kind is chosen by the number passed to SetIntfType.
 * PageLoaded fills the filters, hooks the pager events and runs the first query. The pager then
 * raises OnExecuteQuerying, whose service result goes back through the pager callback, and
 * OnExecuteQueryed binds the grid and selects a row, which loads details asynchronously. Each
 * action button checks the row's INST_STATE, calls the service, removes the row from the local
 * table and may raise InstChangeEvent. _intfType, _totalNum and _parentPage are shared by all of
 * these paths, so SetIntfType and PageLoaded must run before any query or button.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;

using Dorsavo.AppService;
using Dorsavo.CarSteward.Services;
using Dorsavo.Common;
using Dorsavo.Controls;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.HotService;
using Dorsavo.CarSteward.Converter;
using Dorsavo.Utils;

using System.Data;
using System.IO;

namespace Dorsavo.CarSteward.Business.Pages.OAFlow
{
    /// <summary>
    /// 审批列表界面
    /// </summary>
    public partial class Tellera3601_InstList : UserControl
    {
        /// <summary>
        /// The details checkbox starts checked, and its click handler is called directly so that
        /// the column width and pane visibility are set up without a user click.
        /// </summary>
        public Tellera3601_InstList()
        {
            InitializeComponent();

            cbShowDetails.IsChecked = true;
            cbShowDetails_Click(null, null); //显示明细界面
        }

        /// <summary>
        /// -1 means the total is not known yet. btnQuery_Click resets it so that a query with new
        /// filters gets a fresh count. Type 0 passes the cached value to the paged service call,
        /// and the other types overwrite it with the row count of their single result.
        /// </summary>
        private int _totalNum = -1;  //缓存总记录数

        //0：流程管理 1：审批管理2：知会管理 3：我的申请4：抄送我的
        private int _intfType;
        /// <summary>
        /// Set only in PageLoaded. Every wait prompt and warning in this control goes through it,
        /// so queries and buttons depend on PageLoaded having run first.
        /// </summary>
        private IPageBaseIntf _parentPage;

        /// <summary>
        /// 设置接口类型
        /// </summary>
        public void SetIntfType(int intfType, Action<int, long> instChangeEvent)
        {
            // The stored type is read later by the query delegates: 0 gets the paged service call,
            // 1 and 2 the approve query, 3 the apply query, and any other value the CC query.
            _intfType = intfType;
            // Assigning to the event from inside the class replaces every earlier subscriber with
            // this one delegate. Its int is 1 after a re-apply, 2 after an approve, 3 after a
            // reject and 4 after a cancel, and its long is the instance id.
            this.InstChangeEvent = instChangeEvent;

            // Only type 1 hides the state filter. Every other type shows it.
            if (intfType == 1)
            {
                pnlInstState.Visibility = Visibility.Collapsed; //流程状态
            }
            else
            {
                pnlInstState.Visibility = Visibility.Visible;
            }

            if (intfType == 0) //流程管理
            {
                pnlOrgan.Visibility = Visibility.Visible; //所属机构
                pnlUserId.Visibility = Visibility.Visible;
            }
            else
            {
                pnlOrgan.Visibility = Visibility.Collapsed;
                pnlUserId.Visibility = Visibility.Collapsed;
            }

            // Type 1 shows only the second button bar and type 3 only the first. Every other type
            // shows neither, so those lists offer no actions.
            if (intfType == 1) //审批管理 显示审批/驳回按钮
            {
                bdrButtons.Visibility = Visibility.Collapsed;
                bdrButtons2.Visibility = Visibility.Visible;
            }
            else if (intfType == 3)
            {
                bdrButtons.Visibility = Visibility.Visible;
                bdrButtons2.Visibility = Visibility.Collapsed;
            }
            else
            {
                bdrButtons.Visibility = Visibility.Collapsed;
                bdrButtons2.Visibility = Visibility.Collapsed;
            }
        }

        //主界面加载 initPage
        public void PageLoaded(IPageBaseIntf parentPage)
        {
            //根据已定义的流程加载流程类型下拉菜单
            _parentPage = parentPage;

            // A synthetic "<全部>" row with FLOW_ID 0 is inserted at index 0, so selecting it sends
            // flowId 0 to the query.
            TelleraDataTable dtAll = ECS_OAFlow_Service.AppQueryFlowConfigs(true);
            DataRow rowAll = dtAll.NewRow();
            rowAll["FLOW_ID"] = 0;
            rowAll["FLOW_NAME"] = "<全部>";
            rowAll["FLOW_ICON"] = 0;
            dtAll.Rows.InsertAt(rowAll, 0);

            // AcceptChanges marks the inserted row as unchanged, so the bound table carries no
            // pending added row.
            dtAll.AcceptChanges();
            cmbFlowList.ItemsSource = dtAll.DefaultView;
            cmbFlowList.SelectedIndex = 0;

            //流程状态
            FlowInstStatToNameConverter.AddToList(cmbInstState.Items, true);
            cmbInstState.SelectedIndex = 0;

            // The default date range runs from one month ago until now.
            edtStartTime.Value = DateTime.Now.AddMonths(-1);
            edtEndTime.Value = DateTime.Now;

            //所属机构
            TelleraDataTable organTable = GlobalService.GetOrganTable(LoginUserInfo.Current.EntCode);
            DbUtils.AddOrganTreeToItems(cmbOrgan.Items, organTable, 0, true);
            cmbOrgan.SelectedIndex = 0;
            edtUserId.Tag = "";

            // The handlers are attached here, before the first query on the next lines. Calling
            // PageLoaded a second time would attach them twice and run every query handler twice.
            pcInstList.OnExecuteQuerying += new Action<ExecuteQueryingEventArgs>(pcInstList_OnExecuteQuerying);
            pcInstList.OnExecuteQueryed += new Action<DataTable>(pcInstList_OnExecuteQueryed);

            btnQuery_Click(null, null); //主动点一次查询
        }

        //显示/隐藏明细
        private void cbShowDetails_Click(object sender, RoutedEventArgs e)
        {
            if (cbShowDetails.IsChecked == true)
            {
                // The Tag holds the detail column width saved when the pane was last hidden. When
                // it converts to 0, as when nothing has been saved yet, a width of 450 is used
                // instead.
                double width = DbValueConvert.ToDouble(cbShowDetails.Tag); //记录第2列宽度
                if (width == 0)
                {
                    width = 450;
                }
                grdList.ColumnDefinitions[1].Width = new GridLength(width);
                grdDetails.Visibility = Visibility.Visible;

                // Details are not loaded while the pane is hidden, because the selection handler
                // returns early. Reopening the pane therefore loads them for the current row.
                dgInstList_SelectionChanged(null, null); //触发一次列表选择事件，加载显示的列表
            }
            else
            {
                // The width is saved before the column is set to 0, so that checking the box again
                // restores the width the user had.
                cbShowDetails.Tag = grdList.ColumnDefinitions[1].Width.Value; //记录第2列宽度
                grdList.ColumnDefinitions[1].Width = new GridLength(0);
                grdDetails.Visibility = Visibility.Collapsed;
            }
        }

        //分页开始查询数据
        void pcInstList_OnExecuteQuerying(ExecuteQueryingEventArgs args)
        {
            //查询条件
            int flowId = DbValueConvert.ToInt32(cmbFlowList.SelectedValue, 0);
            // Every filter value is read here, before the wait prompt delegates run. An empty date
            // editor yields DateTime.MinValue.
            int instState = DbValueConvert.ToInt32(cmbInstState.SelectedValue, 0);
            DateTime startTime = DateTime.MinValue;
            if (edtStartTime.Value.HasValue)
            {
                startTime = edtStartTime.Value.Value;
            }

            DateTime endTime = DateTime.MinValue;
            if (edtEndTime.Value.HasValue)
            {
                endTime = edtEndTime.Value.Value;
            }

            long organId = DbValueConvert.ToInt64(cmbOrgan.SelectedValue, 0);
            string createUserId = edtUserId.SelectedUserIds;

            // The first delegate performs the service call and stores it in ee.Result, and the
            // second unpacks it. Only type 0 is paged on the server, using PageIndex and the
            // cached total. The other types send only PageSize and receive one whole table.
            _parentPage.ShowWaitPromptAsync("加载数据...",
                (ee) =>
                {
                    if (_intfType == 0) //流程管理
                    {
                        ee.Result = ECS_OAFlow_Service.QueryFlowInstTable(
                            args.PageIndex, args.PageSize, _totalNum, flowId, instState, organId, createUserId, startTime, endTime);
                    }
                    //1：审批 2：知会
                    else if (_intfType == 1 || _intfType == 2)
                    {
                        // The boolean argument is true for type 1 and false for type 2. That is
                        // the only difference between the two queries.
                        ee.Result = ECS_OAFlow_Service.AppQuerySelfApproves(args.PageSize, _intfType == 1, flowId, instState, startTime, endTime);
                    }
                    //我的申请
                    else if (_intfType == 3)
                    {
                        ee.Result = ECS_OAFlow_Service.AppQuerySelfApplys(args.PageSize, flowId, instState, startTime, endTime);
                    }
                    else //抄送给我的
                    {
                        ee.Result = ECS_OAFlow_Service.AppQueryCCToMy(args.PageSize, flowId, instState, startTime, endTime);
                    }
                },
                (ee) =>
                {
                    //返回两个值[总记录数、查询DataTable]
                    TelleraDataTable dt;
                    if (_intfType == 0)
                    {
                        // For type 0 the result is a list whose item 0 is the total count and item
                        // 1 is the page table.
                        List<object> ress = ee.Result as List<object>;
                        _totalNum = DbValueConvert.ToInt32(ress[0]);
                        dt = (TelleraDataTable)ress[1];
                    }
                    else
                    {
                        dt = ee.Result as TelleraDataTable;
                        _totalNum = dt.Rows.Count; //已经一次性获取数据了不再需要总记录数
                    }

                    // The table and total go back to the pager through the callback carried in
                    // args.
                    args.QueryedCallback(dt, _totalNum);
                });
        }

        //分页查询数据完成
        void pcInstList_OnExecuteQueryed(DataTable dt)
        {
            // The grid binds to the table's DefaultView. RefreshList and the action buttons depend
            // on ItemsSource being a DataView.
            dgInstList.ItemsSource = dt.DefaultView;

            if (dt.Rows.Count > 0)
            {
                grdList.Visibility = Visibility.Visible;
                pnlNoPrompt.Visibility = Visibility.Collapsed;

                // Selecting the first row fires the selection handler, which loads that row's
                // details.
                dgInstList.SelectedIndex = 0; //缺省显示第一行
            }
            else
            {
                grdList.Visibility = Visibility.Collapsed;
                pnlNoPrompt.Visibility = Visibility.Visible;

                // With no rows there is no selection change to fire the handler, so it is called
                // directly to clear the detail form and task list.
                dgInstList_SelectionChanged(null, null); //刷新当前明细显示
            }
        }

        //刷新列表界面一行数据
        public void RefreshList(long instId)
        {
            // This returns when the grid has not been bound by a query yet.
            if (dgInstList.ItemsSource is DataView == false)
            {
                return;
            }
            DataView dv = dgInstList.ItemsSource as DataView;

            //判断是否已经存在这行了，存在则不处理
            foreach (DataRowView rowView in dv)
            {
                if (DbValueConvert.ToInt64(rowView["INST_ID"]) == instId)
                {
                    return;
                }
            }

            //不包含这行，目前只有提交时会出现这种情况，新插入这行数据
            TelleraDataTable dt = ECS_OAFlow_Service.AppQueryFlowInst(instId);
            if (dt.Rows.Count == 0)
            {
                return;
            }

            // The new row is created from the view's own table so its columns match. The fetched
            // values are copied into it and it is placed at the top.
            DataRow rowCur = dv.Table.NewRow();
            dt.Rows[0].CopyTo(rowCur);
            dv.Table.Rows.InsertAt(rowCur, 0);
        }


        //查询
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            // Resetting the total makes the type 0 service recount with the current filters.
            _totalNum = -1;
            pcInstList.ExecuteQuery();
        }

        //选择列表行改变事件
        private void dgInstList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Both button bars stay disabled until the details for the new row arrive, so no
            // action can run against a row whose details are still loading or failed to load.
            bdrButtons.IsEnabled = false;
            bdrButtons2.IsEnabled = false;
            if (grdDetails.Visibility == Visibility.Collapsed)
            {
                return;
            }

            DataRowView rowView = dgInstList.SelectedItem as DataRowView;
            // With no selected row, the form and task list are cleared and the buttons stay
            // disabled.
            if (rowView == null)
            {
                //清空之前的数据
                ctrlDataForm.SetBindForm(_parentPage, null, true);
                ctrlTaskList.SetBindTasks(_parentPage, null);

                return;
            }
            // The row values are read now, on the UI side, before the async load starts.
            long instId = DbValueConvert.ToInt64(rowView["INST_ID"]);
            int instState = DbValueConvert.ToInt32(rowView["INST_STATE"]);

            //申请人信息
            lblFlowName.Text = DbValueConvert.ToString(rowView["FLOW_NAME"]);
            lblApplyUserName.Text = DbValueConvert.ToString(rowView["CREATE_USERNAME"]);
            LoadUserHeadPic(rowView);

            // The returned data set holds three tables: index 0 is the form data, 1 the task list
            // and 2 the CC list.
            _parentPage.ShowWaitPromptAsync("",
                (ee) =>
                {
                    //0表单数据 1任务列表 2抄送列表
                    TelleraDataSet ds = ECS_OAFlow_Service.AppQueryInstDetails(instId);
                    ee.Result = ds;
                },
                (ee) =>
                {
                    //返回三个值[表单、任务列表和抄送列表]
                    TelleraDataSet ress = ee.Result as TelleraDataSet;
                    ctrlDataForm.SetBindForm(_parentPage, ress[0], true);
                    ctrlTaskList.SetBindTasks(_parentPage, ress[1]);
                    ccUserList.SetBindCCUsers(true, ress[2]);

                    bdrButtons.IsEnabled = true;
                    bdrButtons2.IsEnabled = true;
                    // The bars are enabled first, and then each button is narrowed to the ones the
                    // instance state allows.
                    SetButtonEnabled(instState);
                },
                (ex) =>
                {
                    // On failure the form and task list are cleared, the buttons stay disabled,
                    // and the exception message is shown.
                    ctrlDataForm.SetBindForm(_parentPage, null, true);
                    ctrlTaskList.SetBindTasks(_parentPage, null);

                    _parentPage.ShowWarning(ex.Message, "", MessageBoxButton.OK); //提示异常原因
                });
        }

        //显示用户头像
        void LoadUserHeadPic(DataRowView rowView)
        {
            try
            {
                string picFileName = rowView["HEADPIC_FILENAME"].ToString();
                long picFileSize = DbValueConvert.ToInt64(rowView["HEADPIC_FILESIZE"]);

                if (!string.IsNullOrWhiteSpace(picFileName))
                {
                    // The service is given the file name and size and returns a local path, whose
                    // bytes are read into the image.
                    string picFilepath = FileFtpService.LoadImageFilePath(picFileName, true, picFileSize);
                    imgUserHead.Source = ImageUtils.CreateBitmapImage(File.ReadAllBytes(picFilepath));
                }
                else
                {
                    string picFilepath = "/Dorsavo.CarSteward.Business;component/Images/OAFlow/DefaultHead.png";
                    imgUserHead.Source = ImageUtils.CreateBitmapImage(picFilepath, UriKind.Relative);
                }
            }
            catch //如果头像获取错误，显示默认的
            {
                string picFilepath = "/Dorsavo.CarSteward.Business;component/Images/OAFlow/DefaultHead.png";
                imgUserHead.Source = ImageUtils.CreateBitmapImage(picFilepath, UriKind.Relative);
            }
        }

        //设置流程处理按钮是否可用
        void SetButtonEnabled(int instState)
        {
            // Per the warnings elsewhere in this control: re-apply needs state 10 or 11, cancel
            // needs 1 or 2, and delete needs 0 or 11. For example, state 11 enables copy and
            // delete and disables everything else.
            btnInstCopy.IsEnabled = (instState == 10 || instState == 11);
            btnInstCancel.IsEnabled = (instState == 1 || instState == 2);
            btnInstDelete.IsEnabled = (instState == 0 || instState == 11);

            // Approve, reject and the second cancel button follow the same 1-or-2 rule as cancel.
            btnInstApprove.IsEnabled = btnInstCancel.IsEnabled;
            btnInstReject.IsEnabled = btnInstCancel.IsEnabled;
            btnInstCancel2.IsEnabled = btnInstCancel.IsEnabled;

            // Enabled buttons take a colour brush from grdList.Resources, and disabled ones take
            // Silver.
            btnInstCopy.Foreground = btnInstCopy.IsEnabled ? grdList.Resources["CornflowerBlue"] as SolidColorBrush : grdList.Resources["Silver"] as SolidColorBrush;
            btnInstCancel.Foreground = btnInstCancel.IsEnabled ? grdList.Resources["DarkOrange"] as SolidColorBrush : grdList.Resources["Silver"] as SolidColorBrush;
            btnInstDelete.Foreground = btnInstDelete.IsEnabled ? grdList.Resources["Tomato"] as SolidColorBrush : grdList.Resources["Silver"] as SolidColorBrush;
            btnInstApprove.Foreground = btnInstApprove.IsEnabled ? grdList.Resources["CornflowerBlue"] as SolidColorBrush : grdList.Resources["Silver"] as SolidColorBrush;
            btnInstReject.Foreground = btnInstReject.IsEnabled ? grdList.Resources["CornflowerBlue"] as SolidColorBrush : grdList.Resources["Silver"] as SolidColorBrush;
            btnInstCancel2.Foreground = btnInstCancel2.IsEnabled ? grdList.Resources["DarkOrange"] as SolidColorBrush : grdList.Resources["Silver"] as SolidColorBrush;
        }

        //重新申请
        private void btnInstCopy_Click(object sender, RoutedEventArgs e)
        {
            DataRowView rowView = dgInstList.SelectedItem as DataRowView;
            if (rowView == null)
            {
                return;
            }

            // The state is checked again from the row itself, since this handler does not depend
            // on the button's enabled state.
            int instState = DbValueConvert.ToInt32(rowView["INST_STATE"]);
            if (instState != 10
                && instState != 11)
            {
                _parentPage.ShowWarning("只有已完成或作废的才可重新申请！");
                return;
            }
            try
            {
                long instId = DbValueConvert.ToInt64(rowView["INST_ID"]);
                // The service returns a table whose first row carries the new instance. That table
                // is passed to the apply dialog.
                TelleraDataTable dt = ECS_OAFlow_Service.AppRecreateFlowInst(instId);
                Tellera3601_Apply ct = new Tellera3601_Apply(dt);
                ct.ShowDialog();

                // The new INST_ID is read after the dialog closes whatever its result was, and
                // event code 1 is raised with it.
                instId = DbValueConvert.ToInt64(dt.Rows[0]["INST_ID"]);
                if (InstChangeEvent != null)
                {
                    InstChangeEvent(1, instId);
                }
            }
            catch (Exception ex)
            {
                _parentPage.ShowWarning(ex.Message); //弹出错误
            }
        }

        //审批通过
        private void btnInstApprove_Click(object sender, RoutedEventArgs e)
        {
            DataRowView rowView = dgInstList.SelectedItem as DataRowView;
            if (rowView == null)
            {
                return;
            }

            int instState = DbValueConvert.ToInt32(rowView["INST_STATE"]);
            if (instState != 1
                && instState != 2)
            {
                _parentPage.ShowWarning("申请信息状态不一致！");
                return;
            }

            long instId = DbValueConvert.ToInt64(rowView["INST_ID"]);
            int flowId = DbValueConvert.ToInt32(rowView["FLOW_ID"]);
            int currNodeNum = DbValueConvert.ToInt32(rowView["CURR_NODENUM"]);

            _parentPage.ShowWaitPromptAsync("",
                (ee) =>
                {
                    //返回[接收人列表、业务抄送人列表]
                    TelleraDataSet ds = ECS_OAFlow_Service.AppQueryNodeReceivers(instId, flowId, currNodeNum);
                    ee.Result = ds;
                },
                (ee) =>
                {
                    //返回两个值[接收人列表、业务抄送人列表]
                    TelleraDataSet ds = ee.Result as TelleraDataSet;
                    Tellera3601_SelectRecver selRecver = new Tellera3601_SelectRecver(true, ds[0], ds[1], true);
                    // Cancelling the receiver dialog stops here, with no service call and no
                    // change to the list.
                    if (selRecver.ShowDialog() != true)
                    {
                        return;
                    }

                    DataRow selRow = selRecver.SelectedUserRow;
                    string dealRemark = selRecver.DealRemark;

                    // The receiver is read before the call so it can be compared with the current
                    // user afterwards. At the end node no receiver row is selected: the flow goes to
                    // node 0 with no receiver.
                    string recvUserId = selRow != null ? DbValueConvert.ToString(selRow["RECV_USERID"]) : "";
                    string ccUserIds = selRecver.CCUserIds;

                    // The node id and receiver id are cast directly from the selected row, so
                    // those columns must hold an int and a string.
                    ECS_OAFlow_Service.AppInstApprove(instId, selRow != null ? (int)selRow["NEXT_NODEID"] : 0,
                        selRow != null ? (string)selRow["RECV_USERID"] : "", selRow != null ? (string)selRow["RECV_USERNAME"] : "", dealRemark, ccUserIds);

                    //主动覆盖当前选择项(由多个改成一个) 如果没有匹配项，选择第一项
                    int selIndex = dgInstList.SelectedIndex - 1;
                    if (selIndex == -1)
                    {
                        selIndex = 0;
                    }
                    DataTable dt = (dgInstList.ItemsSource as DataView).Table;
                    dt.Rows.Remove(rowView.Row);
                    // AcceptChanges is called after the remove, so the table keeps no pending
                    // deleted row.
                    dt.AcceptChanges();
                    dgInstList.SelectedIndex = selIndex;

                    // Event code 2 is raised only when the chosen next receiver is the logged-in
                    // user.
                    if (recvUserId == LoginUserInfo.Current.UserId)
                    {
                        if (InstChangeEvent != null)
                        {
                            InstChangeEvent(2, instId);
                        }
                    }
                });
        }

        //作废 弹出输入原因
        private void btnInstReject_Click(object sender, RoutedEventArgs e)
        {
            DataRowView rowView = dgInstList.SelectedItem as DataRowView;
            if (rowView == null)
            {
                return;
            }

            int instState = DbValueConvert.ToInt32(rowView["INST_STATE"]);
            if (instState != 1
                && instState != 2)
            {
                _parentPage.ShowWarning("申请信息状态不一致！");
                return;
            }

            long instId = DbValueConvert.ToInt64(rowView["INST_ID"]);

            //弹出输入是否作废的原因
            Tellera3601_DealRemark dlg = new Tellera3601_DealRemark(ctrlTaskList.LastIsNeedRemark, false);
            if (dlg.ShowDialog() != true)
            {
                return;
            }
            string dealRemark = dlg.DealRemark;

            _parentPage.ShowWaitPromptAsync("",
                (ee) =>
                {
                    // The reject service returns a receiver user id, which decides below whether
                    // event code 3 is raised.
                    string recvUserId = ECS_OAFlow_Service.AppInstReject(instId, dealRemark);
                    ee.Result = recvUserId;
                },
                (ee) =>
                {
                    string recvUserId = ee.Result as string;

                    //主动覆盖当前选择项(由多个改成一个) 如果没有匹配项，选择第一项
                    int selIndex = dgInstList.SelectedIndex - 1;
                    if (selIndex == -1)
                    {
                        selIndex = 0;
                    }
                    DataTable dt = (dgInstList.ItemsSource as DataView).Table;
                    dt.Rows.Remove(rowView.Row);
                    dt.AcceptChanges();
                    dgInstList.SelectedIndex = selIndex;

                    if (recvUserId == LoginUserInfo.Current.UserId)
                    {
                        if (InstChangeEvent != null)
                        {
                            InstChangeEvent(3, instId);
                        }
                    }
                });
        }

        //撤回 弹出输入原因
        private void btnInstCancel_Click(object sender, RoutedEventArgs e)
        {
            DataRowView rowView = dgInstList.SelectedItem as DataRowView;
            if (rowView == null)
            {
                return;
            }

            int instState = DbValueConvert.ToInt32(rowView["INST_STATE"]);
            if (instState != 1
                && instState != 2)
            {
                _parentPage.ShowWarning("申请信息状态不一致！");
                return;
            }
            long instId = DbValueConvert.ToInt64(rowView["INST_ID"]);
            // The creator id is captured so that event code 4 is raised only when the logged-in
            // user created the instance.
            string createUserId = DbValueConvert.ToString(rowView["CREATE_USERID"]);

            //弹出输入作废的原因
            Tellera3601_DealRemark dlg = new Tellera3601_DealRemark(ctrlTaskList.LastIsNeedRemark, false);
            if (dlg.ShowDialog() != true)
            {
                return;
            }
            string dealRemark = dlg.DealRemark;

            _parentPage.ShowWaitPromptAsync("",
                (ee) =>
                {
                    // Nothing is stored in the result, because the completion delegate only
                    // updates the local list.
                    ECS_OAFlow_Service.AppInstCancel(instId, dealRemark);
                },
                (ee) =>
                {
                    //主动覆盖当前选择项(由多个改成一个) 如果没有匹配项，选择第一项
                    int selIndex = dgInstList.SelectedIndex - 1;
                    if (selIndex == -1)
                    {
                        selIndex = 0;
                    }
                    DataTable dt = (dgInstList.ItemsSource as DataView).Table;
                    dt.Rows.Remove(rowView.Row);
                    dt.AcceptChanges();
                    dgInstList.SelectedIndex = selIndex;

                    if (createUserId == LoginUserInfo.Current.UserId)
                    {
                        if (InstChangeEvent != null)
                        {
                            InstChangeEvent(4, instId);
                        }
                    }
                });
        }

        //删除
        private void btnInstDelete_Click(object sender, RoutedEventArgs e)
        {
            DataRowView rowView = dgInstList.SelectedItem as DataRowView;
            if (rowView == null)
            {
                return;
            }

            int instState = DbValueConvert.ToInt32(rowView["INST_STATE"]);

            //暂存和已作废可删除
            if (instState == 0
                || instState == 11)
            {
                //确认是否真的要删除
                if (_parentPage.ShowWarning("删除后将不可恢复，确定要删除此申请信息吗？", "", MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    // Only a No answer cancels the delete. Any other result goes on.
                    return;
                }

                long instId = DbValueConvert.ToInt64(rowView["INST_ID"]);

                _parentPage.ShowWaitPromptAsync("",
                    (ee) =>
                    {
                        // Delete raises no InstChangeEvent. Only the local row is removed
                        // afterwards.
                        ECS_OAFlow_Service.AppInstDelete(instId);
                    },
                    (ee) =>
                    {
                        //主动覆盖当前选择项(由多个改成一个) 如果没有匹配项，选择第一项
                        int selIndex = dgInstList.SelectedIndex - 1;
                        if (selIndex == -1)
                        {
                            selIndex = 0;
                        }
                        DataTable dt = (dgInstList.ItemsSource as DataView).Table;
                        dt.Rows.Remove(rowView.Row);
                        dt.AcceptChanges();
                        dgInstList.SelectedIndex = selIndex;
                    });
            }
            else
            {
                _parentPage.ShowWarning("申请信息状态不一致！");
            }
        }

        //审批流程触发
        public event Action<int, long> InstChangeEvent;
    }
}
