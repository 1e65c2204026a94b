using System.Collections.Generic;
using System.Linq;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Calls the delegates installed through App.InstallComponent(App.PATH_MAIN_WINDOW_OPEN, ...),
    /// which plug-ins use to add their menus and tools to a main window.
    /// </summary>
    public static class RegistryMainWindowOpen
    {
        /// <summary>opened is true once the window is loaded, false when it closes.</summary>
        public static void InvokeAll(IMainWindow mw, bool opened)
        {
            // A copy, so an installer may uninstall itself.
            foreach (var installer in Singleton<Dictionary<object, MainWindowOpenDelegate>>.Instance.Values.ToList())
                installer(mw, opened);
        }
    }
}
