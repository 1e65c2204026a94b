using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// The data context of IntelligentDriveModuleView: the module's control, the diagram of its
    /// devices and the list of its drives.
    /// </summary>
    public class IntelligentDriveModuleViewModel : NotifyPropertyChangedBase
    {
        public IntelligentDriveModuleViewModel(IControllerModuleControl control, IDiagramViewModel diagramViewModel, IViewModel drivesListViewModel)
        {
            Control = control;
            DiagramViewModel = diagramViewModel;
            DrivesListViewModel = drivesListViewModel;
        }

        public IControllerModuleControl Control { get; private set; }
        public IDiagramViewModel DiagramViewModel { get; private set; }
        public IViewModel DrivesListViewModel { get; private set; }

        /// <summary>Holds off the periodic updates of the module, its diagram and its list until disposed.</summary>
        public System.IDisposable GetUpdateLock()
        {
            var locks = new System.Collections.Generic.List<System.IDisposable>();
            foreach (object part in new object[] { Control, DiagramViewModel, DrivesListViewModel })
            {
                var periodic = part as IPeriodicUpdate;
                if (periodic != null)
                    locks.Add(periodic.GetUpdateLock());
            }
            return new UpdateLockHelper.MultiLock(locks);
        }

        /// <summary>Brings the module, its diagram and its list up to date with the controller.</summary>
        public void SyncUpdate(bool fullUpdate, ICommunicationsContext context)
        {
            foreach (object part in new object[] { Control, DiagramViewModel, DrivesListViewModel })
            {
                var periodic = part as IPeriodicUpdate;
                if (periodic != null)
                    periodic.SyncUpdate(fullUpdate, context);
            }
        }
    }
}
