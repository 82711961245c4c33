/*
 * Keeps one copy of the updater running: a named mutex decides whether this process opens the main
 * window or brings an existing updater window forward, showing a warning if that fails, then
 * exits.
 */
using System;
using System.Threading;
using System.Windows;
using Dorsavo.Windows;

namespace Dorsavo.Client.Upgrade {
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application {
        private static Mutex _mutex;    //held while the updater runs, so a second start finds it

        public App()
            : base() {
            this.ShutdownMode = ShutdownMode.OnMainWindowClose;
        }
        protected override void OnStartup(StartupEventArgs e) {
            bool bIsNew = false;
            // bIsNew is false when another process already created this named mutex.
            _mutex = new Mutex(true, "Dorsavo.Client.Upgrade", out bIsNew);
            try {
                if (bIsNew) {
                    this.StartupUri = new Uri("MainWindow.xaml", UriKind.Relative);
                    base.OnStartup(e);
                }
                else {
                    // The title must match the running window's caption exactly, or the lookup
                    // finds nothing.
                    IntPtr hwnd = WindowsApi.FindWindow(null, "Dorsavo 系统更新");
                    bool bResult = false;
                    if (hwnd != IntPtr.Zero) {
                        if (WindowsApi.IsIconic(hwnd)) bResult = WindowsApi.ShowWindowAsync(hwnd, (int)WindowsApi.ShowWindowType.SW_RESTORE);
                        else if (WindowsApi.IsWindowVisible(hwnd)) bResult = WindowsApi.SetForegroundWindow(hwnd);
                    }
                    // A hidden or missing window leaves bResult false, so the user still gets
                    // feedback.
                    if (!bResult) MessageBox.Show("更新程序已经运行！", "Dorsavo 系统更新", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            finally {
                // In finally, so the second copy shuts down even if the code above throws.
                if (!bIsNew) this.Shutdown();
            }
        }
    }
}
