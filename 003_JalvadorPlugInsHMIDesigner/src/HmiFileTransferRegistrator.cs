/*
 * Lets a caller block until a file transfer from the HMI server is reported complete. A
 * registrator creates a tracker for a session and file, adds it to a shared list under a lock, and
 * removes it again on Dispose. Code holding that list can mark the tracker finished through
 * MatchAndSetCompleted. WaitCompletion polls the tracker on a cancelable operation until the
 * transfer completes, the tracker is canceled, or the operation is canceled. Losing the connection
 * for the same session, reported by RootItem.RemoveConnection, cancels the tracker, which ends the
 * wait with false.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;

using PI = Jalvador.PlugIns.HMIDesigner.Properties.Localizable;

namespace Jalvador.PlugIns.HMIDesigner
{
    class HmiFileTransferTracker
    {
        bool _completed;
        string _file;
        bool _canceled;
        int _sessionID;

        public HmiFileTransferTracker(int sessionID, string file)
        {
            _completed = _canceled = false;
            _sessionID = sessionID;
            _file = file;
        }

        public bool Completed { get { return _completed; } }
        public string File { get { return _file; } }
        public bool IsCanceled { get { return _canceled; } }
        public int SessionID { get { return _sessionID; } }

        /// <summary>
        /// Completes the tracker only when the session ID matches and the file name matches
        /// case-insensitively. For example, "Page1.XML" matches "page1.xml".
        /// </summary>
        public bool MatchAndSetCompleted(int sessionID, string file)
        {
            if (sessionID == _sessionID && string.Compare(_file, file, true) == 0)
            {
                _completed = true;
                return true;
            }
            return false;
        }

        public void Cancel() { _canceled = true; }

        /// <summary>
        /// Dispose only marks the tracker canceled, the same as Cancel, so a waiting loop stops.
        /// </summary>
        public void Dispose() { _canceled = true; }
    }
    // Use this class with a "using" declaration to automatically leave this specific waiting state
    class HmiFileTransferRegistrator : IDisposable
    {
        HmiFileTransferTracker _item;
        List<HmiFileTransferTracker> _register;
        RootItem _rootItem;
        bool _disposed;
        public HmiFileTransferRegistrator(RootItem ri, List<HmiFileTransferTracker> register, int sessionID, string file)
        {
            _rootItem = ri;
            if (_rootItem != null)
            {
                // The handler is attached before the tracker exists, and it reads _item, which is
                // set on the next line.
                _rootItem.RemoveConnection += RemoveConnectionHandler;
            }
            _item = new HmiFileTransferTracker(sessionID, file);
            // The shared register is locked on every add and remove, because other code reads it
            // to mark trackers completed.
            lock (register)
                register.Add(_item);
            _register = register;
        }

        void RemoveConnectionHandler(RootItem ri, int sessionID)
        {
            if (_item.SessionID == sessionID)
            {
                // Unsubscribes as soon as its own session drops, so later removals of other
                // sessions don't reach this instance.
                _rootItem.RemoveConnection -= RemoveConnectionHandler;
                _item.Cancel();
            }
        }
        
        public void Dispose()
        {
            // The guard makes Dispose safe to call twice, since _register is nulled below.
            if (_disposed)
                return;
            if (_rootItem != null)
            {
                _rootItem.RemoveConnection -= RemoveConnectionHandler;
            }
            lock (_register)
            {
                // The tracker is canceled before it leaves the register, so a poll still running
                // sees IsCanceled and exits.
                _item.Cancel();
                _register.Remove(_item);
            }
            _register = null;
            _disposed = true;
        }
        public bool WaitCompletion(int pollingMilliseconds)
        {
            try
            {
                return CancelableOperation.ExecuteWithResultInThread(
                    delegate(SimpleCommunicationsContext oc)
                    {
                        CancelableOperation.Progress.LogMessage(string.Format(PI.MsgWaitingForHmiServerFileTransfer0, _item.File));
                        // Each pass sleeps for the given interval before checking again. The loop
                        // ends on user cancel, completion, or tracker cancel. Only completion
                        // makes the result true.
                        while (!oc.Cancel && !_item.Completed && !_item.IsCanceled
                            )
                            Thread.Sleep(pollingMilliseconds);
                        return _item.Completed;
                    },
                    new SimpleCommunicationsContext(),
                    200
                    );
            }
            catch (CancelableOperationException )
            {
                // A canceled or failed operation reports that the transfer did not complete.
                return false;
            }
        }
    }
 }
