using System.ComponentModel;

namespace Dorsavo.CarSteward.Model.OAFlow
{
    /// <summary>
    /// 表单字段类型(FIELD_TYPE)
    /// </summary>
    public enum TelleraFieldType
    {
        /// <summary>
        /// 单行文本
        /// </summary>
        [Description("单行文本")]
        TEXT = 0,

        /// <summary>
        /// 多行文本
        /// </summary>
        [Description("多行文本")]
        MULTI_TEXT = 1,

        /// <summary>
        /// 数字
        /// </summary>
        [Description("数字")]
        NUMBER = 20,

        /// <summary>
        /// 金额
        /// </summary>
        [Description("金额")]
        MONEY = 21,

        /// <summary>
        /// 单选
        /// </summary>
        [Description("单选")]
        MSELECT = 30,

        /// <summary>
        /// 多选
        /// </summary>
        [Description("多选")]
        MULVALUE = 31,

        /// <summary>
        /// 日期
        /// </summary>
        [Description("日期")]
        DATE = 40,

        /// <summary>
        /// 部门
        /// </summary>
        [Description("部门")]
        SELECT_DEPT = 50,

        /// <summary>
        /// 联系人
        /// </summary>
        [Description("联系人")]
        SELECT_CONTACT = 51,

        /// <summary>
        /// 说明文字
        /// </summary>
        [Description("说明文字")]
        PROMPT_TEXT = 90,

        /// <summary>
        /// 图片
        /// </summary>
        [Description("图片")]
        IMAGES = 100
    }
}
