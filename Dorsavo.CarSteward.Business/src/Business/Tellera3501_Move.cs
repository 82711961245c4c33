/*
 * Shows a folder tree of the user's cloud disk so the user can pick a target folder for a file or
 * directory being moved. PageLoaded adds a root node and loads its children through
 * AsyncLoadSubDirs, which fetches directories from UserFileService and then rebuilds that node's
 * child list. Each folder node gets a placeholder child so it can be expanded, and its first
 * expansion loads the real children. The extra button creates a subdirectory under the selected
 * node and reloads it. Submit refuses invalid targets and otherwise exposes the chosen folder in
 * NewParentDir.
 */
using System;
using System.Windows;
using Dorsavo.Windows;
using Dorsavo.Controls;
using Dorsavo.HotService;
using Dorsavo.Utils;
using Dorsavo.DataEntity;
using System.IO;
using System.ComponentModel;
using System.Windows.Input;

namespace Dorsavo.CarSteward.Business {
    /// <summary>
    /// 对话框界面：移动文件/目录（选择文件存储目录）
    /// </summary>
    public partial class Tellera3501_Move : DialogWindow {
        string _currParentDir;  //要移动的文件/目录的当前存储路径
        bool _isDir;            //是否移动一个目录
        string _currName;       //要移动的文件/目录

        internal Tellera3501_Move(string currParentDir, bool isDir, string currName) {
            InitializeComponent();
            _currParentDir = currParentDir;
            _isDir = isDir;
            _currName = currName;

            //新建子目录
            TelleraButton btnAddSubDir = base.AddBottomButton("新建子目录", TelleraIconType.FolderYellowOptions);
            btnAddSubDir.Margin = new Thickness(6, 0, 140, 0);
            // Creation happens under whatever node is selected when the button is clicked.
            btnAddSubDir.Click += new RoutedEventHandler(BtnAddDir_Click);
        }

        public string NewParentDir { get; private set; }        //目标存储目录
        /// <summary>
        /// Set when a directory is created, and it stays true even if the dialog is then cancelled.
        /// </summary>
        public bool IsCreatedDir { get; private set; }          //是否新建了目录

        protected override void PageLoaded(RoutedEventArgs e) {
            TelleraTreeViewItem root = new TelleraTreeViewItem("我的云盘");
            // The root's TreeId is compared with _currParentDir on submit, so an item already in
            // the root cannot be moved to the root.
            root.TreeId = "";   //空表示根目录
            root.HasIcon = true;
            root.IconUri = new Uri("/Dorsavo.CarSteward.Business;component/Images/CloudDisk/home.png", UriKind.Relative);
            tvFolderTree.Items.Add(root);
            tvFolderTree.SetSelectedItem(root);
            root.IsExpanded = true;

            AsyncLoadSubDirs(root);
        }

        //异步加载子目录
        private void AsyncLoadSubDirs(TelleraTreeViewItem currNode) {
            base.ShowWaitPromptAsync("", (e) => {
                // The node's TreeId is passed as the parent path to list.
                BindingList<FileRemoteInfo> dirList = UserFileService.GetDirectories(currNode.TreeId);
                e.Result = dirList;
            }, (e) => {
                System.Collections.IList dirList = e.Result as System.Collections.IList;

                // Clearing removes the placeholder or earlier children, so reloading a node after
                // creating a directory does not duplicate entries.
                currNode.Items.Clear();
                foreach (FileRemoteInfo dirInfo in dirList) {
                    TelleraTreeViewItem newTreeItem = new TelleraTreeViewItem(Path.GetFileName(dirInfo.Name));
                    // TreeId keeps the full name returned by the service, while the label shows
                    // only its last segment; for example, a Name of a\b is labelled b.
                    newTreeItem.TreeId = dirInfo.Name;
                    newTreeItem.HasIcon = true;
                    newTreeItem.Cursor = Cursors.Hand;
                    newTreeItem.IconUri = new Uri("/Dorsavo.CarSteward.Business;component/Images/CloudDisk/folder_close.png", UriKind.Relative);
                    newTreeItem.IconExpandedUri = new Uri("/Dorsavo.CarSteward.Business;component/Images/CloudDisk/folder_open.png", UriKind.Relative);

                    TelleraTreeViewItem dummyItem = new TelleraTreeViewItem("");    //产生+号以便展开一级
                    dummyItem.Cursor = Cursors.Hand;
                    // This marker is what DirNode_Expanded looks for to decide whether the node's
                    // children have been loaded.
                    dummyItem.TreeId = "_dummy";
                    newTreeItem.Items.Add(dummyItem);

                    newTreeItem.Expanded += new RoutedEventHandler(DirNode_Expanded);

                    currNode.Items.Add(newTreeItem);
                }
                tvFolderTree.Focus();
            });
        }

        private void DirNode_Expanded(object sender, RoutedEventArgs e) {
            TelleraTreeViewItem currNode = sender as TelleraTreeViewItem;
            // Unhooking means expansion loads each node at most once; later reloads come only from
            // creating a directory.
            currNode.Expanded -= new RoutedEventHandler(DirNode_Expanded);

            if (currNode.Items.Count == 1 && ((TelleraTreeViewItem)currNode.Items[0]).TreeId == "_dummy") {
                AsyncLoadSubDirs(currNode);
            }
        }

        //新建一个子目录
        private void BtnAddDir_Click(object sender, RoutedEventArgs e) {
            WpfCtrlUtils.ShowInputBox(null, "请输入子目录名称...", "子目录名称", "", (flag, newDirName) => {
                if (flag && !String.IsNullOrWhiteSpace(newDirName)) {
                    if (!FileUtils.IsValidDirName(newDirName)) {
                        base.ShowWarning("请输入有效的目录名，不能包含特殊字符！");
                        return;
                    }

                    try {
                        UserFileService.CreateDirectory(StringUtils.PathCombine(tvFolderTree.SelectedItem.TreeId, newDirName));
                        IsCreatedDir = true;

                        //刷新当前节点和下级节点
                        AsyncLoadSubDirs(tvFolderTree.SelectedItem);
                    } catch (Exception ex) {
                        base.ShowWarning(ex.Message);
                    }
                }
            });
        }

        protected override void btnSubmitClick() {
            // The target is rejected if it is the current parent folder or, when moving a
            // directory, the directory itself or any folder beneath it.
            if (tvFolderTree.SelectedItem.TreeId == _currParentDir || (_isDir && IsCurrentSubDir())) {
                base.ShowWarning("存储路径不能为当前存储路径！");
                return;
            }

            NewParentDir = tvFolderTree.SelectedItem.TreeId;
            this.DialogResult = true;
        }

        private bool IsCurrentSubDir() {
            // Walks from the selected node up through ParentItem and compares each TreeId with
            // _currName. For example, when moving docs and selecting docs\sub, the parent docs
            // matches and the method returns true.
            TelleraTreeViewItem tmp = tvFolderTree.SelectedItem;
            while (tmp != null) {
                if (tmp.TreeId == _currName) return true;
                tmp = tmp.ParentItem;
            }
            return false;
        }
        protected override void btnCnacelClick() {
            // NewParentDir is left unset on cancel.
            this.DialogResult = false;
        }
    }
}
