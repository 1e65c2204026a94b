using System;
using Jalvador.HMIClient;
using Jalvador.TECP;
using System.Reflection;

namespace Jalvador.HMI.Support
{
    public class Constants
    {
        public const string EngineFormName = "JalvadorEngineForm";
        private static string _engineVersion;
        private static string _exeVersion;
        public static string EngineVersion { get { return _engineVersion; } }
        public static string ExeVersion { get { return _exeVersion; } }
        static Constants()
        {
            _engineVersion = string.Format("v {0}.{1}", Jalvador.TECP.Constants.ENGINE_VERSION_MAJOR, Jalvador.TECP.Constants.ENGINE_VERSION_MINOR);
            Version v = Assembly.GetExecutingAssembly().GetName().Version;
            _exeVersion = string.Format(" v{0}.{1}.{2}.{3}", v.Major, v.Minor, v.Build, v.Revision);
        }
    }
}
