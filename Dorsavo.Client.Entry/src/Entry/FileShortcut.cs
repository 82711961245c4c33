/*
 * Reads and writes Windows .lnk shortcut files through the shell's ShellLink COM object. The
 * object is created through COM and used through IShellLinkW for the target path, arguments,
 * working directory and description. The same object is cast to IPersistFile to load or save the
 * file. To build a shortcut, set the properties and call Save. To read one, call Load first and
 * then read the properties.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;

namespace Dorsavo.Client.Entry
{
    /// <summary>
    /// A Windows shortcut file (.lnk), read and written through the shell's ShellLink object.
    /// </summary>
    internal sealed class FileShortcut
    {
        /// <summary>
        /// Each instance owns its own COM shell link; the cast to IShellLinkW asks the COM object
        /// for that interface.
        /// </summary>
        private readonly IShellLinkW _link = (IShellLinkW)new ShellLink();

        public string Path
        {
            get
            {
                // 260 is the Windows MAX_PATH length. The capacity is passed as cch, so the shell
                // writes no more than the buffer holds.
                StringBuilder builder = new StringBuilder(260);
                // IntPtr.Zero for pfd means no file-find data is returned alongside the path.
                _link.GetPath(builder, builder.Capacity, IntPtr.Zero, 0);
                return builder.ToString();
            }
            set { _link.SetPath(value); }
        }

        public string Arguments
        {
            get
            {
                StringBuilder builder = new StringBuilder(1024);
                _link.GetArguments(builder, builder.Capacity);
                return builder.ToString();
            }
        }

        public string WorkingDirectory
        {
            set { _link.SetWorkingDirectory(value); }
        }

        public string Description
        {
            get
            {
                StringBuilder builder = new StringBuilder(1024);
                _link.GetDescription(builder, builder.Capacity);
                return builder.ToString();
            }
            set { _link.SetDescription(value); }
        }

        /// <summary>
        /// Mode 0 opens the shortcut file for reading; the properties reflect its contents
        /// afterwards.
        /// </summary>
        public void Load(string fileName)
        {
            ((IPersistFile)_link).Load(fileName, 0);
        }

        /// <summary>
        /// Passing true makes the given name the object's current file name.
        /// </summary>
        public void Save(string fileName)
        {
            ((IPersistFile)_link).Save(fileName, true);
        }

        /// <summary>
        /// The CLSID of the shell's ShellLink class; new ShellLink() creates that COM object.
        /// </summary>
        [ComImport, Guid("00021401-0000-0000-C000-000000000046")]
        private class ShellLink
        {
        }

        /// <summary>
        /// The methods must stay in exactly this order, since an IUnknown-based COM interface is
        /// called by vtable slot. Methods this class never calls, such as GetIDList and Resolve,
        /// still hold their places.
        /// </summary>
        [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("000214F9-0000-0000-C000-000000000046")]
        private interface IShellLinkW
        {
            void GetPath([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszFile, int cch, IntPtr pfd, int fFlags);
            void GetIDList(out IntPtr ppidl);
            void SetIDList(IntPtr pidl);
            void GetDescription([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszName, int cch);
            void SetDescription([MarshalAs(UnmanagedType.LPWStr)] string pszName);
            void GetWorkingDirectory([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszDir, int cch);
            void SetWorkingDirectory([MarshalAs(UnmanagedType.LPWStr)] string pszDir);
            void GetArguments([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszArgs, int cch);
            void SetArguments([MarshalAs(UnmanagedType.LPWStr)] string pszArgs);
            void GetHotkey(out short pwHotkey);
            void SetHotkey(short wHotkey);
            void GetShowCmd(out int piShowCmd);
            void SetShowCmd(int iShowCmd);
            void GetIconLocation([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszIconPath, int cch, out int piIcon);
            void SetIconLocation([MarshalAs(UnmanagedType.LPWStr)] string pszIconPath, int iIcon);
            void SetRelativePath([MarshalAs(UnmanagedType.LPWStr)] string pszPathRel, int dwReserved);
            void Resolve(IntPtr hwnd, int fFlags);
            void SetPath([MarshalAs(UnmanagedType.LPWStr)] string pszFile);
        }
    }
}
