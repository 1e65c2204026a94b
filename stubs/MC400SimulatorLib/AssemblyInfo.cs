// Stand-in for the simulator engine MC400SimulatorLib.dll: its identity and the file version that the
// simulator's tooltip and /register read (comma-separated, as the simulator splits it).
using System.Reflection;

[assembly: AssemblyTitle("MC400SimulatorLib")]
[assembly: AssemblyDescription("Stand-in for the MC400 simulator engine")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1,0,0,0")]
