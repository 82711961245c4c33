/*
 * Tests the client upgrader. AppConfig reads server address and port from the client config in the
 * start directory, and a first command-line argument of the form address:port replaces only the
 * current values, not the saved ones. AutoUpgrader is pointed at a separate AppServer process that
 * serves a temporary folder, and must download only the files whose MD5 differs from the local
 * copy, or that have no local copy, into the $$Temp folder. Both tests write into the shared start
 * directory, so their finally blocks restore or delete everything they created.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Dorsavo.Client.Upgrade;
using Dorsavo.Client.Upgrade.Utils;
using Dorsavo.Common;
using Dorsavo.Tests.Comm;
using Xunit;

namespace Dorsavo.Tests.Entry
{
    public class UpgraderTests
    {
        [Fact]
        public void AppConfigReadsTheClientConfigAndTheFirstArgumentWins()
        {
            string cfgPath = Path.Combine(ClientEntry.StartDir, "Dorsavo.Client.Entry.config");
            // The existing config is kept so the finally block can put it back instead of leaving
            // the test's version behind.
            string saved = File.Exists(cfgPath) ? File.ReadAllText(cfgPath) : null;
            File.WriteAllText(cfgPath, "<configuration><appSettings>" +
                "<add key=\"ServerAddr\" value=\"localhost\" /><add key=\"ServerPort\" value=\"9100\" />" +
                "</appSettings></configuration>");
            try
            {
                // With a null argument list only the file's values count.
                Assert.True(AppConfig.ReadFromFile(null));
                Assert.Equal("localhost", AppConfig.CurrServerAddr);
                Assert.Equal(9100, AppConfig.CurrServerPort);

                Assert.True(AppConfig.ReadFromFile(new[] { "127.0.0.1:8123" }));
                Assert.Equal("127.0.0.1", AppConfig.CurrServerAddr);
                Assert.Equal(8123, AppConfig.CurrServerPort);
                // the address given on the command line is not the saved one
                Assert.Equal("localhost", AppConfig.ServerAddr);
                Assert.Equal(9100, AppConfig.ServerPort);
            }
            finally
            {
                if (saved == null) File.Delete(cfgPath);
                else File.WriteAllText(cfgPath, saved);
            }
        }

        [Fact]
        public void DownloadsOnlyTheFilesWhoseMd5DiffersFromTheServerList()
        {
            string part = "upg-" + Guid.NewGuid().ToString("N");
            string serverDir = Path.Combine(Path.GetTempPath(), part + "-server");
            // The local copy lies under the start directory, where the upgrader compares files;
            // the server serves a folder of the same name, so both sides share the relative path
            // part/name.
            string localDir = Path.Combine(ClientEntry.StartDir, part);
            string tempDir = Path.Combine(ClientEntry.StartDir, "$$Temp");
            Directory.CreateDirectory(Path.Combine(serverDir, part));
            Directory.CreateDirectory(localDir);
            // same.txt matches, changed.txt differs in content and added.txt exists only on the
            // server, so exactly two files should be fetched.
            File.WriteAllText(Path.Combine(serverDir, part, "same.txt"), "same");
            File.WriteAllText(Path.Combine(serverDir, part, "changed.txt"), "new content");
            File.WriteAllText(Path.Combine(serverDir, part, "added.txt"), "added");
            File.WriteAllText(Path.Combine(localDir, "same.txt"), "same");
            File.WriteAllText(Path.Combine(localDir, "changed.txt"), "old content");

            int port = AppServerFixture.FreePort();
            // The server is given its port and the folder it serves.
            Process server = ProcessRunner.StartProgram("AppServer.exe", port + " \"" + serverDir + "\"");
            try
            {
                // The upgrade starts only once the port accepts connections, or the first request
                // could fail while the server is still starting.
                WaitForListening(port, server);
                AutoUpgrader.ServerAddr = "127.0.0.1";
                AutoUpgrader.Port = port;
                var upgrader = new AutoUpgrader();
                var downloaded = new List<string>();
                // Only finished files, at 100 percent, are recorded; names arrive as folder/file
                // with a forward slash.
                upgrader.FileProgress += (count, name, size, per) => { if (per == 100) downloaded.Add(name); };

                // Under Mono the run stops where the downloaded files are put in place (that needs WPF);
                // the choice and the download come before it.
                Record.Exception(() => upgrader.BeginUpgrade());

                // Sorted because the order of downloads is not part of what is checked.
                downloaded.Sort();
                Assert.Equal(new[] { part + "/added.txt", part + "/changed.txt" }, downloaded.ToArray());
                Assert.Equal("new content", File.ReadAllText(Path.Combine(tempDir, part, "changed.txt")));
                Assert.False(File.Exists(Path.Combine(tempDir, part, "same.txt")));
            }
            finally
            {
                // IsRunning is static, so it is cleared here for any later test in the same
                // process.
                AutoUpgrader.IsRunning = false;
                if (!server.HasExited) server.Kill();
                server.WaitForExit(10000);
                Directory.Delete(serverDir, true);
                Directory.Delete(localDir, true);
                if (Directory.Exists(tempDir)) Directory.Delete(tempDir, true);
            }
        }

        /// <summary>
        /// Polls the port every 100 ms until a TCP connect succeeds, and throws once the server
        /// process has exited or 30 seconds have passed.
        /// </summary>
        static void WaitForListening(int port, Process server)
        {
            var watch = Stopwatch.StartNew();
            while (true)
            {
                try
                {
                    using (var client = new TcpClient())
                    {
                        client.Connect("127.0.0.1", port);
                        // A successful connect is all that is needed; the using block closes the
                        // connection at once.
                        return;
                    }
                }
                catch (SocketException)
                {
                    if (server.HasExited || watch.Elapsed > TimeSpan.FromSeconds(30))
                        throw new InvalidOperationException("AppServer did not start.");
                    Thread.Sleep(100);
                }
            }
        }
    }
}
