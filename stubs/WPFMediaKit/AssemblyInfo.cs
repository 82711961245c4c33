// Stand-in for WPFMediaKit, with only the members Dorsavo uses.
using System.Reflection;

[assembly: AssemblyTitle("WPFMediaKit (stand-in)")]
[assembly: AssemblyVersion("1.0.0.0")]
