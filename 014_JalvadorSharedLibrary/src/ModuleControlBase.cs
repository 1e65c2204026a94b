/*
 * Holds the bindable state shared by module and device controls, and each setter raises
 * PropertyChanged only when the value actually changes. IsInError is derived from the error
 * message, so SetError raises both names together. The update lock is delegated to an
 * UpdateLockHelper owned by each instance.
 */
using System;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// What the control of a module and the control of a device on it hold alike: the state of
    /// their initialization, their error, their selection, their context menu and their update lock.
    /// </summary>
    public abstract class ModuleControlBase : NotifyPropertyChangedBase
    {
        private readonly UpdateLockHelper _lockHelper = new UpdateLockHelper();
        /// <summary>
        /// This is nullable, so it starts as null, a state separate from both true and false.
        /// </summary>
        private bool? _isInitialized;
        private string _errorMessage;
        private bool _isSelected;
        private object _contextMenu;

        public bool? IsInitialized
        {
            get { return _isInitialized; }
            // No name is passed, so the calling member's name, IsInitialized, is raised.
            protected set { if (_isInitialized != value) { _isInitialized = value; NotifyPropertyChanged(); } }
        }

        public bool IsInError
        {
            // An empty string still counts as an error; only null clears it.
            get { return _errorMessage != null; }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
        }

        protected void ClearError()
        {
            // Clearing goes through SetError, so both notifications are raised only when an error
            // had been set.
            SetError(null);
        }

        protected void SetError(string message)
        {
            if (_errorMessage != message)
            {
                _errorMessage = message;
                NotifyPropertyChanged("ErrorMessage");
                NotifyPropertyChanged("IsInError");
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { if (_isSelected != value) { _isSelected = value; NotifyPropertyChanged(); } }
        }

        public virtual object ContextMenu
        {
            get { return _contextMenu; }
            // The comparison is by reference, so assigning the same object again raises nothing.
            protected set { if (_contextMenu != value) { _contextMenu = value; NotifyPropertyChanged("ContextMenu"); } }
        }

        public IDisposable GetUpdateLock()
        {
            return _lockHelper.GetLock();
        }

        public bool IsLockedForUpdate
        {
            get { return _lockHelper.IsLocked; }
        }
    }
}
