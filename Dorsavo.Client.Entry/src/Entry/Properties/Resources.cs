using System.Drawing;
using System.IO;

namespace Dorsavo.Client.Entry.Properties
{
    /// <summary>
    /// The resources embedded in the program: its logo and the restarter exe (Dorsavo.Client.Restart.exe,
    /// built by Dorsavo.Client.Restart) that an upgrade writes out and starts.
    /// </summary>
    internal static class Resources
    {
        internal static Icon AppLogo
        {
            get
            {
                using (Stream stream = GetStream("AppLogo.ico"))
                {
                    return new Icon(stream);
                }
            }
        }

        internal static byte[] Dorsavo_Client_Restart
        {
            get
            {
                using (Stream stream = GetStream("Dorsavo.Client.Restart.exe"))
                {
                    byte[] bytes = new byte[stream.Length];
                    stream.Read(bytes, 0, bytes.Length);
                    return bytes;
                }
            }
        }

        private static Stream GetStream(string name)
        {
            return typeof(Resources).Assembly.GetManifestResourceStream("Dorsavo.Client.Entry.Properties." + name);
        }
    }
}
