using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.IECProjectProvider.Internal;
using System.ComponentModel;

namespace Jalvador.PlugIns.IECProjectProvider
{
    /// <summary>
    /// Holds the single plug-in instance; it is created when the type is first touched, which is
    /// when the info class evaluates its factory lambda.
    /// </summary>
    internal static class IECControllerItemPlugInAccessor
    {
        internal static IECPlugin Instance { get { return _plugin; } }
        private static IECPlugin _plugin = new IECPlugin();

        internal class IECPlugin : PlugInBase
        {
            /// <summary>
            /// Registers the project item factory, the variables and error-list tool windows and
            /// the UI factory with the base class.
            /// </summary>
            internal IECPlugin() :
                base(
                    Singleton<IECControllerItemFactory>.Instance,
                    IECVariablesToolControl.Factory,
                    IECErrorListToolControl.Factory,
                    Singleton<IECUIFactory>.Instance
                )
            {

            }

            /// <summary>
            /// Order matters here: PATH must hold this assembly's folder before the native runtime
            /// is loaded, and the language is changed before K5ROOT is installed and before base
            /// initialisation runs.
            /// </summary>
            protected override void OnInitialize()
            {
                //Find binary folder(s) and check if it is on the PATH
                string environmentPATH = Environment.GetEnvironmentVariable("PATH");
                Assembly loading = System.Reflection.Assembly.GetExecutingAssembly();
                string ourLocation = loading.Location;
                // Location is a full file path, so cutting at the last backslash leaves the
                // folder; with no backslash the PATH step is skipped.
                int split = ourLocation.LastIndexOf('\\');
                if (split >= 0)
                {
                    ourLocation = ourLocation.Substring(0, split);
                    // This is a plain substring test, so a longer folder already on PATH that
                    // starts with this one also counts as present.
                    if (!environmentPATH.Contains(ourLocation))
                    {
                        //PATH does not have our binaries in it, the force it.
                        //MAPPVS3 MAKES a copy of this variable, so doing this inside MAP itself does not work
                        environmentPATH = environmentPATH.TrimEnd(';') + ';' + ourLocation + ';';
                        // This changes the process environment only, so native DLLs loaded later
                        // by this process can be found; the stored user or system PATH is
                        // untouched.
                        Environment.SetEnvironmentVariable("PATH", environmentPATH);
                        environmentPATH = Environment.GetEnvironmentVariable("PATH");
                    }
                }
                
                try
                {
                    // A failure here is swallowed, so the editors keep their previous language and
                    // start-up goes on.
                    K5IniHelper.ChangeLanguage(Properties.Localizable.CopalpLanguageName, Properties.Localizable.CopalpLocalizationExtension);
                }
                catch (Exception)
                { 
                    //Ignore any errors in this Re-'localization'
                }

                RuntimeLoader.LoadRuntime();
                //Set's K5ROOT
                K5IniHelper.Install_K5ROOT(IntPtr.Zero);
                base.OnInitialize();
				// The subscription is made after base initialisation and is never removed, so the
				// plug-in instance lives as long as the controller singleton.
				Jalvador.SharedLibrary.MPSingletons.Controller.ConnectionStateChanged += OnControllerConnectionStateChanged;
            }

            /// <summary>
            /// Handles the controller's ConnectionStateChanged events
            /// </summary>
            /// <param name="sender">The controller</param>
            /// <param name="e">Passed on unchanged</param>
            private void OnControllerConnectionStateChanged(object sender, ConnectionStateChangeArgs e)
            {
                // The sender and arguments are forwarded unchanged; with no subscribers the event
                // is dropped.
                if (ControllerStateChanged != null) ControllerStateChanged(sender, e);
            }

            internal event OnConnectionStateChange ControllerStateChanged;
        }
    }
}
