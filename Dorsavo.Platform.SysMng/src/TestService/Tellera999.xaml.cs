/*
 * Runs load and throughput tests against the communication server, the login service and the query
 * services, and shows counts and elapsed milliseconds in labels. Most tests fan out over
 * ThreadPool work items. The click handler first copies settings into fields and resets
 * _sentCount, _sendBeginTime and _sentError, and the workers read those fields. Workers add their
 * local success counts to shared totals under a lock and update labels through Dispatcher.Invoke,
 * because only the UI thread may touch controls. btnQuery3 and btnQuery4 instead loop on the
 * calling thread and report seconds elapsed and the success count when done.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Dorsavo.AppService;
using Dorsavo.Common;
using Dorsavo.Controls;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.HotService;
using Dorsavo.Platform.SysMng.Services;
using Dorsavo.Utils;
using Dorsavo.Windows;

namespace Dorsavo.Platform.TestService
{    
    public partial class Tellera999 : PageBase
    {
        /// <summary>
        /// Per-work-item settings passed through the ThreadPool state object; SendData uses every
        /// field, while TestQueue sets and reads only SendCount.
        /// </summary>
        private class SendObject
        {
            public int SendCount;
            public bool SaveToDb;
            public string ClientIp;
            public string ClientName;
            public string Desc;
        }

        /// <summary>
        /// Address and port are copied from the text boxes by the click handlers so that worker
        /// threads never read UI controls.
        /// </summary>
        private string _serverAddr;
        private int _serverPort;
        private DateTime _sendBeginTime;
        /// <summary>
        /// Combined success count of all workers; it is added to only inside lock(_lockObj) and
        /// reset to 0 by each starting click.
        /// </summary>
        private long _sentCount;
        /// <summary>
        /// Field initializers run once per page instance; the first entry of the returned address
        /// list becomes the ClientIp sent with each SendData request.
        /// </summary>
        private string _clientIp = System.Net.Dns.GetHostAddresses("")[0].ToString();
        private string _clientName = System.Net.Dns.GetHostName();
        /// <summary>
        /// Each worker appends its last error message here, one per line, and the text is shown
        /// after the count.
        /// </summary>
        private string _sentError = "";
        /// <summary>
        /// Static, so every instance of this page shares the same lock object.
        /// </summary>
        private static Object _lockObj = new Object();

        public Tellera999()
        {
            InitializeComponent();            
        }

        /// <summary>
        /// Fills the inputs with default values; the server address comes from the shared
        /// HSCommClient header parameters.
        /// </summary>
        protected override void PageLoaded(RoutedEventArgs e)
        {
            edtServerAddr.Text = HSCommClient.CommHeadParams["Address"];
            edtServerPort.Text = "8888";
            edtTotalCount.Text = "100000";
            edtTopCount.Text = "1000";
            edtLoginBeginId.Text = "200000";
        }       

        /// <summary>
        /// Each of the SendCount iterations opens a fresh connection, so the test measures connect
        /// plus one request and reply each time. An iteration counts only when Connect, Send and
        /// Receive all return success. With a total of 100000, each of the 100 workers runs 1000
        /// iterations.
        /// </summary>
        private void SendData(Object sendObj)
        {
            SendObject sendObject = (SendObject)sendObj;

            // Successes are counted locally and merged once at the end, so the shared lock is
            // taken once per worker and not once per request.
            long sentCount = 0;
            for (int i = 0; i < sendObject.SendCount; i++)
            {
                using (HSCommClient commClient = new HSCommClient())
                {
                    commClient.ServerAddr = this._serverAddr;
                    commClient.Port = this._serverPort;
                    commClient.SendTimeout = 60;
                    commClient.ReceiveTimeout = 120;

                    if (commClient.Connect())
                    {
                        // Parameters are set only after a successful Connect and travel with the
                        // Desc payload on Send.
                        commClient.SendParam["ServiceNo"] = "0";
                        commClient.SendParam["SaveToDb"] = sendObject.SaveToDb ? "1" : "0";
                        commClient.SendParam["ClientIp"] = sendObject.ClientIp;
                        commClient.SendParam["ClientName"] = sendObject.ClientName;

                        if (commClient.Send(sendObject.Desc) == DoResult.SUCCESS)
                        {
                            byte[] receivedBuf;
                            if (commClient.Receive(out receivedBuf) == DoResult.SUCCESS)
                            {
                                sentCount++;
                            }
                        }
                    }

                    // This check also runs when Connect failed, so a failure at any of the three
                    // stages records an error message.
                    if (commClient.LastStatusCode != DoResult.SUCCESS)
                    {
                        this._sentError += commClient.LastErrorMsg + "\r\n";
                    }
                }
            }

            lock (_lockObj)
            {
                this._sentCount += sentCount;
            }

            // Every worker refreshes the label when it finishes, so the label shows the total so
            // far, and the last worker to finish shows the full count. Elapsed time is measured
            // from the shared start time, and "0,#" groups thousands and drops decimals, e.g.
            // 12345.6 ms shows as 12,346.
            Dispatcher.Invoke(new Action(() =>
            {
                string sendCost = (DateTime.Now - this._sendBeginTime).TotalMilliseconds.ToString("0,#");

                this.lblSendPrompt.Text = String.Format("完成发送次数：{0}；所需时间：{1}；", this._sentCount, sendCost);
                this.lblSendPrompt.Text += this._sentError;
            }));
        }

        private void btnBeginSend_Click(object sender, RoutedEventArgs e)
        {
            this._serverAddr = edtServerAddr.Text;
            // Both port and total count are parsed before any worker is queued, so bad input
            // throws here and no work starts.
            this._serverPort = int.Parse(edtServerPort.Text);
            this._sendBeginTime = DateTime.Now;
            this._sentCount = 0;
            this._sentError = "";

            lblSendPrompt.Text = "正在发送...";

            // Integer division splits the total over 100 workers and drops the remainder: 150
            // gives 1 each (100 sent), and 99 gives 0 and is rejected below.
            int batchCount = int.Parse(edtTotalCount.Text) / 100;
            if (batchCount < 1)
            {
                lblSendPrompt.Text = "次数太少，请输大一点";
                return;
            }

            // Every work item gets its own Guid string as the payload, and the checkbox value is
            // read here on the UI thread.
            for (int i = 0; i < 100; i++)
            {
                SendObject sendObject = new SendObject
                                            {
                                                SendCount = batchCount,
                                                SaveToDb = cbSaveToDb.IsChecked ?? false,
                                                ClientIp = _clientIp,
                                                ClientName = _clientName,
                                                Desc = Guid.NewGuid().ToString()
                                            };

                ThreadPool.QueueUserWorkItem(new WaitCallback(this.SendData), sendObject);
            }
        }

        /// <summary>
        /// Unlike SendData, one connection to fixed port 8002 is reused for all SendCount requests
        /// to service 1105 with an empty body; _serverPort is not used. The status check after the
        /// loop reflects only the last call.
        /// </summary>
        private void TestQueue(Object sendObj)
        {
            SendObject sendObject = (SendObject)sendObj;
            int qcount = 0;

            using (CommClient commClient = new HSCommClient())
            {
                commClient.ServerAddr = this._serverAddr;
                commClient.Port = 8002;
                if (commClient.Connect())
                {                    
                    for (int i = 0; i < sendObject.SendCount; i++)
                    {
                        // The same random value is sent as both latitude and longitude, and the
                        // loop index goes out as USE_NUM.
                        double test = new Random().NextDouble();
                        commClient.SendParam["USE_NUM"] = i.ToString();
                        commClient.SendParam["POS_LATITUDE"] = test.ToString();
                        commClient.SendParam["POS_LONGITUDE"] = test.ToString();
                        byte[] buff;
                        if (commClient.Send(1105, string.Empty) == DoResult.SUCCESS)
                        {
                            if (commClient.Receive(out buff) == DoResult.SUCCESS)
                            {
                                qcount++;
                            }
                        }
                    }

                    if (commClient.LastStatusCode != DoResult.SUCCESS)
                    {
                        this._sentError += commClient.LastErrorMsg + "\r\n";
                    }
                }
            }

            lock (_lockObj)
            {
                this._sentCount += qcount;
            }

            Dispatcher.Invoke(new Action(() =>
            {
                string sendCost = (DateTime.Now - this._sendBeginTime).TotalMilliseconds.ToString("0,#");

                this.lblSendPrompt.Text = String.Format("完成发送次数：{0}；所需时间：{1}；", this._sentCount, sendCost);
                this.lblSendPrompt.Text += this._sentError;
            }));
        }

        private void edtTestQueue_Click(object sender, RoutedEventArgs e)
        {
            this._serverAddr = edtServerAddr.Text;
            this._serverPort = int.Parse(edtServerPort.Text);
            this._sendBeginTime = DateTime.Now;
            this._sentCount = 0;
            this._sentError = "";

            lblSendPrompt.Text = "正在发送...";

            // Same split as btnBeginSend_Click: total divided by 100 per worker, remainder
            // dropped.
            int batchCount = int.Parse(edtTotalCount.Text) / 100;
            if (batchCount < 1)
            {
                lblSendPrompt.Text = "次数太少，请输大一点";
                return;
            }

            for (int i=1; i<=100; i++)
            {
                SendObject sendObject = new SendObject
                                            {
                                                SendCount = batchCount
                                            };
                ThreadPool.QueueUserWorkItem(new WaitCallback(this.TestQueue), sendObject);
            }
        }

        /// <summary>
        /// Half-open id range for TestLogin: BeginId is included, EndId is not.
        /// </summary>
        private class LoginInfo
        {
            public int BeginId;
            public int EndId;
        }

        /// <summary>
        /// Logs in once for each id in the range on a single worker thread, using the id as the
        /// user name and "1" as the second argument. A login counts when result[0] is 1; otherwise
        /// result[1] is appended to the error text. Elapsed time starts when the worker begins, not
        /// when the button was clicked.
        /// </summary>
        private void TestLogin(Object state)
        {
            int loginCount = 0;
            string errorMsg = "";
            LoginInfo loginInfo = state as LoginInfo;
            DateTime beginTime = DateTime.Now;

            for (int i = loginInfo.BeginId; i < loginInfo.EndId; i++)
            {
                // CommHeadParams is accessed through the type, so it is static, and these
                // per-login values apply to every HSCommClient in the process during this loop.
                HSCommClient.CommHeadParams["DORSAVO_CLIENTIP"] = i.ToString();
                HSCommClient.CommHeadParams["DORSAVO_TOKEN"] = "";
                HSCommClient.CommHeadParams["DORSAVO_USERID"] = i.ToString();
                
                var varParam = new Dictionary<string, string>();
                varParam["IsEncrypt"] = "0";
                List<object> result = GlobalService.LoginSystem(i.ToString(), "1", true, true, varParam);

                if ((int) result[0] == 1)
                {
                    loginCount++;
                }
                else
                {
                    errorMsg += "\r\n" + result[1];
                }

            }

            Dispatcher.Invoke(new Action(() =>
            {
                string cost = (DateTime.Now - beginTime).TotalMilliseconds.ToString("0,#");

                this.lblLoginPrompt.Text = String.Format("成功登录次数：{0}；所需时间：{1}；", loginCount, cost);
                this.lblLoginPrompt.Text += errorMsg;
            }));
        }

        private void edtTestLogin_Click(object sender, RoutedEventArgs e)
        {
            int loginbeginId = DbValueConvert.ToInt32(edtLoginBeginId.Text);
            // The range always spans 300000 ids: a start of 200000 tries 200000 through 499999.
            int loginendId = loginbeginId + 300000;

            lblLoginPrompt.Text = "测试登录中...";
            LoginInfo loginInfo = new LoginInfo
                                      {
                                          BeginId = loginbeginId,
                                          EndId = loginendId
                                      };

            ThreadPool.QueueUserWorkItem(new WaitCallback(this.TestLogin), loginInfo);
        }

        /// <summary>
        /// Runs the stored procedure synchronously and reports two timings. execTime minus
        /// beginTime covers the remote query, and showTime minus execTime covers binding the result
        /// to the grid.
        /// </summary>
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            lblQueryPrompt.Text = "正在查询...";
            DateTime beginTime = DateTime.Now;

            using (DbRemoteExecutor remoteExecutor = new DbRemoteExecutor(1))
            {
                remoteExecutor.BusinessType = BusinessType.SqlProc;
                remoteExecutor.RunType = RunType.Query;
                remoteExecutor.SqlText = "SP_TEST_TABLE_QUERY";
                // The row limit goes as the raw text of the box, typed Int32.
                remoteExecutor.InParams.Add("@TOPCOUNT", GeneralDbType.Int32, 0, edtTopCount.Text);

                if (remoteExecutor.Execute() == DoResult.SUCCESS)
                {
                    DateTime execTime = DateTime.Now;
                    var dtRem = remoteExecutor.DataTable;

                    dgQueryList.ItemsSource = dtRem.DefaultView;
                    DateTime showTime = DateTime.Now;

                    lblQueryPrompt.Text = "实际行数: " + dtRem.Rows.Count.ToString("0,#") +
                                       "；查询所花毫秒: " +
                                       (execTime - beginTime).TotalMilliseconds.ToString("0,#") +
                                       "；显示所花毫秒: " + (showTime - execTime).TotalMilliseconds.ToString("0,#");
                }
                else
                {
                    lblQueryPrompt.Text = "查询错误: " + remoteExecutor.LastErrorMsg;
                }
            }
        }

        /// <summary>
        /// Calls QueryTestTable(1) topCount times and sums the rows returned. The argument stays 1,
        /// so topCount sets the number of calls, not the rows per call.
        /// </summary>
        private void TestServiceQuery(Object state)
        {
            int recordCount = 0;
            int topCount = (int) state;
            DateTime beginTime = DateTime.Now;

            for (int i = 0; i < topCount; i++)
            {
                TelleraDataTable dt = SysMngMiscService.QueryTestTable(1);
                recordCount += dt.Rows.Count;
            }            

            Dispatcher.Invoke(new Action(() =>
            {
                string cost = (DateTime.Now - beginTime).TotalMilliseconds.ToString("0,#");

                this.lblQueryPrompt.Text = String.Format("服务返回记录数：{0}；所需时间：{1}；", recordCount, cost);
            }));
        }

        private void btnQuery2_Click(object sender, RoutedEventArgs e)
        {
            lblQueryPrompt.Text = "正在查询...";
            int topCount = int.Parse(edtTopCount.Text);
            // topCount is parsed on the UI thread and captured by the lambda; the pool's state
            // argument is ignored.
            ThreadPool.QueueUserWorkItem(state => TestServiceQuery(topCount));
        }

        /// <summary>
        /// Encrypts a sample string to hex with DES and decrypts it with the same key, showing both
        /// results one after the other.
        /// </summary>
        private void btnDes_Click(object sender, RoutedEventArgs e)
        {
            string encoded = Algorism.DESEnStrHex("YOUR_KEY", "abcdefg_示例公司");
            ShowInformation(encoded);

            string decoded = Algorism.DESDeStrHex("YOUR_KEY", encoded);
            ShowInformation(decoded);
        }

        private void btnPayTest_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Runs 100000 sequential connect, send and receive cycles on the calling thread against
        /// service 88888, sending the current date-time string. It then shows elapsed seconds and
        /// successes joined by ';'.
        /// </summary>
        private void btnQuery3_Click(object sender, RoutedEventArgs e)
        {
            int testCount = 0;
            System.DateTime old = System.DateTime.Now;

            for (int i = 0; i < 100000; ++i)
            {
                using (HSCommClient commClient = new HSCommClient())
                {
                    commClient.ProtocolType = HSProtocolType.TCP;
                    commClient.ServerAddr = HSCommClient.CommHeadParams["Address"];
                    commClient.Port = 8888;
                    commClient.SendTimeout = 60;
                    commClient.ReceiveTimeout = 120;

                    if (commClient.Connect())
                    {
                        commClient.SendParam["SaveToDb"] = "0";

                        if (commClient.Send(88888,DateUtils.GetStrDateTime()) == DoResult.SUCCESS)
                        {
                            byte[] receivedBuf;
                            if (commClient.Receive(out receivedBuf) == DoResult.SUCCESS)
                            {
                                testCount++;
                            }
                        }
                    }
                }
            }

            // The later time is passed first, with the Second unit, so the result is elapsed whole
            // seconds.
            int diff = DateUtils.GetTimeDiff(System.DateTime.Now, old, (int)AppService.WorkTime.TimeUnitEnum.Second);
            
            this.ShowInformation(diff.ToString() + ";" + testCount.ToString());
        }

        /// <summary>
        /// Same loop as btnQuery3 but over HTTP POST with a form body of ServiceNo=88888. An
        /// iteration counts once the response body has been read; the text itself is not used.
        /// </summary>
        private void btnQuery4_Click(object sender, RoutedEventArgs e)
        {
            int testCount = 0;
            System.DateTime old = System.DateTime.Now;

            for (int i = 0; i < 100000; ++i)
            {
                System.Net.HttpWebRequest req = System.Net.WebRequest.Create("http://localhost:38745/TestPage.aspx") as System.Net.HttpWebRequest;
                req.Method = "post";
                req.ContentType = "application/x-www-form-urlencoded;charset=utf-8";     //采取POST方式必须加的header，如果改为GET方式的话就去掉这句话即可   

                string param = string.Format("ServiceNo={0}", 88888);

                byte[] postData = System.Text.Encoding.UTF8.GetBytes(param);                     //编码，尤其是汉字，事先要看下抓取网页的编码方式   
                // HttpWebRequest needs ContentLength set before GetRequestStream is called, hence
                // this order.
                req.ContentLength = postData.Length;                                     //设置POST数据长度   
                using (System.IO.Stream newStream = req.GetRequestStream())
                {
                    newStream.Write(postData, 0, postData.Length);                             //把数据POST给WEB服务器   
                }

                // 获取响应内容   
                using (var response = req.GetResponse() as System.Net.HttpWebResponse)
                {
                    string returnMsg = new System.IO.StreamReader(response.GetResponseStream()).ReadToEnd();
                    testCount++;
                }                        
            }

            int diff = DateUtils.GetTimeDiff(System.DateTime.Now, old, (int)AppService.WorkTime.TimeUnitEnum.Second);
            
            this.ShowInformation(diff.ToString() + ";" + testCount.ToString());
        }

        /// <summary>
        /// Totals shared by the TestService workers; totalCount is also used by TestSendGPS. Both
        /// update it under lock(this).
        /// </summary>
        private int totalCount = 0;
        private double totalDiff = 0;
        private double totalDiff2 = 0;
        private double totalDiff3 = 0;

        /// <summary>
        /// The button stays disabled until the counter reaches 10, and the totals are reset before
        /// the 10 workers are queued.
        /// </summary>
        private void btnQuery5_Click(object sender, RoutedEventArgs e)
        {
            this.btnQuery5.IsEnabled = false;
            totalCount = 0;
            totalDiff = 0;
            totalDiff2 = 0;
            totalDiff3 = 0;

            for (int i = 0; i < 10; ++i)
            {
                ThreadPool.QueueUserWorkItem((new WaitCallback(this.TestService)), null);
            }
        }

        /// <summary>
        /// Performs one round trip to service 88888. On success it adds the reply's diff, diff2 and
        /// diff3 values to the shared totals. totalCount reaches 10, and the button comes back,
        /// only when all 10 workers succeed.
        /// </summary>
        private void TestService(Object state)
        {
            using (HSCommClient commClient = new HSCommClient())
            {
                commClient.ProtocolType = HSProtocolType.TCP;

                commClient.ServerAddr = HSCommClient.CommHeadParams["Address"];
                commClient.Port = 8888;
                commClient.SendTimeout = 600;
                commClient.ReceiveTimeout = 1200;

                if (commClient.Connect())
                {
                    commClient.SendParam["SaveToDb"] = "0";

                    if (commClient.Send(88888, DateUtils.GetStrDateTime()) == DoResult.SUCCESS)
                    {
                        byte[] receivedBuf;
                        if (commClient.Receive(out receivedBuf) == DoResult.SUCCESS)
                        {
                            lock (this)
                            {
                                totalCount++;
                                totalDiff += DbValueConvert.ToDouble(commClient.ReceivedParam["diff"]);
                                totalDiff2 += DbValueConvert.ToDouble(commClient.ReceivedParam["diff2"]);
                                totalDiff3 += DbValueConvert.ToDouble(commClient.ReceivedParam["diff3"]);

                                // The label update runs while the worker still holds the lock, so
                                // the four totals it reads belong together.
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    if (this.totalCount == 10)
                                    {
                                        this.btnQuery5.IsEnabled = true;
                                    }

                                    this.lblLoginPrompt.Text = String.Format("{0}；{1}；{2}；{3}", totalCount, totalDiff, totalDiff2, totalDiff3);
                                }));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resets only totalCount, disables the button and queues 100 TestSendGPS workers on the
        /// shared counter.
        /// </summary>
        private void btnQuery6_Click(object sender, RoutedEventArgs e)
        {
            this.btnQuery6.IsEnabled = false;
            totalCount = 0;

            for (int i = 0; i < 100; ++i)
            {
                ThreadPool.QueueUserWorkItem((new WaitCallback(this.TestSendGPS)), null);
            }
        }

        /// <summary>
        /// Reads a binary file and splits it into frames at each byte equal to 19; the separator is
        /// not sent. Each frame is sent and a reply awaited on one connection, and this repeats
        /// over the whole file 10000 times. IsIncludeParam is set false before connecting.
        /// </summary>
        private void TestSendGPS(Object state)
        {
            using (HSCommClient commClient = new HSCommClient())
            {
                commClient.ProtocolType = HSProtocolType.TCP;
                commClient.ServerAddr = HSCommClient.CommHeadParams["Address"];
                commClient.Port = 8100;
                commClient.IsIncludeParam = false;

                if (commClient.Connect())
                {
                    List<byte> buf = new List<byte>();
                    var fileBuf = System.IO.File.ReadAllBytes(@"E:\DorsavoSoft\Temp\GPSData2.bin");

                    for (int i=0; i<10000; ++i)
                    {
                        int index = 0;

                        // Trace: bytes [a, b, 19, c, 19] send [a, b] and then [c]. Bytes after the
                        // last 19 stay in buf and lead the first frame of the next pass.
                        while (index < fileBuf.Length)
                        {
                            if (fileBuf[index] != 19)
                            {
                                buf.Add(fileBuf[index++]);
                            }
                            else
                            {
                                index++;
                                if (commClient.Send(buf.ToArray()) == DoResult.SUCCESS)
                                {
                                    byte[] receivedBuf;
                                    if (commClient.Receive(out receivedBuf) == DoResult.SUCCESS)
                                    {
                                        lock (this)
                                        {
                                            totalCount++;

                                            Dispatcher.Invoke(new Action(() =>
                                            {
                                                // 100 workers times 10000 passes equals 1000000 only
                                                // when each pass yields one acknowledged frame.
                                                if (this.totalCount == 1000000)
                                                {
                                                    this.btnQuery6.IsEnabled = true;
                                                }
                                            }));
                                        }
                                    }
                                }

                                // The frame buffer is cleared after every separator, whether or
                                // not the send or receive succeeded.
                                buf.Clear();
                            }
                        }
                    }
                }
            }
        }
    }
}
