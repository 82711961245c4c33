/*
 * Lists the enterprise's drivers in a page that switches between a list grid and a tile view, and
 * lets the user add, edit, view, delete, search and export them. Rows come from the app service as
 * a data table whose default view feeds lvList. Add and edit open Tellera3202_Edit on a row view,
 * and the page then reloads or redraws depending on the dialog result. Add, edit and delete first
 * pass HasUseRight, which caches one server check per page. ShowDriverCount recomputes the three
 * counters from whichever table is shown after each load, search or delete, and head pictures are
 * fetched in the background as tiles load.
 */
namespace Dorsavo.CarSteward.Business
{
    using Dorsavo.CarSteward.Services;
    using Dorsavo.CarSteward.Utils;
    using Dorsavo.Common;
    using Dorsavo.Controls;
    using Dorsavo.DataEntity;
    using Dorsavo.DataSource;
    using Dorsavo.HotService;
    using Dorsavo.Utils;
    using Dorsavo.Windows;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Imaging;

    public partial class Tellera3202 : PageBase
    {
        /// <summary>
        /// Last full list loaded by LoadDriverInfo; search results replace the shown view but are
        /// not stored here.
        /// </summary>
        private TelleraDataTable _driverTable;
        /// <summary>
        /// Cached answer of the rights check: null until HasUseRight first asks the server, then
        /// reused for the life of the page.
        /// </summary>
        private bool? _hasUseRight;

        public Tellera3202()
        {
            this.InitializeComponent();
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            DataView itemsSource = this.lvList.ItemsSource as DataView;
            if (itemsSource != null)
            {
                if (this.HasUseRight())
                {
                    // AddNew gives a pending row in the shown view; the defaults below prefill the
                    // dialog, with the licence time taken from the server clock and the birthday
                    // from the local clock.
                    DataRowView newRow = itemsSource.AddNew();
                    newRow["DRIVER_ID"] = 0;
                    newRow["DRIVER_SEX"] = 1;
                    newRow["DRIVER_BIRTHDAY"] = DateTime.Now;
                    newRow["DRIVER_STATE"] = 1;
                    newRow["GOOUT_STATE"] = 1;
                    newRow["LICENSE_TIME"] = DbUtils.GetServerDateTime(1);
                    // The dialog edits the pending row directly; only a true result counts as
                    // saved.
                    bool? nullable = new Tellera3202_Edit(EDIT_TYPE.INSERT, newRow).ShowDialog();
                    if ((nullable.GetValueOrDefault() == true) && nullable.HasValue)
                    {
                        // Reloading replaces the bound view with a fresh table from the server, so
                        // the pending row is dropped and the saved driver is shown as the server
                        // returns it.
                        this.LoadDriverInfo();
                    }
                    else
                    {
                        // On cancel or close, deleting the uncommitted new row removes it from the
                        // view so no blank driver is left behind.
                        newRow.Delete();
                    }
                }
            }
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            DataRowView selectedItem = this.lvList.SelectedItem as DataRowView;
            if (selectedItem != null)
            {
                if (this.HasUseRight())
                {
                    // A GOOUT_STATE above 1 blocks deletion; the same test guards editing.
                    if (DbValueConvert.ToInt32(selectedItem["GOOUT_STATE"], 0) > 1)
                    {
                        base.ShowWarning("当前司机正在出车中，不能删除！", "", MessageBoxButton.OK);
                    }
                    else if (base.ShowQuestion("确定删除当前司机信息吗？", "", MessageBoxButton.YesNo) != MessageBoxResult.No)
                    {
                        // The table and ID are captured before the background call so the
                        // completion handler can still reach them once the row is deleted.
                        DataTable table = selectedItem.Row.Table;
                        long driverId = DbValueConvert.ToInt64(selectedItem["DRIVER_ID"], 0L);
                        base.ShowWaitPromptAsync("", delegate (DoWorkEventArgs ee) {
                            // Runs off the UI thread; the local row is removed only in the
                            // completion handler.
                            ECS_AppService.DeleteDriver(driverId);
                        }, delegate (RunWorkerCompletedEventArgs ee) {
                            selectedItem.Delete();
                            // AcceptChanges drops the deleted row from the table so the counters
                            // below no longer count it.
                            table.AcceptChanges();
                            this.ShowDriverCount(table);
                        }, null);
                    }
                }
            }
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            string viewName = "司机信息名册";
            // Exports with the list grid's columns even when the tile view is shown, and exports
            // whatever view is bound, so after a search only the matches are written.
            GridView view = (GridView) this.lvList.Resources["ViewList"];
            DataView itemsSource = this.lvList.ItemsSource as DataView;
            ExportUtils.ExportViewToExcel(this, view, itemsSource, viewName, null);
        }

        private void btnFind_Click(object sender, RoutedEventArgs e)
        {
            // The trimmed text is sent to the query, while the not-found message quotes the
            // untrimmed box text.
            string findText = this.edtFind.Text.Trim();
            base.ShowWaitPromptAsync("正在查找...", delegate (DoWorkEventArgs ee) {
                TelleraDataTable table = ECS_AppService.Tellera3202_QueryForFind(LoginUserInfo.Current.EntCode, findText);
                ee.Result = table;
            }, delegate (RunWorkerCompletedEventArgs ee) {
                DataTable result = ee.Result as DataTable;
                // Search results replace the bound view but leave _driverTable unchanged, so a
                // later reload restores the full list.
                this.lvList.ItemsSource = result.DefaultView;
                if (result.Rows.Count == 0)
                {
                    base.ShowWarning(string.Format("没有查找到名称为【{0}】的司机！", this.edtFind.Text), "", MessageBoxButton.OK);
                }
                this.ShowDriverCount(result);
            }, null);
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            DataRowView selectedItem = this.lvList.SelectedItem as DataRowView;
            if (selectedItem != null)
            {
                if (this.HasUseRight())
                {
                    if (DbValueConvert.ToInt32(selectedItem["GOOUT_STATE"], 0) > 1)
                    {
                        base.ShowWarning("当前司机正在出车中，不能修改！", "", MessageBoxButton.OK);
                    }
                    else
                    {
                        bool? nullable = new Tellera3202_Edit(EDIT_TYPE.UPDATE, selectedItem).ShowDialog();
                        if ((nullable.GetValueOrDefault() == true) && nullable.HasValue)
                        {
                            // The dialog wrote into the selected row itself, so a layout pass is
                            // enough to show the new values without a reload.
                            this.lvList.UpdateLayout();
                        }
                    }
                }
            }
        }

        private void btnViewMode_Click(object sender, RoutedEventArgs e)
        {
            // The button Tag holds the name of the view currently shown, which is also the
            // resource key and the image file name.
            string str = DbValueConvert.ToString(this.btnViewMode.Tag, "");
            if (str == "ViewList")
            {
                // Toggle: ViewList becomes ViewTile, and any other value, including an empty Tag,
                // becomes ViewList; for example a Tag of ViewList at load leaves the page in tile
                // mode after PageLoaded's call.
                this.btnViewMode.Tag = str = "ViewTile";
                this.btnViewMode.ToolTip = "卡片模式";
            }
            else
            {
                this.btnViewMode.Tag = str = "ViewList";
                this.btnViewMode.ToolTip = "列表模式";
            }
            this.lvList.View = (ViewBase) this.lvList.Resources[str];
            this.imgViewMode.Source = new BitmapImage(new Uri("/Dorsavo.CarSteward.Business;component/Images/" + str + ".png", UriKind.Relative));
        }

        private void edtFind_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Null sender and args are accepted because btnFind_Click reads neither.
                this.btnFind_Click(null, null);
            }
        }

        private bool HasUseRight()
        {
            // A NoCheckRight entry in the page context skips the check entirely and grants access.
            if (!base.TelleraContext.List.ContainsKey("NoCheckRight"))
            {
                if (!this._hasUseRight.HasValue)
                {
                    // Only the first call reaches the server; later calls reuse the cached value,
                    // and each denied call shows the warning again.
                    this._hasUseRight = new bool?(ECS_UserRightService.HasUseRight(LoginUserInfo.Current.UserId, LoginUserInfo.Current.EntCode, 2));
                }
                if (!this._hasUseRight.Value)
                {
                    base.ShowWarning("您没有司机信息维护权限！", "", MessageBoxButton.OK);
                    return false;
                }
            }
            return true;
        }

        private void Image_Loaded(object sender, RoutedEventArgs e)
        {
            Image ii = sender as Image;
            // A non-null Tag marks an image whose bytes were already loaded, so repeated Loaded
            // events, as when tiles are recreated, do not download again.
            if ((ii != null) && (ii.Tag == null))
            {
                DataRowView dataContext = ii.DataContext as DataRowView;
                string fullPath = DbValueConvert.ToString(dataContext["HEADPIC_FILENAME"], "");
                if (!string.IsNullOrEmpty(fullPath))
                {
                    long fileSize = DbValueConvert.ToInt64(dataContext["HEADPIC_FILESIZE"], 0L);
                    // The download runs on a worker so the tile view stays responsive; the Image
                    // is passed as the argument and echoed back in the result list so the
                    // completion handler, on the UI thread, knows which control to fill.
                    BackgroundWorker worker = new BackgroundWorker();
                    worker.DoWork += delegate (object oo, DoWorkEventArgs ee) {
                        string str = FileFtpService.LoadImageFilePath(fullPath, false, fileSize);
                        ee.Result = new List<object> { ee.Argument, str };
                    };
                    worker.RunWorkerCompleted += delegate (object oo, RunWorkerCompletedEventArgs ee) {
                        ((BackgroundWorker) oo).Dispose();
                        // On a failed download the image keeps its current source and its Tag
                        // stays null, so the next Loaded event tries again.
                        if (ee.Error == null)
                        {
                            List<object> result = ee.Result as List<object>;
                            Image image = result[0] as Image;
                            string str = result[1] as string;
                            // A missing, blank or zero-length local file is skipped, leaving the
                            // image unchanged.
                            if ((!string.IsNullOrWhiteSpace(str) && File.Exists(str)) && (FileUtils.GetFileSize(str) != 0L))
                            {
                                try
                                {
                                    // The whole file is read into memory and decoded from a
                                    // MemoryStream; the bytes also go into Tag as the loaded
                                    // marker before decoding, so a file that fails to decode lands
                                    // in the empty catch and is not retried.
                                    byte[] buffer2 = File.ReadAllBytes(str);
                                    image.Tag = buffer2;
                                    BitmapImage source = new BitmapImage();
                                    source.BeginInit();
                                    source.StreamSource = new MemoryStream(buffer2);
                                    source.EndInit();
                                    image.Source = source;
                                }
                                catch
                                {
                                }
                            }
                        }
                    };
                    worker.RunWorkerAsync(ii);
                }
            }
        }

        /// <summary>
        /// Runs the query on the calling thread, so the UI waits for it; it is used at load and
        /// after a successful add.
        /// </summary>
        private void LoadDriverInfo()
        {
            this._driverTable = ECS_AppService.Tellera3202_QueryTable(LoginUserInfo.Current.EntCode);
            this.lvList.ItemsSource = this._driverTable.DefaultView;
            // With rows, the empty-list panel is hidden and the first driver selected; with none,
            // both are left as they are.
            if (this._driverTable.Rows.Count > 0)
            {
                this.pnlNoCarInfo.Visibility = Visibility.Collapsed;
                this.lvList.SelectedIndex = 0;
            }
            this.ShowDriverCount(this._driverTable);
        }

        private void lvList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DataRowView selectedItem = this.lvList.SelectedItem as DataRowView;
            if (selectedItem != null)
            {
                // Opens the dialog with type 0 on the selected row and ignores its result, so
                // nothing here reloads or redraws.
                new Tellera3202_Edit(0, selectedItem).ShowDialog();
            }
        }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            // The view mode is set before the data so the first binding uses the chosen view.
            this.btnViewMode_Click(null, null);
            this.LoadDriverInfo();
        }

        /// <summary>
        /// Total is every row of the given table; in use counts rows whose GOOUT_STATE is exactly
        /// 3, and the rest show as not in use, so 5 rows with states 1, 3, 3, 2, 1 show 5, 2 and 3.
        /// </summary>
        private void ShowDriverCount(DataTable dataTable)
        {
            this.lblTotalCount.Text = dataTable.Rows.Count.ToString();
            int useCount = 0;
            foreach (DataRow row in dataTable.Rows)
            {
                // A missing state converts to 0, so such a row counts as not in use.
                if (DbValueConvert.ToInt32(row["GOOUT_STATE"], 0) == 3)
                {
                    useCount++;
                }
            }
            this.lblUseCount.Text = useCount.ToString();
            this.lblUnuseCount.Text = (dataTable.Rows.Count - useCount).ToString();
        }
    }
}
