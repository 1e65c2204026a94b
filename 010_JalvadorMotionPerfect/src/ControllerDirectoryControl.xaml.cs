using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Control class for the controller directory tool
    /// </summary>
    public partial class ControllerDirectoryControl : UserControl, IToolControl, INotifyPropertyChanged
    {
        #region DirectoryItem subclass
        /// <summary>
        /// Nested class to contain a remote item with outside useful properties
        /// </summary>
        public class DirectoryItem : NotifyPropertyChangedBase
        {
            private RemoteStateBase _rsb;
            public DirectoryItem(RemoteStateBase rsb)
            {
                this.RemoteState = rsb;
            }
            public RemoteStateBase RemoteState
            {
                get { return _rsb; }
                set
                {
                    // Returning early on the same instance stops the handler being attached twice.
                    if (_rsb == value)
                        return;
                    if (_rsb != null)
                    {
                        _rsb.PropertyChanged -= _rsb_PropertyChanged;
                    }
                    _rsb = value;
                    if (_rsb != null)
                    {
                        _rsb.PropertyChanged += _rsb_PropertyChanged;
                    }
                }
            }

            public string ItemName { get { return _rsb == null ? String.Empty : _rsb.ItemName; } }
            public string DisplayName { get { return _rsb == null ? String.Empty : _rsb.DisplayName; } }
            public IProjectItemDescriptor Descriptor { get { return _rsb == null ? null : _rsb.Descriptor; } }
            /// <summary>
            /// With no remote state this yields the enum's zero value rather than null; null comes
            /// only from the remote state's own Storage.
            /// </summary>
            public ProgramStorage_t? Storage { get { return _rsb == null ? 0 : _rsb.Storage; } }
            /// <summary>
            /// Remote states that are not programs report zero sizes and not compiled.
            /// </summary>
            public int CodeSize { get { return _rsb == null || !(_rsb is ProgramRemoteState) ? 0 : ((ProgramRemoteState)_rsb).CodeSize; } }
            public int CompiledSize { get { return _rsb == null || !(_rsb is ProgramRemoteState) ? 0 : ((ProgramRemoteState)_rsb).CompiledSize; } }
            public bool IsCompiled { get { return _rsb == null || !(_rsb is ProgramRemoteState) ? false : ((ProgramRemoteState)_rsb).IsCompiled; } }

            /// <summary>
            /// Indicates that the Index Item is the 'Autorun' program
            /// </summary>
            /// <value><c>true</c> if this instance is autorun; otherwise, <c>false</c>.</value>
            public bool IsAutorun { get { return _rsb == null ? false : _rsb.IsAutorun; } }
            /// <summary>
            /// Indicates the process the autorun program should execute on (0 to 3). This
            /// value is invalid if IsAutorun is false.
            /// </summary>
            /// <value>The autorun process (0-3).</value>
            public int AutorunProcess { get { return _rsb == null ? 0 : _rsb.AutorunProcess; } }

            public bool IsRunning { get { return _rsb == null ? false : _rsb.IsRunning; } }
            public bool IsRunnableType { get { return _rsb == null ? false : _rsb.IsRunnableType; } }
            public bool IsEditable { get { return _rsb == null ? false : _rsb.IsEditable; } }


            void _rsb_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                // Forwards the name unchanged, so a binding on this wrapper refreshes only when
                // the wrapper has a property of that same name.
                NotifyPropertyChanged(e.PropertyName);
            }
        }
        #endregion DirectoryItem subclass

        #region MyTool subclass
        private class MyTool : ToolWithPeriodicUpdate<ControllerDirectoryControl>
        {
            internal MyTool(ControllerDirectoryControl control)
                : base(control, ControllerDirectoryControl._factory)
            {
                this.Title = StringTable.TitleControllerDirectory;
            }

            public override void AsyncUpdate(bool fullUpdate)
            {
                AsyncHelper.AddAction(Update);
            }

            private void Update(ICommunicationsContext oc)
            {
                Controller c = (Controller)Controller;

                var dirResponceItems = new List<RemoteStateBase>();
                string dirResponse;
                // On failure this throws with the communications error text, and RefreshDisplay is
                // not called, so the grid keeps its previous rows.
                if (!DIR.Execute(c.CommandQueue, DIR.Mode_t.Extended, out dirResponse, oc))
                    throw new ApplicationException(String.Format(StringTable.ErrGetProgramNamesErrorX, oc.Error.ErrorString));
                c.ParseDirResponse(dirResponse, (name, type, codeSize, compiledSize, autorunProcess, isEditable, isAutorun) =>
                {
                    var rsb = c.RemoteStates.FirstOrDefault(prs_ => prs_.ItemName.Equals(name, StringComparison.InvariantCultureIgnoreCase));
                    if (rsb != null)
                    {
                        // An existing remote state is updated in place so the bound rows refresh
                        // through property change.
                        rsb.AutorunProcess = autorunProcess;
                        if (rsb is ProgramRemoteState)
                        {
                            var prs = rsb as ProgramRemoteState;
                            prs.CodeSize = codeSize;
                            prs.CompiledSize = compiledSize;
                            prs.IsEditable = isEditable;
                        }
                    }
                    else
                    {
                        // Reuses the remote state of a row already shown, so the grid keeps the
                        // same object and its bindings. The lock pairs with the one in
                        // RefreshDisplay on the same collection.
                        lock (_control.AllPrograms)
                        {
                            foreach (var item in _control.AllPrograms)
                            {
                                if (item.ItemName.Equals(name, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    rsb = item.RemoteState;
                                    break;
                                }
                            }
                        }
                        if (rsb == null)
                        {
                            try
                            {
                                // The lookup always passes Internal storage whatever the program's
                                // actual location, and falls back to the unknown descriptor for
                                // the type. Any exception leaves rsb null, so the program is left
                                // out of this refresh.
                                var descriptor = RegistryProjectItemDescriptors.FindDescriptor(name, type, ProgramStorage_t.internalStorage) ?? UnknownProjectItemDescriptor.Instance(type);
                                if (descriptor != null)
                                {
                                    rsb = new ProgramRemoteState(c, name, descriptor);
                                }
                            }
                            catch (Exception) { rsb = null; }
                        }
                        if (rsb != null)
                        {
                            rsb.AutorunProcess = autorunProcess;
                            var prs = rsb as ProgramRemoteState;
                            if (prs != null)
                            {
                                prs.CodeSize = codeSize;
                                prs.CompiledSize = compiledSize;
                                prs.IsEditable = isEditable;
                            }
                        }
                    }
                    // Only names that resolved to a remote state reach the display list;
                    // unresolved names are dropped silently.
                    if (rsb != null)
                    {
                        dirResponceItems.Add(rsb);
                    }
                }
                );

                _control.RefreshDisplay(dirResponceItems);
            }
        }
        #endregion MyTool subclass

        #region Constructor and Factory
        /// <summary>
        /// The tool window sizes itself to its content in both width and height by default.
        /// </summary>
        private static ToolPositionSettings _defaultPosition = new ToolPositionSettings(SizeToContent.WidthAndHeight);
        private static ToolFactory<ControllerDirectoryControl> _factory = new ToolFactory<ControllerDirectoryControl>(_defaultPosition);

        private CollectionViewSource _programsSource;
        private MyTool _tool;
        private bool _deferredResize;

        public ControllerDirectoryControl()
        {
            _tool = new MyTool(this);
            this.DataContext = this.Tool.Controller;

            InitializeComponent();

            _programsSource = new CollectionViewSource();
            _programsSource.Source = this.AllPrograms;
            _programsSource.Filter += new FilterEventHandler(ProgramsSourceFilter);

            ICollectionView view = _programsSource.View;
            this.__dgPrograms.ItemsSource = view;

            // hook the context menus data context into the control
            this.ContextMenu.DataContext = this;

            _deferredResize = true;
            // Passing null skips the merge and only queues the initial resize, because
            // _deferredResize was just set.
            RefreshDisplay(null);
        }
        #endregion Constructor and Factory

        #region Functional Methods

        internal void DeferredResizeToContent()
        {
            // Background priority runs after pending layout work, so the window is sized from the
            // measured content.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(ResizeToContent));
        }

        /// <summary>
        /// Resizes the floating window to fir the size of the control
        /// </summary>
        private void ResizeToContent()
        {
            _tool.MainWindow.AdjustFloatingWindowSizeToToolContent(this);
        }

        private void ProgramsSourceFilter(object sender, FilterEventArgs e)
        {
            DirectoryItem di = e.Item as DirectoryItem;
            // Anything that is not a DirectoryItem is rejected.
            e.Accepted = di != null && this.ToDisplay(di);
        }

        private bool ToDisplay(DirectoryItem di)
        {
            var storage = di.Storage;
            if (storage == null)
                return false;

            // Storage values other than Internal and SdCard are never shown.
            switch (storage.Value)
            {
                case ProgramStorage_t.internalStorage:
                    return (DisplayFilesType & DisplayFiles.DisplayInternal) != 0;
                case ProgramStorage_t.sdcardStorage:
                    return (DisplayFilesType & DisplayFiles.DisplaySDCard) != 0;
            }
            return false;
        }

        #endregion Functional Methods

        #region Properties
        /// <summary>
        /// Bit flags: DisplayAll (0x03) is DisplayInternal (0x01) | DisplaySDCard (0x02), so the
        /// bit tests in ToDisplay accept both locations.
        /// </summary>
        public enum DisplayFiles
        {
            DisplayInternal = 0x01,
            DisplaySDCard = 0x02,
            DisplayAll = 0x03
        }

        private DisplayFiles _displayFiles = DisplayFiles.DisplayAll;
        /// <summary>
        /// Indicates whether to display internal, sdcard or both.
        /// </summary>
        /// <value>The display files type.</value>
        public DisplayFiles DisplayFilesType
        {
            get { return _displayFiles; }
            set
            {
                if (_displayFiles != value)
                {
                    _displayFiles = value;
                    // Each of the three bool properties is derived from DisplayFilesType, so all
                    // are raised to update the menu checkmarks.
                    NotifyPropertyChanged("DisplayFilesType");
                    NotifyPropertyChanged("DisplayInternalOnly");
                    NotifyPropertyChanged("DisplaySDCardOnly");
                    NotifyPropertyChanged("DisplayAllFiles");
                    // Guards calls made before the constructor has created the view source.
                    if (_programsSource != null && _programsSource.View != null)
                    {
                        _programsSource.View.Refresh();
                        ResizeToContent();
                    }
                }
            }
        }

        /// <summary>
        /// Setting false is ignored; only setting true changes the mode, so the three properties
        /// act as a radio group.
        /// </summary>
        public bool DisplayInternalOnly
        {
            get { return DisplayFilesType == DisplayFiles.DisplayInternal; }
            set { if (value) DisplayFilesType = DisplayFiles.DisplayInternal; }
        }

        public bool DisplaySDCardOnly
        {
            get { return DisplayFilesType == DisplayFiles.DisplaySDCard; }
            set { if (value) DisplayFilesType = DisplayFiles.DisplaySDCard; }
        }

        public bool DisplayAllFiles
        {
            get { return DisplayFilesType == DisplayFiles.DisplayAll; }
            set { if (value) DisplayFilesType = DisplayFiles.DisplayAll; }
        }

        private ObservableCollection<DirectoryItem> _allPrograms = new ObservableCollection<DirectoryItem>();

        /// <summary>
        /// The list of available programs, from all sources.
        /// </summary>
        /// <value>All programs.</value>
        public ObservableCollection<DirectoryItem> AllPrograms { get { return _allPrograms; } }

        /// <summary>
        /// Gets the factory instance that can be used to create new instances of this tool.
        /// </summary>
        public static ToolFactory<ControllerDirectoryControl> Factory { get { return ControllerDirectoryControl._factory; } }

        /// <summary>
        /// Gets the ITool wrapper instance that contains the implementation specific details of this tool.
        /// </summary>
        public ITool Tool { get { return _tool; } }

        /// <summary>
        /// The element that contains the UI entry for this tool
        /// </summary>
        /// <value>The default focused element.</value>
        public IInputElement DefaultFocusedElement { get { return null; } }
        #endregion Properties

        #region Interface implementation

        public void RefreshDisplay(List<RemoteStateBase> dirResponceItems)
        {
            // Runs on the dispatcher because AllPrograms is bound to the grid, and WPF collection
            // views in .NET 4.0 reject changes made from another thread; Update calls this from
            // the queued action.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (dirResponceItems != null)
                {
                    lock (AllPrograms)
                    {
                        // Iterates over a copy of the list.
                        foreach (var rsb in dirResponceItems.ToArray())
                        {
                            // Rows are matched on DisplayName with a case-sensitive culture
                            // compare, while Update matches ItemName ignoring case, so two names
                            // differing only in case become two rows here.
                            if (AllPrograms.FirstOrDefault(i => string.Compare(i.DisplayName, rsb.DisplayName) == 0) == null)
                            {
                                AllPrograms.Add(new DirectoryItem(rsb));
                                _deferredResize = true;
                            }
                        }
                        // Remote states the controller already tracks are listed even when this
                        // directory response did not name them.
                        Controller c = this.Tool.Controller as Controller;
                        foreach (var rsb in c.RemoteStates)
                        {
                            if (AllPrograms.FirstOrDefault(i => string.Compare(i.DisplayName, rsb.DisplayName) == 0) == null)
                            {
                                AllPrograms.Add(new DirectoryItem(rsb));
                                _deferredResize = true;
                            }
                        }
                        // A row is removed only when its name is in neither the controller's
                        // remote states nor this listing. ToArray lets Remove run without breaking
                        // the enumeration.
                        foreach (var item in AllPrograms.ToArray())
                        {
                            if (c.RemoteStates.FirstOrDefault(i => string.Compare(i.DisplayName, item.DisplayName) == 0) == null &&
                                dirResponceItems.FirstOrDefault(i => string.Compare(i.DisplayName, item.DisplayName) == 0) == null)
                            {
                                AllPrograms.Remove(item);
                                _deferredResize = true;
                            }
                        }
                    }
                }
                // The window is resized only after rows were added or removed, or on the first
                // call from the constructor.
                if (_deferredResize)
                {
                    _deferredResize = false;
                    ResizeToContent();
                }
            })
                );
        }

        #endregion Interface implementation

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region UI event handlers

        /// <summary>
        /// Clicking the checked item again would uncheck it. The bound setter ignores false, so the
        /// item is checked again while its mode is still active, keeping exactly one item checked.
        /// </summary>
        private void __displayAll_Unchecked(object sender, RoutedEventArgs e)
        {
            var mi = sender as MenuItem;
            if (mi != null && !mi.IsChecked && DisplayAllFiles)
                mi.IsChecked = true;
        }

        private void __displaySDCardOnly_Unchecked(object sender, RoutedEventArgs e)
        {
            var mi = sender as MenuItem;
            if (mi != null && !mi.IsChecked && DisplaySDCardOnly)
                mi.IsChecked = true;
        }

        private void __displayInternalOnly_Unchecked(object sender, RoutedEventArgs e)
        {
            var mi = sender as MenuItem;
            if (mi != null && !mi.IsChecked && DisplayInternalOnly)
                mi.IsChecked = true;
        }
        #endregion UI event handlers
    }

    #region RunCellConverter
    public class RunCellConverter : Singleton<RunCellConverter>, IMultiValueConverter
    {
        /// <summary>
        /// Converts source values to a value for the binding target. The data binding engine calls this method when it propagates the values from source bindings to the binding target.
        /// </summary>
        /// <param name="values">The array of values that the source bindings in the <see cref="T:System.Windows.Data.MultiBinding" /> produce. The value <see cref="F:System.Windows.DependencyProperty.UnsetValue" /> indicates that the source binding has no value to provide for conversion.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value.If the method returns null, the valid null value is used.A return value of <see cref="T:System.Windows.DependencyProperty" />.<see cref="F:System.Windows.DependencyProperty.UnsetValue" /> indicates that the converter did not produce a value, and that the binding will use the <see cref="P:System.Windows.Data.BindingBase.FallbackValue" /> if it is available, or else will use the default value.A return value of <see cref="T:System.Windows.Data.Binding" />.<see cref="F:System.Windows.Data.Binding.DoNothing" /> indicates that the binding does not transfer the value or use the <see cref="P:System.Windows.Data.BindingBase.FallbackValue" /> or the default value.
        /// </returns>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only values[0] is read. IsAutorun and AutorunProcess are bound so the cell is
            // recomputed when either changes. Anything that is not a remote state, such as
            // UnsetValue, leaves the target unchanged.
            var di = values[0] as RemoteStateBase;
            if (di != null)
            {
                if (!di.IsAutorun)
                {
                    return StringTable.StrManual;
                }
                return String.Format(StringTable.StrAutoFormat, di.AutorunProcess);
            }
            return Binding.DoNothing;
        }

        /// <summary>
        /// Converts a binding target value to the source binding values.
        /// </summary>
        /// <param name="value">The value that the binding target produces.</param>
        /// <param name="targetTypes">The array of types to convert to. The array length indicates the number and types of values that are suggested for the method to return.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// An array of values that have been converted from the target value back to the source values.
        /// </returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
    #endregion RunCellConverter
}
