/*
 * Runs the data side of a vehicle-use flow page whose business record is one master row plus
 * attachment detail rows, with subclasses supplying table and key names. BusiShow loads both
 * tables into a shared data set and binds the master row as a dynamic entity and the detail table
 * to the attachment control. The other handlers then work on that loaded state. New, copy and
 * delete queue SQL nodes for the flow engine. DataSaves validates, sets keys and saves
 * asynchronously. Print and flow-routing handlers refuse to act while edits are unsaved, and the
 * routing handlers set the entity's state code.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Dorsavo;
using Dorsavo.AppService;
using Dorsavo.CarSteward.Services;
using Dorsavo.Common;
using Dorsavo.Controls;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.HotService;
using Dorsavo.Query;
using Dorsavo.Utils;
using Dorsavo.Windows;
using Xceed.Wpf.Toolkit;

namespace Dorsavo.CarSteward.Flows
{
    /// <summary>
    /// 用车费流程页面基类
    /// </summary>
    public abstract class ECSFlowPageBase : FlowPageBase
    {
        /// <summary>
        /// Created lazily by CreateBusiControl from PageLoaded or BusiShow, whichever runs first.
        /// The null check in both places means AddNewRow is subscribed only once.
        /// </summary>
        internal AttachControl _attachControl;
        /// <summary>
        /// Master row of the loaded record, bound for editing. It is null until BusiShow has run,
        /// and most handlers below dereference it.
        /// </summary>
        private IDynamicEntity _masterEntity;
        /// <summary>
        /// Index 0 holds the master table and index 1 the attachment table, as loaded by BusiShow.
        /// </summary>
        private TelleraDataSet _busiDataSet;
        /// <summary>
        /// Print drop-down captured in MainInit and reopened by DataPrint.
        /// </summary>
        private DropDownButton _printButton;

        /// <summary>
        /// 主表序号
        /// </summary>
        protected abstract int MasterSequenceNum { get; }

        /// <summary>
        /// 主表名称
        /// </summary>
        public abstract string MasterTableName { get; }

        /// <summary>
        /// 主表主键
        /// </summary>
        public abstract string MasterPrimaryKey { get; }

        /// <summary>
        /// 明细表名称
        /// </summary>
        protected abstract string AttachTableName { get; }

        /// <summary>
        /// 明细表主键
        /// </summary>
        protected abstract string AttachPrimaryKey { get; }

        /// <summary>
        /// 明细表外键
        /// </summary>
        protected abstract string AttachForeignKeyName { get; }

        /// <summary>
        /// 创建业务控件
        /// </summary>
        /// <param name="attachControl"></param>
        protected abstract void CreateBusiControl(out AttachControl attachControl);

        /// <summary>
        /// 指示该流程涉及业务单据要进行审核的所有节点串
        /// 对于有多次单据审批的情况，可将相应审批都列为节点串
        /// </summary>
        public static int[] AuditNodes = new int[] { 200, 201, 202, 203 };

        #region 构造函数

        /// <summary>
        /// 构造函数
        /// </summary>
        public ECSFlowPageBase()
        {
        }

        /// <summary>
        /// Creating the attachment control before the base load runs lets the base page work with a
        /// control that already exists.
        /// </summary>
        protected override void PageLoaded(RoutedEventArgs e)
        {
            if (_attachControl == null)
            {
                CreateBusiControl(out _attachControl);
                _attachControl.AddNewRow += new Action<DataRowView>(AttachControl_AddNewRow);
            }
            base.PageLoaded(e);
        }

        /// <summary>
        /// Gives each new attachment row a detail key derived from the current master key. If the
        /// master key is null, the empty string is passed instead.
        /// </summary>
        private void AttachControl_AddNewRow(DataRowView attachRow)
        {
            // Reads _masterEntity, so rows can only be added after BusiShow has bound a record.
            string srcKey = DbValueConvert.ToString(_masterEntity[MasterPrimaryKey], "");
            attachRow["ATTACHID"] = DbUtils.GetNextDetailKey(srcKey, attachRow.Row.Table, "ATTACHID");
        }

        #endregion

        #region 状态描述

        /// <summary>
        /// 指示界面上的数据有无更改
        /// </summary>
        public override bool IsDataModified
        {
            get
            {
                // Dirty when any one holds: the base flag is set, the master row state has the
                // Modified bit, or the attachment table reports Changed. Both _masterEntity and
                // _attachControl must already exist.
                return base.IsDataModified || (_masterEntity.RowState & DataRowState.Modified) == DataRowState.Modified
                    || (_attachControl.DataView != null && ((TelleraDataTable)_attachControl.DataView.Table).DataStatus == DataStatus.Changed);
            }
            set
            {
                // Marking is ignored when there is no main interface or the data is read-only, so
                // a read-only page never shows as modified.
                if (MainIntf == null || MainIntf.DataReadOnly) return;
                base.IsDataModified = value;
                // Runs after every accepted change so subclasses can refresh the title to match
                // the dirty flag.
                this.SetTitleText();
            }
        }

        /// <summary>
        /// 主编辑实体对象，用于编辑单主表类型
        /// </summary>
        public IDynamicEntity MasterEntity
        {
            get { return _masterEntity; }
        }

        /// <summary>
        /// 设置界面仪表显示文字
        /// </summary>
        protected virtual void SetTitleText()
        {
        }

        #endregion

        #region 初始化函数

        /// <summary>
        /// 界面初始化本行为
        /// </summary>
        /// <param name="args"></param>
        public override void MainInit(InitInterfaceEventArgs args)
        {
            
            // Caption the flow engine shows for its one-stop action.
            args.FlowOnestopName = "一站式完成";

            if (args.QueryButton != null)
               args.QueryButton.Visibility = System.Windows.Visibility.Collapsed;

            _printButton = args.PrintButton;
            if (_printButton != null)
            {
                _printButton.Visibility = System.Windows.Visibility.Visible;
                // The drop-down content must be a StackPanel: the "as" cast gives null otherwise,
                // and the Clear call would then fail.
                StackPanel stack = _printButton.DropDownContent as StackPanel;
                stack.Children.Clear();

                MenuItem menu = new MenuItem();
                menu.Header = "打印单据";
                menu.Margin = new Thickness(0, 3, 0, 3);
                // The Tag picks the action in PrintItem_Click: 0 prints, 1 previews and 2 opens
                // page setup.
                menu.Tag = 0;
                menu.Click+=new RoutedEventHandler(PrintItem_Click);
                stack.Children.Add(menu);

                menu = new MenuItem();
                menu.Header = "预览单据";
                menu.Margin = new Thickness(0, 3, 0, 3);
                menu.Tag = 1;
                menu.Click += new RoutedEventHandler(PrintItem_Click);
                stack.Children.Add(menu);

                stack.Children.Add(new Separator());

                menu = new MenuItem();
                menu.Header = "页面参数设置";
                menu.Margin = new Thickness(0, 3, 0, 3);
                menu.Tag = 2;
                menu.Click+=new RoutedEventHandler(PrintItem_Click);
                stack.Children.Add(menu);
            }
        }

        /// <summary>
        /// 界面重置本行为
        /// </summary>
        /// <param name="args"></param>
        public override void MainReset(InitInterfaceEventArgs args)
        {
        }

        #endregion

        #region 流程操作函数

        /// <summary>
        /// 业务新增，生成SQL与参数
        /// 不能在此处设置表实体的数据状态
        /// </summary>
        /// <param name="args"></param>
        /// <param name="sqls"></param>
        /// <param name="ps"></param>
        public override void BusiNewAdd(BusiOperateEventArgs args, List<QueryNode> sqls, ParameterCollection ps)
        {
            //获取实体数据标识
            args.EntityId = args.InstId;
            // A new record always starts as Draft. DataSaves promotes it to Normal on its first
            // save.
            args.EntityState = (int)ECSDataStateType.Draft;
            args.EntityStateDesc = ReflectUtils.GetEnumDescription(ECSDataStateType.Draft);

            // The selected table supplies the master schema, from which an unattached new row is
            // built. That row is never added to the table and is used only to produce insert
            // parameters.
            TelleraDataTable dt = QueryService.ExecuteSelect(
                OQL.Select(0, OQL.AllProperty(MasterTableName)).From(MasterTableName));
            dt.TableName = MasterTableName;
            dt.SetPrimaryKey(MasterPrimaryKey);
            DataRow row = dt.NewRow();
            InitMasterRow(row, args,sqls,ps);
            // Only queued here: the flow engine runs the insert together with its own SQL.
            sqls.Add(dt.GetInsertNode());
            ParameterCollection insertPs = dt.GetInsertParameters(row);
            ps.AddRange(insertPs);
        }

        /// <summary>
        /// Fills the fields common to every new master row. Overrides can add columns or queue
        /// extra SQL through sqls and ps. Both BusiNewAdd and BusiCopyAdd call it after
        /// args.EntityId has been set.
        /// </summary>
        protected virtual void InitMasterRow(DataRow masterRow, BusiOperateEventArgs args, List<QueryNode> sqls, ParameterCollection ps)
        {
            masterRow[MasterPrimaryKey] = args.EntityId;
            masterRow["ENT_CODE"] = LoginUserInfo.Current.EntCode;
            masterRow["OPER_USERID"] = LoginUserInfo.Current.UserId;
            masterRow["DATASTATE"] = (int)ECSDataStateType.Draft;
            // Creation time is taken from the server's clock rather than the client's.
            masterRow["CREATE_TIME"] = DbUtils.GetServerDateTime(1);
        }

        /// <summary>
        /// 业务复制新增，生成SQL与参数
        /// 不能在此处设置表实体的数据状态
        /// </summary>
        /// <param name="args"></param>
        /// <param name="sqls"></param>
        /// <param name="ps"></param>
        public override void BusiCopyAdd(BusiOperateEventArgs args, List<QueryNode> sqls, ParameterCollection ps)
        {
            //获取实体数据标识
            args.EntityId = args.InstId;
            // The copy becomes a new Draft record under the instance id, just as in BusiNewAdd.
            args.EntityState = (int)ECSDataStateType.Draft;
            args.EntityStateDesc = ReflectUtils.GetEnumDescription(ECSDataStateType.Draft);

            //master to insert
            
            DataRow masterRow = _busiDataSet[0].Rows[0].Clone();
            // The source key must be captured before InitMasterRow overwrites the key column,
            // because the detail copy below selects by it.
            object srcKey = masterRow[MasterPrimaryKey];
            InitMasterRow(masterRow, args, sqls, ps);

            // Copies the record currently loaded by BusiShow. All of its other master columns
            // carry over unless InitMasterRow changes them.
            sqls.Add(_busiDataSet[0].GetInsertNode());
            ps.AddRange(_busiDataSet[0].GetInsertParameters(masterRow));
            //detail insert

            List<QueryProperty> queryProperties = new List<QueryProperty>();
            //主键
            queryProperties.Add(new FormulaQueryProperty("REPLACE", null, false, OQL.Property(AttachPrimaryKey), OQL.Property(AttachForeignKeyName), OQL.Constant(args.EntityId)));
            //外表主键常量
            queryProperties.Add(OQL.Constant(args.EntityId));
            // The target columns must stay in the same order as queryProperties: primary key,
            // foreign key, then the remaining detail columns. The INSERT…SELECT maps them by
            // position.
            List<string> dstColumns = new List<string>();
            dstColumns.Add(AttachPrimaryKey);
            dstColumns.Add(AttachForeignKeyName);
            foreach (DataColumn column in _busiDataSet[1].Columns)
            {
                // The two key columns are matched case-insensitively and skipped, since they are
                // already supplied above with new values.
                if (string.Compare(column.ColumnName, AttachPrimaryKey, true) != 0
                    && string.Compare(column.ColumnName, AttachForeignKeyName, true) != 0)
                {
                    queryProperties.Add(OQL.Property(column.ColumnName));
                    dstColumns.Add(column.ColumnName);
                }
            }
            // Copies the detail rows in SQL directly from the database rows under the source key,
            // not from the in-memory table. The REPLACE formula rewrites each detail key by
            // swapping the old master key text for the new id. For example, detail key "A1-01"
            // with foreign key "A1" and new id "B7" becomes "B7-01".
            QueryNode selectNode = OQL.Select(queryProperties.ToArray()).From(AttachTableName).Where(OQL.Property(AttachForeignKeyName) == OQL.Constant(srcKey));
            QueryNode insertNode = OQL.Insert(AttachTableName, selectNode, dstColumns.ToArray());
            sqls.Add(insertNode);
        }

        /// <summary>
        /// 业务显示
        /// </summary>
        /// <param name="args"></param>
        public override void BusiShow(BusiOperateEventArgs args)
        {
            // Same lazy creation as in PageLoaded, in case BusiShow runs first.
            if (_attachControl == null)
            {
                CreateBusiControl(out _attachControl);
                _attachControl.AddNewRow += new Action<DataRowView>(AttachControl_AddNewRow);
            }

            
            // Both queries run in one call, and their results come back in order: master at index
            // 0, details at index 1.
            List<QueryNode> sqls = new List<QueryNode>();
            //主数据
            QueryNode masterNode = OQL.Select(OQL.AllProperty(MasterTableName))
                .From(MasterTableName)
                .Where(OQL.Property(MasterPrimaryKey) == OQL.Constant(args.EntityId));
            //明细表数据
            QueryNode attachNode = OQL.Select(OQL.AllProperty(AttachTableName))
                .From(AttachTableName)
                .Where(OQL.Property(AttachForeignKeyName) == OQL.Constant(args.EntityId));
            sqls.Add(masterNode);
            sqls.Add(attachNode);
            // Replaces the shared data set. Every later save, copy, cancel and delete works on
            // this instance.
            _busiDataSet = QueryService.ExecuteSelect(sqls);
            _busiDataSet[0].TableName = MasterTableName;
            // Table names and primary keys are set so the tables can later generate insert and
            // save statements.
            _busiDataSet[0].SetPrimaryKey(MasterPrimaryKey);
            _busiDataSet[1].TableName = AttachTableName;
            _busiDataSet[1].SetPrimaryKey(AttachPrimaryKey);

            //绑定类对象
            _masterEntity = DynamicBuilder.ToDynamicEntity<DynamicEntity>(_busiDataSet[0].Rows[0]);

            //绑定控件
            _attachControl.BindAttachTable(this, _busiDataSet[1]);
            // The master entity and the attachment control take read-only from the interface on
            // every show.
            _masterEntity.IsReadOnly = MainIntf.DataReadOnly;
            _attachControl.IsReadOnly = MainIntf.DataReadOnly;

            //绑定脏数据
            _masterEntity.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Entity_PropertyChanged);
            // Deleting or editing any detail row marks the page dirty, just as master property
            // changes do.
            _busiDataSet[1].RowDeleted += new DataRowChangeEventHandler(DetailTable_RowDeleted);
            _busiDataSet[1].ColumnChanged += new DataColumnChangeEventHandler(DetailTable_ColumnChanged);
        }

        /// <summary>
        /// These three handlers only raise the dirty flag. The IsDataModified setter still ignores
        /// them when the page is read-only.
        /// </summary>
        private void Entity_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            this.IsDataModified = true;
        }

        private void DetailTable_RowDeleted(object sender, DataRowChangeEventArgs e)
        {
            this.IsDataModified = true;
        }

        private void DetailTable_ColumnChanged(object sender, DataColumnChangeEventArgs e)
        {
            this.IsDataModified = true;
        }

        /// <summary>
        /// 业务删除前置操作
        /// </summary>
        /// <param name="args"></param>
        /// <param name="sqls"></param>
        /// <param name="ps"></param>
        public override void BusiDeleting(BusiOperateEventArgs args, List<QueryNode> sqls, ParameterCollection ps)
        {
            // The base SQL is queued first, then the business deletes.
            base.BusiDeleting(args, sqls, ps);

            //删除主表、明细表数据
            //主表删除
            WhereNode whereNode = OQL.Delete(MasterTableName)
                .Where(OQL.Property(MasterPrimaryKey) == OQL.Parameter(MasterPrimaryKey));
            // Both deletes bind the same parameter name: the master row by key, and its
            // attachments by foreign key. One parameter value serves both.
            sqls.Add(whereNode);

            //明细表删除
            whereNode = OQL.Delete(AttachTableName)
                .Where(OQL.Property(AttachForeignKeyName) == OQL.Parameter(MasterPrimaryKey));
            sqls.Add(whereNode);

            ps.Add(MasterPrimaryKey, args.EntityId);
        }

        /// <summary>
        /// 业务删除数据库操作后处理
        /// </summary>
        /// <param name="args"></param>
        // 附件删除
        public override void BusiDeleted(BusiOperateEventArgs args)
        {
            // Runs after the database delete. It removes the attachment files recorded in the rows
            // loaded by the last BusiShow.
            base.BusiDeleted(args);
            List<string> delSrvFiles = new List<string>();
            foreach (DataRow row in _busiDataSet[1].Rows)
            {
                string filename = DbValueConvert.ToString(row["FILENAME"], "");
                // Rows with no file name have nothing stored on the server.
                if (string.IsNullOrWhiteSpace(filename)) continue;
                delSrvFiles.Add(filename);
            }

            if (delSrvFiles.Count > 0)
            {
                try
                {
                    // Errors are swallowed, so a failed file cleanup does not report the
                    // already-completed record deletion as failed.
                    FileFtpService.DeleteFromServers(delSrvFiles, "");
                }
                catch { }
            }
        }

        /// <summary>
        /// Hook that runs after the save tables are collected and before the asynchronous save
        /// starts.
        /// </summary>
        protected virtual void OnDataSaving()
        {

        }

        /// <summary>
        /// 数据保存操作
        /// </summary>
        /// <param name="args"></param>
        public override void DataSaves(DataOperateEventArgs args)
        {
            // Checks run in order: read-only, subclass validation, then attachment validation. The
            // first failure cancels the save and stops the sequence.
            if (MainIntf.DataReadOnly)
            {
                args.Cancel = true;
                return;
            }
            string errMsg = "";
            if (!SaveCheckData(ref errMsg))
            {
                args.Cancel = true;
                ShowWarning(errMsg, "", MessageBoxButton.OK);
                return;
            }
            // Any non-zero result from the attachment check counts as a failure, and errMsg
            // carries the reason.
            if (_attachControl.CheckAttachInfo(false, ref errMsg) != 0)
            {
                args.Cancel = true;
                ShowWarning(errMsg, "", MessageBoxButton.OK);
                return;
            }
            // Saving a Draft promotes it to Normal, so later saves leave the state alone.
            if (args.EntityState == (int)ECSDataStateType.Draft)
            {
                _masterEntity["DATASTATE"] = (int)ECSDataStateType.Normal;
            }
            

            // Edits made through the entity are copied back to the data row so they can be saved.
            _masterEntity.CopyTo(_busiDataSet[0].Rows[0]);
            //主表外键赋值
            for (int ik = 0; ik < _busiDataSet[1].Rows.Count; ik++)
            {
                // Every remaining attachment row takes the current master key, including rows added
                // before the key was known.
                DataRow attachRow = _busiDataSet[1].Rows[ik];
                // Deleted rows are skipped because their values cannot be written.
                if (attachRow.RowState == DataRowState.Deleted
                    || object.Equals(attachRow[AttachForeignKeyName], _masterEntity[MasterPrimaryKey])) continue;
                attachRow[AttachForeignKeyName] = _masterEntity[MasterPrimaryKey];
            }
            // Builds detail keys from the master key, which is passed as a string. A key that is
            // not a string is passed as null.
            DbUtils.BuildRowDetailKey(_masterEntity[MasterPrimaryKey] as string, _busiDataSet[1], AttachPrimaryKey);

            //添加保存的实体数据集合
            TelleraDataSet newDataSet = new TelleraDataSet();
            // A new set is filled with the same table objects, so the data can be saved along with
            // any tables AddSaveTable adds to it.
            foreach (TelleraDataTable dt in _busiDataSet)
            {
                newDataSet.Add(dt);
            }
            AddSaveTable(newDataSet);

            OnDataSaving();

            // The first callback runs the save. The second runs after it and clears the dirty
            // state.
            ShowWaitPromptAsync("", (ee) =>
                {
                    // At audit nodes only the approval details are recorded through the workflow
                    // service. The attachment upload and the data-set save run only at other
                    // nodes.
                    if (AuditNodes.Contains(MainIntf.NodeId))
                    {
                        //保存审批信息
                        string useNum = DbValueConvert.ToString(_masterEntity[MasterPrimaryKey]);
                        string carNum = DbValueConvert.ToString(_masterEntity["CAR_NUM"]);
                        long driverId = DbValueConvert.ToInt64(_masterEntity["DRIVER_ID"]);
                        bool needTrack = DbValueConvert.ToBoolean(_masterEntity["NEED_TRACK"], false);
                        ECS_WorkflowService.SaveAuditUseCar(useNum, carNum, driverId, needTrack);
                    }
                    else
                    {
                        //上传附件并保存数据
                        _attachControl.DeleteAttachs();
                        // Attachments removed in the control are deleted before the new ones are
                        // uploaded, and the data set is saved after both.
                        _attachControl.StartUpAttach(null, null);
                        //保存到服务器
                        newDataSet.SaveToRemoteDb();
                    }
                }, (ee) =>
                {
                    // Accepting changes resets the row states, so the IsDataModified getter reads
                    // clean again.
                    _masterEntity.AcceptChanges();
                    _busiDataSet.AcceptChanges();
                    this.IsDataModified = false;
                }, null);
        }

        /// <summary>
        /// 保存数据时是否有效判断
        /// </summary>
        /// <param name="errMsg">错误描述</param>
        /// <returns>是否有效</returns>
        protected virtual bool SaveCheckData(ref string errMsg)
        {
            // The default accepts everything. Overrides return false and fill errMsg to block the
            // save.
            return true;
        }

        /// <summary>
        /// 为保存添加表
        /// </summary>
        /// <param name="dataSet">数据集合</param>
        protected virtual void AddSaveTable(TelleraDataSet dataSet)
        {

        }

        /// <summary>
        /// 取消数据保存操作
        /// </summary>
        /// <param name="args"></param>
        public override void DataCancel(DataOperateEventArgs args)
        {
            if (MainIntf.DataReadOnly)
            {
                args.Cancel = true;
                return;
            }
            // Edits to the master entity and to both tables roll back to the last accepted values.
            _masterEntity.RejectChanges();
            _busiDataSet.RejectChanges();
            this.IsDataModified = false;
        }

        public override void DataPrint(DataOperateEventArgs args)
        {
            // Printing goes through the drop-down items built in MainInit rather than printing
            // directly.
            if (_printButton != null)
            {
                _printButton.IsOpen = true;
            }
        }

        private void PrintItem_Click(object sender, RoutedEventArgs e)
        {
            // Only saved data is printed, because the report reads the record from the database by
            // USE_NUM.
            if (this.IsDataModified)
            {
                this.ShowWarning("单据未保存，请先保存！", "", MessageBoxButton.OK);
                return;
            }
            
            string rpName = "ecs\\用车申请单.ert";
            
            Dictionary<string, object> ps = new Dictionary<string, object>();
            ps["ENT_CODE"] = LoginUserInfo.Current.EntCode;
            ps["USE_NUM"] = DbValueConvert.ToString(_masterEntity[MasterPrimaryKey]);
            ps["PRINT_USER"] = LoginUserInfo.Current.UserName;

            // Takes the action code from the Tag of the menu item that was clicked.
            int type = DbValueConvert.ToInt32(((MenuItem)sender).Tag);
            if (type == 0)
            {
                string printerName = ReportConfig.GetConfigValue("ECS_USENUM_PRINTNAME","");
                string configParam = ReportConfig.GetConfigValue("ECS_USENUM_SETUPPARAMS", "");
                // After a successful print, the chosen printer and setup parameters are stored for
                // the next print.
                if (ReportPrinter.PrintReport(this, 4, rpName, ps, ref printerName, ref configParam, false,true))
                {
                    ReportConfig.SetConfigValue("ECS_USENUM_PRINTNAME", printerName);
                    ReportConfig.SetConfigValue("ECS_USENUM_SETUPPARAMS", configParam);
                }
            }
            else if (type == 1)
            {
                ReportPrinter.PreviewReport(this, "用车申请单", 4, rpName, ps, false);
            }
            else
            {
                // Any Tag other than 0 or 1 opens page setup, and the setup parameters are saved
                // only when it succeeds.
                string configParam = ReportConfig.GetConfigValue("ECS_USENUM_SETUPPARAMS", "");
                if (ReportPrinter.PageSetup(this, 4, rpName, ps, ref configParam, false))
                {
                    ReportConfig.SetConfigValue("ECS_USENUM_SETUPPARAMS", configParam);
                }
            }

        }

        #endregion

        #region 流程通用接口

        /// <summary>
        /// 可否发送
        /// </summary>
        /// <param name="args"></param>
        public override void FlowCanRoute(FlowRoutingEventArgs args)
        {
            // Routing is blocked while edits are unsaved, so the record the flow moves on always
            // matches the database.
            if (this.IsDataModified)
            {
                args.Cancel = true;
                args.CancelReason = "单据未保存，请先保存数据！";
            }
        }

        /// <summary>
        /// 发送时操作
        /// </summary>
        /// <param name="args"></param>
        /// <param name="sqls"></param>
        /// <param name="ps"></param>
        public override void FlowRouting(FlowRoutingEventArgs args, List<QueryNode> sqls, ParameterCollection ps)
        {
            // Sending moves the entity to Normal; completing and cancelling below set Complete and
            // Cancel.
            args.EntityState = (int)ECSDataStateType.Normal;
            args.EntityStateDesc = ReflectUtils.GetEnumDescription(ECSDataStateType.Normal);
        }

        /// <summary>
        /// 流程完成操作
        /// </summary>
        /// <param name="args"></param>
        /// <param name="sqls"></param>
        /// <param name="ps"></param>
        public override void FlowCompleting(FlowRoutingEventArgs args, List<QueryNode> sqls, ParameterCollection ps)
        {
            args.EntityState = (int)ECSDataStateType.Complete;
            args.EntityStateDesc = ReflectUtils.GetEnumDescription(ECSDataStateType.Complete);
        }

        /// <summary>
        /// 流程删除操作
        /// </summary>
        /// <param name="args"></param>
        /// <param name="sqls"></param>
        /// <param name="ps"></param>
        public override void FlowCancelling(FlowRoutingEventArgs args, List<QueryNode> sqls, ParameterCollection ps)
        {
            args.EntityState = (int)ECSDataStateType.Cancel;
            args.EntityStateDesc = ReflectUtils.GetEnumDescription(ECSDataStateType.Cancel);
        }
        #endregion
    }
}
