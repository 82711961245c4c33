/*
 * Shows one car record for adding, editing or viewing, together with its attachment list. The
 * constructor only stores the parent page, row and lookup tables and sets the title suffix.
 * PageLoaded binds the combos, gets the attachment table, wraps the row in a DynamicData entity,
 * and then either tracks edits or locks every input. Submit validates, uploads attachments, and
 * sends the entity's fields to InsertCarInfo_V2 or UpdateCarInfo_V2 in the background; for
 * inserts, completion stores the new CAR_NUM. IsDataModified links the steps: any edit sets it,
 * and OnClosed rolls the entity back while it is still set.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;

using Dorsavo.Common;
using Dorsavo.Controls;
using Dorsavo.Converter;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.Utils;
using Dorsavo.Windows;

using Dorsavo.CarSteward.Services;

namespace Dorsavo.CarSteward.Business
{
    /// <summary>
    /// Tellera3201_Edit.xaml 的交互逻辑
    /// </summary>
    public partial class Tellera3201_Edit : DialogWindow
    {
        /// <summary>
        /// May be null; the category and level buttons then rebind the tables they already hold.
        /// </summary>
        private Tellera3201 _parentPage;
        /// <summary>
        /// Overwritten by SelfInit; any value other than INSERT or UPDATE is handled as view-only.
        /// </summary>
        private int _editType = EDIT_TYPE.INSERT;
        /// <summary>
        /// The caller's row; all edits go through _entityRow, which PageLoaded builds from it.
        /// </summary>
        private DataRowView _dataRow;

        /// <summary>
        /// Null until PageLoaded runs, so the handlers and submit that use it depend on the page
        /// having loaded.
        /// </summary>
        private DynamicData _entityRow = null;
        private TelleraDataTable _categoryTable;
        private TelleraDataTable _levelTable;
        /// <summary>
        /// Cached on the row's LocalTag, so reopening the same row reuses this table instead of
        /// querying again.
        /// </summary>
        private TelleraDataTable _attachTable;

        public Tellera3201_Edit(Tellera3201 parentPage, int editType, DataRowView dataRow,
            TelleraDataTable categoryTable, TelleraDataTable levelTable)
        {
            InitializeComponent();
            _parentPage = parentPage;

            SelfInit(editType, dataRow, categoryTable, levelTable);
        }

        private void SelfInit(int editType, DataRowView dataRow,
            TelleraDataTable categoryTable, TelleraDataTable levelTable)
        {
            _editType = editType;
            _dataRow = dataRow;
            _categoryTable = categoryTable;
            _levelTable = levelTable;

            if (_editType == EDIT_TYPE.INSERT)
            {
                this.Title = this.Title + " - 增加";
            }
            else if (_editType == EDIT_TYPE.UPDATE)
            {
                this.Title = this.Title + " - 修改";
            }
            else
            {
                this.Title = this.Title + " - 查看";
            }
        }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            this.cmbCategory.ItemsSource = _categoryTable.DefaultView;
            this.cmbLevel.ItemsSource = _levelTable.DefaultView;

            // Dictionary tables fetched by id feed the state and plate-type combos.
            TelleraDataTable carStateTable = DictIdToNameConverter.GetDictTable(3000);
            TelleraDataTable carPlateTypeTable = DictIdToNameConverter.GetDictTable(3100);

            this.cmbState.ItemsSource = carStateTable.DefaultView;
            this.cmbPlateType.ItemsSource = carPlateTypeTable.DefaultView;

            // Hooked before the table is bound, so rows added through the control get their keys
            // from AttachControl_AddNewRow.
            attachControl.AddNewRow += this.AttachControl_AddNewRow;
            _attachTable = (_dataRow.Row as TelleraDataRow).LocalTag as TelleraDataTable;
            // Only a row with no cached table triggers the service query; the result is then
            // stored back on LocalTag.
            if (_attachTable == null)
            {
                string carNum = DbValueConvert.ToString(_dataRow["CAR_NUM"], "");
                _attachTable = ECS_AppService.QueryCarAttachTable(carNum);
                (_dataRow.Row as TelleraDataRow).LocalTag = _attachTable;
            }
            // Name and primary key are set on every load, whether the table came from the cache or
            // the service.
            _attachTable.TableName = "ECS_CAR_INFO_ATTACHS";
            _attachTable.SetPrimaryKey(new string[] { "ATTACHID" });
            attachControl.BindAttachTable(this, _attachTable);

            // The entity is built from the row view, so later edits are made on it rather than on
            // _dataRow directly.
            _entityRow = DynamicBuilder.ToDynamicEntity<DynamicData>(this._dataRow);
            this.grdData.DataContext = _entityRow;
            this.moreInfoStacck.DataContext = _entityRow;
            // Only editable modes listen for changes; view mode never sets IsDataModified through
            // edits.
            if ((_editType == EDIT_TYPE.INSERT) || (_editType == EDIT_TYPE.UPDATE))
            {
                _entityRow.PropertyChanged += this.DataRow_PropertyChanged;
            }
            else
            {
                DataControlHelper.SetIsDataReadOnly(this.grdData, true);
                DataControlHelper.SetIsDataReadOnly(this.moreInfoStacck, true);
                attachControl.IsReadOnly = true;
                // Hides the first element of the Bottom panel in view mode.
                this.Bottom.Children[0].Visibility = Visibility.Collapsed;

                // These inputs are locked one by one, some through IsReadOnly and others through
                // IsDataReadOnly.
                box1.IsReadOnly = true;
                box2.IsReadOnly = true;
                box3.IsReadOnly = true;
                box4.IsReadOnly = true;
                box5.IsDataReadOnly = true;
                box6.IsDataReadOnly = true;
                box7.IsDataReadOnly = true;
                box8.IsReadOnly = true;
                box9.IsReadOnly = true;
                box10.IsReadOnly = true;
                box11.IsReadOnly = true;
                box101.IsReadOnly = true;
                box102.IsReadOnly = true;
            }
        }

        /// <summary>
        /// Fills a new attachment row: the key comes from GetNextDetailKey for this car number and
        /// the ATTACHID column, and ISDEFAULT is true only when _attachTable.Rows.Count is 0 at
        /// that moment, e.g. false when two attachments already exist.
        /// </summary>
        private void AttachControl_AddNewRow(DataRowView newRow)
        {
            string carNum = DbValueConvert.ToString(_entityRow["CAR_NUM"], "");
            newRow["ATTACHID"] = DbUtils.GetNextDetailKey(carNum, _attachTable, "ATTACHID");
            newRow["CAR_NUM"] = carNum;
            newRow["ISDEFAULT"] = _attachTable.Rows.Count == 0;
            newRow["ATTACHTIME"] = DateTime.Now;

            this.IsDataModified = true;
        }

        /// <summary>
        /// Any property change on the entity marks the dialog modified, which OnClosed later uses
        /// to reject the edits.
        /// </summary>
        private void DataRow_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.IsDataModified = true;
        }

        private void btnCategory_Click(object sender, RoutedEventArgs e)
        {
            Tellera3201_Category winExec = new Tellera3201_Category();
            var dlgResult = winExec.ShowDialog();
            // ShowDialog returns a nullable bool, so only an explicit true refreshes the list.
            if (dlgResult.HasValue && dlgResult.Value)
            {
                // With a parent page, the dictionaries are reloaded there and this dialog takes
                // the parent's new table.
                if (_parentPage != null)
                {
                    _parentPage.LoadDictTables();
                    _categoryTable = _parentPage._categoryTable;
                }

                // Resetting ItemsSource makes the combo show the refreshed rows.
                this.cmbCategory.ItemsSource = _categoryTable.DefaultView;
            }
        }

        private void btnLevel_Click(object sender, RoutedEventArgs e)
        {
            Tellera3201_Level winExec = new Tellera3201_Level();
            var dlgResult = winExec.ShowDialog();
            if (dlgResult.HasValue && dlgResult.Value)
            {
                if (_parentPage != null)
                {
                    _parentPage.LoadDictTables();
                    _levelTable = _parentPage._levelTable;
                }

                this.cmbLevel.ItemsSource = _levelTable.DefaultView;
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // Still true after a cancel or a window close without saving, so unsaved edits are
            // rolled back; a successful save clears it first, so its values stay.
            if (this.IsDataModified)
            {
                _entityRow.RejectChanges();
            }

            base.OnClosed(e);
        }

        protected override void btnSubmitClick()
        {
            // Field validation runs first; attachments are only checked when an image upload is in
            // progress, and a nonzero result stops the save with its warning text.
            if (!DataControlHelper.ValidateDatas(this))
            {
                return;
            }

            if(attachControl.HasImageUploading)
            {
                string astrWarning = "";
                if (attachControl.CheckAttachInfo(false, ref astrWarning) != 0)
                {
                    base.ShowWarning(astrWarning);
                    return;
                }
            }

            base.ShowWaitPromptAsync("保存中...",
                delegate(DoWorkEventArgs ee)
                {
                    // Attachment deletions and uploads run before the car data is saved, inside
                    // the same background work; both progress callbacks are empty.
                    attachControl.DeleteAttachs();
                    attachControl.StartUpAttach(
                        delegate(int count) { },
                        delegate(int step) { });

                    string plateNumber = DbValueConvert.ToString(_entityRow["PLATE_NUMBER"], "");
                    int plateType = DbValueConvert.ToInt32(_entityRow["PLATE_TYPE"], 0);
                    int seatCount = DbValueConvert.ToInt32(_entityRow["SEAT_COUNT"], 0);
                    long categoryId = DbValueConvert.ToInt64(_entityRow["CATEGORY_ID"], 0L);
                    long levelId = DbValueConvert.ToInt64(_entityRow["LEVEL_ID"], 0L);
                    // Missing dates become default(DateTime), and missing numbers become 0, before
                    // they reach the service.
                    DateTime buyDate = DbValueConvert.ToDateTime(_entityRow["BUY_DATE"], default(DateTime));
                    int carState = DbValueConvert.ToInt32(_entityRow["CAR_STATE"], 0);

                    int insuranceCycle = DbValueConvert.ToInt32(_entityRow["INSURANCE_CYCLE"], 0);
                    int auditCycle = DbValueConvert.ToInt32(_entityRow["AUDIT_CYCLE"], 0);
                    int repairMonthCycle = DbValueConvert.ToInt32(_entityRow["REPAIR_MONTH_CYCLE"], 0);
                    int repairDistanceCycle = DbValueConvert.ToInt32(_entityRow["REPAIR_DISTANCE_CYCLE"], 0);

                    DateTime insuranceLasttime = DbValueConvert.ToDateTime(_entityRow["INSURANCE_LASTTIME"], default(DateTime));
                    DateTime repairLasttime = DbValueConvert.ToDateTime(_entityRow["REPAIR_LASTTIME"], default(DateTime));
                    DateTime auditLasttime = DbValueConvert.ToDateTime(_entityRow["AUDIT_LASTTIME"], default(DateTime));

                    string vinNo = DbValueConvert.ToString(_entityRow["VIN_NO"], "");
                    string engineNo = DbValueConvert.ToString(_entityRow["ENGINE_NO"], "");
                    double mileage = DbValueConvert.ToDouble(_entityRow["MILEAGE"], 0d);

                    string memo = DbValueConvert.ToString(_entityRow["MEMO"], "");

                    if (_editType == EDIT_TYPE.INSERT)
                    {
                        // CREATE_TIME is set on the entity only; it is not among the values sent
                        // to InsertCarInfo_V2.
                        _entityRow["CREATE_TIME"] = DbUtils.GetServerDateTime(1);

                        // The insert's return value is carried in ee.Result to the completion
                        // callback, where it becomes CAR_NUM.
                        ee.Result = ECS_AppService.InsertCarInfo_V2(
                            LoginUserInfo.Current.EntCode,
                            plateNumber, plateType, seatCount, categoryId, levelId, buyDate, carState,
                            _attachTable,
                            engineNo, vinNo, mileage, repairDistanceCycle, repairMonthCycle,
                            insuranceCycle, auditCycle, repairLasttime, insuranceLasttime, auditLasttime,
                            memo);
                    }
                    else
                    {
                        // An update is keyed by the existing CAR_NUM; note that its argument order
                        // differs from the insert, with carNum placed before the attachment table.
                        string carNum = DbValueConvert.ToString(_entityRow["CAR_NUM"], "");
                        ECS_AppService.UpdateCarInfo_V2(
                            plateNumber, plateType, seatCount, categoryId, levelId, buyDate, carState,
                            carNum, _attachTable,
                            engineNo, vinNo, mileage, repairDistanceCycle, repairMonthCycle,
                            insuranceCycle, auditCycle, repairLasttime, insuranceLasttime, auditLasttime,
                            memo);
                    }
                },
                delegate(RunWorkerCompletedEventArgs ee)
                {
                    if (_editType == EDIT_TYPE.INSERT)
                    {
                        // Only inserts take a new car number; updates keep the one already on the
                        // entity.
                        _entityRow["CAR_NUM"] = ee.Result;
                    }
                    // Marks the saved values as accepted on the entity after the background save.
                    _entityRow.AcceptChanges();

                    // Cleared before DialogResult is set so that OnClosed does not reject the
                    // values just saved.
                    this.IsDataModified = false;
                    this.DialogResult = true;
                });
        }

        /// <summary>
        /// Leaves IsDataModified as it is, so OnClosed rejects any edits made before cancelling.
        /// </summary>
        protected override void btnCnacelClick()
        {
            this.DialogResult = false;
        }
    }
}
