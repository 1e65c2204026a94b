using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// The host's shared instances; the host sets them, the shared library and the plug-ins read them.
    /// App is the running application itself, so it is there while its constructor registers the factories.
    /// </summary>
    public static class MPSingletons
    {
        public static IApplication App { get { return System.Windows.Application.Current as IApplication; } }
        public static IMainWindow MainWindow { get; set; }
        public static IController Controller { get; set; }
        public static CommandQueue CommandQueue { get; set; }
    }
}
