using System;
using Dorsavo.AppService;
using Dorsavo.HotService;
using Dorsavo.Tests.Comm;
using Xunit;

namespace Dorsavo.Tests.ClientLibrary
{
    /// <summary>The client's service proxies call the application server stand-in through TcpConnector.</summary>
    [Collection("AppServer")]
    public class ServiceProxyTests
    {
        public ServiceProxyTests(AppServerFixture server)
        {
            // The client program puts the configured server address here before the first call.
            HSCommClient.CommHeadParams["Address"] = "127.0.0.1";
            HSCommClient.CommHeadParams["Port"] = server.Port.ToString();
        }

        [Fact]
        public void ServerErrorComesBackAsException()
        {
            // The stand-in fails on a heartbeat without a token and answers with the exception.
            var ex = Assert.Throws<TelleraException>(() => GlobalService.SendHeartbeat(null));
            Assert.Contains("key", ex.Message);
        }
    }
}
