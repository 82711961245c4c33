/*
 * Shows a map dialog where the user picks an enterprise location, and returns it in GPS
 * coordinates. On load, the incoming GPS pair is converted to BD-09 through BaiduMapService. An
 * embedded HTML template then gets the browser app key and the position filled in, and a one-shot
 * timer navigates the WebBrowser to that text. On submit, the page's script functions supply the
 * chosen position and address, and the position is converted back to GPS. The caller reads
 * AddrLng, AddrLat and PosAddrStr once ShowDialog returns true.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Dorsavo.AppService;
using Dorsavo.Controls;
using Dorsavo.DataSource;
using Dorsavo.Windows;

namespace Dorsavo.Platform.SysMng
{
    /// <summary>
    /// 企业地理位置
    /// </summary>
    public partial class Tellera105_AddrSelect : DialogWindow
    {
        /// <summary>
        /// Holds GPS values on input and after a successful submit; between load and submit it
        /// holds the converted BD-09 values.
        /// </summary>
        public double AddrLng;
        public double AddrLat;
        public string PosAddrStr;

        MapAddrForScriptingHelper _helper;
        string _htmlContent;

        public Tellera105_AddrSelect(double lng, double lat)
            : base()
        {
            InitializeComponent();

            wbMapBrowser.Navigating += WbMapBrowser_Navigating;
            wbMapBrowser.Navigated += WbMapBrowser_Navigated;

            // The helper lets the page's script call back into this window, for example to close
            // it.
            _helper = new MapAddrForScriptingHelper(this);
            wbMapBrowser.ObjectForScripting = _helper;

            AddrLng = lng;
            AddrLat = lat;
        }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            try
            {
                // A zero in either coordinate means no stored position, so the pair is passed to
                // the page unconverted.
                if (AddrLat != 0 && AddrLng != 0)
                {
                    // The converter's result is read in "lat,lng" order: the first part goes to
                    // AddrLat.
                    string[] pos = BaiduMapService.GpsToBd09ll(AddrLat, AddrLng).Split(',');
                    AddrLat = DbValueConvert.ToDouble(pos[0], 0);
                    AddrLng = DbValueConvert.ToDouble(pos[1], 0);
                }

                // The page receives the position in "lng,lat" order, e.g. "116.4,39.9".
                string pos2 = string.Format("{0},{1}", AddrLng, AddrLat);
                string resName = "Dorsavo.Platform.SysMng.Resources.MapPosition.html";
                string htmlText;

                using (Stream stream = this.GetType().Assembly.GetManifestResourceStream(resName))
                {
                    using (TextReader tr = new StreamReader(stream))
                    {
                        htmlText = tr.ReadToEnd();
                    }
                }

                string appKey = BaiduMapService.GetBrowserAppKey();
                _htmlContent = htmlText.Replace("[appkey]", appKey).Replace("[AddrPos]", pos2);

                // Navigation waits for a timer tick instead of running here; Timer_Tick stops the
                // timer first, so the page is loaded only once.
                System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();
                timer.Interval = TimeSpan.FromMilliseconds(100);
                timer.Tick += Timer_Tick;
                timer.Start();
            }
            catch (Exception ex)
            {
                this.ShowWarning(ex.Message, "", MessageBoxButton.OK);
            }
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            (sender as System.Windows.Threading.DispatcherTimer).Stop();
            wbMapBrowser.NavigateToString(_htmlContent);
        }

        private void WbMapBrowser_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            wbMapBrowser.SuppressScriptErrors(true);      // 压制WebBrowser控件打开NavigateToString的值时显示脚本错误，不能放在Navigated中
        }

        private void WbMapBrowser_Navigated(object sender, NavigationEventArgs e)
        {
            wbMapBrowser.SuppressScriptErrors(true);
        }

        protected override void btnSubmitClick()
        {
            // The script returns the position in "lng,lat" order, the reverse of the converter's
            // strings.
            string posStr = (string)wbMapBrowser.InvokeScript("getPosition");
            string posAddrStr = (string)wbMapBrowser.InvokeScript("getPosAddr");

            string[] pos = posStr.Split(',');
            double tmpLng = DbValueConvert.ToDouble(pos[0], 0);
            double tmpLat = DbValueConvert.ToDouble(pos[1], 0);
            // An unparsable part becomes 0 and is refused the same way as a real zero.
            if (tmpLng == 0 || tmpLat == 0)
            {
                this.ShowWarning("地理位置无效！", "", MessageBoxButton.OK);
                return;
            }

            // 转换成GPS地理坐标
            string[] gpsPos = BaiduMapService.Bd09llToGps(tmpLat, tmpLng).Split(',');
            // Bd09llToGps answers in "lat,lng" order, like GpsToBd09ll.
            AddrLat = DbValueConvert.ToDouble(gpsPos[0], 0);
            AddrLng = DbValueConvert.ToDouble(gpsPos[1], 0);

            PosAddrStr = posAddrStr;
            // The values are set before DialogResult, so the caller finds them filled in when
            // ShowDialog returns true.
            this.DialogResult = true;
        }

        protected override void btnCnacelClick()
        {
            this.DialogResult = false;
        }

    }
}
