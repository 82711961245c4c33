// Stand-in for ICSharpCode.TextEditor, with only the members Dorsavo uses.
using System.Reflection;

[assembly: AssemblyTitle("ICSharpCode.TextEditor (stand-in)")]
[assembly: AssemblyVersion("1.0.0.0")]
