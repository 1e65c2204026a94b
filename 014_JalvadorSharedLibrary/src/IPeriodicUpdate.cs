using System;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// For objects refreshed from the controller that can be frozen while an operation runs.
    /// </summary>
    public interface IPeriodicUpdate
    {
        /// <summary>
        /// Enabled/disables the frozen state.
        /// </summary>
        IDisposable GetUpdateLock();
        /// <summary>
        /// Get a value indicating if we are forzen from updates.
        /// </summary>
        bool IsLockedForUpdate { get; }
        /// <summary>
        /// Synchronizes to controller with a default set of updates.
        /// </summary>
        /// <param name="fullUpdate">Indicates if a initial/full-set update should be performed.</param>
        void SyncUpdate(bool fullUpdate, ICommunicationsContext context);
    }
}
