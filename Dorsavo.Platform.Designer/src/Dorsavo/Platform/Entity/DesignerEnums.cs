/*
 * Numeric codes for scheme tree nodes, edit states and the stored columns named in each summary
 * (BUTTONTYPE, CELLTYPE and so on). Several enums name only some of their codes, so casting a
 * stored integer can give a value with no member, which still compares and converts as its number.
 */
namespace Dorsavo.Platform.Entity
{
    /// <summary>
    /// 查询方案树节点类型
    /// </summary>
    public enum SchemeNodeType
    {
        SystemType = 1,
        MasterType = 2,
        SubType = 3
    }

    /// <summary>
    /// 操作状态：0：不可用；1：未编辑状态；2：新增状态；3：编辑状态
    /// </summary>
    public enum OperStatus
    {
        /// <summary>
        /// Zero is the default of any OperStatus field, so an uninitialised status reads as
        /// Invalid.
        /// </summary>
        Invalid = 0,
        Normal = 1,
        Add = 2,
        Edit = 3
    }

    /// <summary>
    /// 条件区按钮类型(BUTTONTYPE)，0为查询
    /// </summary>
    public enum ButtonType
    {
        /// <summary>
        /// No member is 0, so default(ButtonType) holds the query-button code from the summary
        /// without a name.
        /// </summary>
        Method = 1,
        Report = 2,
        Excel = 3,
        SubWindow = 4,
        Service = 5
    }

    /// <summary>
    /// 显示列单元格类型(CELLTYPE)：2日期，3超链接，5模板
    /// </summary>
    public enum CellType
    {
        Text = 0,
        RightText = 1,
        Checkbox = 4
    }

    /// <summary>
    /// 显示列日期格式(DATETYPE)，即DateToStrConverter的格式号
    /// </summary>
    public enum DataDateType
    {
        DateAndTime = 1
    }

    /// <summary>
    /// 条件/录入控件类型(CTRLTYPE)：4下拉框，6按钮，7线型，9多值列表框
    /// </summary>
    public enum WhereControlType
    {
        /// <summary>
        /// No member here is 0 either, so a default WhereControlType value names no control.
        /// </summary>
        Text = 1,
        EditText = 2,
        Month = 3,
        Tree = 5,
        CheckBox = 8,
        RadioButton = 10
    }

    /// <summary>
    /// 条件值的数据类型(DATATYPE)：2数值，4整数
    /// </summary>
    public enum WhereDateType
    {
        SimpleString = 0,
        ComplexString = 1,
        DateOnly = 3
    }

    /// <summary>
    /// 条件的输入类型(INPUTTYPE)：-1无，0按运算符生成条件，1参数，2输出参数
    /// </summary>
    public enum WhereInupytType
    {
        Equal = 0
    }

    /// <summary>
    /// 条件区、录入区位置(PARAMPOS、DETAILSPOS)
    /// </summary>
    public enum WhereControlPos
    {
        None = 0
    }

    /// <summary>
    /// 表格线(GRIDLINESTYLE)，取值同DataGridGridLinesVisibility
    /// </summary>
    public enum GridLineStyle
    {
        Dark = 3
    }

    /// <summary>
    /// 下拉填充方式(FILLTYPE)：0、1为固定内容，其余执行FILLSQL
    /// </summary>
    public enum FillType
    {
        /// <summary>
        /// 2 is the first code past the fixed-content values 0 and 1, so this fill type runs
        /// FILLSQL.
        /// </summary>
        SingleSqlFill = 2
    }

    /// <summary>
    /// 按权限查询的对象类型
    /// </summary>
    public enum QueryObjType
    {
        Scheme = 1
    }

    /// <summary>
    /// 按权限查询的权限类型
    /// </summary>
    public enum QueryRightType
    {
        Access = 1
    }
}
