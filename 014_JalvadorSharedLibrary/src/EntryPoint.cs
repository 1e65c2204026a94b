using System;
using System.IO;
using System.Reflection;

namespace Jalvador.SharedLibrary
{
    /// <summary>Where the running program was started from.</summary>
    public static class EntryPoint
    {
        /// <summary>The folder of the program's executable (of this library when there is no managed entry assembly).</summary>
        public static string ExecutableFolder
        {
            get
            {
                Assembly entry = Assembly.GetEntryAssembly() ?? typeof(EntryPoint).Assembly;
                return Path.GetDirectoryName(entry.Location);
            }
        }
    }
}
