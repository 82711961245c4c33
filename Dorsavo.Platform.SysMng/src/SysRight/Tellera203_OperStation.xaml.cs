/*
 * Edits the list of terminal stations (IP or device code) assigned to one user. PageLoaded loads
 * that user's SYS_USERSTATION rows, binds them to the grid and registers the table in DataTables;
 * the add and delete buttons change the table in memory, and save validates the remaining rows and
 * then writes the table through DataSaves asynchronously.
 */
using System;
using System.Data;
using System.Windows;
using Dorsavo.Controls;
using Dorsavo.DataEntity;
using Dorsavo.Query;
using Dorsavo.Utils;
using Dorsavo.DataSource;
using Dorsavo.AppService;
using Dorsavo.Windows;

namespace Dorsavo.Platform.SysRight
{
    public partial class Tellera203_OperStation : WindowBase
    {
        string UserId;
        TelleraDataTable _operStationTable;

        public Tellera203_OperStation(string userId)
        {
            this.InitializeComponent();
            this.UserId = userId;
        }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            var sql = OQL.Select(OQL.AllProperty("SYS_USERSTATION")).From("SYS_USERSTATION")
                .Where(OQL.Property("USER_ID") == OQL.Constant(UserId));
            _operStationTable = QueryService.ExecuteSelect(sql);
            _operStationTable.TableName = "SYS_USERSTATION";
            _operStationTable.SetPrimaryKey(new string[] { "INTERNAL_ID" });

            dgStations.ItemsSource = _operStationTable.DefaultView;
            if (_operStationTable.Rows.Count > 0)
            {
                dgStations.SelectedIndex = 0;
            }

            DataTables.Add(_operStationTable);
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // The table exists only after PageLoaded, so a click before that does nothing.
            if (_operStationTable == null)
            {
                return;
            }
            // 增加新行
            DataRow newrow = _operStationTable.NewRow();
            newrow["INTERNAL_ID"] = DbUtils.GetNextDetailKey(this.UserId, _operStationTable, "INTERNAL_ID");
            newrow["USER_ID"] = this.UserId;
            newrow["IS_LIMITDATE"] = false;
            // A new row starts with no date limit and today's time as end date, so the date cell
            // is not empty if the limit is later switched on.
            newrow["VALID_ENDDATE"] = DateTime.Now;
            _operStationTable.Rows.Add(newrow);

            dgStations.SelectedDataRow = newrow;
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            DataRowView rowView = dgStations.SelectedItem as DataRowView;
            if (rowView == null)
            {
                return;
            }

            // A row added in this session is removed outright, while a loaded row is only marked
            // Deleted so saving can remove it from the database.
            rowView.Row.Delete();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (_operStationTable == null)
            {
                return;
            }

            // 结束编辑当前行
            DataRowView rowView = dgStations.SelectedItem as DataRowView;
            if (rowView != null)
            {
                // Commits any edit still pending in the grid so the check below sees the typed
                // value.
                rowView.EndEdit();
            }

            // 检查是否有必填项"终端设备IP"没有输入
            foreach (DataRow row in _operStationTable.Rows)
            {
                // The row state is tested first because reading a field of a Deleted row throws;
                // only rows that remain must have a non-blank STATION_IP.
                if ((row.RowState & DataRowState.Deleted) != DataRowState.Deleted
                    && string.IsNullOrWhiteSpace(DbValueConvert.ToString(row["STATION_IP"], "")))
                {
                    base.ShowWarning("请输入终端设备IP/设备码！");
                    return;
                }
            }

            base.ShowWaitPromptAsync("", (ee) =>
            {
                // 保存到数据库
                DataSaves(0, "", "", null);
            }, (ee) =>
            {
                // The dialog closes with true only after the save callback runs.
                DialogResult = true;
            });
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

    }
}
