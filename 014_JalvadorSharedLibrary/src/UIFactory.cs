using System;
using System.Collections.Generic;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// A plug-in's main window contributions: for each anchor ("MainWindow.Help.Help",
    /// "App.McConfigPage"...) the functions that create the objects put there. Registered, it
    /// installs them into the main window whenever the window opens, and removes them when it closes.
    /// </summary>
    public abstract class UIFactory : FactoryBase
    {
        private readonly Dictionary<string, Func<object>[]> _uiFactories = new Dictionary<string, Func<object>[]>();

        protected Dictionary<string, Func<object>[]> UIFactories
        {
            get { return _uiFactories; }
        }

        protected override void OnRegister()
        {
            base.OnRegister();
            MPSingletons.App.InstallComponent("App.MainWindowOpen", this, new MainWindowOpenDelegate(OnMainWindowOpen));
        }

        protected override void OnUnregister()
        {
            MPSingletons.App.UninstallComponent("App.MainWindowOpen", this);
            base.OnUnregister();
        }

        private void OnMainWindowOpen(IMainWindow mainWindow, bool open)
        {
            foreach (KeyValuePair<string, Func<object>[]> anchor in _uiFactories)
            {
                for (int i = 0; i < anchor.Value.Length; i++)
                {
                    var key = Tuple.Create(this, i);
                    if (open)
                        mainWindow.InstallComponent(anchor.Key, key, anchor.Value[i]());
                    else
                        mainWindow.UninstallComponent(anchor.Key, key);
                }
            }
        }
    }
}
