/*
 * Defines the routed commands of the HMI designer and wires them up as class-level bindings, so
 * that any PageEditor, Window or FrameworkElement instance handles them without per-instance
 * setup. Page commands find their page from a PageEditor sender or from an HMIPage parameter,
 * reach the main window through the page's RootItem owner, and open tool windows, the emulator or
 * save and upload dialogs. Property-grid commands take an HMIPropertyItemDescriptor parameter and
 * walk all of its hosts, comparing each host's serialized current value with its TGTInfo default.
 * The binding and event-action commands share one popup per thread. When nothing is set yet, they
 * first show a context menu and open the popup only after the menu closes and leaves content
 * behind.
 */
using System;
using System.Linq;
using System.Windows.Input;
using System.Windows;
using Jalvador.SharedLibrary;
using Jalvador.HMIComponents;
using Jalvador.HMIComponents.Editor;
using System.Threading;
using System.Printing;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Jalvador.TGDLib;
using System.Diagnostics;
using Sid.Windows.Controls;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// Holds every command as a static field. The static constructor runs before the first use of
    /// any static member, so the class bindings exist as soon as any command here is touched.
    /// </summary>
    public class StaticCommands
    {
        /// <summary>
        /// Name of a system-wide named mutex, looked up only to tell whether a client instance is
        /// already running.
        /// </summary>
        private const string s_MutexNameHMIClient = @"HMIClientInstance";
        /// <summary>
        /// Created with no text, name or gesture; several of these get class bindings in the static
        /// constructor below.
        /// </summary>
        public static RoutedUICommand Cmd_ShowProperties = new RoutedUICommand();
        public static RoutedUICommand Cmd_ShowToolbox = new RoutedUICommand();
        public static RoutedUICommand Cmd_RunPage = new RoutedUICommand();
        public static RoutedUICommand Cmd_UploadHMI = new RoutedUICommand();
        public static RoutedUICommand Cmd_MoveSelected = new RoutedUICommand();
        /// <summary>
        /// Carries an Escape key gesture, so pressing Escape inside any element that binds this
        /// command invokes it.
        /// </summary>
        public static RoutedUICommand Cmd_CancelMode =
            new RoutedUICommand(Properties.Localizable.CmdCancelCurrentMode,
                                "Cmd_CancelMode",
                                typeof(StaticCommands),
                                new InputGestureCollection { new KeyGesture(Key.Escape) });
        public static RoutedUICommand Cmd_SelectNext = new RoutedUICommand();
        public static RoutedUICommand Cmd_SelectPrev = new RoutedUICommand();
        /// <summary>
        /// Its owner type is HMIResourceDictionary, but the binding that handles it is registered
        /// on Window, so it works from any window.
        /// </summary>
        public static readonly RoutedUICommand Cmd_SetupUniplayHMI = 
            new RoutedUICommand(Properties.Localizable.CmdSetupUniplayHMI,
                              "Cmd_SetupUniplayHMI",
                              typeof(HMIResourceDictionary));
        public static readonly RoutedUICommand Cmd_HMIHelp =
            new RoutedUICommand(Properties.Localizable.Cmd_HMIHelp,
                              "Cmd_HMIHelp",
                              typeof(HMIResourceDictionary));
        /// <summary>
        /// Evaluated once during type initialization. If Find yields no entry, the launch command
        /// below stays disabled for the rest of the process.
        /// </summary>
        private static ClientUpdates.Update? s_win32HMIClient = ClientUpdates.Find(TGDLib.Platform.WindowsDesktop);
        public static readonly RoutedUICommand Cmd_LounchWin32HMIClient =
            new RoutedUICommand(Properties.Localizable.Cmd_LounchWin32HMIClient,
                              "Cmd_LounchWin32HMIClient",
                              typeof(HMIResourceDictionary));
        public static readonly RoutedUICommand Cmd_LoadDefault = 
            new RoutedUICommand(Properties.Localizable.CmdLoadDefault, 
                                "Cmd_LoadDefault",
                                typeof(StaticCommands));
        public static readonly RoutedUICommand Cmd_ResetDefault = 
            new RoutedUICommand(Properties.Localizable.CmdResetDefault, 
                                "Cmd_ResetDefault",
                                typeof(StaticCommands));
        public static readonly RoutedUICommand Cmd_SetCurrentAsDefault = 
            new RoutedUICommand(Properties.Localizable.CmdSetCurrentAsDefault, 
                                "Cmd_SetCurrentAsDefault",
                                typeof(StaticCommands));
        public static readonly RoutedUICommand Cmd_SetBinding =
            new RoutedUICommand(Properties.Localizable.CmdSetDataBinding, 
                                "Cmd_SetBinding",
                                typeof(StaticCommands));
        /// <summary>
        /// ThreadStatic and left without an initializer, because an initializer would run on one
        /// thread only. Each thread creates its own popup lazily on first use.
        /// </summary>
        [ThreadStatic]
        private static BindingPopup _bindingPopup;
        public static readonly RoutedUICommand Cmd_SetActionList =
            new RoutedUICommand(Properties.Localizable.StrSetEventActionList,
                               "Cmd_SetActionList",
                               typeof(StaticCommands));
        [ThreadStatic]
        private static EventActionPopup _eventActionPopup;

        /// <summary>
        /// Static field initializers have already run here, so every command object exists before
        /// it is bound. Window-level bindings make the setup, help and client-launch commands
        /// reachable from any window, not only from an editor.
        /// </summary>
        static StaticCommands()
        {
            CommandManager.RegisterClassCommandBinding(typeof(PageEditor),
                            new CommandBinding(Cmd_ShowProperties, Cmd_ShowProperties_Execute, Cmd_ShowProperties_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(PageEditor),
                            new CommandBinding(Cmd_ShowToolbox, Cmd_ShowToolbox_Execute, Cmd_ShowToolbox_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(PageEditor),
                            new CommandBinding(Cmd_RunPage, Cmd_RunPage_Execute, Cmd_RunPage_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(PageEditor),
                            new CommandBinding(Commands.Cmd_Save, Cmd_Save_Execute, Cmd_Save_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(PageEditor),
                            new CommandBinding(Cmd_UploadHMI, Cmd_UploadHMI_Execute, Cmd_UploadHMI_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(PageEditor),
                            new CommandBinding(Commands.Cmd_PrintPreview, Cmd_PrintPreview_Execute));
            CommandManager.RegisterClassCommandBinding(typeof(PageEditor),
                            new CommandBinding(Commands.Cmd_PrintPageSetup, Cmd_PrintPageSetup_Execute));
            CommandManager.RegisterClassCommandBinding(typeof(Window),
                            new CommandBinding(Cmd_SetupUniplayHMI, Cmd_SetupUniplayHMI_Execute, Cmd_SetupUniplayHMI_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(Window),
                            new CommandBinding(Cmd_HMIHelp, Cmd_HMIHelp_Execute, Cmd_HMIHelp_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(Window),
                            new CommandBinding(Cmd_LounchWin32HMIClient, Cmd_LounchWin32HMIClient_Execute, Cmd_LounchWin32HMIClient_CanExecute));
            // The property-grid commands are bound separately on FrameworkElement so they route
            // from any element inside the grid.
            InitPropertyGridCommandBindings();
        }

        #region Command handlers.

        static void Cmd_CanExecute_IfWidgetsSelected(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Always enabled; the execute handler itself returns quietly when no page can be resolved.
        /// </summary>
        static void Cmd_ShowProperties_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// The page comes from the sender when it is a PageEditor and otherwise from the command
        /// parameter. Only a page whose Owner is a RootItem leads to the main window, and any other
        /// page does nothing.
        /// </summary>
        static void Cmd_ShowProperties_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var sourcePage = sender as PageEditor;
            var page = sourcePage != null ? sourcePage.Page : e.Parameter as HMIPage;
            if (page == null)
                return;
            var rootItem = page.Owner as RootItem;
            if (rootItem != null)
            {
                var mw = rootItem.Project.MainWindow;
                // The opening goes through the main window's RunTryCatchBlock, with no local
                // try/catch here.
                mw.RunTryCatchBlock(() => mw.OpenToolWindow(PropertiesControl.Factory));
            }
        }

        static void Cmd_ShowToolbox_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        static void Cmd_ShowToolbox_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var sourcePage = sender as PageEditor;
            var page = sourcePage != null ? sourcePage.Page : e.Parameter as HMIPage;
            if (page == null)
                return;
            var rootItem = page.Owner as RootItem;
            if (rootItem != null)
            {
                var mw = rootItem.Project.MainWindow;
                // Opens the toolbox by its string identifier, whereas the properties command
                // passes a factory object.
                mw.RunTryCatchBlock(() => mw.OpenToolWindow("tool_ToolBoxControl"));
            }
        }

        static void Cmd_RunPage_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        static void Cmd_RunPage_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var sourcePage = sender as PageEditor;
            var page = sourcePage != null ? sourcePage.Page : e.Parameter as HMIPage;
            if (page == null)
                return;
            var root = page.Owner as RootItem;
            if (root != null)
            {
                var mw = root.Project.MainWindow;
                // The emulator gets both the page and the HMI folder path of its root, and is
                // shown as a child dialog of the main window.
                var window = new EmulatorWindow(page, root.GetHMIFolderPath());
                mw.ShowChildDialog(window);
            }
        }

        /// <summary>
        /// Enabled only when the sender is a PageEditor with unsaved changes; invoking it from any
        /// other element leaves it disabled.
        /// </summary>
        static void Cmd_Save_CanExecute (object sender, CanExecuteRoutedEventArgs e)
        {
            var sourcePage = sender as PageEditor;
            e.CanExecute = sourcePage != null && sourcePage.IsModified;
        }

        static void Cmd_Save_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var sourcePage = sender as PageEditor;
            var page = sourcePage != null ? sourcePage.Page : e.Parameter as HMIPage;
            if (page == null)
                return;
            var rootItem = page.Owner as RootItem;
            if (rootItem != null)
            {
                sourcePage.SaveDocument(true);
            }
        }

        static void Cmd_UploadHMI_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Saves every modified open document first, so that the upload reflects what the editors
        /// show, and then uploads each device that uses the sender's page. One catch covers both
        /// phases: the first failure stops the loop and skips the remaining devices, and a single
        /// error box reports it.
        /// </summary>
        static void Cmd_UploadHMI_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var mw = MPSingletons.MainWindow;
            try
            {
                if (mw != null)
                {
                    var controller = mw.Controller;
                    // GetOrCreate is used because the project may not have a root item yet when
                    // this command runs.
                    var root = RootItem.GetOrCreate(mw.Project);
                    foreach (var doc in root.OpenedDocuments)
                    {
                        var editor = doc.Content as IDocumentEditor;
                        if (editor != null)
                        {
                            if (editor.IsModified)
                                editor.SaveDocument(true);
                        }
                    }
                    // The upload step needs a PageEditor sender to know which page's users to
                    // upload; from any other sender only the saving happens.
                    var sourceEditor = sender as PageEditor;
                    if (sourceEditor != null)
                    {
                        var page = sourceEditor.Page;
                        foreach (var di in root.UsersOf(page))
                        {
                            di.SaveAndUpload(controller);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // `mw as Window` yields null when the main window object is not a WPF Window, and
                // that null is then passed as the message box owner.
                MPMessageBox.Show(MPMessageBox.Outlook.Error, mw as Window, Properties.Localizable.MsgSynchronizationWithControllerFailed, ex.Message);
            }
        }

        /// <summary>
        /// The preview is titled with the page's name. Any exception is shown in a message box
        /// owned by the editor's window instead of propagating.
        /// </summary>
        static void Cmd_PrintPreview_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var editor = sender as PageEditor;
            if (editor == null)
                return;
            try
            {
                Print.PrintPreviewDialog(editor, editor.Page.Name);
            }
            catch (System.Exception ex)
            {
                MPMessageBox.Show(MPMessageBox.Outlook.Error, 
                    Window.GetWindow(editor), 
                    Properties.Localizable.MsgPrintPreviewFailed, ex.Message);
            }
        }

        static void Cmd_PrintPageSetup_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var editor = sender as PageEditor;
            if (editor == null)
                return;
            try
            {
                Print.PageSetupDialog(editor);
            }
            catch (System.Exception ex)
            {
                MPMessageBox.Show(MPMessageBox.Outlook.Error,
                   Window.GetWindow(editor),
                   Properties.Localizable.MsgPageSetupFailed, ex.Message);
            }
        }

        /// <summary>
        /// Enabled only while the main-window singleton exists. Setting Handled stops the query
        /// from routing further once this class handler has answered.
        /// </summary>
        static void Cmd_SetupUniplayHMI_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var mw = MPSingletons.MainWindow;
            e.CanExecute = mw != null;
            e.Handled = true;
        }

        static void Cmd_SetupUniplayHMI_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                RootItem.RunHMIDeviceSetup(MPSingletons.MainWindow);
            }
            catch (System.Exception ex)
            {
                // The error box is owned by Application.Current.MainWindow, not by the
                // MPSingletons main window that the setup call uses.
                MPMessageBox.Show(MPMessageBox.Outlook.Error, 
                    Application.Current.MainWindow,
                    Properties.Localizable.StrError, ex.Message);
            }
        }

        static void Cmd_HMIHelp_CanExecute(object sender, CanExecuteRoutedEventArgs args)
        {
            args.CanExecute = true;
        }

        static void Cmd_HMIHelp_Execute(object sender, ExecutedRoutedEventArgs args)
        {
            HMIHelp.LaunchGeneralHelp();
        }

        /// <summary>
        /// Depends only on whether a client update entry was found when the type was initialized.
        /// </summary>
        static void Cmd_LounchWin32HMIClient_CanExecute(object sender, CanExecuteRoutedEventArgs args)
        {
            args.CanExecute = s_win32HMIClient.HasValue;
        }

        /// <summary>
        /// When a project is open and its controller is synchronized, it saves modified documents
        /// and uploads every device. An upload failure shows an error and aborts without launching.
        /// Without a synchronized project the upload is skipped and the launch proceeds directly.
        /// Before starting the executable, it checks whether a client is already running and asks
        /// the user.
        /// </summary>
        static void Cmd_LounchWin32HMIClient_Execute(object sender, ExecutedRoutedEventArgs args)
        {
            if (s_win32HMIClient.HasValue)
            {
                try
                {
                    var mw = MPSingletons.MainWindow;
                    try
                    {
                        // Short-circuit order matters: a null main window never reaches the
                        // Project or Controller members.
                        if (mw != null && mw.Project.IsProject && mw.Controller.IsSynchronized)
                        {
                            var controller = mw.Controller;
                            var root = RootItem.GetOrCreate(mw.Project);
                            foreach (var doc in root.OpenedDocuments)
                            {
                                var editor = doc.Content as IDocumentEditor;
                                if (editor != null)
                                {
                                    if (editor.IsModified)
                                        editor.SaveDocument(true);
                                }
                            }
                            // Unlike the upload command, this uploads every device of the root,
                            // not only the users of one page.
                            foreach (var di in root.Devices)
                            {
                                di.SaveAndUpload(controller);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        MPMessageBox.Show(MPMessageBox.Outlook.Error, mw as Window, Properties.Localizable.MsgSynchronizationWithControllerFailed, ex.Message);
                        return;
                    }
                    // Stays false when the mutex does not exist, and the empty catch below covers
                    // that case.
                    bool alreadyRunning = false;
                    try
                    {
                        // This does not require rights beyond what a non-elevated user has.
                        // But it does require the user to be not be running in an elevated mode, or
                        // the user to have given us explicit access to the mutex in question.
                        using (Mutex mutex = Mutex.OpenExisting(s_MutexNameHMIClient, System.Security.AccessControl.MutexRights.ReadPermissions))
                        {
                            // Opening succeeded, so some process holds the named mutex. The handle
                            // is disposed at once because only the mutex's existence matters.
                            alreadyRunning = true;
                        }
                    }
                    catch (WaitHandleCannotBeOpenedException)
                    {
                        // do nothing. Happens if no such mutex
                    }
                    // No is the default button; only an explicit Yes goes on to start a second
                    // client.
                    if (alreadyRunning)
                        if (MPMessageBox.Show(MPMessageBox.Outlook.Information, 
                                              Window.GetWindow(sender as DependencyObject),
                                              Properties.Localizable.StrAlreadyRunning, 
                                              Properties.Localizable.StrClientAlreadyRunningStartAnother, 
                                              TaskDialogButton.YesNo, 
                                              TaskDialogResult.No) != TaskDialogResult.Yes)
                            return;
                    // Starts the executable path stored in the update entry; a failure to start is
                    // caught by the outer handler.
                    Process.Start(s_win32HMIClient.Value._exe);
                }
                catch (Exception ex)
                {
                    // Also catches mutex errors other than a missing mutex, such as
                    // UnauthorizedAccessException when the mutex exists but cannot be opened. In
                    // that case the client is not started.
                    MPMessageBox.Show(MPMessageBox.Outlook.Error,
                        Window.GetWindow(sender as DependencyObject),
                        Properties.Localizable.StrError, ex.Message);
                }
            }
        }

        #region PropertyGrid commands handlers

        /// <summary>
        /// The descriptor travels as the command parameter, so the class handlers never depend on
        /// which grid element raised the command.
        /// </summary>
        static void InitPropertyGridCommandBindings()
        {
            CommandManager.RegisterClassCommandBinding(typeof(FrameworkElement),
                            new CommandBinding(Cmd_LoadDefault, Cmd_LoadDefault_Execute, Cmd_LoadDefault_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(FrameworkElement),
                            new CommandBinding(Cmd_ResetDefault, Cmd_ResetDefault_Execute, Cmd_ResetDefault_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(FrameworkElement),
                            new CommandBinding(Cmd_SetCurrentAsDefault, Cmd_SetCurrentAsDefault_Execute, Cmd_SetCurrentAsDefault_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(FrameworkElement),
                            new CommandBinding(Cmd_SetBinding, Cmd_SetBinding_Execute, Cmd_SetBinding_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(FrameworkElement),
                            new CommandBinding(Cmd_SetActionList, Cmd_SetActionList_Execute, Cmd_SetActionList_CanExecute));
        }

        /// <summary>
        /// Enabled as soon as one host would change. A host with an empty default counts when its
        /// descriptor can reset the value. A host with a default counts when the serialized current
        /// value differs from it. For example, with default "10" and a value serializing to "10"
        /// the host is skipped, while a value of "12" enables the command.
        /// </summary>
        static void Cmd_LoadDefault_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            var pid = e.Parameter as HMIPropertyItemDescriptor;
            if (pid == null)
                return;
            var propName = pid.Name;
            foreach (var host in pid.Hosts)
            {
                var ph = host.GetPropertyHost(propName);
                var defaultValue = ph.TGTInfo.DefaultValue;
                var pd = ph.Descriptor;
                if (String.IsNullOrEmpty(defaultValue))
                {
                    if (!pd.CanResetValue(host.Content))
                        continue;
                    e.CanExecute = true;
                    break;
                }
                var currentValue = Serializers.SerializeValue(pd.GetValue(host.Content));
                if (defaultValue != currentValue)
                {
                    e.CanExecute = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Applies the same per-host rules as CanExecute: an empty default resets the value through
        /// the descriptor, and otherwise the default string is parsed back to the property type.
        /// All of it runs inside one undo group so a single undo reverts every host.
        /// </summary>
        static void Cmd_LoadDefault_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var pid = e.Parameter as HMIPropertyItemDescriptor;
            if (pid == null)
                return;
            var control = pid.EditorControl;
            bool undoGroupOpen = false;
            try
            {
                // The flag records whether a group really opened, so the finally block closes only
                // a group this call opened, even when OpenUndoGroup throws.
                undoGroupOpen = control.OpenUndoGroup(String.Format(Properties.Localizable.StrReset_0_, pid.DisplayName));
                var propName = pid.Name;
                foreach (var host in pid.Hosts)
                {
                    var ph = host.GetPropertyHost(propName);
                    var defaultValue = ph.TGTInfo.DefaultValue;
                    var pd = ph.Descriptor;
                    if (String.IsNullOrEmpty(defaultValue))
                    {
                        if (pd.CanResetValue(host.Content))
                            pd.ResetValue(host.Content);
                        continue;
                    }
                    var currentValue = Serializers.SerializeValue(pd.GetValue(host.Content));
                    if (defaultValue != currentValue)
                    {
                        // The parsed value is assigned through pid.Value, not through pd on the
                        // current host. It is parsed with that host's property type and the
                        // descriptor's editor.
                        pid.Value = Serializers.ParseValue(defaultValue, pd.PropertyType, pid.Editor);
                    }
                }
            }
            finally
            {
                if (undoGroupOpen)
                    control.CloseUndoGroup();
            }
        }

        /// <summary>
        /// Scans hosts in order. The first host whose TGTInfo is a PrivateProperty decides the
        /// result through HasPrivateDefault and ends the scan. Before that, any host with a
        /// non-empty default enables the command. For example, a plain host with an empty default
        /// followed by a private property without a private default leaves the command disabled.
        /// </summary>
        static void Cmd_ResetDefault_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            var pid = e.Parameter as HMIPropertyItemDescriptor;
            if (pid == null)
                return;
            var propName = pid.Name;
            foreach (var host in pid.Hosts)
            {
                var ph = host.GetPropertyHost(propName);
                var prp = ph.TGTInfo as PrivateTGT.PrivateComponent.PrivateProperty;
                if (prp != null)
                {
                    e.CanExecute = prp.HasPrivateDefault;
                    break;
                }
                if (!String.IsNullOrEmpty(ph.TGTInfo.DefaultValue))
                {
                    e.CanExecute = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Clears defaults host by host: private properties through ResetPrivateDefault, whose
        /// result feeds the dirty flag, and others by emptying DefaultValue. No undo group is
        /// opened here.
        /// </summary>
        static void Cmd_ResetDefault_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var pid = e.Parameter as HMIPropertyItemDescriptor;
            if (pid == null)
                return;
            bool dirty = false;
            var propName = pid.Name;
            foreach (var host in pid.Hosts)
            {
                var ph = host.GetPropertyHost(propName);
                var prp = ph.TGTInfo as PrivateTGT.PrivateComponent.PrivateProperty;
                if (prp != null)
                {
                    dirty |= prp.ResetPrivateDefault();
                    continue;
                }
                if (!string.IsNullOrEmpty(ph.TGTInfo.DefaultValue))
                {
                    ph.TGTInfo.DefaultValue = string.Empty;
                    dirty = true;
                }
            }
            if (pid.EditorControl != null)
            {
                // The page is only ever marked modified here, never cleared, and only when at
                // least one host changed.
                if (dirty)
                    pid.EditorControl.IsPageModified = dirty;
            }
        }

        /// <summary>
        /// Enabled when the current value serializes to a non-empty string and at least one host's
        /// default is empty or differs from it. A null value or an empty serialization keeps it
        /// disabled.
        /// </summary>
        static void Cmd_SetCurrentAsDefault_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            var pid = e.Parameter as HMIPropertyItemDescriptor;
            if (pid == null || pid.Value == null)
                return;
            var propName = pid.Name;
            string serializedCurrentValue = Serializers.SerializeValue(pid.Value);
            if (string.IsNullOrEmpty(serializedCurrentValue))
                return;
            foreach (var host in pid.Hosts)
            {
                var ph = host.GetPropertyHost(propName);
                var defaultValue = ph.TGTInfo.DefaultValue;
                if (String.IsNullOrEmpty(defaultValue) || defaultValue != serializedCurrentValue)
                {
                    e.CanExecute = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Writes the serialized current value as the default on every host whose default is empty
        /// or differs from it. Unlike CanExecute, it does not stop when the serialization is empty.
        /// </summary>
        static void Cmd_SetCurrentAsDefault_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var pid = e.Parameter as HMIPropertyItemDescriptor;
            if (pid == null || pid.Value == null)
                return;
            bool dirty= false;
            var propName = pid.Name;
            string serializedCurrentValue = Serializers.SerializeValue(pid.Value);
            foreach (var host in pid.Hosts)
            {
                var ph = host.GetPropertyHost(propName);
                var defaultValue = ph.TGTInfo.DefaultValue;
                if (String.IsNullOrEmpty(defaultValue) || defaultValue != serializedCurrentValue)
                {
                    ph.TGTInfo.DefaultValue = serializedCurrentValue;
                    dirty = true;
                }
            }
            if (pid.EditorControl != null)
            {
                if (dirty)
                    pid.EditorControl.IsPageModified = dirty;
            }
        }

        /// <summary>
        /// Requires a single selected instance whose property host exists and reports IsBindable.
        /// </summary>
        static void Cmd_SetBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var pid = e.Parameter as HMIPropertyItemDescriptor;
            e.CanExecute = pid != null && pid.HasSingleInstance &&
                pid.PropertyHost != null && pid.PropertyHost.TGTInfo.IsBindable;
        }

        /// <summary>
        /// Reuses the thread's popup, gives it a copy of the current binding as its DataContext,
        /// and stores the descriptor in Tag for the menu handler. With no binding yet, it shows the
        /// MCObjectContextMenu instead, and the popup opens only after that menu closes.
        /// </summary>
        static void Cmd_SetBinding_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var pid = e.Parameter as HMIPropertyItemDescriptor;
            if (pid == null || !pid.HasSingleInstance ||
                pid.PropertyHost == null || !pid.PropertyHost.TGTInfo.IsBindable)
                return;
            if (_bindingPopup == null)
            {
                _bindingPopup = new BindingPopup();
                // Subscribed once, when the popup is created. Clearing DataContext on close drops
                // the binding copy the popup was editing.
                _bindingPopup.Closed += (s, a) =>
                    {
                        var p = s as BindingPopup;
                        if (p != null)
                            p.DataContext = null;
                    };
            }
            // Closes a popup possibly left open for another property before its DataContext and
            // Tag are replaced.
            _bindingPopup.IsOpen = false;
            _bindingPopup.DataContext = pid.PropertyHost.GetBindingCopy();
            _bindingPopup.Tag = pid;
            // The popup takes its validator from the descriptor's editor, replaced on every
            // invocation.
            ValidatorHelper.SetValidator(_bindingPopup, pid.Editor.Validator);
            if (pid.PropertyHost.Binding == null)
            {
                var menu = _bindingPopup.__MCSource.TryFindResource("MCObjectContextMenu") as ContextMenu;
                if (menu != null)
                {
                    // Removing before adding keeps exactly one subscription even when the same
                    // menu resource is reused; the handler also unsubscribes itself on close.
                    menu.Closed -= OnMCSourceTypeContextMenu_Closed;
                    menu.Closed += OnMCSourceTypeContextMenu_Closed;
                    // The menu is anchored to the sender, while the popup opened later is anchored
                    // to the menu's placement target.
                    menu.PlacementTarget = sender as FrameworkElement;
                    menu.Placement = PlacementMode.Bottom;
                    menu.IsOpen = true;
                }
                return;
            }
            OpenBindingPopup(pid, e.OriginalSource as UIElement, PlacementMode.Bottom);
        }

        /// <summary>
        /// Opens the binding popup after the source menu closes, but only if the popup's
        /// DataContext is a PropertyDataBinding whose MCSource is now set. If the menu was
        /// dismissed and MCSource stayed null, the popup stays closed.
        /// </summary>
        static void OnMCSourceTypeContextMenu_Closed(object sender, EventArgs e)
        {
            var menu = sender as ContextMenu;
            if (menu != null)
            {
                menu.Closed -= OnMCSourceTypeContextMenu_Closed;
                if (_bindingPopup != null)
                {
                    var pdb = _bindingPopup.DataContext as PropertyDataBinding;
                    if (pdb != null && pdb.MCSource != null)
                    {
                        var pid = _bindingPopup.Tag as HMIPropertyItemDescriptor;
                        if (pid != null)
                            OpenBindingPopup(pid, menu.PlacementTarget, PlacementMode.Bottom);
                    }
                }
            }
        }

        /// <summary>
        /// Focuses the popup right after opening it so that keyboard input goes to it.
        /// </summary>
        private static void OpenBindingPopup(HMIPropertyItemDescriptor pid, UIElement placementTarget, PlacementMode placementMode)
        {
            _bindingPopup.PlacementTarget = placementTarget;
            _bindingPopup.Placement = placementMode;
            _bindingPopup.IsOpen = true;
            _bindingPopup.Focus();
        }

        /// <summary>
        /// Requires an event descriptor with a single selected instance.
        /// </summary>
        static void Cmd_SetActionList_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var eid = e.Parameter as HMIEventItemDescriptor;
            e.CanExecute = eid != null && eid.HasSingleInstance;
        }

        /// <summary>
        /// Mirrors the binding command for events: it reuses the thread's popup with a copy of the
        /// action list and keeps the descriptor in Tag. When the list is null or holds no actions,
        /// it shows the ActionTypesContextMenu first.
        /// </summary>
        static void Cmd_SetActionList_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var eid = e.Parameter as HMIEventItemDescriptor;
            if (eid == null || !eid.HasSingleInstance)
                return;
            if (_eventActionPopup == null)
            {
                _eventActionPopup = new EventActionPopup();
                // Attached only when the popup is created; clearing DataContext on close releases
                // the action list copy.
                _eventActionPopup.Closed += (s, a) =>
                {
                    var p = s as EventActionPopup;
                    if (p != null)
                        p.DataContext = null;
                };
            }
            _eventActionPopup.IsOpen = false;
            _eventActionPopup.DataContext = eid.EventHost.GetActionListCopy();
            _eventActionPopup.Tag = eid;
            ValidatorHelper.SetValidator(_eventActionPopup, eid.Editor.Validator);
            if (eid.EventHost.ActionList == null || !eid.EventHost.ActionList.Actions.Any())
            {
                var menu = _eventActionPopup.__ActionList.TryFindResource("ActionTypesContextMenu") as ContextMenu;
                if (menu != null)
                {
                    // Remove-then-add keeps a single subscription on a menu that can be shown many
                    // times.
                    menu.Closed -= OnActionTypeContextMenu_Closed;
                    menu.Closed += OnActionTypeContextMenu_Closed;
                    menu.PlacementTarget = sender as FrameworkElement;
                    menu.Placement = PlacementMode.Bottom;
                    menu.IsOpen = true;
                }
                return;
            }
            // With existing actions the popup opens directly, anchored to the element that
            // originated the command.
            OpenActionTypePopup(eid, e.OriginalSource as UIElement, PlacementMode.Bottom);
        }

        private static void OpenActionTypePopup(HMIEventItemDescriptor eid, UIElement placementTarget, PlacementMode placementMode)
        {
            _eventActionPopup.PlacementTarget = placementTarget;
            _eventActionPopup.Placement = placementMode;
            _eventActionPopup.IsOpen = true;
            _eventActionPopup.Focus();
        }

        /// <summary>
        /// After the action-type menu closes, opens the popup only when the copied action list now
        /// holds at least one action. A dismissed menu that added nothing leaves it closed.
        /// </summary>
        static void OnActionTypeContextMenu_Closed(object sender, EventArgs e)
        {
            var menu = sender as ContextMenu;
            if (menu != null)
            {
                menu.Closed -= OnActionTypeContextMenu_Closed;
                if (_eventActionPopup != null)
                {
                    var actionList = _eventActionPopup.DataContext as EventActionList;
                    if (actionList != null && actionList.Actions.Any())
                    {
                        var eid = _eventActionPopup.Tag as HMIEventItemDescriptor;
                        if (eid != null)
                            OpenActionTypePopup(eid, menu.PlacementTarget, PlacementMode.Bottom);
                    }
                }
            }
        }

        #endregion

        #endregion
    }
}
