using System;
using System.ComponentModel;

namespace Dorsavo
{
    #region GeneralDbType-通用数据类型枚举
    /// <summary>
    /// 通用数据类型
    /// </summary>
    [Description("通用数据类型")]
    public enum GeneralDbType
    {
        /// <summary>
        /// 自动
        /// </summary>
        [Description("自动")]
        Auto = 0,
        /// <summary>
        /// 布尔
        /// </summary>
        [Description("布尔")]
        Boolean = 1,
        /// <summary>
        /// 整数
        /// </summary>
        [Description("整数")]
        Int32 = 2,
        /// <summary>
        /// 长整数
        /// </summary>
        [Description("长整数")]
        Int64 = 3,
        /// <summary>
        /// 字符串
        /// </summary>
        [Description("字符串")]
        String = 4,
        /// <summary>
        /// 大文本
        /// </summary>
        [Description("大文本")]
        Text = 5,
        /// <summary>
        /// 数字类型
        /// </summary>
        [Description("数字类型")]
        Decimal = 6,
        /// <summary>
        /// 日期和时间
        /// </summary>
        [Description("日期和时间")]
        DateTime = 7,
        /// <summary>
        /// 日期(不含时间)
        /// </summary>
        [Description("日期(不含时间)")]
        Date = 8,
        /// <summary>
        /// 全球唯一ID
        /// </summary>
        [Description("全球唯一ID")]
        Guid = 9,
        /// <summary>
        /// 字节数组
        /// </summary>
        [Description("字节数组")]
        Blob = 10,
        /// <summary>
        /// 游标类型(Oracle专用)
        /// </summary>
        [Description("游标类型(Oracle专用)")]
        Cursor = 11,
        /// <summary>
        /// 非Unicode字符串
        /// </summary>
        [Description("非Unicode字符串")]
        AnsiString = 12,
        /// <summary>
        /// 地理空间数据类型
        /// </summary>
        [Description("地理空间数据类型")]
        Geography = 20
    }
    #endregion
}
