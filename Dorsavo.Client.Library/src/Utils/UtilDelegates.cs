/*
 * Declares the callbacks used when building code trees from data rows. One delegate decorates an
 * existing tree item from its row. The other receives a TreeItemCreaterEventArgs that carries the
 * row, Id, code and header, and its handler sets the created Node and the collection its child
 * items go into.
 */
using System;
using System.Collections;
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

    /// <summary>
    /// 代码树中一项的生成参数：生成器据行、Id、代码和显示文字建出节点，并给出放下级项的集合
    /// </summary>
    public class TreeItemCreaterEventArgs : EventArgs
    {
        public TreeItemCreaterEventArgs(DataRow row, string id, string code, string header)
        {
            Row = row;
            Id = id;
            Code = code;
            Header = header;
        }

        /// <summary>
        /// Private setters leave these four values fixed after construction, while Node and Items
        /// stay null until a handler assigns them.
        /// </summary>
        public DataRow Row { get; private set; }

        public string Id { get; private set; }

        public string Code { get; private set; }

        public string Header { get; private set; }

        /// <summary>生成的节点</summary>
        public object Node { get; set; }

        /// <summary>节点的下级项集合</summary>
        public IList Items { get; set; }
    }
}
