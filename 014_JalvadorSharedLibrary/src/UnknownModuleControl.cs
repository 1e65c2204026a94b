using System.Collections.Generic;
using System.Linq;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// The control of a module that no registered descriptor claims: it has nothing to
    /// initialize and no tool window, and is drawn as a plain internal module.
    /// </summary>
    public class UnknownModuleControl : NotifyPropertyChangedBase, IControllerModuleControl
    {
        public UnknownModuleControl(ControllerModule module)
        {
            Module = module;
        }

        public ControllerModule Module { get; private set; }

        public bool? IsInitialized { get { return true; } }
        public bool IsInError { get { return false; } }
        public string ErrorMessage { get { return null; } }

        public void Initialize(bool remote, bool force, ICommunicationsContext context)
        {
        }

        public void OpenToolWindow()
        {
        }

        public IModuleControl Parent { get { return null; } }
        public bool CanModifySTARTUP { get { return false; } }
        public IntelligentDriveModuleViewModel CreateViewModel() { return null; }
        public IEnumerable<IModuleControl> Children { get { return Enumerable.Empty<IModuleControl>(); } }

        public IDiagramModuleViewModel CreateDiagramViewModel(IDiagramViewModel diagramViewModel)
        {
            return new InternalModuleViewModel(diagramViewModel, Module);
        }

        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set { if (_isSelected != value) { _isSelected = value; NotifyPropertyChanged(); } }
        }

        public object ToolTip { get { return Module == null ? null : Module.Name; } }
        public object ContextMenu { get { return null; } }

        public void Dispose()
        {
        }
    }
}
