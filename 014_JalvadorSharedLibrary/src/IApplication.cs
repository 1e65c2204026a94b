using System.Windows.Threading;

namespace Jalvador.SharedLibrary
{
    /// <summary>The host application as plug-ins see it (implemented by the IDE's App).</summary>
    public interface IApplication : IComponentHost
    {
        IFactoryRegistry<IToolFactory> ToolFactoryRegistry { get; }
        IController Controller { get; }
        IMainWindow MainWindow { get; }
        IDiagnosticEventsLogger DiagnosticEventsLogger { get; }
        Dispatcher Dispatcher { get; }

        void PropagateSettingsChangesCrossDomains<T>() where T : System.Configuration.ApplicationSettingsBase;
    }
}
