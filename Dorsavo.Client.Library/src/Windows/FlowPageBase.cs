using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Dorsavo.Query;
using Dorsavo.Controls;

namespace Dorsavo.Windows
{
    /// <summary>
    /// 业务控件的基类
    /// </summary>
    public class FlowPageBase : PageBase, IFlowPageIntf
    {
        #region 构造
        /// <summary>
        /// 初始化
        /// </summary>
        public FlowPageBase(){}

        //业务工具条的接口对象
        public IFlowMainIntf MainIntf { get; set; }

        /// <summary>
        /// 填完信息后，点击完成
        /// </summary>
        public virtual void MainInit(InitInterfaceEventArgs args) { }

        /// <summary>
        /// 重置
        /// </summary>
        public virtual void MainReset(InitInterfaceEventArgs args) { }


        /// <summary>
        /// 新增操作
        /// </summary>
        /// <param name="args">返回时可以判断（args.Cancel状态），主要目的是判断是否中断当前操作，
        /// 如果返回时此状态被设置为True，则工具条等相关作业将被中断，如果需要返回当前实体的编号，可以设置args.EntityId的值</param>
        /// <param name="nodes">相关节点信息，例如执行序号和选择的系统编号等等</param>
        /// <param name="parameters">状态参数，发布时候根据状态的定义，自动封装的内容</param>
        public virtual void BusiNewAdd(BusiOperateEventArgs args, List<QueryNode> nodes, ParameterCollection parameters)
        {
            // By default the EntityId is cleared and Cancel is left unchanged, so the toolbar gets
            // no entity id and goes on unless an override sets one.
            args.EntityId = string.Empty;
        }

        /// <summary>
        /// 新增操作
        /// </summary>
        /// <param name="args">返回时可以判断（args.Cancel状态），主要目的是判断是否中断当前操作，
        /// 如果返回时此状态被设置为True，则工具条等相关作业将被中断，如果需要返回当前实体的编号，可以设置args.EntityId的值</param>
        /// <param name="nodes">相关节点信息，例如执行序号和选择的系统编号等等</param>
        /// <param name="parameters">状态参数，发布时候根据状态的定义，自动封装的内容</param>
        public virtual void BusiCopyAdd(BusiOperateEventArgs args, List<QueryNode> nodes, ParameterCollection parameters)
        {
            // The copy hook also clears EntityId by default. A copied entry reports no id unless
            // an override gives it one, and Cancel is left as passed in.
            args.EntityId = string.Empty;
        }

        /// <summary>
        /// 在需要显示的界面上显示数据（暂时没有什么用）
        /// </summary>
        /// <param name="args"></param>
        public virtual void BusiShow(BusiOperateEventArgs args) { }

        /// <summary>
        /// 删除的时候调用的方法，如果返回的args.Cancel为True，则会中断系统执行，可以自行处理（不再执行工具条的删除）
        /// </summary>
        /// <param name="nodes">相关节点信息，例如执行序号和选择的系统编号等等，在需要的情况下返回相关的标识（例如是否成功删除）</param>
        /// <param name="parameters">状态参数，发布时候根据状态的定义，自动封装的内容</param>
        public virtual void BusiDeleting(BusiOperateEventArgs args, List<QueryNode> nodes, ParameterCollection parameters) { }

        /// <summary>
        /// 删除操作后
        /// </summary>
        public virtual void BusiDeleted(BusiOperateEventArgs args) { }
        /// <summary>
        /// 执行保存
        /// </summary>
        /// <param name="args"></param>
        public virtual void DataSaves(DataOperateEventArgs args) { }
        /// <summary>
        /// 执行取消
        /// </summary>

        public virtual void DataCancel(DataOperateEventArgs args) { }

        /// <summary>
        /// 打印
        /// </summary>
        /// <param name="args"></param>
        public virtual void DataPrint(DataOperateEventArgs args) { }

        /// <summary>
        /// 流程路由判断
        /// </summary>
        public virtual void FlowCanRoute(FlowRoutingEventArgs args) { }

      
        /// <summary>
        /// 判断是否可以流程流转
        /// </summary>
        /// <param name="nodes">相关节点信息，例如执行序号和选择的系统编号等等，在需要的情况下返回相关的标识（例如是否成功删除）</param>
        /// <param name="parameters">状态参数，发布时候根据状态的定义，自动封装的内容</param>
        public virtual void FlowRouting(FlowRoutingEventArgs args,List<QueryNode> nodes, ParameterCollection parameters) { }

        /// <summary>
        /// 完成动作
        /// </summary>
        /// <param name="nodes">相关节点信息，例如执行序号和选择的系统编号等等，在需要的情况下返回相关的标识（例如是否成功删除）</param>
        /// <param name="parameters">状态参数，发布时候根据状态的定义，自动封装的内容</param>
        public virtual void FlowCompleting(FlowRoutingEventArgs args,List<QueryNode> nodes, ParameterCollection parameters) { }

        /// <summary>
        /// 撤消动作
        /// </summary>
        /// <param name="nodes">相关节点信息，例如执行序号和选择的系统编号等等，在需要的情况下返回相关的标识（例如是否成功删除）</param>
        /// <param name="parameters">状态参数，发布时候根据状态的定义，自动封装的内容</param>
        public virtual void FlowCancelling(FlowRoutingEventArgs args, List<QueryNode> nodes, ParameterCollection parameters) { }
        #endregion
    }

}
