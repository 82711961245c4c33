/*
 * Checks the client folder the build produces beside the tests. The entry config must point at the
 * local server on port 8000, the upgrader, default skin and business plugins must be in place, and
 * the restarter embedded as a resource in the entry exe must equal the built restarter file byte
 * for byte.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Xunit;

namespace Dorsavo.Tests.Entry
{
    public class ClientFolderTests
    {
        [Fact]
        public void TheBuildLaysOutARunnableClientFolder()
        {
            // tests/Dorsavo.Tests/bin/<configuration>/net48 -> Dorsavo.Client.Entry/bin/<configuration>/net48
            DirectoryInfo testDir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            string configuration = testDir.Parent.Name;
            // Five parents up from tests/Dorsavo.Tests/bin/<configuration>/net48 is the folder
            // holding both tests and Dorsavo.Client.Entry; the configuration name is reused, so a
            // Debug test run checks the Debug client.
            string root = testDir.Parent.Parent.Parent.Parent.Parent.FullName;
            string client = Path.Combine(root, "Dorsavo.Client.Entry", "bin", configuration, "net48");

            // Every add element becomes a key/value pair; a key that appears twice would make
            // ToDictionary throw.
            var settings = XDocument.Load(Path.Combine(client, "Dorsavo.Client.Entry.config")).Descendants("add")
                .ToDictionary(e => (string)e.Attribute("key"), e => (string)e.Attribute("value"));
            Assert.Equal("127.0.0.1", settings["ServerAddr"]);
            Assert.Equal("8000", settings["ServerPort"]);

            Assert.True(File.Exists(Path.Combine(client, "Dorsavo.Client.Upgrade.exe")));
            Assert.True(File.Exists(Path.Combine(client, "Skins", "Dorsavo.Skin.Default.dll")));
            foreach (string plugin in new[] { "Dorsavo.Platform.SysMng", "Dorsavo.Platform.Designer",
                "Dorsavo.CarSteward.Business", "Dorsavo.CarSteward.StandingBook" })
            {
                // The plugin name is passed as the message, so a failure names the missing dll.
                Assert.True(File.Exists(Path.Combine(client, "Business", plugin + ".dll")), plugin);
            }

            // the restarter that an upgrade writes out is the one Dorsavo.Client.Restart builds, and it lies beside the exe too
            Assembly entry = Assembly.LoadFrom(Path.Combine(client, "Dorsavo.Client.Entry.exe"));
            // The resource is read through the Resources class's non-public static property, with
            // null as the target because no instance is needed.
            PropertyInfo restarter = entry.GetType("Dorsavo.Client.Entry.Properties.Resources")
                .GetProperty("Dorsavo_Client_Restart", BindingFlags.Static | BindingFlags.NonPublic);
            Assert.Equal(File.ReadAllBytes(Path.Combine(client, "Dorsavo.Client.Restart.exe")), (byte[])restarter.GetValue(null));
        }
    }
}
