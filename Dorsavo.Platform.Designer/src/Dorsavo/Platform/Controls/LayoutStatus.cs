namespace Dorsavo.Platform.Controls
{
    /// <summary>
    /// 查询方案界面的布局状态
    /// </summary>
    public enum LayoutStatus
    {
        /// <summary>
        /// 未准备(方案未读取或读取失败)
        /// </summary>
        Unprepare,
        /// <summary>
        /// 正在读取方案
        /// </summary>
        Preparing,
        /// <summary>
        /// 布局已完成
        /// </summary>
        Prepared
    }

    /// <summary>
    /// 方案文本中的计算表达式
    /// </summary>
    internal delegate object CalcExprDelegate();

    /// <summary>
    /// 控件值变更或按钮的脚本：sender为控件或按钮的信息，datas为全部参数控件
    /// </summary>
    internal delegate void ExecScriptDelegate(object sender, QueryCreator.ParamDatas datas);
}
