using System;
using System.ComponentModel;

namespace Dorsavo.DynamicExprs
{
    /// <summary>
    /// 数据结果类型
    /// </summary>
    public enum DataTypes
    {
        /// <summary>
        /// Explicit numbers keep stored values fixed even if members are reordered.
        /// </summary>
        [Description("字符")]
        String = 0,

        [Description("数字")]
        Numeric = 1,

        [Description("日期")]
        DateTime = 2,

        /// <summary>
        /// Logical results use the LogicalValue enum, where False is 0 and True is 1.
        /// </summary>
        [Description("是否")]
        Logical = 3,
    }

    /// <summary>
    /// 是否结果值
    /// </summary>
    public enum LogicalValue
    {
        /// <summary>
        /// 否
        /// </summary>
        [Description("否")]
        False,

        /// <summary>
        /// 是
        /// </summary>
        [Description("是")]
        True,
    } 

    /// <summary>
    /// 结果类型
    /// </summary>
    public enum ResultTypes
    {
        /// <summary>
        /// 是否值
        /// </summary>
        [Description("是否值")]
        LogicalValue,

        /// <summary>
        /// 常量值
        /// </summary>
        [Description("常量值")]
        ConstantValue,

        /// <summary>
        /// 脚本计算
        /// </summary>
        [Description("脚本计算")]
        PythonScript, 

        /// <summary>
        /// 子条件对象
        /// </summary>
        [Description("子条件")]
        SubCondition,

        // 该值作为程序内部算法使用
        [Description("自定义")]
        Custom = 10, 
    }
}
