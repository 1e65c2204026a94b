using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedCode;
using Jalvador.SharedLibrary;
using Jalvador.MotionPerfect.StartupProgram;
using System.Collections.ObjectModel;
using Xceed.Wpf.AvalonDock.Layout;
using Xceed.Wpf.AvalonDock.Layout.Serialization;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow 
        : Window, 
        ILayoutUpdateStrategy, 
        IMainWindow, 
        INotifyPropertyChanged,
        IComponentHost
    {
#if false // repeats of MainWindow.cs / MainWindow.ChildWindows.cs, which build
        public static readonly Jalvador.SharedLibrary.Help.DisplayHelp MPV3Help;
        private Jalvador.SharedLibrary.SoftwareUpdateChecker _softwareUpdateChecker = null;

        #region private statics;
        private static MainWindow _instance = null;
        private static readonly string _logoImagePath = System.IO.Path.Combine(Jalvador.SharedLibrary.EntryPoint.ExecutableFolder, "MPV3Logo.png");
        private static readonly string _logoImageSignPath = System.IO.Path.Combine(Jalvador.SharedLibrary.EntryPoint.ExecutableFolder, "MPV3Logo.png.sign");
        private static readonly XmlSerializer _mainWindowInfoSerializer = new XmlSerializer(typeof(Jalvador.SharedCode.MainWindowInfo));
        private static readonly string _mainWindowInfoPath = System.IO.Path.Combine(Jalvador.SharedLibrary.EntryPoint.ExecutableFolder, "Visual.config");
        private static readonly string _mainWindowInfoSignPath = System.IO.Path.Combine(Jalvador.SharedLibrary.EntryPoint.ExecutableFolder, "Visual.config.sign");
        private static Brush _brushBackground = null;
        private static Brush _brushLogo = null;
        private static BitmapImage _imageSourceLogo = null;
        private static Jalvador.SharedCode.MainWindowInfo? _mainWindowInfo = null;
        #endregion
#endif

#if false // named elements of MainWindow.xaml
        internal System.Windows.Controls.MenuItem __miController;
        internal System.Windows.Controls.Button __buttonUpdateAvailable;
#endif

#if false // repeats of MainWindow.cs / MainWindow.ChildWindows.cs, which build
        public Xceed.Wpf.AvalonDock.DockingManager MainDockingManager
        {
            get;
            private set;
        }
        public static System.Windows.DependencyProperty SkipSizeChangedProperty;
#endif
        // ==================================================================================================
        #region IDocumentContainerManager
        // --------------------------------------------------------------------------------------------------
        #region PublicMembers
        // --------------------------------------------------------------------------------------------------
        public void CloseProgramEditor(ProgramEditorControl editor, bool keepIfLast)
        {
            if (editor != null)
            {
                var program = editor.Program;
                var pecs = DocumentContainers
                    .Select(dc => new
                    {
                        dc,
                        pec = dc?.Content as ProgramEditorControl
                    })
                    .Select(a => new
                    {
                        a.pec,
                        prog = a.pec?.Program
                    })
                    .Where(a => a.prog == program)
                    .Select(a => a.pec);

                // How many open of same program Editor
                var count = pecs.Count();
                if (keepIfLast && count == 1)
                    return;

                // Release Document Container
                var container = editor.Container;
                if (container != null)
                { 
                   container.Close();
                   DocumentContainers.Remove(container);
                }
            }
        }
        #endregion
        // --------------------------------------------------------------------------------------------------
        #endregion


        // ==================================================================================================

        // ==================================================================================================
        #region General Window message handlers
        // --------------------------------------------------------------------------------------------------

        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Activate();// so get focus.

            // Only close the splash screen after everything else has been loaded
            // Set it to idle thread priority tbe lower it is
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                Solution.Instance.ExecuteInMyContext((Solution solution) =>
               {
                   AppSolution.Current.ExecuteInUIContext(solution.CloseSplashScreen);
               });
            }),
            System.Windows.Threading.DispatcherPriority.ApplicationIdle);

            this.InstallPlugInUIElements();
            // Post run actions request check for first run on Program Power UP, Since Task Control is ready.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, new Action(this.StartupSequence));
        }

        private void InstallPlugInUIElements()
        {
            this.InstallNativeComponents();

            // Signal main window is now open and installed
            RegistryMainWindowOpen.InvokeAll(this, true);
        }
        private void InstallNativeComponents()
        {
            InstallComponent("MainWindow.Navigator.Breakpoints", null, Singleton<ProgramEditorControl.BreakpointNavigator>.Instance);
        }

        /// <summary>
        /// Startup events sequence that require precedence
        /// </summary>
        private void StartupSequence()
        {
#if !DEBUG
            if (MotionPerfect.Properties.Settings.Default.CheckForUpdates)
                    this.CheckForUpdates(true);
#endif
        }
        #endregion
        // --------------------------------------------------------------------------------------------------
        #region Commands
        // --------------------------------------------------------------------------------------------------
        void Cmd_CheckForUpdates_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _softwareUpdateChecker == null || !_softwareUpdateChecker.IsChecking;
        }
        void Cmd_CheckForUpdates_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            this.CheckForUpdates(false);
        }
        private void CheckForUpdates(bool checkInBackground)
        {
            if (_softwareUpdateChecker == null)
                _softwareUpdateChecker = new SoftwareUpdateChecker();

            _softwareUpdateChecker.UpdateAvailable -= OnUpdateAvailableBackground;
            _softwareUpdateChecker.UpdateAvailable += OnUpdateAvailableBackground;

            var assembly = Assembly.GetAssembly(typeof(MainWindow));
            string resultMsg = string.Empty;
            bool isError = false;

            if (!checkInBackground)
            {
                _softwareUpdateChecker.UpdateAvailable -= OnUpdateAvailable;
                _softwareUpdateChecker.UpdateAvailable += OnUpdateAvailable;
            }

            _softwareUpdateChecker.CheckForUpdates(MotionPerfect.Properties.Settings.Default.URLUpdateCheck, 8496, checkInBackground, out isError, out resultMsg);

            if (!checkInBackground)
            {
                // Avoid to keep firing on dialog
                _softwareUpdateChecker.UpdateAvailable -= OnUpdateAvailable;

                if (!string.IsNullOrEmpty(resultMsg))
                {
                    this.__buttonUpdateAvailable.Visibility = Visibility.Collapsed;
                    MPMessageBox.Show(isError ? MPMessageBox.Outlook.Warning : MPMessageBox.Outlook.Information, this, isError ? LocalResources.StringTable.StrError : LocalResources.StringTable.StrNoUpdatesFound, resultMsg);
                }
            }
        }

        private void OnUpdateAvailable(object sender, Jalvador.SharedLibrary.SoftwareUpdateChecker.UpdateEventArgs e)
        {
            var sid = new Sid.Windows.Controls.TaskDialog();
            sid.TaskDialogWindow.Title = LocalResources.StringTable.TitleUpdateAvailable;
            sid.TaskDialogWindow.IsCloseButtonEnabled = true;
            sid.TaskDialogWindow.ShowInTaskbar = false;
            MPMessageBox.SetOutlook(sid, MPMessageBox.Outlook.Information);
            sid.Header = LocalResources.StringTable.StrUpdatesFound;
            sid.Detail = null;
            sid.ParentWindowHandle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            sid.TaskDialogButton = Sid.Windows.Controls.TaskDialogButton.Ok;
            var uaa = new UpdateAvailableAction(sid.TaskDialogWindow);
            sid.Content = uaa;
            sid.Show();
            if (uaa.GoToDownloadPage)
                OpenDownloadPage();
        }
        private void OnUpdateAvailableBackground(object sender, Jalvador.SharedLibrary.SoftwareUpdateChecker.UpdateEventArgs e)
        {
            this.__buttonUpdateAvailable.Visibility = Visibility.Visible;
        }

        private void __buttonIgnoreUpdateClick(object sender, RoutedEventArgs e)
        {
            this.__buttonUpdateAvailable.Visibility = Visibility.Collapsed;
            e.Handled = true;
        }

        private void OpenDownloadPage()
        {
            Jalvador.SharedLibrary.ShellAPI.ShellExecute(
                IntPtr.Zero,
                "open",
                MotionPerfect.Properties.Settings.Default.URLDownload,
                String.Empty,
                String.Empty,
                1);
        }

        private void __buttonUpdateAvailable_Click(object sender, RoutedEventArgs e)
        {
            this.OpenDownloadPage();
            e.Handled = true;
        }

        #region IPanelMainWindow
        // --------------------------------------------------------------------------------------------------
        #region PublicMembers
        // --------------------------------------------------------------------------------------------------
#if false // repeats of MainWindow.cs / MainWindow.ChildWindows.cs, which build
        public System.Windows.Window Window
        {
            get { return this; }
        }
#endif
        public bool IsToolVisible(string toolName)
        {
            if (MainDockingManager == null)
                return true;
            var anchorable = this.GetToolContrainer(toolName);
            return anchorable != null && anchorable.IsVisible;
        }
        #endregion
        // --------------------------------------------------------------------------------------------------
        #region PublicFacets
        // --------------------------------------------------------------------------------------------------
        public bool CanCancelClosing { get; set; }

        // --------------------------------------------------------------------------------------------------
        #endregion
        // --------------------------------------------------------------------------------------------------

        #endregion
        // --------------------------------------------------------------------------------------------------
        #region Cmd_ShowMPV3Help
        private void Cmd_ShowMPV3Help_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            MPV3Help.LaunchHelp();
            e.Handled = true;
        }
        private void Cmd_ShowMPV3Help_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            bool helpExists = false;
            if (MPV3Help != null)
                helpExists = MPV3Help.HelpExists();
            e.CanExecute = helpExists;
            e.ContinueRouting = false;
        }
        #endregion
        // --------------------------------------------------------------------------------------------------
        #region Cmd_ShowBasicHelp
        void Cmd_ShowBasicHelp_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            Jalvador.MotionPerfect.Editor.BASIC.ProgramEditorContext_BAS.HelpBAS.LaunchHelp();
            e.Handled = true;
        }
        void Cmd_ShowBasicHelp_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = MotionPerfect.Editor.BASIC.ProgramEditorContext_BAS.HelpBAS.HelpExists();
            e.ContinueRouting = false;
        }
        #endregion
        // --------------------------------------------------------------------------------------------------
        private void HelpAbout_Click(object sender, RoutedEventArgs e)
        {
            // Create and configure the about box
            this.ShowChildDialog(new AboutBox());
        }

        private void ViewLogFile_Click(object sender, RoutedEventArgs e)
        {
            if (MotionPerfect.Properties.DiagnosticSettings.Default.EnableLogToFile)
                MotionPerfect.Properties.DiagnosticSettings.Default.ViewLogFile();
        }

        #endregion
        // --------------------------------------------------------------------------------------------------

        #region INotifyPropertyChanged Members
        // ==================================================================================================
        // INotifyPropertyChanged Members
        // --------------------------------------------------------------------------------------------------
#if false // repeats of MainWindow.cs / MainWindow.ChildWindows.cs, which build
        public event PropertyChangedEventHandler PropertyChanged;
#endif
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        // ==================================================================================================
        // Controller Menu
        // --------------------------------------------------------------------------------------------------
        private void ShowProgramAutorunDialog(IRunnableItem selectedProgram)
        {
            try
            {
                var controller = Controller;
                var dlg = new ProgramPowerUpWindow(controller, selectedProgram?.RemoteState as ProgramRemoteState);

                if (ShowChildDialog(dlg) == true)
                {
                    CancelableOperation.ExecuteInThread(oc =>
                    {
                        foreach (var pi in dlg.ProgramItems)
                        {
                            if (pi.StartupProcess != pi.RemoteState.AutorunProcess)
                                try
                                {
                                    controller.SetAutorun(pi.RemoteState, pi.StartupProcess);
                                }
                                catch (Exception e)
                                {
                                    Logger.LogMessage(LogMessageType.Error, e.Message);
                                }
                        }
                    },
                    new SimpleCommunicationsContext());
                }
            }
            catch (CancelableOperationException) { }
            catch (Exception e)
            {
                MPMessageBox.Show(MPMessageBox.Outlook.Warning, this, LocalResources.StringTable.StrError, e.Message);
            }
        }
        private void ShowProgramRunOnProcessDialog(IRunnableItem selectedProgram)
        {
            try
            {
                var prs = selectedProgram?.RemoteState as ProgramRemoteState;
                var dlgProcess = new RunOnProcessWindow(prs);
                ShowChildDialog(dlgProcess);
            }
            catch (CancelableOperationException) { }
            catch (Exception e)
            {
                MPMessageBox.Show(MPMessageBox.Outlook.Warning, this, LocalResources.StringTable.StrError, e.Message);
            }
        }
        #region Controller Menu
        // -------------------------------------------------------------------------------------------------
        // Controller Interfaces Menu event handlers
        private void InterfacesMenuItem_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                Controller.EnumCommInterfaces(false);
            }
            catch (Exception serious)
            {
                Logger.LogMessage(LogMessageType.Error, serious.InnerException != null ? serious.InnerException.Message : serious.Message);
            }
        }
        private void InterfaceMenuItem_Click(object sender, RoutedEventArgs e)
        {
            object dc = null;
            if (sender is FrameworkElement)
                dc = ((FrameworkElement)sender).DataContext;
            else if (sender is FrameworkContentElement)
                dc = ((FrameworkContentElement)sender).DataContext;

            if (dc != null && dc is ControllerCommsParameters)
                OpenCommInterfaceParametersDlg( dc as ControllerCommsParameters, true);
            e.Handled = true;
        }
        private void InterfacesRootMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            bool keepOpen = true;
            if (item != null)
            {
                if (item.ItemsSource == null)
                {
                    try
                    {
                        Controller.EnumCommInterfaces(false);
                        item.ItemsSource = Controller.ControllerCommInterfaces;
                    }
                    catch (Exception serious)
                    {
                        Logger.LogMessage(LogMessageType.Error, serious.InnerException != null ? serious.InnerException.Message : serious.Message);
                        MPMessageBox.Show(MPMessageBox.Outlook.Warning, this, LocalResources.StringTable.StrInterfaceScan, string.Format(LocalResources.StringTable.StrScanError0, serious.Message));
                        // so not to re-open at the end
                        keepOpen = false;
                    }
                    if (item.ItemsSource != null /*no error*/ && !Controller.ControllerCommInterfaces.Any())
                    {
                        MPMessageBox.Show(MPMessageBox.Outlook.Information, this, LocalResources.StringTable.StrInterfaceScan, LocalResources.StringTable.StrNoInterfacesFound);
                        // so not to re-open at the end
                        keepOpen = false;
                    }
                }
            }
            e.Handled = true;
            if (keepOpen)
            { 
                __miController.IsSubmenuOpen = true;
                item.IsSubmenuOpen = true;
            }
        }
        public void OpenCommInterfaceParametersDlg(ControllerCommsParameters comm, bool canExportToStartup)
        {
            if (comm != null && comm.IsEditable)
            {
                Controller controller = this.Controller;
                if (comm is ControllerCommsParameters_Ethernet)
                {
                    try
                    {
#pragma warning disable CC0022
                        // Display the configuration dialog and modify the current configuration settings
                        InterfaceConfigurationDlg_Ethernet dlg = new InterfaceConfigurationDlg_Ethernet(comm as ControllerCommsParameters_Ethernet);
                        dlg.EnableExportToSTARTUP = canExportToStartup;
                        ShowChildDialog(dlg);
#pragma warning restore CC0022
                    }
                    catch (ApplicationException appException)
                    {
                        // invalid parameters are reported in the dialog but if there is a problem the window will not be displayed hence the cathc block here
                        Logger.LogMessage(LogMessageType.Error, appException.Message);
                    }
                }
                else if (comm is ControllerCommsParameters_Serial)
                {
                    try
                    {
                        // Display the configuration dialog and modify the current configuration settings
                        InterfaceConfigurationDlg_Serial dlg = new InterfaceConfigurationDlg_Serial(comm as ControllerCommsParameters_Serial);
                        dlg.EnableExportToSTARTUP = canExportToStartup;
                        ShowChildDialog(dlg);
                    }
                    catch (ApplicationException appException)
                    {
                        // invalid parameters are reported in the dialog but if there is a problem the window will not be displayed hence the catch block here
                        Logger.LogMessage(LogMessageType.Error, appException.Message);
                    }
                }
            }
        }
        // --------------------------------------------------------------------------------------------------
        #endregion
        #region Startup Functions
        public static MainWindow Instance
        {
            get
            {
                return _instance;
            }
        }
        public static Brush BrushBackground
        {
            get
            {
                if (_brushBackground == null)
                {
                    InitMainWindowInfo();
                    if (_mainWindowInfo.Value.background != null)
                    {
                        _brushBackground = _mainWindowInfo.Value.background.CreateWPFBrush();
                    }
                    else
                    {
                        // Mirror static resource default setting in MainWindow.xaml
                        var gb = new MP3LinearGradientBrush();
                        gb.SetMPv3Defaults();
                        _brushBackground = gb.CreateWPFBrush();
                    }
                }
                return _brushBackground;
            }
        }

        public static Brush BrushLogo
        {
            get
            {
                if (_brushLogo == null)
                {
                    InitMainWindowInfo();
                    var logoInfo = _mainWindowInfo.Value.logoInfo;
                    _brushLogo = logoInfo.CreateImageBrush(ImageSourceLogo);
                }
                return _brushLogo;
            }
        }

        public static ImageSource ImageSourceLogo
        {
            get
            {
                if (_imageSourceLogo == null)
                {
                    Uri logoImageUri = null;
                    if (File.Exists(_logoImagePath)
                        && File.Exists(_logoImageSignPath)
                        && SharedCode.FileVerify.Verify(_logoImagePath, _logoImageSignPath, "Jalvador.MotionPerfect.SignVerify.public.bin", SharedCode.FileVerify.VerifySignNative))
                    {
                        // Have custom logo
                        logoImageUri = new Uri(_logoImagePath);
                    }
                    else
                    {
                        logoImageUri = new Uri("pack://application:,,,/MotionPerfectV3;component/Images/Logo.png");
                    }
                    _imageSourceLogo = new BitmapImage(logoImageUri);
                    _imageSourceLogo.Freeze();
                }
                return _imageSourceLogo;
            }
        }

        private static void InitMainWindowInfo()
        {
            if (_mainWindowInfo == null)
            {
                var mainWindowInfo = new Jalvador.SharedCode.MainWindowInfo();
                mainWindowInfo.SetDefaults();
                _mainWindowInfo = mainWindowInfo;
                try
                {
                    if (File.Exists(_mainWindowInfoPath)
                        && File.Exists(_mainWindowInfoSignPath)
                        && SharedCode.FileVerify.Verify(_mainWindowInfoPath, _mainWindowInfoSignPath, "Jalvador.MotionPerfect.SignVerify.public.bin", SharedCode.FileVerify.VerifySignNative))
                    {
                        using (var stream = new FileStream(_mainWindowInfoPath, FileMode.Open, FileAccess.Read))
                        {
                            Object o = _mainWindowInfoSerializer.Deserialize(stream);
                            if (o is Jalvador.SharedCode.MainWindowInfo)
                            {
                                _mainWindowInfo = (Jalvador.SharedCode.MainWindowInfo)o;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // default to standard design
                }
            }
        }
        #endregion

        // --------------------------------------------------------------------------------------------------
        #region IMainWindow
        // --------------------------------------------------------------------------------------------------
#if false // repeats of MainWindow.cs / MainWindow.ChildWindows.cs, which build
        private List<INavigator<IBreakpoint>> _breakpointNavigators;
        private ObservableCollection<IDocumentContainer> _documentContainers = new ObservableCollection<IDocumentContainer>();
#endif
        #region Public Members
        // --------------------------------------------------------------------------------------------------
        public void NavigateTo(IBreakpoint bp)
        {
            foreach (var navigator in this._breakpointNavigators)
                if (navigator.NavigateTo(bp))
                    break;
        }
        public bool IsTarget(object container, IBreakpoint target)
        {
            foreach (var navigator in this._breakpointNavigators)
                if (navigator.IsTarget(container, target))
                    return true;
            return false;
        }

        public ObservableCollection<IDocumentContainer> DocumentContainers
        {
            get
            {
                return _documentContainers;
            }
        }
        #endregion
        // --------------------------------------------------------------------------------------------------

        public Xceed.Wpf.AvalonDock.Layout.LayoutAnchorable GetToolContrainer(string toolName)
        {
            return this.MainDockingManager.Layout
                .Descendents()
                .OfType<Xceed.Wpf.AvalonDock.Layout.LayoutAnchorable>()
                .FirstOrDefault(la => la.ContentId == toolName);
        }
        public Xceed.Wpf.AvalonDock.Layout.LayoutAnchorable GetToolContrainer(IToolControl toolControl)
        {
            return this.MainDockingManager.Layout
                .Descendents()
                .OfType<Xceed.Wpf.AvalonDock.Layout.LayoutAnchorable>()
                .FirstOrDefault(la => la.Content == toolControl);
        }
        private void OnModifySTARTUP_MenuItemLoaded(object sender, RoutedEventArgs e)
        {
            // STARTUP Program Gereration
            if (sender is MenuItem item && this.Controller.IsInChannelMode)
            {
                StartupProgramGenerationDlg.Section section =
                    StartupProgramGenerationDlg.Section.Axes
                    | StartupProgramGenerationDlg.Section.VR
                    | StartupProgramGenerationDlg.Section.TABLE;
                try
                {
                    this.Controller.EnumCommInterfaces(false);
                }
                catch (Exception serious)
                {
                    Logger.LogMessage(LogMessageType.Error, serious.InnerException != null ? serious.InnerException.Message : serious.Message);
                }
                if (this.Controller.ControllerCommInterfaces != null)
                {
                    foreach (ControllerCommsParameters param in this.Controller.ControllerCommInterfaces)
                    {
                        if (param is ControllerCommsParameters_Ethernet)
                        {
                            section |= StartupProgramGenerationDlg.Section.Ethernet;
                        }
                        else if (param is ControllerCommsParameters_Serial)
                        {
                            if (((ControllerCommsParameters_Serial)param).Current.PortNumber == 1)
                            {
                                section |= StartupProgramGenerationDlg.Section.SerialPort1;
                            }
                            else if (((ControllerCommsParameters_Serial)param).Current.PortNumber == 2)
                            {
                                section |= StartupProgramGenerationDlg.Section.SerialPort2;
                            }
                        }
                    }
                }
                item.DataContext = section;
            }
        }

        private void MenuItemWorkInProgress_Click(object sender, RoutedEventArgs e)
        {
            // Just here to highlight the WIP

        }

        private void MenuItemGCCollect_Click(object sender, RoutedEventArgs e)
        {
        }
        #endregion
        #region IMainWindow
        // --------------------------------------------------------------------------------------------------
        public static bool GetSkipSizeChanged(UIElement element)
        {
            return (bool)element.GetValue(SkipSizeChangedProperty);
        }
        public static void SetSkipSizeChanged(UIElement element, bool value)
        {
            element.SetValue(SkipSizeChangedProperty, BoxedBool.Box(value));
        }
        public IToolControl OpenOrCreateToolControl(string toolName)
        {
            IToolControl toolControl = null;
            // Post to UI thread 
            this.ExecuteInUIContext(() =>
            {
                if (this.MainDockingManager == null)
                    return;
                var anchorable = this.GetToolContrainer(toolName);
                if (anchorable == null)
                {
                    anchorable = new LayoutAnchorable() { ContentId = toolName };

                    var tc = this.CreateAndAssignToolControl(anchorable, false);
                    if (tc == null)
                        return;
                    this.AddToLayout(anchorable, tc.Tool.LastPosition);
                }
                anchorable.Show();
                if (anchorable.IsVisible)
                    anchorable.IsActive = true;
                toolControl = anchorable.Content as IToolControl;
            });
            return toolControl;
        }
        // --------------------------------------------------------------------------------------------------
        #endregion
    }
}
