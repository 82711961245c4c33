/*
 * Editor for the phrase template list used by AuditInputer. PageLoaded loads the phrases into a
 * grid, and the selected row is bound to a text box for editing. Add and delete call the server at
 * once and then change the local table, while content edits are only sent by Save. Changes
 * reported by the table set IsDataModified. After a successful save, closing the window sets
 * DialogResult to true so the caller reloads its menu.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.ComponentModel;
using Dorsavo.Controls;
using Dorsavo.Common;
using Dorsavo.DataSource;
using Dorsavo.AppService;
using Dorsavo.Utils;
using Dorsavo.DataEntity;

namespace Dorsavo.Windows
{
    public partial class AuditInputer_Edit : WindowBase
    {
        public AuditInputer_Edit(int busiId, int nodeId)
        {
            InitializeComponent();

            this._busiId = busiId;
            this._nodeId = nodeId;
        }

        private int _busiId;
        private int _nodeId;

        protected override void PageLoaded(RoutedEventArgs e)
        {
            base.PageLoaded(e);

            var table = AppService.ClientLibraryServices.QueryStatementDictTable(LoginUserInfo.Current.EntCode, this._busiId, this._nodeId, "同意");
            dgList.ItemsSource = table.DefaultView;
            if (table.Rows.Count > 0)
            {
                dgList.SelectedIndex = 0;
            }
            else
            {
                // With no rows no selection change is raised, so the handler is called directly to
                // leave the editor read-only and unbound.
                dgList_SelectionChanged(null, null);
            }

            // Changes to the table after loading are reported here and set IsDataModified.
            table.DataStatusChanged += table_DataStatusChanged;
        }

        private void table_DataStatusChanged(object sender, EventArgs e)
        {
            this.IsDataModified = true;
        }

        private void dgList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DataRowView rowView = dgList.SelectedItem as DataRowView;
            if (rowView == null)
            {
                // With no row selected the editor is locked and unbound, so typing cannot reach
                // any row.
                this.edtStatement.IsReadOnly = true;
                this.edtStatement.DataContext = null;
                return;
            }

            this.edtStatement.IsReadOnly = false;
            this.edtStatement.DataContext = rowView;
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            DataView dv = dgList.ItemsSource as DataView;
            if (dv == null)
            {
                return;
            }

            //插入数据库
            long dictId = ClientLibraryServices.AddStatementDictItem(LoginUserInfo.Current.EntCode, this._busiId, this._nodeId, "");

            //插入本地表格
            DataTable table = dv.Table;
            // The local row takes the id the server just created and an ORDER_NUM one past the
            // current count, so with 3 rows shown it gets 4.
            DataRow newRow = table.NewRow();
            newRow["DICT_ID"] = dictId;
            newRow["ORDER_NUM"] = dv.Count + 1;
            newRow["DICT_CONTENT"] = "";
            table.Rows.Add(newRow);

            // Accepting marks the new row Unchanged, so Save does not send it again unless its
            // content is edited.
            newRow.AcceptChanges();
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            DataRowView rowView = dgList.SelectedItem as DataRowView;
            if (rowView == null)
            {
                return;
            }

            var ret = ShowQuestion("确定删除当前词条模板吗？", "", MessageBoxButton.YesNo);
            if (ret == MessageBoxResult.No)
            {
                return;
            }

            DataView dv = dgList.ItemsSource as DataView;
            DataTable table = dv.Table;
            // Index and id are taken before the async work so the reselection below uses the
            // position of the deleted row.
            int currIndex = dgList.SelectedIndex;
            long dictId = DbValueConvert.ToInt64(rowView["DICT_ID"], 0);
            ShowWaitPromptAsync("", ee =>
            {
                //删除数据
                ClientLibraryServices.DeleteStatementDictItem(dictId);
            }, ee =>
            {
                //删除本地表格，定位
                table.Rows.Remove(rowView.Row);
                // After removal the same index is selected again, or the last row if the deleted
                // row was last: deleting index 2 of three rows selects index 1.
                if (table.Rows.Count == 0)
                {
                    dgList_SelectionChanged(null, null);
                    return;
                }
                if (currIndex < table.Rows.Count)
                {
                    dgList.SelectedIndex = currIndex;
                }
                else
                {
                    dgList.SelectedIndex = table.Rows.Count - 1;
                }
            });
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            DataView dv = dgList.ItemsSource as DataView;
            if (dv == null)
            {
                return;
            }

            // Only the rows whose content was edited are written; they are taken before the wait
            // prompt and accepted locally once the server has them.
            DataTable table = dv.Table;
            DataRow[] rows = table.Rows.Cast<DataRow>().Where(r => r.RowState == DataRowState.Modified).ToArray();
            ShowWaitPromptAsync("", ee =>
            {
                foreach (DataRow row in rows)
                {
                    ClientLibraryServices.EditStatementDictItem(DbValueConvert.ToInt64(row["DICT_ID"], 0),
                        DbValueConvert.ToString(row["DICT_CONTENT"], ""));
                }
            }, ee =>
            {
                foreach (DataRow row in rows)
                {
                    // Accepted rows return to Unchanged, so the next save sends only rows edited
                    // after this one.
                    row.AcceptChanges();
                }
                // Only a save sets this flag; adding or deleting alone leaves it false, so closing
                // then does not return true.
                this._hasSaved = true;
                this.IsDataModified = false;
            });
        }

        private bool _hasSaved;

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            // Setting DialogResult here turns any close after a save, including the window close
            // box, into a true result for the caller.
            if (this._hasSaved)
            {
                this.DialogResult = true;
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
