namespace Dorsavo.Platform.Designer.HomeModule {
    
    
    public sealed class Public_Bulletin : Dorsavo.HomeModule.TelleraTitleModule, System.Windows.Markup.IComponentConnector {
        
        private string _menuRight;
        
        /// <summary>
        /// BulletinList控件
        /// </summary>
        internal Public_Bulletin_List BulletinList;
        
        private bool _contentLoaded;

        /// <summary>
        /// 构造函数_执行代码
        /// </summary>
        public Public_Bulletin(Dorsavo.HomeModule.ModuleContainer container, int moduleNum) : 
                base(container, moduleNum) {
            this.InitializeComponent();
            this.LinkButton1Content = "发布公告";
            this.LinkButton2Content = "更多>";
        }

        public override void ModuleLoad(Dorsavo.Windows.TelleraContext paramContext) {
            this._menuRight = (Dorsavo.Common.LoginUserInfo.Current.HasAuthorize ? "1" : "0");
            this.LinkButton1Visible = (Dorsavo.Common.LoginUserInfo.Current.IsAdmin 
                        || ((this._menuRight.Length > 0) 
                        && (this._menuRight[0] == '1'))) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            this.LinkButton2Visible = System.Windows.Visibility.Visible;
            base.ModuleLoad(paramContext);
            this.BeginTimeRefresh(true, 5);
        }

        protected override void DataRefresh(object sender, System.EventArgs e) {
            if (this.Container.IsEditMode) {
                return;
            }
            this.BulletinList.DataLoad(this.Container.ParentPage, 1, 20, false, string.Empty, delegate(double rowCount, double totalNum) {
                    this.ModuleName = string.Format("公告通知({0}/{1})", rowCount, totalNum);
                });

        }

        protected override void LinkButton1_Click(object sender, System.Windows.RoutedEventArgs e) {
            Public_Bulletin_Publish dlg = new Public_Bulletin_Publish(null);
            bool? dialogResult = dlg.ShowDialog();
            if ((dialogResult.GetValueOrDefault() == true && dialogResult.HasValue)) {
                this.DataRefresh(null, null);
            }
        }

        protected override void LinkButton2_Click(object sender, System.Windows.RoutedEventArgs e) {
            Public_Bulletin_More dlg = new Public_Bulletin_More();
            bool? dialogResult = dlg.ShowDialog();
            if ((dialogResult.GetValueOrDefault() == true && dialogResult.HasValue)) {
                this.DataRefresh(null, null);
            }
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
            System.Uri resourceLocater = new System.Uri("/Dorsavo.Platform.Designer;component/homemodule/bulletin/public_bulletin.xaml" +
                    "", System.UriKind.Relative);
            
            #line 1 "..\..\..\HomeModule\Bulletin\Public_Bulletin.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            if ((connectionId == 1)) {
                this.BulletinList = ((Public_Bulletin_List)(target));
            }
            else {
                this._contentLoaded = true;
            }
        }
    }
}
