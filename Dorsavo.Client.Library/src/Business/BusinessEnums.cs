namespace Dorsavo.Business
{
    /// <summary>
    /// 表格导出数据列模式
    /// </summary>
    public enum ExportColumnType
    {
        /// <summary>
        /// All exports every column; Include and Exclude act on a chosen column list.
        /// </summary>
        All,
        Include,
        Exclude,
    }

    /// <summary>
    /// 表格导出文件类型
    /// </summary>
    public enum ExportFileType
    {
        Excel,
        CSV,
    }

    /// <summary>
    /// 过滤框控件类型
    /// </summary>
    public enum FilterControlType
    {
        TextBox,
        DatePicker, 
    }

    /// <summary>
    /// 表格导入数据列模式
    /// </summary>
    public enum ImportColumnType
    {
        /// <summary>
        /// Sequence maps columns by position, ByMapping by an explicit mapping.
        /// </summary>
        Sequence,
        ByMapping,
    }

    /// <summary>
    /// 表格导入文件类型
    /// </summary>
    public enum ImportFileType
    {
        Excel,
        CSV,
    }

    /// <summary>
    /// Sql条件运算符
    /// </summary>
    public enum SqlOperator
    {
        /// <summary>
        /// Declared order sets the numeric values, so new operators belong at the end to keep
        /// stored values stable.
        /// </summary>
        Like,
        Equal,
        NotEqual,
        MoreThan,
        LessThan,
        MoreThanOrEqual,
        LessThanOrEqual,
        In
    }
}
