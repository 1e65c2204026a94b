/*
 * Manages the main window's child windows and hosted content. It hooks AvalonDock floating windows
 * so their size is written into tool position settings and the main window is focused when they
 * close or hide. It shows owned modal and modeless child windows and tracks them through weak
 * references. It also opens or reuses document containers and tool windows, and follows the active
 * document with change and close notifications. As the component host, it routes installed menu
 * items, toolbar items, breakpoint navigators and configuration page factories to named
 * destinations, placing UI items in order with InsertByOrder.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Drawing;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Windows.Interop;
using System.Xml.XPath;
using System.Xml.Xsl;

using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Editing;

using Aga.Controls;
using Aga.Controls.Tree;

using Xceed.Wpf.AvalonDock;
using Xceed.Wpf.AvalonDock.Layout;
using Xceed.Wpf.AvalonDock.Controls;

using Microsoft.Win32;

using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;

using Jalvador.CommunicationsLibrary;

using Jalvador.MotionPerfect.StartupProgram;
using Jalvador.MotionPerfect.Editor.MC_CONFIG;
using Jalvador.MotionPerfect.LocalResources;
using System.Threading;

using System.Runtime.InteropServices.ComTypes;
#endregion


namespace Jalvador.MotionPerfect
{
    public partial class MainWindow : Window,
        ILayoutUpdateStrategy, IMainWindow, INotifyPropertyChanged, IComponentHost
    {
        #region FloatingWindowSizeChanged
        /// <summary>
        /// Only additions are handled; removed floating windows are unhooked in
        /// OnFloatingWindowClosed instead.
        /// </summary>
        private void OnFloatingWindowsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // Attaching is deferred through the dispatcher at Input priority, so it runs after
                // this collection change has been handled. A new model with no matching control at
                // that point is skipped by AttachToFloatingWindows.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Input,
                    new Action<IEnumerable<LayoutFloatingWindow>>(AttachToFloatingWindows),
                    e.NewItems.OfType<LayoutFloatingWindow>());
            }
        }

        /// <summary>
        /// Links each new floating-window model to its control in
        /// MainDockingManager.FloatingWindows. It makes the main window the owner, hooks
        /// visibility, close and size handlers, and applies the stored size settings of the tool it
        /// contains.
        /// </summary>
        private void AttachToFloatingWindows(IEnumerable<LayoutFloatingWindow> fws)
        {
            var layout = MainDockingManager.Layout;
            foreach (var nfw in fws)
            {
                var fwc = MainDockingManager.FloatingWindows.FirstOrDefault((fwc_) => fwc_.Model == nfw);
                if (fwc != null)
                {
                    // An owner that is already set is kept; only ownerless controls are given this
                    // window.
                    if (fwc.Owner == null)
                        fwc.Owner = this;
                    // Each handler is removed before it is added. If the same control is attached
                    // twice, it therefore ends up with one subscription rather than two.
                    _dpdVisibility.RemoveValueChanged(fwc, OnFloatingWindowVisibilityChanged);
                    _dpdVisibility.AddValueChanged(fwc, OnFloatingWindowVisibilityChanged);
                    fwc.Closed -= OnFloatingWindowClosed;
                    fwc.Closed += OnFloatingWindowClosed;
                    fwc.SizeChanged -= OnFloatinWindowSizeChanged;
                    fwc.SizeChanged += OnFloatinWindowSizeChanged;

                    LayoutAnchorableFloatingWindowControl lafwc = fwc as LayoutAnchorableFloatingWindowControl;
                    if (lafwc != null)
                    {
                        LayoutAnchorableFloatingWindow lafw = lafwc.Model as LayoutAnchorableFloatingWindow;
                        if (lafw != null)
                        {
                            // Only the first anchorable found under the root panel decides the
                            // size settings. Other anchorables in the same floating window are
                            // ignored here.
                            LayoutAnchorable lafwContent = lafw.RootPanel.Descendents().OfType<LayoutAnchorable>().FirstOrDefault();
                            if (lafwContent != null)
                            {
                                IToolControl toolCtl = lafwContent.Content as IToolControl;
                                if (toolCtl != null)
                                {
                                    // The window control and that tool's LastPosition are passed
                                    // on. Nothing is applied when the content is not an
                                    // IToolControl.
                                    FixSizeToContentAndResizeMode(lafwc, toolCtl.Tool.LastPosition);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets fwidth and fheight of each hosted tool's LastPosition to the window's actual size,
        /// for every anchorable under the window's model. This is skipped entirely while
        /// GetSkipSizeChanged reports true for the control.
        /// </summary>
        private void OnFloatinWindowSizeChanged(object sender, SizeChangedEventArgs e)
        {
            var lafwc = sender as LayoutFloatingWindowControl;
            if (lafwc == null) return;
            if (GetSkipSizeChanged(lafwc)) return;

            ILayoutElement le = lafwc.Model;
            foreach (var lac in le.Descendents().OfType<LayoutAnchorable>())
            {
                var tgm = lac.Content as IToolControl;
                if (tgm != null && tgm.Tool != null)
                {
                    // Anchorables whose content is not an IToolControl, or whose Tool is null, are
                    // left alone.
                    var tst = tgm.Tool.LastPosition;
                    tst.fwidth = lafwc.ActualWidth;
                    tst.fheight = lafwc.ActualHeight;
                }
            }
        }

        /// <summary>
        /// Undoes the three subscriptions made in AttachToFloatingWindows, so a closed control no
        /// longer calls back into this window. Focus then goes back to the main window.
        /// </summary>
        private void OnFloatingWindowClosed(object sender, EventArgs e)
        {
            var lafwc = sender as LayoutFloatingWindowControl;
            if (lafwc == null) return;
            _dpdVisibility.RemoveValueChanged(lafwc, OnFloatingWindowVisibilityChanged);
            lafwc.Closed -= OnFloatingWindowClosed;
            lafwc.SizeChanged -= OnFloatinWindowSizeChanged;
            this.Focus();
        }

        /// <summary>
        /// Any state other than Visible, whether hidden or collapsed, moves focus back to the main
        /// window. Becoming visible does nothing.
        /// </summary>
        private void OnFloatingWindowVisibilityChanged(object sender, EventArgs e)
        {
            var lafwc = sender as LayoutFloatingWindowControl;
            if (lafwc == null) return;

            if (lafwc.Visibility != System.Windows.Visibility.Visible)
            {
                this.Focus();
            }
        }
        #endregion

        #region IMainWindow Members

        IController IMainWindow.Controller
        {
            get { return Controller; }
        }
        
        IProject IMainWindow.Project
        {
            get { return Project; }
        }

        IProgressIndicator IMainWindow.Progress
        {
            get { return Progress; }
        }

        /// <summary>
        /// The settings page is selected by the full type name of T, handed to the solution's
        /// application settings display.
        /// </summary>
        public void DisplaySettingsPage<T>() where T : ISettingsPage
        {
            Solution.Instance.DisplayApplicationSettings(typeof(T).FullName);
        }

        #region show child dialog 

        /// <summary>
        /// Same as the two-argument overload with closeOnDisconnect set to true.
        /// </summary>
        public bool? ShowChildDialog(Window dlg)
        {
            return ShowChildDialog(dlg, true);
        }

        /// <summary>
        /// Shows dlg modally, owned by this window, and returns the ShowDialog result. When
        /// closeOnDisconnect is true the dialog is pushed onto _currentModalWindows as a weak
        /// reference for the duration of the call.
        /// </summary>
        public bool? ShowChildDialog(Window dlg, bool closeOnDisconnect)
        {
            try
            {
                if (dlg.Icon == null)
                    dlg.Icon = Icon;
                dlg.Owner = this;
                // The one-time reposition handler is removed before adding, so it is attached
                // exactly once. The finally block detaches it again whatever the outcome.
                dlg.Loaded -= UIExtensions.OnOneTimeWndLoadedRepositionOnScreen;
                dlg.Loaded += UIExtensions.OnOneTimeWndLoadedRepositionOnScreen;
                if (closeOnDisconnect)
                    _currentModalWindows.Push(new WeakReference(dlg));
                // A tool-window style shown in the taskbar is switched to no window style before
                // display.
                if (dlg.WindowStyle == WindowStyle.ToolWindow && dlg.ShowInTaskbar)
                    dlg.WindowStyle = WindowStyle.None;
                return dlg.ShowDialog();
            }
            finally
            {
                if (dlg != null)
                    dlg.Loaded -= UIExtensions.OnOneTimeWndLoadedRepositionOnScreen;

                // Pops entries from the top of the stack while they are dead or refer to this
                // dialog. It stops at the first live entry for another window. Example: with the
                // stack [A, dlg] and dlg on top, dlg is popped, then A stays if it is still alive.
                while (_currentModalWindows.Count > 0)
                {
                    var w = _currentModalWindows.Peek();
                    if (w.IsAlive && w.Target != dlg)
                        break;
                    _currentModalWindows.Pop();
                }

                // Focus returns to the main window after the dialog closes, and also if ShowDialog
                // threw.
                this.Focus();
            }
        }

        public void ShowChildWindow(Window wnd)
        {
            ShowChildWindow(wnd, true);
        }

        /// <summary>
        /// Shows wnd modelessly, owned by this window, and returns at once. A window that is not
        /// reachable from any display, judged by its handle, is centred on the primary screen
        /// first.
        /// </summary>
        public void ShowChildWindow(Window wnd, bool closeOnDisconnect)
        {
            if (wnd.Icon == null)
                wnd.Icon = Icon;
            wnd.Owner = this;
            var wih = new WindowInteropHelper(wnd);
            if (!WindowLocationCorrector.IsAccessibleFromAnyDisplay(wih.Handle))
                WindowLocationCorrector.CenterWindowOnPrimaryScreen(wnd);
            // Tracked as a weak reference, so the list does not keep the window alive. Nothing in
            // this method removes the entry later.
            if (closeOnDisconnect)
                _currentModelessWindows.Add(new WeakReference(wnd));
            wnd.Show();
        }

        #endregion

        #region Open Document

        /// <summary>
        /// Reuses an open container that matches the hibernated content, or creates a new one, then
        /// wakes it with the activate flag. DocumentContentOpened is raised only when Awake returns
        /// a control; the returned control may be null.
        /// </summary>
        public IDocumentControl OpenDocumentContent(IHibernatedContent hibernated, bool activate)
        {
            var dc = FindDocumentContent(hibernated) as DocumentContainer;
            if (dc == null)
                dc = new DocumentContainer(hibernated);
            var dctl = dc.Awake(activate);
            if (dctl != null) {
                 DocumentContentOpened?.Invoke(this,dctl);
            }// if DocumentContentOpened != null
                
            return dctl;
        }

        /// <summary>
        /// Builds the default editor's hibernated description for the item. When none exists it
        /// returns null without opening anything.
        /// </summary>
        public IDocumentControl OpenDocumentContent(IItemBase item, bool activate)
        {
            var hibernated = HibernationManager.CreateDefaultEditorFor (item);
            if (hibernated == null)
                return null;

            return OpenDocumentContent(hibernated, activate);
        }

        /// <summary>
        /// A container is returned only when MatchContained returns true and also sets matched to
        /// true. Null hibernated content, a missing docking manager or no match gives null.
        /// </summary>
        public IDocumentContainer FindDocumentContent(IHibernatedContent hibernated)
        {
            if (MainDockingManager != null && hibernated != null)
            {
                foreach (DocumentContainer dc in DocumentContainers)
                {
                    bool matched = false;

                    if (dc.MatchContained(hibernated, out matched))
                    {
                        if (matched)
                            return dc;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// fires when the document is fully surfaced.
        /// </summary>
        public event DocumentContentOpenedHandler   DocumentContentOpened;

        #endregion

        #region Open Tool Window

        /// <summary>
        /// Blank, whitespace-only or null names throw before any lookup. Otherwise the named tool
        /// is opened, or created if needed.
        /// </summary>
        public IToolControl OpenToolWindow(string toolName)
        {
            if (string.IsNullOrWhiteSpace(toolName))
                throw new ArgumentException(StringTable.StrNullOrEmptyToolName, "toolName");
            return OpenOrCreateToolControl(toolName);
        }

        /// <summary>
        /// The tool name comes from the factory, so each factory maps to the name it creates.
        /// </summary>
        public IToolControl OpenToolWindow(ToolFactory factory)
        {
            if (factory == null)
                throw new ArgumentNullException("factory");
            return OpenOrCreateToolControl(factory.CreateToolName());
        }

        /// <summary>
        /// The lookup runs inside ExecuteInUIContext. The result is whatever the lambda has
        /// assigned by the time that call returns. The result stays null when there is no docking
        /// manager, no container, or content that is not an IToolControl.
        /// </summary>
        public IToolControl FindToolWindow(string toolName)
        {
            IToolControl toolControl = null;
            this.ExecuteInUIContext(() =>
            {
                if (MainDockingManager == null) return;
                var lac = GetToolContrainer(toolName);
                if (lac != null)
                {
                    toolControl = lac.Content as IToolControl;
                }
            });
            return toolControl;
        }
         
        #endregion 

        #region AdjustFloatingWindowSizeToToolContent
        /// <summary>
        /// Resizes the floating window hosting toolControl from its tool's LastPosition. A null
        /// argument throws; a control with no container is ignored.
        /// </summary>
        public void AdjustFloatingWindowSizeToToolContent(IToolControl toolControl)
        {
            if (toolControl == null)
                throw new ArgumentNullException("toolControl");

            var lac = this.GetToolContrainer(toolControl);
            if (lac != null)
                AdjustFloatingWindowFromToolSettings(lac, toolControl.Tool.LastPosition);
        }
        #endregion

        /// <summary>
        /// Returns the first container with content whose DataContext is the same reference as
        /// dataContext, or null. Containers without content are skipped.
        /// </summary>
        public IDocumentContainer HasOpenedDocumentFor(object dataContext)
        {
            foreach (DocumentContainer dc in DocumentContainers)
            {
                if (dc.Content != null)
                {
                    var obj = (FrameworkElement)dc.Content;
                    if (obj != null && dc.DataContext == dataContext)
                        return dc;
                }
            }
            return null;
        }


        /// <summary>
        /// Subscriptions are forwarded straight to MainDockingManager, so handlers see its sender
        /// and fire for any active content, not only documents.
        /// </summary>
        public event EventHandler ActiveContentChanged
        {
            add { MainDockingManager.ActiveContentChanged += value; }
            remove { MainDockingManager.ActiveContentChanged -= value; }
        }

        /// <summary>
        /// Reads and writes the docking manager's ActiveContent directly.
        /// </summary>
        public object ActiveContent
        {
            get { return MainDockingManager.ActiveContent; }
            set { MainDockingManager.ActiveContent = value; }
        }

        void OnActiveContentChanged(object sender, EventArgs e)
        {
            UpdateActiveDocument();
        }

        public event EventHandler<ActiveDocumentChangedEventArgs> ActiveDocumentChanged;

        /// <summary>
        /// Holds the last active document container. Activating a tool or other non-document
        /// content leaves it unchanged.
        /// </summary>
        public IDocumentContainer ActiveDocument
        {
            get { return _lastActiveDocument; }
        }

        void RaiseActiveDocumentChanged(IDocumentContainer oldDoc, IDocumentContainer newDoc)
        {
            // The delegate is copied first, so a handler removed on another thread between the
            // check and the call does not leave a null invoke.
            var handlers = ActiveDocumentChanged;
            if (handlers != null)
                handlers(this, new ActiveDocumentChangedEventArgs(oldDoc, newDoc));    
        }

        /// <summary>
        /// Content that is not an IDocumentContainer, or the same container again, is ignored.
        /// Otherwise the Closed handler moves from the old document to the new one, the field is
        /// updated, and the change is raised with both documents.
        /// </summary>
        private void UpdateActiveDocument()
        {
            var newDoc = MainDockingManager.ActiveContent as IDocumentContainer;
            if (newDoc == null || newDoc == _lastActiveDocument) return;
            var oldDoc = _lastActiveDocument;
            if (oldDoc != null)
                oldDoc.Closed -= OnDoc_Closed;
            _lastActiveDocument = newDoc;

            // Removing before adding keeps a single Closed subscription, even if this document was
            // hooked earlier.
            newDoc.Closed -= OnDoc_Closed;
            newDoc.Closed += OnDoc_Closed;
            RaiseActiveDocumentChanged(oldDoc, newDoc);
        }

        /// <summary>
        /// Every closing document is unhooked. Only the one that is still current is cleared, and
        /// the change is raised with null as the new document.
        /// </summary>
        void OnDoc_Closed(object sender, EventArgs e)
        {
            var doc = sender as IDocumentContainer;
            if (doc == null) return;
            doc.Closed -= OnDoc_Closed;
            if (_lastActiveDocument != doc) return;
            _lastActiveDocument = null;
            RaiseActiveDocumentChanged(doc, null);
        }
        #endregion

        /// <summary>
        /// Only the autorun and run-on-process values open a dialog for selectedProgram. Any other
        /// value does nothing.
        /// </summary>
        public void ShowRunnableCfgWindow(IRunnableItem selectedProgram, RunnableCFGWindow windowType, object parameter)
        {
            switch (windowType)
            {
                case RunnableCFGWindow.RW_AUTORUN:
                    ShowProgramAutorunDialog(selectedProgram);
                    break;
                case RunnableCFGWindow.RW_RUNONPROCESS:
                    ShowProgramRunOnProcessDialog(selectedProgram);
                    break;
                default:
                    break;
            }
        }
        
        /// <summary>
        /// Shows the name dialog seeded from the ref arguments and returns true on confirmation,
        /// copying name, descriptor and storage back. On cancel or a null result only itemStorage
        /// is reset to null, and itemName and itemType keep the caller's values.
        /// </summary>
        public bool SelectItemNameUI(string title, ref string itemName, ref IItemDescriptorBase itemType, ref ProgramStorage_t? itemStorage, bool canSelectStorage)
        {
            ProgramAddControl ctl = new ProgramAddControl(Project, false);
            if (!string.IsNullOrEmpty(title))
                ctl.NameDialog.Title = title;

            ctl.NameDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // The user may pick a descriptor only when the caller gave none. A supplied itemType
            // is fixed.
            ctl.CanChangeItemDescriptor = itemType == null;
            ctl.ItemName = itemName;
            ctl.ItemStorage = itemStorage;
            ctl.ItemDescriptor = itemType;
            ctl.CanSelectStorage = canSelectStorage;

            bool? bRes = this.ShowChildDialog(ctl.NameDialog);
            if (bRes == null || bRes == false)
            {
                itemStorage = null;
                return false;
            }

            itemName = ctl.ItemName;
            itemType = ctl.ItemDescriptor;
            itemStorage = ctl.ItemStorage;
            return true;           
        }

        /// <summary>
        /// A null descriptor list means every registered descriptor. The ref handling matches
        /// SelectItemNameUI, except that the descriptor can always be changed here.
        /// </summary>
        public bool SelectNewItemUI(string title, ref string itemName, IEnumerable<IItemDescriptorBase> possibleDescriptors, ref ProgramStorage_t? itemStorage, bool canSelectStorage, ref IItemDescriptorBase itemType)
        {
            if (possibleDescriptors == null)
                possibleDescriptors = RegistryProjectItemDescriptors.Descriptors.OfType<IItemDescriptorBase>();

            // Count() enumerates the sequence once here. With exactly one candidate the plain name
            // dialog is used instead of the descriptor list.
            if (possibleDescriptors.Count() == 1)
                return SelectItemNameUI(title , ref itemName, ref itemType, ref itemStorage, canSelectStorage);

            ProgramAddControl ctl = new ProgramAddControl(Project, false, false, possibleDescriptors);
            if (!string.IsNullOrEmpty(title))
                ctl.NameDialog.Title = title;

            ctl.NameDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ctl.CanChangeItemDescriptor = true;
            ctl.ItemName = itemName;
            ctl.ItemStorage = itemStorage;
            ctl.ItemDescriptor = itemType;
            ctl.CanSelectStorage = canSelectStorage;

            bool? bRes = this.ShowChildDialog(ctl.NameDialog);
            if (bRes == null || bRes == false)
            {
                itemStorage = null;
                return false;
            }

            itemName = ctl.ItemName;
            itemType = ctl.ItemDescriptor;
            itemStorage = ctl.ItemStorage;
            return true;    
        }

        /// <summary>
        /// The thread that owns this window's dispatcher.
        /// </summary>
        public Thread OwningThread
        {
            get { return this.Dispatcher.Thread; }
        }

        public Window Window
        {
            get { return this; }
        }

        public IProjectManager ProjectManager
        {
            get { return _projectManager; }
        }

        public IStartupProgramEditHelper CreateStartupProgramEditHelper()
        {
            return new StartupProgramEditHelper(this);
        }

        /// <summary>
        /// Same as the three-argument overload with error reporting turned on.
        /// </summary>
        public bool RunTryCatchBlock(Action op, string titleOnError)
        {
            return RunTryCatchBlock(op, true, titleOnError);
        }

        /// <summary>
        /// Runs op and returns true if it completes. Any exception is caught, which means the
        /// method itself does not throw for op's errors.
        /// </summary>
        public bool RunTryCatchBlock(Action op, bool reportError, string titleOnError)
        {
            try
            {
                op(); return true;
            }
            catch (Exception e)
            {
                // When reportError is false the message box is suppressed, but the error is still
                // logged as "titleOnError: message" and false is returned.
                if (reportError)
                {
                    MPMessageBox.Show(MPMessageBox.Outlook.Error, this, titleOnError, e.Message);
                }
                Logger.LogMessage(LogMessageType.Error, titleOnError + ": " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Created on first access and reused for later reads.
        /// </summary>
        public IItemContentsManager ItemContentsManager
        {
            get {

                if (_itemContentsManager == null)
                    _itemContentsManager = new ItemContentsManagerImpl(this);

                return _itemContentsManager; 
            }
        }


        /// <summary>
        /// Created on first access and reused for later reads.
        /// </summary>
        public IToolBarPositionService ToolBarManager
        {
            get {

                if (_toolbarManager == null)
                    _toolbarManager = new ToolBarPositionService(this);

                return _toolbarManager; 
            }
        }

        

        /// <summary>
        /// Routes a component to the UI collection or registry named by destinationPath. A
        /// component that is a FetchUIObjectDelegate is called with a parent control to produce the
        /// item; any other component is inserted as it is. Unknown paths throw ArgumentException.
        /// </summary>
        public void InstallComponent(string destinationPath, object key, object component)
        {
            if (string.IsNullOrEmpty(destinationPath))
                throw new ArgumentException(StringTable.StrArgumentNullOrEmpty, "destinationPath");

            if (component == null)
                throw new ArgumentNullException("component");

            var fetch = component as FetchUIObjectDelegate;

            #region MainMenu
            #region MainWindow.Menu
            if (destinationPath == "MainWindow.Menu")
            {
                var col = __MainMenu.Items;
                var item = fetch == null ? component : fetch(__MainMenu);
                // Placement within the collection follows the item's order value, as worked out in
                // InsertByOrder.
                InsertByOrder(col, item);
            }


            else if (destinationPath == "MainWindow.Menu.Tools")
            {
                var col = __miTools.Items;
                var item = fetch == null ? component : fetch(__miTools);
                InsertByOrder(col, item);
            }
            else if (destinationPath == "MainWindow.Menu.Program")
            {
                var col = __miProgram.Items;
                var item = fetch == null ? component : fetch(__miProgram);
                InsertByOrder(col, item);
            }
            else if (destinationPath == "MainWindow.Menu.Build/Run")
            {
                var col = __miBuildRun.Items;
                var item = fetch == null ? component : fetch(__miProgram);
                InsertByOrder(col, item);
            }
            else if (destinationPath == "MainWindow.Menu.Controller")
            {
                var col = __miController.Items;
                var item = fetch == null ? component : fetch(__miProgram);
                InsertByOrder(col, item);
            }
            else if (destinationPath == "MainWindow.Menu.Edit")
            {
                var col = __miEdit.Items;
                var item = fetch == null ? component : fetch(__miProgram);
                InsertByOrder(col, item);
            }
            //form help menu
            else if (destinationPath == "MainWindow.Help.Help")
            {
                var col = __miHelp.Items;
                var item = fetch == null ? component : fetch(__miProgram);
                InsertByOrder(col, item);
            }
            else if (destinationPath == "MainWindow.Menu.Project")
            {
                var col = __miProject.Items;
                var item = fetch == null ? component : fetch(__miProgram);
                InsertByOrder(col, item);
            }
            else if (destinationPath == "MainWindow.Menu.Search")
            {
                var col = __miSearch.Items;
                var item = fetch == null ? component : fetch(__miProgram);
                InsertByOrder(col, item);
            }
            else if (destinationPath == "MainWindow.Menu.Window")
                InsertByOrder(__miWindow.Items, fetch == null ? component : fetch(__miProgram));

            #endregion
            #region MainWindow.ContextMenu
            else if (destinationPath == "MainWindow.ContextMenu.Project")
            {
                var col = __contextMenuSB.Items;
                var item = fetch == null ? component : fetch(__miProgram);
                InsertByOrder(col, item);
            }
            #endregion
            #endregion
            else if (destinationPath == "MainWindow.ToolBar")
            {
                var col = __ToolBar.Items;
                var item = fetch == null ? component : fetch(__ToolBar);
                InsertByOrder(col, item);
            }
            else if (destinationPath == "MainWindow.Navigator.Breakpoints")
            {
                // A component that is not an INavigator of IBreakpoint is accepted without effect
                // and without error.
                if (component is INavigator<IBreakpoint>)
                    _breakpointNavigators.Add(component as INavigator<IBreakpoint>);
            }
            else if (destinationPath == "App.McConfigPage")
            {
                // A component that is not a page factory is accepted without effect and without
                // error.
                if (component is IMCConfigEditorPageFactory)
                    MC_CONFIGEditor.RegisterPageFactory(component as IMCConfigEditorPageFactory );
            }
            else 
            throw new ArgumentException(StringTable.StrUnknownTarget, "destinationPath");
        }

        

        /// <summary>
        /// Checks that destinationPath is non-empty and key is non-null, throwing ArgumentException
        /// or ArgumentNullException otherwise.
        /// </summary>
        public void UninstallComponent(string destinationPath, object key)
        {
            if (string.IsNullOrEmpty(destinationPath))
                throw new ArgumentException(StringTable.StrArgumentNullOrEmpty, "destinationPath");

            if (key == null)
                throw new ArgumentNullException("key");
        }
        #region static
        // use this when an element is not deemed to keep the order  
        public static uint GetElementOrder(object element)
        {
            // UI elements report their order through GetOrder, IOrdered objects through Order.
            // Anything else gets uint.MaxValue, which InsertByOrder treats as unordered.
            if (element is UIElement)
                return (element as UIElement).GetOrder();
            else if (element is IOrdered)
                return (element as IOrdered).Order;
            else
                return uint.MaxValue;
        }

        /// <summary>
        /// Order 0 always goes first and uint.MaxValue always goes last. Any other order goes
        /// before the first existing ordered item with a larger order, and after items with an
        /// equal order.
        /// </summary>
        public static void InsertByOrder(ItemCollection items, object item)
        {
            var order = GetElementOrder(item);

            switch (order)
            {
                case 0u:
                    items.Insert(0, item);
                    return;
                case uint.MaxValue:
                    items.Add(item);
                    return;
                default: 
                    break; 
            }

            // Unordered items are skipped, and index ends one past the last ordered item that is
            // not larger. Example: orders [10, MaxValue, 30] and inserting 20 give index 2,
            // between the unordered item and 30. Orders [10, MaxValue] give index 1, before the
            // unordered item. An empty collection, or one holding only unordered items, keeps
            // index at Count and appends.
            int index = items.Count;
            for (int i = 0; i < items.Count; i++)
            {
                uint o = GetElementOrder(items[i]);
                if (o == uint.MaxValue)
                    continue;
                index = i;
                if (o > order)
                    break;
                index += 1;
            }
            items.Insert(index, item);
        }
        #endregion
    }


}
