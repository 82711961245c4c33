/*
 * Page that lists the business entities of the current enterprise in dgList, with search, add,
 * edit, delete, enable, disable and Excel export. The grid is bound to the table's DefaultView,
 * and every handler reads that view back from dgList.ItemsSource, so handlers do nothing until
 * PageLoaded has bound it. Add and edit open Tellera3902_Edit on a DataRow; that dialog saves to
 * the service itself, and the page only adds the row or accepts its changes once the dialog
 * returns true. Delete, enable and disable call the service in a background task and then update
 * the local row in the completion callback.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Dorsavo.CarSteward.Business;
using Dorsavo.CarSteward.Services;
using Dorsavo.CarSteward.Utils;
using Dorsavo.Common;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.Platform.Controls;
using Dorsavo.Windows;

namespace Dorsavo.CarSteward.StandingBook
{
    /// <summary>
    /// 往来单位台帐
    /// </summary>
    public partial class Tellera3902 : PageBase
    {
        public Tellera3902()
        {
            InitializeComponent();
        }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            TelleraDataTable table = ECS_StandingBook_Service.QueryBusinessEntTable(LoginUserInfo.Current.EntCode);

            this.dgList.ItemsSource = table.DefaultView;
            // Called once directly because the ListChanged handler is attached only afterwards;
            // without this call the empty panel would not reflect the initial load.
            DefaultView_ListChanged(null, null);

            // From here on, filtering, adding or removing rows re-evaluates the empty panel.
            table.DefaultView.ListChanged += new ListChangedEventHandler(DefaultView_ListChanged);

            if (table.Rows.Count > 0)
            {
                this.dgList.SelectedIndex = 0;
            }
        }

        private void DefaultView_ListChanged(object sender, ListChangedEventArgs e)
        {
            DataView dv = this.dgList.ItemsSource as DataView;
            if (dv == null)
            {
                return;
            }

            // Uses the filtered count, so a search that matches nothing shows the panel even when
            // the table has rows.
            this.pnlNoInfo.Visibility = dv.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void edtFind_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Marking Enter as handled keeps it from going further, and the search then runs
                // as if the button had been clicked.
                e.Handled = true;
                this.btnFind_Click(sender, e);
            }
        }

        private void btnFind_Click(object sender, RoutedEventArgs e)
        {
            DataView dv = this.dgList.ItemsSource as DataView;
            if (dv == null)
            {
                return;
            }

            string key = this.edtFind.Text.Trim();
            // An empty or whitespace-only search clears the filter and shows all rows again.
            if (key == "")
            {
                dv.RowFilter = "";
                return;
            }

            StringBuilder pattern = new StringBuilder();
            foreach (char c in key)
            {
                // Brackets, * and % are wrapped in brackets so the DataView LIKE treats them as
                // literals, and a quote is doubled to stay inside the string literal. Example:
                // 50%'a becomes 50[%]''a, giving BUSI_NAME LIKE '%50[%]''a%'.
                if (c == '[' || c == ']' || c == '*' || c == '%')
                    pattern.Append('[').Append(c).Append(']');
                else if (c == '\'')
                    pattern.Append("''");
                else
                    pattern.Append(c);
            }

            // Matches names that contain the text anywhere.
            dv.RowFilter = string.Format("BUSI_NAME LIKE '%{0}%'", pattern);
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            DataView dv = this.dgList.ItemsSource as DataView;
            if (dv == null)
            {
                return;
            }

            // NewRow gives a detached row with the table schema; it joins the table only when the
            // dialog is confirmed, so a cancelled add leaves the table unchanged. IS_STOP false
            // and BUSI_TYPE 1 are the starting values.
            DataRow row = dv.Table.NewRow();
            row["IS_STOP"] = false;
            row["BUSI_TYPE"] = 1;

            Tellera3902_Edit dlg = new Tellera3902_Edit(EDIT_TYPE.INSERT, row);
            if (dlg.ShowDialog() == true)
            {
                // By now the dialog has inserted on the server and copied the returned KEY_ID into
                // the row; AcceptChanges marks the row unchanged and it is then selected.
                dv.Table.Rows.Add(row);
                row.AcceptChanges();
                this.dgList.SelectedDataRow = row;
            }
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            DataRowView row = this.dgList.SelectedItem as DataRowView;
            if (row == null)
            {
                return;
            }

            Tellera3902_Edit dlg = new Tellera3902_Edit(EDIT_TYPE.UPDATE, row.Row);
            if (dlg.ShowDialog() == true)
            {
                // The dialog writes the saved values into row.Row; AcceptChanges clears the
                // modified state this leaves.
                row.Row.AcceptChanges();
            }
        }

        private void btnDel_Click(object sender, RoutedEventArgs e)
        {
            DataRowView row = this.dgList.SelectedItem as DataRowView;
            if (row == null)
            {
                return;
            }

            // Answering No cancels; otherwise the delete goes ahead.
            if (this.ShowWarning("确定要删除当前往来单位吗？", "", MessageBoxButton.YesNo) == MessageBoxResult.No)
            {
                return;
            }

            int keyId = DbValueConvert.ToInt32(row["KEY_ID"], 0);
            ShowWaitPromptAsync("",
                (ee) =>
                {
                    ECS_StandingBook_Service.BusinessEntDelete(keyId);
                },
                (ee) =>
                {
                    // The local row is removed only after the service delete returns.
                    row.DataView.Table.Rows.Remove(row.Row);
                });
        }

        private void btnUse_Click(object sender, RoutedEventArgs e)
        {
            DataRowView row = this.dgList.SelectedItem as DataRowView;
            if (row == null)
            {
                return;
            }

            int keyId = DbValueConvert.ToInt32(row["KEY_ID"], 0);
            ShowWaitPromptAsync("",
                (ee) =>
                {
                    // Enable passes false and stop passes true, the same value each callback
                    // writes to IS_STOP before accepting the change.
                    ECS_StandingBook_Service.BusinessEntState(keyId, false);
                },
                (ee) =>
                {
                    row["IS_STOP"] = false;
                    row.Row.AcceptChanges();
                });
        }

        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            DataRowView row = this.dgList.SelectedItem as DataRowView;
            if (row == null)
            {
                return;
            }

            int keyId = DbValueConvert.ToInt32(row["KEY_ID"], 0);
            ShowWaitPromptAsync("",
                (ee) =>
                {
                    ECS_StandingBook_Service.BusinessEntState(keyId, true);
                },
                (ee) =>
                {
                    row["IS_STOP"] = true;
                    row.Row.AcceptChanges();
                });
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            // Export is skipped until the grid has been bound.
            if ((this.dgList.ItemsSource as DataView) == null)
            {
                return;
            }

            List<string> ignoreNameList = null;

            ExportUtils.ExportGridToExcel(this, this.dgList, "往来单位清单", ignoreNameList, null);
        }
    }
}
