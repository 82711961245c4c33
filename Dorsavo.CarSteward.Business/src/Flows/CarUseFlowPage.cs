/*
 * Car-use flow page that plugs CarUseFlowControl into the shared use-flow page base through the
 * base class's override hooks. CreateBusiControl builds and hosts the form, and InitMasterRow sets
 * defaults for a new request. BusiShow adjusts read-only state per node and binds the master
 * entity. FlowCanRoute blocks a forward step when the request fields are incomplete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Data;

using Dorsavo.Controls;
using Dorsavo.CarSteward.Services;
using Dorsavo.DataEntity;
using Dorsavo.Common;
using Dorsavo.DataSource;
using Dorsavo.Query;
using Dorsavo.AppService;

namespace Dorsavo.CarSteward.Flows
{
    public partial class CarUseFlowPage : ECSUseFlowPageBase
    {
        #region 成员变量

        /// <summary>
        /// Created in CreateBusiControl; SetTitleText, BusiShow and SaveCheckData all dereference
        /// it, so they depend on CreateBusiControl having run first.
        /// </summary>
        private CarUseFlowControl _busiControl;

        #endregion

        #region 构造函数

        public CarUseFlowPage()
        {
            // The view is ECSUseFlowPageBase.xaml, loaded by the base constructor.
        }

        #endregion

        #region 界面框架操作

        protected override void CreateBusiControl(out AttachControl attachControl)
        {
            base.CreateBusiControl(out attachControl);

            _busiControl = new CarUseFlowControl();
            // MainPage is assigned before the control is placed in the border, because its
            // computed properties read MainPage.MainIntf.
            _busiControl.MainPage = this;

            _busiControl.HorizontalAlignment = HorizontalAlignment.Center;
            bdrBusiData.Child = _busiControl;
        }

        protected override void SetTitleText()
        {
            // The modified mark "(*)" goes into the form's own label.
            if (IsDataModified)
                _busiControl.lblModifiedFlag.Text = "(*)";
            else
                _busiControl.lblModifiedFlag.Text = "";
        }

        #endregion

        #region 公共方法

        public override void BusiShow(BusiOperateEventArgs args)
        {
            base.BusiShow(args);

            // 审批环节双方需要编辑业务数据
            if (ECSFlowPageBase.AuditNodes.Contains(MainIntf.NodeId))
            {
                // At audit nodes, both the page flag and the entity are made editable so approvers
                // can set the car and driver.
                MainIntf.DataReadOnly = false;

                MasterEntity.IsReadOnly = false;
            }

            // 附件控件只有申请环节可用
            _attachControl.IsReadOnly = !(MainIntf.NodeId == 100);

            // 绑定数据到UI
            _busiControl.SetNodeId(MainIntf.NodeId);
            // SetNodeId has just raised the property changes with the old context; BindData raises
            // them again once the entity is in place.
            _busiControl.BindData(MasterEntity);
        }

        protected override void InitMasterRow(DataRow masterRow, BusiOperateEventArgs args,
            System.Collections.Generic.List<QueryNode> sqls, ParameterCollection ps)
        {
            base.InitMasterRow(masterRow, args, sqls, ps);

            masterRow["APPLY_BEGIN_TIME"] = System.DateTime.Now;
            // The return time defaults to one day after the start, so a request created at 9:00
            // gets 9:00 the next day.
            masterRow["APPLY_END_TIME"] = System.DateTime.Now.AddDays(1);
            masterRow["PEOPLE_NUMBER"] = 1;
            masterRow["NEED_DRIVER"] = false;
            masterRow["LEVEL_ID"] = 0;
            masterRow["DRIVER_ID"] = 0;

            // 审批新增字段
            masterRow["NEED_TRACK"] = false;
        }

        protected override bool SaveCheckData(ref string errMsg)
        {
            return _busiControl.SaveCheckData(ref errMsg);
        }

        public override void DataPrint(DataOperateEventArgs args)
        {
            base.DataPrint(args);
        }

        public override void FlowCanRoute(FlowRoutingEventArgs args)
        {
            base.FlowCanRoute(args);
            // If the base hook has already cancelled, that decision stands and no further check
            // runs.
            if (args.Cancel)
                return;

            // Only forward routing is validated; other routing modes pass through.
            if (args.RoutingMode == FlowRoutingMode.Forward)
            {
                string msg = "";
                if (!RoutingCheckData(ref msg))
                {
                    args.Cancel = true;
                    ShowWarning(msg);
                    return;
                }
            }
        }

        private bool RoutingCheckData(ref string errMsg)
        {
            IDynamicEntity masterEntity = MasterEntity;

            // Checks apply only at node 100; every other node passes.
            if (MainIntf.NodeId == 100)
            {
                DateTime dtBegin = DbValueConvert.ToDateTime(masterEntity["APPLY_BEGIN_TIME"], DateTime.MinValue);
                // DateTime.MinValue is the fallback for null or unparsable values and means no
                // time was chosen.
                if (dtBegin == DateTime.MinValue)
                {
                    errMsg = "请选择申请出车时间！";
                    return false;
                }

                DateTime dtEnd = DbValueConvert.ToDateTime(masterEntity["APPLY_END_TIME"], DateTime.MinValue);
                if (dtEnd == DateTime.MinValue)
                {
                    errMsg = "请选择计划返车时间！";
                    return false;
                }

                // Equal times pass; only a return time earlier than the departure time is
                // rejected.
                if (dtEnd < dtBegin)
                {
                    errMsg = "返车时间小于出车时间！";
                    return false;
                }

                // A target or reason made only of whitespace counts as empty.
                if (string.IsNullOrWhiteSpace(DbValueConvert.ToString(masterEntity["TARGET_PLACE"], "")))
                {
                    errMsg = "请输入目的地！";
                    return false;
                }

                if (string.IsNullOrWhiteSpace(DbValueConvert.ToString(masterEntity["USE_REASON"], "")))
                {
                    errMsg = "请输入使用事由！";
                    return false;
                }
            }

            return true;
        }

        #endregion
    }
}
