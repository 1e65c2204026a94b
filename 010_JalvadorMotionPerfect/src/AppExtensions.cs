namespace Jalvador.MotionPerfect
{

    static internal class VersionInfo
    {
        /// <summary>
        /// These numbers must match the version strings below: FileVersion is
        /// Major.Minor.Build.Revision, for example 3.3.1.8496.
        /// </summary>
        public const int Major = 3;
        public const int Minor = 3;
        public const int Build = 1;
        public const int Revision = 8496;
        public const string NameSuffix = "";
        public const string AssemblyVersion = "3.3.1.0";
        public const string FileVersion = "3.3.1.8496";
        public const string TitleVersion = "3.3";
        public const string SplashVersion = "3.3.1 - 8496";
        public const string AssemblyTitle = "Motion Perfect v3";
        public const int BuildYear = 2014;
        public const int BuildMonth = 7;
        public const int BuildDay = 18;
        public const int BuildHour = 9;
        public const int BuildMinute = 26;
    }

    static internal class AppExtensions
    {
        public const string s_extSolFile = ".mpv3sol";
        public const string s_extProj3File = ".mpv3prj";
        public const string s_extProj2File = ".prj";
        public const string s_extRemoteContentsFile = ".mpv3rc";
        public const string s_extItemContentsFile = ".mpv3ic"; // used by base RTB and RTO classes
        public const string s_extDesktopLayoutFile = ".mpv3dlt";
        public const string s_extWindowPosition = ".mpv3pls"; // Window Placement ext
    }

    /// <summary>
    /// Defines the type of connection - used by SerialConnectionSettings
    /// </summary>
    public enum ConnectionType { Type, Serial, Ethernet, USB, PCI, FINS, Simulator };

    /// <summary>
    /// The XML key to be used to store AXISSTATUS interpretation
    /// </summary>
    public enum AXISSTATUSVisualisation { legacy, bitset, combined };

    /// <summary>
    /// Determines how the Monitor Window works on startup
    /// </summary>
    public enum StartupMode { LastUsed, Disconnected, ConnDirect, ConnTool, ConnSync, Prompt };

    /// <summary>
    /// How a project is to be created
    /// </summary>
    public enum ProjectCreateMethod
    {
        NewProject,
        NewProjectFromController,
        CreateFromController,
        LoadOntoController, // special case to allow the Project to be loaded onto Controller when created locally
        SyncExisting, // special case to allow us to Sync existing project with current controller /  reset sync state to groundzero
    }

    /// <summary>
    /// These key strings are part of the saved XML format; changing one makes existing files
    /// unreadable.
    /// </summary>
    static class SerializationKeys // a bunch of constants used when reading/writing XML files/streams
    {
        internal const string _keyController = "Controller";
        internal const string _keyAxes = "Axes";
        internal const string _keyAxis = "Axis";
        internal const string _keyAxesInUse = "AxesInUse";
        internal const string _keyDigitalLines = "DigitalLines";
        internal const string _keyAnalogueLines = "AnalogueLines";
        internal const string _keyIndex = "Index";
        internal const string _keyName = "Name";
        internal const string _keyLine = "Line";
        internal const string _keyDirection = "Direction";
    }
}
