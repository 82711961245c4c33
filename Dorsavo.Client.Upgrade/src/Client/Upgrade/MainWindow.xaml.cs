/*
 * Runs a manual client upgrade from a WPF window. On load it starts any "$$*.bat" scripts found
 * under the start directory. The upgrade button builds an AutoUpgrader and runs BeginUpgrade on a
 * thread-pool thread. Its StateEvent and FileProgress callbacks are sent through the Dispatcher to
 * update the status text, file list and progress bar. The static AutoUpgrader.IsRunning flag is
 * shared state: it blocks closing and repeat clicks, and the cancel button clears it.
 */
using System;
using System.Windows;
using System.Threading;
using System.Diagnostics;
using System.Windows.Media;
using System.Windows.Input;
using Dorsavo.Common;
using Dorsavo.Client.Upgrade.Utils;
using Dorsavo.Utils;

namespace Dorsavo.Client.Upgrade {
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window {
        public MainWindow()
            : base() {
            InitializeComponent();
            this.SelfInit();
        }
        private void SelfInit() {
            ClientEntry.Init();
            AppConfig.ReadFromFile(null);

            this.ShowInTaskbar = true;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.ResizeMode = ResizeMode.CanResize;
            this.Loaded += new RoutedEventHandler(MainWindow_Loaded);
            this.Closing += new System.ComponentModel.CancelEventHandler(MainWindow_Closing);
            this.btnUpgrade.Click += new RoutedEventHandler(BtnUpgrade_Click);
            this.btnClose.Click += new RoutedEventHandler(BtnClose_Click);
        }
        private void MainWindow_Loaded(object sender, RoutedEventArgs e) {
            this.imgDownload.Visibility = Visibility.Hidden;
            this.lblState.Text = "点击“开始更新”检查并下载更新文件";

            // The set remembers scripts already started, compared without case. Each pass rescans
            // the whole tree, so a script that appears after a launch is started too. The loop
            // ends when a scan finds no files or only ones already launched.
            System.Collections.Generic.HashSet<string> launched = new System.Collections.Generic.HashSet<string>(StringComparer.OrdinalIgnoreCase);
            while (true) {
                string[] batList = System.IO.Directory.GetFiles(ClientEntry.StartDir, "$$*.bat", System.IO.SearchOption.AllDirectories);
                if (batList.Length == 0)  break;
                bool started = false;
                foreach (string batFile in batList) {
                    if (!System.IO.File.Exists(batFile)) continue;
                    if (!launched.Add(batFile)) continue;
                    started = true;
                    ProcessStartInfo psi = new ProcessStartInfo(batFile);
                    psi.WorkingDirectory = System.IO.Path.GetDirectoryName(batFile);
                    psi.WindowStyle = ProcessWindowStyle.Hidden;
                    // A script that fails to start is skipped silently, so the rest still run.
                    try {
                        Process.Start(psi);
                    }
                    catch { }
                }
                if (!started) break;
            }
        }
        void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            // The window cannot close while an upgrade is marked running.
            if (AutoUpgrader.IsRunning) {
                e.Cancel = true;
            }
        }
        
        private void BtnUpgrade_Click(object sender, RoutedEventArgs e) {
            // Clicks are ignored while an upgrade is running or exiting. The address and port that
            // AppConfig loaded are copied into AutoUpgrader's statics before each run.
            if (AutoUpgrader.IsRunning || AutoUpgrader.IsExiting) return;
            AutoUpgrader.ServerAddr = AppConfig.ServerAddr;
            AutoUpgrader.Port = AppConfig.ServerPort;
            this.imgDownload.Visibility = Visibility.Visible;
            this.lvFiles.Items.Clear();
            this.lblState.Foreground = new SolidColorBrush(Colors.Black);
            this.pbProgress.Value = 0;
            // The caption also marks the mode: BtnClose_Click treats "取消" as cancel and any other
            // caption as close.
            this.btnClose.Content = "取消";
            AutoUpgrader upgrader = new AutoUpgrader();
            upgrader.IsManual = true;
            upgrader.StateEvent += Upgrader_StateEvent;
            upgrader.FileProgress += Upgrader_FileProgress;
            this.Cursor = Cursors.Wait;
            ThreadPool.QueueUserWorkItem(RunBeginUpgrade, upgrader);
        }

        private void RunBeginUpgrade(object state) {
            AutoUpgrader upgrader = state as AutoUpgrader;
            try {
                upgrader.BeginUpgrade();
            }
            catch (System.Exception ex) {
                // On failure the running flag is cleared here. The message then goes through the
                // normal state handler with Ended, which re-enables the button and restores the
                // cursor.
                AutoUpgrader.IsRunning = false;
                this.Dispatcher.BeginInvoke(new Action(() => {
                    this.lblState.Foreground = new SolidColorBrush(Colors.Red);
                    this.btnClose.Content = "关闭";
                }));
                this.Upgrader_StateEvent(upgrader, CompleteFlag.Ended, "更新提示：" + ex.Message); 
            }
            finally {
                // Runs whether BeginUpgrade returned or threw.
                this.Dispatcher.BeginInvoke(new Action(() => {
                    this.imgDownload.Visibility = Visibility.Hidden;
                }));
            }
        }
        private void Upgrader_StateEvent(AutoUpgrader upgrader, CompleteFlag flag, string state) {
            this.Dispatcher.BeginInvoke(new Action(() => {
                this.lblState.Text = state;
                if (flag == CompleteFlag.Begining) {
                    this.btnUpgrade.IsEnabled = false;
                }
                else if (flag == CompleteFlag.Ended) {
                    this.Cursor = Cursors.Arrow;
                    this.btnUpgrade.IsEnabled = true;
                    this.btnClose.Content = "关闭";
                }
            }));
        }
        /// <summary>
        /// Rows are matched by file name, so repeated reports for one file update its row. Each
        /// report with per at least 100 adds one to the bar, up to totalCount. For example, with
        /// totalCount 3 and Value 2, a 100% report lifts the bar to 3, and later reports leave it
        /// there.
        /// </summary>
        private void Upgrader_FileProgress(int totalCount, string fileName, string sizeStr, int per) {
            this.Dispatcher.BeginInvoke(new Action(() => {
                this.pbProgress.Maximum = totalCount;
                TextValueItem item = null;
                foreach (TextValueItem exItem in this.lvFiles.Items) {
                    if (exItem.Text == fileName) {
                        item = exItem;
                        break;
                    }
                }
                if (item == null) {
                    item = new TextValueItem(fileName);
                    this.lvFiles.Items.Add(item);
                    this.lvFiles.SelectedItem = item;
                    this.lvFiles.ScrollIntoView(item);
                }
                item.Value = sizeStr;
                item.Tag = per.ToString() + "%";
                if (per >= 100 && this.pbProgress.Value < totalCount) this.pbProgress.Value++;
            }));
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e) {
            // Cancel only clears AutoUpgrader.IsRunning, and the window stays open.
            if ((string)this.btnClose.Content == "取消")
                AutoUpgrader.IsRunning = false;
            else
                this.Close();
        }
    }
}
