using System.Data;
using Dorsavo.Controls;

namespace Dorsavo.Utils
{
    /// <summary>
    /// 构建树型Item回调
    /// </summary>
    /// <param name="item"></param>
    /// <param name="row"></param>
    public delegate void BuildCodeTreeCallback(TelleraTreeViewItem item, DataRow row);

    /// <summary>
    /// 树型列表中Item生成器
    /// </summary>
    /// <param name="e"></param>
    public delegate void CodeTreeItemCreater(TreeItemCreaterEventArgs e);
}
