using System.Reflection;

// Read by AboutUtils for the window title, the tray text, the startup shortcut and the About window.
[assembly: AssemblyTitle("Dorsavo")]
[assembly: AssemblyProduct("Dorsavo")]
[assembly: AssemblyDescription("Dorsavo 企业客户端")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
