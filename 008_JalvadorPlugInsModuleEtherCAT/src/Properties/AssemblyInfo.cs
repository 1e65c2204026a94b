using System.Runtime.CompilerServices;

// The tests (tests/008) reach the plug-in's internal logic.
[assembly: InternalsVisibleTo("Jalvador.Tests")]
