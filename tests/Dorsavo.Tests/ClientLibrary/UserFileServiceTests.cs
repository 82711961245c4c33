/*
 * These tests check that a download paused through its progress callback can be resumed from the
 * last position and still yield the whole uploaded file. The constructor points the process-wide
 * client address at the fixture's server port before each test.
 */
using System;
using System.IO;
using System.Linq;
using Dorsavo.HotService;
using Dorsavo.Tests.Comm;
using Xunit;

namespace Dorsavo.Tests.ClientLibrary
{
    /// <summary>The cloud disk's transfers (UserFileService) against the application server stand-in.</summary>
    [Collection("AppServer")]
    public class UserFileServiceTests
    {
        public UserFileServiceTests(AppServerFixture server)
        {
            HSCommClient.CommHeadParams["Address"] = "127.0.0.1";
            HSCommClient.CommHeadParams["Port"] = server.Port.ToString();
        }

        [Fact]
        public void PausedDownloadResumesToTheWholeFile()
        {
            // The download comes in replies of 1024 bytes; the transfer list pauses by returning true
            // from the callback and resumes from the position it last saw.
            byte[] content = Enumerable.Range(0, 3000).Select(i => (byte)(i % 251)).ToArray();
            string dir = Path.Combine(Path.GetTempPath(), "userfile-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string source = Path.Combine(dir, "source.bin");
            string target = Path.Combine(dir, "target.bin");
            // A fresh name keeps runs from colliding in the server's "Tests" folder.
            string name = Guid.NewGuid().ToString("N") + ".bin";
            File.WriteAllBytes(source, content);
            try
            {
                UserFileService.UploadFile(source, name, false, "Tests");
                long position = 0;

                UserFileService.DownloadFile(target, name, false, "Tests", 0, (size, current) => { position = current; return true; });
                // A paused download leaves no target file behind.
                Assert.False(File.Exists(target));

                UserFileService.DownloadFile(target, name, false, "Tests", position, null);
                Assert.Equal(content, File.ReadAllBytes(target));
            }
            finally
            {
                // The delete runs in finally, so a failing assert does not leave the upload on the
                // server.
                UserFileService.DeleteFile(name, false, "Tests");
                Directory.Delete(dir, true);
            }
        }
    }
}
