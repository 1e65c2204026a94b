using System;
using System.IO;
using System.Windows;
using Jalvador.SharedLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.MotionPerfect.Properties;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// The application of the solution domain (started by Solution.Init): it owns the plug-ins
    /// list, the merge tools and the Solution Manager window, loads the solution and opens one
    /// main window per controller. Shuts down when the Solution Manager window closes.
    /// </summary>
    public class AppSolution : Application
    {
        private static PlugInsManager _plugInsManager;
        private static MergeToolList _mergeTools;

        public static new AppSolution Current { get { return Application.Current as AppSolution; } }

        /// <summary>Found once per solution domain, on first use.</summary>
        internal static PlugInsManager PlugInsManager
        {
            get { return _plugInsManager ?? (_plugInsManager = new PlugInsManager()); }
        }

        public static MergeToolList MergeTools
        {
            get { return _mergeTools ?? (_mergeTools = new MergeToolList()); }
        }

        public void InitializeComponent()
        {
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            LocalisationHelper.SetCurrentCulture(Settings.Default.SelectedCulture);
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Hidden until asked for; closing it ends the application (see SolutionManagerWindow.OnClosing).
            MainWindow = new SolutionManagerWindow();

            foreach (var ex in PlugInsManager.LoadExceptions)
                AppLog.LogException(StringTable.ErrPlugInCannotBeLoaded, ex);

            // The controllers' desktops and tool settings are saved there from the first start on.
            Directory.CreateDirectory(AppFolders.s_DefaultAbsFolder);

            var sln = Solution.Instance;
            if (!AppMain.IsProjectEncryptorMode())
            {
                try
                {
                    string auto = Settings.Default.AutoLoadSolution;
                    if (!string.IsNullOrEmpty(auto) && File.Exists(auto))
                        LoadSolution(auto);
                    else
                        LoadDefaultSolution();
                }
                catch (Exception ex)
                {
                    AppLog.LogException(StringTable.StrSolutionLoadError, ex);
                    MPMessageBox.Show(MPMessageBox.Outlook.Error, null, StringTable.StrSolutionLoadError, ex.Message);
                    sln.Reset();
                }
            }

            // Always at least one controller
            if (sln.IsEmpty)
                sln.CreateItem();
            sln.OpenAllMainWindows();
        }

        public void LoadSolution(string fileName)
        {
            var sln = Solution.Instance;
            sln.Reset();
            sln.LoadFromFile(fileName);
        }

        /// <summary>
        /// The default solution file is written on the first save, so a missing one just leaves
        /// the solution empty.
        /// </summary>
        public void LoadDefaultSolution()
        {
            var sln = Solution.Instance;
            sln.Reset();
            if (File.Exists(Solution.s_DefaultSolutionAbsPath))
                sln.LoadFromFile(Solution.s_DefaultSolutionAbsPath);
        }

        /// <summary>A solution without a file name is saved as the default solution.</summary>
        public void SaveSolution()
        {
            var sln = Solution.Instance;
            if (!sln.IsSolution)
                Directory.CreateDirectory(Path.GetDirectoryName(Solution.s_DefaultSolutionAbsPath));
            sln.SaveToFile(sln.FileName);
        }

        public void SaveSolutionIfDirty()
        {
            if (Solution.Instance.IsDirty)
                SaveSolution();
        }

        /// <summary>
        /// Called from a controller's thread; the settings window belongs to this domain's UI
        /// thread and the call returns when it is closed.
        /// </summary>
        public void DisplayApplicationSettings(string pageTypeName)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                var wnd = new ApplicationSettingsWindow();
                wnd.SelectPage(pageTypeName);
                wnd.ShowDialog();
            }));
        }
    }
}
