/*
 * Business-data form of the car-use flow, hosted by a flow page that sets MainPage and then calls
 * SetNodeId and BindData. The node id and the page's read-only flag drive the computed Is100 and
 * Is200 properties that the form binds to. RaisePropertyChangeds makes bindings re-read them
 * whenever the node or the bound entity changes. Node 100, the application step, unlocks the
 * request fields, while audit nodes unlock choosing a car and driver. Picker handlers write their
 * results straight into the entity used as the DataContext of grdBusiData.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Data;
using System.ComponentModel;

using Dorsavo.Business;
using Dorsavo.CarSteward.Business.Services;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.Converter;
using Dorsavo.CarSteward.Services;
using Dorsavo.Common;
using Dorsavo.Controls;

namespace Dorsavo.CarSteward.Flows
{
    public partial class CarUseFlowControl : UserControl, INotifyPropertyChanged
    {
        #region 成员变量

        /// <summary>
        /// Current flow node: 100 and the members of ECSFlowPageBase.AuditNodes each unlock
        /// different parts of the form.
        /// </summary>
        private int _nodeId;
        /// <summary>
        /// Guards LoadInit so the converter resources are looked up only once.
        /// </summary>
        private bool _isInited;

        /// <summary>
        /// Converters declared in grdBusiData resources; BindData points all three at the same user
        /// table with different name columns.
        /// </summary>
        private IdToNameConverter _userIdToNameConverter;
        private IdToNameConverter _userIdToOrganConverter;
        private IdToNameConverter _userIdToJWConverter;

        #endregion

        #region 构造函数

        public CarUseFlowControl()
        {
            InitializeComponent();
        }

        #endregion

        #region 属性变更通知

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChangedEventArgs e = new PropertyChangedEventArgs(propertyName);
                PropertyChanged(this, e);
            }
        }

        #endregion

        #region 公开属性方法

        /// <summary>
        /// Must be set before any Is property is read, because those getters dereference
        /// MainPage.MainIntf.
        /// </summary>
        public IFlowPageIntf MainPage { get; set; }

        public void SetNodeId(int nodeId)
        {
            _nodeId = nodeId;

            // Outside audit nodes the car and driver picker buttons are hidden; their click
            // handlers do not check the node themselves.
            if (!ECSFlowPageBase.AuditNodes.Contains(_nodeId))
            {
                btnCAR_NUM.Visibility = Visibility.Collapsed;
                btnDirveSelect.Visibility = Visibility.Collapsed;
            }

            RaisePropertyChangeds();
        }

        /// <summary>
        /// None of the computed properties has a backing field that could notify, so each is raised
        /// here by name.
        /// </summary>
        private void RaisePropertyChangeds()
        {
            OnPropertyChanged("Is100DataEnabled");
            OnPropertyChanged("Is100ReadOnly");
            OnPropertyChanged("Is100Visibility");

            OnPropertyChanged("Is200DataEnabled");
            OnPropertyChanged("Is200DataEnabled_Driver");
        }

        public bool Is100DataEnabled
        {
            get
            {
                // True only at node 100 while the page is not read-only.
                return !MainPage.MainIntf.DataReadOnly && (_nodeId == 100);
            }
        }

        public bool Is100ReadOnly
        {
            get
            {
                return !Is100DataEnabled;
            }
        }

        public Visibility Is100Visibility
        {
            get
            {
                return Is100DataEnabled ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public bool Is200DataEnabled
        {
            get
            {
                // Not tied to one node: any node in AuditNodes enables it, as long as the page is
                // editable.
                return !MainPage.MainIntf.DataReadOnly && (ECSFlowPageBase.AuditNodes.Contains(_nodeId));
            }
        }

        public bool Is200DataEnabled_Driver
        {
            get
            {
                // NEED_DRIVER is read from the current DataContext, so this is false before
                // BindData and when the entity is null.
                IDynamicEntity entity = grdBusiData.DataContext as IDynamicEntity;
                bool bNeedDriver = (entity != null) && DbValueConvert.ToBoolean(entity["NEED_DRIVER"], false);
                return Is200DataEnabled && bNeedDriver;
            }
        }

        #endregion

        #region 数据操作

        private void LoadInit()
        {
            if (_isInited)
                return;

            // The keys must exist in grdBusiData.Resources; a missing key or another resource type
            // leaves the field null.
            _userIdToNameConverter = grdBusiData.Resources["UserIdToNameConverter"] as IdToNameConverter;
            _userIdToOrganConverter = grdBusiData.Resources["UserIdToOrganConverter"] as IdToNameConverter;
            _userIdToJWConverter = grdBusiData.Resources["UserIdToJWConverter"] as IdToNameConverter;

            _isInited = true;
        }

        public void BindData(IDynamicEntity busiData)
        {
            LoadInit();

            // 绑定级别下拉框
            if (busiData != null)
            {
                string entCode = DbValueConvert.ToString(busiData["ENT_CODE"], "");
                string operUserId = DbValueConvert.ToString(busiData["OPER_USERID"], "");
                // Two tables of the returned set are used: index 0 holds the level list, and index
                // 1 holds the users shared by the three converters.
                TelleraDataSet ds = ECS_BusinessService.CarUseFlowControl_BindData(entCode, operUserId);

                // 级别下拉框数据
                cmbLevelId.ItemsSource = ds[0].DefaultView;

                // 可参与预约角色的所有分部门人员
                _userIdToNameConverter.DataTable = ds[1];
                // Each converter resolves a USER_ID to a different column of the same rows: user
                // name, organ name or DICT_NAME.
                _userIdToNameConverter.IdField = "USER_ID";
                _userIdToNameConverter.NameField = "USER_NAME";

                _userIdToOrganConverter.DataTable = ds[1];
                _userIdToOrganConverter.IdField = "USER_ID";
                _userIdToOrganConverter.NameField = "ORGAN_NAME";

                _userIdToJWConverter.DataTable = ds[1];
                _userIdToJWConverter.IdField = "USER_ID";
                _userIdToJWConverter.NameField = "DICT_NAME";
            }

            // A null entity clears the context, while the converters keep their previous tables.
            grdBusiData.DataContext = busiData;
            // Raised after the DataContext is set, so Is200DataEnabled_Driver sees the new
            // NEED_DRIVER value.
            RaisePropertyChangeds();
        }

        public bool SaveCheckData(ref string errMsg)
        {
            // Always passes; the request field checks are done in the page's RoutingCheckData.
            return true;
        }

        #endregion

        #region 事件处理

        private void lnkSelectReason_Click(object sender, RoutedEventArgs e)
        {
            if (!Is100DataEnabled)
                return;

            // Type 1 is the dictionary list shown for usage reasons.
            ApplyResaon_Selecter selecter = new ApplyResaon_Selecter(1);
            if (selecter.ShowDialog() == true)
            {
                IDynamicEntity entity = grdBusiData.DataContext as IDynamicEntity;
                entity["USE_REASON"] = selecter.ResaonContent;
            }
        }

        private void btnStartPlace_Click(object sender, RoutedEventArgs e)
        {
            if (!Is100DataEnabled)
                return;

            // The button's Tag picks the address kind. A value of 1 fills the start fields, and
            // any other value, including a missing Tag read as 0, fills the target fields.
            int placeType = DbValueConvert.ToInt32((sender as FrameworkElement).Tag, 0);

            ApplyAddr_Selecter selecter = new ApplyAddr_Selecter(placeType);
            if (selecter.ShowDialog() == true)
            {
                IDynamicEntity entity = grdBusiData.DataContext as IDynamicEntity;
                if (placeType == 1)
                {
                    entity["START_PLACE"] = selecter.AddrContent;
                    entity["START_LAT"] = selecter.AddrLat;
                    entity["START_LNG"] = selecter.AddrLng;
                }
                else
                {
                    entity["TARGET_PLACE"] = selecter.AddrContent;
                    entity["TARGET_LAT"] = selecter.AddrLat;
                    entity["TARGET_LNG"] = selecter.AddrLng;
                }
            }
        }

        private void btnCAR_NUM_Click(object sender, RoutedEventArgs e)
        {
            TelleraDataTable table = ECS_AppService.QueryCarInfoForAudit(LoginUserInfo.Current.EntCode);
            table.Columns["CAR_NUM"].Caption = "车辆编号";
            table.Columns["PLATE_NUMBER"].Caption = "车牌号";
            table.Columns["SEAT_COUNT"].Caption = "座位数";
            table.Columns["CATEGORY_NAME"].Caption = "品牌类别";
            table.Columns["LEVEL_NAME"].Caption = "级别";
            table.Columns["HAS_GPSDEVICE"].Caption = "是否有GPS";

            IDynamicEntity entity = grdBusiData.DataContext as IDynamicEntity;
            // The loop reopens the selector only when the chosen car is in use and the user
            // answers No. Every other outcome, including cancel, reaches the break.
            while (true)
            {
                DataGridSelecter selecter = new DataGridSelecter();
                selecter.DataTable = table;
                selecter.IdField = "CAR_NUM";
                selecter.FormTitle = "选择可出行车辆";
                // LAST_USE_NUM is hidden from view but is still read below to detect a car that is
                // already in use.
                selecter.HideColumns = new string[] { "LAST_USE_NUM" };

                FilterControlInfo filter = new FilterControlInfo(FilterControlType.TextBox, "车牌号：", 200, "", "PLATE_NUMBER", GeneralDbType.String);
                selecter.Filters.Add(filter);
                if (selecter.Show(null, DbValueConvert.ToString(entity["CAR_NUM"], "")))
                {
                    // 重复预约提示
                    if (!string.IsNullOrEmpty(DbValueConvert.ToString(selecter.SelectedRows[0]["LAST_USE_NUM"], ""))
                        && MainPage.ShowWarning("所选车辆在使用中，确定选择此车吗？", "", MessageBoxButton.YesNo) == MessageBoxResult.No)
                        continue;

                    entity["CAR_NUM"] = selecter.SelectedRows[0]["CAR_NUM"];
                    // Stored as plate/category/level with the " (使用中)" suffix removed from the
                    // plate, so "P (使用中)" is stored as "P".
                    entity["CAR_INFO"] = string.Format("{0}/{1}/{2}",
                        DbValueConvert.ToString(selecter.SelectedRows[0]["PLATE_NUMBER"], "").Replace(" (使用中)", ""),
                        selecter.SelectedRows[0]["CATEGORY_NAME"],
                        selecter.SelectedRows[0]["LEVEL_NAME"]);
                }

                break;
            }
        }

        /// <summary>
        /// Uses the same grid selection as the car picker, but without the in-use check or retry
        /// loop. DRIVER_ID is hidden from view, yet it still serves as IdField and is copied into
        /// the entity.
        /// </summary>
        private void btnDirveSelect_Click(object sender, RoutedEventArgs e)
        {
            TelleraDataTable table = ECS_AppService.QueryDriveInfoForAudit(LoginUserInfo.Current.EntCode);
            table.Columns["DRIVER_ID"].Caption = "司机ID";
            table.Columns["DRIVER_NAME"].Caption = "司机姓名";
            table.Columns["DRIVER_PHONE"].Caption = "联系电话";
            table.Columns["SHORT_PHONE"].Caption = "内部短号";
            table.Columns["DRIVER_SEX_NAME"].Caption = "性别";

            DataGridSelecter selecter = new DataGridSelecter();
            selecter.DataTable = table;
            selecter.IdField = "DRIVER_ID";
            selecter.FormTitle = "选择可出行司机";
            selecter.HideColumns = new string[] { "DRIVER_ID" };

            FilterControlInfo filter = new FilterControlInfo(FilterControlType.TextBox, "司机姓名：", 200, "", "DRIVER_NAME", GeneralDbType.String);
            selecter.Filters.Add(filter);

            IDynamicEntity entity = grdBusiData.DataContext as IDynamicEntity;
            if (selecter.Show(null, DbValueConvert.ToString(entity["DRIVER_ID"], "")))
            {
                entity["DRIVER_ID"] = selecter.SelectedRows[0]["DRIVER_ID"];
                // Stored as name/phone.
                entity["DRIVER_INFO"] = string.Format("{0}/{1}",
                    selecter.SelectedRows[0]["DRIVER_NAME"],
                    selecter.SelectedRows[0]["DRIVER_PHONE"]);
            }
        }

        #endregion
    }
}
