/*
 * Dialog for choosing and maintaining reusable text entries of one dictionary type for the current
 * enterprise. On load, the queried table is bound to the grid, and the selected row becomes the
 * DataContext of the text editor. Add and delete reach the service at once, while text edits stay
 * in the local table until Save writes it back. A caller opens the dialog with ShowDialog and
 * reads ResaonContent when the result is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Data;

using Dorsavo.CarSteward.Services;
using Dorsavo.DataSource;
using Dorsavo.DataEntity;
using Dorsavo.Common;
using Dorsavo.Windows;
using Dorsavo.Utils;

namespace Dorsavo.CarSteward.Flows
{
    public partial class ApplyResaon_Selecter : WindowBase
    {
        #region 成员变量

        /// <summary>
        /// Dictionary type passed to every query and insert; CarUseFlowControl passes 1 for usage
        /// reasons.
        /// </summary>
        private int _dictType;
        /// <summary>
        /// Only the select button sets this, just before DialogResult becomes true.
        /// </summary>
        public string ResaonContent;

        #endregion

        #region 构造函数

        public ApplyResaon_Selecter(int dictType)
        {
            InitializeComponent();

            _dictType = dictType;
        }

        #endregion

        #region 事件处理

        protected override void PageLoaded(RoutedEventArgs e)
        {
            base.PageLoaded(e);

            // Rows are filtered by the logged-in user's enterprise code and this dialog's type.
            TelleraDataTable table = ECS_UseDict_Service.QueryUseDictTable(LoginUserInfo.Current.EntCode, _dictType);
            dgList.ItemsSource = table.DefaultView;
            // When there are no rows, nothing can be selected and no SelectionChanged fires. The
            // handler is therefore called directly, which leaves the editor empty and read-only.
            if (table.Rows.Count > 0)
                dgList.SelectedIndex = 0;
            else
                dgList_SelectionChanged(null, null);

            // The handler is subscribed after binding, so only later status changes of the table
            // mark the dialog as modified.
            table.DataStatusChanged += new EventHandler(table_DataStatusChanged);
        }

        private void table_DataStatusChanged(object sender, EventArgs e)
        {
            IsDataModified = true;
        }

        private void dgList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DataRowView rowView = dgList.SelectedItem as DataRowView;
            if (rowView == null)
            {
                edtStatement.IsReadOnly = true;
                edtStatement.DataContext = null;
                return;
            }

            edtStatement.IsReadOnly = false;
            edtStatement.DataContext = rowView;
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            DataView dataView = dgList.ItemsSource as DataView;
            if (dataView == null)
                return;

            // The entry is created on the server first, and the returned id becomes the DICT_ID of
            // the local row.
            long idOut = ECS_UseDict_Service.AddUseDictItem(LoginUserInfo.Current.EntCode, _dictType, "");
            DataTable table = dataView.Table;
            DataRow newRow = table.NewRow();
            newRow["DICT_ID"] = idOut;
            // The new row goes after the visible rows: with 3 rows shown, it gets 4.
            newRow["ORDER_NUM"] = dataView.Count + 1;
            newRow["DICT_CONTENT"] = "";
            table.Rows.Add(newRow);
            // The row is marked unchanged because the server already holds it, so it is not
            // reported as a newly added row.
            newRow.AcceptChanges();
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            System.Data.DataRowView rowView = dgList.SelectedItem as System.Data.DataRowView;
            if (rowView == null)
                return;

            if (ShowQuestion("确定删除当前词条模板吗？", "", MessageBoxButton.YesNo) == MessageBoxResult.No)
                return;

            DataView dataView = dgList.ItemsSource as DataView;
            DataTable table = dataView.Table;
            // The index is captured before the async delete so the selection can be restored
            // afterwards.
            int currIndex = dgList.SelectedIndex;

            long dictId = DbValueConvert.ToInt64(rowView["DICT_ID"], 0);
            

            ShowWaitPromptAsync("", new Action<System.ComponentModel.DoWorkEventArgs>(delegate
            {
                ECS_UseDict_Service.DeleteUseDictItem(dictId);
            }), new Action<System.ComponentModel.RunWorkerCompletedEventArgs>(ee =>
            {
                // This runs in the completion callback, so the grid row is removed only after the
                // service call has returned.
                table.Rows.Remove(rowView.Row);

                if (table.Rows.Count == 0)
                {
                    dgList_SelectionChanged(null, null);
                    return;
                }

                // Deleting index 0 of 3 rows leaves 2 and reselects index 0, which is the next
                // row. Deleting index 2 leaves 2 rows, fails this test and selects the last row,
                // index 1.
                if (currIndex < table.Rows.Count)
                {
                    dgList.SelectedIndex = currIndex;
                    return;
                }
                else
                {
                    dgList.SelectedIndex = table.Rows.Count - 1;
                    return;
                }
            }));
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            DataView dataView = dgList.ItemsSource as DataView;
            if (dataView == null)
                return;

            DataRowView rowView = dgList.SelectedItem as DataRowView;
            // Commits an in-progress edit of the selected row into the table before the modified
            // flag is checked.
            if (rowView != null)
                rowView.EndEdit();
            if (!IsDataModified)
                return;

            TelleraDataTable table = dataView.Table as TelleraDataTable;
            // Table name, primary key and ignored columns are set right before SaveToRemoteDb
            // runs. ORDER_NUM, which btnAdd_Click fills locally, is listed as ignored.
            table.TableName = "ECS_USE_DICT";
            table.SetPrimaryKey("DICT_ID");
            table.IgnoreColumns = new string[] { "ORDER_NUM" };
            
            ShowWaitPromptAsync("保存模板...", new Action<System.ComponentModel.DoWorkEventArgs>(delegate
            {
                table.SaveToRemoteDb(1);
            }), new Action<System.ComponentModel.RunWorkerCompletedEventArgs>(ee =>
            {
                // In the completion callback the table is accepted and the flag cleared, so a
                // second Save with no new edits returns early.
                table.AcceptChanges();
                IsDataModified = false;
                ShowInformation("模板保存成功。");
            }));
        }

        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            DataRowView rowView = dgList.SelectedItem as DataRowView;
            if (rowView == null)
            {
                ShowWarning("请先选择词条！");
                return;
            }

            ResaonContent = DbValueConvert.ToString(rowView["DICT_CONTENT"], "");
            DialogResult = true;
        }

        #endregion
    }
}
