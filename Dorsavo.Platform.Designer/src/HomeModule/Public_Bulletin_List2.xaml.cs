/*
 * List control shared by the bulletin home module and the bulletin page that loads one page of
 * bulletins for the current user and keeps them in BulletinTable. DataLoad fetches the rows and
 * total on a background step, then either replaces the table or, on silent reloads, merges new
 * rows into a copy of the current one. The completion step binds the grid, may open unread
 * auto-popup bulletins, and hands the row count and total to the caller. Deleting or viewing a
 * bulletin sets HasBulletinChanged for the owning page to read.
 */
using System;
using System.Data;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using Dorsavo.Common;
using Dorsavo.Controls;
using Dorsavo.DataSource;
using Dorsavo.DataEntity;
using Dorsavo.Query;
using Dorsavo.AppService;
using Dorsavo.Platform.Services;

namespace Dorsavo.Platform.Designer.HomeModule
{
    /// <summary>
    /// “公告模块”和“公告查看页”公用组件
    /// </summary>
    public sealed partial class Public_Bulletin_List2 : UserControl
    {
        /// <summary>
        /// Set after any delete or view; never reset in this control.
        /// </summary>
        internal Boolean HasBulletinChanged = false;
        /// <summary>
        /// Set by DataLoad; the delete handler uses it, so a load must run before a delete is
        /// possible.
        /// </summary>
        private IPageBaseIntf _parentPage = null;
        private DataTable BulletinTable;

        public Public_Bulletin_List2()
        {
            InitializeComponent();
        }

        public void DataLoad(IPageBaseIntf parentPage, int currPageNo, int pageSize, Boolean isShowWait, string whereSql, Action<double, double> callback)
        {
            this._parentPage = parentPage;
            this._parentPage.IsShowWait = isShowWait;
            // The copy is taken before the asynchronous step, so the merge edits a separate table
            // and the grid's current view is not changed off the UI thread.
            DataTable workTable = this.BulletinTable != null ? this.BulletinTable.Copy() : null;
            this._parentPage.ShowWaitPromptAsync("正在加载公告通知...",
                (args) =>
                {
                    // datas[0] is the page's DataTable and datas[1] the total record count
                    // returned with it.
                    List<Object> datas = PlatformDesingerService.Public_Bulletin_List_DataLoad(LoginUserInfo.Current.UserId, whereSql, currPageNo, pageSize);
                    DataTable table = datas[0] as DataTable;
                    // Merging happens only on silent reloads with an earlier table; a first load
                    // or a load with a wait prompt replaces the table outright.
                    if (workTable != null && !isShowWait)
                    {
                        this.BulletinTable = workTable;
                        if (this.BulletinTable.PrimaryKey == null || this.BulletinTable.PrimaryKey.Length == 0)
                        {
                            // BI_ID is set as the key only when the copy has none, so repeated
                            // merges do not set it again.
                            this.BulletinTable.SetPrimaryKey("BI_ID");
                        }
                        // Rows are walked from last to first and new ones inserted at index 0,
                        // which keeps server order: new rows A, B, C are inserted as C, then B,
                        // then A, giving A, B, C at the top.
                        for (int i = table.Rows.Count - 1; i >= 0; i--)
                        {
                            DataRow dataRow = table.Rows[i];
                            Boolean alter = false;
                            foreach (DataRow dataRow2 in this.BulletinTable.Select())
                            {
                                if (Object.Equals(dataRow["BI_ID"], dataRow2["BI_ID"]))
                                {
                                    // An existing row with the same BI_ID is overwritten in place,
                                    // so rows already shown keep their position.
                                    dataRow.CopyTo(dataRow2);
                                    alter = true;
                                    break;
                                }
                            }

                            if (alter == false)
                            {
                                DataRow dataRow2 = this.BulletinTable.NewRow();
                                dataRow.CopyTo(dataRow2);
                                this.BulletinTable.Rows.InsertAt(dataRow2, 0);
                            }
                        }

                        // Trims from the end so the merged table never holds more than pageSize
                        // rows; with 20 rows and 3 new ones, the 3 oldest are dropped.
                        for (int i = this.BulletinTable.Rows.Count - 1; i >= pageSize; i--)
                        {
                            this.BulletinTable.Rows.RemoveAt(i);
                        }
                    }
                    else
                    {
                        this.BulletinTable = table;
                    }

                    // The total is passed through args.Result to the completion step, which
                    // converts it to int, using 0 if that fails.
                    args.Result = datas[1];
                },
                (args) =>
                {
                    this.grdBulletin.ItemsSource = this.BulletinTable.DefaultView;

                    int index = this.grdBulletin.SelectedIndex;
                    // The grid's earlier selected index is reapplied only while it is still within
                    // the new row count.
                    if (index < this.BulletinTable.Rows.Count)
                    {
                        this.grdBulletin.SelectedIndex = index;
                    }

                    // Auto-popup runs only for unfiltered loads, opening each unread bulletin
                    // marked IS_AUTO_POPUP whose CURR_DAYCOUNT is still below VALID_DAYCOUNT, one
                    // dialog after another.
                    if (String.IsNullOrWhiteSpace(whereSql))
                    {
                        //页面首次加载时，检查公告未读数量 & 当弹出次数小于设定次数时弹出公告界面
                        foreach (DataRow dataRow in this.BulletinTable.Select())
                        {
                            if ((Boolean)dataRow["BC_LOOKED"] == false && (Boolean)dataRow["IS_AUTO_POPUP"] == true && (int)dataRow["CURR_DAYCOUNT"] < (int)dataRow["VALID_DAYCOUNT"])
                            {
                                this.ViewBulletin(dataRow);
                            }
                        }
                    }

                    int rowCount = this.BulletinTable.Rows.Count;
                    if (rowCount == 0)
                    {
                        this.lblPrompt.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.lblPrompt.Visibility = Visibility.Collapsed;
                    }

                    if (callback != null)
                    {
                        callback(rowCount, DbValueConvert.ToInt32(args.Result, 0));
                    }
                },
                (ex) =>
                {
                    // Errors appear only when a wait prompt was requested, so failed silent timer
                    // refreshes pass without a message.
                    if (isShowWait)
                    {
                        this._parentPage.ShowWarning(ex.Message);
                    }
                });
        }

        //删除公告
        private void lnkDelete_Click(object sender, RoutedEventArgs e)
        {
            if (WpfCtrlUtils.ShowQuestion(this, "确定删除当前公告通知吗？") == MessageBoxResult.No)
            {
                return;
            }

            // The row comes from the clicked link's DataContext, not from the grid's selection.
            DataRowView viewLink = (sender as FrameworkElement).DataContext as DataRowView;
            
            //将此用户公告数据删除
            var datasource = OQL.Delete("SYS_BULLETINACCEPTER").Where(OQL.Property("BI_ID") == OQL.Constant(DbValueConvert.ToInt64(viewLink["BI_ID"], 0L)) & (OQL.Property("USER_ID") == OQL.Constant(LoginUserInfo.Current.UserId)));
            this._parentPage.ShowWaitPrompt("正在删除诶...",
                () =>
                {
                    QueryService.ExecuteNonQuery(datasource);
                    // The row is marked deleted only after ExecuteNonQuery returns, so a failed
                    // delete leaves it in the list.
                    viewLink.Delete();

                    this.HasBulletinChanged = true;
                });
        }

        //浏览公告
        private void lnkShow_Click(object sender, RoutedEventArgs e)
        {
            DataRowView viewLink = (sender as FrameworkElement).DataContext as DataRowView;
            this.ViewBulletin(viewLink);
        }

        #region 查看公告信息

        public void ViewBulletin()
        {
            if (grdBulletin.SelectedItem == null)
            {
                WpfCtrlUtils.ShowWarning(this, "请选中一条公告信息后查看！");
                return;
            }

            this.ViewBulletin(grdBulletin.SelectedItem as DataRowView);
        }

        /// <summary>
        /// Both overloads behave the same: a true dialog result deletes the row, any other result
        /// marks it read by setting BC_LOOKED, and both set HasBulletinChanged.
        /// </summary>
        private void ViewBulletin(DataRow row)
        {
            Public_Bulletin_View view = new Public_Bulletin_View(DbValueConvert.ToInt64(row["BI_ID"], 0L), true);
            Boolean? result = view.ShowDialog();
            if (result != null && result.Value == true)
            {
                row.Delete();
            }
            else
            {
                row["BC_LOOKED"] = true;
            }

            this.HasBulletinChanged = true;
        }

        private void ViewBulletin(DataRowView row)
        {
            Public_Bulletin_View view = new Public_Bulletin_View(DbValueConvert.ToInt64(row["BI_ID"], 0L), true);
            Boolean? result = view.ShowDialog();
            if (result != null && result.Value == true)
            {
                row.Delete();
            }
            else
            {
                row["BC_LOOKED"] = true;
            }

            this.HasBulletinChanged = true;
        }

        #endregion
    }
}
