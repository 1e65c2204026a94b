/*
 * Hosts one HMI page in a designer document: a WPF user control wraps a Windows Forms editor
 * component, forwards undo, clipboard, alignment, z-order and selection commands to it, and
 * exposes its selection and member descriptors to the property grid. Editors are created only
 * through CreateFromHibernation, which finds the page by name in the project's RootItem and
 * refuses pages used by devices of another client major version. It then loads the page inside a
 * cancelable UI operation and validates bindings before installing the control in its document
 * container. Setting Server keeps the RootItem's OpenedDocuments list in step with the container,
 * and closing the container saves pending changes, unloads the page and disposes the editor. The
 * nested Hibernated and HibernationManager types store an editor as just a page name and reopen it
 * later.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using System.Windows.Markup;
using Jalvador.HMIComponents.Editor;
using Jalvador.HMIComponents;
using Jalvador.TGDLib;
using Jalvador.SharedLibrary;
using System.ComponentModel;
using System.Windows.Threading;
using System.Xml.Linq;
using static Jalvador.PlugIns.HMIDesigner.ClientUpdates;
using System.Windows.Controls.Primitives;
using Sid.Windows.Controls;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// Interaction logic for PageEditor.xaml
    /// </summary>
    public partial class PageEditor : UserControl, IDocumentControl, IActiveElementProvider, IToolBoxContentProvider, IDocumentEditor, IPropertyGridDescriptorsProvider, IDisposable, IControlContext, INotifyPropertyChanged, IXmlSerializable
    {
        /// <summary>
        /// Static routed commands shared by every editor instance; the XAML command bindings route
        /// them to the matching Cmd_*_Execute handlers below, which all act on the current
        /// selection of the embedded editor control.
        /// </summary>
        public static RoutedUICommand Cmd_AlignLefts = new RoutedUICommand();
        public static RoutedUICommand Cmd_AlignRights = new RoutedUICommand();
        public static RoutedUICommand Cmd_AlignTops = new RoutedUICommand();
        public static RoutedUICommand Cmd_AlignBottoms = new RoutedUICommand();
        public static RoutedUICommand Cmd_AlignMiddles = new RoutedUICommand();
        public static RoutedUICommand Cmd_AlignCenters = new RoutedUICommand();
        public static RoutedUICommand Cmd_SameWidth = new RoutedUICommand();
        public static RoutedUICommand Cmd_SameHeight = new RoutedUICommand();
        public static RoutedUICommand Cmd_SameSize = new RoutedUICommand();
        public static RoutedUICommand Cmd_SameHSpacing = new RoutedUICommand();
        public static RoutedUICommand Cmd_SameVSpacing = new RoutedUICommand();
        public static RoutedUICommand Cmd_DataBinding = new RoutedUICommand();
        public static RoutedUICommand Cmd_BringToFront = new RoutedUICommand();
        public static RoutedUICommand Cmd_SendToBack = new RoutedUICommand();
        /// <summary>
        /// Counts editors whose load was not cancelled. CreateFromHibernation passes a delay of 0
        /// to the cancelable operation while this is zero and 500 once any editor has loaded.
        /// </summary>
        static int s_instancesCreated;

        /// <summary>
        /// One toolbox control per UI thread, shared by all editors on that thread; ToolBoxContent
        /// refills its categories from _lastTools every time it is read.
        /// </summary>
        [ThreadStatic]
        static ToolBoxContentControl _toolBoxContent;
        /// <summary>
        /// Tool set last built by OnPage_Loaded on this thread, kept so that opening another page
        /// of the same platform reuses it instead of rebuilding it.
        /// </summary>
        [ThreadStatic]
        static HMIToolBoxHelper.ToolboxTools _lastTools;

        event EventHandler _propertyDescriptorsChanged;
        event EventHandler _eventDescriptorsChanged;
        /// <summary>
        /// Page shown by this editor; set once during CreateFromHibernation and cleared in
        /// OnDispose.
        /// </summary>
        public Jalvador.HMIComponents.HMIPage Page { get; private set; }
        /// <summary>
        /// Context popup currently tracked; CloseContextMenu sets it back to null whenever the
        /// popup is found closed or is closed by it.
        /// </summary>
        PropertiesPopup _propPopup;
        IDocumentContainer _container;

        private void DeveloperTestButton_Click(object sender, RoutedEventArgs e)
        {
        }

        #region Disposable things

        ~PageEditor()
        {
            // Finalizer calls Dispose(false)
            this.OnDispose(false);
        }

        public void Dispose()
        {
            // Public implementation of Dispose pattern callable by consumers.
            this.OnDispose(true);

        }
        protected bool IsDisposing { get; private set; }
        protected bool IsDisposed { get; private set; }
        public event DisposingEventHandler Disposing;

        public delegate void DisposingEventHandler(PageEditor sender, EventArgs args);

        /// <summary>
        /// Shared disposal path for Dispose and the finalizer. IsDisposed makes every call after
        /// the first a no-op, and the Disposing event fires only on the explicit Dispose path.
        /// Server is cleared while _container is still set, because the Server setter removes
        /// _container from the RootItem's OpenedDocuments; clearing _container first would leave
        /// the entry behind. The finally block marks the editor disposed even if unhooking throws.
        /// </summary>
        protected virtual void OnDispose(bool isDisposing)
        {
            if (this.IsDisposed == true)
                return;
            try
            {
                if (isDisposing == true && this.IsDisposing == false)
                {
                    this.IsDisposing = true;

                    DisposingEventHandler fire = this.Disposing;
                    if (fire != null)
                        fire(this, EventArgs.Empty);
                }

                Jalvador.PlugIns.HMIDesigner.Properties.Settings.Default.PropertyChanged -= this.OnSettingsPropertyChanged;

                // destroy things we knows we must
                if (__ToolBoxToolBar != null)
                    __ToolBoxToolBar.Categories = null;

                // the call to set property for a RootItem will remove this editor from the list of open resources there.
                this.Server = null;

                this._container = null;
                this.Page = null;

                if (__EditorContainer != null)
                    __EditorContainer.Child = null;

                // Detach every handler the constructor attached to the editor control and the
                // component, so the component no longer holds delegates back into this editor
                // after it is disposed.
                var ec = __EditorComponent;
                if (ec != null)
                {
                    var editor = ec.EditorControl;
                    if (editor != null)
                    {
                        editor.HandleCreated -= this.OnControlHandleCreated;
                        editor.ControlAdded -= this.OnControlAddedToPage;
                        editor.Loaded -= this.OnPage_Loaded;
                        editor.EditModeFinished -= this.OnEditModeFinished;
                        editor.OnControlContextMenu -= this.DisplayContextMenu;
                        editor.Selection.SelectionChanged -= this.OnSelectionChanged;
                        editor.GotFocus -= this.OnEditorControlGotFocus;
                        editor.MouseDown -= this.OnEditorControlMouseDown;
                    }
                    ec.InactiveAreaClick -= this.HideContextMenu;
                    ec.Dispose();
                }
            }
            finally
            {
                this.IsDisposing = false;
                this.IsDisposed = true;
            }
        }
        #endregion

        #region Routed commands

        /// <summary>
        /// Update command enable state
        /// </summary>
        private void Cmd_EditUndo_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The three-part null check is needed because CanExecute can be queried before the
            // editor component is created or after its control is gone.
            e.CanExecute = this.__EditorComponent != null &&
                this.__EditorComponent.EditorControl != null &&
                this.__EditorComponent.EditorControl.CanUndo;
        }

        /// <summary>
        /// Execution for Undo command
        /// </summary>
        private void Cmd_EditUndo_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            this.__EditorComponent.EditorControl.Undo();
            e.Handled = true;
        }

        /// <summary>
        /// Update command enable state
        /// </summary>
        private void Cmd_EditRedo_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.__EditorComponent != null &&
                this.__EditorComponent.EditorControl != null &&
                this.__EditorComponent.EditorControl.CanRedo;
        }

        /// <summary>
        /// Execution for Redo command
        /// </summary>
        private void Cmd_EditRedo_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            this.__EditorComponent.EditorControl.Redo();
            e.Handled = true;
        }

        /// <summary>
        /// Update command enable state
        /// </summary>
        private void Cmd_IfSelection_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled with at least one selected control; the two variants below need more than
            // one and more than two selected controls.
            e.CanExecute = this.__EditorComponent != null &&
                this.__EditorComponent.EditorControl != null &&
                this.__EditorComponent.EditorControl.Selection.ControlsCount > 0;
        }

        /// <summary>
        /// Update command enable state
        /// </summary>
        private void Cmd_IfSelection2_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.__EditorComponent != null &&
                this.__EditorComponent.EditorControl != null &&
                this.__EditorComponent.EditorControl.Selection.ControlsCount > 1;
        }

        /// <summary>
        /// Update command enable state
        /// </summary>
        private void Cmd_IfSelection3_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.__EditorComponent != null &&
                this.__EditorComponent.EditorControl != null &&
                this.__EditorComponent.EditorControl.Selection.ControlsCount > 2;
        }

        /// <summary>
        /// Execution for AlignLefts command
        /// </summary>
        private void Cmd_AlignLefts_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            this.__EditorComponent.EditorControl.Selected_AlignToLeft();
            e.Handled = true;
        }

        /// <summary>
        /// Execution for AlignRights command
        /// </summary>
        private void Cmd_AlignRights_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            this.__EditorComponent.EditorControl.Selected_AlignToRight();
            e.Handled = true;
        }

        /// <summary>
        /// Execution for AlignTops command
        /// </summary>
        private void Cmd_AlignTops_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            this.__EditorComponent.EditorControl.Selected_AlignToTop();
            e.Handled = true;
        }

        /// <summary>
        /// Execution for AlignBottoms command
        /// </summary>
        private void Cmd_AlignBottoms_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            this.__EditorComponent.EditorControl.Selected_AlignToBottom();
            e.Handled = true;
        }

        /// <summary>
        /// Execution for AlignMiddles command
        /// </summary>
        private void Cmd_AlignMiddles_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            this.__EditorComponent.EditorControl.Selected_AlignMiddles();
            e.Handled = true;
        }

        /// <summary>
        /// Execution for AlignCenters command
        /// </summary>
        private void Cmd_AlignCenters_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            this.__EditorComponent.EditorControl.Selected_AlignCenters();
            e.Handled = true;
        }

        /// <summary>
        /// Execution for SameWidth command
        /// </summary>
        private void Cmd_SameWidth_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            this.__EditorComponent.EditorControl.Selected_SameWidth();
            e.Handled = true;
        }

        /// <summary>
        /// Execution for SameHeight command
        /// </summary>
        private void Cmd_SameHeight_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            this.__EditorComponent.EditorControl.Selected_SameHeight();
            e.Handled = true;
        }

        /// <summary>
        /// Execution for SameSize command
        /// </summary>
        private void Cmd_SameSize_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            this.__EditorComponent.EditorControl.Selected_SameSize();
            e.Handled = true;
        }

        /// <summary>
        /// Execution for SameHSpacing command
        /// </summary>
        private void Cmd_SameHSpacing_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            this.__EditorComponent.EditorControl.Selected_SameHorizontalSpacing();
            e.Handled = true;
        }

        /// <summary>
        /// Execution for SameVSpacing command
        /// </summary>
        private void Cmd_SameVSpacing_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            this.__EditorComponent.EditorControl.Selected_SameVerticalSpacing();
            e.Handled = true;
        }

        /// <summary>
        /// Update command enable state
        /// </summary>
        private void Cmd_Copy_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.__EditorComponent != null &&
                this.__EditorComponent.EditorControl != null &&
                this.__EditorComponent.EditorControl.CanCopy();
        }

        /// <summary>
        /// Execution for Copy command
        /// </summary>
        private void Cmd_Copy_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            this.__EditorComponent.EditorControl.CopySelectedToClipboard();
            e.Handled = true;
        }

        /// <summary>
        /// Update command enable state
        /// </summary>
        private void Cmd_Cut_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.__EditorComponent != null &&
                this.__EditorComponent.EditorControl != null &&
                this.__EditorComponent.EditorControl.CanCut();
        }

        /// <summary>
        /// Execution for Cut command
        /// </summary>
        private void Cmd_Cut_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            this.__EditorComponent.EditorControl.CutSelectedToClipboard();
            e.Handled = true;
        }

        /// <summary>
        /// Update command enable state
        /// </summary>
        private void Cmd_Paste_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.__EditorComponent != null &&
                this.__EditorComponent.EditorControl != null &&
                this.__EditorComponent.EditorControl.CanPaste();
        }

        /// <summary>
        /// Execution for Paste command
        /// </summary>
        private void Cmd_Paste_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // Paste goes through the validator, so pasted bindings and event actions are checked
            // against this page's server; reading Validator may create it here.
            this.__EditorComponent.EditorControl.PasteFromClipboard(this.Validator);
            e.Handled = true;
        }

        /// <summary>
        /// Update command enable state
        /// </summary>
        private void Cmd_DataBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled only when the page contains at least one content host; marking the event
            // handled stops the query from routing past this editor.
            e.CanExecute = __EditorComponent != null && 
                __EditorComponent.EditorControl != null && 
                __EditorComponent.EditorControl.Hosts.Count() > 0;
            e.Handled = true;
        }

        /// <summary>
        /// Execution for DataBinding command
        /// </summary>
        private void Cmd_DataBinding_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // Opens the bindings window modally over this editor's window and blocks until it is
            // closed.
            var editorControl = __EditorComponent.EditorControl;
            var w = new BindingsWindow(editorControl, this.Validator);
            w.Owner = Window.GetWindow(this);
            w.ShowDialog();
            e.Handled = true;
        }

        /// <summary>
        /// Execution for Print command
        /// </summary>
        public void Cmd_Print_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // Printing errors are reported in a message box rather than propagated, so a failed
            // print leaves the editor open and usable.
            try
            {
                Print.PrintDialog(this, this.Page.Name);
            }
            catch(Exception ex)
            {
                MPMessageBox.Show(MPMessageBox.Outlook.Error, 
                    Window.GetWindow(this),
                    Properties.Localizable.MsgPrintFailed,
                    ex.Message);
            }
        }

        /// <summary>
        /// Execution for CancelMode command
        /// </summary>
        private void Cmd_CancelMode_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var editor = this.__EditorComponent;
            if (editor != null && editor.EditorControl != null)
                editor.EditorControl.CancelCurrentMode();
            e.Handled = true;
        }

        /// <summary>
        /// Execution for DeleteSelected command
        /// </summary>
        private void Cmd_DeleteSelected_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.__EditorComponent != null && this.__EditorComponent.EditorControl != null)
                this.__EditorComponent.EditorControl.DeleteSelected();
            e.Handled = true;
        }

        /// <summary>
        /// Execute command for MoveSelected
        /// </summary>
        private void Cmd_MoveSelected_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // The parameter is matched case-insensitively against UP, DOWN, LEFT and RIGHT; any
            // other value, or no parameter, moves nothing but the command is still marked handled.
            var dir = e.Parameter as string;
            if (this.__EditorComponent != null && !string.IsNullOrEmpty(dir))
                if (String.Compare(dir, "UP", true) == 0)
                    this.__EditorComponent.EditorControl.MoveSelectedUp();
                else if (String.Compare(dir, "DOWN", true) == 0)
                    this.__EditorComponent.EditorControl.MoveSelectedDown();
                else if (String.Compare(dir, "LEFT", true) == 0)
                    this.__EditorComponent.EditorControl.MoveSelectedLeft();
                else if (String.Compare(dir, "RIGHT", true) == 0)
                    this.__EditorComponent.EditorControl.MoveSelectedRight();
            e.Handled = true;
        }
        /// <summary>
        /// Execution for BringToFront command
        /// </summary>
        private void Cmd_BringToFront_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.__EditorComponent != null)
                this.__EditorComponent.EditorControl.BringSelectedToFront();
            e.Handled = true;
        }

        /// <summary>
        /// Execution for SendToBack command
        /// </summary>
        private void Cmd_SendToBack_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.__EditorComponent != null)
                this.__EditorComponent.EditorControl.SendSelectedToBack();
            e.Handled = true;
        }

        private void Cmd_SelectAll_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.__EditorComponent != null)
                this.__EditorComponent.EditorControl.SelectAll();
            e.Handled = true;
        }
        private void Cmd_SelectNone_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.__EditorComponent != null)
                this.__EditorComponent.EditorControl.SelectNone();
            e.Handled = true;
        }
        private void Cmd_SelectNext_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.__EditorComponent != null)
                this.__EditorComponent.EditorControl.Selection.SelectNext();
            e.Handled = true;
        }
        private void Cmd_SelectPrev_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.__EditorComponent != null)
                this.__EditorComponent.EditorControl.Selection.SelectPrev();
            e.Handled = true;
        }

        #endregion Routed commands

        /// <summary>
        /// Created on first access from the Server and editor control as they are at that moment,
        /// then reused for the editor's lifetime; paste, the bindings window and load-time
        /// validation all share this one instance.
        /// </summary>
        public BindingAndEventActionValidator Validator
        {
            get
            {
                if (_validator == null)
                    _validator = new BindingAndEventActionValidator(this.Server, this.__EditorComponent.EditorControl);
                return _validator;
            }
        }
        BindingAndEventActionValidator _validator;
        /// <summary>
        /// Opens a new properties popup at the mouse position only when CloseContextMenu reports
        /// that nothing is still open. A right-click while a popup is showing therefore just closes
        /// it, and a locked popup stays open with no second popup opened.
        /// </summary>
        void DisplayContextMenu(HMIEditorControl sender)
        {
            if (CloseContextMenu())
            {
                _propPopup = new PropertiesPopup();
                var content = new PropertiesPopupContent();
                content.LoadContentData(this);
                _propPopup.SetContent(content);
                _propPopup.Tag = "0";
                _propPopup.DataContext = this;
                _propPopup.PlacementTarget = this;
                _propPopup.Placement = PlacementMode.Mouse;
                _propPopup.VerticalOffset = 5;
                _propPopup.StaysOpen = false;
                _propPopup.IsOpen = true;
            }
        }
        void HideContextMenu(object sender, EventArgs args)
        {
            CloseContextMenu();
        }
        /// <summary>
        /// Returns true when no popup is open (nothing tracked, or the tracked one was already
        /// closed) and false when it is locked. Otherwise it stops tracking the popup, closes it
        /// and returns its IsOpen state afterwards, which is false once the close took effect; this
        /// tells DisplayContextMenu not to reopen on the same click.
        /// </summary>
        bool CloseContextMenu()
        {
            if (_propPopup == null) 
                return true;    // not open = can close
            if (!_propPopup.IsOpen)
            {
                _propPopup = null;
                return true;    // not open = can close
            }
            if(_propPopup.Locked)   // can't close
                return false;

            var toClose = _propPopup;
            _propPopup = null; // from now member is not assigned (not tracked)
            toClose.StaysOpen = false;
            if (toClose.IsOpen)
            {
                // normally should not take effect
                toClose.IsOpen = false;
            }
            return toClose.IsOpen;  // and thus, focus stays in content to prevent tunnel.
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            var fire = PropertyChanged;
            if (fire != null)
                fire(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region IPropertyGridDescriptorsProvider Members

        PropertyItemDescriptorsProviderDelegate IPropertyGridDescriptorsProvider.PropertyDescriptorsProvider
        {
            get
            {
                // Each call builds descriptors for the selected instances: member descriptors are
                // gathered from each ContentHost's PropertyHosts and grouped, and every group
                // becomes one HMIPropertyItemDescriptor bound to this editor.
                return (object[] instances) =>
                {
                    return DescriptorsProvider<ContentHost.PropertyHost, PropertyDescriptor, IPropertyItemDescriptor>(instances, 
                        (instance) =>
                        {
                            var ch = instance as ContentHost;
                            return from ph in ch.PropertyHosts select ph.Descriptor; 
                        },
                        // converts a collection of delegates selected by user to a single delegate
                        // to be attached to a category item in property view
                        (pds) =>
                            {
                                // If none of the selected instances is a live ContentHost with
                                // content, this group yields null, so the returned array can hold
                                // null entries.
                                if (!(from ch in instances.OfType<ContentHost>()
                                   where !ch.IsDisposed && ch.Content != null
                                   select ch).Any())
                                    return null;

                                // otherwise return new one
                                return new HMIPropertyItemDescriptor(instances, pds, this);
                            }
                        );
                };
            }
        }

        EventItemDescriptorsProviderDelegate IPropertyGridDescriptorsProvider.EventDescriptorsProvider
        {
            get 
            {
                // Same flow as the property provider, but it gathers EventHosts descriptors and
                // wraps each group in an HMIEventItemDescriptor.
                return (object[] instances) =>
                {
                    return DescriptorsProvider<ContentHost.EventHost, EventDescriptor, IEventItemDescriptor>(instances,
                        (instance) =>
                        {
                            var ch = instance as ContentHost;
                            return from e in ch.EventHosts select e.Descriptor;
                        },
                        // converts a collection of delegates selected by user to a single delegate
                        // to be attached to a category item in property view
                        (eds) =>
                        {
                            if (!(from ch in instances.OfType<ContentHost>()
                                  where !ch.IsDisposed && ch.Content != null
                                  select ch).Any())
                                return null;

                            // otherwise return new one
                            return new HMIEventItemDescriptor(instances, eds, this);
                        }
                        );
                };
            }
        }

        /// <summary>
        /// Explicit accessors store subscribers in the private delegate so
        /// RaisePropertyDescriptorsChanged can fire them from inside this class.
        /// </summary>
        public event EventHandler PropertyDescriptorsChanged
        {
            add { _propertyDescriptorsChanged += value; }
            remove { _propertyDescriptorsChanged -= value; }
        }

        public event EventHandler EventDescriptorsChanged
        {
            add { _eventDescriptorsChanged += value; }
            remove { _eventDescriptorsChanged -= value; }
        }

        void RaisePropertyDescriptorsChanged()
        {
            var fire = _propertyDescriptorsChanged;
            if (fire != null)
                fire(this, EventArgs.Empty);
        }

        void RaiseEventDescriptorsChanged()
        {
            var fire = _eventDescriptorsChanged;
            if (fire != null)
                fire(this, EventArgs.Empty);
        }

        /// <summary>
        /// Groups the members of the given instances through PropertyGridInstanceHostControl, sorts
        /// the groups and converts each with creator. An empty or null grouping gives an empty
        /// array. Each group is an array of descriptors whose first element supplies the sort keys.
        /// </summary>
        internal static TID[] DescriptorsProvider<TH, TD, TID>(
            object[] instances,
            Func<object, IEnumerable<TD>> provider,
            Func<TD[], TID> creator
            )
            where TH : ContentHost.MemberHost
            where TD : MemberDescriptor
            where TID : IMemberItemDescriptor
        {
            var collection = PropertyGridInstanceHostControl.CreateMemberIntersectionCollection<TD>(
                instances, 
                provider
            );
            if (collection == null || collection.Count() == 0)
                return new TID[0];

            // OrderBy is stable, so sorting by DisplayName and then by Category gives Category
            // order with DisplayName breaking ties. For example, (Layout, Width), (Appearance,
            // Text), (Layout, Height) become (Appearance, Text), (Layout, Height), (Layout,
            // Width).
            var firstPass = from mds in collection orderby mds[0].DisplayName select mds;
            var secondPass = from mds in firstPass orderby mds[0].Category select mds;
            var thirdPass = from mds in secondPass select creator(mds);
            return thirdPass.ToArray();
        }

        #endregion IPropertyGridDescriptorsProvider Members

        #region static stuff / constructor
        /// <summary>
        /// Static, so every construction overwrites it with the assembly loaded from the Windows CE
        /// client update found at that time.
        /// </summary>
        static System.Reflection.Assembly _uniplayComponentsAssebly;

        /// <summary>
        /// Private, so only CreateFromHibernation creates editors. It throws ApplicationException
        /// when no Windows CE client update is found; the settings handler attached before that
        /// check then keeps Settings.Default pointing at a half-built instance.
        /// </summary>
        private PageEditor()
        {
            // Subscribed on the static settings object. container_Closed and OnDispose remove this handler;
            // while it is attached, Settings.Default holds a reference to this editor.
            Jalvador.PlugIns.HMIDesigner.Properties.Settings.Default.PropertyChanged += OnSettingsPropertyChanged;
            InitializeComponent();
            var uni = ClientUpdates.Find(Platform.WindowsCE);
            if (!uni.HasValue)
                throw new System.ApplicationException(Properties.Localizable.ErrCannotLoadUniplayComponents);
            _uniplayComponentsAssebly = HMIEditorControl.LoadAndRegisterAssembly(uni.Value._exe, false);

            #region Setup HMIEditor
            // Apply the stored grid, hover and snap settings and hook the control's events;
            // OnDispose removes the same editor handlers one by one.
            var editor = __EditorComponent.EditorControl;
            editor.HandleCreated += this.OnControlHandleCreated;
            editor.ControlAdded += this.OnControlAddedToPage;
            editor.Loaded += this.OnPage_Loaded;
            editor.Environment = this;
            editor.GridStep = (int)Jalvador.PlugIns.HMIDesigner.Properties.Settings.Default.EditorGridSize;
            editor.IsHoverControlEffectEnabled = Jalvador.PlugIns.HMIDesigner.Properties.Settings.Default.EditorHoverEffect;
            editor.UseGrid = Jalvador.PlugIns.HMIDesigner.Properties.Settings.Default.IsEditorGridOn;
            editor.UseObjectSnap = Jalvador.PlugIns.HMIDesigner.Properties.Settings.Default.IsEditorSnapToObjectOn;
            editor.EditModeFinished += this.OnEditModeFinished;
            editor.Selection.SelectionChanged += this.OnSelectionChanged;
            editor.GotFocus += this.OnEditorControlGotFocus;
            editor.MouseDown += this.OnEditorControlMouseDown;
            editor.OnControlContextMenu += this.DisplayContextMenu;
            __EditorComponent.InactiveAreaClick += this.HideContextMenu;
            // ActiveElementChanged forwards to the editor control's event, so this subscription
            // needs the component and its control to exist, which holds once InitializeComponent
            // has run.
            this.ActiveElementChanged += this.OnActiveElementChanged;
            #endregion
        }

        public void Activate()
        {
            if (_container != null)
                _container.Activate();
        }

        /// <summary>
        /// Opening goes through the main window with a page-name hibernation, which later reaches
        /// CreateFromHibernation via Hibernated.AwakeIn.
        /// </summary>
        internal static void RequestOpenEditor(IMainWindow mw, PageItem pi)
        {
            var h = new Hibernated(pi.Page);
            mw.OpenDocumentContent(h, true);
        }

        public IDocumentContainer Container
        {
            get { return _container; }
        }

        /// <summary>
        /// Returns null without creating an editor when the project has no RootItem, the page name
        /// is unknown, a device using the page needs another client major version, the page is
        /// already open, loading is cancelled or the user rejects unrecognized items. A null or
        /// nameless hibernation throws instead. Any other load failure restores the container's
        /// previous content and data context and reports the error.
        /// </summary>
        internal static PageEditor CreateFromHibernation(IDocumentContainer container, Hibernated h, bool activate)
        {
            if (h == null)
                throw new ArgumentNullException("h");
            if (string.IsNullOrEmpty(h.PageName))
                throw new ArgumentException(Properties.Localizable.StrPageNameNotInitialized, "h.PageName");

            RootItem ri = RootItem.GetOrCreate(container.MainWindow.Project);
            if (ri == null)
                return null;
            Jalvador.HMIComponents.HMIPage page = ri.FindPageByName(h.PageName);
            if (page == null)
                return null;

            var w = container.MainWindow;
            var cs = ClientUpdates.CurrentHMIComponentsVersion;
            // Only the major version is compared. A device needing 2.x against current components
            // 3.y blocks opening, while 3.1 against 3.4 passes; SaveDocument later raises such
            // same-major versions.
            foreach (var user in ri.UsersOf(page))
                if (user.Device.MinClientVersion.Major != cs._version.Major)
                {
                    MPMessageBox.Show(
                        MPMessageBox.Outlook.Information,
                        w.Window,
                        Properties.Localizable.StrIncompatibleVersion,
                        string.Format(
                            Properties.Localizable.ErrContentOfGreaterVersion,
                            VersionCheck.FormatSmart(user.Device.MinClientVersion),
                            VersionCheck.FormatSmart(cs._version)
                        )
                    );
                    return null;
                }

            // it's a good idea to look up the open documents collection
            // to avoid parent/children confusions
            IDocumentContainer found = w.HasOpenedDocumentFor(page);
            // An already open editor for this page is activated when requested, and null is
            // returned so no second editor is created.
            if (found != null)
            {
                if (activate)
                    found.Activate();
                return null;
            }

            var target = container;

                PageEditor ret = null;

                // these are kept so that it's easy to revert back when loading failed
                IDocumentControl oldControl = target.Content;
                object oldContext = target.DataContext;

                try
                {
                    int delay = s_instancesCreated == 0 ? 0 : 500;

                    // Runs inside the cancelable UI operation. _container is set before Server
                    // because the Server setter adds _container to the RootItem's OpenedDocuments.
                    // The status message is flushed first so it shows during the load.
                    Action<CancelableOperation.UICancelableOperationContext> longAction = (oc) =>
                        {
                            CancelableOperation.Progress.LogMessage(Properties.Localizable.StrLoadingDesigner___);
                            // need to make sure the message has been displayed
                            CancelableOperation.UpdateUI();

                            ret = new PageEditor();
                            ret._container = container;
                            ret.Server = ri;
                            ret.Page = page;
                            ret.__EditorComponent.Load(page, ri, ri.GetPrivateTGT);
                        };

                    // we wrap this in try-catch block, because we don't know where the real problem is
                    // and we want the actual content (being the 'inner' exception)
                    // to be propagated for a proper diagnostic.
                    try
                    {
                        CancelableOperation.ExecuteInUIContext(longAction, delay);
                    }
                    catch (CancelableOperationException)
                    {
                        // A cancelled load disposes whatever was built and returns null without
                        // counting the attempt in s_instancesCreated.
                        if (ret != null) ret.Dispose();
                        return null;
                    }

                    // Counted after a load attempt that was not cancelled.
                    ++s_instancesCreated;
                    
                    // When the user declines the conversion dialog the page is unloaded before
                    // disposal so the component releases it.
                    if (!ret.HandleUnrecognizedItems(container.MainWindow))
                    {
                        ret.__EditorComponent.Unload();
                        ret.Dispose();
                        return null;
                    }

                    var editor = ret.__EditorComponent.EditorControl;
                    // Every binding and event action list on the page is checked against the
                    // validator after load. Axis source references with a valid system variable
                    // name are registered in AxisParametersUsage, and the second argument is true
                    // for references that are not editable.
                    foreach (ContentHost ch in editor.Hosts)
                    {
                        foreach (var pHost in ch.PropertyHosts)
                            if (pHost.Binding != null)
                                pHost.Binding.ValidateAgainst(ret.Validator);
                        foreach (var eHost in ch.EventHosts)
                            if (eHost.ActionList != null)
                            {
                                eHost.ActionList.ValidateAgainst(ret.Validator);

                                foreach (var action in eHost.ActionList.Actions)
                                    foreach (var mcs in action.MCSourceRefs)
                                    {
                                        var axisMCS = mcs as MCSourceToAxis;
                                        if (axisMCS != null && axisMCS.HasValidSysVariableName)
                                            AxisParametersUsage.Instance.RegisterUsage(
                                                axisMCS.SysVariableName,
                                                !axisMCS.IsEditable
                                            );
                                    }
                            }
                    }

                    // redirect docContainer to display new control
                    target.DataContext = page;
                    // The container's data context becomes the page and its content this editor;
                    // activating also moves focus to it, otherwise it is only installed.
                    target.Content = ret;
                    if (activate)
                        // also change focus to the contained control
                        target.Activate();
                    else
                        target.Install();
                }
                catch (Exception ex)
                {
                    // On failure the container is returned to its previous content and context
                    // before the partly built editor is disposed.
                    target.Content = oldControl;
                    target.DataContext = oldContext;
                    if (ret != null) ret.Dispose();
                    MPMessageBox.Show(
                        MPMessageBox.Outlook.Error,
                        w as Window,
                        Properties.Localizable.MsgEditorFailedToLoad,
                        ex.Message,
                        ex.Message
                    );
                    return null;
                }

            return ret;
        }

        /// <summary>
        /// Perform conversation for those that remained uncoverted from uniplay branch to gate branch
        /// </summary>
        /// <returns></returns>
        bool HandleUnrecognizedItems(IMainWindow uiParent)
        {
            if (this.__EditorComponent.EditorControl.HostsOfUnrecognizedContent.Any())
            {
                TGDConverter converter = new TGDConverter(this);
                var content = new UnhandledHMIElements(converter);
                MPMessageBox.Show(uiParent.Window, delegate(MPMessageBox.Initializer d)
                {
                    d.outlook = MPMessageBox.Outlook.Information;
                    d.header = Properties.Localizable.StrIncompatibilityDetected;
                    d.content = content;
                    d.button = TaskDialogButton.Custom;
                    content.InitializeHandlers(d.dlg.TaskDialogWindow);
                });

                switch (content.Result)
                {
                    case UnhandledHMIElements.UserChoice.Continue :
                        break;

                    case UnhandledHMIElements.UserChoice.ResolveAndContinue :
                        if (converter.Resolve() > 0)
                            __EditorComponent.EditorControl.IsPageModified = true;
                        break;

                    default :
                        return false;
                }
            }
            return true;
        }

        #endregion static stuff

        public IInputElement DefaultFocusedElement
        {
            get { return __EditorContainer; }
        }

        /// <summary>
        /// Returns false without saving when no device of the server refers to this page or that
        /// device has no owner. Before saving, devices using the page with an older minimum client
        /// version of the same major are raised to the current one: 3.1 becomes 3.4 when components
        /// are 3.4, while 2.9 stays. The server's elements-in-use list is updated even if Save
        /// returns false.
        /// </summary>
        public bool SaveDocument(bool messageOnError)
        {
            if (this.__EditorComponent != null)
            {
                var myDev = this.GetOwnerDevice();
                if (myDev == null) return false;
                var myServ = myDev.Owner;
                if (myServ == null) return false;
                var cs = ClientUpdates.CurrentHMIComponentsVersion;
                foreach (var user in myServ.UsersOf(this.Page))
                    if (user.Device.MinClientVersion < cs._version &&
                        user.Device.MinClientVersion.Major == cs._version.Major)
                            user.Device.MinClientVersion = cs._version;
                var ret = __EditorComponent.EditorControl.Save(messageOnError);
                myDev.Owner.UpdateElementsInUse(Page.FileName);
                return ret;
            }
            return true;
        }

        public bool IsModified
        {
            get 
            {
                if (this.__EditorComponent == null || this.__EditorComponent.EditorControl == null)
                    return false;
                return this.__EditorComponent.EditorControl.IsPageModified;
            }
        }

        public bool IsLocked
        {
            get { return false; }
        }

        /// <summary>
        /// Wraps CreateFromHibernation, which already installed the editor; this binds the
        /// container title to Page.Name, hooks Closed for cleanup and sets Server from the page's
        /// owner RootItem. A null result is passed on so AwakeIn can close the empty container.
        /// </summary>
        internal static IDocumentControl InstallInDocumentContent(IDocumentContainer container, Hibernated hibernated, bool activate)
        {
            PageEditor editor = CreateFromHibernation(container, hibernated, activate);
            if (editor == null)
                return null;
            editor._container = container;
            container.SetTitleBinding(new Binding("Page.Name") { Source = editor });
            container.Closed += editor.container_Closed;
            container.Content = editor;
            editor.Server = editor.Page.Owner as RootItem;
            if (activate)
                container.Activate();
            else
                container.Install();
            return editor;
        }

        /// <summary>
        /// Closing saves pending changes first, then unloads the page and detaches handlers.
        /// Setting Server to null removes the container from the RootItem's OpenedDocuments.
        /// Dispose runs last, and its own Server and settings cleanup finds nothing left to undo.
        /// </summary>
        private void container_Closed(object sender, EventArgs e)
        {
            if (this.Container != null)
                this.Container.Closed -= this.container_Closed;

            if (this.IsModified)
                this.SaveDocument(true);

            if (__EditorComponent.EditorControl != null)
                __EditorComponent.Unload();

            this.ActiveElementChanged -= this.OnActiveElementChanged;
            this.Server = null;
            if (__EditorContainer != null)
                __EditorContainer.Dispose();

            Jalvador.PlugIns.HMIDesigner.Properties.Settings.Default.PropertyChanged -= this.OnSettingsPropertyChanged;
            this.Dispose();
        }

        /// <summary>
        /// Forwards to the editor control's event, so handlers added here are attached to that
        /// control, not to this object.
        /// </summary>
        public event EventHandler ActiveElementChanged
        {
            add { __EditorComponent.EditorControl.ActiveElementChanged += value; }
            remove { __EditorComponent.EditorControl.ActiveElementChanged -= value; }
        }

        /// <summary>
        /// Gets all active elements in the source control
        /// </summary>
        public IEnumerable<object> GetActiveElements
        {
            get 
            {
                if (this.__EditorComponent == null || 
                    this.__EditorComponent.EditorControl == null)
                    return null;
                return this.__EditorComponent.EditorControl.GetActiveElements;
            }
        }

        /// <summary>
        /// Gets all existing elements in the source control
        /// </summary>
        public IEnumerable<object> GetAllElements
        {
            get { return this.__EditorComponent.EditorControl.GetAllElements; }
        }

        /// <summary>
        /// Change event for GetAllElements
        /// </summary>
        public event EventHandler ElementCollectionChanged
        {
            add { __EditorComponent.EditorControl.ElementCollectionChanged += value; }
            remove { __EditorComponent.EditorControl.ElementCollectionChanged -= value; }
        }
        /// <summary>
        /// Sets active elements in the source control
        /// </summary>
        /// <param name="elements"></param>
        public void SetActiveElements(IEnumerable<object> elements)
        {
            __EditorComponent.EditorControl.SetActiveElements(elements);
        }

        /// <summary>
        /// Used by the server to initially open the page in the editor.
        /// NOTE: Modification of this property will result in change of 
        /// the contents of the Server's OpenedDocuments list.
        /// </summary>
        RootItem _server;
        /// <summary>
        /// Changing the value moves this editor's container from the old RootItem's OpenedDocuments
        /// to the new one, adding it only if it is not already listed. Assigning the same value
        /// does nothing, and null only removes it.
        /// </summary>
        public RootItem Server
        {
            get { return _server; }
            set
            {
                if (this._server != value)
                {
                    if (this._server != null)
                        this._server.OpenedDocuments.Remove(this._container);
                    this._server = value;
                    if (this._server != null && this._server.OpenedDocuments.Contains(this._container) == false)
                        this._server.OpenedDocuments.Add(this._container);
                }
            }
        }
        #region implement IToolBoxContentProvider

        /// <summary>
        /// Return the tools to be displayed on the top frame window containing this editor
        /// </summary>
        public UIElement ToolBoxContent
        {
            // The same per-thread toolbox control is returned to every editor, with its categories
            // taken from the tools last loaded on this thread, or cleared when none were loaded.
            get
            {
                if (_toolBoxContent == null)
                    _toolBoxContent = new ToolBoxContentControl();
                if (_lastTools != null)
                    _toolBoxContent.Categories = _lastTools.Categories;
                else
                    _toolBoxContent.Categories = null;
                return _toolBoxContent;
            }
        }

        #endregion

        /// <summary>
        /// Returns the first device of the current server that refers to this page, or null when
        /// none does; _server must already be set.
        /// </summary>
        private DesignItem GetOwnerDevice()
        {
            var myPage = this.Page;
            return (from dev in _server.Devices
                    where dev.RefersTo(myPage)
                    select dev).FirstOrDefault();
        }

        /// <summary>
        /// Each added host with content is registered with the editor control's TGTFilter.
        /// </summary>
        private void OnControlAddedToPage(object sender, System.Windows.Forms.ControlEventArgs e)
        {
            var host = e.Control as ContentHost;
            if (host != null && host.Content != null)
                __EditorComponent.EditorControl.TGTFilter.AddComponent(host.Content);
        }

        /// <summary>
        /// The tool set is rebuilt only when the owning device's platform differs from the cached
        /// one, so opening pages of the same platform reuses _lastTools. Without an owning device
        /// the toolbar is left unchanged.
        /// </summary>
        private void OnPage_Loaded(object sender, EventArgs e)
        {
            var myDevice = GetOwnerDevice();
            if (myDevice != null)
            {
                if (_lastTools == null || _lastTools.Platform != myDevice.Device.Platform)
                    _lastTools = HMIToolBoxHelper.GetToolboxContentFor(myDevice.Device.Platform);
                __ToolBoxToolBar.Categories = (_lastTools == null) ? null : _lastTools.Categories;
            }
        }

        /// <summary>
        /// Undo recording is switched on only once the editor control's window handle exists.
        /// </summary>
        private void OnControlHandleCreated(object sender, EventArgs e)
        {
            if (__EditorComponent != null && __EditorComponent.EditorControl != null)
                __EditorComponent.EditorControl.IsCollectingUndo = true;
        }
        void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (IsModified)
                SaveDocument(true);
        }

        /// <summary>
        /// Returns the first host whose content has the given name, as a Forms control, or null
        /// when no host matches.
        /// </summary>
        public System.Windows.Forms.Control FindSiblingControl(string name)
        {
            return (from h in __EditorComponent.EditorControl.Hosts
                    where h.Content.Name == name
                    select (System.Windows.Forms.Control)h).FirstOrDefault();
        }
        /// <summary>
        /// Returns null when there is no server or no image with that name.
        /// </summary>
        public System.Drawing.Image FindImage(string name)
        {
            if (Server != null)
            {
                HMIImage hmiImg = Server.FindImageByName(name);
                if (hmiImg != null)
                    return hmiImg.LoadedImage;
            }
            return null;
        }
        public event ImageUpdatedHandler ImageUpdated;
        public void FireImageUpdated(System.Drawing.Image oldImage, System.Drawing.Image newImage)
        {
            if (ImageUpdated != null)
                ImageUpdated(oldImage, newImage);
        }
        public event PageRenamedHandler PageRenamed;
        public void FirePageRenamed(string oldPageName, string newPageName)
        {
            if (PageRenamed != null)
                PageRenamed(oldPageName, newPageName);
        }

        /// <summary>
        /// The toggle's setting has already changed when this runs. Grid snapping and object
        /// snapping are mutually exclusive, so turning the grid on clears the object-snap setting,
        /// and that change reaches the editor through OnSettingsPropertyChanged.
        /// </summary>
        private void SnapGridToggleButton_Click(object sender, RoutedEventArgs e)
        {
            __EditorComponent.EditorControl.UseGrid = Properties.Settings.Default.IsEditorGridOn;
            if (Properties.Settings.Default.IsEditorGridOn)
                Properties.Settings.Default.IsEditorSnapToObjectOn = false;
        }

        /// <summary>
        /// The mirror of the grid toggle: turning object snapping on clears the grid setting.
        /// </summary>
        private void SnapToOjectToggleButton_Click(object sender, RoutedEventArgs e)
        {
            __EditorComponent.EditorControl.UseObjectSnap = Properties.Settings.Default.IsEditorSnapToObjectOn;
            if (Properties.Settings.Default.IsEditorSnapToObjectOn)
                Properties.Settings.Default.IsEditorGridOn = false;
        }

        /// <summary>
        /// Applies a changed designer setting to this editor's control. Only grid and object-snap
        /// changes that actually alter the control are saved and propagated to other application
        /// domains; grid size and hover effect are applied without saving, and a selection color
        /// change only repaints the control and its children.
        /// </summary>
        void OnSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender != Properties.Settings.Default)
                return;
            bool saveFlag = false;
            if (e.PropertyName == "IsEditorGridOn")
            {
                if (__EditorComponent.EditorControl.UseGrid != Properties.Settings.Default.IsEditorGridOn)
                {
                    __EditorComponent.EditorControl.UseGrid = Properties.Settings.Default.IsEditorGridOn;
                    saveFlag = true;
                }
            }
            else if (e.PropertyName == "IsEditorSnapToObjectOn")
            {
                if (__EditorComponent.EditorControl.UseObjectSnap != Properties.Settings.Default.IsEditorSnapToObjectOn)
                {
                    __EditorComponent.EditorControl.UseObjectSnap = Properties.Settings.Default.IsEditorSnapToObjectOn;
                    saveFlag = true;
                }
            }
            else if (e.PropertyName == "EditorGridSize")
            {
                __EditorComponent.EditorControl.GridStep = (int)Properties.Settings.Default.EditorGridSize;
            }
            else if (e.PropertyName == "EditorHoverEffect")
            {
                __EditorComponent.EditorControl.IsHoverControlEffectEnabled = Properties.Settings.Default.EditorHoverEffect;
            }
            else if (e.PropertyName == "SelectionThemeColor")
            {
                this.__EditorComponent.EditorControl.Invalidate(true);
            }

            // save changes
            if(saveFlag)
            {
                Properties.Settings.Default.Save();
                MPSingletons.App.PropagateSettingsChangesCrossDomains<Properties.Settings>();
            }
        }

        /// <summary>
        /// The getter yields the content names of the active ContentHosts lazily and skips other
        /// element types. The setter resolves names back to hosts, drops names that match no host,
        /// and clears the selection when given null.
        /// </summary>
        public IEnumerable<string> SelectedNames
        {
            get
            {
                var enm = this.GetActiveElements;
                if (enm == null)
                    yield break;
                foreach (var e in enm)
                {
                    ContentHost ch = e as ContentHost;
                    if (ch != null)
                        yield return ch.Content.Name;
                }
            }
            set
            {
                if (value == null)
                {
                    SetActiveElements(null);
                    return;
                }
                var hosts = new List<ContentHost>();
                foreach (var n in value)
                {
                    var ch = __EditorComponent.EditorControl.FindHostByContentName(n);
                    if (ch != null)
                        hosts.Add(ch);
                }
                SetActiveElements(hosts);
            }
        }

        public IEnumerable<ContentHost> GetAllHosts
        {
            get
            {
                return __EditorComponent.EditorControl.GetAllHosts;
            }
        }
        void SelectionList_Click(object sender, RoutedEventArgs e)
        {
            var slPopup = new SelectionListPopup(this);
            slPopup.PlacementTarget = sender as UIElement;
            slPopup.Placement = PlacementMode.Left;
            slPopup.IsOpen = true;
        }

        /// <summary>
        /// After the in-place point editor pushes a value, a selection that ended up somewhere
        /// other than the entered point makes the editor re-read its bound source, so it shows the
        /// actual location.
        /// </summary>
        void SelectionLocation_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            if (e.Property == InPlacePointEditorControl.ValueProperty)
                if (__SelectionLocation.Value != __EditorComponent.EditorControl.Selection.Location)
                {
                    BindingExpression tbe = __SelectionLocation.GetBindingExpression(InPlacePointEditorControl.ValueProperty);
                    if (tbe != null)
                        tbe.UpdateTarget();
                }
        }

        /// <summary>
        /// Pending dispatcher call that refreshes command states; non-null while one is queued.
        /// </summary>
        DispatcherOperation _sheduledCmdUIUpdate;
        /// <summary>
        /// Coalesces refresh requests: a selection change and an edit-mode end in the same
        /// dispatcher turn queue only one InvalidateRequerySuggested. The field is cleared inside
        /// the callback so the next event schedules again.
        /// </summary>
        void ScheduleCmdUIUpdate()
        {
            if (_sheduledCmdUIUpdate == null)
            {
                this._sheduledCmdUIUpdate = this.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    CommandManager.InvalidateRequerySuggested();
                    _sheduledCmdUIUpdate = null;
                }));
            }
        }
        void OnEditModeFinished(object sender, EventArgs empty)
        {
            ScheduleCmdUIUpdate();
        }

        void OnSelectionChanged(object sender, EventArgs args)
        {
            ScheduleCmdUIUpdate();
        }
        /// <summary>
        /// A change of active elements closes any unlocked context popup and tells bindings that
        /// SelectedNames changed.
        /// </summary>
        void OnActiveElementChanged(object sender, EventArgs args)
        {
            CloseContextMenu();
            NotifyPropertyChanged("SelectedNames");
        }
        void OnEditorControlMouseDown(object sender, EventArgs args)
        {
            CloseContextMenu();
            NotifyPropertyChanged("SelectedNames");
        }
        /// <summary>
        /// Focus in the hosted Forms editor does not reach WPF focus tracking, so the document
        /// container is activated explicitly.
        /// </summary>
        void OnEditorControlGotFocus(object sender, EventArgs args)
        {
            this.Activate();
        }


        #region IXmlSerializable Members

        /// <summary>
        /// Stores no editor state of its own; the editor is persisted through its Hibernated page
        /// name instead.
        /// </summary>
        public void FromXml(XElement element)
        {
        }

        public XElement ToXml(string elementName)
        {
            return null;
        }

        #endregion

        public IToolBarContainer ToolBars
        {
            get { return null; }
        }

        /// <summary>
        /// Persisted form of an open editor: just the page name, written as an HMIPage element with
        /// a PageName attribute and resolved back to a page when reopened.
        /// </summary>
        internal class Hibernated : IHibernatedContent
        {
            internal const string s_keyObj = "HMIPage";
            const string s_keyPageName = "PageName";

            public string PageName { get; private set; }

            internal Hibernated(XElement content)
            {
                FromXml(content);
            }

            internal Hibernated(Jalvador.HMIComponents.HMIPage item)
                : this(item.Name)
            {
            }

            /// <summary>
            /// A source without a page gives an empty name, which CreateFromHibernation rejects
            /// with an ArgumentException.
            /// </summary>
            internal Hibernated(PageEditor source)
                : this(source.Page != null ? source.Page.Name : string.Empty)
            {
            }

            internal Hibernated(string pageName)
            {
                PageName = pageName;
            }

            public void FromXml(XElement node)
            {
                // Throws when the PageName attribute is absent, because Attribute then returns
                // null.
                PageName = node.Attribute(s_keyPageName).Value;
            }

            public XElement ToXml()
            {
                return new XElement(s_keyObj, new XAttribute(s_keyPageName, PageName));
            }

            /// <summary>
            /// If the editor cannot be installed for any reason, the container is closed rather
            /// than left empty.
            /// </summary>
            public IDocumentControl AwakeIn(IDocumentContainer container, bool activate)
            {
                IDocumentControl control = PageEditor.InstallInDocumentContent(container, this, activate);
                if (control == null)
                    container.Close();
                return control;
            }

            /// <summary>
            /// Matches only another Hibernated with the same page name, and then always as a
            /// complete match; null, other types and other names give false with completeMatch
            /// false.
            /// </summary>
            public bool Match(IHibernatedContent obj, out bool completeMatch)
            {
                completeMatch = false;
                if (obj == null)
                    return false;
                var other = obj as Hibernated;
                if (other == null)
                    return false;
                if (other.PageName != PageName)
                    return false;
                completeMatch = true;
                return true;
            }

            /// <summary>
            /// Tells whether an element name is the HMIPage key written by ToXml.
            /// </summary>
            internal static bool MatchKey(string objKey)
            {
                return objKey == s_keyObj;
            }
        }

        public class HibernationManager : IHibernationManager
        {
            public string EditorTitle
            {
                get { return Properties.Localizable.StrDesignEditor; }
            }

            public Uri EditorIcon
            {
                get { return null; }
            }

            public IHibernatedContent CreateHibernation(XElement element)
            {
                return new Hibernated(element);
            }

            /// <summary>
            /// Returns null for document controls that are not page editors.
            /// </summary>
            public IHibernatedContent CreateHibernation(IDocumentControl parameter)
            {
                if (!(parameter is PageEditor))
                    return null;
                return new Hibernated(parameter as PageEditor);
            }

            /// <summary>
            /// Builds a hibernation from the item's display name only when this is the default
            /// editor for the item; the item is then cast to INamedItem.
            /// </summary>
            public IHibernatedContent CreateHibernation(IItemBase program, object parameter)
            {
                if (!IsDefaultEditorFor(program))
                    return null;
                return new Hibernated(((INamedItem)program).DisplayName);
            }

            public bool IsHibernatorOf(IDocumentControl doc)
            {
                return doc is PageEditor;
            }

            public bool IsDefaultEditorFor(IItemBase item)
            {
                return IsEditorFor(item.Descriptor);
            }

            /// <summary>
            /// True only for the exact page sub-item descriptor instance of the plug-in's root
            /// factory; other descriptors are not editable here.
            /// </summary>
            public bool IsEditorFor(IItemDescriptorBase item)
            {
                return item == HMIDesignerPlugInAccessor.HMIRootFactory._pageSubItemDescriptor;
            }

            public IDocumentContentSerializer GetSerializer()
            {
                return null;
            }
        }
    }
}
