using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Dorsavo.AppService;
using Dorsavo.Common;
using Dorsavo.HotService;
using Xunit;

namespace Dorsavo.Tests.Comm
{
    /// <summary>The client's own service calls against the application server stand-in, as the start
    /// path, the home page and the file services make them.</summary>
    [Collection("AppServer")]
    public class AppServerAnswersTests
    {
        public AppServerAnswersTests(AppServerFixture server)
        {
            // xUnit builds the class anew for each test, so the address is set before every test,
            // not once.
            HSCommClient.CommHeadParams["Address"] = "127.0.0.1";
            HSCommClient.CommHeadParams["Port"] = server.Port.ToString();
        }

        [Fact]
        public void StartPathGetsEnterpriseRowFlagsRefreshTimeAndPasswordCheck()
        {
            // Items 2 and 1 of the login result (the user-info dictionary and the returned string)
            // go, in that order, to LoginUserInfo's non-public constructor.
            List<object> login = GlobalService.LoginSystem("admin", "admin", true, false, new Dictionary<string, string>());
            // As the login page makes the logged-in user.
            var user = (LoginUserInfo)Activator.CreateInstance(typeof(LoginUserInfo), BindingFlags.NonPublic | BindingFlags.Instance,
                null, new object[] { login[2], login[1] }, null);

            Assert.Equal("0001", user.EntInfo.EntCode);
            Assert.Equal("示例单位", user.EntInfo.EntName);
            Assert.Equal(0, user.EntInfo.LicType);
            Assert.False(GlobalService.IsRecordMenuLog());
            Assert.Equal(5, ConfigManager.GetRefreshTime());
            Assert.True(UserService.VerifyUserPswd("admin", "admin"));
            Assert.False(UserService.VerifyUserPswd("admin", "wrong"));
        }

        [Fact]
        public void FileFtpServiceKeepsAnUploadAndReadsItBack()
        {
            // A fixed seed of 3 gives the same 1,500,000 bytes on every run.
            var content = new byte[1500000];
            new Random(3).NextBytes(content);
            string fullPath = FileFtpService.NewFullPath(".bin");

            FileFtpService.UploadToServer(fullPath, content, false);
            Assert.True(FileFtpService.ServerFileExists(fullPath));
            byte[] fetched;
            FileFtpService.DownloadFromServer(fullPath, out fetched);
            // Byte arrays are compared element by element, so any byte lost or changed in transfer
            // fails here.
            Assert.Equal(content, fetched);

            FileFtpService.DeleteFromServer(fullPath);
            // After the delete, the existence check must report false for the same path.
            Assert.False(FileFtpService.ServerFileExists(fullPath));
        }
    }
}
