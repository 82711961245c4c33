using System.ComponentModel;

namespace Dorsavo.AppService
{
    /// <summary>
    /// 作业任务状态
    /// </summary>
    public enum FlowTaskStatus
    {
        /// <summary>
        /// 本员工执行中
        /// </summary>
        [Description("")]
        Runing = 0,
         
        /// <summary>
        /// 转发（流转到了下级节点）
        /// </summary>
        [Description("转发")]
        Forward = 10,

        /// <summary>
        /// 转派（在本节点转交他员工处理，任务结束）
        /// </summary>
        [Description("转派")]
        Assign = 20,

        /// <summary>
        /// 退回（上级节点可重新处理）
        /// </summary>
        [Description("退回")]
        Backward = 30,

        /// <summary>
        /// 越级打回（退回到指定的节点可重新处理）
        /// </summary>
        [Description("越级打回")]
        OverstepBackward = 40,

        /// <summary>
        /// 作废
        /// </summary>
        [Description("作废")]
        Cancel = 100
    }

    /// <summary>
    /// 流程实例状态
    /// </summary>
    public enum FlowInstanceStatus
    {
        /// <summary>
        /// 流程可执行中
        /// </summary>
        [Description("")]
        Runing = 0,

        /// <summary>
        /// 流程已结束
        /// </summary>
        [Description("完成")]
        Complete = 10,

        /// <summary>
        /// 作废
        /// </summary>
        [Description("作废")]
        Cancel = 100
    }

    /// <summary>
    /// 流程流转方式
    /// </summary>
    public enum FlowRoutingMode
    {
        /// <summary>
        /// 向下转发
        /// </summary>
        [Description("向下转发")]
        Forward = 0,

        /// <summary>
        /// 同级转派
        /// </summary>
        [Description("同级转派")]
        Assign = 1,

        /// <summary>
        /// 向上打回
        /// </summary>
        [Description("向上打回")]
        Backward = 2,
        
        /// <summary>
        /// 越级打回
        /// </summary>
        [Description("越级打回")]
        OverstepBackward = 3,
        
        /// <summary>
        /// 作废任务
        /// </summary>
        [Description("作废任务")]
        Cancel = 4,
        
        /// <summary>
        /// 完成任务
        /// </summary>
        [Description("完成任务")]
        Complete = 5,
    }
}
