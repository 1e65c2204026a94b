using System;
using System.IO;
using System.Reflection;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Name, version and build date of a loaded assembly, as the About box lists them.
    /// </summary>
    public class AssemblyInfo
    {
        public AssemblyInfo(Assembly a)
        {
            AssemblyName name = a.GetName();
            ModuleName = name.Name;
            Version = name.Version != null ? name.Version.ToString() : string.Empty;

            string location = a.IsDynamic ? null : a.Location;
            BuiltOn = !string.IsNullOrEmpty(location) && File.Exists(location)
                ? File.GetLastWriteTime(location).ToString("d")
                : string.Empty;
        }

        public string ModuleName { get; private set; }

        public string Version { get; private set; }

        public string BuiltOn { get; private set; }
    }
}
