/*
 * Loads the current enterprise's car list and its lookup dictionaries, then shows the cars in a
 * list that switches between a grid and a tile layout. Users with the car-edit right can add,
 * edit, delete, reorder, bind devices, import and print QR stickers; export and download of the
 * import template need no right. PageLoaded fills the shared tables in order: dictionaries first,
 * then cars. Later handlers rely on those tables already being there. Edits go through dialogs or
 * service calls, and the page then either reloads from the service or patches the bound rows in
 * place.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Dorsavo.CarSteward.Business.Services;
using Dorsavo.CarSteward.Services;
using Dorsavo.CarSteward.Utils;
using Dorsavo.Common;
using Dorsavo.Controls;
using Dorsavo.Converter;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.HotService;
using Dorsavo.Utils;
using Dorsavo.Windows;

namespace Dorsavo.CarSteward.Business
{
    public partial class Tellera3201 : PageBase
    {
        /// <summary>
        /// The converters come from LayoutRoot resources. They only start mapping ids to names once
        /// LoadDictTables gives them a table and field names.
        /// </summary>
        IdToNameConverter _categoryIdToNameConverter;
        IdToNameConverter _levelIdToNameConverter;

        /// <summary>
        /// The dictionary and car tables are filled by LoadDictTables and LoadCarInfoTable and
        /// reused by dialogs, import lookups and row reordering.
        /// </summary>
        internal TelleraDataTable _categoryTable;
        internal TelleraDataTable _levelTable;
        internal TelleraDataTable _carTable;
        internal TelleraDataTable _carState;
        internal TelleraDataTable _useState;

        /// <summary>
        /// Caches the result of the car-edit right check so the service is asked at most once per
        /// page instance; null means not checked yet.
        /// </summary>
        private bool? _hasUseRight = null;

        public Tellera3201()
        {
            InitializeComponent();

            // Runs after InitializeComponent because the LayoutRoot resources it reads exist only
            // once the markup is loaded.
            SelfInit();
        }

        #region 自身初始化

        private void SelfInit()
        {
            _categoryIdToNameConverter = LayoutRoot.Resources["CategoryIdToNameConverter"] as IdToNameConverter;
            _levelIdToNameConverter = LayoutRoot.Resources["LevelIdToNameConverter"] as IdToNameConverter;
        }
        #endregion

        #region 页面加载
        protected override void PageLoaded(RoutedEventArgs e)
        {
            // Passing nulls toggles from whatever Tag the markup set. Any Tag other than
            // "ViewList" ends up as "ViewList", so the page normally opens in list mode.
            btnViewMode_Click(null, null);

            LoadDictTables();
            LoadCarInfoTable();
        }

        public void LoadDictTables()
        {
            // The dataset's table order is fixed: index 0 is categories, 1 is levels, 2 is car
            // states and 3 is use states.
            TelleraDataSet dds = ECS_AppService.QueryCarDictTables(LoginUserInfo.Current.EntCode);
            _categoryTable = dds[0];
            _categoryTable.TableName = "ECS_CAR_CATEGORY";
            _categoryTable.SetPrimaryKey("CATEGORY_ID");
            _categoryIdToNameConverter.DataTable = _categoryTable;
            _categoryIdToNameConverter.IdField = "CATEGORY_ID";
            _categoryIdToNameConverter.NameField = "CATEGORY_NAME";

            _levelTable = dds[1];
            _levelTable.TableName = "ECS_CAR_LEVEL";
            _levelTable.SetPrimaryKey("LEVEL_ID");
            _levelIdToNameConverter.DataTable = _levelTable;
            _levelIdToNameConverter.IdField = "LEVEL_ID";
            _levelIdToNameConverter.NameField = "LEVEL_NAME";

            // The car-state and use-state tables share one TableName and are kept apart only by
            // which field holds them.
            _carState = dds[2];
            _carState.TableName = "SYS_DICTITEMS";
            _carState.SetPrimaryKey("DICT_ID");

            _useState = dds[3];
            _useState.TableName = "SYS_DICTITEMS";
            _useState.SetPrimaryKey("DICT_ID");
        }

        private void LoadCarInfoTable()
        {
            // Replacing _carTable rebinds the list to a fresh view, so any earlier selection and
            // any find filter are dropped.
            _carTable = ECS_AppService.Tellera3201_QueryCarTable(LoginUserInfo.Current.EntCode);
            _carTable.TableName = "ECS_CAR_INFO";
            _carTable.SetPrimaryKey("CAR_NUM");
            // These columns are marked as ignored on the table; btnFind_Click sets the same three
            // on its result table.
            _carTable.IgnoreColumns = new string[] { "FILENAME", "FILE_MD5", "DRIVER_INFO" };
            lvList.ItemsSource = _carTable.DefaultView;

            // On an empty result the no-car panel keeps its markup visibility and nothing is
            // selected.
            if (_carTable.Rows.Count > 0)
            {
                pnlNoCarInfo.Visibility = Visibility.Collapsed;
                lvList.SelectedIndex = 0;
            }

            ShowCarCount(_carTable);
        }

        /// <summary>
        /// Counts use state from raw rows. For example, 5 rows with 2 whose USE_STATE is 3 show
        /// total 5, use 2 and unuse 3.
        /// </summary>
        private void ShowCarCount(DataTable carTable)
        {
            lblCarTotalCount.Text = carTable.Rows.Count.ToString();
            int useCount = 0;
            foreach (DataRow row in carTable.Rows)
            {
                // DbValueConvert turns the cell into an int before the comparison, so a row counts
                // only when its USE_STATE converts to 3.
                if (DbValueConvert.ToInt32(row["USE_STATE"]) == 3) useCount++;
            }
            lblCarUseCount.Text = useCount.ToString();
            lblCarUnuseCount.Text = (carTable.Rows.Count - useCount).ToString();
        }
        #endregion

        #region 查看模式
        /// <summary>
        /// The button's Tag holds the current view key. Each click flips it between "ViewList" and
        /// "ViewTile", and the same key selects both the ListView resource and the icon file name.
        /// </summary>
        private void btnViewMode_Click(object sender, RoutedEventArgs e)
        {
            string ViewMode = DbValueConvert.ToString(btnViewMode.Tag);
            if (ViewMode == "ViewList")
            {
                btnViewMode.Tag = ViewMode = "ViewTile";
                btnViewMode.ToolTip = "卡片模式";
            }
            else
            {
                btnViewMode.Tag = ViewMode = "ViewList";
                btnViewMode.ToolTip = "列表模式";
            }
            // The key must match a resource name on lvList; if it does not, the cast yields null
            // and View is set to null.
            lvList.View = lvList.Resources[ViewMode] as ViewBase;
            imgViewMode.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Dorsavo.CarSteward.Business;component/Images/" + ViewMode + ".png", UriKind.Relative));
        }
        #endregion

        #region 双击车辆行
        private void lvList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click opens the edit dialog with edit type 0 and ignores its result, so
            // nothing is reloaded afterwards.
            if (!(lvList.SelectedItem is DataRowView Record)) return;
            Tellera3201_Edit editWin = new Tellera3201_Edit(this, 0, Record, _categoryTable, _levelTable);
            editWin.ShowDialog();
        }
        #endregion

        #region 添加车辆

        /// <summary>
        /// Returns true with no check when TelleraContext.List has a "NoCheckRight" key. Otherwise
        /// it asks the right service once, caches the answer, and warns on every call that finds no
        /// right.
        /// </summary>
        private bool HasUseRight()
        {
            if (!TelleraContext.List.ContainsKey("NoCheckRight"))
            {
                if (_hasUseRight == null)
                {
                    _hasUseRight = ECS_UserRightService.HasUseRight(LoginUserInfo.Current.UserId, LoginUserInfo.Current.EntCode, ECS_RIGHT_TYPE.CAR_EDIT_RIGHT);
                }
                if (!_hasUseRight.Value)
                {
                    this.ShowWarning("您没有车辆信息维护权限！");
                    return false;
                }
            }
            return true;
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // The new row is added through the bound view, so it goes into whichever table is
            // shown at the time, including a find result.
            if (!(lvList.ItemsSource is DataView view)) return;
            try
            {
                if (!HasUseRight()) return;
                // AddNew creates a pending row, and the defaults below pre-fill the dialog: seats
                // 5, buy date now, normal car state, not in use.
                DataRowView Record = view.AddNew();
                Record["CAR_NUM"] = "";
                Record["CAR_ORDERNUM"] = "";
                Record["SEAT_COUNT"] = 5;
                Record["BUY_DATE"] = DateTime.Now;
                Record["CAR_STATE"] = ECS_CAR_STATE.USE_NORMALL;
                Record["USE_STATE"] = ECS_USE_STATE.NOT_IN_USE;
                Record["MEMO"] = "";

                Tellera3201_Edit editWin = new Tellera3201_Edit(this, EDIT_TYPE.INSERT, Record, _categoryTable, _levelTable);
                // On a true dialog result both dictionaries and the car list are reloaded from the
                // service. Any other result deletes the pending row so it does not stay in the
                // view.
                if (true == editWin.ShowDialog())
                {
                    LoadDictTables();
                    LoadCarInfoTable();
                }
                else Record.Delete();
            }
            catch (Exception ex) { this.ShowWarning(ex.Message); }
        }
        #endregion

        #region 修改车辆

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            if (!(lvList.SelectedItem is DataRowView record)) return;
            if (!HasUseRight()) return;

            // Only cars whose USE_STATE is at most NOT_IN_USE can be edited; a higher value blocks
            // the dialog.
            if (DbValueConvert.ToInt32(record["USE_STATE"]) > ECS_USE_STATE.NOT_IN_USE)
            {
                this.ShowWarning("当前车辆正在出车中，不能修改！");
                return;
            }
            Tellera3201_Edit editWin = new Tellera3201_Edit(this, EDIT_TYPE.UPDATE, record, _categoryTable, _levelTable);
            if (true == editWin.ShowDialog())
            {
                // The row is not reloaded; the dialog's changes show through the bound
                // DataRowView. Dictionaries are reloaded and passed to the converters again.
                lvList.UpdateLayout();
                LoadDictTables();
            }
        }
        #endregion

        #region 删除车辆

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (!(lvList.SelectedItem is DataRowView rowView)) return;

            if (!HasUseRight()) return;

            // The same in-use rule as editing applies, and it is checked before the confirmation
            // question.
            if (DbValueConvert.ToInt32(rowView["USE_STATE"]) > ECS_USE_STATE.NOT_IN_USE)
            {
                this.ShowWarning("当前车辆正在出车中，不能删除！");
                return;
            }
            if (this.ShowQuestion("确定删除当前车辆信息吗？") == MessageBoxResult.No) return;

            // Table and car number are taken on the UI thread before the background step, which
            // only needs the captured string.
            DataTable table = rowView.Row.Table;
            string carNum = DbValueConvert.ToString(rowView["CAR_NUM"]);
            this.ShowWaitPromptAsync("正在删除...", args =>
            {
                ECS_AppService.DeleteCarInfo(carNum);
            }, args =>
            {
                rowView.Delete();
                // AcceptChanges turns the deleted row into a detached one. Without it the row
                // would stay in Rows as Deleted and ShowCarCount would still count it.
                table.AcceptChanges();
                ShowCarCount(table);
            });
        }
        #endregion

        #region 查找车辆

        private void edtFind_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return) btnFind_Click(null, null);
        }

        private void btnFind_Click(object sender, RoutedEventArgs e)
        {
            // The text is read and trimmed before the async step because the worker must not touch
            // the text box.
            string findText = edtFind.Text.Trim();
            this.ShowWaitPromptAsync("正在查找...", args =>
            {
                TelleraDataTable table = ECS_AppService.Tellera3201_QeuryCarForFind(LoginUserInfo.Current.EntCode, findText);
                table.TableName = "ECS_CAR_INFO";
                table.SetPrimaryKey("CAR_NUM");
                table.IgnoreColumns = new string[] { "FILENAME", "FILE_MD5", "DRIVER_INFO" };
                args.Result = table;
            }, args =>
            {
                // The result table replaces ItemsSource but not _carTable, so reordering and a
                // later full reload still use the unfiltered table.
                DataTable table = args.Result as DataTable;
                lvList.ItemsSource = table.DefaultView;
                // The warning echoes the untrimmed box text, while the search used the trimmed
                // copy.
                if (table.Rows.Count == 0) this.ShowWarning(string.Format("没有查找到车牌号为【{0}】的车辆！", edtFind.Text));
                ShowCarCount(table);
            });
        }
        #endregion

        #region 加载车辆照片
        /// <summary>
        /// Fires for each image in a list item. A non-null Tag marks an image already loaded,
        /// because a successful load stores the file bytes in Tag.
        /// </summary>
        private void Image_Loaded(object sender, RoutedEventArgs e)
        {
            Image imgWidget = sender as Image;
            if (imgWidget.Tag != null) return;

            DataRowView rowView = imgWidget.DataContext as DataRowView;
            string fullPath = DbValueConvert.ToString(rowView["FILENAME"]);
            if (string.IsNullOrEmpty(fullPath)) return;

            string fileMD5 = DbValueConvert.ToString(rowView["FILE_MD5"]);
            try
            {
                // The download runs on a background worker so the UI thread is not blocked. The
                // image control travels as the worker argument and comes back in the result list.
                BackgroundWorker LoadWorker = new BackgroundWorker();
                LoadWorker.DoWork += (oo, ee) =>
                {
                    try
                    {
                        string tempFilePath = FileFtpService.LoadImageFilePath(fullPath, false, fileMD5);
                        // If the download throws, the empty catch leaves Result null, and the
                        // completion handler stops at its null check.
                        ee.Result = new List<object> { ee.Argument, tempFilePath };
                    }
                    catch { }
                };
                LoadWorker.RunWorkerCompleted += (oo, ee) =>
                {
                    (oo as BackgroundWorker).Dispose();
                    if (ee.Error != null) return;

                    try
                    {
                        List<object> resultList = ee.Result as List<object>;
                        if (resultList == null) return;

                        Image imgCtrl = resultList[0] as Image;
                        string tempFilePath = resultList[1] as string;
                        // A missing path, missing file or zero-length file leaves the image as it
                        // was and Tag still null, so the next Loaded event tries again.
                        if (string.IsNullOrWhiteSpace(tempFilePath) || !File.Exists(tempFilePath) || FileUtils.GetFileSize(tempFilePath) == 0) return;
                        byte[] fileBytes = File.ReadAllBytes(tempFilePath);
                        // Storing the bytes in Tag marks the image as loaded and keeps the data
                        // alive alongside the control.
                        imgCtrl.Tag = fileBytes;
                        BitmapImage image = new BitmapImage();
                        image.BeginInit();
                        // The image decodes from an in-memory copy of the bytes, so the temp file
                        // is not read again after this point.
                        image.StreamSource = new MemoryStream(fileBytes);
                        image.EndInit();
                        imgCtrl.Source = image;
                    }
                    catch { }
                };
                LoadWorker.RunWorkerAsync(imgWidget);
            }
            catch { }
        }

        #endregion

        #region 绑定设备
        private void btnBindDevice_Click(object sender, RoutedEventArgs e)
        {
            if (!(lvList.SelectedItem is DataRowView dataView)) return;
            if (!HasUseRight()) return;

            // The dialog works on a detached copy of the row. Only a true result copies its values
            // back into the bound row.
            DynamicData carInfo = dataView.ToDynamicEntity<DynamicData>();
            Tellera3201_Bind win = new Tellera3201_Bind(carInfo);
            if (win.ShowDialog() == true)
            {
                carInfo.CopyTo(dataView);
            }
        }

        #endregion

        #region 导入数据

        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            if (!(lvList.ItemsSource is DataView dataView)) return;
            if (!HasUseRight()) return;
            // Clone copies the schema without rows, so imported rows stay apart from the shown
            // list until the service saves them.
            TelleraDataTable table = dataView.Table.Clone() as TelleraDataTable;
            // The primary key is removed because RowImporting sets CAR_NUM to "" on every row, and
            // a CAR_NUM key would reject the second row.
            table.PrimaryKey = null;
            var importer = new Dorsavo.Business.DataTableImporter(table);
            //使用.CSV需要加下面这句
            importer.CsvEncoding = System.Text.Encoding.UTF8;
            // A tab separator and a title row are used for CSV input; SheetName names the
            // worksheet to read from Excel files.
            importer.CsvSeparator = '\t';
            importer.IncludeTitle = true;
            importer.SheetName = "车辆信息名册";
            importer.ImportType = Dorsavo.Business.ImportColumnType.ByMapping;

            //生成对应关系
            int i = 0;
            // File columns are mapped by position to the list view's columns, skipping some. For
            // grid columns A, PLATE_TYPE, B the mapping is 0 to A and 1 to B.
            foreach (GridViewColumn col in (lvList.Resources["ViewList"] as GridView).Columns)
            {
                string CName;
                // The remark column is matched by header rather than binding. Every other column
                // must have a Binding as DisplayMemberBinding, or the cast to Binding yields null
                // and reading its path throws.
                if ((string)col.Header == "备注") CName = "MEMO";
                else
                {
                    CName = ((col.DisplayMemberBinding as System.Windows.Data.Binding).Path).Path;
                    if (string.Compare(CName, "PLATE_TYPE", true) == 0 ||
                        string.Compare(CName, "USE_STATE", true) == 0 ||
                        string.Compare(CName, "DRIVER_INFO", true) == 0 ||
                        string.Compare(CName, "DEVICEPHONE", true) == 0) continue;
                }

                // A bound path that is not a column of the table gives a null destination column
                // here.
                DataColumn destCol = dataView.Table.Columns[CName];
                importer.MappingColumns.Add(i++, destCol);
            }

            importer.RowImporting += Importer_RowImporting;
            importer.CellImporting += Importer_CellImporting;
            importer.RowImported += Importer_RowImported;

            try
            {
                if (importer.Import())
                {
                    ECS_BusinessService.ImportCarInfoDatas(table);
                    this.ShowInformation("导入成功。");
                    LoadCarInfoTable();
                }
            }
            catch (Exception ex)
            {
                this.ShowWarning(ex.Message);
            }
        }

        /// <summary>
        /// Sets defaults on each row before its cells are filled, so a file cell overrides these
        /// values only where the mapping supplies one.
        /// </summary>
        void Importer_RowImporting(DataRow row)
        {
            row["CAR_NUM"] = "";
            row["ENT_CODE"] = LoginUserInfo.Current.EntCode;
            row["CAR_ORDERNUM"] = "";
            row["CREATE_TIME"] = DateTime.Now;
            row["PLATE_NUMBER"] = "";
            row["SEAT_COUNT"] = 5;
            row["CATEGORY_ID"] = 0;
            row["LEVEL_ID"] = 0;
            row["BUY_DATE"] = DateTime.Now;
            row["CAR_STATE"] = ECS_CAR_STATE.USE_NORMALL;
            row["USE_STATE"] = ECS_USE_STATE.NOT_IN_USE;
            row["MEMO"] = "";
        }

        /// <summary>
        /// Converts display names in the file to ids. A name must match exactly one dictionary row;
        /// no match or several matches give 0 for category and level and the default state for car
        /// and use state.
        /// </summary>
        void Importer_CellImporting(object sender, Dorsavo.Business.ImportCellEventArgs e)
        {
            if (string.Compare(e.Column.ColumnName, "CATEGORY_ID", true) == 0)
            {
                // Single quotes are doubled so a name like A'B becomes the filter
                // CATEGORY_NAME='A''B' and does not end the string literal early.
                DataRow[] rows = _categoryTable.Select(string.Format("CATEGORY_NAME='{0}'", DbValueConvert.ToString(e.Value).Replace("'", "''")));
                if (rows.Length == 1)
                {
                    long Id = DbValueConvert.ToInt64(rows[0]["CATEGORY_ID"]);
                    e.Value = Id;
                }
                else e.Value = 0;
            }
            else if (string.Compare(e.Column.ColumnName, "LEVEL_ID", true) == 0)
            {
                DataRow[] rows = _levelTable.Select(string.Format("LEVEL_NAME='{0}'", DbValueConvert.ToString(e.Value).Replace("'", "''")));
                if (rows.Length == 1)
                {
                    e.Value = DbValueConvert.ToInt64(rows[0]["LEVEL_ID"]);
                }
                else e.Value = 0;
            }
            else if (string.Compare(e.Column.ColumnName, "CAR_STATE", true) == 0)
            {
                DataRow[] rows = _carState.Select(string.Format("DICT_NAME='{0}'", DbValueConvert.ToString(e.Value).Replace("'", "''")));
                if (rows.Length == 1)
                {
                    e.Value = DbValueConvert.ToInt64(rows[0]["DICT_ID"]);
                }
                else e.Value = ECS_CAR_STATE.USE_NORMALL;
            }
            else if (string.Compare(e.Column.ColumnName, "USE_STATE", true) == 0)
            {
                DataRow[] rows = _useState.Select(string.Format("DICT_NAME='{0}'", DbValueConvert.ToString(e.Value).Replace("'", "''")));
                if (rows.Length == 1)
                {
                    e.Value = DbValueConvert.ToInt64(rows[0]["DICT_ID"]);
                }
                else e.Value = ECS_USE_STATE.NOT_IN_USE;
            }
        }

        void Importer_RowImported(DataRow row)
        {
            // Since RowImporting sets PLATE_NUMBER to "", any row whose file cell is empty or
            // whitespace raises this exception.
            if (string.IsNullOrWhiteSpace(DbValueConvert.ToString(row["PLATE_NUMBER"]))) throw new TelleraException("车牌号必须填写！");
        }

        private void btnDownTemplate_Click(object sender, RoutedEventArgs e)
        {
            // An empty path means the save dialog was cancelled, so nothing is downloaded.
            string fileName = FileUtils.SaveFilePath("保存车辆导入模板", "EXCEL 文件(*.xls)|*.xls", "车辆导入模板.xls");
            if (!string.IsNullOrWhiteSpace(fileName))
            {
                byte[] doc = ECS_BusinessService.DownCarImportTemplate();
                File.WriteAllBytes(fileName, doc);
                if (this.ShowQuestion("下载成功，是否打开？") == MessageBoxResult.Yes)
                {
                    string errMsg = "";
                    // StartProcess reports failure through errMsg, which is then shown as a
                    // warning.
                    if (!FileUtils.StartProcess(fileName, "", false, ref errMsg))
                    {
                        this.ShowWarning(errMsg);
                    }
                }
            }
        }

        #endregion

        #region 导出数据

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            string exportTitle = "车辆信息名册";
            // The list GridView is used even in tile mode, and the source is the current
            // ItemsSource, so a find result exports only the found cars.
            GridView view = lvList.Resources["ViewList"] as GridView;
            DataView sorceView = lvList.ItemsSource as DataView;
            ExportUtils.ExportViewToExcel(this, view, sorceView, exportTitle);
        }
        #endregion

        #region 移动位置
        private void btnMoveUp_Click(object sender, RoutedEventArgs e)
        {
            MoveRecord(true);
        }

        private void btnMoveDown_Click(object sender, RoutedEventArgs e)
        {
            MoveRecord(false);
        }

        private void MoveRecord(bool isUp)
        {
            if (!HasUseRight()) return;

            int currRecordIndex = lvList.SelectedIndex;
            if (currRecordIndex == -1) return;
            // Moving is refused with no selection, at the top when moving up, or at the bottom
            // when moving down.
            if (isUp && currRecordIndex == 0) return;
            if (!isUp && currRecordIndex == lvList.Items.Count - 1) return;

            DataRowView currData = lvList.SelectedItem as DataRowView;
            // The reorder works by swapping the CAR_ORDERNUM values of the selected row and its
            // neighbour in the current item order.
            string currOrderNum = DbValueConvert.ToString(currData["CAR_ORDERNUM"]);
            DataRowView otherData = null;
            if (isUp)
                otherData = lvList.Items[currRecordIndex - 1] as DataRowView;
            else
                otherData = lvList.Items[currRecordIndex + 1] as DataRowView;
            string OtherOrderNum = DbValueConvert.ToString(otherData["CAR_ORDERNUM"]);

            // The service swaps both order numbers first. The local swap and AcceptChanges follow,
            // then a full reload re-sorts the list and selects the first row again.
            this.ShowWaitPrompt("移动中...", () =>
            {
                string currCarNum = DbValueConvert.ToString(currData["CAR_NUM"]);
                string otherCarNum = DbValueConvert.ToString(otherData["CAR_NUM"]);
                ECS_AppService.Tellera3201_UpdateOrderNum(currCarNum, currOrderNum, otherCarNum, OtherOrderNum);

                currData["CAR_ORDERNUM"] = OtherOrderNum;
                otherData["CAR_ORDERNUM"] = currOrderNum;
                _carTable.AcceptChanges();

                LoadCarInfoTable();
                lvList.UpdateLayout();
            }, ex =>
            {
                // The error path also commits pending changes on _carTable before showing the
                // message.
                _carTable.AcceptChanges();
                WpfCtrlUtils.ShowWarning(null, ex.Message);
            });
        }

        #endregion

        #region 打印车辆贴
        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            if (!(lvList.SelectedItem is DataRowView rowView)) return;

            // The menu item's Tag picks the label layout; a Tag of "A" gives the template
            // ecs\车辆二维码_A.ert.
            string printType = DbValueConvert.ToString((sender as MenuItem).Tag);

            string templateFile = string.Format("ecs\\车辆二维码_{0}.ert", printType);
            this.ShowWaitPromptAsync("生成二维码...", args =>
            {
                byte[] QRImageData = ECS_QRCode_Service.CreateCarQRCode(LoginUserInfo.Current.EntCode,
                                DbValueConvert.ToString(rowView["CAR_NUM"]),
                                DbValueConvert.ToString(rowView["PLATE_NUMBER"]));
                args.Result = QRImageData;
            }, args =>
            {
                string LogoFilePath = StringUtils.PathCombine(ClientEntry.TempDir, "App_Logo.jpg");
                // Read-only flags are cleared because File.WriteAllBytes cannot overwrite a
                // read-only file; the logo and QR image are rewritten in the temp folder for each
                // print.
                if (File.Exists(LogoFilePath)) FileUtils.RemoveReadOnly(LogoFilePath);
                using (Stream srcLogoStream = ObjectHelper.GetEmbeddedResourse(this.GetType().Assembly, "App_Logo.jpg"))
                {
                    byte[] data = new byte[srcLogoStream.Length];
                    srcLogoStream.Read(data, 0, data.Length);
                    File.WriteAllBytes(LogoFilePath, data);
                }

                byte[] QRImageData = args.Result as byte[];
                string QRFilePath = StringUtils.PathCombine(ClientEntry.TempDir, "Car_Barcode.jpg");
                if (File.Exists(QRFilePath)) FileUtils.RemoveReadOnly(QRFilePath);
                File.WriteAllBytes(QRFilePath, QRImageData);

                //打印贴纸
                Dictionary<string, object> para = new Dictionary<string, object>();
                para.Add("LOGO_PATH", LogoFilePath);
                para.Add("FILE_PATH", QRFilePath);
                para.Add("PLATE_NUMBER", rowView["PLATE_NUMBER"]);
                // The report reads the logo and QR files through the path parameters, so both
                // files must be written before the preview opens.
                ReportPrinter.PreviewReport(this, "车贴二维码", 4, templateFile, para);
            });
        }
        #endregion
    }
}
