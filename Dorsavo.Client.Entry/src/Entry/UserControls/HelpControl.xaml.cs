/*
 * Shows a tree of help topics fetched from FeedbackService and opens the chosen topic's file in
 * HelpShowWindow. Root nodes load through LoadHelpTree; a folder gets a placeholder child and
 * fetches its real children on first expand. Opening a topic compares the local copy under the
 * Helps folder with the server's MD5, downloads it when it is missing or differs, and records the
 * path in a static set so later opens in the same process skip the check. A find box with grey
 * hint text selects the first loaded node whose header contains the typed text.
 */
using Dorsavo.Client.Entry.Windows;
using Dorsavo.Common;
using Dorsavo.Controls;
using Dorsavo.HotService;
using Dorsavo.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Dorsavo.Client.Entry.UserControls
{
    public partial class HelpControl
    {
        /// <summary>
        /// Shared by all instances and compared case-insensitively; a path is added only after its
        /// check or download succeeds.
        /// </summary>
        private static Dictionary<string, bool> _localFiles;
        private static Dictionary<string, bool> LocalFiles
        {
            get
            {
                if (_localFiles == null)
                    _localFiles = new Dictionary<string, bool>(StringComparer.CurrentCultureIgnoreCase);
                return _localFiles;
            }
        }

        private bool _isShowFIndBar;
        private static string LocalHelpDir = StringUtils.PathCombine(ClientEntry.StartDir, "Helps");
        private static readonly string UserRootName = "ClientHelps";

        public HelpControl()
        {
            InitializeComponent();
            // Calling the lost-focus handler with an empty box puts the grey hint text in place at
            // startup.
            IsShowFindBar = false;
            edtFind_LostFocus(null, null);
        }

        public void LoadHelpTree()
        {
            // An empty id asks for the top-level entries; LoadSubTree clears the tree first, so
            // this also serves as refresh.
            DataTable dtHelp = FeedbackService.QueryHelp("");
            LoadSubTree(tvHelpTree.Items, dtHelp);

            // Expanding a single root folder fires DirNode_Expanded, which loads its children
            // immediately.
            if (tvHelpTree.Items.Count == 1)
                (tvHelpTree.Items[0] as TelleraTreeViewItem).IsExpanded = true;
        }

        public bool IsShowFindBar
        {
            get { return _isShowFIndBar; }
            set
            {
                _isShowFIndBar = value;
                if (value)
                    bdrFindBar.Visibility = Visibility.Visible;
                else
                    bdrFindBar.Visibility = Visibility.Collapsed;
            }
        }

        #region UI事件
        private void edtFind_GotFocus(object sender, RoutedEventArgs e)
        {
            // A non-null Tag marks the text as the hint, so the box is cleared only when it shows
            // the hint and never when it holds a real query.
            if (edtFind.Tag != null)
            {
                edtFind.Tag = null;
                edtFind.Text = string.Empty;
                edtFind.Foreground = new SolidColorBrush(Colors.Black);
            }
        }

        private void edtFind_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(edtFind.Text))
            {
                // Tag = 1 marks the hint so that GotFocus knows to clear it.
                edtFind.Tag = 1;
                edtFind.Text = @"输入帮助关键词查找";
                edtFind.Foreground = new SolidColorBrush(Colors.Gray);
            }
        }

        private void edtFind_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                if (!string.IsNullOrWhiteSpace(edtFind.Text))
                {
                    // Runs only on Return; the trimmed text is matched against the headers.
                    FindHelpItem(tvHelpTree.Items, edtFind.Text.Trim());
                }
            }
        }

        /// <summary>
        /// Depth-first search that selects the first match and stops. Only nodes already loaded are
        /// searched, so topics inside folders never expanded are not found. Contains is
        /// case-sensitive.
        /// </summary>
        private bool FindHelpItem(ItemCollection nodes, string findText)
        {
            foreach (TelleraTreeViewItem subNode in nodes)
            {
                string header = (string)subNode.Header;
                if (header.Contains(findText))
                {
                    tvHelpTree.SetSelectedItem(subNode);
                    return true;
                }

                if (FindHelpItem(subNode.Items, findText))
                    return true;
            }

            return false;
        }

        private void LoadSubTree(ItemCollection nodes, DataTable table)
        {
            nodes.Clear();
            foreach (DataRow row in table.Rows)
            {
                CreateSubNode(nodes, row);
            }
        }

        /// <summary>
        /// A folder row gets one "_dummy" child so the tree shows an expander, and its Expanded
        /// handler replaces that child with the real rows when first opened.
        /// </summary>
        private TelleraTreeViewItem CreateSubNode(ItemCollection nodes, DataRow row)
        {
            TelleraTreeViewItem item = new TelleraTreeViewItem((string)row["HELPNAME"]);
            item.TreeId = (string)row["HELPID"];
            item.TelleraTag = row;
            item.HasIcon = true;
            if ((bool)row["ISDIR"])
            {
                item.IconUri = new Uri(@"/Dorsavo.Client.Entry;component/Images/MenuPanel/folder.png", UriKind.Relative);
                item.IconExpandedUri = new Uri(@"/Dorsavo.Client.Entry;component/Images/MenuPanel/open.png", UriKind.Relative);

                TelleraTreeViewItem dummyItem = new TelleraTreeViewItem("_dummy");
                dummyItem.TreeId = "_dummy";
                item.Items.Add(dummyItem);
                item.Expanded += DirNode_Expanded;
            }
            else
            {
                item.IconUri = new Uri(@"/Dorsavo.Client.Entry;component/Images/Feedback/Help.png", UriKind.Relative);
            }
            nodes.Add(item);

            return item;
        }

        private void DirNode_Expanded(object sender, RoutedEventArgs e)
        {
            TelleraTreeViewItem expandNode = sender as TelleraTreeViewItem;
            // The check on the single "_dummy" child makes the load happen once, and unsubscribing
            // stops it from running again after the children are loaded.
            if (expandNode.Items.Count == 1 && (expandNode.Items[0] as TelleraTreeViewItem).TreeId == "_dummy")
            {
                DataTable dtHelp = FeedbackService.QueryHelp(expandNode.TreeId);
                expandNode.Expanded -= DirNode_Expanded;
                LoadSubTree(expandNode.Items, dtHelp);
            }
        }

        /// <summary>
        /// Also called from the context menu with null event args; a folder row does nothing.
        /// </summary>
        internal void tvHelpTree_ItemDoubleClick(TelleraTreeViewItem item, MouseButtonEventArgs e)
        {
            DataRow row = item.TelleraTag as DataRow;
            if ((bool)row["ISDIR"])
                return;

            string fileName = (string)row["FILENAME"];
            string localFilePath = StringUtils.PathCombine(LocalHelpDir, fileName);
            // A FILENAME such as "..\x.chm" resolves outside the Helps folder and is ignored.
            if (!IsInHelpDir(localFilePath))
                return;

            string header = (string)item.Header;
            if (!LocalFiles.ContainsKey(localFilePath))
            {
                // Runs through the wait prompt. The finally block hides the prompt even when the
                // MD5 lookup or download throws, and in that case the path is not recorded, so the
                // next open checks again.
                Action act = () =>
                {
                    try
                    {
                        if (System.IO.File.Exists(localFilePath))
                        {
                            string md5 = Algorism.MD5FileStr(localFilePath);
                            string serverMd5 = UserFileService.GetFileMD5(fileName, false, UserRootName);

                            if (md5 != serverMd5)
                                UserFileService.DownloadFile(localFilePath, fileName, false, UserRootName, 0, null);
                        }
                        else
                        {
                            UserFileService.DownloadFile(localFilePath, fileName, false, UserRootName, 0, null);
                        }

                        LocalFiles[localFilePath] = true;
                        // The window is shown through Dispatcher.BeginInvoke so it is created on
                        // the control's UI thread.
                        Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => HelpShowWindow.ShowWindow(header, localFilePath)));
                    }
                    finally
                    {
                        App.MainIntf.ShowWaitPrompt(false, "", null);
                    }
                };
                App.MainIntf.ShowWaitPrompt(true, "加载帮助...", act);
                return;
            }

            // Files already checked this session are shown at once.
            HelpShowWindow.ShowWindow(header, localFilePath);
        }

        /// <summary>
        /// The trailing separator stops a sibling folder such as "HelpsOld" from passing the prefix
        /// test against "Helps". GetFullPath resolves ".." segments before the comparison.
        /// </summary>
        private static bool IsInHelpDir(string path)
        {
            string baseDir = System.IO.Path.GetFullPath(LocalHelpDir)
                .TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar)
                + System.IO.Path.DirectorySeparatorChar;
            string fullPath = System.IO.Path.GetFullPath(path);
            return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }
        #endregion

        #region HelpTreeRightMenu
        private void HelpTreeRightMenu_Opened(object sender, RoutedEventArgs e)
        {
            ContextMenu cm = sender as ContextMenu;
            bool selValid = tvHelpTree.SelectedItem != null;

            // Item 0 opens the selection and is enabled only when something is selected; item 1
            // refreshes and is always enabled.
            var item = cm.Items[0] as MenuItem;
            item.IsEnabled = selValid;

            item = cm.Items[1] as MenuItem;
            item.IsEnabled = true;
        }

        private void HelpTreeRightMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The command comes from the menu item's CommandParameter; "open" reuses the
            // double-click path on the selected node.
            string cmd = (sender as MenuItem).CommandParameter.ToString();
            if (cmd == "open")
            {
                tvHelpTree_ItemDoubleClick(tvHelpTree.SelectedItem, null);
            }
            else if (cmd == "refresh")
            {
                LoadHelpTree();
            }
        }
        #endregion
    }
}
