/*
 * Home-page title module that shows the newest bulletins through the BulletinList control and
 * refreshes them on a timer. ModuleLoad sets up the title-bar link buttons, then starts the timed
 * refresh. Each refresh asks for page 1 with 20 rows, no filter and no wait prompt, so the list
 * control merges the result into its existing rows and may open any bulletins due for auto-popup.
 * The publish and "more" dialogs trigger a refresh with a null sender only when they return true.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Dorsavo.Windows;
using Dorsavo.HomeModule;
using Dorsavo.Query;
using Dorsavo.Common;

namespace Dorsavo.Platform.Designer.HomeModule
{
    /// <summary>
    /// 公告模块
    /// </summary>
    public sealed partial class Public_Bulletin2 : TelleraTitleModule
    {
        private string _menuRight;

        public Public_Bulletin2(Dorsavo.HomeModule.ModuleContainer container, int moduleNum)
            : base(container, moduleNum)
        {
            InitializeComponent();

            //设置标题栏两个按钮的文本
            this.LinkButton1Content = "发布公告";
            this.LinkButton2Content = "更多>";
        }

        public override void ModuleLoad(TelleraContext paramContext)
        {
            // _menuRight is always "1" or "0" here, so the Length and character test below reduces
            // to HasAuthorize: the publish button is shown to admins or to users with
            // authorization and collapsed for everyone else.
            this._menuRight = LoginUserInfo.Current.HasAuthorize ? "1" : "0";
            this.LinkButton1Visible = LoginUserInfo.Current.IsAdmin || (this._menuRight.Length > 0 && this._menuRight[0] == '1') ? Visibility.Visible : Visibility.Collapsed;
            this.LinkButton2Visible = Visibility.Visible;

            base.ModuleLoad(paramContext);
            // Starts the periodic refresh after the base load; DataRefresh is the handler it
            // drives.
            base.BeginTimeRefresh(true, 5);
        }

        protected override void DataRefresh(object sender, EventArgs e)
        {
            if (this.Container.IsEditMode)
            {
                return; //编辑管理系统模块时，不触发信息刷新，否则会初始化布局
            }

            // isShowWait is false, so the list control merges new rows into its current table and
            // suppresses load errors; the empty filter also enables its auto-popup check.
            this.BulletinList.DataLoad(this.Container.ParentPage, 1, 20, false, "",
                (rowCount, totalNum) =>
                {
                    // Title shows rows held against the server total, for example 20 of 57 gives
                    // "公告通知(20/57)".
                    this.ModuleName = String.Format("公告通知({0}/{1})", rowCount, totalNum);

                    // Calls from the link buttons pass a null sender, so the unread count below is
                    // computed only on timer-driven refreshes that returned rows.
                    if (sender != null && rowCount > 0)
                    {
                        int unReadCount = 0;
                        foreach (DataRowView view in (this.BulletinList.grdBulletin.ItemsSource as DataView))
                        {
                            if ((Boolean)view["BC_LOOKED"] == false)
                            {
                                unReadCount++;
                            }
                        }
                        if (unReadCount > 0)
                        {
                            //暂且屏除自动弹出提示信息的动作
                            String.Format("{0}条公告通知未读", unReadCount);
                        }
                    }
                });
        }

        protected override void LinkButton1_Click(object sender, RoutedEventArgs e)
        {
            //这里默认不设置角标值，让系统自动判断消息记录数是否有改变（就开始角标消息记录数不知道）
            Public_Bulletin_Publish view = new Public_Bulletin_Publish(null);
            Boolean? result = view.ShowDialog();
            // A null or false dialog result leaves the list unchanged.
            if (result != null && result.Value == true)
            {
                this.DataRefresh(null, null);
            }
        }

        protected override void LinkButton2_Click(object sender, RoutedEventArgs e)
        {
            Public_Bulletin_More view = new Public_Bulletin_More();
            Boolean? result = view.ShowDialog();
            if (result != null && result.Value == true)
            {
                this.DataRefresh(null, null);
            }
        }
    }
}
