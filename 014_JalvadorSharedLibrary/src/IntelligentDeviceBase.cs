using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Base of a device on a fieldbus module (a drive, an IO device) and of its axes. A device
    /// adds itself to its module's devices when made. Its product name and serial number are
    /// read lazily by the overrides; a name that could not be read yet is announced again at the
    /// next update, so bindings read it once more.
    /// </summary>
    public abstract class IntelligentDeviceBase<TModuleControl, TDevice, TAxis> : ModuleControlBase, IModuleControl, IIntelligentDevice, IPeriodicUpdate
        where TModuleControl : ControllerModuleControlBase<TDevice, TAxis>
        where TDevice : class, IModuleControl
        where TAxis : class, IModuleControl
    {
        private readonly ObservableCollectionEx<IModuleControl> _children = new ObservableCollectionEx<IModuleControl>();
        private readonly HashSet<string> _delayedProperties = new HashSet<string>();
        private uint _address;
        private Uri _uriSmallImage, _uriBigImage;
        private object _toolTip;
        private string _productName, _serialNo, _series;

        /// <summary>A device of the module, listed among the module's devices.</summary>
        protected IntelligentDeviceBase(TModuleControl moduleControl)
            : this(moduleControl, moduleControl)
        {
            moduleControl.AddChildDevice(this as TDevice);
        }

        /// <summary>A part of another device (an axis of a drive); the parent lists it.</summary>
        protected IntelligentDeviceBase(TModuleControl moduleControl, IModuleControl parent)
        {
            ModuleControl = moduleControl;
            Parent = parent;
        }

        public TModuleControl ModuleControl { get; private set; }

        public IModuleControl Parent { get; private set; }

        /// <summary>The device's parts (the axes of a drive).</summary>
        public IEnumerable<TAxis> Children
        {
            get { return _children.OfType<TAxis>(); }
        }

        IEnumerable<IModuleControl> IModuleControl.Children
        {
            get { return _children; }
        }

        internal void AddChild(IModuleControl child)
        {
            _children.Add(child);
        }

        /// <summary>The device's address on the bus.</summary>
        public uint Address
        {
            get { return _address; }
            protected set { if (_address != value) { _address = value; NotifyPropertyChanged(); } }
        }

        public Uri UriSmallImage
        {
            get { return _uriSmallImage; }
            protected set { if (_uriSmallImage != value) { _uriSmallImage = value; NotifyPropertyChanged(); } }
        }

        public Uri UriBigImage
        {
            get { return _uriBigImage; }
            protected set { if (_uriBigImage != value) { _uriBigImage = value; NotifyPropertyChanged(); } }
        }

        public virtual object ToolTip
        {
            get { return _toolTip; }
            protected set { if (_toolTip != value) { _toolTip = value; NotifyPropertyChanged("ToolTip"); } }
        }

        public virtual string ProductName
        {
            get { return _productName; }
            protected set { if (_productName != value) { _productName = value; NotifyPropertyChanged("ProductName"); } }
        }

        public virtual string SerialNo
        {
            get { return _serialNo; }
            protected set { if (_serialNo != value) { _serialNo = value; NotifyPropertyChanged("SerialNo"); } }
        }

        public string Series
        {
            get { return _series; }
            protected set { if (_series != value) { _series = value; NotifyPropertyChanged(); } }
        }

        /// <summary>The pins the diagram draws on the device; none by default.</summary>
        public virtual IEnumerable<connectorInfo_t> ConnectorsInfo
        {
            get { return null; }
        }

        [ThreadStatic]
        private static ICommunicationsContext _currentContext;

        /// <summary>
        /// Reads a value for a property getter: through the context of the initialization or
        /// update running on this thread, else through a context of its own. A failure (or an
        /// exception) gives false, and the caller usually retries at the next update.
        /// </summary>
        protected bool GetValueInContext<T>(ValueInContextGetter<T> getter, out T value)
        {
            T result = default(T);
            bool ok = RunInContext(context => getter(context, out result));
            value = result;
            return ok;
        }

        protected bool GetValueInContext<T>(ValueInContextRefGetter<T> getter, ref T value)
        {
            T result = value;
            bool ok = RunInContext(context => getter(context, ref result));
            value = result;
            return ok;
        }

        private static bool RunInContext(Func<ICommunicationsContext, bool> read)
        {
            try
            {
                return read(_currentContext ?? new SimpleCommunicationsContext());
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Error, ex.Message);
                return false;
            }
        }

        /// <summary>Announces the property again at the next update, when it could not be read now.</summary>
        protected void AddPropertyForDelayedUpdate(string propertyName)
        {
            lock (_delayedProperties)
                _delayedProperties.Add(propertyName);
        }

        /// <summary>Runs InitializeCore, then initializes the device's parts unless InitializeCore did it.</summary>
        public void Initialize(bool remote, bool force, ICommunicationsContext context)
        {
            bool childrenNeedInit = true;
            bool ok;
            var outerContext = _currentContext;
            _currentContext = context;
            try
            {
                ok = InitializeCore(remote, force, ref childrenNeedInit, context);
                if (ok && childrenNeedInit)
                    foreach (IModuleControl child in _children.ToList())
                        child.Initialize(remote, force, context);
                SetError(ok ? null : (context != null && context.Error != null ? context.Error.ErrorString : GetType().Name));
            }
            catch (Exception ex)
            {
                ok = false;
                SetError(ex.Message);
            }
            finally
            {
                _currentContext = outerContext;
            }
            IsInitialized = ok;
        }

        protected virtual bool InitializeCore(bool remote, bool force, ref bool childrenNeedInit, ICommunicationsContext context)
        {
            return true;
        }

        public virtual void OpenToolWindow()
        {
        }

        public virtual IDiagramModuleViewModel CreateDiagramViewModel(IDiagramViewModel diagramViewModel)
        {
            return new IntelligentDeviceDiagramViewModel(diagramViewModel, this);
        }

        #region IPeriodicUpdate

        public void SyncUpdate(bool fullUpdate, ICommunicationsContext context)
        {
            string[] delayed;
            lock (_delayedProperties)
            {
                delayed = _delayedProperties.ToArray();
                _delayedProperties.Clear();
            }
            foreach (string name in delayed)
                NotifyPropertyChanged(name);

            if (!IsLockedForUpdate && IsInitialized == true)
            {
                var outerContext = _currentContext;
                _currentContext = context;
                try
                {
                    SyncUpdateCore(fullUpdate, context);
                }
                finally
                {
                    _currentContext = outerContext;
                }
            }
        }

        /// <summary>Updates the device's parts in turn.</summary>
        protected virtual void SyncUpdateCore(bool fullUpdate, ICommunicationsContext context)
        {
            foreach (IPeriodicUpdate child in _children.OfType<IPeriodicUpdate>().ToList())
                child.SyncUpdate(fullUpdate, context);
        }

        #endregion

        public void Dispose()
        {
            DisposeCore();
        }

        protected virtual void DisposeCore()
        {
            foreach (IModuleControl child in _children.ToList())
                child.Dispose();
            _children.Clear();
        }
    }
}
