/*
 * Shows one user's sign-in records for a single day in a grid and plots the selected record on a
 * map page inside an embedded browser. PageLoaded moves the window to the bottom-right of the work
 * area, loads an HTML template from the assembly's resources, puts the map key into it and
 * navigates the browser to it. Only after that page first finishes loading does RefresList query
 * the records, because selecting a row calls script functions defined by the page. Each selection
 * change sends the row's coordinates and address to the page, and an empty selection clears the
 * map.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Dorsavo.CarSteward.Services;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.Utils;
using Dorsavo.Controls;
using Dorsavo.Windows;
using System.Runtime.InteropServices;
using Dorsavo.AppService;
using System.IO;
using System.Windows.Forms;

namespace Dorsavo.CarSteward.Business {
	[ComVisible(true)]
    public partial class Tellera3603_Detail : WindowBase {
        #region + Fields ..
        /// <summary>
        /// Row from the caller's user list; it supplies USER_ID and USER_NAME and is kept until the
        /// browser's first load completes.
        /// </summary>
        DataRowView _userRow;
        /// <summary>
        /// Column name that doubles as the day to show: it must parse as an int, because RefresList
        /// passes it through int.Parse to DateUtils.IntToDate.
        /// </summary>
        string _columnName;
        #endregion

        #region + Constructor ..
        public Tellera3603_Detail(DataRowView userRow,string columnName) {
            this.InitializeComponent();

            _userRow = userRow;
            _columnName = columnName;
        }
        #endregion

        #region + Event Handlers ..
        protected override void PageLoaded(RoutedEventArgs e) {
            //处理窗口不能出显示出来的bug
            this.Left = SystemParameters.WorkArea.Right - this.Width - 10d;
            // Anchors the window 10 units inside the work area's bottom-right corner; for example,
            // a work-area right edge of 1920 and a width of 400 give Left = 1510.
            this.Top = SystemParameters.WorkArea.Bottom - this.Height - 10d;

            // Must match the embedded resource's full manifest name, or no stream is returned.
            string resName = "Dorsavo.CarSteward.Business.Resources.SigninPosition.html";
            string template = null;
            using (Stream resstream = (this.GetType().Assembly.GetManifestResourceStream(resName))) {
                using (TextReader textReader = new StreamReader(resstream)) {
                    template = textReader.ReadToEnd();
                }
            }

            string baiduKey = BaiduMapService.GetBrowserAppKey();
            // Replaces every "[appkey]" placeholder in the template with the browser key from the
            // map service.
            template = template.Replace(@"[appkey]", baiduKey);

            // Handlers are attached before NavigateToString so that they see the very first
            // navigation.
            this.webBrowser.Navigated += this.WebBrowser_Navigated;
            this.webBrowser.LoadCompleted += WebBrowser_LoadCompleted;
            this.webBrowser.NavigateToString(template);
        }
        void WebBrowser_Navigated(object sender, System.Windows.Navigation.NavigationEventArgs e) {
            WpfCtrlUtils.SuppressScriptErrors(webBrowser, true);
        }
        void WebBrowser_LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e) {
            // Unsubscribes at once, so only the first load triggers the query and later
            // navigations do not reload the list.
            webBrowser.LoadCompleted -= WebBrowser_LoadCompleted;
            this.RefresList(_userRow,_columnName);
        }

        /// <summary>
        /// Queries with the same date as both start and end, so the result covers exactly one day;
        /// it can be called again to show another user or day.
        /// </summary>
        public void RefresList(DataRowView userRow,string columnName) {
            string userId = DbValueConvert.ToString(userRow["USER_ID"],"");
            var beginDate = DateUtils.IntToDate(int.Parse(columnName));
            this.lblUserName.Text = DbValueConvert.ToString(userRow["USER_NAME"],"");
            this.lblSigninDate.Text = DateUtils.DateToStr (beginDate);

            ShowWaitPromptAsync("加载数据...",
                ee => {
                    ee.Result = ECS_OAFlow_Service.SigninQueryTable(0, userId, beginDate, beginDate);
                }
                , ee => {
                    var dataTable = ee.Result as TelleraDataTable;
                    this.dgDetsil.ItemsSource = dataTable.DefaultView;
                    dgDetsil.Focus();
                    if (dataTable.Rows.Count > 0) {
                        // Setting SelectedIndex raises SelectionChanged, which plots the first
                        // record.
                        dgDetsil.SelectedIndex = 0;
                    }
                    else {
                        // With no rows, no selection change is raised, so the handler is called
                        // directly to clear the map.
                        dgList_SelectionChanged(null, null);
                    }
                }
                ,null);
        }
        private void dgList_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // Any exception from the script calls is discarded, so a selection change never raises
            // an error into the window.
            try {
                var row = dgDetsil.SelectedItem as DataRowView;
                if (row == null) {
                    this.webBrowser.InvokeScript("clearPosition");
                }else{
                    // The argument order (longitude, latitude, address) must match the parameters
                    // of loadPosition in the HTML page.
                    object[] args = new object[] { row["BD_LONGITUDE"], row["BD_LATITUDE"], row["SIGNIN_ADDR"] };
                    this.webBrowser.InvokeScript("loadPosition", args);
                }
            }
            catch { }
        }
        #endregion
    }
}
