using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Jalvador.SharedCode;

[assembly: AssemblyTitle("HMIClient")]
[assembly: AssemblyDescription("HMI panel runtime")]
[assembly: AssemblyProduct("HMIClient")]
[assembly: ComVisible(false)]
[assembly: AssemblyVersion(VersionInfo.Version)]
[assembly: AssemblyFileVersion(VersionInfo.Version)]
[assembly: InternalsVisibleTo("Jalvador.Tests")]
