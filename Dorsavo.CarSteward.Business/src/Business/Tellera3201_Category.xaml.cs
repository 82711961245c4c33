/*
 * Loads the logged-in enterprise's category rows into a data grid and lets the user add, delete
 * and save them. PageLoaded fills _categoryTable and adds it to the window's DataTables, and the
 * handlers then work on that same table through its DefaultView. A delete runs AssociateDelete on
 * the stored row and then drops the local row, while a save runs DataSaves and then AcceptChanges.
 * Both set _isModified, which OnClosing turns into a true DialogResult.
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
    /// 品牌类别
    /// </summary>
    public partial class Tellera3201_Category : WindowBase
    {
        private bool _isModified = false;
        private Dorsavo.DataEntity.TelleraDataTable _categoryTable;
        public Tellera3201_Category()
        {
            InitializeComponent();
        }
        #region 页面事件

        protected override void PageLoaded(RoutedEventArgs e)
        {
            _categoryTable = Dorsavo.CarSteward.Services.ECS_AppService.Tellera3201_Category_QueryTable(Dorsavo.Common.LoginUserInfo.Current.EntCode);
            // Binding to DefaultView lets rows made by AddNew appear in the grid, and makes
            // SelectedItem a DataRowView.
            this.dgCategory.ItemsSource = _categoryTable.DefaultView;
            _categoryTable.TableName = "ECS_CAR_CATEGORY";
            _categoryTable.SetPrimaryKey("CATEGORY_ID");
            this.DataTables.Add(_categoryTable);
        }
        protected override void OnClosing(CancelEventArgs e)
        {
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
                // AddNew gives a row view in edit mode that is not committed to the table until
                // its edit ends.
                var dgRowView = _categoryTable.DefaultView.AddNew();
                List<object> list = Dorsavo.AppService.GlobalService.GetSequenceMaxId(3000);
                // The new key is the list's second element, so a list with fewer than two items
                // throws and ends up in the warning below.
                dgRowView["CATEGORY_ID"] = list[1];
                dgRowView["ENT_CODE"] = Dorsavo.Common.LoginUserInfo.Current.EntCode;
            }
            catch (Exception ex)
            {
                this.ShowWarning(ex.Message, "", MessageBoxButton.OK);
            }
        }
        /// <summary>
        /// 删除选定的数据项
        /// </summary>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            var dgRowView = this.dgCategory.SelectedItem as System.Data.DataRowView;
            if (dgRowView == null)
            {
                this.ShowWarning("请先选择品牌类别再删除！", "", MessageBoxButton.OK);
                return;
            }
            if (this.ShowWarning("确认删除当前选择品牌类别吗？", "", MessageBoxButton.YesNo) == MessageBoxResult.No)
                return;
            // The key is copied out before the async call so the callbacks do not depend on the
            // grid selection.
            string catId = Dorsavo.DataSource.DbValueConvert.ToString(dgRowView["CATEGORY_ID"], "");
            ShowWaitPromptAsync("删除中...",ee =>
                {
                    Dorsavo.Business.DataDictHelper.AssociateDelete("ECS_CAR_CATEGORY", "CATEGORY_ID", catId, "");
                    _isModified = true;
                }, 
                ee =>
                {
                    // Remove deletes and accepts the row at once, so no Deleted row is left for a
                    // later DataSaves.
                    this._categoryTable.Rows.Remove(dgRowView.Row);
                }, null);
        }
        /// <summary>
        /// 保存数据行
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            var dgRowView = this.dgCategory.SelectedItem as System.Data.DataRowView;
            if (dgRowView != null)
            {
                // Ends a pending grid edit so the selected row's values are in the table before
                // DataSaves runs.
                dgRowView.EndEdit();
            }
            ShowWaitPromptAsync("保存中...",ee =>
                {
                    DataSaves(0, "", "", null);
                },
                ee =>
                {
                    // Marks every row unchanged so the next save does not send them again.
                    this._categoryTable.AcceptChanges();
                    _isModified = true;
                }, null);
        }
    }
}
