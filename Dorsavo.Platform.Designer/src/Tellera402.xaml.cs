/*
 * Lists home page templates from SYS_HP_PAGEMASTER in a grid and shows the modules of the selected
 * template in a container in edit mode. Add, Edit and Delete change the grid's DataTable and then
 * save the whole table to the remote database. When Add or Edit sets a row as the default, they
 * clear ISDEFAULT on every other row. Config opens Tellera402_Config for the selected row and
 * reloads the container only when that dialog returns true.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Dorsavo.Controls;
using Dorsavo.Windows;
using Dorsavo.DataEntity;
using Dorsavo.HomeModule;
using Dorsavo.DataSource;
using Dorsavo.Query;
using System.Data;

namespace Dorsavo.Platform.Designer
{
    public sealed partial class Tellera402 : PageBase
    {
        public Tellera402()
        {
            InitializeComponent();
        }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            // The container is set up before the grid is filled, because selecting a row below
            // calls RefreshModule on it.
            mcContainer.IsEditMode = true;
            mcContainer.Init(this);
            var data = Dorsavo.AppService.QueryService.ExecuteSelect(
                OQL.Select(OQL.AllProperty("SYS_HP_PAGEMASTER"))
                .From("SYS_HP_PAGEMASTER")
                .OrderBy(new OrderByItem("PAGE_NUM", QuerySortType.Asc)));
            // The table name and key are set on the same table that every edit handler later
            // passes to SaveToRemoteDb.
            data.TableName = "SYS_HP_PAGEMASTER";
            data.SetPrimaryKey("INTERNAL_ID");
            dgPageList.ItemsSource = data.DefaultView;
            // Selecting the first row raises SelectionChanged, which loads that page's modules. An
            // empty list leaves the container unrefreshed.
            if (data.Rows.Count > 0)
                dgPageList.SelectedIndex = 0;
        }

        private void dgPageList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var rowView = dgPageList.SelectedItem as DataRowView;
            if (rowView == null) return;
            // A PAGE_NUM that does not convert falls back to 0 through ToInt32(0).
            var pageNum = rowView["PAGE_NUM"].ToInt32(0);
            mcContainer.RefreshModule(pageNum);
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            WpfCtrlUtils.ShowInputBoxs(null, "增加首页模板",
                new string[] { "模板编号", "首页名称", "为缺省首页" },
                new object[] { "0", "", false }, new bool[3], (flag, retValues) => {
                    if (flag == false) return;
                    var dataView = dgPageList.ItemsSource as DataView;
                    // AddNew followed by EndEdit commits the row to the view's table before the
                    // other rows are changed and the table is saved.
                    var row = dataView.AddNew();
                    row["INTERNAL_ID"] = Guid.NewGuid().ToString("N");
                    row["PAGE_NUM"] = retValues[0];
                    row["PAGE_NAME"] = retValues[1];
                    row["ISDEFAULT"] = retValues[2];
                    row.EndEdit();
                    // Only a true default clears ISDEFAULT on every other row, so at most one
                    // template stays marked as the default. A false value leaves the other rows as
                    // they are.
                    if (retValues[2].ToBoolean(false)) {
                        foreach (DataRow other in dataView.Table.Rows) {
                            if (other == row.Row) continue;
                            other["ISDEFAULT"] = false;
                        }
                    }
                    dgPageList.SelectedItem = row;
                    // Saving the whole table writes the new row and any ISDEFAULT changes on other
                    // rows together.
                    dataView.Table.SaveToRemoteDb();
                });
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            var rowView = dgPageList.SelectedItem as DataRowView;
            if (rowView == null) return;
            WpfCtrlUtils.ShowInputBoxs(null, "修改首页模板",
                new string[] { "模板编号", "首页名称", "为缺省首页" },
                new object[] { rowView["page_num"], rowView["PAGE_NAME"], rowView["ISDEFAULT"] }, new bool[3], (flag, retValues) => {
                    if (flag == false) return;
                    rowView["PAGE_NUM"] = retValues[0];
                    rowView["PAGE_NAME"] = retValues[1];
                    bool isDefault;
                    // isDefault is assigned and stored in one step. A value that does not convert
                    // is stored as false.
                    rowView["ISDEFAULT"] = isDefault = retValues[2].ToBoolean(false);
                    if (isDefault) {
                        //设定为默认的则其它为false
                        foreach (DataRow row in rowView.Row.Table.Rows) {
                            if (row == rowView.Row) continue;
                            row["ISDEFAULT"] = false;
                        }
                    }
                    rowView.Row.Table.SaveToRemoteDb();
                });
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            var rowView = dgPageList.SelectedItem as DataRowView;
            if (rowView == null) return;
            if (this.ShowWarning("确定要删除当前首页模板吗？", "", MessageBoxButton.YesNo) == MessageBoxResult.No) return;
            rowView.Delete();
            // rowView.Row still refers to the row after Delete, so its Table is used to send the
            // removal.
            rowView.Row.Table.SaveToRemoteDb();
        }

        private void btnConfig_Click(object sender, RoutedEventArgs e)
        {
            var rowView = dgPageList.SelectedItem as DataRowView;
            if (rowView == null) return;
            var form = new Tellera402_Config((string)rowView["INTERNAL_ID"]);
            // Modules are reloaded only when the dialog returns true, using the row's PAGE_NUM, or
            // 0 if it does not convert.
            if (form.ShowDialog() == true) {
                var pageNum = rowView["PAGE_NUM"].ToInt32(0);
                mcContainer.RefreshModule(pageNum);
            }
        }
    }
}
