/*
 * Lets a user write a bulletin or notice and either save it as a draft or publish it to chosen
 * recipients. It is opened with an existing bulletin row to edit, or with null to start a new one.
 * After a permission check on load, the form is filled, attachments are loaded, and a recipient
 * tree of departments and active users is built. On save, the form is checked, new attachment
 * files are uploaded, and the bulletin is stored through SysMessageService. When a row was passed
 * in, it is then updated so the caller sees the saved values.
 */
using System;
using System.IO;
using System.Data;
using System.Windows;
using System.Windows.Media;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using Dorsavo.Common;
using Dorsavo.Controls;
using Dorsavo.DataSource;
using Dorsavo.DataEntity;
using Dorsavo.Windows;
using Dorsavo.AppService;
using Dorsavo.Query;
using Dorsavo.Utils;
using Dorsavo.HotService;
using Dorsavo.Platform.Designer.HomeModule.Bulletin;

namespace Dorsavo.Platform.Designer.HomeModule
{
    /// <summary>
    /// 公司公告/通知／信息发布页面
    /// </summary>
    public sealed partial class Public_Bulletin_Publish : WindowBase
    {
        #region 字段/属性...

        /// <summary>
        /// Null means a new bulletin; otherwise it is read to fill the form and written back after
        /// a successful save.
        /// </summary>
        private DataRow _bulletinRow;
        //公告附件表
        private TelleraDataTable _attachTable;
        //公司所有用户表
        private DataTable _userTable;

        #endregion

        #region 页面初始化处理...

        //构造函数
        public Public_Bulletin_Publish(System.Data.DataRow bulletinRow)
        {
            InitializeComponent();
            _bulletinRow = bulletinRow;
            System.Windows.Forms.Integration.WindowsFormsHost.EnableWindowsFormsInterop();
        }

        //页面加载
        protected override void PageLoaded(RoutedEventArgs e)
        {
            // The flag is "1" when the current user has authorization and "0" otherwise, so a
            // non-admin passes the check only when authorized. Admins skip the check.
            string authFlags = Dorsavo.Common.LoginUserInfo.Current.HasAuthorize ? "1" : "0";
            if (!Dorsavo.Common.LoginUserInfo.Current.IsAdmin)
            {
                //查看是否含有发布公告权限
                if (authFlags.Length == 0 || authFlags[0] != '1')
                {
                    // Returning here leaves the form empty: no attachments are loaded and no
                    // recipient tree is built.
                    this.ShowRightPrompt("没有发布公告的权限！");
                    return;
                }
            }
            InitIntf();
        }

        //初始化显示
        private void InitIntf()
        {
            // Stays 0 for a new bulletin, so the attachment query below asks for attachments of id
            // 0.
            long bi_id = 0L;
            if (_bulletinRow != null)
            {
                edtTitle.Text = (string)_bulletinRow["BI_TITLE"];
                edtValidDayCount.Text = ((_bulletinRow["VALID_DAYCOUNT"])??"7").ToString();
                // A DBNull or non-bool value falls back to true.
                cbExpireCanView.IsChecked = _bulletinRow["EXPIRE_CANVIEW"] as bool? ?? true;
                cbIsAutoPopup.IsChecked = _bulletinRow["IS_AUTO_POPUP"] as bool? ?? true;
                // A bulletin that is already published (PUB_STATE 1) cannot be saved back as a
                // draft, so that button is hidden.
                if (DbValueConvert.ToInt32(_bulletinRow["PUB_STATE"],0) == 1)
                {
                    btnSaveAsDraft.Visibility = Visibility.Collapsed;
                }
                bi_id = DbValueConvert.ToInt64(_bulletinRow["BI_ID"], 0);
                
                // The HTML content is set on the first tick, 100 ms after loading, rather than at
                // once. The handler stops the timer so the content is loaded and focused only
                // once.
                var timer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(100) };
                timer.Tick += (oo, ee) => {
                    timer.Stop();
                    this.edtContent.ContentHtml = (string)_bulletinRow["BI_CONTENT"];
                    this.edtContent.Focus();
                };
                timer.Start();
            }
            else
            {
                edtValidDayCount.Text = "7";
                cbExpireCanView.IsChecked = true;
                cbIsAutoPopup.IsChecked = true;
            }
            _attachTable = SysMessageService.QueryBulletinAttachs(bi_id);
            ShowAttachToIntf();
            BuildAccepterTree();
        }

        //构建接督办人树
        private void BuildAccepterTree()
        {
            //构建公司部门树
            TelleraDataTable orgTable = GlobalService.GetOrganTable(LoginUserInfo.Current.EntCode, "");
            // The callback runs for each department node: it gives each one a checkbox and renames
            // the root node (TreeId "0").
            DbUtils.ShowOrganTree(tvAccepter, orgTable, 0L, true, delegate(TelleraTreeViewItem node, DataRow row)
            {
                if (node.TreeId == "0") node.Header = "所有部门所有人";
                node.HasCheckBox = true;
            });
            ShowUserTree();
        }
        //将部门人员树中加入人员列表
        private void ShowUserTree()
        {
            //查询公司所有人员信息列表
            var query = QueryNodeExtend.From(OQL.Select("ORGAN_ID", "USER_ID", "USER_NAME"), "SYS_USER")
                .Where(OQL.Property("ENT_CODE") == OQL.Constant(LoginUserInfo.Current.EntCode) & OQL.Property("STATE")==OQL.Constant(0));
            // Only users with STATE 0 in the current company are loaded. Their ORGAN_ID places
            // each user under a department node.
            _userTable = QueryService.ExecuteSelect(query);
            ShowUserTree(tvAccepter.Items); //递归增加人员树节点
            (tvAccepter.Items[0] as TelleraTreeViewItem).IsExpanded = true;
            // Checks every node, so all users start selected, and removes departments that end up
            // with no children.
            SetHasCheckBox(tvAccepter.Items, true);
            // The handler is removed before it is added, so calling this again does not subscribe
            // it twice.
            tvAccepter.ItemCheckChanged -= new Action<TelleraTreeViewItem, EventArgs>(TvAccepter_ItemCheckChanged);
            tvAccepter.ItemCheckChanged += new Action<TelleraTreeViewItem, EventArgs>(TvAccepter_ItemCheckChanged);
        }
        /// <summary>
        /// Tag marks node kind: 0 is a department and 1 is a user. The recursion into children runs
        /// before users are added, so it only visits department nodes.
        /// </summary>
        private void ShowUserTree(ItemCollection items)
        {
            // Backward iteration keeps indexes valid while the collection is changed.
            for (int i = items.Count - 1; i >= 0; i--)
            {
                TelleraTreeViewItem item = items[i] as TelleraTreeViewItem;
                ShowUserTree(item.Items);
                item.Tag = 0;
                // Builds a DataTable filter such as "ORGAN_ID=12" from the department's TreeId.
                var rows = _userTable.Select(string.Format("ORGAN_ID={0}", item.TreeId));
                for (int m = 0; m < rows.Length; m++)
                {
                    TelleraTreeViewItem subItem = new TelleraTreeViewItem();
                    subItem.HasCheckBox = true;
                    subItem.TreeId = rows[m]["USER_ID"].ToString();
                    // The header shows "name(id)", so the filter box can match either a name or an
                    // id.
                    subItem.Header = string.Format("{0}({1})", rows[m]["USER_NAME"] , rows[m]["USER_ID"]);
                    subItem.Tag = 1;
                    subItem.Foreground = new SolidColorBrush(Colors.Blue);
                    item.Items.Add(subItem);
                }
            }
        }
        //接督办人树Item选择状态已改变
        private void TvAccepter_ItemCheckChanged(TelleraTreeViewItem item, EventArgs e)
        {
            //如果选中的是部门，则将自动选中部门中的人员选项。
            if ((int)item.Tag == 0)
            {
                // The handler is detached while the children are changed. Otherwise, every nested
                // department whose check state is set would cascade again.
                tvAccepter.ItemCheckChanged -= new Action<TelleraTreeViewItem, EventArgs>(TvAccepter_ItemCheckChanged);
                // Only department nodes cascade their state. Checking or unchecking a user affects
                // that user alone.
                SetHasCheckBox(item.Items, item.IsChecked);
                tvAccepter.ItemCheckChanged += new Action<TelleraTreeViewItem, EventArgs>(TvAccepter_ItemCheckChanged);
            }
        }
        /// <summary>
        /// Recurses before changing a node. A department whose sub-departments were all removed has
        /// no items by the time it is tested, so it is removed too.
        /// </summary>
        private void SetHasCheckBox(ItemCollection items, bool isChecked)
        {
            for (int i = items.Count - 1; i >= 0; i--)
            {
                TelleraTreeViewItem item = items[i] as TelleraTreeViewItem;
                SetHasCheckBox(item.Items, isChecked);
                item.IsChecked = isChecked;
                // An empty department (Tag 0, no items) is removed. Users (Tag 1) are never
                // removed.
                if ((int)item.Tag == 0 && (item.HasItems == false)) items.Remove(item);
            }
        }
        /// <summary>
        /// The panel is rebuilt from scratch each time the attachment table changes.
        /// </summary>
        private void ShowAttachToIntf()
        {
            pnlAttachs.Children.Clear();
            foreach (DataRow row in _attachTable.Rows)
            {
                // Rows marked for deletion stay in the table, so the save can report them, but
                // they are not shown.
                if (row.RowState == DataRowState.Deleted) continue;
                Public_Bulletin_Attach attachCtrl = new Public_Bulletin_Attach();
                attachCtrl.Margin = new Thickness(10, 2, 0, 2);
                attachCtrl.VerticalAlignment = VerticalAlignment.Center;
                attachCtrl.SetAttachInfo(row, this.Attach_Remove);
                pnlAttachs.Children.Add(attachCtrl);
            }
        }
        //删除附件
        private void Attach_Remove(object sender, MouseButtonEventArgs args)
        {
            // The sender's Tag holds the attachment row it stands for.
            DataRow row = (sender as FrameworkElement).Tag as DataRow;
            // Delete on a newly added row drops it from the table; on an existing row it marks the
            // row Deleted.
            row.Delete();
            ShowAttachToIntf();
        }

        #endregion

        #region 事件处理...

        //添加附件按钮事件
        private void btnAttach_Add_Click(object sender, RoutedEventArgs e)
        {
            // A cancelled dialog yields null or no files, and the method returns without changes.
            string[] files = FileUtils.SelectFilePaths("选择公告通知附件",
                "所有文件(*.*)|*.*|WORD文件(*.doc;*.docx)|*.doc;*.docx|EXCEL文件(*.xls;*.xlsx)|*.xls;*.xlsx|PPT文件(*.ppt;*.pptx)|*.ppt;*.pptx", "");

            if (files == null || files.Length == 0) return;
            foreach (string file in files)
            {
                TelleraDataRow row = (TelleraDataRow)_attachTable.NewRow();
                row["ATTACH_NAME"] = Path.GetFileName(file);
                // The server path is generated now, from the file extension; the upload happens
                // only on save.
                row["ATTACH_PATH"] = FileFtpService.NewFullPath(Path.GetExtension(file), "", 0);
                // LocalTag keeps the local source path. The size check and upload on save read it
                // from there.
                row.LocalTag = file; //记录到本地的文件名
                _attachTable.Rows.Add(row);
            }
            ShowAttachToIntf();
        }

        //草稿／发布处理...
        private void btnPromulgat_Click(object sender, RoutedEventArgs e)
        {
            // Both buttons share this handler: the publish button gives state 1 and any other
            // sender gives state 0 (draft).
            int pub_state = sender == btnPromulgat ? 1 : 0;
            if (edtTitle.Text.Trim() == "")
            {
                this.ShowWarning("请输入公告/通知标题！");
                edtTitle.Focus();
                return;
            }
            int daycount = 0;
            // The day count must parse as an integer of at least 1; for example, "0" or "abc" is
            // rejected.
            if (!int.TryParse(edtValidDayCount.Text, out daycount) || daycount < 1)
            {
                this.ShowWarning("请输入正确的公告/通知信息过期天数(天数必须大于0)！");
                edtValidDayCount.Focus();
                return;
            }
            if (edtContent.ContentHtml.Length == 0)
            {
                this.ShowWarning("请输入公告/通知信息内容！");
                edtContent.Focus();
                return;
            }
            List<TelleraTreeViewItem> selNodes = null;

            // The checked nodes include departments as well as users, so the loop below filters
            // them.
            selNodes = tvAccepter.GetAllChecked();
           
            for (int i = selNodes.Count - 1; i >= 0; i--)
            {
                // Department nodes (Tag 0) are dropped, leaving only user ids as recipients.
                if (selNodes[i].Tag.ToString() != "1")
                {
                    selNodes.RemoveAt(i);
                }
                else if (selNodes[i].ParentItem.Visibility==Visibility.Collapsed)
                {
                    selNodes.RemoveAt(i);
                }
            }
            // Recipients are needed only to publish; a draft may be saved without any.
            if (pub_state == 1 && selNodes.Count == 0)
            {
                this.ShowWarning("请在右边选择公告/通知接收人！");
                return;
            }
            // Allows at most five rows in the attachment table.
            if (_attachTable.Rows.Count > 5)
            {
                this.ShowWarning("附件最多只能上传 5 个！");
                return;
            }
            foreach (TelleraDataRow dr in _attachTable.Rows)
            {
                // Only newly added rows are checked. The limit is 10 × 1024 × 1024 = 10,485,760
                // bytes of the local file.
                if ((dr.RowState & DataRowState.Added) == DataRowState.Added && FileUtils.GetFileSize(DbValueConvert.ToString(dr.LocalTag, "")) > (10 * 1024 * 1024))
                {
                    string attachName = DbValueConvert.ToString(dr["ATTACH_NAME"], "");
                    this.ShowWarning(string.Format("附件【{0}】大小超过 10M，请处理后再上传！", attachName));
                    return;
                }
            }
            //添加上传组织类型和接收人数据信息
            long bi_id = 0L;
            if (_bulletinRow != null) bi_id = DbValueConvert.ToInt64(_bulletinRow["BI_ID"], 0);
            bool expireCanView = cbExpireCanView.IsChecked ?? false;
            bool isAutoPopup = cbIsAutoPopup.IsChecked ?? false;

            List<string> sels = new List<string>();
            for (int i = 0; i < selNodes.Count; i++)
            {
                sels.Add(selNodes[i].TreeId);
            }
            // Recipient ids are joined with commas, for example "1001,1002".
            string recvUserIds = string.Join(",", sels.ToArray());
            //上传附件并保存公告信息...
            this.ShowWaitPrompt("正在保存中...", delegate()
            {
                // New files are uploaded first, so the storage call below refers to attachments
                // already on the server.
                foreach (TelleraDataRow dr in _attachTable.Rows)
                {
                    if ((dr.RowState & DataRowState.Added) == DataRowState.Added)
                    {
                        byte[] contentBytes = File.ReadAllBytes(DbValueConvert.ToString(dr.LocalTag,""));
                        FileFtpService.UploadToServer(DbValueConvert.ToString(dr["ATTACH_PATH"],""), contentBytes, true, "", 0, false);
                    }
                }
                // Returns the bulletin id; for a new bulletin this replaces the 0 used so far.
                bi_id = SysMessageService.PublishBulletin_V2(0, bi_id, LoginUserInfo.Current.UserId, pub_state, 
                    edtTitle.Text, edtContent.ContentHtml, daycount, expireCanView, isAutoPopup, 2, recvUserIds, 
                    _attachTable);
                if (_bulletinRow != null)
                {
                    _bulletinRow["BI_ID"] = bi_id;
                    _bulletinRow["BI_TITLE"] = edtTitle.Text;
                    _bulletinRow["BI_CONTENT"] = edtContent.ContentHtml;
                    // The day count is parsed again from the text box, falling back to 0.
                    _bulletinRow["VALID_DAYCOUNT"] = DbValueConvert.ToInt32(edtValidDayCount.Text,0);
                    _bulletinRow["EXPIRE_CANVIEW"] = cbExpireCanView.IsChecked ?? true;
                    _bulletinRow["IS_AUTO_POPUP"] = cbIsAutoPopup.IsChecked ?? true;
                    _bulletinRow["PUB_STATE"] = pub_state;
                }
                bool isPublish = pub_state != 0;    //已发布?
                // Runs only when the upload and save did not throw. A failure goes to the error
                // handler, leaving the form filled.
                this.ResetDataRow(isPublish);
            }, delegate(Exception ex) { this.ShowError(ex.Message);});
        }
        //保存后重置基本数据
        private void ResetDataRow(bool isPublish)
        {
            // Clears the title and content before DialogResult is set to true.
            edtTitle.Text = string.Empty;
            this.edtContent.ContentHtml = "";
            if (isPublish)
            {
                this.ShowInformation("公告通知发布成功。");
            }
            else
            {
                this.ShowInformation("公告通知保存为草稿成功。");
            }
            DialogResult = true;
        }

        //接督办人树查询关键字改变
        private void edtFilter_KeyUp(object sender, KeyEventArgs e)
        {
            // Pressing Enter in the filter box applies the same filter as the button.
            if (Key.Return == e.Key)
            {
                btnFilter_Click(sender, e);
            }
        }
        //快速查询接督办人
        private void btnFilter_Click(object sender, RoutedEventArgs e)
        {
            if (tvAccepter.Items.Count > 0)
            {
                // Filtering starts below the root node ("所有部门所有人"), so the root itself is never
                // hidden.
                TelleraTreeViewItem node = tvAccepter.Items[0] as TelleraTreeViewItem;
                SetNodeVisiblity(node.Items, edtFilter.Text);
            }
        }
        //设置节点是否显示
        private void SetNodeVisiblity(ItemCollection items, string filterStr)
        {
            // User nodes are shown or hidden by a case-sensitive substring match on "name(id)"; an
            // empty filter shows all of them. Department nodes are never hidden; the method only
            // recurses into them.
            for (int i = items.Count - 1; i >= 0; i--)
            {
                TelleraTreeViewItem item = items[i] as TelleraTreeViewItem;
                if ((int)item.Tag == 1)
                {
                    if (item.Header.ToString().Contains(filterStr))
                    {
                        item.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        item.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    SetNodeVisiblity(item.Items, filterStr);
                }
            }
        }
        #endregion
    }
}
