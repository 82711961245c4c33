using System.Collections.Generic;
using Dorsavo.AppService;
using Dorsavo.HotService;
using Xunit;

namespace Dorsavo.Tests.Comm
{
    [Collection("AppServer")]
    public class LoginSystemTests
    {
        public LoginSystemTests(AppServerFixture server)
        {
            // Where the client's configuration puts the server address (AppConfig).
            HSCommClient.CommHeadParams["Address"] = "127.0.0.1";
            HSCommClient.CommHeadParams["Port"] = server.Port.ToString();
        }

        static List<object> Login(string userId, string pswd, string isEncrypt)
        {
            var context = new Dictionary<string, string> { { "IsEncrypt", isEncrypt } };
            return GlobalService.LoginSystem(userId, pswd, true, false, context);
        }

        [Fact]
        public void AcceptsTheRightPasswordAndItsSavedDigest()
        {
            List<object> result = Login("admin", "admin", "0");

            Assert.Equal(1, result[0]);
            Assert.False(string.IsNullOrEmpty((string)result[1]));
            var userInfo = (Dictionary<string, object>)result[2];
            Assert.Equal("admin", userInfo["USER_ID"]);
            // The USER_PSWD value from the user info, sent with IsEncrypt "1", must also log in.
            Assert.Equal(1, Login("admin", (string)userInfo["USER_PSWD"], "1")[0]);
        }

        [Fact]
        public void RefusesAWrongPasswordWithTheMessage()
        {
            List<object> result = Login("admin", "wrong", "0");

            Assert.Equal(0, result[0]);
            // The message is compared exactly, so the server's wording is part of what is tested.
            Assert.Equal("密码错误！", result[1]);
        }
    }
}
