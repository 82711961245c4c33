// Stand-in for the Visifire charts (WPFVisifire.Charts), with only the members Dorsavo uses.
using System.Reflection;

[assembly: AssemblyTitle("WPFVisifire.Charts (stand-in)")]
[assembly: AssemblyVersion("1.0.0.0")]
