/*
 * Edits the access settings of a public cloud-disk file or folder: its password, the departments
 * that may access it, and its auto-delete date. On load it fills the inputs from the row and turns
 * the stored department IDs back into names. Submit sends every setting to the server in one call
 * and, only if that succeeds, writes the values back into the row and accepts them. Columns other
 * than ACCESSPSWD are read and written only when the row's table contains them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using Dorsavo.AppService;
using Dorsavo.Business;
using Dorsavo.CarSteward.Services;
using Dorsavo.Common;
using Dorsavo.DataSource;
using Dorsavo.Utils;
using Dorsavo.Windows;

namespace Dorsavo.CarSteward.Business {
    /// <summary>
    /// 对话框界面：公共云盘文件/目录的权限设置（访问口令、可访问部门、自动删除）
    /// </summary>
    public partial class Tellera3502_AccessSet : DialogWindow {
        DataRowView _fileRow;       //要设置的文件/目录
        /// <summary>
        /// Holds the chosen department IDs. It is filled from ORGANIDS on load, replaced by the
        /// department picker, and sent as-is on submit.
        /// </summary>
        string _organIds = "";      //可访问的部门ID，以逗号分隔

        internal Tellera3502_AccessSet(DataRowView fileRow) {
            InitializeComponent();
            _fileRow = fileRow;
        }

        protected override void PageLoaded(RoutedEventArgs e) {
            Title = string.Format("权限设置 - {0}", _fileRow["FILENAME"]);
            //已设置的口令以MD5形式显示，不修改则原样保存
            edtAccessPswd.Password = DbValueConvert.ToString(_fileRow["ACCESSPSWD"], "");

            DataColumnCollection columns = _fileRow.Row.Table.Columns;
            if (columns.Contains("ORGANIDS")) _organIds = DbValueConvert.ToString(_fileRow["ORGANIDS"], "");
            if (_organIds != "") {
                //显示部门名称
                string[] idValues = _organIds.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                DataTable organTable = GlobalService.GetOrganTable(LoginUserInfo.Current.EntCode);
                // Names are collected in the order of the department table, not the order of the
                // stored IDs; IDs that are not in the table are left out.
                edtOrganNames.Text = string.Join(",", organTable.Rows.Cast<DataRow>()
                    .Where(row => idValues.Contains(DbValueConvert.ToString(row["ORGAN_ID"], "")))
                    .Select(row => DbValueConvert.ToString(row["ORGAN_NAME"], "")));
            }
            if (columns.Contains("ISAUTODELETE")) cbAutoDelete.IsChecked = _fileRow["ISAUTODELETE"].ToBoolean(false);
            if (columns.Contains("AUTODELETEDATE") && !_fileRow["AUTODELETEDATE"].IsNullOrDbNull()) dpAutoDelete.SelectedDate = _fileRow["AUTODELETEDATE"].ToDateTime();

            edtAccessPswd.Focus();
        }

        private void btnSelectOrgans_Click(object sender, RoutedEventArgs e) {
            DataTable organTable = GlobalService.GetOrganTable(LoginUserInfo.Current.EntCode);
            List<DataRow> selectedRows;
            string[] idValues = _organIds.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            // The current IDs preselect the picker. A cancelled pick leaves both the IDs and the
            // names unchanged.
            if (DataTreeSelecter.SelectOrgans(this, "选择可访问部门", organTable, idValues, out selectedRows)) {
                _organIds = string.Join(",", selectedRows.Select(row => DbValueConvert.ToString(row["ORGAN_ID"], "")));
                edtOrganNames.Text = string.Join(",", selectedRows.Select(row => DbValueConvert.ToString(row["ORGAN_NAME"], "")));
            }
        }

        protected override void btnSubmitClick() {
            string accessPswd = edtAccessPswd.Password;
            // An empty box is sent as an empty password. A value equal to the stored hash is sent
            // unchanged. Anything else is treated as a new password and hashed.
            if (accessPswd != "" && accessPswd != DbValueConvert.ToString(_fileRow["ACCESSPSWD"], "")) {
                accessPswd = Algorism.MD5Digest(accessPswd);
            }
            bool isAutoDelete = cbAutoDelete.IsChecked == true;
            if (isAutoDelete && dpAutoDelete.SelectedDate == null) {
                base.ShowWarning("请选择自动删除的日期！");
                return;
            }
            // With no date picked, the database minimum date is sent. A picked date is sent even
            // when auto delete is off.
            DateTime autoDeleteDate = dpAutoDelete.SelectedDate ?? DateUtils.DbMinValue;
            long fileId = _fileRow["FILEID"].ToInt64(0);

            try {
                // If the server call fails, the warning is shown and the row keeps its old values.
                ECS_CloudFileService.SetPublicFileOption(fileId, accessPswd, _organIds, isAutoDelete, autoDeleteDate);
            } catch (Exception ex) {
                base.ShowWarning(ex.Message);
                return;
            }

            _fileRow["ACCESSPSWD"] = accessPswd;
            DataColumnCollection columns = _fileRow.Row.Table.Columns;
            if (columns.Contains("ORGANIDS")) _fileRow["ORGANIDS"] = _organIds;
            if (columns.Contains("ISAUTODELETE")) _fileRow["ISAUTODELETE"] = isAutoDelete;
            if (columns.Contains("AUTODELETEDATE")) _fileRow["AUTODELETEDATE"] = autoDeleteDate;
            _fileRow.EndEdit();
            // The row is accepted so that the written values are not seen as unsaved changes by
            // later saves of its table.
            _fileRow.Row.AcceptChanges();
            this.DialogResult = true;
        }

        protected override void btnCnacelClick() {
            this.DialogResult = false;
        }
    }
}
