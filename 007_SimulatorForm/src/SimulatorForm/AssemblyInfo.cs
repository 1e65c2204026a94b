using System.Reflection;

// The simulator reads its file version as comma-separated numbers (tooltip, About, /register).
[assembly: AssemblyTitle("MC400Simulator")]
[assembly: AssemblyProduct("MC400 Simulator")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1,0,0,0")]
