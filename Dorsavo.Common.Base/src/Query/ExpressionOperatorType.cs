namespace Dorsavo.Query
{
    #region LogicalOperator-逻辑运算类型枚举
    /// <summary>
    /// 逻辑运算类型枚举
    /// </summary>
    public enum LogicalOperator 
    {
        /// <summary>
        /// AND(与)
        /// </summary>
        And = 0,
        /// <summary>
        /// Or(或)
        /// </summary>
        Or = 1
    }
    #endregion

    #region ArithmeticOperators-算术运算符枚举
    /// <summary>
    /// 算术运算符枚举
    /// </summary>
    public enum ArithmeticOperators 
    {
        /// <summary>
        /// 加(+)
        /// </summary>
        Plus = 0,
        /// <summary>
        /// 减(-)
        /// </summary>
        Sub = 1,
        /// <summary>
        /// 乘(*)
        /// </summary>
        Mulit = 2,
        /// <summary>
        /// 除(/)
        /// </summary>
        Div = 3,
        /// <summary>
        /// 连接符(+)
        /// </summary>
        Join = 4//连接
    }
    #endregion

    #region JoinType-连接方式的枚举
    /// <summary>
    /// 连接方式的枚举
    /// </summary>
    public enum JoinType 
    { 
        /// <summary>
        /// 内连接(INNER JOIN)
        /// </summary>
        Inner = 0,
        /// <summary>
        /// 左连接(LEFT OUTER JOIN)
        /// </summary>
        Left = 1,
        /// <summary>
        /// 右连接(RIGHT OUTER JOIN)
        /// </summary>
        Right = 2,
        /// <summary>
        /// 全连接(FULL OUTER JOIN)
        /// </summary>
        Full = 3
    }
    #endregion

    #region QuerySortType-查询排序类型的枚举
    /// <summary>
    /// 查询排序类型的枚举
    /// </summary>
    public enum QuerySortType 
    { 
        /// <summary>
        /// 无
        /// </summary>
        None = 0,
        /// <summary>
        /// 升序
        /// </summary>
        Asc = 1, 
        /// <summary>
        /// 降序
        /// </summary>
        Desc = 2 
    }
    #endregion

    #region 查询条件比较符枚举(CompareOperator)
    /// <summary>
    /// 查询条件比较符枚举
    /// </summary>
    public enum CompareOperator 
    {
        /// <summary>
        /// 等于(=)
        /// </summary>
        Equal = 0,
        /// <summary>
        /// 不等于(!=或&lt;&gt;)
        /// </summary>
        NotEqual = 1,
        /// <summary>
        /// 大于(&gt;)
        /// </summary>
        GreaterThan = 2,
        /// <summary>
        /// 大于等于(&gt;=)
        /// </summary>
        GreaterEqual = 3,
        /// <summary>
        /// 小于(&lt;)
        /// </summary>
        LessThan = 4,
        /// <summary>
        /// 小于等于(&lt;=)
        /// </summary>
        LessEqual = 5,
        /// <summary>
        /// 范围(BETWEEN)
        /// </summary>
        Between = 6,
        /// <summary>
        /// 非范围(NOT BETWEEN)
        /// </summary>
        NotBetween = 7,
        /// <summary>
        /// 类似(LIKE)
        /// </summary>
        Like = 8,
        /// <summary>
        /// 不类似(NOT LIKE)
        /// </summary>
        NotLike = 9,
        /// <summary>
        /// 列表(之一)(IN)
        /// </summary>
        In = 10,
        /// <summary>
        /// 非列表(NOT IN)
        /// </summary>
        NotIn = 11,
        /// <summary>
        /// 判断为空(IS NULL)
        /// </summary>
        IsNull = 12,
        /// <summary>
        /// 比较不为空(IS NOT NULL)
        /// </summary>
        IsNotNull = 13
    }
    #endregion
}
