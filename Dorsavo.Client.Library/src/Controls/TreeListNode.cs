using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using Dorsavo.DataEntity;

namespace Dorsavo.Controls
{
    /// <summary>
    /// 树型列表的节点，包装模型中的一个数据项
    /// </summary>
    public class TreeListNode : INotifyPropertyChanged
    {
        private bool _isExpanded;
        private bool _isLoaded;
        private INotifyCollectionChanged _watched;

        internal TreeListNode(TreeList tree, TreeListNode parent, IDynamicEntity dataItem)
        {
            TreeList = tree;
            Parent = parent;
            DataItem = dataItem;
            Level = parent == null ? -1 : parent.Level + 1;
            Nodes = new ObservableCollection<TreeListNode>();
        }

        public TreeList TreeList { get; private set; }

        public TreeListNode Parent { get; private set; }

        /// <summary>
        /// 节点对应的数据项（根节点为null）
        /// </summary>
        public IDynamicEntity DataItem { get; private set; }

        /// <summary>
        /// 子节点（展开后才建立）
        /// </summary>
        public ObservableCollection<TreeListNode> Nodes { get; private set; }

        /// <summary>
        /// 层级，最顶层为0
        /// </summary>
        public int Level { get; private set; }

        public object Text
        {
            get { return TreeList.Model == null || DataItem == null ? null : TreeList.Model.GetNodeText(DataItem); }
        }

        public string IconUrl
        {
            get { return TreeList.Model == null || DataItem == null ? null : TreeList.Model.GetIconUrl(DataItem); }
        }

        public bool IsExpandable
        {
            get { return TreeList.Model != null && DataItem != null && TreeList.Model.HasChildren(DataItem); }
        }

        /// <summary>
        /// 在父节点中的顺序
        /// </summary>
        public int Index
        {
            get { return Parent == null ? 0 : Parent.Nodes.IndexOf(this); }
        }

        public TreeListNode PreviousNode
        {
            get
            {
                int index = Index;
                return Parent != null && index > 0 ? Parent.Nodes[index - 1] : null;
            }
        }

        public TreeListNode NextNode
        {
            get
            {
                int index = Index;
                return Parent != null && index >= 0 && index < Parent.Nodes.Count - 1 ? Parent.Nodes[index + 1] : null;
            }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (_isExpanded == value) return;
                _isExpanded = value;
                if (value)
                {
                    LoadNodes();
                    TreeList.ShowChildren(this);
                }
                else
                    TreeList.HideChildren(this);
                OnPropertyChanged("IsExpanded");
            }
        }

        /// <summary>
        /// 从模型取子项建立子节点
        /// </summary>
        internal void LoadNodes()
        {
            if (_isLoaded) return;
            _isLoaded = true;
            Nodes.Clear();
            if (TreeList.Model == null) return;
            IEnumerable children = TreeList.Model.GetChildren(DataItem);
            if (children == null) return;
            foreach (var child in children)
            {
                var entity = child as IDynamicEntity;
                if (entity != null)
                    Nodes.Add(new TreeListNode(TreeList, this, entity));
            }
            _watched = children as INotifyCollectionChanged;
            if (_watched != null)
                _watched.CollectionChanged += Children_CollectionChanged;
        }

        /// <summary>
        /// 数据项的子项改变时重建子节点
        /// </summary>
        private void Children_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            bool expanded = _isExpanded;
            if (expanded)
                TreeList.HideChildren(this);
            Unload();
            if (expanded)
            {
                LoadNodes();
                TreeList.ShowChildren(this);
            }
            OnPropertyChanged("IsExpandable");
        }

        internal void Unload()
        {
            if (_watched != null)
                _watched.CollectionChanged -= Children_CollectionChanged;
            _watched = null;
            foreach (var node in Nodes)
                node.Unload();
            Nodes.Clear();
            _isLoaded = false;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
