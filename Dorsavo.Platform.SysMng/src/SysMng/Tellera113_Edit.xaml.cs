/*
 * Modal editor for one sequence row and its table of combination parts, opened through ShowForm.
 * PageLoaded hands the row and the table to the base DialogWindow collections and binds them to
 * the form. The add, delete and move buttons change rows of the table in place, and that is the
 * same table the calling page displays. Submitting runs CheckAssItems and then base.DataSaves(0),
 * while cancelling rolls back both the row and the table.
 */
using System;
using System.Data;
using System.Linq;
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
using System.Collections.Generic;
using Dorsavo.Collections;
using Dorsavo.Converter;
using Dorsavo.Platform.Converter;


namespace Dorsavo.Platform.SysMng
{
    public partial class Tellera113_Edit : DialogWindow
    {
        //显示窗口的静态方法
        public static bool ShowForm(DynamicData seqRow, TelleraDataTable assortTable)
        {
            Tellera113_Edit dialog = new Tellera113_Edit(seqRow, assortTable);
            bool? result = dialog.ShowDialog();
            // ShowForm returns true only when the dialog ends with DialogResult true. A null
            // result, when the window closes without DialogResult being set, counts as false.
            return (result.HasValue && result == true);
        }

        private DynamicData CurrentRow;
        private TelleraDataTable AssortTable;
        private Tellera113_Edit(DynamicData currentRow, TelleraDataTable assortTable)
        {
            InitializeComponent();
            CurrentRow = currentRow;
            AssortTable = assortTable;
        }

        //页面装载完成后执行的代码，例如页面数据的加载
        protected override void PageLoaded(RoutedEventArgs e)
        {
            // The row and the table are added to the base class collections before the form is
            // bound.
            DataEntities.Add(CurrentRow);
            DataTables.Add(this.AssortTable);

            //装入类型下拉框值
            ManageFlagToDescConverter.FillItems(cmbFlag.Items, DbValueConvert.ToInt32(CurrentRow["MANAGE_FLAG"], 0));

            //装入数据
            grdData.DataContext = CurrentRow;

            //装入明细数据
            this.dgAssort.ItemsSource = this.AssortTable.DefaultView;
        }

        //取得流水号类型列表
        private TelleraObservableCollection<TextValueItem<int>> _assTypeList;
        public TelleraObservableCollection<TextValueItem<int>> AssTypeList
        {
            get
            {
                // The list is built on first read and reused after that. Value 0 is the empty
                // choice that btnAdd_Click gives new parts, and 1 to 7 are the types that
                // TextBlock_Loaded and CheckAssItems interpret.
                return this._assTypeList ?? (this._assTypeList = new TelleraObservableCollection<TextValueItem<int>>
                {
                    new TextValueItem<int>("<无>", 0),
                    new TextValueItem<int>(SequenceConverter.GetAssortName(1), 1),
                    new TextValueItem<int>(SequenceConverter.GetAssortName(2), 2),
                    new TextValueItem<int>(SequenceConverter.GetAssortName(3), 3),
                    new TextValueItem<int>(SequenceConverter.GetAssortName(4), 4),
                    new TextValueItem<int>(SequenceConverter.GetAssortName(5), 5),
                    new TextValueItem<int>(SequenceConverter.GetAssortName(6), 6),
                    new TextValueItem<int>(SequenceConverter.GetAssortName(7), 7)
                });
            }
        }

        //新增一个组合项
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            DataRow newrow = AssortTable.NewRow();
            newrow["SEQ_ID"] = CurrentRow["SEQ_ID"];

            int newID = 1;
            if (this.AssortTable.Rows.Count > 0)
            {
                // The new ASS_ID is one above the largest in the table, so ids 1, 2 and 5 give 6;
                // an empty table gives 1.
                newID += DbValueConvert.ToInt32(MathUtils.Max(this.AssortTable, "ASS_ID"), 0);
            }

            newrow["ASS_ID"] = newID;
            // A new part starts as type 0, which CheckAssItems leaves out of the duplicate check,
            // so several unfinished parts can exist at once.
            newrow["ASS_TYPE"] = 0;
            newrow["ASS_IDLEN"] = 0;
            newrow["ASS_FIXVAL"] = "";
            newrow["ASS_CYCLEID"] = false;
            newrow["ASS_PREVDATE"] = "";
            this.AssortTable.Rows.Add(newrow);
            this.dgAssort.SelectedItem = newrow;
        }

        //删除一个组合项
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // The grid items are counted, not the table rows, which include rows already marked
            // deleted.
            if (dgAssort.Items.Count == 1)
            {
                ShowWarning("不能删除最后一个配置！", "", MessageBoxButton.OK);
                return;
            }
            DataRowView dr = dgAssort.SelectedItem as DataRowView;//选中的记录
            if (dr == null) { return; }
            // Delete marks an existing row as deleted and removes a row added in this dialog, so
            // the grid stops showing it. CheckAssItems skips deleted rows, and cancel's
            // RejectChanges restores existing ones.
            dr.Delete();
        }


        //组合项上下移动事件
        private void MoveAssort(bool IsUp)
        {
            // Nothing happens when no row is selected or when the row would move past either end
            // of the grid.
            if (dgAssort.SelectedIndex == -1) { return; }
            // The last index is taken from the grid items, not the table row count, which includes
            // deleted rows. The view hides those rows, so the two counts can differ.
            if ((IsUp && dgAssort.SelectedIndex == 0) || (!IsUp && dgAssort.SelectedIndex == dgAssort.Items.Count - 1))
            {
                return;
            }

            int index = dgAssort.SelectedIndex;
            DataRowView dr = dgAssort.SelectedItem as DataRowView;
            DataRowView drExchange;
            if (IsUp)
            {
                drExchange = dgAssort.Items[index - 1] as DataRowView;
            }
            else
            {
                drExchange = dgAssort.Items[index + 1] as DataRowView;
            }
            //互相交换数据
            DataRow drClone = dr.Row.Clone();
            // The contents of the two rows are swapped, not the rows themselves. A clone keeps the
            // selected row's values, because the first copy overwrites them before the second copy
            // needs them. Selection then moves to the neighbour, which now holds the moved
            // contents, so repeated clicks keep moving the same part.
            drExchange.Row.CopyTo(dr.Row, "ASS_ID");
            drClone.CopyTo(drExchange.Row, "ASS_ID");

            //更换焦点
            this.dgAssort.SelectedItem = drExchange;
        }

        //上移组合项
        private void btnUp_Click(object sender, RoutedEventArgs e)
        {
            MoveAssort(true);
        }

        //下移组合项
        private void btnDown_Click(object sender, RoutedEventArgs e)
        {
            MoveAssort(false);
        }


        //保存前的界面验证和数据验证
        protected override void btnSubmitClick()
        {
            // When the check fails, the lambda returns without setting DialogResult, so the dialog
            // stays open for correction. An exception reaches the second lambda and is shown as a
            // warning.
            ShowWaitPrompt("", () =>
            {
                if (!CheckAssItems())
                {
                    return;
                }

                base.DataSaves(0);
                // Setting DialogResult to true closes the modal window and makes ShowForm return
                // true.
                this.DialogResult = true;
            }, e =>
            {
                this.ShowWarning(e.Message, "", MessageBoxButton.OK);
            });
        }

        //检查组合项是否合法
        private bool CheckAssItems()
        {
            //第一步：检查有没有重复的关系项
            for (int index = 0; index < AssortTable.Rows.Count - 1; index++)
            {
                // Every live part is compared with each later live part. Deleted rows are skipped
                // because their fields can no longer be read. Type 0 is exempt, so types 1, 6, 0,
                // 0 pass while 1, 6, 1 fail.
                if ((AssortTable.Rows[index].RowState & DataRowState.Deleted) == DataRowState.Deleted)
                {
                    continue;
                }

                string AssortKey = AssortTable.Rows[index]["ASS_TYPE"].ToString();
                if (AssortKey == "0") { continue; }
                for (int count = index + 1; count < AssortTable.Rows.Count; count++)
                {
                    if ((AssortTable.Rows[count].RowState & DataRowState.Deleted) == DataRowState.Deleted)
                    {
                        continue;
                    }

                    string key = AssortTable.Rows[count]["ASS_TYPE"].ToString();
                    if (AssortKey != key)
                    {
                        continue;
                    }

                    ShowWarning("不能有相同的组合项！", "", MessageBoxButton.OK);
                    return false;
                }
            }

            //第二步：检查是否有未录入的项，而且流水号的长度必须大于零
            bool hasSerialItem = false;
            // A type 1 part needs a length above zero, and at least one must exist. Type 6 needs a
            // non-blank fixed value, type 7 needs a length from 1 to 32, and types 0 and 2 to 5
            // pass without checks.
            for (int count = 0; count < AssortTable.Rows.Count; count++)
            {
                if ((AssortTable.Rows[count].RowState & DataRowState.Deleted) == DataRowState.Deleted)
                {
                    continue;
                }

                string key = AssortTable.Rows[count]["ASS_TYPE"].ToString();
                if (key == "1")
                {
                    if (DbValueConvert.ToInt32(AssortTable.Rows[count]["ASS_IDLEN"], 0) <= 0)
                    {
                        this.ShowWarning("流水号长度必须大于零！", "", MessageBoxButton.OK);
                       return false;
                    }
                    hasSerialItem = true;
                    continue;
                }

                if (key == "6")
                {
                    if (string.IsNullOrWhiteSpace(DbValueConvert.ToString(AssortTable.Rows[count]["ASS_FIXVAL"], "")))
                    {
                        this.ShowWarning("固定标记必须要有内容！", "", MessageBoxButton.OK);
                       return false;
                    }
                    continue;
                }

                if (key != "7")
                {
                    continue;
                }

                int idlen = DbValueConvert.ToInt32(AssortTable.Rows[count]["ASS_IDLEN"], 0);
                if (idlen <= 0)
                {
                    this.ShowWarning("随机内容长度必须大于零！", "", MessageBoxButton.OK);
                    return false;
                }
                // For example, a random length of 33 is rejected while 32 is accepted.
                if (idlen > 32)
                {
                    ShowWarning("随机内容长度不能大于 32 位！", "", MessageBoxButton.OK);
                    return false;
                }
            }

            if (!hasSerialItem)
            {
                this.ShowWarning("组合项中必须要有流水号项！", "", MessageBoxButton.OK);
                return false;
            }
            return true;
        }

        protected override void btnCnacelClick()
        {
            if (this.IsDataModified)
            {
                // RejectChanges returns the row and the shared table to their last accepted state,
                // so the calling page's grid does not keep edits from a cancelled dialog.
                CurrentRow.RejectChanges();
                AssortTable.RejectChanges();                
            }

            this.DialogResult = false;
        }
    }
}
