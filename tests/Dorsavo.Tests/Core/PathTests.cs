/*
 * These tests check that a ".." step removes one folder from the base path. The paths are built
 * with the platform separator, so the test holds on Windows and Unix alike.
 */
using System.IO;
using Dorsavo.Utils;
using Xunit;

namespace Dorsavo.Tests.Core
{
    public class PathTests
    {
        [Fact]
        public void ParentStepsKeepTheBasePathsRoot()
        {
            char sep = Path.DirectorySeparatorChar;
            string basePath = sep + "data" + sep + "app" + sep + "bin";
            string relative = ".." + sep + "conf" + sep + "client.xml";

            // "data/app/bin" plus "../conf/client.xml" drops "bin" and keeps the leading
            // separator.
            Assert.Equal(sep + "data" + sep + "app" + sep + "conf" + sep + "client.xml", StringUtils.GetAbsolutePathFile(basePath, relative));
        }
    }
}
