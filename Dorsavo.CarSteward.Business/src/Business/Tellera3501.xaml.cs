/*
 * Drives a personal cloud-disk page. After an optional entry-password check, it builds a folder
 * tree that loads lazily, lists the selected folder's contents, and offers upload, download,
 * create, rename, move, delete, share, search and open-to-edit through UserFileService and
 * ECS_CloudFileService. The tree selection is the hub: selecting a node fires
 * tvFolderTree_SelectedItemChanged, which clears search and sort state and calls
 * RefreshDirAndFiles to fetch the folder, rebind the list, rebuild the path links and save the
 * folder as the last one opened. Uploads and downloads are queued into two TransferFiles lists
 * created in PageLoaded, so handlers that touch them need the page loaded first. Opening a file
 * caches it per user, launches it, and on exit compares MD5 hashes to offer uploading changes.
 */
using Dorsavo.CarSteward.Controls;
using Dorsavo.CarSteward.Services;
using Dorsavo.Common;
using Dorsavo.Controls;
using Dorsavo.DataSource;
using Dorsavo.HotService;
using Dorsavo.Utils;
using Dorsavo.Windows;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorsavo.CarSteward.Business
{
    /// <summary>
    /// Tellera3501 的摘要说明。
    /// </summary>
    public partial class Tellera3501 : PageBase
    {
        /// <summary>
        /// 文件夹树的宽度
        /// </summary>
        private double _gridLeftWidth;

        /// <summary>
        /// 记录最后的目录
        /// </summary>
        private string _lastDirInfo = string.Empty;

        /// <summary>
        /// 传输上传的列表
        /// </summary>
        private TransferFiles _uploadFiles;

        /// <summary>
        /// 传输下载的列表
        /// </summary>
        private TransferFiles _downloadFiles;

        /// <summary>
        /// 初始化类 Tellera3501 的新实例。
        /// </summary>
        public Tellera3501()
        {
            this.InitializeComponent();

            // The page starts locked, with only the password panel shown. The toolbar, file area
            // and transfer tabs stay hidden until InitLoadFiles reveals them.
            this.gifTransfer.IsRunning = false;
            this.grdToolBar.Visibility = Visibility.Collapsed;
            this.grdFile.Visibility = Visibility.Collapsed;
            this.tcTransfer.Visibility = Visibility.Collapsed;
            this.bdrEntryPswd.Visibility = Visibility.Visible;
        }

        #region 操作事件

        /// <summary>
        /// 页加载后处理
        /// </summary>
        protected override void PageLoaded(RoutedEventArgs e)
        {
            //最后打开的目录
            this._lastDirInfo = ClientStorage.GetUserOptionValue<string>("CLOUDDISK_LASTDIR", string.Empty);

            //设置参数
            System.Data.DataTable dt = ECS_CloudFileService.GetPrivateOptions(LoginUserInfo.Current.UserId);
            // Reads the first row of the user's private options, so the service must return at
            // least one row. False and 0 are passed as the fallback values for the password flag
            // and the thread count.
            bool hasPswd = DbValueConvert.ToBoolean(dt.Rows[0]["HASENTRYPSWD"], false);
            int count = DbValueConvert.ToInt32(dt.Rows[0]["TRANSFERTHREADCOUNT"], 0);
            // Both transfer lists are created here with the same concurrency count and bound to
            // their list views. Every upload, download and transfer-option handler uses these
            // fields, which stay null until the page has loaded.
            this.lvUploading.ItemsSource = this._uploadFiles = new TransferFiles(this, true, count);
            this.lvDownloading.ItemsSource = this._downloadFiles = new TransferFiles(this, false, count);
            // One handler serves both lists, so the transfer indicator follows the count reported
            // by whichever list raised the event most recently.
            this._uploadFiles.TransferCountChanged += new Action<TransferFiles, int>(this.UploadFiles_TransferCountChanged);
            this._downloadFiles.TransferCountChanged += new Action<TransferFiles, int>(this.UploadFiles_TransferCountChanged);

            //加载列表和目录树
            if (!hasPswd) this.InitLoadFiles();
            else this.edtPassword.Focus();
        }

        /// <summary>
        /// 有传输的文件变化
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="count"></param>
        private void UploadFiles_TransferCountChanged(TransferFiles parent, int count)
        {
            // A positive count swaps the static transfer icon for the running animation.
            if (count > 0)
            {
                this.imgTransfer.Visibility = Visibility.Collapsed;
                this.gifTransfer.Visibility = Visibility.Visible;
                this.gifTransfer.IsRunning = true;
            }
            else
            {
                // When the reporting list's count drops to zero, the static icon returns and the
                // current folder is reloaded without rebuilding the tree, so finished uploads show
                // up in the list.
                this.imgTransfer.Visibility = Visibility.Visible;
                this.gifTransfer.Visibility = Visibility.Collapsed;
                this.gifTransfer.IsRunning = false;

                //全部传输完成后刷新
                this.RefreshDirAndFiles(false);
            }
        }

        /// <summary>
        /// 初始化加载
        /// </summary>
        private void InitLoadFiles()
        {
            // Reveals the toolbar and hides the password panel and its error text. Both the
            // no-password path and a successful password check enter the unlocked page through
            // here.
            this.grdToolBar.Visibility = Visibility.Visible;
            this.bdrEntryPswd.Visibility = Visibility.Collapsed;
            this.lblPswdPrompt.Visibility = Visibility.Hidden;

            //从最后关闭的状态开始加载
            this.ViewModeItem_Click(this.cmViewMode.Items[0], null);
            // Setting Tag to 1 before the call makes btnTransfer_Click take its return-to-files
            // branch: it shows the file grid, enables the toolbar buttons and leaves Tag at 0. The
            // view mode applied just above is always the first menu entry.
            this.btnTransfer.Tag = 1; this.btnTransfer_Click(null, null);

            //根目录树
            TelleraTreeViewItem rootItem = new TelleraTreeViewItem("我的云盘"); rootItem.TreeId = "";
            // The root node's TreeId is empty. btnHome_Click selects the root by that same empty
            // id, and the breadcrumb builds no folder links for it.
            rootItem.HasIcon = true; rootItem.IconUri = new Uri("/Dorsavo.CarSteward.Business;component/Images/CloudDisk/home.png", UriKind.Relative);
            // The root is selected before the selection handler is attached, so this selection
            // triggers no refresh. Each branch below attaches the handler itself.
            this.tvFolderTree.Items.Add(rootItem); this.tvFolderTree.SetSelectedItem(rootItem); rootItem.IsExpanded = true;
            if (string.IsNullOrWhiteSpace(this._lastDirInfo))
            {
                // With no remembered folder, the root listing is loaded and its folders become
                // tree children. The handler is removed before being added so that it is never
                // subscribed twice.
                this.RefreshDirAndFiles();
                this.tvFolderTree.SelectedItemChanged -= this.tvFolderTree_SelectedItemChanged;
                this.tvFolderTree.SelectedItemChanged += this.tvFolderTree_SelectedItemChanged;
                return;
            }

            //加载最后的目录
            string[] dirArr = this._lastDirInfo.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            this.LoadDirToLast(dirArr, 0, rootItem);
        }

        /// <summary>
        /// Walks down the tree one level per load. It loads node's children, finds the child whose
        /// last path segment equals dirArr[index] (ordinal string equality), and recurses into it
        /// from the load callback. The index is pre-incremented in the length test, so the
        /// recursive call gets the next segment. When the last segment matches, that node is
        /// selected. If a segment has no match, the walk stops and selects the deepest node it
        /// reached.
        /// </summary>
        private void LoadDirToLast(string[] dirArr, int index, TelleraTreeViewItem node)
        {
            this.AsyncLoadSubDirs(node, () => {

                foreach (TelleraTreeViewItem item in node.Items)
                {
                    if (Path.GetFileName(item.TreeId) == dirArr[index])
                    {
                        if (dirArr.Length > ++index)
                        {
                            this.LoadDirToLast(dirArr, index, item);
                        }
                        else
                        {
                            // The handler is attached only now, so the final selection refreshes
                            // the list once and the intermediate loads do not.
                            this.tvFolderTree.SelectedItemChanged -= this.tvFolderTree_SelectedItemChanged;
                            this.tvFolderTree.SelectedItemChanged += this.tvFolderTree_SelectedItemChanged;
                            this.tvFolderTree.SetSelectedItem(item);
                        }
                        return;
                    }
                }
                // No child matched this segment, so the walk ends at the current node.
                this.tvFolderTree.SelectedItemChanged -= this.tvFolderTree_SelectedItemChanged;
                this.tvFolderTree.SelectedItemChanged += this.tvFolderTree_SelectedItemChanged;
                this.tvFolderTree.SetSelectedItem(node);
            });
        }

        private void btnUpload_Click(object sender, RoutedEventArgs e)
        {
            // Uploading needs a target folder from the tree. Files go into that folder even when
            // the list is showing search results.
            if (this.tvFolderTree.SelectedItem == null)
            {
                base.ShowWarning("请先选择目录树中的目录！");
                return;
            }

            //选择上传的文件和目录
            FileSelecter fs = new FileSelecter();
            fs.Multiselect = true; fs.Title = "选择上传文件(可同时选择目录和文件)";
            if (fs.ShowDialog() != true) return;

            // ownerDir is cut from the front of each file path inside a selected folder, so it
            // must be a prefix of those paths.
            FileRemoteInfo[] selectFiles = fs.FileNames;
            string ownerDir = fs.SelectedOwnerDir;
            // The target folder is captured into a local before the prompt's work runs, so the
            // whole batch uses one destination.
            string currDir = this.tvFolderTree.SelectedItem.TreeId;

            base.ShowWaitPrompt("", () => {

                //目录需要展开其下所有文件
                bool overSizePath = false;
                foreach (FileRemoteInfo f in selectFiles)
                {
                    string filePath = f.Name;
                    if (f.IsDir)
                    {
                        // A selected folder expands to every file in all its subfolders. Empty
                        // subfolders produce no entries, so this upload does not create them on
                        // the server.
                        string[] fileArr = Directory.GetFiles(filePath, "*", SearchOption.AllDirectories);
                        foreach (string sf in fileArr)
                        {
                            if (FileSelecter.IsNormalFile(sf))
                            {
                                if (FileSelecter.IsOvertopSize(sf)) overSizePath = true;
                                else
                                {
                                    // Keeps the path below ownerDir, so the selected folder's own
                                    // name is kept too. Example: ownerDir "D:\pics", file
                                    // "D:\pics\trip\a.jpg" and current folder "\docs" give
                                    // "\docs\trip\a.jpg".
                                    string svrFileName = StringUtils.PathCombine(currDir, sf.Substring(ownerDir.Length));
                                    this.AddUploadFile(svrFileName, sf);
                                }
                            }
                        }
                    }
                    else
                    {
                        if (FileSelecter.IsNormalFile(filePath))
                        {
                            if (FileSelecter.IsOvertopSize(filePath)) overSizePath = true;
                            else
                            {
                                // A single selected file goes straight into the current folder
                                // under its own name.
                                string svrFileName = StringUtils.PathCombine(currDir, Path.GetFileName(filePath));
                                this.AddUploadFile(svrFileName, filePath);
                            }
                        }
                    }
                }

                //提示只能上传小于 50M 的文件
                if (overSizePath) base.ShowWarning("只能上传小于 50M 的文件，超过大小的文件已被忽略！");

                //开始上传
                this._uploadFiles.BeginTransfers();
            });
        }

        /// <summary>
        /// 加入上传文件
        /// </summary>
        /// <param name="svrFileName"></param>
        /// <param name="localFilePath"></param>
        private void AddUploadFile(string svrFileName, string localFilePath)
        {
            // Adds the entry under the list's LockObj, so the insertion does not interleave with
            // other code holding the same lock. The entry is only queued here; the caller starts
            // transfers after every file is added.
            lock (this._uploadFiles.LockObj)
            {
                TransferFileInfo finfo = new TransferFileInfo(this._uploadFiles, svrFileName, localFilePath, false);
                this._uploadFiles.Add(finfo);
            }
        }

        private void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            // Downloads work on the list selection, but the local folder layout is computed
            // against the folder selected in the tree.
            if (this.lvFileList.SelectedItem == null)
            {
                base.ShowWarning("请先在列表中选择要下载的项！");
                return;
            }

            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.Description = "选择下载存储目录";
            dialog.ShowNewFolderButton = true;

            // Cancelling the folder dialog aborts before anything is queued.
            if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;

            string localRootDir = dialog.SelectedPath;
            string svrRootDir = this.tvFolderTree.SelectedItem.TreeId;

            //下载到目录
            FileRemoteInfo[] items = new FileRemoteInfo[this.lvFileList.SelectedItems.Count];
            // The selection is copied to an array, so the queued work uses the items selected at
            // this moment even if the list is rebound later.
            this.lvFileList.SelectedItems.CopyTo(items, 0);

            base.ShowWaitPrompt("", () => {

                foreach (FileRemoteInfo item in items)
                {
                    // A folder is not queued itself. Its files are listed from the server and each
                    // one is queued, and DownloadFile rebuilds their relative folders under the
                    // local target.
                    if (item.IsDir)
                    {
                        //目录下载需要搜索目录下所有文件
                        var subFiles = UserFileService.GetFiles(item.Name, true, false, "");
                        foreach (FileRemoteInfo file in subFiles) this.DownloadFile(localRootDir, svrRootDir, file.Name);
                    }
                    else
                    {
                        //单个文件下载
                        this.DownloadFile(localRootDir, svrRootDir, item.Name);
                    }
                }

                //开始下载
                this._downloadFiles.BeginTransfers();
            });
        }

        /// <summary>
        /// 下载单文件
        /// </summary>
        /// <param name="localRootDir"></param>
        /// <param name="svrRootDir"></param>
        /// <param name="name"></param>
        private void DownloadFile(string localRootDir, string svrRootDir, string name)
        {
            lock (this._downloadFiles.LockObj)
            {
                // The selected tree folder prefix is removed from the server path and the
                // remainder is placed under the chosen local folder. For example, with svrRootDir
                // "\a", name "\a\b\f.txt" and local folder "D:\dl", the result is "D:\dl\b\f.txt".
                // A search result from another folder keeps its whole server path.
                string localFilePath = StringUtils.PathCombine(localRootDir, name.StartsWith(svrRootDir + "\\", StringComparison.OrdinalIgnoreCase) ? name.Substring(svrRootDir.Length) : name);
                // Queued with the server path as the remote name and the computed local path.
                // Nothing transfers until the caller calls BeginTransfers.
                TransferFileInfo finfo = new TransferFileInfo(this._downloadFiles, name, localFilePath, false);
                this._downloadFiles.Add(finfo);
            }
        }

        private void btnNewFolder_Click(object sender, RoutedEventArgs e)
        {
            // The toolbar button and both context menus arrive here; the menus pass null sender
            // and args.
            if (this.tvFolderTree.SelectedItem == null)
            {
                base.ShowWarning("请先选择目录树中的目录！");
                return;
            }

            //输入目录名
            WpfCtrlUtils.ShowInputBox(null, "请输入子目录名称...", "子目录名称", "", (flag, newDirName) => {
                // A cancelled box or a blank name does nothing. An invalid name is reported and
                // nothing is created.
                if (!flag || string.IsNullOrWhiteSpace(newDirName)) return;
                try
                {
                    if (!FileUtils.IsValidDirName(newDirName))
                    {
                        base.ShowWarning("请输入有效的目录名，不能包含特殊字符！");
                        return;
                    }

                    //创建目录
                    string newFullName = StringUtils.PathCombine(this.tvFolderTree.SelectedItem.TreeId, newDirName);
                    // The parent folder is read from the tree selection inside the callback. The
                    // refresh then rebuilds that folder's children, so the new folder appears in
                    // the tree.
                    UserFileService.CreateDirectory(newFullName, false, "");
                    this.RefreshDirAndFiles();
                }
                catch (Exception ex)
                {
                    // Failures thrown while validating, creating or starting the refresh are shown
                    // as a warning instead of propagating.
                    base.ShowWarning(ex.Message);
                }
            });
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (this.lvFileList.SelectedItem == null)
            {
                base.ShowWarning("请先在列表中选择要删除的项！");
                return;
            }

            // Only an explicit No cancels; any other result from the box goes on to delete.
            if (base.ShowWarning("确定要删除当前选中项吗？", "", MessageBoxButton.YesNo) == MessageBoxResult.No)
                return;

            FileRemoteInfo[] items = new FileRemoteInfo[this.lvFileList.SelectedItems.Count];
            this.lvFileList.SelectedItems.CopyTo(items, 0);

            base.ShowWaitPrompt("正在删除项...", () => {
                try
                {
                    //逐个删除
                    foreach (FileRemoteInfo item in items)
                    {
                        // Folders and files use different service calls. An exception ends the
                        // loop, so items after the failing one are not deleted.
                        if (item.IsDir) UserFileService.DeleteDirectory(item.Name, false, "");
                        else UserFileService.DeleteFile(item.Name, false, "");
                    }
                }
                finally
                {
                    // The refresh runs in finally, so the list and tree show whatever was deleted
                    // before any failure.
                    this.RefreshDirAndFiles();
                }
            });
        }

        private void btnMove_Click(object sender, RoutedEventArgs e)
        {
            if (this.lvFileList.SelectedItem == null)
            {
                base.ShowWarning("请先在列表中选择要移动的项！");
                return;
            }

            // Only the focused SelectedItem is moved, even when several rows are selected.
            FileRemoteInfo curr = this.lvFileList.SelectedItem as FileRemoteInfo;

            //选择目标目录
            Tellera3501_Move win = new Tellera3501_Move(Path.GetDirectoryName(curr.Name), curr.IsDir, curr.Name);
            bool finished = win.ShowDialog() == true;
            if (finished)
            {
                try
                {
                    //移出当前文件或文件夹
                    string fullName = StringUtils.PathCombine(win.NewParentDir, Path.GetFileName(curr.Name));
                    // The item keeps its name and moves under win.NewParentDir; for example,
                    // "\a\f.txt" moved to "\b" becomes "\b\f.txt".
                    if (curr.IsDir) UserFileService.MoveDirectory(curr.Name, fullName, false, "");
                    else UserFileService.MoveFile(curr.Name, fullName, false, "");
                    // The moved row is dropped from the bound list at once. This needs ItemsSource
                    // to be an IList, which the refresh, search and sort code all supply.
                    IList list = this.lvFileList.ItemsSource as IList; list.Remove(curr);
                }
                catch (Exception ex)
                {
                    base.ShowWarning(ex.Message);
                }
            }
            // The view is refreshed after a finished move, or when the dialog's IsCreatedDir flag
            // is set even though the dialog was cancelled.
            if (win.IsCreatedDir || finished) this.RefreshDirAndFiles();
        }

        private void btnShare_Click(object sender, RoutedEventArgs e)
        {
            // Sharing handles one file only. Folders are refused, and the file's current size is
            // sent along with its path.
            FileRemoteInfo curr = this.lvFileList.SelectedItem as FileRemoteInfo;
            if (curr == null)
            {
                base.ShowWarning("请先在列表中选择要共享的文件！");
                return;
            }
            if (curr.IsDir)
            {
                base.ShowWarning("要共享的项只能为文件！");
                return;
            }

            //选择共享目录
            Tellera3502_Move win = new Tellera3502_Move(0, false);
            if (win.ShowDialog() == true)
            {
                try
                {
                    //共享文件
                    string fileName = Path.GetFileName(curr.Name);
                    ECS_CloudFileService.FileShareToCommon(curr.Name, curr.Size, win.NewParentId, fileName);
                    base.ShowInformation("共享成功。");
                }
                catch (Exception ex)
                {
                    base.ShowWarning(ex.Message);
                }
            }
        }

        /// <summary>
        /// 刷新目录和内容
        /// </summary>
        private void RefreshDirAndFiles(bool isRefresDirTree = true)
        {
            //清理
            this.lvFileList_SelectionChanged(null, null);

            //当前树项
            TelleraTreeViewItem currNode = this.tvFolderTree.SelectedItem;
            // The node is captured first so that both delegates use it. The first delegate fetches
            // the folder's folders and files into e.Result, and the second binds them. With
            // isRefresDirTree false, the folder is saved as CLOUDDISK_LASTDIR and the tree
            // children are left alone. With true, the node's children are rebuilt from the same
            // result, but the folder is not saved.
            base.ShowWaitPromptAsync("", (e) => {

                //记录当前目录
                if (!isRefresDirTree)
                {
                    this._lastDirInfo = currNode.TreeId;
                    ClientStorage.SetUserOptionValue<string>("CLOUDDISK_LASTDIR", this._lastDirInfo);
                }

                // One call returns folders and files together, and ShowDirSubTree reads only the
                // folders that lead this list.
                BindingList<FileRemoteInfo> fileArr = UserFileService.GetDirAndFiles(currNode.TreeId, false, "");
                e.Result = fileArr;

            }, (e) => {

                IList fileArr = e.Result as IList;

                //加载目录树
                if (isRefresDirTree) this.ShowDirSubTree(currNode, fileArr);

                //加载文件列表
                if (fileArr.Count == 0) this.pnlNoFile.Visibility = Visibility.Visible;
                else this.pnlNoFile.Visibility = Visibility.Collapsed;
                // Rebinding replaces any search results or sorted list. The call that follows
                // recomputes the button states and selection figures for the new list.
                this.lvFileList.ItemsSource = fileArr;
                this.lvFileList_SelectionChanged(null, null);
                this.lblTotalCount.Text = fileArr.Count.ToString();

                //目录路径
                this.pnlFolderPath.Children.Clear();
                // Builds the breadcrumb. For TreeId "\docs\cars", the links are "docs" with Tag
                // "\docs" and "cars" with Tag "\docs\cars", each preceded by a separator.
                string[] dirItems = currNode.TreeId.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
                string tempPath = "";
                foreach (string dir in dirItems)
                {
                    tempPath += "\\" + dir;
                    //分隔符
                    TextBlock tbLine = new TextBlock() { VerticalAlignment = VerticalAlignment.Center };
                    tbLine.Text = " \\ "; this.pnlFolderPath.Children.Add(tbLine);
                    //目录名
                    TelleraLinkLabel linkDir = new TelleraLinkLabel() { VerticalAlignment = VerticalAlignment.Center };
                    linkDir.LinkLabelBehavior = LinkLabelBehavior.HoverUnderline;
                    // Each link passes its cumulative path in Tag to DirNameLink_Click.
                    linkDir.Click += new RoutedEventHandler(this.DirNameLink_Click);
                    linkDir.Content = dir; linkDir.Tag = tempPath; this.pnlFolderPath.Children.Add(linkDir);
                }

                //树节点获取焦点，防止只能用键盘导航
                this.tvFolderTree.Focus();

            }, null);
        }

        /// <summary>
        /// 目录树项展开处理
        /// </summary>
        private void DirNode_Expanded(object sender, RoutedEventArgs e)
        {
            // Runs on the first expand of a folder node built by ShowDirSubTree. The handler
            // unsubscribes at once, so later expands of this node never reload it. A refresh that
            // rebuilds the parent creates new nodes with fresh subscriptions.
            TelleraTreeViewItem item = sender as TelleraTreeViewItem;

            //只在首次展开时加载子目录
            item.Expanded -= this.DirNode_Expanded;

            //站位符，且只有数子节点
            if (item.Items.Count == 1 && (item.Items[0] as TelleraTreeViewItem).TreeId == "_dummy")
            {
                // Loads only a node that still holds the single placeholder child. A node whose
                // children were already filled, for example by LoadDirToLast or a double-click, is
                // left as it is.
                this.AsyncLoadSubDirs(item);
            }
        }

        /// <summary>
        /// 异步加载子目录
        /// </summary>
        /// <param name="node"></param>
        private void AsyncLoadSubDirs(TelleraTreeViewItem node, Action callback = null)
        {
            //同步异步可选，为了进度显示，目前是异步的
            base.ShowWaitPromptAsync("", (e) =>
            {
                // The result is consumed by the second delegate, which replaces node's children
                // and then runs the optional callback. Callers that need the new child nodes must
                // therefore act inside that callback.
                BindingList<FileRemoteInfo> dirNodes = UserFileService.GetDirectories(node.TreeId, false, "");
                e.Result = dirNodes;

            }, (e) => {

                this.ShowDirSubTree(node, e.Result as IList);
                if (callback != null) callback();

            }, null);
        }

        /// <summary>
        /// 显示目录子树
        /// </summary>
        /// <param name="node"></param>
        private void ShowDirSubTree(TelleraTreeViewItem node, IList list)
        {
            // Old children are cleared first, so calling this again for the same node replaces
            // them rather than duplicating them.
            node.Items.Clear();
            foreach (FileRemoteInfo d in list)
            {
                // Stops at the first entry that is not a folder, so only folders listed before any
                // file become nodes.
                if (!d.IsDir) break;
                TelleraTreeViewItem dir = new TelleraTreeViewItem(Path.GetFileName(d.Name));
                dir.TreeId = d.Name; dir.Cursor = Cursors.Hand;
                dir.HasIcon = true; dir.IconUri = new Uri("/Dorsavo.CarSteward.Business;component/Images/CloudDisk/folder_close.png", UriKind.Relative);
                dir.IconExpandedUri = new Uri("/Dorsavo.CarSteward.Business;component/Images/CloudDisk/folder_open.png", UriKind.Relative);
                // Each folder gets one placeholder child with TreeId "_dummy" so the tree shows an
                // expander. DirNode_Expanded replaces the placeholder with real subfolders.
                TelleraTreeViewItem dummy = new TelleraTreeViewItem(""); dummy.Cursor = Cursors.Hand; dummy.TreeId = "_dummy"; dir.Items.Add(dummy);
                dir.Expanded += new RoutedEventHandler(this.DirNode_Expanded);
                node.Items.Add(dir);
            }
        }

        private void DirNameLink_Click(object sender, RoutedEventArgs e)
        {
            // The Tag holds the cumulative server path built in RefreshDirAndFiles, and the tree
            // is asked to select the node with that id.
            string dirTreeId = DbValueConvert.ToString((sender as TelleraLinkLabel).Tag, "");
            this.tvFolderTree.SetSelectedItem(dirTreeId);
        }

        private void btnFolderTree_Click(object sender, RoutedEventArgs e)
        {
            ColumnDefinition col = this.grdMain.ColumnDefinitions[0];
            // A visible width is remembered in _gridLeftWidth before the column collapses to 0,
            // and showing the column restores that width. The arrow points right while the tree is
            // hidden and left while it is shown.
            if (col.Width.Value > 0)
            {
                this._gridLeftWidth = col.Width.Value;
                this.grdMain.ColumnDefinitions[0].Width = new GridLength(0);
                this.btnFolderTree.IconUri = new Uri("/Dorsavo.CarSteward.Business;component/Images/CloudDisk/arrow_right.png", UriKind.Relative);
            }
            else
            {
                this.grdMain.ColumnDefinitions[0].Width = new GridLength(this._gridLeftWidth);
                this.btnFolderTree.IconUri = new Uri("/Dorsavo.CarSteward.Business;component/Images/CloudDisk/arrow_left.png", UriKind.Relative);
            }
        }

        /// <summary>
        /// 显示模式按钮
        /// </summary>
        private void btnViewMode_Click(object sender, RoutedEventArgs e)
        {
            this.cmViewMode.IsOpen = true;
        }

        private void ViewModeItem_Click(object sender, RoutedEventArgs e)
        {
            foreach (object item in this.cmViewMode.Items)
            {
                (item as MenuItem).IsChecked = false;
            }
            (sender as MenuItem).IsChecked = true;
            // The menu item's Tag names both the view and its icon. For a Tag of X, the view comes
            // from lvFileList.Resources[X] and the icon from Images/CloudDisk/X.png.
            string viewTag = DbValueConvert.ToString((sender as MenuItem).Tag, "");
            this.lvFileList.View = this.lvFileList.Resources[viewTag] as ViewBase;
            this.btnViewMode.IconUri = new Uri("/Dorsavo.CarSteward.Business;component/Images/CloudDisk/" + viewTag + ".png", UriKind.Relative);
        }

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            this.RefreshDirAndFiles();
        }

        private void btnHome_Click(object sender, RoutedEventArgs e)
        {
            // Selects the root node through its empty TreeId.
            this.tvFolderTree.SetSelectedItem("");
        }

        private void btnFindFile_Click(object sender, RoutedEventArgs e)
        {
            // A blank search does nothing. Results replace only the list: the tree selection,
            // breadcrumb, total count and empty-folder panel still describe the current folder.
            string findText = this.edtFindFile.Text.Trim();
            if (findText == string.Empty)
            {
                return;
            }

            //查找文件
            base.ShowWaitPromptAsync("正在查找...", (ex) => {

                BindingList<FileRemoteInfo> fileArr = UserFileService.FindFiles(findText);
                ex.Result = fileArr;

            }, (ex) => {

                IList fileArr = ex.Result as IList;

                //查找不到文件
                this.lvFileList.ItemsSource = fileArr;
                this.lvFileList_SelectionChanged(null, null);
                if (fileArr.Count == 0)
                {
                    // The warning quotes the text as typed, before trimming.
                    base.ShowWarning(string.Format("没有与查找条件【{0}】匹配的项！", this.edtFindFile.Text));
                    return;
                }

            }, null);
        }

        /// <summary>
        /// 键盘回车查找文件
        /// </summary>
        private void edtFindFile_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter) this.btnFindFile_Click(null, null);
        }

        /// <summary>
        /// 切换查找输入框的提示信息
        /// </summary>
        private void edtFindFile_GotFocus(object sender, RoutedEventArgs e)
        {
            // Hides the prompt while the box has focus. LostFocus shows it again only when the box
            // is empty or whitespace.
            this.lblFindPrompt.Visibility = Visibility.Collapsed;
        }

        private void edtFindFile_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(this.edtFindFile.Text))
                this.lblFindPrompt.Visibility = Visibility.Visible;
        }

        private void tvFolderTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            //清除查找信息
            this.edtFindFile.Text = string.Empty;
            // Reuses the LostFocus handler to show the search prompt again now that the box has
            // been cleared.
            this.edtFindFile_LostFocus(sender, e);
            // A null sender puts FileColumnHeader_Click in its reset path: every sort arrow is
            // hidden and every stored direction is cleared.
            this.FileColumnHeader_Click(null, e);
            // Passing false saves this folder as the last one opened and leaves the tree's
            // children as they are.
            this.RefreshDirAndFiles(false);
        }

        private void cmTreeMenu_Opened(object sender, RoutedEventArgs e)
        {
            TelleraTreeViewItem item = this.tvFolderTree.SelectedItem;

            //是否含子节点
            this.miTreeExpand.IsEnabled = true;
            // The expand item toggles, and its header follows the node's current state.
            if (item.IsExpanded) this.miTreeExpand.Header = "收缩";
            else this.miTreeExpand.Header = "展开";

            // Delete and rename are enabled only for nodes whose Level is above 0.
            this.miTreeDelete.IsEnabled = item.Level > 0;
            this.miTreeRename.IsEnabled = item.Level > 0;
            this.miTreeNewFolder.IsEnabled = true;
        }

        private void miTreeExpand_Click(object sender, RoutedEventArgs e)
        {
            TelleraTreeViewItem item = this.tvFolderTree.SelectedItem;
            item.IsExpanded = !item.IsExpanded;
        }

        private void miTreeDelete_Click(object sender, RoutedEventArgs e)
        {
            TelleraTreeViewItem item = this.tvFolderTree.SelectedItem;
            // Only an explicit No cancels.
            if (base.ShowWarning("确定要删除当前选中目录吗？", "", MessageBoxButton.YesNo) == MessageBoxResult.No)
                return;

            base.ShowWaitPrompt("正在删除目录项...", () => {

                // The parent is selected before refreshing, so RefreshDirAndFiles lists the parent
                // and rebuilds its children, which drops the deleted node.
                UserFileService.DeleteDirectory(item.TreeId, false, "");
                this.tvFolderTree.SetSelectedItem(item.ParentItem);

                this.RefreshDirAndFiles();
            });
        }

        private void miTreeRename_Click(object sender, RoutedEventArgs e)
        {
            TelleraTreeViewItem item = this.tvFolderTree.SelectedItem;
            // The current folder name pre-fills the box, and the same variable is reused below for
            // the new full path.
            string newName = Path.GetFileName(item.TreeId);

            //输入目录名
            WpfCtrlUtils.ShowInputBox(null, "请输入目录新名称...", "目录新名称", newName, (flag, newDirName) => {
                if (!flag || string.IsNullOrWhiteSpace(newDirName)) return;
                try
                {
                    if (!FileUtils.IsValidDirName(newDirName))
                    {
                        base.ShowWarning("请输入有效的目录名！");
                        return;
                    }

                    //更改
                    newName = StringUtils.PathCombine(Path.GetDirectoryName(item.TreeId), newDirName);
                    // The folder stays in its parent: for TreeId "\a\old" and input "new", the new
                    // path is "\a\new".
                    UserFileService.RenameDirectory(item.TreeId, newName, false, "");
                    // The node is updated in place, and its subfolders and files are reloaded
                    // under the new path.
                    item.Header = newDirName; item.TreeId = newName;
                    this.RefreshDirAndFiles();
                }
                catch (Exception ex)
                {
                    base.ShowWarning(ex.Message);
                }
            });
        }

        private void miTreeNewFolder_Click(object sender, RoutedEventArgs e)
        {
            // Creates the folder under the selected tree node, the same as the toolbar button.
            this.btnNewFolder_Click(null, null);
        }

        /// <summary>
        /// 文件列表头点击处理，排序
        /// </summary>
        private void FileColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            // A null sender resets the header state, so the next click on any column sorts
            // ascending. Nothing happens here when the list is not using a GridView.
            if (sender == null)
            {
                //初始化
                if (this.lvFileList.View is GridView)
                {
                    foreach (GridViewColumn col in (this.lvFileList.View as GridView).Columns)
                    {
                        Image img = (col.Header as StackPanel).Children[0] as Image;
                        img.Visibility = Visibility.Collapsed; img.Tag = "";
                    }
                }
                return;
            }

            // Only clicks whose original source is a column header trigger a sort.
            if (!(e.OriginalSource is GridViewColumnHeader)) return;
            GridViewColumn column = (e.OriginalSource as GridViewColumnHeader).Column;
            // Each header is a StackPanel whose Tag names the sort key and whose first child is
            // the arrow Image, and the Image's Tag holds the current direction. Other columns'
            // arrows are hidden, and only the clicked column's state changes.
            foreach (GridViewColumn col in (this.lvFileList.View as GridView).Columns)
            {
                StackPanel sp = col.Header as StackPanel;
                Image img = sp.Children[0] as Image;
                if (column != col)
                {
                    img.Visibility = Visibility.Collapsed;
                }
                else
                {
                    string colTag = DbValueConvert.ToString(sp.Tag, "");
                    string orderTag = DbValueConvert.ToString(img.Tag, "");

                    BindingList<FileRemoteInfo> list = this.lvFileList.ItemsSource as BindingList<FileRemoteInfo>;
                    List<FileRemoteInfo> sortedList;
                    // The direction alternates. An "asc" Tag switches to descending, and anything
                    // else, including the empty Tag after a reset, switches to ascending. Column
                    // tags other than Name and Size sort by LastWriteTime.
                    if (orderTag == "asc")
                    {
                        img.Tag = "desc";
                        if (string.Compare(colTag, "Name", true) == 0)
                            sortedList = list.OrderByDescending(ee => ee.IsDir).ThenByDescending(ee => ee.Name).ToList();
                        else if (string.Compare(colTag, "Size", true) == 0)
                            sortedList = list.OrderByDescending(ee => ee.IsDir).ThenByDescending(ee => ee.Size).ToList();
                        else
                            sortedList = list.OrderByDescending(ee => ee.IsDir).ThenByDescending(ee => ee.LastWriteTime).ToList();
                    }
                    else
                    {
                        // Sorting on IsDir first puts files (false) before folders when ascending
                        // and folders first when descending. Example: folders B and A with file c,
                        // sorted by Name ascending, give c, A, B.
                        img.Tag = "asc";
                        if (string.Compare(colTag, "Name", true) == 0)
                            sortedList = list.OrderBy(ee => ee.IsDir).ThenBy(ee => ee.Name).ToList();
                        else if (string.Compare(colTag, "Size", true) == 0)
                            sortedList = list.OrderBy(ee => ee.IsDir).ThenBy(ee => ee.Size).ToList();
                        else
                            sortedList = list.OrderBy(ee => ee.IsDir).ThenBy(ee => ee.LastWriteTime).ToList();
                    }

                    //设置外观
                    string imgFile = string.Format("/Dorsavo.CarSteward.Business;component/Images/CloudDisk/filesort_{0}.png", img.Tag);
                    // The arrow image is filesort_asc.png or filesort_desc.png, following the new
                    // direction.
                    img.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(imgFile, UriKind.Relative));
                    img.Visibility = Visibility.Visible;

                    //绑定数据
                    this.lvFileList.ItemsSource = new BindingList<FileRemoteInfo>(sortedList);
                    // The sorted copy is bound as a new BindingList, so later sorts and row
                    // removal in btnMove_Click still find a list in ItemsSource.
                    this.lvFileList_SelectionChanged(null, null);
                }
            }
        }

        /// <summary>
        /// 列表选中行变化，及时变化按钮状态
        /// </summary>
        private void lvFileList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Download, delete, move and share are enabled whenever any row is selected. The size
            // total adds every selected item's Size, folders included.
            int selCount = this.lvFileList.SelectedItems.Count;
            this.btnDownload.IsEnabled = selCount > 0;
            this.btnDelete.IsEnabled = selCount > 0;
            this.btnMove.IsEnabled = selCount > 0;
            this.btnShare.IsEnabled = selCount > 0;
            this.lblSelectedCount.Text = selCount.ToString();

            long selectedSize = 0;
            foreach (FileRemoteInfo item in this.lvFileList.SelectedItems)
            {
                selectedSize += item.Size;
            }
            this.lblSelectedSize.Text = Dorsavo.Converter.FileSizeToStrConverter.GetSizeStr(selectedSize);
        }

        /// <summary>
        /// 文件列表双击行：打开目录或文件
        /// </summary>
        private void lvFileList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The Open menu item also calls this, with null arguments; the handler acts only on
            // SelectedItem.
            if (this.lvFileList.SelectedItem == null) return;

            FileRemoteInfo item = this.lvFileList.SelectedItem as FileRemoteInfo;
            if (item.IsDir)
            {
                //如果目录树没有加载，则先加载；否则，直接定位到
                if (this.tvFolderTree.GetNodeByTreeId(item.Name) == null)
                {
                    // If the folder has no tree node yet, the selected tree node's children are
                    // loaded first, and the folder is selected in the callback once its node
                    // exists.
                    this.AsyncLoadSubDirs(this.tvFolderTree.SelectedItem, () => {
                        this.tvFolderTree.SetSelectedItem(item.Name);
                    });
                }
                else this.tvFolderTree.SetSelectedItem(item.Name);
            }
            else
            {
                //直接下载的缓存目录打开
                string localPath = StringUtils.PathCombine(ClientEntry.TempDir, "UserFiles");
                // Opened files live in a per-user cache that mirrors the server path,
                // TempDir\UserFiles\<UserId>\<server path>, so reopening a file reuses its cached
                // copy.
                localPath = StringUtils.PathCombine(localPath, LoginUserInfo.Current.UserId);
                localPath = StringUtils.PathCombine(localPath, item.Name);

                try
                {
                    string fileMd5; //文件前后的 MD5
                    // A missing copy is downloaded. An existing copy is downloaded again only when
                    // its MD5 differs from the server's, so unchanged files open without a
                    // transfer. Either way, fileMd5 ends as the hash of the copy being opened.
                    if (!File.Exists(localPath))
                    {
                        //文件不存在，需要下载
                        UserFileService.DownloadFile(localPath, item.Name, false, "");
                        fileMd5 = Algorism.MD5FileStr(localPath);
                    }
                    else
                    {
                        //文件已经存在，下载前先比较情况
                        fileMd5 = Algorism.MD5FileStr(localPath);
                        string svrMd5 = UserFileService.GetFileMD5(item.Name, false, "");
                        if (fileMd5 != svrMd5)
                        {
                            UserFileService.DownloadFile(localPath, item.Name, false, "");
                            fileMd5 = Algorism.MD5FileStr(localPath);
                        }
                    }

                    //启动程序
                    string extraParam = Convert.ToBase64String(Encoding.UTF8.GetBytes(item.Name)) + "|" + fileMd5;
                    // The server path is Base64-encoded before being joined with '|', and the
                    // Base64 alphabet has no '|'. Process_Exited reads this value back from
                    // StartInfo.Arguments and splits it to recover the path and the launch hash.
                    FileUtils.StartProcess(localPath, extraParam, false, this.Process_Exited);
                }
                catch (Exception ex)
                {
                    base.ShowWarning(ex.Message);
                }
            }
        }

        /// <summary>
        /// 进程退出后的处理
        /// </summary>
        private void Process_Exited(object sender, System.EventArgs e)
        {
            // The cache path comes from StartInfo.FileName, and the server path and launch hash
            // come from the two '|'-separated parts written by lvFileList_MouseDoubleClick.
            Process proc = (sender as Process);
            string localPath = proc.StartInfo.FileName;
            string[] extraParamArr = proc.StartInfo.Arguments.Split(new char[] { '|' }); 
            string svrPath = Encoding.UTF8.GetString(Convert.FromBase64String(extraParamArr[0]));
            string fileMd5 = extraParamArr[1];

            //文件是否有修改，提示是否需要保存
            if (Algorism.MD5FileStr(localPath) != fileMd5)
            {
                // A changed hash means the cached copy was modified while open. The user is asked,
                // and only Yes uploads it back to the same server path; an unchanged file needs no
                // prompt.
                if (MessageBox.Show("文件内容已修改，是否保存到云盘？", "保存提示", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                    return;
                // This handler runs on a worker thread, where an uncaught failure ends the client.
                try
                {
                    UserFileService.UploadFile(localPath, svrPath, false, "");
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "保存提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        private void cmListMenu_Opened(object sender, RoutedEventArgs e)
        {
            // Open, delete, rename and move need a selected row, while new folder is always
            // available.
            FileRemoteInfo item = this.lvFileList.SelectedItem as FileRemoteInfo;

            this.miListOpen.IsEnabled = item != null;
            this.miListDelete.IsEnabled = item != null;
            this.miListRename.IsEnabled = item != null;
            this.miListMove.IsEnabled = item != null;
            this.miListNewFolder.IsEnabled = true;
        }

        private void miListOpen_Click(object sender, RoutedEventArgs e)
        {
            this.lvFileList_MouseDoubleClick(null, null);
        }

        private void miListDelete_Click(object sender, RoutedEventArgs e)
        {
            this.btnDelete_Click(null, null);
        }

        private void miListRename_Click(object sender, RoutedEventArgs e)
        {
            FileRemoteInfo item = this.lvFileList.SelectedItem as FileRemoteInfo;
            // newName starts as the item's current name. It pre-fills the box and supplies the
            // extension that files keep.
            string newName = Path.GetFileName(item.Name);

            //输入项新名称
            WpfCtrlUtils.ShowInputBox(null, "请输入项新名称...", "项新名称", newName, (flag, newFileName) => {
                if (!flag || string.IsNullOrWhiteSpace(newFileName)) return;
                try
                {
                    // Folder names and file names are checked with different validators.
                    if (item.IsDir && !FileUtils.IsValidDirName(newFileName))
                    {
                        base.ShowWarning("请输入有效的目录名！");
                        return;
                    }
                    if (!item.IsDir && !FileUtils.IsValidFileName(newFileName))
                    {
                        base.ShowWarning("请输入有效的文件名！");
                        return;
                    }

                    //文件需要扩展名要相同
                    if (!item.IsDir) newFileName = Path.ChangeExtension(newFileName, Path.GetExtension(newName));

                    //更改
                    newName = StringUtils.PathCombine(Path.GetDirectoryName(item.Name), newFileName);
                    // A file's original extension is forced back on, so renaming "a.txt" with
                    // input "b.doc" or "b" gives "b.txt". The item stays in its folder, so
                    // "\x\a.txt" becomes "\x\b.txt".
                    if (item.IsDir) UserFileService.RenameDirectory(item.Name, newName, false, "");
                    else UserFileService.RenameFile(item.Name, newName, false, "");

                    // The refresh rebuilds the selected tree node's children, so a renamed folder
                    // also shows its new name in the tree.
                    this.RefreshDirAndFiles();
                }
                catch (Exception ex)
                {
                    base.ShowWarning(ex.Message);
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

        /// <summary>
        /// 传输列表切换按钮
        /// </summary>
        private void btnTransfer_Click(object sender, RoutedEventArgs e)
        {
            // Tag holds the current mode. At 0 the file grid is showing and the click opens the
            // transfer tabs; at 1 the tabs are showing and the click returns to files. Toolbar
            // buttons are enabled only when returning to files.
            int status = DbValueConvert.ToInt32(this.btnTransfer.Tag, 0);
            //禁止工具栏按钮
            foreach (object item in this.tbToolBar.Items)
            {
                if (item is TelleraToolButton) (item as TelleraToolButton).IsEnabled = (status == 1);
            }

            if (status == 0)
            {
                this.lblTransfer.Text = "收起传输列表";
                this.btnTransfer.Tag = 1;
                this.grdFile.Visibility = Visibility.Collapsed;
                this.tcTransfer.Visibility = Visibility.Visible;
            }
            else
            {
                this.lblTransfer.Text = "显示传输列表";
                this.btnTransfer.Tag = 0;
                this.grdFile.Visibility = Visibility.Visible;
                this.tcTransfer.Visibility = Visibility.Collapsed;
            }
        }

        #region 传输列表的按钮

        private void btnTransferStart_Click(object sender, RoutedEventArgs e)
        {
            // Each row button finds its transfer entry through the row's DataContext.
            TransferFileInfo finfo = (sender as FrameworkElement).DataContext as TransferFileInfo;
            finfo.BeginTransfer();
        }

        private void btnTransferPause_Click(object sender, RoutedEventArgs e)
        {
            TransferFileInfo finfo = (sender as FrameworkElement).DataContext as TransferFileInfo;
            finfo.PauseTransfer();
        }

        private void btnTransferRemove_Click(object sender, RoutedEventArgs e)
        {
            TransferFileInfo finfo = (sender as FrameworkElement).DataContext as TransferFileInfo;
            finfo.RemoveTransfer();
        }

        private void miAllTransferStart_Click(object sender, RoutedEventArgs e)
        {
            // The menu item's Tag picks the list: 0 acts on uploads, and any other value acts on
            // downloads.
            int moreItem = DbValueConvert.ToInt32((sender as FrameworkElement).Tag, 0);
            if (moreItem == 0) this._uploadFiles.BeginTransfers();
            else this._downloadFiles.BeginTransfers();
        }

        private void miAllTransferPause_Click(object sender, RoutedEventArgs e)
        {
            int moreItem = DbValueConvert.ToInt32((sender as FrameworkElement).Tag, 0);
            if (moreItem == 0) this._uploadFiles.PauseTransfers();
            else this._downloadFiles.PauseTransfers();
        }

        private void miAllTransferRemove_Click(object sender, RoutedEventArgs e)
        {
            int moreItem = DbValueConvert.ToInt32((sender as FrameworkElement).Tag, 0);
            if (moreItem == 0) this._uploadFiles.RemoveTransfers();
            else this._downloadFiles.RemoveTransfers();
        }

        #endregion

        #endregion

        /// <summary>
        /// 设置传输选择
        /// </summary>
        private void btnOption_Click(object sender, RoutedEventArgs e)
        {
            Tellera3501_Option win = new Tellera3501_Option();

            bool? dialogResult = win.ShowDialog();
            // Only a confirmed dialog changes the limit, and the same value goes to both lists. At
            // page load, the limit came from TRANSFERTHREADCOUNT in the server options.
            if (dialogResult == true)
            {
                this._uploadFiles.MaxTransferCount = win.MaxTransferCount;
                this._downloadFiles.MaxTransferCount = win.MaxTransferCount;
            }
        }

        #region 进入前输入密码

        private void edtPassword_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter) this.btnPassword_Click(null, null);
        }

        /// <summary>
        /// 进入我的个人云盘
        /// </summary>
        private void btnPassword_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string password = this.edtPassword.Password;
                // The password is checked by the service. A false result shows the prompt label
                // and keeps the page locked.
                if (!ECS_CloudFileService.ValidPrivatePassword(LoginUserInfo.Current.UserId, password))
                {
                    this.lblPswdPrompt.Visibility = Visibility.Visible;
                    return;
                }

                //验证通过，开始加载
                this.InitLoadFiles();
            }
            catch (Exception ex)
            {
                // A failure during validation or loading shows the exception message in the prompt
                // label.
                this.lblPswdPrompt.Visibility = Visibility.Visible;
                this.lblPswdPrompt.Text = ex.Message;
            }
        }

        #endregion
    }
}
