/*
 * Two screens for a form-based approval flow. Tellera3602 is a page that sets up its `list`
 * control and loads it with itself. Tellera3601_Apply edits one flow instance's form table, either
 * one it is given or one the service creates from a flow id. Edits to the table mark the window
 * modified, and closing with unsaved edits rolls them back. Save stores attachments, then the form
 * in the background. Submit checks required fields, finds the next receivers, may ask the user to
 * pick, submits the instance and closes with DialogResult true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Dorsavo.DataEntity;
using System.Data;
using Dorsavo.Utils;
using Dorsavo.Common;
using Dorsavo.DataSource;
using System.ComponentModel;
using System.Windows.Controls.Primitives;
using Dorsavo.Windows;
using Dorsavo.AppService;
using Dorsavo.CarSteward.Services;
using Dorsavo.Controls;

namespace Dorsavo.CarSteward.Business
{
    /// <summary>
    /// 待审批查询
    /// </summary>
    public partial class Tellera3602 : PageBase
    {
        public Tellera3602()
        {
            InitializeComponent();
        }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            list.SetIntfType(0, null);
            list.PageLoaded(this);
        }
    }

    /// <summary>
    /// 单条表单录入
    /// </summary>
    public partial class Tellera3601_Apply : WindowBase
    {
        /// <summary>
        /// Comes from the constructor, or from the FLOW_ID column of row 0 when a table is
        /// supplied.
        /// </summary>
        private int _flowId;
        private TelleraDataTable _formTable;
        /// <summary>
        /// Stays 0 until a submit succeeds, so callers should read it only after DialogResult is
        /// true.
        /// </summary>
        public long InstId = 0;

        public Tellera3601_Apply(int flowId)
        {
            InitializeComponent();
            _flowId = flowId;
        }

        public Tellera3601_Apply(TelleraDataTable formTable)
        {
            InitializeComponent();
            _formTable = formTable;
        }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            // A new instance is created only when no table was passed in.
            if (_formTable == null)
            {
                _formTable = ECS_OAFlow_Service.AppCreateFlowInst(_flowId);
            }
            else
            {
                // The supplied table must have at least one row, since row 0 holds the flow id.
                _flowId = DbValueConvert.ToInt32(_formTable.Rows[0]["FLOW_ID"]);
            }
            ctrlDataForm.SetBindForm(this, _formTable);
            // After this point any add, delete or change in the table's default view counts as
            // unsaved work.
            _formTable.DefaultView.ListChanged += new ListChangedEventHandler(DefaultView_ListChanged);
        }

        private void DefaultView_ListChanged(object sender, ListChangedEventArgs e)
        {
            this.IsDataModified = true;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // The base runs first, and changes are only reverted if closing goes ahead.
            // RejectChanges returns the table to its last AcceptChanges state, so a caller's table
            // comes back unedited.
            base.OnClosing(e);
            if (e.Cancel == false && IsDataModified == true)
            {
                _formTable.RejectChanges();
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // 保存附件记录
                ctrlDataForm.SaveAllAttachs();
                // The instance id is read here, before the background work begins.
                long instId = DbValueConvert.ToInt64(_formTable.Rows[0]["INST_ID"]);
                ShowWaitPromptAsync("", ee =>
                {
                    // 保存表单数据
                    ECS_OAFlow_Service.AppSaveInstForms(instId, _formTable);
                }, delegate(RunWorkerCompletedEventArgs ee)
                {
                    // Accepting after a successful save keeps OnClosing from rolling the saved
                    // values back.
                    _formTable.AcceptChanges();
                    this.IsDataModified = false;
                });
            }
            catch (Exception x)
            {
                ShowWarning(x.Message);
            }
        }

        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is saved or submitted while required fields are incomplete.
            if (ctrlDataForm.FieldNeedIsOK() == false)
            {
                return;
            }
            long instId = DbValueConvert.ToInt64(_formTable.Rows[0]["INST_ID"]);
            ShowWaitPromptAsync("", ee =>
            {
                // Table 0 of the result holds candidate receivers and table 1 holds copy
                // recipients.
                TelleraDataSet dataSet = ECS_OAFlow_Service.AppQueryNodeReceivers(instId, _flowId, 0);
                ee.Result = dataSet;
            }, delegate(RunWorkerCompletedEventArgs ee)
            {
                TelleraDataSet dataSet = ee.Result as TelleraDataSet;
                TelleraDataTable empTable = dataSet[0];
                TelleraDataTable ccTable = dataSet[1];
                DataRow recvRow;
                string ccIds = "";
                // The picker is shown only when there is a real choice of receiver or copy
                // recipients. Otherwise the first receiver row, if any, and all copy users are used;
                // at the end of the flow there is no receiver row.
                if (empTable.Rows.Count > 1 || ccTable.Rows.Count > 1)
                {
                    Tellera3601_SelectRecver selectWindow = new Tellera3601_SelectRecver(false, empTable, ccTable, true);
                    bool? ret = selectWindow.ShowDialog();
                    // If the picker is cancelled, the whole submit is dropped and nothing is
                    // stored.
                    if (ret != true)
                    {
                        return;
                    }
                    recvRow = selectWindow.SelectedUserRow;
                    ccIds = selectWindow.CCUserIds;
                }
                else
                {
                    recvRow = empTable.Rows.Count > 0 ? empTable.Rows[0] : null;
                    foreach (DataRow row in ccTable.Rows)
                    {
                        // Joins CC_USERID values with commas; rows "a" and "b" give "a,b", and no
                        // rows give "".
                        if (ccIds != "") { ccIds += ","; }
                        ccIds += DbValueConvert.ToString(row["CC_USERID"]);
                    }
                }
                // 保存附件记录
                ctrlDataForm.SaveAllAttachs();
                // 提交流程 并保存表单数据
                // With no receiver row the instance goes to node 0 (the end) with no receiver.
                ECS_OAFlow_Service.AppInstSubmit(instId, recvRow != null ? (int)recvRow["NEXT_NODEID"] : 0,
                    recvRow != null ? (string)recvRow["RECV_USERID"] : "", 
                    recvRow != null ? (string)recvRow["RECV_USERNAME"] : "", _formTable, ccIds);
                // Changes are accepted before closing so OnClosing does not reject the submitted
                // data.
                _formTable.AcceptChanges();
                this.InstId = instId;
                this.IsDataModified = false;
                this.DialogResult = true;
            });
        }
    }
}
