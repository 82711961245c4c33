/*
 * Tree node for TelleraTreeView that keeps its own links and derived values. The owning tree and
 * parent node are set when nodes are added or removed, and are otherwise looked up once through
 * WpfCtrlUtils.GetParent. Level and TreeIdPath are cached behind the sentinels -1 and "" and
 * rebuilt from the parent chain on read. Icon, check box and checked state are plain properties
 * that raise PropertyChanged for a template to bind, and the icon bitmap is rebuilt from a stream
 * or URIs whenever a source changes or the node expands or collapses. Mouse presses and check
 * changes are forwarded to the owning tree's events.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace Dorsavo.Controls
{
    public class TelleraTreeViewItem : TreeViewItem, INotifyPropertyChanged
    {
        static TelleraTreeViewItem()
        {
            // Makes the default style lookup use this type's key instead of TreeViewItem's, so a
            // style for TelleraTreeViewItem must be supplied.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TelleraTreeViewItem),
                new FrameworkPropertyMetadata(typeof(TelleraTreeViewItem)));
        }

        public TelleraTreeViewItem() { }

        public TelleraTreeViewItem(string header)
        {
            Header = header;
        }

        private bool _isCheckedTreeView;
        private TelleraTreeView _treeView;
        public TelleraTreeView TreeView
        {
            get
            {
                // _isCheckedTreeView remembers that a lookup already ran, so a node outside any
                // TelleraTreeView does not search again on every read; a non-null value from the
                // internal setter is returned without a lookup.
                if (_treeView != null || _isCheckedTreeView) return _treeView;
                _treeView = WpfCtrlUtils.GetParent<TelleraTreeView>(this);
                _isCheckedTreeView = true;
                return _treeView;
            }
            internal set { _treeView = value; }
        }

        private bool _isCheckedParentItem;
        private TelleraTreeViewItem _parentItem;
        public TelleraTreeViewItem ParentItem
        {
            get
            {
                // Same once-only lookup as TreeView, for the nearest TelleraTreeViewItem above
                // this one; null for a top-level node.
                if (_parentItem != null || _isCheckedParentItem) return _parentItem;
                _parentItem = WpfCtrlUtils.GetParent<TelleraTreeViewItem>(this);
                _isCheckedParentItem = true;
                return _parentItem;
            }
            internal set { _parentItem = value; }
        }

        internal int _level = -1;
        /// <summary>
        /// 在树上层级深度(从 0 开始)
        /// </summary>
        public int Level
        {
            get
            {
                // Example: a top-level node is 0, its child 1 and its grandchild 2. Each node
                // caches its own value, so the parent chain is walked once until ResetSubTreeCache
                // or a removal clears it.
                if (_level == -1) _level = ParentItem != null ? ParentItem.Level + 1 : 0;
                return _level;
            }
        }

        internal string _treeIdPath = "";
        /// <summary>
        /// 直接上级 treeId 路径
        /// </summary>
        public string TreeIdPath
        {
            get
            {
                // Example: ids A, B and C from the top down give A, A\B and A\B\C, so the path
                // ends with this node's own TreeId. Changing TreeId later does not clear the
                // cached path.
                if (_treeIdPath == "")
                    _treeIdPath = ParentItem != null ? ParentItem.TreeIdPath + "\\" + TreeId : TreeId;
                return _treeIdPath;
            }
        }

        /// <summary>
        /// 节点标识
        /// </summary>
        public string TreeId { get; set; }

        /// <summary>
        /// 节点代码
        /// </summary>
        public string TreeCode { get; set; }

        /// <summary>
        /// 关联对象
        /// </summary>
        public object TelleraTag { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChangedEventArgs e = new PropertyChangedEventArgs(propertyName);
                PropertyChanged(this, e);
            }
        }

        private bool _hasIcon;
        public bool HasIcon
        {
            get { return _hasIcon; }
            set
            {
                // Setting HasIcon does not rebuild the bitmap, so it must be true before
                // IconStream, IconUri or IconExpandedUri is set, or before the next expand or
                // collapse, for an icon to appear.
                _hasIcon = value;
                OnPropertyChanged("HasIcon");
            }
        }

        private Stream _iconStream;
        public Stream IconStream
        {
            get { return _iconStream; }
            set
            {
                _iconStream = value;
                ShowNodeIcon();
            }
        }

        private Uri _iconUri;
        public Uri IconUri
        {
            get { return _iconUri; }
            set
            {
                _iconUri = value;
                ShowNodeIcon();
            }
        }

        private Uri _iconExpandedUri;
        public Uri IconExpandedUri
        {
            get { return _iconExpandedUri; }
            set
            {
                _iconExpandedUri = value;
                ShowNodeIcon();
            }
        }

        private BitmapImage _iconSource;
        public BitmapImage IconSource
        {
            get { return _iconSource; }
            set
            {
                _iconSource = value;
                // A bitmap set here is shown until ShowNodeIcon next runs with a source set and
                // replaces it.
                OnPropertyChanged("IconSource");
            }
        }

        /// <summary>
        /// 按展开状态显示节点图标
        /// </summary>
        private void ShowNodeIcon()
        {
            // Does nothing while HasIcon is false or no source is set, so IconSource keeps its
            // last bitmap.
            if (!_hasIcon || (_iconStream == null && _iconUri == null && _iconExpandedUri == null)) return;

            BitmapImage bmp = new BitmapImage();
            bmp.BeginInit();
            try
            {
                // A stream takes precedence over both URIs and is shown in both states; rewinding
                // it lets the same stream be read again on each rebuild.
                if (_iconStream != null)
                {
                    if (_iconStream.CanSeek) _iconStream.Position = 0;
                    bmp.StreamSource = _iconStream;
                }
                else
                {
                    // Each state prefers its own URI and falls back to the other. Example: with
                    // only IconUri set, that image is shown when expanded too.
                    if (IsExpanded)
                    {
                        if (_iconExpandedUri != null)
                        {
                            bmp.UriSource = _iconExpandedUri;
                        }
                        else
                        {
                            bmp.UriSource = _iconUri;
                        }
                    }
                    else
                    {
                        if (_iconUri != null)
                        {
                            bmp.UriSource = _iconUri;
                        }
                        else
                        {
                            bmp.UriSource = _iconExpandedUri;
                        }
                    }
                }
                bmp.EndInit();
            }
            catch { }
            // A failure while loading is swallowed and the bitmap is still published, as for a
            // successful load.
            _iconSource = bmp;
            OnPropertyChanged("IconSource");
        }

        /// <summary>
        /// 可选项开关
        /// </summary>
        private bool _hasCheckBox;
        public bool HasCheckBox
        {
            get { return _hasCheckBox; }
            set
            {
                _hasCheckBox = value;
                OnPropertyChanged("HasCheckBox");
            }
        }

        /// <summary>
        /// 可选项可编辑性开关
        /// </summary>
        private bool _checkBoxEnabled=true;
        public bool CheckBoxEnabled
        {
            get { return _checkBoxEnabled; }
            set
            {
                _checkBoxEnabled = value;
                OnPropertyChanged("CheckBoxEnabled");
            }
        }

        /// <summary>
        /// 可选项已选状态
        /// </summary>
        private bool _isChecked;
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                OnPropertyChanged("IsChecked");
                // The tree event fires only once the item is attached to an TelleraTreeView; both
                // notices fire on every set, even when the value is unchanged.
                if (TreeView != null)
                    TreeView.OnItemCheckChanged(this, EventArgs.Empty);
            }
        }

        protected override void OnExpanded(RoutedEventArgs e)
        {
            base.OnExpanded(e);
            // Rebuilds the icon so the expanded or collapsed URI matches the new state.
            ShowNodeIcon();
        }

        protected override void OnCollapsed(RoutedEventArgs e)
        {
            base.OnCollapsed(e);
            ShowNodeIcon();
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            // Child containers are TelleraTreeViewItem too, so the links and events work at every
            // depth.
            return new TelleraTreeViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return (item is TelleraTreeViewItem);
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
            {
                // Children must be TelleraTreeViewItem, since the typed foreach throws
                // InvalidCastException otherwise. They take this node's TreeView, which is still
                // null if this node is not attached yet.
                foreach (TelleraTreeViewItem item in e.NewItems)
                {
                    item.TreeView = TreeView;
                    item.ParentItem = this;
                    // Clears the cached Level and TreeIdPath down the whole added subtree, since
                    // they depend on the new parent.
                    ResetSubTreeCache(item);
                }
            }

            if (e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Replace)
            {
                foreach (TelleraTreeViewItem item in e.OldItems)
                {
                    // Only the removed node's own links and caches are cleared; its descendants
                    // keep their cached values.
                    item.TreeView = null;
                    item.ParentItem = null;
                    item._level = -1;
                    item._treeIdPath = "";
                }
            }
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            // The item must belong to an TelleraTreeView, since TreeView is dereferenced; ClickCount 3
            // or more raises neither event.
            if (e.ClickCount == 1) TreeView.OnItemClick(this, e);
            else if (e.ClickCount == 2) TreeView.OnItemDoubleClick(this, e);
            base.OnMouseDown(e);
        }

        public int GetNodeCount(bool includeSubTree)
        {
            return GetNodeCount(this, includeSubTree);
        }

        private static int GetNodeCount(TelleraTreeViewItem item, bool includeSubTree)
        {
            // Example: a node with two children, the first holding three more, gives 2 without the
            // subtree and 5 with it. The subtree walk casts each child, so every child must then
            // be a TelleraTreeViewItem.
            int nodeCount = item.Items.Count;
            if (includeSubTree)
            {
                foreach (var subItem in item.Items)
                {
                    nodeCount += GetNodeCount((TelleraTreeViewItem)subItem, true);
                }
            }
            return nodeCount;
        }

        internal static void ResetSubTreeCache(TelleraTreeViewItem item)
        {
            // Entries that are not TelleraTreeViewItem are skipped along with whatever lies below
            // them.
            item._level = -1;
            item._treeIdPath = "";
            foreach (var subItem in item.Items)
            {
                var child = subItem as TelleraTreeViewItem;
                if (child != null) ResetSubTreeCache(child);
            }
        }
    }
}
