using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Dorsavo.HotService;
using Dorsavo.Serializers;
using Dorsavo.Utils;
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
            Assert.True(client.Connect());
            return client;
        }

        [Fact]
        public void ExchangesGZipAndDesBodies()
        {
            string value = "默认值 " + Guid.NewGuid();
            using (CommClient client = Connected())
            {
                client.CompressMode = CompressMode.GZip;
                client.EncryptMode = EncryptMode.DES;
                var call = new List<object> { "", "GlobalService", "GetSysParam",
                    new[] { typeof(int).FullName, typeof(string).FullName }, new object[] { 77, value } };
                Assert.Equal(0, client.Send(1100, StoreBase.ToBytes(call, false)));
                byte[] reply;
                Assert.Equal(0, client.Receive(out reply));

                Assert.Equal("DES", client.ReceivedParam[CommAssistant.PARAM_ENCRYPTMODE]);
                var result = (List<object>)StoreBase.FromBytes(reply);
                Assert.Equal(true, result[0]);
                Assert.Equal(value, result[1]);
            }
        }

        [Fact]
        public void UpgradeListAndChunkedDownloadFetchTheFile()
        {
            string path = Path.Combine(_server.UpgradeDir, "Business", "Big.dll");
            using (CommClient client = Connected())
            {
                client.SendParam["FuncNo"] = "1000";
                Assert.Equal(0, client.Send(1000, string.Empty));
                byte[] list;
                Assert.Equal(0, client.Receive(out list));

                var stream = new MemoryStream(list);
                Assert.Equal(2, StoreBase.ReadValue(stream, 0));
                StoreBase.ReadValue(stream, (short)0);
                Assert.Equal("Business/Big.dll", StoreBase.ReadValue(stream, string.Empty));
                Assert.Equal(Algorism.MD5FileStr(path), StoreBase.ReadValue(stream, string.Empty));
                Assert.Equal(new FileInfo(path).Length, StoreBase.ReadValue(stream, 0L));
            }

            var fetched = new MemoryStream();
            using (CommClient client = Connected())
            {
                client.SendParam["FuncNo"] = "2000";
                client.SendParam["FileName"] = "Business/Big.dll";
                int replies = 0;
                bool fileOver = false;
                while (!fileOver && replies++ < 10)
                {
                    client.SendParam["Position"] = fetched.Length.ToString();
                    Assert.Equal(0, client.Send(1000, string.Empty));
                    byte[] chunk;
                    Assert.Equal(0, client.Receive(out chunk));
                    fetched.Write(chunk, 0, chunk.Length);
                    fileOver = bool.Parse(client.ReceivedParam["FileOver"]);
                }
                Assert.True(replies > 1);
            }
            Assert.Equal(File.ReadAllBytes(path), fetched.ToArray());
        }

        [Fact]
        public void NonOkStatusBecomesLastException()
        {
            using (CommClient client = Connected())
            {
                client.SendParam["FuncNo"] = "2000";
                client.SendParam["FileName"] = "../outside.txt";
                client.SendParam["Position"] = "0";
                Assert.Equal(0, client.Send(1000, string.Empty));
                byte[] reply;
                Assert.Equal(404, client.Receive(out reply));

                var ex = Assert.IsType<TelleraException>(client.LastException);
                Assert.True(ex.IsServerError);
                Assert.Contains("不存在", ex.Message);
            }
        }

        [Fact]
        public void NothingListeningGivesAnErrorNotAHang()
        {
            var watch = Stopwatch.StartNew();
            using (CommClient client = NewClient(AppServerFixture.FreePort()))
            {
                Assert.False(client.Connect());
                Assert.Equal(-1, client.LastStatusCode);
                Assert.IsType<TelleraException>(client.LastException);
                Assert.NotEqual(0, client.Send(1100, string.Empty));
            }
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(15));
        }
    }
}
