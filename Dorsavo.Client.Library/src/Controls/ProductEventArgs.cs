/*
 * Event argument types for business screens: one for interface setup, and a cancelable family for
 * business, data and flow-routing operations. The operation types share OperateEventArgs, which
 * holds the business id, instance id and entity id, an optional cancel reason and a new entity
 * state, and it records whether a handler assigned that state.
 */
using System;
using System.ComponentModel;
using Xceed.Wpf.Toolkit;

namespace Dorsavo.Controls
{
    /// <summary>
    /// 初始化界面事件参数
    /// </summary>
    public class InitInterfaceEventArgs : EventArgs
    {
        public InitInterfaceEventArgs(int busiId)
        {
            this.BusiId = busiId;
        }

        public int BusiId { get; private set; }

        public string FlowOnestopName { get; set; }

        /// <summary>
        /// Handlers can read the buttons, but only code in this assembly can assign them.
        /// </summary>
        public DropDownButton QueryButton { get; internal set; }
        public DropDownButton PrintButton { get; internal set; }
    }

    /// <summary>
    /// 处理事件参数
    /// </summary>
    public abstract class OperateEventArgs : CancelEventArgs
    {
        /// <summary>
        /// Cancel starts false through the CancelEventArgs(false) base, so an operation proceeds
        /// unless a handler sets it.
        /// </summary>
        public OperateEventArgs(int busiId, string instId, string entityId)
            : base(false)
        {
            this.BusiId = busiId;
            this.InstId = instId;
            this.EntityId = entityId;
        }

        public string CancelReason { get; set; }

        public int BusiId { get; private set; }

        public string InstId { get; private set; }

        public string EntityId { get; protected internal set; }

        /// <summary>
        /// The defaults are stored directly in the fields, so a new instance reports IsStateChanged
        /// false. Any assignment to EntityState or EntityStateDesc, even of the current value, sets
        /// the flag to true, and nothing here resets it.
        /// </summary>
        private int _entityState = 0;
        public int EntityState
        {
            get { return _entityState; }
            set	{ _entityState = value;	this.IsStateChanged = true; }
        }

        private string _entityStateDesc = null;
        public string EntityStateDesc
        {
            get { return _entityStateDesc; }
            set { _entityStateDesc = value; this.IsStateChanged = true; }
        }

        internal bool IsStateChanged { get; set; }
    }

    /// <summary>
    /// 业务操作事件参数
    /// </summary>
    public class BusiOperateEventArgs : OperateEventArgs
    {
        public BusiOperateEventArgs(int busiId, string instId, string entityId, BusiOperateMode operateMode)
            : base(busiId, instId, entityId)
        {
            this.OperateMode = operateMode;
        }
        /// <summary>
        /// Hides the base property to expose a public setter. Code holding the object as
        /// OperateEventArgs still sees only the protected internal setter.
        /// </summary>
        public new string EntityId
        {
            get { return base.EntityId; }
            set { base.EntityId = value; }
        }
        public BusiOperateMode OperateMode { get; private set; }
    }

    /// <summary>
    /// 数据操作事件参数
    /// </summary>
    public class DataOperateEventArgs : OperateEventArgs
    {
        public DataOperateEventArgs(int busiId, string instId, string entityId, DataOperateMode operateMode)
            : base(busiId, instId, entityId)
        {
            this.OperateMode = operateMode;
        }
        public DataOperateMode OperateMode { get; private set; }
    }

    /// <summary>
    /// 流程路由事件参数
    /// </summary>
    public class FlowRoutingEventArgs : OperateEventArgs
    {
        public FlowRoutingEventArgs(int busiId, string instId, string entityId, Dorsavo.AppService.FlowRoutingMode routingMode)
            : base(busiId, instId, entityId)
        {
            this.RoutingMode = routingMode;
        }

        public Dorsavo.AppService.FlowRoutingMode RoutingMode { get; internal set; }
    }
}
