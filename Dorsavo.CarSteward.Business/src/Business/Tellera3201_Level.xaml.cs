/*
 * Shows the logged-in enterprise's level rows in a grid and lets the user add, delete and save
 * them. PageLoaded calls the base loader, then queries _levelTable, binds it, sets its key and
 * name, and adds it to DataTables. Deleting removes the stored record through AssociateDelete and
 * then the local row. Saving commits the grid edit, calls DataSaves and accepts the changes. A
 * delete or save sets _isModified, so closing the window returns a true DialogResult.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Dorsavo.Common;
using Dorsavo.AppService;
using Dorsavo.DataSource;
using Dorsavo.Windows;

namespace Dorsavo.CarSteward.Business
{
    /// <summary>
    /// 级别
    /// </summary>
    public partial class Tellera3201_Level : WindowBase
    {
        /// <summary>
        /// Starts false, and only delete and save set it.
        /// </summary>
        private bool _isModified;
        private Dorsavo.DataEntity.TelleraDataTable _levelTable;

        public Tellera3201_Level()
        {
            InitializeComponent();
        }

        #region 页面事件
        protected override void PageLoaded(RoutedEventArgs e)
        {
            base.PageLoaded(e);
            _levelTable = Dorsavo.CarSteward.Services.ECS_AppService.Tellera3201_Level_QueryTable(Dorsavo.Common.LoginUserInfo.Current.EntCode);
            this.dgLevel.ItemsSource = _levelTable.DefaultView;
            _levelTable.SetPrimaryKey("LEVEL_ID");
            _levelTable.TableName = "ECS_CAR_LEVEL";
            this.DataTables.Add(_levelTable);
        }
        protected override void OnClosing(CancelEventArgs e)
        {
            // Signals the opener that stored data changed, whether or not the user saved again
            // afterwards.
            if (_isModified)
                this.DialogResult = true;
            base.OnClosing(e);
        }

        #endregion

        /// <summary>
        /// 新增一行
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The view row stays in edit mode, so it is committed only when the grid or
                // btnSave_Click ends the edit.
                var dgRow = _levelTable.DefaultView.AddNew();
                List<object> list = Dorsavo.AppService.GlobalService.GetSequenceMaxId(3000);
                // The key comes from index 1 of the returned list, and an index error shows up as
                // a warning.
                dgRow["LEVEL_ID"] = list[1];
                dgRow["ENT_CODE"] = Dorsavo.Common.LoginUserInfo.Current.EntCode;
            }
            catch (Exception ex)
            {
                this.ShowWarning(ex.Message, "", MessageBoxButton.OK);
            }
        }
        /// <summary>
        /// 删除选定数据行
        /// </summary>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            var dgRowView = this.dgLevel.SelectedItem as System.Data.DataRowView;
            if (dgRowView == null)
            {
                this.ShowWarning("请先选择级别再删除！", "", MessageBoxButton.OK);
                return;
            }
            if (this.ShowWarning("确定删除当前级别吗？", "", MessageBoxButton.YesNo) == MessageBoxResult.No)
                return;
            // Read before the async work, so a later change of selection cannot change which key
            // is deleted.
            string levelid = Dorsavo.DataSource.DbValueConvert.ToString(dgRowView["LEVEL_ID"], "");
            ShowWaitPromptAsync("删除中...",ee =>
            {
                Dorsavo.Business.DataDictHelper.AssociateDelete("ECS_CAR_LEVEL", "LEVEL_ID", levelid, "");
                _isModified = true;
            }, ee =>
            {
                // Accepting first and then calling Remove takes the row out without leaving a
                // pending change for a later save.
                dgRowView.Row.AcceptChanges();
                this._levelTable.Rows.Remove(dgRowView.Row);
            }, null);
        }
        /// <summary>
        /// 保存数据来
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            var dgRowView = this.dgLevel.SelectedItem as System.Data.DataRowView;
            if (dgRowView != null)
            {
                // Without EndEdit, an edit still open in the selected row would not be in the
                // table when DataSaves reads it.
                dgRowView.EndEdit();
            }
            ShowWaitPromptAsync("保存中...",ee =>
            {
                DataSaves(0, "", "", null);
            }, ee =>
            {
                // Clears the row states after a save so unchanged rows are not written again.
                this._levelTable.AcceptChanges();
                _isModified = true;
            }, null);
        }
    }
}
