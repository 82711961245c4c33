using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Dorsavo.Tests.Comm
{
    /// <summary>One application server stand-in for the test classes of this collection, which run one
    /// after the other (the client's server address is process-wide).</summary>
    [CollectionDefinition("AppServer")]
    public class AppServerCollection : ICollectionFixture<AppServerFixture> { }

    /// <summary>Starts the application server stand-in on a free loopback port, serving a temporary
    /// upgrade folder, and stops it when the tests are done.</summary>
    public sealed class AppServerFixture : IDisposable
    {
        public readonly int Port;
        public readonly string UpgradeDir;
        readonly Process _process;

        public AppServerFixture()
        {
            Port = FreePort();
            UpgradeDir = Path.Combine(Path.GetTempPath(), "appserver-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(UpgradeDir);

            _process = ProcessRunner.StartProgram("AppServer.exe", Port + " \"" + UpgradeDir + "\"");
            var watch = Stopwatch.StartNew();
            while (!IsListening(Port))
            {
                if (_process.HasExited || watch.Elapsed > TimeSpan.FromSeconds(30))
                    throw new InvalidOperationException("AppServer did not start.");
                Thread.Sleep(100);
            }
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static bool IsListening(int port)
        {
            try
            {
                using (var client = new TcpClient())
                {
                    client.Connect(IPAddress.Loopback, port);
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            if (!_process.HasExited) _process.Kill();
            _process.WaitForExit(10000);
            _process.Dispose();
            Directory.Delete(UpgradeDir, true);
        }
    }
}
