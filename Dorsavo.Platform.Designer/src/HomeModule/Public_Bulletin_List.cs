namespace Dorsavo.Platform.Designer.HomeModule {
    
    
    public sealed class Public_Bulletin_List : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector {
        
        internal bool HasBulletinChanged;
        
        private Dorsavo.Controls.IPageBaseIntf _parentPage;
        
        /// <summary>
        /// 首页公告通知查询_数据集
        /// </summary>
        private System.Data.DataTable BulletinTable;
        
        /// <summary>
        /// grdBulletin控件
        /// </summary>
        internal Dorsavo.Controls.TelleraDataGrid grdBulletin;
        
        private bool _contentLoaded;

        /// <summary>
        /// 构造函数_执行代码
        /// </summary>
        public Public_Bulletin_List() {
            InitializeComponent();
            
        }

        public void DataLoad(Dorsavo.Controls.IPageBaseIntf parentPage, int currPageNo, int pageSize, bool isShowWait, string whereSql, System.Action<double, double> callback) {
            this._parentPage = parentPage;
            this._parentPage.IsShowWait = isShowWait;
            System.Data.DataTable workTable = ((this.BulletinTable != null) ? this.BulletinTable.Copy() : null);
                this._parentPage.ShowWaitPromptAsync("正在加载公告通知...", delegate(System.ComponentModel.DoWorkEventArgs e) {
                    System.Collections.Generic.List<object> dataTableList = Dorsavo.Platform.Services.PlatformDesingerService.Public_Bulletin_List_DataLoad(Dorsavo.Common.LoginUserInfo.Current.UserId, whereSql, currPageNo, pageSize);
                    System.Data.DataTable newTable = dataTableList[0] as System.Data.DataTable;
                    if (((workTable != null) 
                                && (isShowWait == false))) {
                        this.BulletinTable = workTable;
                        if (((this.BulletinTable.PrimaryKey == null) 
                                    || (this.BulletinTable.PrimaryKey.Length == 0))) {
                            Dorsavo.DataSource.DataTable_Extensions.SetPrimaryKey(this.BulletinTable, "BI_ID");
                        }
                        for (int idx = (newTable.Rows.Count - 1); (idx >= 0); idx = (idx - 1)) {
                            System.Data.DataRow newRow = newTable.Rows[idx];
                            bool isNew = false;
                            foreach (System.Data.DataRow row in this.BulletinTable.Select()) {
                                if (object.Equals(newRow["BI_ID"], row["BI_ID"])) {
                                    Dorsavo.DataSource.DataTable_Extensions.CopyTo(newRow, row);
                                    isNew = true;
                                    break;
                                }
                            }
                            if ((isNew == false)) {
                                System.Data.DataRow row = this.BulletinTable.NewRow();
                                Dorsavo.DataSource.DataTable_Extensions.CopyTo(newRow, row);
                                this.BulletinTable.Rows.InsertAt(row, 0);
                            }
                        }
                        for (int idx = (this.BulletinTable.Rows.Count - 1); (idx >= pageSize); idx = (idx - 1)) {
                            this.BulletinTable.Rows.RemoveAt(idx);
                        }
                    }
                    else {
                        this.BulletinTable = newTable;
                    }
                    e.Result = dataTableList[1];
                }, delegate(System.ComponentModel.RunWorkerCompletedEventArgs e) {
                    this.grdBulletin.ItemsSource = this.BulletinTable.DefaultView;
                    int currIdx = this.grdBulletin.SelectedIndex;
                    if ((currIdx < this.BulletinTable.Rows.Count)) {
                        this.grdBulletin.SelectedIndex = currIdx;
                    }

                    if (string.IsNullOrWhiteSpace(whereSql)) {
                        foreach (System.Data.DataRow rw in this.BulletinTable.Select()) {
                            if ((((bool)(rw["BC_LOOKED"]) == false) 
                                        && (((bool)(rw["IS_AUTO_POPUP"]) == true) 
                                        && ((int)(rw["CURR_DAYCOUNT"]) < (int)(rw["VALID_DAYCOUNT"]))))) {
                                this.ViewBulletin(rw);
                            }
                        }
                    }
                    int rowCount = (int)(this.BulletinTable.Rows.Count);
                    callback?.Invoke((double)rowCount, Dorsavo.DataSource.DbValueConvert.ToInt32(e.Result, 0));
                }, delegate(System.Exception ex) {
                    if ((isShowWait == true)) {
                        this._parentPage.ShowWarning(ex.Message);
                    }
                });
        }

        private void lnkDelete_Click(object sender, System.Windows.RoutedEventArgs e) {
            if ((Dorsavo.Controls.WpfCtrlUtils.ShowQuestion(this, "确定删除当前公告通知吗？", "", System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.No)) {
                return;
            }
            System.Windows.FrameworkElement fe = (sender as System.Windows.FrameworkElement);
            System.Data.DataRowView rowView = (fe.DataContext as System.Data.DataRowView);
            long biId = Dorsavo.DataSource.DbValueConvert.ToInt64(rowView["BI_ID"], 0);
            Dorsavo.Query.QueryNode queryNode = Dorsavo.Query.QueryNodeExtend.Where(Dorsavo.Query.OQL.Delete("SYS_BULLETINACCEPTER"), ((Dorsavo.Query.QueryProperty)(Dorsavo.Query.OQL.Property("BI_ID")) == Dorsavo.Query.OQL.Constant(biId)) 
                            & ((Dorsavo.Query.QueryProperty)(Dorsavo.Query.OQL.Property("USER_ID")) == Dorsavo.Query.OQL.Constant(Dorsavo.Common.LoginUserInfo.Current.UserId)));
            this._parentPage.ShowWaitPrompt("", delegate() {
                    Dorsavo.AppService.QueryService.ExecuteNonQuery(queryNode);
                    rowView.Delete();
                    this.HasBulletinChanged = true;
                });
        }

        private void lnkShow_Click(object sender, System.Windows.RoutedEventArgs e) {
            System.Windows.FrameworkElement fe = (sender as System.Windows.FrameworkElement);
            System.Data.DataRowView rowView = (fe.DataContext as System.Data.DataRowView);
            this.ViewBulletin(rowView);
        }

        public void ViewBulletin() {
            if ((this.grdBulletin.SelectedItem == null)) {
                Dorsavo.Controls.WpfCtrlUtils.ShowWarning(this, "请选中一条公告信息后查看！");
                return;
            }
            this.ViewBulletin((this.grdBulletin.SelectedItem as System.Data.DataRowView));
        }

        private void ViewBulletin(System.Data.DataRow row) {
            Public_Bulletin_View dlg = new Public_Bulletin_View(Dorsavo.DataSource.DbValueConvert.ToInt64(row["BI_ID"], 0), true);
            bool? dialogResult = dlg.ShowDialog();
            if ((dialogResult.GetValueOrDefault() == true && dialogResult.HasValue)) {
                row.Delete();
            }
            else {
                row["BC_LOOKED"] = true;
            }
            this.HasBulletinChanged = true;
        }

        private void ViewBulletin(System.Data.DataRowView row) {
            Public_Bulletin_View dlg = new Public_Bulletin_View(Dorsavo.DataSource.DbValueConvert.ToInt64(row["BI_ID"], 0), true);
            bool? dialogResult = dlg.ShowDialog();
            if ((dialogResult.GetValueOrDefault() == true && dialogResult.HasValue)) {
                row.Delete();
            }
            else {
                row["BC_LOOKED"] = true;
            }
            this.HasBulletinChanged = true;
        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/Dorsavo.Platform.Designer;component/homemodule/bulletin/public_bulletin_list.xaml" +
                    "", System.UriKind.Relative);
            
            #line 1 "..\..\..\HomeModule\Bulletin\Public_Bulletin_List.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            if ((connectionId == 1)) {
                this.grdBulletin = ((Dorsavo.Controls.TelleraDataGrid)(target));
            }
            else {
                this._contentLoaded = true;
            }
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IStyleConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 2:
            
            #line 26 "..\..\..\HomeModule\Bulletin\Public_Bulletin_List.xaml"
            ((Dorsavo.Controls.TelleraLinkLabel)(target)).Click += new System.Windows.RoutedEventHandler(this.lnkDelete_Click);
            
            #line default
            #line hidden
            break;
            case 3:
            
            #line 35 "..\..\..\HomeModule\Bulletin\Public_Bulletin_List.xaml"
            ((Dorsavo.Controls.TelleraLinkLabel)(target)).Click += new System.Windows.RoutedEventHandler(this.lnkShow_Click);
            
            #line default
            #line hidden
            break;
            }
        }
    }
}
