using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Base of the control of a fieldbus module (drives or IO devices on a ring or bus): it holds
    /// the module's devices and their axes, and runs the module's initialization and updates
    /// through the overrides.
    /// </summary>
    public abstract class ControllerModuleControlBase<TDevice, TAxis> : ModuleControlBase, IControllerModuleControl, IPeriodicUpdate
        where TDevice : class, IModuleControl
        where TAxis : class, IModuleControl
    {
        private readonly ObservableCollectionEx<IModuleControl> _children = new ObservableCollectionEx<IModuleControl>();
        private readonly ObservableCollectionEx<TAxis> _axes = new ObservableCollectionEx<TAxis>();

        protected ControllerModuleControlBase(ControllerModule module)
        {
            Module = module;
        }

        public ControllerModule Module { get; private set; }

        /// <summary>The module's devices.</summary>
        public IEnumerable<TDevice> Children
        {
            get { return _children.OfType<TDevice>(); }
        }

        IEnumerable<IModuleControl> IModuleControl.Children
        {
            get { return _children; }
        }

        public ObservableCollectionEx<TAxis> Axes
        {
            get { return _axes; }
        }

        internal void AddChildDevice(TDevice device)
        {
            _children.Add(device);
        }

        internal void AddAxis(TAxis axis)
        {
            _axes.Add(axis);
        }

        protected void ClearChildDevices()
        {
            foreach (IModuleControl child in _children.ToList())
                child.Dispose();
            _children.Clear();
        }

        protected void ClearAxes()
        {
            _axes.Clear();
        }

        /// <summary>
        /// Runs InitializeCore, then initializes the devices unless InitializeCore did it. A
        /// failure or an exception leaves the module not initialized and in error.
        /// </summary>
        public void Initialize(bool remote, bool force, ICommunicationsContext context)
        {
            bool childrenNeedInit = true;
            bool ok;
            try
            {
                ok = InitializeCore(remote, force, ref childrenNeedInit, context);
                if (ok && childrenNeedInit)
                    foreach (IModuleControl child in _children.ToList())
                        child.Initialize(remote, force, context);
                SetError(ok ? null : (context != null && context.Error != null ? context.Error.ErrorString : Module.Name));
            }
            catch (Exception ex)
            {
                ok = false;
                SetError(ex.Message);
            }
            IsInitialized = ok;
        }

        protected abstract bool InitializeCore(bool remote, bool force, ref bool childrenNeedInit, ICommunicationsContext context);

        /// <summary>Whether the module's STARTUP program may be changed from its pages.</summary>
        public virtual bool CanModifySTARTUP
        {
            get { return false; }
        }

        /// <summary>The view model of the module's page: its diagram and its list of drives.</summary>
        public abstract IntelligentDriveModuleViewModel CreateViewModel();

        public virtual void OpenToolWindow()
        {
        }

        public IModuleControl Parent
        {
            get { return null; }
        }

        public virtual IDiagramModuleViewModel CreateDiagramViewModel(IDiagramViewModel diagramViewModel)
        {
            return new InternalModuleViewModel(diagramViewModel, Module);
        }

        public virtual object ToolTip
        {
            get { return Module == null ? null : Module.Name; }
        }

        #region IPeriodicUpdate

        /// <summary>Only an initialized module is updated, and none while an update lock is held.</summary>
        public void SyncUpdate(bool fullUpdate, ICommunicationsContext context)
        {
            if (!IsLockedForUpdate && IsInitialized == true)
                SyncUpdateCore(fullUpdate, context);
        }

        /// <summary>Updates the devices in turn.</summary>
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

        /// <summary>Disposes the devices; overrides release what the module holds besides.</summary>
        protected virtual void DisposeCore()
        {
            ClearChildDevices();
            ClearAxes();
        }
    }
}
