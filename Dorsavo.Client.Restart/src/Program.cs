/*
 * Restarts a program once another process has ended. It waits for the process whose ID is the
 * first argument, asking its main window to close and killing it after ten rounds. It then runs
 * each "$$*.bat" script under the executable's folder, searching again until none are found. Last,
 * it starts the executable from the second argument with the optional third argument, and any
 * escaping exception is shown in an error box.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using System.Diagnostics;

namespace Dorsavo.Client.Restar
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Without a process ID there is nothing to wait for, so the program exits silently.
            if (args == null || args.Length == 0)
                return;

            try
            {
                Process mainProcess = null;
                // A non-numeric ID or a process that has already ended throws here; the error is
                // swallowed and mainProcess stays null, so the wait loop is skipped.
                try
                {
                    mainProcess = Process.GetProcessById(int.Parse(args[0]));
                }
                catch
                { 
                }

                string mainExe = args.Length > 1 ? args[1] : string.Empty;
                if (string.IsNullOrEmpty(mainExe))
                    return;

                string mainArg = args.Length > 2 ? args[2] : string.Empty;

                try
                {
                    int tryCloseMainAppTime = 0;
                    while (mainProcess != null)
                    {
                        Thread.Sleep(1000);
                        // Exit is confirmed twice, one second apart, before the handle is
                        // released.
                        if (mainProcess.HasExited)
                        {
                            Application.DoEvents();
                            Thread.Sleep(1000);
                            if (mainProcess.HasExited)
                            {
                                mainProcess.Dispose();
                                mainProcess = null;
                                break;
                            }
                        }
                        else
                            mainProcess.CloseMainWindow();

                        // Each round sleeps at least one second, so a process that keeps running
                        // is killed after about ten seconds.
                        if (++tryCloseMainAppTime == 10)
                        {
                            mainProcess.Kill();
                            break;
                        }
                    }

                    // Scripts run one at a time and are waited on; the search repeats every second
                    // and ends only when it finds no match.
                    while (true)
                    {
                        string[] files = Directory.GetFiles(Path.GetDirectoryName(mainExe), "$$*.bat", SearchOption.AllDirectories);
                        if (files.Length == 0)
                        {
                            break;
                        }
                        foreach (string file in files)
                        {
                            // A listed file may be gone by its turn, so it is checked again.
                            if (!File.Exists(file))
                                continue;
                            ProcessStartInfo si = new ProcessStartInfo(file);
                            si.WorkingDirectory = Path.GetDirectoryName(file);
                            si.WindowStyle = ProcessWindowStyle.Hidden;
                            try
                            {
                                using (Process script = Process.Start(si))
                                {
                                    if (script != null)
                                        script.WaitForExit();
                                }
                            }
                            catch
                            {
                            }
                        }
                        Thread.Sleep(1000);
                    }
                }
                finally
                {
                    // Being in finally, the restart also happens when waiting or running scripts
                    // throws.
                    Process.Start(mainExe, mainArg);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "重启主程序错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
