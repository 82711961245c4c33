/*
 * Lets the user choose a target folder in the public cloud disk. The folder tree loads lazily: the
 * root and each newly shown folder get their children from the server only when first expanded,
 * with a placeholder child standing in until then. A bottom button creates a subfolder under the
 * selected node and reloads that node. Submit rejects some targets based on the current parent
 * folder, then returns the selected folder's ID in NewParentId.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Input;
using Dorsavo.CarSteward.Services;
using Dorsavo.Controls;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.Utils;
using Dorsavo.Windows;

namespace Dorsavo.CarSteward.Business {
    /// <summary>
    /// 对话框界面：公共云盘中移动文件/目录（选择存储目录）
    /// </summary>
    public partial class Tellera3502_Move : DialogWindow {
        /// <summary>
        /// The folder that currently holds the item. An ID of 0 means there is none to exclude, so
        /// any folder, including the root, can be chosen.
        /// </summary>
        long _currParentId;     //要移动的文件/目录的当前上级目录ID
        bool _isDir;            //是否移动一个目录

        internal Tellera3502_Move(long currParentId, bool isDir) {
            InitializeComponent();
            _currParentId = currParentId;
            _isDir = isDir;

            //新建子目录
            TelleraButton btnAddSubDir = base.AddBottomButton("新建子目录", TelleraIconType.FolderYellowOptions);
            // The wide right margin places the extra button to the left of the standard dialog
            // buttons.
            btnAddSubDir.Margin = new Thickness(6, 0, 140, 0);
            btnAddSubDir.Click += new RoutedEventHandler(BtnAddDir_Click);
        }

        public long NewParentId { get; private set; }           //目标存储目录ID
        public bool IsCreatedDir { get; private set; }          //是否新建了目录

        protected override void PageLoaded(RoutedEventArgs e) {
            TelleraTreeViewItem root = new TelleraTreeViewItem("公共云盘");
            // Tree IDs are strings parsed with ToInt64(0), so the root's "0" and any unparsable ID
            // both mean the root folder.
            root.TreeId = "0";  //0表示根目录
            root.HasIcon = true;
            root.IconUri = new Uri("/Dorsavo.CarSteward.Business;component/Images/CloudDisk/home.png", UriKind.Relative);
            tvFolderTree.Items.Add(root);
            tvFolderTree.SetSelectedItem(root);
            root.IsExpanded = true;

            AsyncLoadSubDirs(root);
        }

        //异步加载子目录
        private void AsyncLoadSubDirs(TelleraTreeViewItem currNode) {
            long parentId = currNode.TreeId.ToInt64(0);
            base.ShowWaitPromptAsync("", (e) => {
                // The service returns folders and files together; only the rows with ISDIR set
                // become tree nodes.
                e.Result = ECS_CloudFileService.GetDirAndFiles(parentId, true);
            }, (e) => {
                DataTable dirTable = e.Result as DataTable;

                // Existing children, including the placeholder, are replaced, so loading the same
                // node again refreshes it instead of adding duplicates.
                currNode.Items.Clear();
                foreach (DataRow row in dirTable.Rows) {
                    if (!row["ISDIR"].ToBoolean(false)) continue;

                    TelleraTreeViewItem newTreeItem = new TelleraTreeViewItem(DbValueConvert.ToString(row["FILENAME"], ""));
                    newTreeItem.TreeId = DbValueConvert.ToString(row["FILEID"], "");
                    newTreeItem.HasIcon = true;
                    newTreeItem.Cursor = Cursors.Hand;
                    newTreeItem.IconUri = new Uri("/Dorsavo.CarSteward.Business;component/Images/CloudDisk/folder_close.png", UriKind.Relative);
                    newTreeItem.IconExpandedUri = new Uri("/Dorsavo.CarSteward.Business;component/Images/CloudDisk/folder_open.png", UriKind.Relative);

                    // Without a child the tree shows no expand mark. The placeholder gives one,
                    // and its "_dummy" ID marks the node as not yet loaded.
                    TelleraTreeViewItem dummyItem = new TelleraTreeViewItem("");    //产生+号以便展开一级
                    dummyItem.Cursor = Cursors.Hand;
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
            // The handler unhooks itself, so each folder loads from the server at most once
            // through expansion. A later refresh comes only from creating a subfolder.
            currNode.Expanded -= new RoutedEventHandler(DirNode_Expanded);

            // The node is loaded only while the placeholder is its sole child.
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
                        // The new folder goes under the selected node, or under the root when its
                        // ID does not parse.
                        ECS_CloudFileService.AddFileRecord(tvFolderTree.SelectedItem.TreeId.ToInt64(0), newDirName, true, -1, "");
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
            //当前目录为 0 时不限制：个人云盘共享到公共云盘时传 0，根目录也可作为目标
            if ((_currParentId != 0 && tvFolderTree.SelectedItem.TreeId.ToInt64(0) == _currParentId) || (_isDir && IsCurrentSubDir())) {
                base.ShowWarning("存储路径不能为当前存储路径！");
                return;
            }

            NewParentId = tvFolderTree.SelectedItem.TreeId.ToInt64(0);
            this.DialogResult = true;
        }

        private bool IsCurrentSubDir() {
            TelleraTreeViewItem tmp = tvFolderTree.SelectedItem;
            // The walk stops before the root, which has no ParentItem, so the root never counts as
            // a match.
            while (tmp != null && tmp.ParentItem != null) {     //根目录不算作下级目录
                if (tmp.TreeId.ToInt64(0) == _currParentId) return true;
                tmp = tmp.ParentItem;
            }
            return false;
        }

        protected override void btnCnacelClick() {
            this.DialogResult = false;
        }
    }
}
