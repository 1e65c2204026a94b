//
// App.cs
//

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using Jalvador.SharedLibrary;
using Jalvador.MotionPerfect.Editor;
using Jalvador.MotionPerfect.LocalResources;

using System.Reflection;
using Jalvador.MotionPerfect.Editor.MC_CONFIG;

namespace Jalvador.MotionPerfect
{
    public partial class App : Application, IComponentHost, IApplication
    {
        /// <summary>
        /// These five strings are the only destination paths InstallComponent and
        /// UninstallComponent recognise. Because they are const they can serve as switch case
        /// labels there, and any other path reaches the default case and throws ArgumentException.
        /// </summary>
        public const string PATH_PROJECT_ITEM_DESCRIPTIONS = "App.ProjectItemDescriptions";
        public const string PATH_PROJECT_ITEM_HIBERNATION = "App.ProjectItemHibernation";
        public const string PATH_MAIN_WINDOW_OPEN = "App.MainWindowOpen";
        public const string PATH_PROJECT_ITEM_PROTECTION = "App.ProjectItemProtection";
        public const string PATH_PROJECT_ENCRYPTION_TASK = "App.EncryptionTask";

        /// <summary>
        /// Dialog filter built from the MsgMPV2ProjectFiles text, a pipe, *.prj, a pipe, and then
        /// FilterAllFiles appended unchanged.
        /// </summary>
        public static readonly string s_MPV2ProjectFileDlgWildcards
            = String.Format("{0}|*{1}|{2}",
                StringTable.MsgMPV2ProjectFiles, ".prj", StringTable.FilterAllFiles);
        /// <summary>
        /// Same layout as the V2 filter, with *.mpv3prj as the file pattern.
        /// </summary>
        public static readonly string s_MPV3ProjectFileDlgWildcards
            = String.Format("{0}|*{1}|{2}",
                StringTable.MsgMPV3ProjectFiles, ".mpv3prj", StringTable.FilterAllFiles);

        /// <summary>
        /// Hides Application.Current. The as cast yields null rather than throwing when the running
        /// application object is not an App.
        /// </summary>
        public static App Current { get { return System.Windows.Application.Current as App; } }

        /// <summary>
        /// Static shortcut to the instance registry, so it needs Current to be a live App;
        /// otherwise dereferencing the null result throws NullReferenceException.
        /// </summary>
        internal static FactoryRegistryBase<IToolFactory> ToolFactoryRegistry { get { return Current._toolFactoryRegistry; } }

        /// <summary>
        /// Field initializers run before the constructor body, so the registry already exists when
        /// RegisterKnownToolFactories is called from the constructor.
        /// IApplication.ToolFactoryRegistry returns this same instance.
        /// </summary>
        private FactoryRegistryBase<IToolFactory> _toolFactoryRegistry = new FactoryRegistryBase<IToolFactory>();

        /// <summary>
        /// Runs once, before the first App instance is built. It points WPF resource lookup at this
        /// assembly and applies the culture saved in the user's SelectedCulture setting.
        /// </summary>
        static App()
        {
            ResourceAssembly = Assembly.GetAssembly(typeof (App));
            LocalisationHelper.SetCurrentCulture(Jalvador.MotionPerfect.Properties.Settings.Default.SelectedCulture);      
        }

        public App()
        {
            // With OnExplicitShutdown the process keeps running after every window has closed,
            // until Shutdown is called explicitly.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;

            WorkHistory.Load();

            // Enables visual styles for any Windows Forms controls the application shows; this has
            // to happen before such controls are created.
            System.Windows.Forms.Application.EnableVisualStyles();
            
            // Factories are registered first; then InstallNativeComponents feeds components back
            // through InstallComponent on this same instance.
            RegisterKnownToolFactories();

            InstallNativeComponents();
        }

        /// <summary>
        /// Each tool window type registers through its nested factory. TableViewerControl
        /// contributes two, FactoryTable and FactoryVR, so the list holds 24 Register calls for 23
        /// control types.
        /// </summary>
        private void RegisterKnownToolFactories()
        {
            TerminalControl.Factory.Register();
            OutputWindow.Factory.Register();
            ControllerTreeControl.Factory.Register();
            AxisParametersControl.Factory.Register();
            DigitalIOControl.Factory.Register();
            AnalogueIOControl.Factory.Register();
            TableViewerControl.FactoryTable.Register();
            TableViewerControl.FactoryVR.Register();
            WatchVariablesControl.Factory.Register();
            BreakpointsControl.Factory.Register();
            Editor.FindReplaceWindow.Factory.Register();
            Channel9LogWindow.Factory.Register();
            ControllerMessagesLogWindow.Factory.Register();
            ChannelSnifferWindow.Factory.Register();
            ProjectTreeControl.Factory.Register();
            ControllerDirectoryControl.Factory.Register();
            ControllerProcessesControl.Factory.Register();
            TicksDisplayControl.Factory.Register();
            ControllerTimeControl.Factory.Register();
            JogAxesControl.Factory.Register();
            ToolBoxControl.Factory.Register();
            IntelligentDrivesControl.Factory.Register();
            FindInProjectControl.Factory.Register();
            GoToLineWindow.Factory.Register();
        }

        #region INativeHost Implementation

        /// <summary>
        /// Explicit interface members are reachable only through IApplication. This one returns the
        /// same registry that the static ToolFactoryRegistry property reads.
        /// </summary>
        IFactoryRegistry<IToolFactory> IApplication.ToolFactoryRegistry
        {
            get { return _toolFactoryRegistry; }
        }

        /// <summary>
        /// Resolved from SolutionItem.Instance on every read, so callers get whatever controller
        /// the solution item holds at that moment.
        /// </summary>
        IController IApplication.Controller
        {
            get { return SolutionItem.Instance.Controller; }
        }

        IMainWindow IApplication.MainWindow
        {
            get { return Jalvador.MotionPerfect.MainWindow.Instance; }
        }

        IDiagnosticEventsLogger IApplication.DiagnosticEventsLogger
        {
            get { return DiagnosticEventsLogger.Instance; }
        }

        /// <summary>
        /// Forwards the generic call unchanged to Solution, with the same type argument T.
        /// </summary>
        void IApplication.PropagateSettingsChangesCrossDomains<T>()
        {
            Solution.PropagateSettingsChangesCrossDomains<T>();
        }

        /// <summary>
        /// Each editor's Install receives this App as its host. The ProgramEncryptor singleton is
        /// then installed under the protection path, serving both as its own key and as the
        /// registered IProjectItemEncryptor, before the encryptor tasks install.
        /// </summary>
        private void InstallNativeComponents()
        {
            ProgramEditorControl.Install(this);
            MC_CONFIGEditor.Install(this);
            MCConfigEditorPage_IPConfig.Install(this);

            NativeProjectItemFactory.Instance.Register();

            InstallComponent(PATH_PROJECT_ITEM_PROTECTION, Singleton<ProgramEncryptor>.Instance, Singleton<ProgramEncryptor>.Instance);

            Singleton<NativeProjectEncryptorTasks>.Instance.Install(this);
        }

        /// <summary>
        /// Validates all three arguments, then picks the registry by destinationPath. In every case
        /// the component is cast with as, and a wrong type throws ArgumentException instead of
        /// being stored; for example, a MainWindowOpenDelegate passed with
        /// PATH_PROJECT_ITEM_PROTECTION fails the IProjectItemEncryptor cast and throws.
        /// </summary>
        public void InstallComponent(String destinationPath, Object key, Object component)
        {
            if (String.IsNullOrEmpty(destinationPath))
            {
                throw new ArgumentException(StringTable.StrArgumentNullOrEmpty, "destinationPath");
            }

            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            if (component == null)
            {
                throw new ArgumentNullException("component");
            }

            switch (destinationPath)
            {
                case PATH_PROJECT_ITEM_DESCRIPTIONS:

                    IProjectItemDescriptor projectItemDescription = component as IProjectItemDescriptor;

                    if (projectItemDescription == null)
                    {
                        throw new ArgumentException(StringTable.MsgComponentIsNotProjectItemDescriptor, "component");
                    }

                    RegistryProjectItemDescriptors.Add(key, projectItemDescription);
                    break;

                case PATH_PROJECT_ITEM_HIBERNATION:
                    IHibernationManager hibernateContentCreator = component as IHibernationManager;

                    if (hibernateContentCreator == null)
                    {
                        throw new ArgumentException(StringTable.MsgComponentIsNotCreatorOfHibernationContent);
                    }

                    HibernationManager.Register(key, hibernateContentCreator);
                    break;

                case PATH_MAIN_WINDOW_OPEN:
                    MainWindowOpenDelegate uiInstaller = component as MainWindowOpenDelegate;

                    if (uiInstaller == null)
                    {
                        throw new ArgumentException(StringTable.MsgExpectedInstallerOfMainWindowUI);
                    }

                    // The Dictionary indexer replaces an installer already stored under the same
                    // key rather than throwing as Add would.
                    Singleton<Dictionary<object, MainWindowOpenDelegate>>.Instance[key]
                        = uiInstaller;
                    break;

                case PATH_PROJECT_ITEM_PROTECTION:
                    IProjectItemEncryptor projectItemEncryptor = component as IProjectItemEncryptor;

                    if (projectItemEncryptor == null)
                    {
                        throw new ArgumentException(StringTable.MsgComponentIsNotProjectItemEncryptor);
                    }

                    Singleton<ProjectEncrytionRegistry>.Instance[key]
                        = projectItemEncryptor;
                    break;

                case PATH_PROJECT_ENCRYPTION_TASK:
                    IEncryptionTask projectEncryptionTask = component as IEncryptionTask;

                    if (projectEncryptionTask == null)
                    {
                        throw new ArgumentException(StringTable.MsgComponentIsNotProjectEncryptorTask);
                    }

                    Singleton<ProjectEncryptorTaskRegistry>.Instance[key]
                        = projectEncryptionTask;
                    break;

                default:

                    throw new ArgumentException(StringTable.MsgUnknownTarget, "destinationPath");
            }
        }

        /// <summary>
        /// Mirrors InstallComponent by removing the key from the registry chosen by
        /// destinationPath. The catch block discards every exception, including the ones thrown
        /// here for a null key, an unknown path or an unregistered key. In those cases the method
        /// returns normally, and callers cannot tell whether anything was removed.
        /// </summary>
        public void UninstallComponent(String destinationPath, Object key)
        {
            try
            {
                if (String.IsNullOrEmpty(destinationPath))
                {
                    throw new ArgumentException(StringTable.StrArgumentNullOrEmpty, "destinationPath");
                }

                if (key == null)
                {
                    throw new ArgumentNullException("key");
                }

                switch (destinationPath)
                {
                    case PATH_PROJECT_ITEM_DESCRIPTIONS:
                        {
                            // Remove returns false when the key was never registered, which
                            // triggers the throw that the catch below then swallows.
                            if (!RegistryProjectItemDescriptors.Remove(key))
                            {
                                throw new ArgumentException(StringTable.MsgProjectItemDescriptorNotRegistered, "key");
                            }
                        }
                        break;

                    case PATH_PROJECT_ITEM_HIBERNATION:
                        {
                            if (!HibernationManager.Remove(key))
                            {
                                throw new ArgumentException(StringTable.MsgHibernationContentCreatorNotRegistered, "key");
                            }
                        }
                        break;

                    case PATH_MAIN_WINDOW_OPEN:
                        {
                            if (!Singleton<Dictionary<object, MainWindowOpenDelegate>>.Instance.Remove(key))
                            {
                                throw new ArgumentException(StringTable.MsgMainWindowUIInstallerNotRegistered, "key");
                            }
                        }
                        break;

                    case PATH_PROJECT_ITEM_PROTECTION:
                        {
                            if (!Singleton<ProjectEncrytionRegistry>.Instance.Remove(key))
                            {
                                throw new ArgumentException(StringTable.MsgProjectItemEncryptorNotRegistered);
                            }
                        }
                        break;

                    case PATH_PROJECT_ENCRYPTION_TASK:
                        {
                            if (!Singleton<ProjectEncryptorTaskRegistry>.Instance.Remove(key))
                            {
                                throw new ArgumentException(StringTable.MsgProjectEncryptionTaskNotRegistered);
                            }
                        }
                        break;

                    default:

                        throw new ArgumentException(StringTable.MsgUnknownTarget, "destinationPath");
                }
            }
            catch (Exception)
            {

            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Exposes the application's own WPF Dispatcher through IApplication.
        /// </summary>
        Dispatcher IApplication.Dispatcher { get { return this.Dispatcher; } }

        #endregion
    }
}
