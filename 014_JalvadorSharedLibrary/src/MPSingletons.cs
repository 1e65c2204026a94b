using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// The host's shared instances; the host sets them, the shared library and the plug-ins read them.
    /// </summary>
    public static class MPSingletons
    {
        public static IApplication App { get; set; }
        public static IMainWindow MainWindow { get; set; }
        public static IController Controller { get; set; }
        public static CommandQueue CommandQueue { get; set; }
    }
}
