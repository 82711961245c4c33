using System;
using System.IO;
using Dorsavo.Common;
using Dorsavo.Controls;
using Xunit;

namespace Dorsavo.Tests.ClientLibrary
{
    /// <summary>A class of a business assembly; the test assembly is laid out in Business\ as
    /// Sample.Business.dll, the way the client finds plug-ins by DLL name. (A page class implements
    /// IPageBaseIntf, whose WPF signatures Mono cannot load, so the page check is met by its refusal.)</summary>
    public class SampleBusiRule { }

    public class ClientEntryTests
    {
        static ClientEntryTests()
        {
            // As ClientEntry.Init does at start-up.
            CommonUtils.Init(false, "");
            // The client reads Business\ once, at its first look-up, so the plug-in is laid out first.
            string businessDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Business");
            Directory.CreateDirectory(businessDir);
            File.Copy(typeof(ClientEntryTests).Assembly.Location, Path.Combine(businessDir, "Sample.Business.dll"), true);
        }

        [Fact]
        public void FindsClassByDllAndTypeName()
        {
            // A page address names the type as "Name.xaml"; the DLL name may lack ".dll" and its case.
            Type busiType = ClientEntry.GetBusiClassType("sample.business", "Dorsavo.Tests.ClientLibrary.SampleBusiRule.xaml", false);

            Assert.Equal("SampleBusiRule", busiType.Name);
            // Loaded from the file in Business\, not the test's own copy of the class.
            Assert.NotSame(typeof(SampleBusiRule), busiType);
            Assert.Same(busiType.Assembly, ClientEntry.GetBusiAssembly("Sample.Business.dll"));
        }

        [Fact]
        public void RefusesMissingAssemblyClassOrNonPage()
        {
            var noDll = Assert.Throws<PageNotImplementedException>(() => ClientEntry.GetBusiClassType("No.Such.Business", "Any"));
            Assert.Contains("No.Such.Business.dll", noDll.Message);

            var noClass = Assert.Throws<PageNotImplementedException>(() => ClientEntry.GetBusiClassType("Sample.Business.dll", "Dorsavo.Tests.NoSuchPage"));
            Assert.Contains("Dorsavo.Tests.NoSuchPage", noClass.Message);

            var notPage = Assert.Throws<PageNotImplementedException>(() => ClientEntry.GetBusiClassType("Sample.Business", "Dorsavo.Tests.ClientLibrary.SampleBusiRule"));
            Assert.Contains(typeof(IPageBaseIntf).Name, notPage.Message);
        }
    }
}
