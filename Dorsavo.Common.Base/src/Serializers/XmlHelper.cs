/*
 * Helpers for reading XML definitions. They resolve a relative file name against a directory and
 * read attributes and element text with empty-string defaults. They also turn type names and text
 * into .NET types and values. ToSystemType maps a database type name to a CLR type. The
 * GetSystemValue overloads parse a string into a value of a given type, with GetBoolValue
 * supplying the boolean rules.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;

namespace Dorsavo.Serializers
{
    /// <summary>
    /// Xml辅助类
    /// </summary>
    public static class XmlHelper
    {
        #region Public Static Members

        /// <summary>
        /// 得到绝对路径
        /// </summary>
        /// <param name="currentDir"></param>
        /// <param name="relativeFilename"></param>
        /// <returns></returns>
        public static string GetAbsolutePath(string currentDir, string relativeFilename)
        {
            // Forward slashes become backslashes and one leading backslash is dropped, so
            // "\sub\a.xml" is resolved against currentDir, not the drive root.
            relativeFilename = relativeFilename.Replace('/', '\\');
            if (relativeFilename.StartsWith("\\"))
            {
                relativeFilename = relativeFilename.Substring(1);
            }

            if (Path.IsPathRooted(relativeFilename))
            {
                return relativeFilename;
            }

            // Example: currentDir "C:\a\b\" with "../c/d.xml" gives base "C:\a\b" and
            // "..\c\d.xml"; the loop climbs once to "C:\a", leaving "c\d.xml", and the result is
            // "C:\a\c\d.xml".
            var basePath = currentDir;
            if (basePath.EndsWith("\\"))
            {
                basePath = basePath.Substring(0, basePath.Length - 1);
            }

            // Each leading "..\" climbs one directory; only "..\" segments at the start are
            // consumed, and a single ".\" prefix is removed after them.
            while (relativeFilename.StartsWith("..\\"))
            {
                basePath = Path.GetDirectoryName(basePath);
                relativeFilename = relativeFilename.Substring(3);
            }

            if (relativeFilename.StartsWith(".\\"))
            {
                relativeFilename = relativeFilename.Substring(2);
            }

            return Path.Combine(basePath, relativeFilename);
        }

        #endregion  //Public Static Members

        #region Internal static Members

        internal static string GetXmlAttribute(XmlElement element, string attributeName)
        {
            // Returns an empty string, never null, when the element, its attribute collection or
            // the named attribute is missing.
            var value = string.Empty;
            if (element != null && element.Attributes != null
                && element.Attributes[attributeName] != null)
            {
                value = element.Attributes[attributeName].Value;
            }
            return value;
        }

        internal static string GetXmlAttribute(XElement element, string attributeName)
        {
            var value = string.Empty;
            // Same rule as the XmlElement overload: a missing element or attribute yields an empty
            // string.
            if (element != null && element.HasAttributes
                && element.Attribute(attributeName) != null)
            {
                value = element.Attribute(attributeName).Value;
            }
            return value;
        }

        internal static string GetXmlText(XmlNode element)
        {
            var value = string.Empty;
            // Only the first child's Value is taken, which is the text for a text or CDATA child;
            // an element with no children gives an empty string, and one whose first child is an
            // element gives null.
            if (element != null && element.NodeType == XmlNodeType.Element
                && element.FirstChild != null)
            {
                value = element.FirstChild.Value;
            }
            return value;
        }

        internal static Type ToSystemType(string dbTypeName)
        {
            // The name is matched case-insensitively, so "int32" maps to int; a name that is not a
            // GeneralDbType member makes Enum.Parse throw.
            var dbType = (GeneralDbType)Enum.Parse(typeof(GeneralDbType), dbTypeName, true);
            switch (dbType)
            {
                case GeneralDbType.Boolean:
                    return typeof(bool);
                case GeneralDbType.Int32:
                    return typeof(int);
                case GeneralDbType.Int64:
                    return typeof(long);
                case GeneralDbType.String:
                case GeneralDbType.Text:
                    return typeof(string);
                case GeneralDbType.Decimal:
                    return typeof(decimal);
                case GeneralDbType.DateTime:
                case GeneralDbType.Date:
                    return typeof(DateTime);
                case GeneralDbType.Guid:
                    return typeof(Guid);
                case GeneralDbType.Blob:
                    return typeof(byte[]);
                case GeneralDbType.Geography:
                    return typeof(object);

                // Any other GeneralDbType member falls back to string.
                default:
                    return typeof(string);
            }
        }

        internal static object GetSystemValue(string sysTypeName, string value)
        {
            // Type.GetType returns null for a name it cannot resolve, and the overload below turns
            // that into an ArgumentNullException.
            var sysType = Type.GetType(sysTypeName);
            return GetSystemValue(sysType, value);
        }

        internal static object GetSystemValue(Type sysType, string value)
        {
            if (sysType == null)
            {
                throw new ArgumentNullException("sysTypeName");
            }

            // Numeric and date types are parsed with the current culture and throw on empty or
            // malformed text; for example, Int32 with "42" returns a boxed 42.
            switch (Type.GetTypeCode(sysType))
            {
                case TypeCode.Boolean:
                    return GetBoolValue(value, false);
                case TypeCode.SByte:
                    return sbyte.Parse(value);
                case TypeCode.Byte:
                    return byte.Parse(value);
                case TypeCode.Int16:
                    return short.Parse(value);
                case TypeCode.UInt16:
                    return ushort.Parse(value);
                case TypeCode.Int32:
                    return int.Parse(value);
                case TypeCode.UInt32:
                    return uint.Parse(value);
                case TypeCode.Int64:
                    return long.Parse(value);
                case TypeCode.UInt64:
                    return ulong.Parse(value);
                case TypeCode.Single:
                    return float.Parse(value);
                case TypeCode.Double:
                    return double.Parse(value);
                case TypeCode.Decimal:
                    return decimal.Parse(value);
                case TypeCode.DateTime:
                    return DateTime.Parse(value);
                case TypeCode.Char:
                    // Takes only the first character, so "abc" yields 'a'.
                    return value[0];
                case TypeCode.String:
                    return value;
                // Of the Object types only Guid and byte[] are handled, byte[] from Base64 text;
                // any other type throws TelleraException.
                case TypeCode.Object:
                    if (sysType == typeof(Guid))
                    {
                        return new Guid(value);
                    }

                    if (sysType == typeof(byte[]))
                    {
                        return Convert.FromBase64String(value);
                    }
                    throw new TelleraException($"暂不支持类型{sysType.Name}!");
                default:
                    throw new TelleraException($"暂不支持类型{sysType.Name}!");
            }
        }

        internal static bool GetBoolValue(string boolStr, bool defaultValue)
        {
            // Null or empty text returns the caller's default; GetSystemValue passes false.
            if (string.IsNullOrEmpty(boolStr))
            {
                return defaultValue;
            }

            // XmlConvert accepts "true", "false", "1" and "0" and throws on other text such as
            // "yes".
            return XmlConvert.ToBoolean(boolStr);
        }

        #endregion  //Internal static Members
    }
}
