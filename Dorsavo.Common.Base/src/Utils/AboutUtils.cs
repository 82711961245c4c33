/*
 * Reads descriptive metadata of the process's entry assembly, captured once by the static
 * constructor, and exposes each item as a static string property. Most getters query the
 * assembly's custom attributes on every call and return an empty string when the attribute is
 * absent. The title falls back to a file name instead, and the product name is cached in a field
 * that callers can also overwrite.
 */
using System;
using System.Windows.Forms;
using System.Reflection;
using System.IO;


namespace Dorsavo.Utils
{
    /// <summary>
    /// 获取程序
    /// </summary>
    public static class AboutUtils
    {
        /// <summary>
        /// 应用程序集
        /// </summary>
        private static Assembly _assembly;

        /// <summary>
        /// 应用名称
        /// </summary>
        private static string _productName;

        /// <summary>
        /// Constructor
        /// </summary>
        static AboutUtils()
        {
            //获取应用程序集
            _assembly = Assembly.GetEntryAssembly();
        }

        /// <summary>
        /// 程序集标题
        /// </summary>
        public static string AssemblyTitle
        {
            get
            {
                object[] attributes = _assembly.GetCustomAttributes(
                    typeof(AssemblyTitleAttribute), false);
                if (attributes.Length > 0)
                {
                    AssemblyTitleAttribute titleAttribute =
                        (AssemblyTitleAttribute)attributes[0];
                    // A title attribute that exists but is null, empty or whitespace counts as
                    // missing and falls through to the file-name fallback.
                    if (!string.IsNullOrWhiteSpace(titleAttribute.Title))
                    {
                        return titleAttribute.Title;
                    }
                }
                // The fallback uses the executing assembly, the one containing this class, not the
                // entry assembly; a code base ending in Foo.dll yields Foo.
                return Path.GetFileNameWithoutExtension(
                    Assembly.GetExecutingAssembly().CodeBase);
            }
        }

        /// <summary>
        /// 描述
        /// </summary>
        public static string AssemblyDescription
        {
            get
            {
                object[] attributes = _assembly.GetCustomAttributes(
                    typeof(AssemblyDescriptionAttribute), false);
                if (attributes.Length == 0)
                {
                    return string.Empty;
                }
                return ((AssemblyDescriptionAttribute)attributes[0]).Description;
            }
        }

        /// <summary>
        /// 文件版本
        /// </summary>
        public static string AssemblyFileVersion
        {
            get
            {
                object[] attributes = _assembly.GetCustomAttributes(
                    typeof(AssemblyFileVersionAttribute), false);
                if (attributes.Length == 0)
                {
                    return string.Empty;
                }
                return ((AssemblyFileVersionAttribute)attributes[0]).Version;
            }
        }

        /// <summary>
        /// 产品名称
        /// </summary>
        public static string AssemblyProduct
        {
            get 
            {
                // The attribute is read only while the cached field is null or empty; after a
                // successful read or an assignment through the setter, the field is returned as
                // is, and assigning null or an empty string makes the next read consult the
                // attribute again.
                if (string.IsNullOrEmpty(_productName))
                {
                    object[] attributes = _assembly.GetCustomAttributes(
                        typeof(AssemblyProductAttribute), false);
                    if (attributes.Length == 0)
                    {
                        // A missing attribute returns an empty string without caching, so the
                        // lookup repeats on every call.
                        return string.Empty;
                    }
                    _productName = ((AssemblyProductAttribute)attributes[0]).Product;
                }
                return _productName; 
            }
            set { _productName = value; }
        }

        /// <summary>
        /// 程序集公司
        /// </summary>
        public static string AssemblyCompany
        {
            get
            {
                object[] attributes = _assembly.GetCustomAttributes(
                    typeof(AssemblyCompanyAttribute), false);
                if (attributes.Length == 0)
                {
                    return string.Empty;
                }
                return ((AssemblyCompanyAttribute)attributes[0]).Company;
            }
        }

        /// <summary>
        /// 程序集版权
        /// </summary>
        public static string AssemblyCopyright
        {
            get
            {
                object[] attributes = _assembly.GetCustomAttributes(
                    typeof(AssemblyCopyrightAttribute), false);
                if (attributes.Length == 0)
                {
                    return string.Empty;
                }
                return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
            }
        }

        /// <summary>
        /// 版本
        /// </summary>
        public static string AssemblyVersion
        {
            get
            {
                // Uses the assembly name's version, not the file version attribute;
                // Version.ToString gives every defined part, for example 1.2.0.0.
                return _assembly.GetName().Version.ToString();
            }
        }
    }
}
