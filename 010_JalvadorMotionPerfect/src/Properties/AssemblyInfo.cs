using System.Runtime.CompilerServices;

// The logic beneath the windows (STARTUP generators, plug-in list, solution entries) is tested under Mono.
[assembly: InternalsVisibleTo("Jalvador.Tests")]
