using System;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// A host that takes components into the registry named by a path ("App.*" for the application,
    /// "MainWindow.*" for the main window), under a key.
    /// </summary>
    public interface IComponentHost
    {
        void InstallComponent(String destinationPath, Object key, Object component);
        void UninstallComponent(String destinationPath, Object key);
    }
}
