// Stand-in for the Extended WPF Toolkit (Xceed.Wpf.Toolkit), with only the members Dorsavo uses.
using System.Reflection;
using System.Windows.Markup;

[assembly: AssemblyTitle("Xceed.Wpf.Toolkit (stand-in)")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
