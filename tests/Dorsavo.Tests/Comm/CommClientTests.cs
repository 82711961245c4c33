using System;
using System.Collections.Generic;
using System.Diagnostics;
using Dorsavo.HotService;
using Dorsavo.Serializers;
using Xunit;

namespace Dorsavo.Tests.Comm
{
    [Collection("AppServer")]
    public class CommClientTests
    {
        readonly AppServerFixture _server;

        public CommClientTests(AppServerFixture server)
        {
            _server = server;
        }

        static CommClient NewClient(int port)
        {
            return new CommClient { ServerAddr = "127.0.0.1", Port = port, SendTimeout = 10, ReceiveTimeout = 10 };
        }

        CommClient Connected()
        {
            CommClient client = NewClient(_server.Port);
            // Every test that uses a connected client stops here if the connect fails, before any
            // send.
            Assert.True(client.Connect());
            return client;
        }

        [Fact]
        public void ExchangesGZipAndDesBodies()
        {
            string value = "默认值 " + Guid.NewGuid();
            using (CommClient client = Connected())
            {
                // The modes are set after connecting and before Send, so this request's body is
                // compressed and encrypted.
                client.CompressMode = CompressMode.GZip;
                client.EncryptMode = EncryptMode.DES;
                // The call has five items: an empty string, the service class, the method, the
                // parameter type names, then the arguments. This is the shape
                // LedgerRecordSaveTests also serializes.
                var call = new List<object> { "", "GlobalService", "GetSysParam",
                    new[] { typeof(int).FullName, typeof(string).FullName }, new object[] { 77, value } };
                // Function 1100 carries the serialized call; Send and Receive return 0 when they
                // succeed.
                Assert.Equal(0, client.Send(1100, StoreBase.ToBytes(call, false)));
                byte[] reply;
                Assert.Equal(0, client.Receive(out reply));

                // The reply's parameters show the server also answered with DES.
                Assert.Equal("DES", client.ReceivedParam[CommAssistant.PARAM_ENCRYPTMODE]);
                var result = (List<object>)StoreBase.FromBytes(reply);
                Assert.Equal(true, result[0]);
                // The Guid makes the string new on each run, so only this call's second argument
                // can match result[1].
                Assert.Equal(value, result[1]);
            }
        }

        [Fact]
        public void NonOkStatusBecomesLastException()
        {
            using (CommClient client = Connected())
            {
                client.SendParam["FuncNo"] = "2000";
                // The file name reaches above the served folder, and the server answers 404 rather
                // than a file.
                client.SendParam["FileName"] = "../outside.txt";
                client.SendParam["Position"] = "0";
                Assert.Equal(0, client.Send(1000, string.Empty));
                byte[] reply;
                Assert.Equal(404, client.Receive(out reply));

                // A non-OK status gives Receive that status and leaves a TelleraException marked
                // as a server error.
                var ex = Assert.IsType<TelleraException>(client.LastException);
                Assert.True(ex.IsServerError);
                Assert.Contains("不存在", ex.Message);
            }
        }

        [Fact]
        public void NothingListeningGivesAnErrorNotAHang()
        {
            var watch = Stopwatch.StartNew();
            // FreePort returns a port that was just released, so nothing listens on it.
            using (CommClient client = NewClient(AppServerFixture.FreePort()))
            {
                Assert.False(client.Connect());
                // A failed connect records status -1 and an exception instead of throwing.
                Assert.Equal(-1, client.LastStatusCode);
                Assert.IsType<TelleraException>(client.LastException);
                Assert.NotEqual(0, client.Send(1100, string.Empty));
            }
            // The 15-second bound covers connect and send together, checking that the timeouts end
            // the attempt.
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(15));
        }
    }
}
