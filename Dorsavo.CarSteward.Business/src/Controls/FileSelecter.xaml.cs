/*
 * Modal browser for local drives, with a folder tree and a list of the selected folder's
 * subfolders and files, that returns the chosen entries as FileRemoteInfo. Tree nodes are filled
 * lazily: each drive or folder node starts with a single placeholder child tagged TmpTreeId, and
 * the first expansion swaps it for the real subfolders. Selecting a tree node reloads the list
 * through RefreshDirAndFiles. Sort direction is kept in each column header icon's Tag. The static
 * LastSelectedDir keeps the folder of the last submit so the next instance reopens there, walking
 * the tree path one level at a time through LoadDirToLast.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.IO;
using Dorsavo.Controls;
using Dorsavo.HotService;
using Dorsavo.DataSource;
using System.ComponentModel;
using System.Data;

namespace Dorsavo.CarSteward.Controls
{
    /// <summary>
    /// 作路径选择器控件(类似系统自带的文件对话框)
    /// </summary>
    public partial class FileSelecter : Dorsavo.Windows.DialogWindow
    {
        /// <summary>
        /// 记录上次关闭窗口时选择的所属文件夹，默认为null
        /// </summary>
        private static string LastSelectedDir = null;

        /// <summary>
        /// TreeId of the placeholder child; a node whose only child carries it has not had its
        /// subfolders read yet.
        /// </summary>
        private const string TmpTreeId = "_dummy";

        public FileSelecter()
        {
            InitializeComponent();
            // Starts from the folder of the last submit in this process; the caller may overwrite
            // InitialDirectory before the window loads.
            InitialDirectory = LastSelectedDir;
        }

        #region 属性
        /// <summary>
        /// 打开该窗口时默认的所属文件夹，默认为null
        /// </summary>
        public string InitialDirectory
        {
            get;
            set;
        }
        /// <summary>
        /// 是否多选
        /// </summary>
        public bool Multiselect
        {
            get;
            set;
        }
        /// <summary>
        /// 点击"完成"按钮后获取选中的文件夹，不含文件名
        /// </summary>
        public string SelectedOwnerDir
        {
            get;
            set;
        }
        /// <summary>
        /// 点击"完成"按钮后获取选中的文件名信息,只取第一个文件名
        /// </summary>
        public Dorsavo.HotService.FileRemoteInfo FILENAME
        {
            get
            {
                // Returns the first selected entry, or null when the selection array is empty.
                if (FileNames.Length > 0)
                {
                    return FileNames[0];
                }
                return null;
            }
        }
        /// <summary>
        /// 点击"完成"按钮后获取选中的文件名信息,可获取多个文件名
        /// </summary>
        public Dorsavo.HotService.FileRemoteInfo[] FileNames;
        #endregion

        #region 公开方法
        /// <summary>
        /// 是否普通文件(限制了路径信息的显示)
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static bool IsNormalFile(string filePath)
        {
            // Entries are hidden in three cases: a folder named $RECYCLE.BIN in any letter case,
            // any entry carrying one of the listed attribute flags, or an extension of .scc or
            // .tmp compared without regard to case.
            FileAttributes attributes = File.GetAttributes(filePath);

            //隐藏回收站
            if ((attributes & FileAttributes.Directory) == FileAttributes.Directory
                && string.Compare(Path.GetFileName(filePath), "$RECYCLE.BIN", true) == 0)
            {
                return false;
            }
            //隐藏系统文件
            if ((attributes & FileAttributes.Hidden) == FileAttributes.Hidden
                || (attributes & FileAttributes.System) == FileAttributes.System
                || (attributes & FileAttributes.SparseFile) == FileAttributes.SparseFile
                || (attributes & FileAttributes.Temporary) == FileAttributes.Temporary
                || (attributes & FileAttributes.Offline) == FileAttributes.Offline
                || (attributes & FileAttributes.NotContentIndexed) == FileAttributes.NotContentIndexed
                )
            {
                return false;
            }
            string ext = Path.GetExtension(filePath);
            //隐藏是SVN自动产生的*.scc和*.tmp文件
            if (string.Compare(ext, ".scc", true) == 0 || string.Compare(ext, ".tmp", true) == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 检查文件大小是否超过限制（5*10M）
        /// </summary>
        /// <param name="localFilePath"></param>
        /// <returns></returns>
        public static bool IsOvertopSize(string localFilePath)
        {
            //单文件大小检查
            long fileSize = Dorsavo.Utils.FileUtils.GetFileSize(localFilePath);
            // The limit is 52,428,800 bytes (50 MiB); a file of exactly that size does not count
            // as too large.
            if (fileSize > 52428800)      //1024*1024*50
            {
                return true;
            }
            return false;
        }
        #endregion
        #region 加载
        protected override void PageLoaded(RoutedEventArgs e)
        {
            // Multiselect is read only here, so it must be set before the window loads.
            if (Multiselect)
            {
                lvFileList.SelectionMode = SelectionMode.Extended;
            }
            else
            {
                lvFileList.SelectionMode = SelectionMode.Single;
            }

            var drives = DriveInfo.GetDrives();
            TelleraTreeViewItem firstNode = null;
            foreach (DriveInfo drive in drives)
            {
                // Skips drives that are not ready, network drives and drives with no root. Each
                // remaining drive becomes a root node whose TreeId is the drive name with its
                // backslash, e.g. C:\ shown as "System (C:)".
                if (!drive.IsReady || drive.DriveType == DriveType.Network || drive.DriveType == DriveType.NoRootDirectory)
                {
                    continue;
                }
                string rootName = drive.Name.TrimEnd('\\');
                var itemRoot = new TelleraTreeViewItem(string.Format("{0} ({1})", drive.VolumeLabel, rootName));
                itemRoot.TreeId = drive.Name;
                itemRoot.HasIcon = true;
                itemRoot.Cursor = Cursors.Hand;
                itemRoot.IconUri = new Uri("/Dorsavo.CarSteward.Business;component/Images/CloudDisk/Hard_Drive.png", UriKind.Relative);

                // The placeholder child makes the node show an expander before its subfolders have
                // been read.
                var tvi = new TelleraTreeViewItem("");//占位符
                tvi.Cursor = Cursors.Hand;
                tvi.TreeId = TmpTreeId;
                itemRoot.Items.Add(tvi);
                itemRoot.Expanded += DirNode_Expanded;

                tvFolderTree.Items.Add(itemRoot);
                if (firstNode == null)
                {
                    firstNode = itemRoot;
                }
            }

            // With no start folder, the first usable drive is selected and both its file list and
            // its subtree are loaded directly.
            if (string.IsNullOrWhiteSpace(InitialDirectory))
            {
                tvFolderTree.SetSelectedItem(firstNode);
                RefreshDirAndFiles(true);
                // The handler is attached only after the initial selection, so that selection does
                // not trigger a second reload; removing it first keeps it from being attached
                // twice.
                tvFolderTree.SelectedItemChanged -= tvFolderTree_SelectedItemChanged;
                tvFolderTree.SelectedItemChanged += tvFolderTree_SelectedItemChanged;
                return;
            }

            //显示最后打开的路径
            string[] dirArray = InitialDirectory.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            LoadDirToLast(dirArray, 0, tvFolderTree.Items);
        }
        /// <summary>
        /// Compares each node's name with dirArr[index], ignoring case. A root TreeId such as D:\
        /// is trimmed to D:, and a folder path such as D:\Work is reduced to Work. When a match has
        /// deeper parts left, its subfolders are loaded and the method calls itself on them in the
        /// callback. Otherwise it selects the deepest match, or the first node of the level if
        /// nothing matched.
        /// </summary>
        private void LoadDirToLast(string[] dirArr, int index, ItemCollection nodes)
        {
            TelleraTreeViewItem node = null;
            foreach (TelleraTreeViewItem n in nodes)
            {
                string onlyDir = n.TreeId.TrimEnd('\\');
                if (onlyDir.Contains('\\'))
                {
                    onlyDir = Path.GetFileName(onlyDir);
                }
                if (string.Compare(onlyDir, dirArr[index], true) == 0)
                {
                    node = n;
                    break;
                }
            }
            // Because of short-circuiting, index is advanced only when a node matched, and the
            // callback captures the advanced value.
            if (node != null && dirArr.Length > ++index)
            {
                LoadDirSubDirs(node, () =>
                {
                    LoadDirToLast(dirArr, index, node.Items);
                });
                return;
            }
            // Unlike the no-start-folder path, the handler is attached before selecting, so this
            // selection loads the file list through tvFolderTree_SelectedItemChanged.
            tvFolderTree.SelectedItemChanged -= tvFolderTree_SelectedItemChanged;
            tvFolderTree.SelectedItemChanged += tvFolderTree_SelectedItemChanged;
            if (node != null)
            {
                tvFolderTree.SetSelectedItem(node);
                return;
            }
            // If this level has no nodes, nothing is selected.
            if (nodes.Count > 0)
            {
                tvFolderTree.SetSelectedItem((TelleraTreeViewItem)nodes[0]);
            }
        }

        #endregion

        #region tvFolderTree控件相关事件
        private void tvFolderTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Clears every sort icon first, because the reloaded list comes back unsorted.
            FileColumnHeader_Click(null, null);
            RefreshDirAndFiles(false);
        }
        #endregion
        #region lvFileList控件相关事件
        /// <summary>
        /// Called with a null sender as a reset that hides every sort icon and clears their Tags.
        /// On a header click it toggles the clicked column: a Tag of asc sorts descending and
        /// stores desc, and any other Tag, including the empty one after a reset, sorts ascending.
        /// The header StackPanel's Tag picks the key: Name, Size, or LastWriteTime for anything
        /// else.
        /// </summary>
        private void FileColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            //初始化
            if (sender == null)
            {
                foreach (GridViewColumn gvCol in ((GridView)lvFileList.View).Columns)
                {
                    Image icon = (gvCol.Header as StackPanel).Children[0] as Image;
                    icon.Visibility = Visibility.Collapsed;
                    icon.Tag = "";
                }
                return;
            }

            // Clicks that did not originate on a column header are ignored.
            GridViewColumnHeader gvHeader = e.OriginalSource as GridViewColumnHeader;
            if (gvHeader == null)
            {
                return;
            }
            GridViewColumn gvColumn = gvHeader.Column;
            foreach (GridViewColumn col in ((GridView)lvFileList.View).Columns)
            {
                StackPanel sp = col.Header as StackPanel;
                Image icon = sp.Children[0] as Image;
                // Other columns only have their icon hidden and keep their Tag, so clicking one of
                // them again continues from its previous direction.
                if (gvColumn != col)
                {
                    //重置Icon
                    icon.Visibility = Visibility.Collapsed;
                    continue;
                }
                string header = DbValueConvert.ToString(sp.Tag, "");
                string tag = DbValueConvert.ToString(icon.Tag, "");

                BindingList<FileRemoteInfo> list = lvFileList.ItemsSource as BindingList<FileRemoteInfo>;
                List<FileRemoteInfo> orderedList = null;
                if (tag == "asc")
                {
                    icon.Tag = "desc";
                    if (string.Compare(header, "Name", true) == 0)
                    {
                        orderedList = list.OrderByDescending(f => f.Name).ToList();
                    }
                    else if (string.Compare(header, "Size", true) == 0)
                    {
                        orderedList = list.OrderByDescending(f => f.Size).ToList();
                    }
                    else
                    {
                        orderedList = list.OrderByDescending(f => f.LastWriteTime).ToList();
                    }
                }
                else
                {
                    icon.Tag = "asc";
                    if (string.Compare(header, "Name", true) == 0)
                    {
                        orderedList = list.OrderBy(f => f.Name).ToList();
                    }
                    else if (string.Compare(header, "Size", true) == 0)
                    {
                        orderedList = list.OrderBy(f => f.Size).ToList();
                    }
                    else
                    {
                        orderedList = list.OrderBy(f => f.LastWriteTime).ToList();
                    }
                }
                string sourceUrl = string.Format("/Dorsavo.CarSteward.Business;component/Images/CloudDisk/FileSort_{0}.png", icon.Tag);
                icon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(sourceUrl, UriKind.Relative));
                icon.Visibility = Visibility.Visible;

                // Folders and files are sorted together. Folders carry a size of -1, so sorting by
                // size ascending puts every folder before the files.
                lvFileList.ItemsSource = new BindingList<FileRemoteInfo>(orderedList);
            }
        }

        #endregion

        #region 加载文件目录
        /// <summary>
        /// 展开所属文件夹树
        /// </summary>
        /// <param name="IsRefresDirTree"></param>
        private void RefreshDirAndFiles(bool IsRefresDirTree)
        {
            // Takes the selected node, then lists its subfolders as IsDir entries with size -1
            // followed by its files, skipping entries IsNormalFile rejects. With IsRefresDirTree
            // set, the node's tree children are also rebuilt from the same list.
            var currNode = tvFolderTree.SelectedItem;
            ShowWaitPrompt("", () =>
                {
                    //加载目录下的文件夹
                    var dirs = Directory.GetDirectories(currNode.TreeId);
                    BindingList<FileRemoteInfo> dataSouce = new BindingList<FileRemoteInfo>();
                    foreach (var path in dirs)
                    {
                        if (IsNormalFile(path))
                        {
                            DirectoryInfo dirInfo = new DirectoryInfo(path);
                            dataSouce.Add(new FileRemoteInfo(path, true, -1, dirInfo.CreationTime, dirInfo.LastWriteTime));
                        }
                    }
                    //加载目录下的文件
                    var files = Directory.GetFiles(currNode.TreeId);
                    foreach (var path in files)
                    {
                        if (IsNormalFile(path))
                        {
                            FileInfo fileInfo = new FileInfo(path);
                            dataSouce.Add(new FileRemoteInfo(path, false, fileInfo.Length, fileInfo.CreationTime, fileInfo.LastWriteTime));
                        }
                    }

                    // Only the initial load passes true; after a selection change the tree
                    // children are left alone, and expanding the node fills them.
                    if (IsRefresDirTree)
                    {
                        ShowDirSubTree(currNode, dataSouce);
                    }
                    lvFileList.ItemsSource = dataSouce;
                }, null);
        }

        /// <summary>
        /// 展示文件目录
        /// </summary>
        /// <param name="node"></param>
        /// <param name="list"></param>
        private void ShowDirSubTree(TelleraTreeViewItem node, BindingList<FileRemoteInfo> list)
        {
            // Removes every child, including the placeholder, then adds one node per IsDir entry.
            // Each new node gets its own placeholder and a one-time Expanded handler; its TreeId
            // is the full path and its label is the last path segment.
            node.Items.Clear();
            foreach (var dir in list)
            {
                if (dir.IsDir)
                {
                    TelleraTreeViewItem subNode = new TelleraTreeViewItem(Path.GetFileName(dir.Name));
                    subNode.TreeId = dir.Name;
                    subNode.HasIcon = true;
                    subNode.Cursor = Cursors.Hand;
                    subNode.IconUri = new Uri("/Dorsavo.CarSteward.Business;component/Images/CloudDisk/folder_close.png", UriKind.Relative);
                    subNode.IconExpandedUri = new Uri("/Dorsavo.CarSteward.Business;component/Images/CloudDisk/folder_open.png", UriKind.Relative);

                    var tvi = new TelleraTreeViewItem("");
                    tvi.TreeId = TmpTreeId;
                    tvi.Cursor = Cursors.Hand;
                    subNode.Items.Add(tvi);
                    subNode.Expanded += DirNode_Expanded;
                    node.Items.Add(subNode);
                }
            }
        }
        /// <summary>
        /// 目录下的子目录视图(使用只加载子目录，但保留"占位符")
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DirNode_Expanded(object sender, RoutedEventArgs e)
        {
            // Unhooks itself first so later expansions never reload. It loads only while the
            // placeholder is still the sole child, because a node already filled by
            // RefreshDirAndFiles must not be rebuilt.
            TelleraTreeViewItem node = sender as TelleraTreeViewItem;
            node.Expanded -= DirNode_Expanded;

            if (node.Items.Count == 1
                && ((TelleraTreeViewItem)node.Items[0]).TreeId == TmpTreeId)
            {
                LoadDirSubDirs(node, null);
            }
        }
        /// <summary>
        /// Runs the same folder scan as RefreshDirAndFiles without the files, rebuilds the node's
        /// children, and then runs the callback so the caller can act on the new children.
        /// </summary>
        private void LoadDirSubDirs(TelleraTreeViewItem node, Action callback)
        {
            ShowWaitPrompt("", () =>
            {
                //加载目录下的文件夹
                var dirs = Directory.GetDirectories(node.TreeId);
                BindingList<FileRemoteInfo> dataSouce = new BindingList<FileRemoteInfo>();
                foreach (var path in dirs)
                {
                    if (IsNormalFile(path))
                    {
                        DirectoryInfo dirInfo = new DirectoryInfo(path);
                        dataSouce.Add(new FileRemoteInfo(path, true, -1, dirInfo.CreationTime, dirInfo.LastWriteTime));
                    }
                }
                ShowDirSubTree(node, dataSouce);
                if (callback != null)
                {
                    callback();
                }
            }, null);
        }
        #endregion

        #region lvFileList控件事件
        /// <summary>
        /// 双击打开文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lvFileList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            FileRemoteInfo fileInfo = lvFileList.SelectedItem as FileRemoteInfo;
            if (fileInfo == null)
            {
                return;
            }
            // Opening a folder moves the tree to it. If the current tree node still holds only its
            // placeholder, its children are loaded first and the folder is selected in the
            // callback. The folder's full path is passed, the same value stored as the child
            // node's TreeId.
            if (fileInfo.IsDir)
            {
                var selItem = tvFolderTree.SelectedItem;
                if (selItem.Items.Count == 1
                    && ((TelleraTreeViewItem)selItem.Items[0]).TreeId == TmpTreeId)
                {
                    LoadDirSubDirs(selItem, () => { tvFolderTree.SetSelectedItem(fileInfo.Name); });
                    return;
                }
                // Expanding the node makes the child being selected visible.
                selItem.IsExpanded = true;
                tvFolderTree.SetSelectedItem(fileInfo.Name);
            }
            else
            {
                // Double-clicking a file submits the dialog the same way the finish button does.
                btnSubmitClick();
            }
        }
        #endregion
        #region 代替父类方法
        protected override void btnSubmitClick()
        {
            if (lvFileList.SelectedItem == null)
            {
                return;
            }
            // Stores the current tree folder both for the caller and in the static field that the
            // next instance starts from.
            LastSelectedDir = SelectedOwnerDir = tvFolderTree.SelectedItem.TreeId;

            // Copies every selected list item in selection order; because the list mixes folders
            // and files, the result can include folder entries.
            FileNames = new Dorsavo.HotService.FileRemoteInfo[lvFileList.SelectedItems.Count];
            lvFileList.SelectedItems.CopyTo(FileNames, 0);

            DialogResult = true;
        }
        protected override void btnCnacelClick()
        {
            // Cancelling leaves LastSelectedDir unchanged.
            DialogResult = false;
        }
        #endregion
    }
}
