namespace Jalvador.SharedCode {
    /// <summary>
    /// Version is built from the four parts at compile time.
    /// </summary>
    static class VersionInfo {
        /// <summary>
        /// This is the Major component of the build version at the time the control was code compiled.
        /// It probably ought to be parsed and validated somewhere but that is not the responsibility of this class
        /// </summary>
        public const string EngineMajor = "1";
        public const string EngineMinor = "23";
        public const string Build = "0";
        public const string Revision = "560";
        public const string Version = EngineMajor + "." + EngineMinor + "." + Build + "." + Revision;
    }
}
