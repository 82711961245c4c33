using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyTitle("Dorsavo 系统更新")]
[assembly: AssemblyProduct("Dorsavo")]
[assembly: InternalsVisibleTo("Dorsavo.Tests")]
