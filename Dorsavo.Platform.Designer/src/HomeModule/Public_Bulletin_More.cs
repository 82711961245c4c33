namespace Dorsavo.Platform.Designer.HomeModule {
    
    
    /// <summary>
    /// Public_Bulletin_More
    /// </summary>
    public sealed partial class Public_Bulletin_More : Dorsavo.Windows.WindowBase {
        
        /// <summary>
        /// Set when this window deletes or republishes one of the user's own bulletins. OnClosing
        /// combines it with BulletinAll's flag.
        /// </summary>
        private bool HasBulletinChanged;
        
        /// <summary>
        /// Only the "my bulletins" query reads and writes this by ref. It is reset to -1 before
        /// each fresh load.
        /// </summary>
        private int _totalNum;
        
        /// <summary>
        /// 构造函数_执行代码
        /// </summary>
        public Public_Bulletin_More() {
            this.InitializeComponent();
        }

        protected override void PageLoaded(System.Windows.RoutedEventArgs e) {
            // Both pagers use 30 rows per page. This must be set before any page load, because the
            // page counts are derived from it.
            this.dpPagerAll.PageSize = 30;
            this.dpPagerMy.PageSize = 30;
            this.tcBulletin.SelectedIndex = 0;
            this.cmbFilterAll.SelectedIndex = 0;
            this.cmbFilterMy.SelectedIndex = 0;
            // Non-admins without HasAuthorize lose the "my bulletins" tab. Admins always keep it.
            string menuRight = (Dorsavo.Common.LoginUserInfo.Current.HasAuthorize ? "1" : "0");
            if ((Dorsavo.Common.LoginUserInfo.Current.IsAdmin == false)) {
                if (((menuRight.Length == 0) 
                            || (menuRight[0] != '1'))) {
                    this.tiMyBulletin.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            this.btnRefreshAll_Click(null, null);
            // Handlers are attached only after the initial SelectedIndex values are set, so those
            // assignments do not trigger extra loads.
            this.cmbFilterMy.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.cmbFilterMy_SelectionChanged);
            this.cmbFilterAll.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.cmbFilterAll_SelectionChanged);
            this.tcBulletin.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.tcBulletin_SelectionChanged);
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e) {
            base.OnClosing(e);
            // True when anything changed here or in the embedded list, so the caller knows to
            // refresh.
            this.DialogResult = (this.HasBulletinChanged || this.BulletinAll.HasBulletinChanged);
        }

        private void tcBulletin_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            // The handler detaches itself, so the "my bulletins" list loads only on the first tab
            // change. SelectionChanged also bubbles up from combo boxes and grids inside the tabs,
            // which would otherwise reload it repeatedly.
            this.tcBulletin.SelectionChanged -= new System.Windows.Controls.SelectionChangedEventHandler(this.tcBulletin_SelectionChanged);
            this.btnRefreshMy_Click(null, null);
        }

        private void btnRefreshAll_Click(object sender, System.Windows.RoutedEventArgs e) {
            this._totalNum = -1;
            // PageCount is set before PageIndex so that index 1 is within range.
            this.dpPagerAll.PageCount = 1;
            this.dpPagerAll.PageIndex = 1;
        }

        private void btnViewAll_Click(object sender, System.Windows.RoutedEventArgs e) {
            this.BulletinAll.ViewBulletin();
        }

        private void dpPagerAll_PageChanged(object sender, Dorsavo.Controls.PageChangedEventArgs e) {
            // Combo item order must match: 0 = no filter, 1 = EXPIRE_CANVIEW = 1, 2 =
            // EXPIRE_CANVIEW = 0. The fragment is appended to server-side SQL.
            string sWhere = " AND (1 = 1)";
            if ((this.cmbFilterAll.SelectedIndex == 1)) {
                sWhere = " AND (EXPIRE_CANVIEW = 1)";
            }
            else if ((this.cmbFilterAll.SelectedIndex == 2)) {
                sWhere = " AND (EXPIRE_CANVIEW = 0)";
            }
            this.BulletinAll.DataLoad(this, this.dpPagerAll.PageIndex, this.dpPagerAll.PageSize, true, sWhere, delegate(double rowCount, double totalNum) {
                    // For example, 61 rows at 30 per page gives Ceiling(2.03) = 3 pages, and 0
                    // rows gives 0 pages.
                    this.dpPagerAll.PageCount = ((int)(System.Math.Ceiling((totalNum / this.dpPagerAll.PageSize))));
                    // When results appear while the index is still 0, it moves to 1. The handler
                    // is detached meanwhile, so this does not start a second load.
                    if (((this.dpPagerAll.PageCount > 0) 
                                && (this.dpPagerAll.PageIndex == 0))) {
                        this.dpPagerAll.PageChanged -= this.dpPagerAll_PageChanged;
                        this.dpPagerAll.PageIndex = 1;
                        this.dpPagerAll.PageChanged += this.dpPagerAll_PageChanged;
                    }
                });

        }

        private void cmbFilterAll_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            this.dpPagerAll_PageChanged(null, null);
        }

        private void btnRefreshMy_Click(object sender, System.Windows.RoutedEventArgs e) {
            this._totalNum = -1;
            this.dpPagerMy.PageCount = 1;
            this.dpPagerMy.PageIndex = 1;
        }

        private void btnViewMy_Click(object sender, System.Windows.RoutedEventArgs e) {
            if ((this.grdBulletinMy.SelectedIndex == -1)) {
                this.ShowWarning("请先选择公告！");
                return;
            }
            Public_Bulletin_View dlg = new Public_Bulletin_View(Dorsavo.DataSource.DbValueConvert.ToInt64((this.grdBulletinMy.SelectedItem as System.Data.DataRowView)["BI_ID"], 0), false);
            dlg.ShowDialog();
        }

        private void btnDeleteMy_Click(object sender, System.Windows.RoutedEventArgs e) {
            if ((this.grdBulletinMy.SelectedIndex == -1)) {
                this.ShowWarning("请先选择公告！");
                return;
            }
            if ((this.ShowQuestion("这里删除公告后，所有未查看的人将不能看到。\r\n确定要删除已发布的本条公告吗？", "", System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.No)) {
                return;
            }
            // The row and its table are captured before the async call, so a selection change
            // during the wait cannot change which row is removed.
            System.Data.DataRow row = (this.grdBulletinMy.SelectedItem as System.Data.DataRowView).Row;
            System.Data.DataTable tbl = row.Table;
            long bi_id = Dorsavo.DataSource.DbValueConvert.ToInt64(row["BI_ID"], 0);
            this.ShowWaitPromptAsync("", delegate(System.ComponentModel.DoWorkEventArgs ee) {
                    Dorsavo.Platform.Services.PlatformDesingerService.DeleteBulletinForMy(bi_id);
                }, delegate(System.ComponentModel.RunWorkerCompletedEventArgs ee) {
                    tbl.Rows.Remove(row);
                    tbl.AcceptChanges();
                    this.HasBulletinChanged = true;
                });
        }

        private void btnRepublish_Click(object sender, System.Windows.RoutedEventArgs e) {
            if ((this.grdBulletinMy.SelectedIndex == -1)) {
                this.ShowWarning("请先选择公告！");
                return;
            }
            Dorsavo.DataEntity.TelleraDataRow row = ((this.grdBulletinMy.SelectedItem as System.Data.DataRowView).Row as Dorsavo.DataEntity.TelleraDataRow);
            // Sets LocalTag only when it is unset. An existing value is kept.
            if ((row.LocalTag == null)) {
                row.LocalTag = true;
            }
            Public_Bulletin_Publish dlg = new Public_Bulletin_Publish(row);
            bool? dialogResult = dlg.ShowDialog();
            if ((dialogResult.GetValueOrDefault() == true && dialogResult.HasValue)) {
                // The publish dialog may edit the row, so the content preview is refreshed from
                // it.
                this.grdBulletinMy_SelectionChanged(null, null);
                this.HasBulletinChanged = true;
            }
        }

        private void dpPagerMy_PageChanged(object sender, Dorsavo.Controls.PageChangedEventArgs e) {
            // Unlike the "all" tab, this query runs synchronously, and its errors always show as a
            // warning.
            Dorsavo.Query.FromNode nodeFrom = Dorsavo.Query.QueryNodeExtend.From(Dorsavo.Query.OQL.Select(new Dorsavo.Query.QueryProperty[] {
                            Dorsavo.Query.OQL.Property("BI_ID"),
                            Dorsavo.Query.OQL.Property("USER_ID"),
                            Dorsavo.Query.OQL.Property("BI_DATETIME"),
                            Dorsavo.Query.OQL.Property("BI_TITLE"),
                            Dorsavo.Query.OQL.Property("BI_CONTENT"),
                            Dorsavo.Query.OQL.Property("VALID_DAYCOUNT"),
                            Dorsavo.Query.OQL.Property("EXPIRE_CANVIEW"),
                            Dorsavo.Query.OQL.Property("IS_AUTO_POPUP"),
                            Dorsavo.Query.OQL.Property("PUB_STATE")}), "SYS_BULLETININFO");
            Dorsavo.Query.QueryNode queryNode;
            if ((this.cmbFilterMy.SelectedIndex == 1)) {
                queryNode = Dorsavo.Query.QueryNodeExtend.Where(nodeFrom, (Dorsavo.Query.OQL.Property("USER_ID") == Dorsavo.Query.OQL.Constant(Dorsavo.Common.LoginUserInfo.Current.UserId)) 
                                & (Dorsavo.Query.OQL.Property("EXPIRE_CANVIEW") == Dorsavo.Query.OQL.Constant(1)));
            }
            else if ((this.cmbFilterMy.SelectedIndex == 2)) {
                queryNode = Dorsavo.Query.QueryNodeExtend.Where(nodeFrom, (Dorsavo.Query.OQL.Property("USER_ID") == Dorsavo.Query.OQL.Constant(Dorsavo.Common.LoginUserInfo.Current.UserId)) 
                                & (Dorsavo.Query.OQL.Property("EXPIRE_CANVIEW") == Dorsavo.Query.OQL.Constant(0)));
            }
            else {
                queryNode = Dorsavo.Query.QueryNodeExtend.Where(nodeFrom, (Dorsavo.Query.OQL.Property("USER_ID") == Dorsavo.Query.OQL.Constant(Dorsavo.Common.LoginUserInfo.Current.UserId)));
            }

            try {
                Dorsavo.DataEntity.TelleraDataTable tbl = Dorsavo.AppService.QueryService.DataPagerByIdent(1, queryNode, "BI_ID", "BI_DATETIME DESC", this.dpPagerMy.PageIndex, this.dpPagerMy.PageSize, ref this._totalNum);
                this.grdBulletinMy.ItemsSource = tbl.DefaultView;
                // The cast to double avoids integer division. For example, 45 / 30 = 1.5 rounds up
                // to 2 pages.
                this.dpPagerMy.PageCount = (int)(System.Math.Ceiling((((double)(this._totalNum)) 
                                / this.dpPagerMy.PageSize)));
                if (((this.dpPagerMy.PageCount > 0) 
                            && (this.dpPagerMy.PageIndex == 0))) {
                    this.dpPagerMy.PageChanged -= this.dpPagerMy_PageChanged;
                    this.dpPagerMy.PageIndex = 1;
                    this.dpPagerMy.PageChanged += this.dpPagerMy_PageChanged;
                }
            }
            catch (System.Exception ex) {
                this.ShowWarning(ex.Message);
            }
            
        }

        private void cmbFilterMy_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            // A filter change resets the total, so the count is taken again for the new filter.
            this._totalNum = -1;
            this.dpPagerMy_PageChanged(null, null);
        }

        private void grdBulletinMy_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            System.Data.DataRowView row = (this.grdBulletinMy.SelectedItem as System.Data.DataRowView);
            if ((row == null)) {
                return;
            }
            // A DBNull content gives an empty string here, so it gets the placeholder text.
            string contentHtml = row["BI_CONTENT"].ToString();
            if (string.IsNullOrEmpty(contentHtml)) {
                this.edtContent.ContentHtml = "没有内容！";
                return;
            }
            this.edtContent.ContentHtml = contentHtml;
        }

    }
}
