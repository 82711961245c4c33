using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Dorsavo.DataEntity;
using Dorsavo.Utils;

namespace Dorsavo.Controls
{
    /// <summary>
    /// Turns a coded data table into a tree of T entities, each built from its row.
    /// </summary>
    public class TreeListModel<T> : ITreeListModel where T : DynamicEntity
    {
        /// <summary>
        /// 原始数据集
        /// </summary>
        public TelleraDataTable DataTable { get; private set; }

        /// <summary>
        /// 树型结构最顶层元素
        /// </summary>
        public T Root { get; private set; }

        /// <summary>
        /// 指定 ID （pidValue）对应行的实体对象
        /// </summary>
        public T CurrentEntity { get; private set; }

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="dataTable">原始数据集</param>
        /// <param name="codeRule">代码编码规则</param>
        /// <param name="idField">标识字段名称，节点在指定数据集中的编码</param>
        /// <param name="codeField">代码字段名称，节点在指定数据集中的代码</param>
        /// <param name="textField">显示内容字段名称，节点在指定数据集中的显示内容</param>
        /// <param name="currentId">当前编码</param>
        public TreeListModel(TelleraDataTable dataTable, string codeRule, string idField, string codeField, string textField, string currentId)
            : this(dataTable, codeRule, idField, codeField, textField, "0", currentId)
        { }

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="dataTable">原始数据集</param>
        /// <param name="codeRule">代码编码规则</param>
        /// <param name="idField">标识字段名称，节点在指定数据集中的编码</param>
        /// <param name="codeField">代码字段名称，节点在指定数据集中的代码</param>
        /// <param name="textField">显示内容字段名称，节点在指定数据集中的显示内容</param>
        /// <param name="pidValue">当前结点在数据集中 ID 值</param>
        /// <param name="currentId">当前编码</param>
        public TreeListModel(TelleraDataTable dataTable, string codeRule, string idField, string codeField, string textField, string pidValue, string currentId)
        {
            DataTable = dataTable;
            TextField = textField;
            // Root comes from the first constructor of T with zero or one parameter, in the order
            // reflection returns them; an TelleraException follows when none is found.
            foreach (var cInfo in typeof(T).GetConstructors())
            {
                var pInfos = cInfo.GetParameters();
                if (pInfos.Length == 0) // 无参
                {
                    Root = (T)Activator.CreateInstance(typeof(T));
                    break;
                }
                if (pInfos.Length == 1) // 只有一个参数
                {
                    Root = (T)Activator.CreateInstance(typeof(T), new object[] { null });
                    break;
                }
            }
            if (Root == null)
                throw new TelleraException(string.Format("类型没有无参或具有一个参数的构造方法！", typeof(T).Name));

            // Each row becomes a T built from that row, and its Children receive the row's
            // children. CurrentEntity stays null when no row id equals currentId; with duplicates
            // the last one built wins.
            DbUtils.BuildCodeTree(Root.Children, dataTable, codeRule, idField, codeField, textField, pidValue, false, "", (TreeItemCreaterEventArgs e) =>
            {
                T item = (T)Activator.CreateInstance(typeof(T), e.Row);
                e.Node = item;
                e.Items = item.Children;
                if (currentId == e.Id) CurrentEntity = item;
            }, true);
        }

        /// <summary>
        /// 获取树节点 Icon 的地址
        /// </summary>
        public event Func<IDynamicEntity, string> OnGetIconUrl;
        public string GetIconUrl(IDynamicEntity dataItem)
        {
            // A null or empty handler result falls back to a folder icon for nodes with children
            // and a page icon for leaves.
            string url = OnGetIconUrl != null ? OnGetIconUrl(dataItem) : null;
            if (string.IsNullOrEmpty(url))
            {
                if (dataItem.Children.Count > 0) url = "/Images/TabControl/WebFolder.png";
                else url = "/Images/TabControl/Web.png";
            }
            return url;
        }

        /// <summary>
        /// 树节点中显示的内容字段名称
        /// </summary>
        private string TextField;

        /// <summary>
        /// 获取树节点中显示的内容
        /// </summary>
        /// <param name="dataItem"></param>
        /// <returns></returns>
        public object GetNodeText(IDynamicEntity dataItem)
        {
            return dataItem[TextField];
        }

        /// <summary>
        /// 获取子项
        /// </summary>
        public IEnumerable GetChildren(IDynamicEntity parent)
        {
            // Null stands for the top level, held in Root's Children.
            if (parent == null) parent = Root;
            return parent.Children;
        }

        /// <summary>
        /// 是否有子项(仅指直接子项)
        /// </summary>
        /// <param name="parent"></param>
        /// <returns></returns>
        public bool HasChildren(IDynamicEntity parent)
        {
            // Unlike GetChildren, null is not mapped to Root here.
            return parent.Children.Count > 0;
        }
    }
}
