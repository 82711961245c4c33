using System.ComponentModel;

namespace Dorsavo.CarSteward.Flows
{
    /// <summary>
    /// 流程实例数据状态
    /// </summary>
    public enum ECSDataStateType
    {
        /// <summary>
        /// 草稿
        /// </summary>
        [Description("草稿")]
        Draft = 0,

        /// <summary>
        /// 进行中
        /// </summary>
        [Description("流程中")]
        Normal = 10,

        /// <summary>
        /// 已完成
        /// </summary>
        [Description("已结束")]
        Complete = 20,

        /// <summary>
        /// 已作废
        /// </summary>
        [Description("已作废")]
        Cancel = 30
    }
}
