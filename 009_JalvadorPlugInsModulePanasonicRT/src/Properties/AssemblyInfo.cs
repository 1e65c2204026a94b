using System.Runtime.CompilerServices;

// The drive, the STARTUP program editor and their data are internal; the tests reach them.
[assembly: InternalsVisibleTo("Jalvador.Tests")]
