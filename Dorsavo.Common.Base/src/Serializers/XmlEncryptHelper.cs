/*
 * Encrypts XML files in place with Algorism's DES helpers and reads them back. An encrypted file
 * has a first line equal to a fixed flag string, followed by the encrypted content. Files that
 * already start with the flag are skipped, so encrypting twice changes nothing, and files without
 * the flag are decrypted as plain text.
 */
using System;
using System.IO;
using Dorsavo.Utils;

namespace Dorsavo.Serializers
{
    /// <summary>
    /// Xml加解密帮助类
    /// </summary>
    public static class XmlEncryptHelper
    {
        private static readonly string _xmlKeyStr;
        private static readonly string _xmlFlagStr;

        static XmlEncryptHelper()
        {
            _xmlKeyStr = "<XMLKEY>";
            _xmlFlagStr = "dorsavo-xml";
        }

        #region Public Members

        /// <summary>
        /// 加密Xml文件
        /// </summary>
        /// <param name="filePath"></param>
        public static void TryEncryptXmlFile(string filePath)
        {
            string contentString;
            using (var sr = new StreamReader(filePath, true))
            {
                // Only the first line is checked, and this reader is closed before the file is
                // rewritten below.
                if (sr.ReadLine() == _xmlFlagStr)
                {
                    return;
                }
            }
            contentString = File.ReadAllText(filePath);

            var fileAttr = File.GetAttributes(filePath);
            // Clears the read-only attribute so the writer below can overwrite the file; it is not
            // set back afterwards.
            if ((fileAttr & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)  //只读文件要设置为可修改
            {
                File.SetAttributes(filePath, fileAttr & ~FileAttributes.ReadOnly);
            }

            var str = Algorism.DESEnString(_xmlKeyStr, contentString);

            using (var sr = new StreamWriter(filePath, false))
            {
                // The flag must be the first line, since both methods recognise encrypted files
                // only by that line.
                sr.WriteLine(_xmlFlagStr);
                sr.Write(str);
            }
        }

        /// <summary>
        /// 尝试解密Xml
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static string TryDecryptXmlContent(string filePath)
        {
            using (var sr = new StreamReader(filePath, true))
            {
                if (sr.ReadLine() == _xmlFlagStr)
                {
                    var str = sr.ReadToEnd();
                    // Trailing NUL characters are stripped from the decrypted text.
                    return Algorism.DESDeString(_xmlKeyStr, str).TrimEnd('\0');
                }
            }

            // A fresh reader starts from the beginning, so the returned text includes the first
            // line that the check consumed.
            using (var sr = new StreamReader(filePath, true))
            {
                return sr.ReadToEnd();
            }
        }

        #endregion  //Public Members
    }
}
