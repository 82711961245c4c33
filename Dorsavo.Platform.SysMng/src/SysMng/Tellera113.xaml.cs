/*
 * Shows, for an administrator, a tree of business systems, a grid of the selected system's
 * sequences and a grid of the selected sequence's combination parts, each level fetched from
 * SysMngMiscService when the level above changes. PageLoaded fills the tree, the tree handler
 * fills the sequence grid, and the sequence handler fills the part grid and keeps that part table
 * in _assortTable. The edit button passes the selected sequence and that same table to
 * Tellera113_Edit, then reloads the parts when the dialog reports success.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Dorsavo.Platform.SysMng.Services;
using Dorsavo.Controls;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.Query;
using Dorsavo.Utils;
using Dorsavo.Windows;
using Dorsavo.Common;


namespace Dorsavo.Platform.SysMng
{
    public partial class Tellera113 : PageBase
    {
        /// <summary>
        /// Page listing each business system's sequences and the parts that build their serial
        /// numbers; editing happens in Tellera113_Edit.
        /// </summary>
        public Tellera113()
        {
            InitializeComponent();
            SelfInit();
        }

        //页面初始化，例如创建子控件实例等操作
        private void SelfInit()
        {
            tvSystem.Items.Clear();
        }

        //页面装载完成后执行的代码，例如页面数据的加载
        protected override void PageLoaded(RoutedEventArgs e)
        {
            // Non-administrators get a prompt and the tree stays empty, so no handler is attached
            // and nothing else loads.
            if (!LoginUserInfo.Current.IsAdmin)
            {
                ShowRightPrompt("您不是系统管理员，不能进行此操作！");
                return;
            }

            try
            {
                DataTable dt = SysMngMiscService.Tellera113_PageLoaded(LoginUserInfo.Current.UserId);

                TelleraTreeViewItem first = null;
                foreach (DataRow dr in dt.Rows)
                {
                    //生成系统树节点
                    TelleraTreeViewItem item = new TelleraTreeViewItem(string.Format("{0}({1})", dr["SYS_NAME"], dr["SYS_ID"]));
                    item.TreeId = DbValueConvert.ToString(dr["SYS_ID"], "");
                    item.TelleraTag = dr;
                    tvSystem.Items.Add(item);

                    if (first == null)
                    {
                        first = item;
                    }
                }

                // Removing before adding keeps a single subscription if PageLoaded runs more than
                // once.
                tvSystem.SelectedItemChanged -= tvSystem_SelectedItemChanged;
                tvSystem.SelectedItemChanged += tvSystem_SelectedItemChanged;

                if (first != null)
                {
                    // The handler is attached before the first system is selected, so a change
                    // raised here reaches tvSystem_SelectedItemChanged.
                    tvSystem.SetSelectedItem(first.TreeId);
                }
            }
            catch (Exception ex)
            {
                ShowWarning(ex.Message, "", MessageBoxButton.OK);
            }
        }

        //tvSystem项改变事件
        private TelleraTreeViewItem _lastSysItem;
        private void tvSystem_SelectedItemChanged(object sender, EventArgs e)
        {
            TelleraTreeViewItem sysItem = this.tvSystem.SelectedItem;
            // A TreeId of "0" is skipped, and so is the system already shown. _lastSysItem is set
            // only after a successful load, so a system whose load failed reloads when it is
            // picked again.
            if (sysItem == null || sysItem.TreeId == "0" || sysItem == _lastSysItem)
            {
                return;
            }

            DataRow drSystem = sysItem.TelleraTag as DataRow;

            try
            {
                DataTable dtSequence = SysMngMiscService.Tellera113_tvSystem_SelectedItemChanged(DbValueConvert.ToInt32(drSystem["SYS_ID"], 0));
                dtSequence.TableName = "SYS_SEQUENCE";
                dtSequence.SetPrimaryKey("SEQ_ID");
                this.dgSequence.ItemsSource = dtSequence.DefaultView;

                if (dtSequence.Rows.Count > 0)
                {
                    // Setting the index raises the grid's SelectionChanged when the selection
                    // changes, so the part grid can follow the first sequence.
                    dgSequence.SelectedIndex = 0;
                }

                _lastSysItem = sysItem;
            }
            catch (Exception ex)
            {
                ShowWarning(ex.Message, "", MessageBoxButton.OK);
            }
        }

        private TelleraDataTable _assortTable;
        private object _lastSeqRow;
        private void dgSequence_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DataRowView drSequence = dgSequence.SelectedItem as DataRowView;
            // Reselecting the same row view skips the service call; btnEdit_Click clears
            // _lastSeqRow to force a reload.
            if (drSequence == null || drSequence == _lastSeqRow)
            {
                return;
            }

            this.lblSequenceName.Text = string.Format("编号组合因子：“{0}”", drSequence["SEQ_NAME"]);

            try
            {
                // The returned table is kept in _assortTable because btnEdit_Click hands this same
                // instance to the edit dialog, which adds, deletes and reorders its rows.
                _assortTable = SysMngMiscService.Tellera113_dgSequence_SelectionChanged(DbValueConvert.ToInt32(drSequence["SEQ_ID"], 0));
                _assortTable.TableName = "SYS_SEQASSORT";
                _assortTable.SetPrimaryKey("SEQ_ID", "ASS_ID");
                this.dgSeqAssort.ItemsSource = _assortTable.DefaultView;

                _lastSeqRow = drSequence;
            }
            catch (Exception ex)
            {
                ShowWarning(ex.Message, "", MessageBoxButton.OK);
            }
        }

        private void TextBlock_Loaded(object sender, RoutedEventArgs e)
        {
            TextBlock txt = sender as TextBlock;
            DataRowView drv = txt.DataContext as DataRowView;
            // The direct casts need ASS_TYPE to hold an Int32 and, for types 2 to 5, ASS_CYCLEID
            // to hold a bool. Types 1 and 7 both read ASS_IDLEN, as serial length and as random
            // length. Any type outside 1 to 7, including 0 for a new empty part, shows nothing.
            switch ((int)drv["ASS_TYPE"])
            {
                case 1:
                    txt.Text = string.Format("流水号长度：{0}", drv["ASS_IDLEN"]);
                    break;

                case 2:
                case 3:
                case 4:
                case 5:
                    txt.Text = string.Format("下一周期到时重新编号：{0}", (bool)drv["ASS_CYCLEID"] ? "是" : "否");
                    break;

                case 6:
                    txt.Text = string.Format("固定标记内容：{0}", drv["ASS_FIXVAL"]);
                    break;

                case 7:
                    txt.Text = string.Format("随机内容长度：{0}", drv["ASS_IDLEN"]);
                    break;

                default:
                    txt.Text = string.Empty;
                    break;
            }

        }

        //增加或修改记录
        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            DataRowView drSequence = dgSequence.SelectedItem as DataRowView;
            if (drSequence == null) { return; }
            var manageFlag = DbValueConvert.ToInt32(drSequence["MANAGE_FLAG"], 0);
            // Sequences with MANAGE_FLAG above 1 are read-only here; 0 and 1 open the editor.
            if (manageFlag > 1)
            {
                ShowWarning("当前流水号设置不可修改！", "", MessageBoxButton.OK);
                return;
            }

            if (Tellera113_Edit.ShowForm(DynamicBuilder.ToDynamicEntity<DynamicData>(drSequence), _assortTable))
            {
                // Clearing _lastSeqRow defeats the same-row check. The handler reads neither
                // argument, so nulls can be passed to reload the parts after a save.
                _lastSeqRow = null;
                dgSequence_SelectionChanged(null, null);
            }
        }


    }
}
