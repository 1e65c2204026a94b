using System;
using System.Linq;
using Jalvador.CommunicationsLibrary;
using System.Windows;


namespace Jalvador.SharedLibrary
{
    /// <summary>
    ///  Provides an abstract class which supports periodic automatic update
    ///  from a communications context via the AsyncMessagePoller.
    /// </summary>
    public abstract class ViewModelWithPeriodicUpdate<TView> : ViewModel<TView>, IPeriodicUpdate where TView : FrameworkElement, IView
    {
        /// <summary>
        /// Counts the update locks held; while any are held, periodic updates are skipped so values
        /// being edited are not overwritten.
        /// </summary>
        private UpdateLockHelper _lockHelper = new UpdateLockHelper();

        public ViewModelWithPeriodicUpdate(Func<TView> viewCreator)
            : base(viewCreator)
        {
        }

        #region IPeriodicUpdate Members

        public virtual IDisposable GetUpdateLock()
        {
            return CreateUpdateLock();
        }

        /// <summary>
        /// Provides indication of a 'lock' on update (during setup by the user)
        /// </summary>
        public bool IsLockedForUpdate 
        { 
            get { return _lockHelper.IsLocked; }
        }

        /// <summary>
        /// Returns a lock to disable updating while the lock is in
        /// scope.
        /// </summary>        
        protected IDisposable CreateUpdateLock()
        {
            return _lockHelper.GetLock();
        }

        /// <summary>
        /// Called to allow automatic periodic update
        /// </summary>
        public virtual void SyncUpdate(bool fullUpdate, ICommunicationsContext context)
        {
            // A skipped update is not queued; the next call after the lock is released does the
            // work.
            if (!_lockHelper.IsLocked)
                SyncUpdateCore(fullUpdate, context);
        }

        protected abstract void SyncUpdateCore(bool fullUpdate, ICommunicationsContext context);

        #endregion

    }
}
