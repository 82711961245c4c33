using Dorsavo.Common;
using Xunit;

namespace Dorsavo.Tests.ClientLibrary
{
    public class ClientStorageTests
    {
        [Fact]
        public void OptionSetIsReadBack()
        {
            // As the version window keeps the last version it showed.
            ClientStorage.SetGlobalOptionValue("LastAppVersion", "2.1.0");

            Assert.Equal("2.1.0", ClientStorage.GetGlobalOptionValue("LastAppVersion", string.Empty));
        }
    }
}
