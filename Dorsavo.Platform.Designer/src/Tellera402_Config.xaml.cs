/*
 * Edits the modules placed on one home page template. PageLoaded fills the module combo box and
 * the grid of the template's current module rows from a single service call. Add and Delete change
 * only the local table. OK checks that every remaining row has a module number above zero, a blank
 * or four-part MARGIN, and no repeated module number. It then saves the table as SYS_HP_PAGEMODULE
 * under a wait prompt, together with a DELETE of all rows for this template, and closes with true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Dorsavo.Controls;
using Dorsavo.Windows;
using Dorsavo.DataEntity;
using Dorsavo.HomeModule;
using Dorsavo.DataSource;
using Dorsavo.Query;
using System.Data;
using Dorsavo.Platform.Services;

namespace Dorsavo.Platform.Designer
{
    public sealed partial class Tellera402_Config : WindowBase
    {
        /// <summary>
        /// Key of the template row chosen in the page list; it is stamped on new rows and used in
        /// the DELETE.
        /// </summary>
        string _internalId;
        DataTable _moduleTable;
        /// <summary>
        /// Rows shown in dgModules; they are edited in place and saved as a whole on OK.
        /// </summary>
        TelleraDataTable _dataTable;

        public Tellera402_Config(string internalId)
        {
            InitializeComponent();
            _internalId = internalId;
        }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            var uiData = PlatformDesingerService.Tellera402_Config_PageLoaded(_internalId);
            //可用模块
            _moduleTable = uiData[0];
            cmbModuleName.ItemsSource = _moduleTable.DefaultView;
            //已用模块
            _dataTable = uiData[1];
            dgModules.ItemsSource = _dataTable.DefaultView;
            if (_dataTable.Rows.Count > 0)
                dgModules.SelectedIndex = 0;
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            //增加
            var row = _dataTable.NewRow();
            // Each new row gets its own MODULE_ID, the key set before saving. It starts with
            // MODULE_NUM 0, which OK rejects until a module is chosen.
            row["MODULE_ID"] = Guid.NewGuid().ToString("N"); ;
            row["INTERNAL_ID"] = _internalId;
            row["MODULE_NUM"] = 0;
            row["ROW"] = 0;
            row["COLUMN"] = 0;
            row["ROWSPAN"] = 0;
            row["COLUMNSPAN"] = 0;
            row["MARGIN"] = "";
            row["ROW_HEIGHT"] = "";
            row["COL_WIDTH"] = "";
            row["MODULE_PARAMS"] = "";
            _dataTable.Rows.Add(row);
            dgModules.SelectedDataRow = row;
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            var view = dgModules.SelectedItem as DataRowView;
            if (view == null) return;
            // Rows left in the Deleted state are skipped by every check in btnOK_Click.
            view.Delete();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            //检测数据
            //检测是否有未选择区块的行
            foreach (DataRow row in _dataTable.Rows) {
                // The values of a deleted row cannot be read through the normal indexer, so the
                // row is skipped before MODULE_NUM is read.
                if ((row.RowState & DataRowState.Deleted) == DataRowState.Deleted) continue;
                var moduleNum = row["MODULE_NUM"].ToInt32(0);
                if (moduleNum <= 0) {
                    this.ShowWarning(string.Format("有区块项没有选择区块，必须选择区块！", moduleNum));
                    return;
                }
                //检测边距
                var margin = DbValueConvert.ToString(row["MARGIN"], "");
                if (!string.IsNullOrWhiteSpace(margin)) {
                    // "5,5,5,5" passes; "5,5" or "5,5,5,5,5" is refused. The parts themselves are
                    // not checked as numbers.
                    if (margin.Split(',').Length != 4) {
                        this.ShowWarning("边距值只能为：空或以逗号分隔的四个值(左,上,右,下)！");
                        return;
                    }
                }
            }
            //检测区块编号是否重复
            for (int i = 0; i < _dataTable.Rows.Count - 1; i++) {
                if ((_dataTable.Rows[i].RowState & DataRowState.Deleted) == DataRowState.Deleted) continue;
                var moduleNum = _dataTable.Rows[i]["MODULE_NUM"].ToInt32(0);
                for (int j = i + 1; j < _dataTable.Rows.Count; j++) {
                    if ((_dataTable.Rows[j].RowState & DataRowState.Deleted) == DataRowState.Deleted) continue;
                    var moduleNum2 = _dataTable.Rows[j]["MODULE_NUM"].ToInt32(0);
                    if (moduleNum == moduleNum2) {
                        this.ShowWarning(string.Format("区块编号 {0} 出现重复，同一模板页中同一区块不能重复出现！", moduleNum));
                        return;
                    }
                }
            }
            //更新为新数据状态
            foreach (DataRow row in _dataTable.Rows) {
                // Unchanged rows are marked Added so they are saved along with new rows after the
                // DELETE below removes this template's rows.
                if ((row.RowState & DataRowState.Deleted) != DataRowState.Deleted
                    && (row.RowState & DataRowState.Unchanged) == DataRowState.Unchanged)
                    row.SetAdded();
            }
            _dataTable.TableName = "SYS_HP_PAGEMODULE";
            _dataTable.SetPrimaryKey("MODULE_ID");
            _dataTable.InsertAsUpdate = true;
            // DataTables is cleared first so that only this table goes to DataSaves.
            DataTables.Clear();
            DataTables.Add(_dataTable);
            ShowWaitPromptAsync("", ee => {
                //先删除
                string sql = string.Format("DELETE FROM SYS_HP_PAGEMODULE WHERE INTERNAL_ID = '{0}'", (_internalId ?? "").Replace("'", "''"));
                DataSaves(1, sql);
            }, ee => {
                // Runs as the completion callback of the wait prompt, after the save work in the
                // first callback.
                DialogResult = true;
            });
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
