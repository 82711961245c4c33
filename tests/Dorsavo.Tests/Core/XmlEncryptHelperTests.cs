/*
 * Encrypts a plain XML config file in place, then checks that the key name no longer appears, that
 * encrypting again leaves the file unchanged, and that decrypting restores the exact original
 * text. The file is made read-only first, so encryption has to work despite that attribute.
 */
using System;
using System.IO;
using Dorsavo.Serializers;
using Xunit;

namespace Dorsavo.Tests.Core
{
    public class XmlEncryptHelperTests
    {
        [Fact]
        public void EncryptsAConfigFileAndReadsItBack()
        {
            string content = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<configuration>\r\n  <add key=\"ServerAddr\" value=\"127.0.0.1\" />\r\n</configuration>";
            string file = Path.Combine(Path.GetTempPath(), "enc-" + Guid.NewGuid().ToString("N") + ".config");
            File.WriteAllText(file, content);
            File.SetAttributes(file, FileAttributes.ReadOnly);
            try
            {
                XmlEncryptHelper.TryEncryptXmlFile(file);
                string encrypted = File.ReadAllText(file);
                XmlEncryptHelper.TryEncryptXmlFile(file);

                Assert.DoesNotContain("ServerAddr", encrypted);
                Assert.Equal(encrypted, File.ReadAllText(file));
                Assert.Equal(content, XmlEncryptHelper.TryDecryptXmlContent(file));
            }
            finally
            {
                // Read-only is cleared first, or File.Delete could refuse the file and leave it in
                // the temp folder.
                File.SetAttributes(file, FileAttributes.Normal);
                File.Delete(file);
            }
        }
    }
}
