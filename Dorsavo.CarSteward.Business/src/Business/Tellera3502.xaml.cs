/*
 * A WPF page for a shared cloud disk, with a folder tree, a file list for the selected folder, and
 * upload and download queues. PageLoaded reads the service options, builds the two TransferFiles
 * queues and calls InitLoadFiles, which adds the root node "0" and loads its listing. Selecting a
 * tree node clears the search and sort state and calls RefreshDirAndFiles, which fetches rows in
 * the first ShowWaitPromptAsync callback and rebuilds the list and breadcrumb in the second.
 * Folder nodes load their children lazily through a placeholder child. Uploads and downloads walk
 * folders recursively, queue TransferFileInfo items under each queue's LockObj, then start the
 * queue. Owner checks on USER_ID and the access-password dialog gate editing and opening.
 */
using Dorsavo.CarSteward.Controls;
using Dorsavo.CarSteward.Services;
using Dorsavo.Common;
using Dorsavo.Controls;
using Dorsavo.Converter;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.HotService;
using Dorsavo.Platform.Controls;
using Dorsavo.Utils;
using Dorsavo.Windows;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Brushes = System.Windows.Media.Brushes;
using MenuItem = System.Windows.Controls.MenuItem;
using Point = System.Windows.Point;
using TextBox = System.Windows.Controls.TextBox;

namespace Dorsavo.CarSteward.Business
{
    /// <summary>
    /// 公共云盘页面
    /// </summary>
    public partial class Tellera3502 : PageBase
    {
        /// <summary>
        /// Number of the server-side subfolder that new upload save paths go under; it starts from
        /// the first part of LASTDIRINFO and AddSubFile advances it.
        /// </summary>
        private int _currDirName;        //当前目录名
        /// <summary>
        /// Uploads already given a save path under _currDirName; when it reaches 10000, AddSubFile
        /// moves to the next folder number and sets this back to 0.
        /// </summary>
        private int _currFileCount;      //当前目录下已有文件个数
        /// <summary>
        /// Tree column width saved when btnFolderTree_Click collapses the column, so a later click
        /// restores the same width.
        /// </summary>
        private double _gridLeftWidth;   //左边栏初始宽度
        /// <summary>
        /// Upload queue shown in lvUploading; AddSubFile holds its LockObj while updating the two
        /// counters above and adding an item, so both always change together.
        /// </summary>
        private TransferFiles _uploadFiles;
        /// <summary>
        /// Download queue shown in lvDownloading; like the upload queue it is created in
        /// PageLoaded, so it is null until the page has loaded.
        /// </summary>
        private TransferFiles _downloadFiles;
        /// <summary>
        /// 构造函数
        /// </summary>
        public Tellera3502()
        {
            // The page opens on the file grid with the transfer panel hidden and the animation
            // stopped; btnTransfer_Click later switches between these two panels.
            InitializeComponent();
            gifTransfer.IsRunning = false;
            grdFile.Visibility = Visibility.Visible;
            tcTransfer.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// 界面加载时的发生
        /// </summary>
        /// <param name="e"></param>
        protected override void PageLoaded(RoutedEventArgs e)
        {
            //基本设置
            DataTable publicOptions = ECS_CloudFileService.GetPublicOptions();
            // Only the first options row is read; the thread count is passed to both queues.
            int transferThreadCount = publicOptions.Rows[0]["TRANSFERTHREADCOUNT"].ToInt32(0);
            // LASTDIRINFO holds a folder number and a file count separated by a backslash, e.g.
            // "3\120" gives _currDirName 3 and _currFileCount 120; an empty value splits into one
            // empty part, so both counters stay 0.
            string[] lastDirInfo = DbValueConvert.ToString(publicOptions.Rows[0]["LASTDIRINFO"], string.Empty).Split('\\');
            _currDirName = lastDirInfo[0].Length > 0 ? lastDirInfo[0].ToInt32(0) : 0;
            _currFileCount = lastDirInfo.Length > 1 ? lastDirInfo[1].ToInt32(0) : 0;
            //工具底部文件传送列表
            lvUploading.ItemsSource = _uploadFiles = new TransferFiles(this, true, transferThreadCount);
            lvDownloading.ItemsSource = _downloadFiles = new TransferFiles(this, false, transferThreadCount);
            // Both queues report to the same handler, so the transfer indicator follows whichever
            // queue raised the event last.
            _uploadFiles.TransferCountChanged += this.UploadFiles_TransferCountChanged;
            _downloadFiles.TransferCountChanged += this.UploadFiles_TransferCountChanged;
            //初始化加载文件列表
            this.InitLoadFiles();
        }
        /// <summary>
        /// A positive count swaps the static transfer icon for the running animation. A count of
        /// zero or less restores the icon and reloads the current folder's list without rebuilding
        /// the tree, so files that have finished transferring show up.
        /// </summary>
        private void UploadFiles_TransferCountChanged(TransferFiles parent, int count)
        {
            if (count > 0)
            {
                imgTransfer.Visibility = Visibility.Collapsed;
                gifTransfer.Visibility = Visibility.Visible;
                gifTransfer.IsRunning = true;
            }
            else
            {
                imgTransfer.Visibility = Visibility.Visible;
                gifTransfer.Visibility = Visibility.Collapsed;
                gifTransfer.IsRunning = false;
                this.RefreshDirAndFiles(false);
            }
        }
        #region 工具栏相关事件
        /// <summary>
        /// The order of steps matters. The view mode is set first so lvFileList.View exists. The
        /// root node is selected before the selection handler is attached, so that selection does
        /// not go through tvFolderTree_SelectedItemChanged. RefreshDirAndFiles(true) then loads the
        /// root listing and builds its first level of folder nodes.
        /// </summary>
        private void InitLoadFiles()
        {
            //1、设置文件列表加载模式并加载
            ViewModeItem_Click(cmViewMode.Items[0], null);
            //2、设置目录树与文件列表显示
            btnTransfer.Tag = 1;
            // With Tag set to 1, this call enables every toolbar button, shows the file grid, and
            // flips Tag to 0.
            btnTransfer_Click(null, null);
            //3、添加目录树根节点
            var homeItem = new TelleraTreeViewItem("公共云盘");
            // Id "0" marks the top level; it is used as the parent id for root uploads and new
            // folders, and btnHome_Click selects the root by this id.
            homeItem.TreeId = "0";
            homeItem.HasIcon = true;
            homeItem.IconUri = new Uri("/Dorsavo.CarSteward.Business;component/Images/CloudDisk/home.png",UriKind.Relative);
            tvFolderTree.Items.Add(homeItem);
            //4、选中根节点，并加载下一级节点
            tvFolderTree.SetSelectedItem(homeItem);
            // The root has no Expanded handler; its child nodes come from RefreshDirAndFiles(true)
            // below.
            homeItem.IsExpanded = true;
            //5、绑定目录树节点选中事件
            tvFolderTree.SelectedItemChanged -= tvFolderTree_SelectedItemChanged;
            tvFolderTree.SelectedItemChanged += tvFolderTree_SelectedItemChanged;
            //6、加载目录和文件列表
            this.RefreshDirAndFiles(true);
        }
        /// <summary>
        /// Queues the chosen files and folders under the folder selected in the tree. Entries
        /// rejected by FileSelecter.IsNormalFile are skipped silently. Oversized files are skipped
        /// and reported in one combined warning after the whole selection is walked. BeginTransfers
        /// is called once, after everything has been queued.
        /// </summary>
        private void btnUpload_Click(object sender, RoutedEventArgs e)
        {
            if (tvFolderTree.SelectedItem == null)
            {
                ShowWarning("请先选择目录树中的目录！");
                return;
            }
            //打开文件选择窗口
            FileSelecter dlgSelecter = new FileSelecter();
            dlgSelecter.Multiselect = true;
            dlgSelecter.Title = "选择上传文件(可同时选择目录和文件)";
            if (dlgSelecter.ShowDialog() != true)
            {
                return;
            }
            //添加上传文件信息
            FileRemoteInfo[] filePaths = dlgSelecter.FileNames;
            // The target parent is read here, before the prompt callback, so the walk uses the
            // folder that was selected when the dialog closed.
            long parentId = tvFolderTree.SelectedItem.TreeId.ToInt64(0);
            ShowWaitPrompt("", () =>
            {
                // Set by any file that FileSelecter.IsOvertopSize rejects, whether at this level
                // or, through the ref parameter, in a nested folder.
                bool hasOvertopSize = false;
                foreach (FileRemoteInfo fileInfo in filePaths)
                {
                    string filePath = fileInfo.Name;
                    if (fileInfo.IsDir)
                    {
                        AddDirectores(parentId, filePath, ref hasOvertopSize);
                    }
                    else if (FileSelecter.IsNormalFile(filePath))
                    {
                        if (FileSelecter.IsOvertopSize(filePath))
                        {
                            hasOvertopSize = true;
                        }
                        else
                        {
                            string fileName = System.IO.Path.GetFileName(filePath);
                            AddSubFile(parentId, fileName, filePath);
                        }
                    }
                }
                if (hasOvertopSize)
                {
                    ShowWarning("只能上传小于 50M 的文件，超过大小的文件已被忽略！");
                }
                _uploadFiles.BeginTransfers();
            });
        }
        /// <summary>
        /// Mirrors one local folder. A server folder record is created first, so its new id can be
        /// the parent of the folder's files and, through recursion, of its subfolders. Folder
        /// records are created right away, even when every file inside is skipped, while files are
        /// only queued for upload.
        /// </summary>
        private void AddDirectores(long parentId, string dirPath, ref bool hasOvertopSize)
        {
            string dirName = System.IO.Path.GetFileName(dirPath);
            // Folder records are created with -1 and an empty path here, the same arguments
            // btnNewFolder_Click passes.
            long newDirId = ECS_CloudFileService.AddFileRecord(parentId, dirName, true, -1, "");
            //添加子文件信息
            foreach (string subFilePath in System.IO.Directory.GetFiles(dirPath))
            {
                if (FileSelecter.IsNormalFile(subFilePath))
                {
                    if (FileSelecter.IsOvertopSize(subFilePath))
                    {
                        hasOvertopSize = true;
                    }
                    else
                    {
                        string subFileName = System.IO.Path.GetFileName(subFilePath);
                        AddSubFile(newDirId, subFileName, subFilePath);
                    }
                }
            }
            //添加子目录信息
            foreach (string subDirPath in System.IO.Directory.GetDirectories(dirPath))
            {
                // Subfolders go through the same IsNormalFile filter as files; a rejected
                // subfolder is skipped together with everything inside it.
                if (FileSelecter.IsNormalFile(subDirPath))
                {
                    AddDirectores(newDirId, subDirPath, ref hasOvertopSize);
                }
            }
        }
        /// <summary>
        /// Queues one upload. The permission check runs before the lock; a refused file is written
        /// to the operation log and not queued. Inside the lock the save path is built from the
        /// folder counter, a new GUID and the original extension.
        /// </summary>
        private void AddSubFile(long parentId, string fileName, string localFilePath)
        {
            string errPrompt;
            if (!FileIsCanUpload(parentId, fileName, "上传覆盖", out errPrompt))
            {
                AppendOperLog(errPrompt);
                return;
            }
            // The counter update and the Add stay together under the queue's lock, so two callers
            // cannot both take the same slot or push the count past the limit unnoticed.
            lock (_uploadFiles.LockObj)
            {
                //重新计算子目录名，防止单个目录子文件过多，影响上传和文件遍历速度
                if (_currFileCount >= 10000)
                {
                    _currDirName++;
                    _currFileCount = 0;
                }
                _currFileCount++;
                // Example: with _currDirName 3 and _currFileCount 10000, the folder rolls to 4 and
                // the count becomes 1, giving \4\ followed by 32 hex digits and the extension,
                // such as .pdf.
                string newSaveFileName = string.Format(@"\{0}\{1}{2}", _currDirName,
                    Guid.NewGuid().ToString("N"), System.IO.Path.GetExtension(fileName));
                TransferFileInfo uploadFile = new TransferFileInfo(_uploadFiles, fileName,
                    localFilePath, true, newSaveFileName, parentId);
                _uploadFiles.Add(uploadFile);
            }
        }
        /// <summary>
        /// Asks for a local target folder, queues every selected row, then starts the download
        /// queue. parentId is the folder currently shown in the list.
        /// </summary>
        private void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            if (lvFileList.SelectedItem == null)
            {
                ShowWarning("请先在列表中选择要下载的项！");
                return;
            }
            //选择文件下载目录
            string localRootDir;
            using (System.Windows.Forms.FolderBrowserDialog dlgFolder = new System.Windows.Forms.FolderBrowserDialog())
            {
                dlgFolder.Description = "选择下载存储目录";
                dlgFolder.ShowNewFolderButton = true;
                if (dlgFolder.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }
                localRootDir = dlgFolder.SelectedPath;
            }
            //获取要下载的列表
            DataRowView[] selectedRows = new DataRowView[lvFileList.SelectedItems.Count];
            lvFileList.SelectedItems.CopyTo(selectedRows, 0);
            long parentId = tvFolderTree.SelectedItem.TreeId.ToInt64(0);
            //下载文件
            this.ShowWaitPrompt("", () =>
            {
                foreach (DataRowView row in selectedRows)
                {
                    DownloadFile(localRootDir, parentId, "", row.Row);
                }
                _downloadFiles.BeginTransfers();
            });
        }
        /// <summary>
        /// Recursive. A folder row is expanded by fetching its children and recursing with its name
        /// appended to svrRootDir, so the local layout mirrors the server. For example, folder A
        /// holding B.txt becomes the target root combined with \A and then B.txt. A
        /// password-protected row that the user does not own must pass CheckAccessPswd; refusing it
        /// at a folder skips that folder's whole subtree. Only files are queued, so an empty folder
        /// creates nothing locally.
        /// </summary>
        private void DownloadFile(string localRootDir, long parentId, string svrRootDir, DataRow row)
        {
            if (!CheckAccessPswd(row))
            {
                return;
            }
            bool isDir = row["ISDIR"].ToBoolean(false);
            string fileName = (string)row["FILENAME"];
            if (isDir)
            {
                long curDirId = row["FILEID"].ToInt64(0);
                // false is passed here, as in RefreshDirAndFiles; AsyncLoadSubDirs passes true
                // when it only builds tree nodes.
                DataTable subTable = ECS_CloudFileService.GetDirAndFiles(curDirId, false);
                foreach (DataRow subRow in subTable.Rows)
                {
                    string newSvrRootDir = svrRootDir + @"\" + fileName;
                    DownloadFile(localRootDir, curDirId, newSvrRootDir, subRow);
                }
            }
            else
            {
                lock (_downloadFiles.LockObj)
                {
                    string localFilePath = localRootDir;
                    if (svrRootDir != "")
                    {
                        localFilePath = StringUtils.PathCombine(localFilePath, svrRootDir);
                    }
                    localFilePath = StringUtils.PathCombine(localFilePath, fileName);
                    string svrFilePath = (string)row["SAVEPATH"];
                    TransferFileInfo downloadFile = new TransferFileInfo(_downloadFiles, fileName, localFilePath, true, svrFilePath, parentId);
                    _downloadFiles.Add(downloadFile);
                }
            }
        }
        /// <summary>
        /// Creates a subfolder under the selected tree node. Cancel or a blank name does nothing,
        /// an invalid name shows a warning, and a service exception is shown as a warning. On
        /// success the list reloads and the node's child folders are rebuilt.
        /// </summary>
        private void btnNewFolder_Click(object sender, RoutedEventArgs e)
        {
            long parentId = tvFolderTree.SelectedItem.TreeId.ToInt64(0);
            WpfCtrlUtils.ShowInputBox(null, "请输入子目录名称...", "子目录名称", "", (flag, newDirName) =>
            {
                if (!flag || string.IsNullOrWhiteSpace(newDirName))
                {
                    return;
                }
                try
                {
                    if (!FileUtils.IsValidDirName(newDirName))
                    {
                        this.ShowWarning("请输入有效的目录名，不能包含特殊字符！");
                        return;
                    }
                    ECS_CloudFileService.AddFileRecord(parentId, newDirName, true, -1,"");
                    this.RefreshDirAndFiles(true);
                }
                catch (Exception ex)
                {
                    this.ShowWarning(ex.Message);
                }
            });
        }
        /// <summary>
        /// After a Yes confirmation, deletes the copied selection inside the first
        /// ShowWaitPromptAsync callback and reloads in the second callback. Rows not owned by the
        /// current user are skipped. Their log line is posted through rtbOperLog.Dispatcher instead
        /// of calling AppendOperLog directly, as the other callers do.
        /// </summary>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (lvFileList.SelectedItem == null)
            {
                ShowWarning("请先在列表中选择要删除的项！");
                return;
            }
            if (this.ShowWarning("确定要删除当前选中项吗？", "", MessageBoxButton.YesNo) == MessageBoxResult.No)
            {
                return;
            }
            DataRowView[] selectedRows = new DataRowView[lvFileList.SelectedItems.Count];
            lvFileList.SelectedItems.CopyTo(selectedRows, 0);
            this.ShowWaitPromptAsync("正在删除项...", ee =>
            {
                foreach (DataRowView row in selectedRows)
                {
                    string errPrompt;
                    if (!CheckAllowOper(row.Row, "删除", out errPrompt))
                    {
                        rtbOperLog.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            this.AppendOperLog(errPrompt);
                        }));
                        continue;
                    }
                    long fileId = row["FILEID"].ToInt64(0);
                    bool isDir = row["ISDIR"].ToBoolean(false);
                    ECS_CloudFileService.DeleteFileRecord(LoginUserInfo.Current.EntCode, fileId, isDir);
                }
            }, ee =>
            {
                this.RefreshDirAndFiles(true);
            });
        }
        /// <summary>
        /// Acts only on SelectedItem, the first selected row, even when several rows are selected.
        /// After a successful move the row is removed from its table, and AcceptChanges commits
        /// that removal. The list reloads when the dialog returned true, even if UpdateParentId
        /// threw, and also when the dialog created a folder while the move was cancelled.
        /// </summary>
        private void btnMove_Click(object sender, RoutedEventArgs e)
        {
            DataRowView row = lvFileList.SelectedItem as DataRowView;
            if (row == null)
            {
                return;
            }
            string errPrompt;
            if (!CheckAllowOper(row.Row, "移动", out errPrompt))
            {
                AppendOperLog(errPrompt);
                return;
            }
            long parentId = tvFolderTree.SelectedItem.TreeId.ToInt64(0);
            bool isDir = row["ISDIR"].ToBoolean(false);
            Tellera3502_Move dlg = new Tellera3502_Move(parentId, isDir);
            bool result = dlg.ShowDialog() ?? false;
            //移动目录
            if (result)
            {
                try
                {
                    ECS_CloudFileService.UpdateParentId(row["FILEID"].ToInt64(0), dlg.NewParentId);
                    var table = row.Row.Table;
                    table.Rows.Remove(row.Row);
                    table.AcceptChanges();
                }
                catch (Exception ex)
                {
                    this.ShowWarning(ex.Message);
                }
            }
            //创建目录（不存在目录）
            if (dlg.IsCreatedDir || result)
            {
                this.RefreshDirAndFiles(true);
            }
        }
        #endregion
        #region 目录树和文件列表相关事件
        /// <summary>
        /// Reloads the listing of the selected tree node. Button states are reset first. For a
        /// protected folder the user does not own, the password dialog is shown, and refusing it
        /// leaves the previous list in place. The tree node's child folders are rebuilt only when
        /// isRefresDirTree is true; selection changes pass false and keep the existing children.
        /// </summary>
        private void RefreshDirAndFiles(bool isRefresDirTree = true)
        {
            this.lvFileList_SelectionChanged(null, null);
            TelleraTreeViewItem currNode = tvFolderTree.SelectedItem;
            DataRow dirRow = currNode.TelleraTag as DataRow;
            if (dirRow != null && !CheckAccessPswd(dirRow))
            {
                return;
            }
            long parentId = currNode.TreeId.ToInt64(0);
            this.ShowWaitPromptAsync("", e =>
            {
                TelleraDataTable dirTable = ECS_CloudFileService.GetDirAndFiles(parentId, false);
                e.Result = dirTable;
            }, e =>
            {
                DataTable fileTable = e.Result as DataTable;
                if (isRefresDirTree)
                {
                    this.ShowDirSubTree(currNode, fileTable);
                }
                // The "no file" panel is shown whenever the folder has no rows, counting folders
                // as rows.
                if (fileTable.Rows.Count == 0)
                {
                    pnlNoFile.Visibility = Visibility.Visible;
                }
                else
                {
                    pnlNoFile.Visibility = Visibility.Collapsed;
                }
                // A new DataView carries no sort, which is why tvFolderTree_SelectedItemChanged
                // hides the sort icons before calling this method.
                lvFileList.ItemsSource = fileTable.DefaultView;
                // Runs again after the source is swapped, so the selected count and size reflect
                // the new list.
                lvFileList_SelectionChanged(null, null);
                lblTotalCount.Text = fileTable.Rows.Count.ToString();
                pnlFolderPath.Children.Clear();
                // Walks from the selected node up to the root, excluding the root, inserting each
                // name and then a separator at index 0. For root→A→B the panel reads " \ A \ B",
                // and the root itself gets no link.
                while (currNode.ParentItem != null)
                {
                    TelleraLinkLabel linkLabel = new TelleraLinkLabel();
                    linkLabel.LinkLabelBehavior = LinkLabelBehavior.HoverUnderline;
                    linkLabel.VerticalAlignment = VerticalAlignment.Center;
                    linkLabel.Click += this.DirNameLink_Click;
                    linkLabel.Content = currNode.Header;
                    linkLabel.Tag = currNode;
                    pnlFolderPath.Children.Insert(0, linkLabel);
                    TextBlock symbolLab = new TextBlock();
                    symbolLab.Text = " \\ ";
                    symbolLab.VerticalAlignment = VerticalAlignment.Center;
                    pnlFolderPath.Children.Insert(0, symbolLab);
                    currNode = currNode.ParentItem;
                }
                tvFolderTree.Focus();
            });
        }
        /// <summary>
        /// A breadcrumb link stores its tree node in Tag; clicking it selects that node in the
        /// tree.
        /// </summary>
        private void DirNameLink_Click(object sender, RoutedEventArgs e)
        {
            TelleraTreeViewItem currNode = (sender as TelleraLinkLabel).Tag as TelleraTreeViewItem;
            tvFolderTree.SetSelectedItem(currNode);
        }
        /// <summary>
        /// Each folder node is created with a single placeholder child whose TreeId is "_dummy". On
        /// first expansion the handler unsubscribes itself, and if the placeholder is still the
        /// only child, the real subfolders are loaded. If the password is refused, the placeholder
        /// is cleared, so the node shows no children and makes no further attempt until
        /// ShowDirSubTree rebuilds it.
        /// </summary>
        private void DirNode_Expanded(object sender, RoutedEventArgs e)
        {
            TelleraTreeViewItem currNode = sender as TelleraTreeViewItem;
            currNode.Expanded -= DirNode_Expanded;
            if (currNode.Items.Count == 1 && ((TelleraTreeViewItem)currNode.Items[0]).TreeId == "_dummy")
            {
                DataRow dirRow = currNode.TelleraTag as DataRow;
                if (dirRow != null && !CheckAccessPswd(dirRow))
                {
                    currNode.Items.Clear();
                    return;
                }
                this.AsyncLoadSubDirs(currNode, null);
            }
        }
        /// <summary>
        /// Fetches the node's children with the folder flag set to true, rebuilds its child nodes,
        /// and then runs callback. lvFileList_MouseDoubleClick uses callback to select a folder
        /// once its node exists.
        /// </summary>
        private void AsyncLoadSubDirs(TelleraTreeViewItem node, Action callback)
        {
            long parentId = node.TreeId.ToInt64(0);
            this.ShowWaitPromptAsync("", e =>
            {
                TelleraDataTable dirTable = ECS_CloudFileService.GetDirAndFiles(parentId, true);
                e.Result = dirTable;
            }, e =>
            {
                this.ShowDirSubTree(node, e.Result as DataTable);
                if (callback != null)
                {
                    callback();
                }
            });
        }
        /// <summary>
        /// Replaces the node's children with one node per folder row. The loop stops at the first
        /// row that is not a folder, so only folder rows that come before any file row become
        /// nodes. Each node keeps its DataRow in TelleraTag for later password and owner checks.
        /// </summary>
        private void ShowDirSubTree(TelleraTreeViewItem node, DataTable dirTable)
        {
            node.Items.Clear();
            foreach (DataRow row in dirTable.Rows)
            {
                bool isDir = row["ISDIR"].ToBoolean(false);
                if (!isDir)
                {
                    break;
                }
                TelleraTreeViewItem curNode = new TelleraTreeViewItem((string)row["FILENAME"]);
                curNode.Cursor = Cursors.Hand;
                curNode.TreeId = DbValueConvert.ToString(row["FILEID"], "");
                curNode.TelleraTag = row;
                curNode.HasIcon = true;
                curNode.IconUri = new Uri("/Dorsavo.CarSteward.Business;component/Images/CloudDisk/folder_close.png",UriKind.Relative);
                curNode.IconExpandedUri = new Uri("/Dorsavo.CarSteward.Business;component/Images/CloudDisk/folder_open.png", UriKind.Relative);
                TelleraTreeViewItem dummyNode = new TelleraTreeViewItem("");
                dummyNode.Cursor = Cursors.Hand;
                dummyNode.TreeId = "_dummy";
                curNode.Items.Add(dummyNode);
                curNode.Expanded += this.DirNode_Expanded;
                node.Items.Add(curNode);
            }
        }
        private void btnFolderTree_Click(object sender, RoutedEventArgs e)
        {
            // A width above 0 is saved and then collapsed to 0; otherwise the saved width is
            // restored. If the column starts at width 0, _gridLeftWidth is still 0 at the first
            // click, so the column stays collapsed.
            double currLeftWidth = grdMain.ColumnDefinitions[0].Width.Value;
            if (currLeftWidth > 0)
            {
                _gridLeftWidth= currLeftWidth;
                grdMain.ColumnDefinitions[0].Width = new GridLength(0);
                btnFolderTree.IconUri = new Uri("/Dorsavo.CarSteward.Business;component/Images/CloudDisk/arrow_right.png", UriKind.Relative);
            }
            else
            {
                grdMain.ColumnDefinitions[0].Width = new GridLength(_gridLeftWidth);
                btnFolderTree.IconUri = new Uri("/Dorsavo.CarSteward.Business;component/Images/CloudDisk/arrow_left.png", UriKind.Relative);
            }
        }
        private void btnViewMode_Click(object sender, RoutedEventArgs e)
        {
            cmViewMode.IsOpen = true;
        }
        /// <summary>
        /// Every item in cmViewMode must be a MenuItem, because of the cast in the loop. All items
        /// are unchecked so exactly one ends up checked. The item's Tag names both a ListView
        /// resource and an icon, e.g. a Tag of X selects Resources[X] and Images/CloudDisk/X.png.
        /// </summary>
        private void ViewModeItem_Click(object sender, RoutedEventArgs e)
        {
            foreach (MenuItem item in cmViewMode.Items)
            {
                item.IsChecked = false;
            }
            (sender as MenuItem).IsChecked = true;
            string viewMode = DbValueConvert.ToString((sender as MenuItem).Tag, "");
            lvFileList.View = (ViewBase)lvFileList.Resources[viewMode];
            btnViewMode.IconUri = new Uri("/Dorsavo.CarSteward.Business;component/Images/CloudDisk/" + viewMode + ".png",UriKind.Relative);
        }
        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            this.RefreshDirAndFiles(true);
        }
        private void btnHome_Click(object sender, RoutedEventArgs e)
        {
            tvFolderTree.SetSelectedItem("0");
        }
        /// <summary>
        /// Searches the whole disk with the trimmed text; empty text does nothing. Results replace
        /// the list source but leave the tree, breadcrumb and folder count alone, so the list no
        /// longer matches the selected folder until the next refresh.
        /// </summary>
        private void btnFindFile_Click(object sender, RoutedEventArgs e)
        {
            string findText = edtFindFile.Text.Trim();
            if (findText == string.Empty)
            {
                return;
            }
            this.ShowWaitPromptAsync("正在查找...", evt =>
            {
                TelleraDataTable result = ECS_CloudFileService.FindFiles(findText);
                evt.Result = result;
            }, evt =>
            {
                DataTable fileTable = evt.Result as DataTable;
                lvFileList.ItemsSource = fileTable.DefaultView;
                lvFileList_SelectionChanged(null, null);
                if (fileTable.Rows.Count == 0)
                {
                    this.ShowWarning(string.Format("没有与查找条件【{0}】匹配的项！", edtFindFile.Text));
                }
            });
        }
        /// <summary>
        /// Pressing Enter in the search box runs the same search as the button.
        /// </summary>
        private void edtFindFile_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.btnFindFile_Click(null, null);
            }
        }
        /// <summary>
        /// lblFindPrompt acts as placeholder text: it is hidden while the box has focus and shown
        /// again when the box loses focus while empty.
        /// </summary>
        private void edtFindFile_GotFocus(object sender, RoutedEventArgs e)
        {
            lblFindPrompt.Visibility = Visibility.Collapsed;
        }
        private void edtFindFile_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(edtFindFile.Text))
            {
                lblFindPrompt.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// Clears the search, which shows the placeholder again because the box is now empty. A
        /// null sender makes FileColumnHeader_Click take its reset branch. The list then reloads
        /// with false, so the node's existing child folders are kept.
        /// </summary>
        private void tvFolderTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            edtFindFile.Text = string.Empty;
            this.edtFindFile_LostFocus(sender, e);
            this.FileColumnHeader_Click(null, e);
            this.RefreshDirAndFiles(false);
        }
        /// <summary>
        /// Only the root is added at level 0, so delete and rename stay disabled for it; expand and
        /// new folder are always available.
        /// </summary>
        private void cmTreeMenu_Opened(object sender, RoutedEventArgs e)
        {
            TelleraTreeViewItem currNode = tvFolderTree.SelectedItem;
            miTreeExpand.IsEnabled = true;
            if (currNode.IsExpanded)
            {
                miTreeExpand.Header = "收缩";
            }
            else
            {
                miTreeExpand.Header = "展开";
            }
            miTreeDelete.IsEnabled = currNode.Level > 0;
            miTreeRename.IsEnabled = currNode.Level > 0;
            miTreeNewFolder.IsEnabled = true;
        }
        private void miTreeExpand_Click(object sender, RoutedEventArgs e)
        {
            TreeViewItem treeItem = tvFolderTree.SelectedItem;
            treeItem.IsExpanded = !treeItem.IsExpanded;
        }
        /// <summary>
        /// Runs the owner check, asks for confirmation, and deletes the folder record. The parent
        /// is selected before RefreshDirAndFiles(true) because that method reads the selected node,
        /// so the parent's child folders are rebuilt without the deleted one.
        /// </summary>
        private void miTreeDelete_Click(object sender, RoutedEventArgs e)
        {
            TelleraTreeViewItem currNode = tvFolderTree.SelectedItem;
            DataRow dirRow = currNode.TelleraTag as DataRow;
            string errPrompt;
            if (!CheckAllowOper(dirRow, "删除", out errPrompt))
            {
                AppendOperLog(errPrompt);
                return;
            }
            if (this.ShowWarning("确定要删除当前选中目录吗？", "", MessageBoxButton.YesNo) == MessageBoxResult.No)
            {
                return;
            }
            long fileId = currNode.TreeId.ToInt64(0);
            this.ShowWaitPrompt("正在删除项...", () =>
            {
                ECS_CloudFileService.DeleteFileRecord(LoginUserInfo.Current.EntCode, fileId, true);
                tvFolderTree.SetSelectedItem(currNode.ParentItem);
                this.RefreshDirAndFiles(true);
            });
        }
        /// <summary>
        /// Renames the folder on the server and then updates only the node header; the list and the
        /// row in TelleraTag are not reloaded.
        /// </summary>
        private void miTreeRename_Click(object sender, RoutedEventArgs e)
        {
            TelleraTreeViewItem currNode = tvFolderTree.SelectedItem;
            DataRow dirRow = currNode.TelleraTag as DataRow;
            string errPrompt;
            if (!CheckAllowOper(dirRow, "重命名", out errPrompt))
            {
                AppendOperLog(errPrompt);
                return;
            }
            string oldDirName = (string)currNode.Header;
            long fileId = currNode.TreeId.ToInt64(0);
            WpfCtrlUtils.ShowInputBox(null, "请输入目录新名称...", "目录新名称", oldDirName, (flag,newDirName) =>
            {
                if (!flag || string.IsNullOrWhiteSpace(newDirName))
                {
                    return;
                }
                try
                {
                    if (!FileUtils.IsValidDirName(newDirName))
                    {
                        this.ShowWarning("请输入有效的目录名！");
                        return;
                    }
                    ECS_CloudFileService.UpdateFileName(fileId, newDirName);
                    currNode.Header = newDirName;
                }
                catch (Exception ex)
                {
                    this.ShowWarning(ex.Message);
                }
            });
        }
        private void miTreeNewFolder_Click(object sender, RoutedEventArgs e)
        {
            btnNewFolder_Click(null, null);
        }
        /// <summary>
        /// Has two modes. A null sender hides every column's sort icon and clears its Tag. A header
        /// click toggles that column: an "asc" Tag becomes "desc", and anything else, including the
        /// empty Tag after a reset, becomes "asc". The sort always puts ISDIR first in the same
        /// direction, so folders and files stay grouped. For example, a header panel tagged
        /// FILENAME gives "ISDIR asc,FILENAME asc". Header panels must hold the sort Image as their
        /// first child and the column name in Tag.
        /// </summary>
        private void FileColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            if (sender == null)
            {
                //目录加载后重置列排序标志
                GridView view = lvFileList.View as GridView;
                if (view != null)
                {
                    foreach (GridViewColumn column in view.Columns)
                    {
                        StackPanel columnHeadPanel = column.Header as StackPanel;
                        if (columnHeadPanel != null)
                        {
                            Image sortIcon = columnHeadPanel.Children[0] as Image;
                            sortIcon.Visibility = Visibility.Collapsed;
                            sortIcon.Tag = "";
                        }
                    }
                }
                return;
            }
            // Clicks whose original source is not a column header, or whose header is not a
            // StackPanel, are ignored.
            GridViewColumnHeader columnHeader = e.OriginalSource as GridViewColumnHeader;
            if (columnHeader == null)
            {
                return;
            }
            GridViewColumn column1 = columnHeader.Column;
            StackPanel header1 = column1.Header as StackPanel;
            if (header1 == null)
            {
                return;
            }
            foreach (GridViewColumn column in ((GridView)lvFileList.View).Columns)
            {
                StackPanel columnHeadPanel = column.Header as StackPanel;
                if (columnHeadPanel != null)
                {
                    Image sortIcon = columnHeadPanel.Children[0] as Image;
                    if (column1 != column)
                    {
                        sortIcon.Visibility = Visibility.Collapsed;
                        continue;
                    }
                    string currColumn = DbValueConvert.ToString(columnHeadPanel.Tag, "");
                    string sortState = DbValueConvert.ToString(sortIcon.Tag, "");
                    DataView view = lvFileList.ItemsSource as DataView;
                    if (sortState == "asc")
                    {
                        sortIcon.Tag = "desc";
                        view.Sort = "ISDIR " + sortIcon.Tag + "," + currColumn + " " + sortIcon.Tag;
                    }
                    else
                    {
                        sortIcon.Tag = "asc";
                        view.Sort = "ISDIR " + sortIcon.Tag + "," + currColumn + " " + sortIcon.Tag;
                    }
                    string imageUri = string.Format("/Dorsavo.CarSteward.Business;component/Images/CloudDisk/filesort_{0}.png", sortIcon.Tag);
                    sortIcon.Source = new BitmapImage(new Uri(imageUri,UriKind.Relative));
                    sortIcon.Visibility = Visibility.Visible;
                }
            }
        }
        /// <summary>
        /// Also called directly with nulls to recompute the state. Selection-dependent buttons are
        /// enabled for one or more selected rows, and FILESIZE values are summed. A negative total
        /// is shown as 0: sizes -1 and 2048 give 2047, while -1 alone gives 0.
        /// </summary>
        private void lvFileList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int selectedCount = lvFileList.SelectedItems.Count;
            btnDownload.IsEnabled = selectedCount > 0;
            btnDelete.IsEnabled = selectedCount > 0;
            btnMove.IsEnabled = selectedCount > 0;
            btnAccessRight.IsEnabled = selectedCount > 0;
            btnRightTurnOver.IsEnabled = selectedCount > 0;
            lblSelectedCount.Text = selectedCount.ToString();
            long totalFileSize = 0;
            foreach (DataRowView row in lvFileList.SelectedItems)
            {
                totalFileSize += row["FILESIZE"].ToInt64(0);
            }
            if (totalFileSize < 0)
            {
                totalFileSize = 0;
            }
            lblSelectedSize.Text = FileSizeToStrConverter.GetSizeStr(totalFileSize);
        }
        /// <summary>
        /// For a folder: if the tree has no node with this id yet, the selected node's children are
        /// loaded first and the folder is selected in the callback. For a file: a copy is kept in
        /// TempDir\_Commons under its file name and is downloaded if missing or downloaded again
        /// when its MD5 differs from the server's. Files with the same name in different folders
        /// share that copy, and the MD5 check is what keeps the copy current. The owner's program
        /// is tracked through Process_Exited; other users' programs are not tracked.
        /// </summary>
        private void lvFileList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (lvFileList.SelectedItem == null)
            {
                return;
            }
            DataRowView row = lvFileList.SelectedItem as DataRowView;
            if (!CheckAccessPswd(row.Row))
            {
                return;
            }
            bool isDir = row["ISDIR"].ToBoolean(false);
            string fileId = DbValueConvert.ToString(row["FILEID"], "");
            if (isDir)   //如果是目录，则打开目录
            {
                if (tvFolderTree.GetNodeByTreeId(fileId) == null)
                {
                    this.AsyncLoadSubDirs(tvFolderTree.SelectedItem, () =>
                    {
                        tvFolderTree.SetSelectedItem(fileId);
                    });
                    return;
                }
                tvFolderTree.SetSelectedItem(fileId);
            }
            else    //如果是文件，则打开文件
            {
                //文件下载到本地的目录
                string commonsDir = StringUtils.PathCombine(ClientEntry.TempDir, "_Commons");
                //本地要打开的文件路径
                string localFilePath = StringUtils.PathCombine(commonsDir, (string)row["FILENAME"]);
                //现在服务器上的文件路径
                string svrFilePath = (string)row["SAVEPATH"];
                try
                {
                    //本地文件不存在，则检查或下载
                    string newFileMd5;
                    if (!File.Exists(localFilePath))
                    {
                        UserFileService.DownloadFile(localFilePath, svrFilePath, true);
                        newFileMd5 = Algorism.MD5FileStr(localFilePath);
                    }
                    else
                    {
                        newFileMd5 = Algorism.MD5FileStr(localFilePath);
                        string svrFileMd5 = UserFileService.GetFileMD5(svrFilePath, true);
                        if (newFileMd5 != svrFileMd5)
                        {
                            UserFileService.DownloadFile(localFilePath, svrFilePath, true);
                            newFileMd5 = Algorism.MD5FileStr(localFilePath);
                        }
                    }
                    //如果是文件的上传人，则能够保存修改后的文件，否则只是用于打开
                    if (LoginUserInfo.Current.UserId == ((string)row["USER_ID"]))
                    {
                        //启动文件打开进程，等进程关闭后检查文件是否被修改，如果修改后则提示上传
                        string exeArgs = Convert.ToBase64String(Encoding.UTF8.GetBytes(svrFilePath)) + "|" + newFileMd5 + "|" + fileId;
                        FileUtils.StartProcess(localFilePath, exeArgs, false, Process_Exited);
                    }
                    else
                    {
                        FileUtils.StartProcess(localFilePath, string.Empty, false, null);
                    }
                }
                catch (Exception ex)
                {
                    this.ShowWarning(ex.Message);
                }
            }
        }
        /// <summary>
        /// Recovers the server path, the starting MD5 and the file id from StartInfo.Arguments in
        /// the order they were joined. Only a changed MD5 leads to the save prompt. After an
        /// upload, the stored size is set to the local file's length.
        /// </summary>
        private void Process_Exited(object sender, EventArgs e)
        {
            Process proc = sender as Process;
            string localFilePath = proc.StartInfo.FileName;
            string[] exeArgs = proc.StartInfo.Arguments.Split('|');
            string svrFilePath = Encoding.UTF8.GetString(Convert.FromBase64String(exeArgs[0]));
            string oldFileMd5 = exeArgs[1];
            string newFileMd5 = Algorism.MD5FileStr(localFilePath);
            if (newFileMd5 != oldFileMd5)
            {
                if (System.Windows.MessageBox.Show("文件内容已修改，是否保存到云盘？","保存提示", MessageBoxButton.YesNo,
                    MessageBoxImage.Warning) == MessageBoxResult.No)
                {
                    return;
                }
                try
                {
                    UserFileService.UploadFile(localFilePath, svrFilePath, true);
                    ECS_CloudFileService.UpdateFileSize(exeArgs[2].ToInt64(0), new FileInfo(localFilePath).Length);
                }
                catch (Exception ex)
                {
                    // A worker thread runs this handler, and the page's own warning needs its thread.
                    System.Windows.MessageBox.Show(ex.Message, "保存提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }
        /// <summary>
        /// Item actions need a selected row; New Folder is always enabled.
        /// </summary>
        private void cmListMenu_Opened(object sender, RoutedEventArgs e)
        {
            DataRowView row = lvFileList.SelectedItem as DataRowView;
            miListOpen.IsEnabled = row != null;
            miListDelete.IsEnabled = row != null;
            miListRename.IsEnabled = row != null;
            miListMove.IsEnabled = row != null;
            miListNewFolder.IsEnabled = true;
        }
        private void miListOpen_Click(object sender, RoutedEventArgs e)
        {
            lvFileList_MouseDoubleClick(null, null);
        }
        private void miListDelete_Click(object sender, RoutedEventArgs e)
        {
            btnDelete_Click(null, null);
        }
        /// <summary>
        /// Menu state keeps this from running without a selected row. For files, the original
        /// extension is put back with Path.ChangeExtension, e.g. renaming report.docx to
        /// summary.txt or to summary stores summary.docx. Folder names are stored as typed once
        /// IsValidDirName accepts them.
        /// </summary>
        private void miListRename_Click(object sender, RoutedEventArgs e)
        {
            DataRowView row = lvFileList.SelectedItem as DataRowView;
            string errPrompt;
            if (!CheckAllowOper(row.Row, "重命名", out errPrompt))
            {
                AppendOperLog(errPrompt);
                return;
            }
            string fileName = (string)row["FILENAME"];
            WpfCtrlUtils.ShowInputBox(null, "请输入项新名称...", "项新名称", fileName, (flag, newFileName) =>
            {
                if (!flag || string.IsNullOrWhiteSpace(newFileName))
                {
                    return;
                }
                try
                {
                    bool isDir = row["ISDIR"].ToBoolean(false);
                    if (isDir)
                    {
                        if (!FileUtils.IsValidDirName(newFileName))
                        {
                            this.ShowWarning("请输入有效的目录名！");
                            return;
                        }
                    }
                    else
                    {
                        if (!FileUtils.IsValidFileName(newFileName))
                        {
                            this.ShowWarning("请输入有效的文件名！");
                            return;
                        }
                        newFileName = Path.ChangeExtension(newFileName, Path.GetExtension(fileName));
                    }
                    ECS_CloudFileService.UpdateFileName(row["FILEID"].ToInt64(0), newFileName);
                    this.RefreshDirAndFiles(true);
                }
                catch (Exception ex)
                {
                    this.ShowWarning(ex.Message);
                }
            });
        }
        private void miListMove_Click(object sender, RoutedEventArgs e)
        {
            this.btnMove_Click(null, null);
        }
        private void miListNewFolder_Click(object sender, RoutedEventArgs e)
        {
            this.btnNewFolder_Click(null, null);
        }
        #endregion
        #region 文件上传或下载列表相关事件
        /// <summary>
        /// btnTransfer.Tag is 0 while the file grid is shown and 1 while the transfer lists are
        /// shown; each click switches to the other state. Tool buttons are enabled only when
        /// switching back to the file grid. Every toolbar item must be a FrameworkElement, because
        /// of the cast in the loop.
        /// </summary>
        private void btnTransfer_Click(object sender, RoutedEventArgs e)
        {
            int tag = btnTransfer.Tag.ToInt32(0);
            foreach (FrameworkElement item in tbToolBar.Items)
            {
                if (item is TelleraToolButton)
                {
                    (item as TelleraToolButton).IsEnabled = tag == 1;
                }
            }
            if (tag == 0)
            {
                lblTransfer.Text = "收起传输列表";
                btnTransfer.Tag = 1;
                grdFile.Visibility = Visibility.Collapsed;
                tcTransfer.Visibility = Visibility.Visible;
            }
            else
            {
                lblTransfer.Text = "显示传输列表";
                btnTransfer.Tag = 0;
                grdFile.Visibility = Visibility.Visible;
                tcTransfer.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// The per-row transfer buttons find their item through DataContext, so they only work
        /// inside the lvUploading and lvDownloading item templates.
        /// </summary>
        private void btnTransferStart_Click(object sender, RoutedEventArgs e)
        {
            TransferFileInfo currFileInfo = (sender as FrameworkElement).DataContext as TransferFileInfo;
            currFileInfo.BeginTransfer();
        }
        private void btnTransferPause_Click(object sender, RoutedEventArgs e)
        {
            TransferFileInfo currFileInfo = (sender as FrameworkElement).DataContext as TransferFileInfo;
            currFileInfo.PauseTransfer();
        }
        private void btnTransferRemove_Click(object sender, RoutedEventArgs e)
        {
            TransferFileInfo currFileInfo = (sender as FrameworkElement).DataContext as TransferFileInfo;
            currFileInfo.RemoveTransfer();
        }
        private void miAllTransferStart_Click(object sender, RoutedEventArgs e)
        {
            // Menu Tag 0 targets the upload queue; any other value targets the download queue.
            int transferType = (sender as FrameworkElement).Tag.ToInt32(0);
            //流转方向（0=上传，1=下载）
            if (transferType == 0)
            {
                _uploadFiles.BeginTransfers();
            }
            else
            {
                _downloadFiles.BeginTransfers();
            }
        }
        private void miAllTransferPause_Click(object sender, RoutedEventArgs e)
        {
            int transferType = (sender as FrameworkElement).Tag.ToInt32(0);
            //流转方向（0=上传，1=下载）
            if (transferType == 0)
            {
                _uploadFiles.PauseTransfers();
            }
            else
            {
                _downloadFiles.PauseTransfers();
            }
        }
        private void miAllTransferRemove_Click(object sender, RoutedEventArgs e)
        {
            int transferType = (sender as FrameworkElement).Tag.ToInt32(0);
            //流转方向（0=上传，1=下载）
            if (transferType == 0)
            {
                _uploadFiles.RemoveTransfers();
            }
            else
            {
                _downloadFiles.RemoveTransfers();
            }
        }
        #endregion
        #region 权限相关事件
        /// <summary>
        /// Returns false with an empty message when the list has no source yet. Otherwise the
        /// service decides. A refusal explains either the owner-only rule or, when the user is no
        /// longer logged in, that the login has expired.
        /// </summary>
        private bool FileIsCanUpload(long parentId, string fileName, string operDesc, out string errPrompt)
        {
            errPrompt = "";
            if (lvFileList.ItemsSource == null)
            {
                return false;
            }
            if (!ECS_CloudFileService.FileIsCanUpload(parentId, fileName))
            {
                if (LoginUserInfo.Current.IsLogin)
                {
                    errPrompt = string.Format("只有管理者才能对【{0}】进行【{1}】操作", fileName, operDesc);
                }
                else
                {
                    errPrompt = "登录已失效，请重新登录！";
                }
                return false;
            }
            return true;
        }
        /// <summary>
        /// Allows the operation only when the row's USER_ID matches the current user id; a null
        /// USER_ID is compared as an empty string.
        /// </summary>
        private bool CheckAllowOper(DataRow row, string operDesc, out string errPrompt)
        {
            errPrompt = "";
            string fileUserId = DbValueConvert.ToString(row["USER_ID"], "");
            if (fileUserId == LoginUserInfo.Current.UserId)
            {
                return true;
            }
            errPrompt = string.Format("只有管理者才能对【{0}】进行【{1}】操作", row["FILENAME"], operDesc);
            return false;
        }
        /// <summary>
        /// Passes without prompting when the row has no password or belongs to the current user.
        /// Otherwise it shows a modal dialog and passes only when that dialog returns true, so a
        /// recursive download can prompt once per protected item.
        /// </summary>
        private bool CheckAccessPswd(DataRow row)
        {
            string accessPswd = DbValueConvert.ToString(row["ACCESSPSWD"], "");
            if (string.IsNullOrWhiteSpace(accessPswd))
            {
                return true;
            }
            string fileUserId = DbValueConvert.ToString(row["USER_ID"], "");
            if (fileUserId == LoginUserInfo.Current.UserId)
            {
                return true;
            }
            Tellera3502_AccessPswd dlg = new Tellera3502_AccessPswd(row);
            bool result = (dlg.ShowDialog() == true);
            if (!result)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Unlike the list and tree operations, a refusal here is shown as a warning box, not
        /// written to the operation log.
        /// </summary>
        private void btnAccessRight_Click(object sender, RoutedEventArgs e)
        {
            DataRowView row = lvFileList.SelectedItem as DataRowView;
            if (row == null)
            {
                return;
            }
            string errPrompt;
            if (!CheckAllowOper(row.Row, "权限设置", out errPrompt))
            {
                this.ShowWarning(errPrompt);
                return;
            }
            Tellera3502_AccessSet dlg = new Tellera3502_AccessSet(row);
            dlg.ShowDialog();
        }
        /// <summary>
        /// After the service call, the row's owner columns are changed and committed locally, so
        /// the list shows the new owner without a reload. From then on, the previous owner fails
        /// CheckAllowOper on this row.
        /// </summary>
        private void btnRightTurnOver_Click(object sender, RoutedEventArgs e)
        {
            DataRowView row = lvFileList.SelectedItem as DataRowView;
            if (row == null)
            {
                return;
            }
            string errPrompt;
            if (!CheckAllowOper(row.Row, "权限移交", out errPrompt))
            {
                this.ShowWarning(errPrompt);
                return;
            }
            string userId, userName;
            if (UserSelecterTextBox.ShowUserSingleSelecter(out userId, out userName))
            {
                ECS_CloudFileService.UpdateFileUserId(row["FILEID"].ToInt64(0), userId);
                row["USER_ID"] = userId;
                row["USER_NAME"] = userName;
                row.EndEdit();
                row.Row.AcceptChanges();
                //提示信息
                this.ShowWarning(string.Format("权限已移交给【{0}】。", row["USER_NAME"]));
            }
        }
        #endregion
        /// <summary>
        /// Each entry is added as a new line, and the log border is shown the first time;
        /// miLogClear_Click empties the text but leaves the border visible.
        /// </summary>
        private void AppendOperLog(string log)
        {
            rtbOperLog.Text += log + "\n";
            if (bdrOperLog.Visibility == System.Windows.Visibility.Collapsed)
            {
                bdrOperLog.Visibility = Visibility.Visible;
            }
        }

        private void miLogClear_Click(object sender, RoutedEventArgs e)
        {
            rtbOperLog.Text = "";
        }
    }
}
