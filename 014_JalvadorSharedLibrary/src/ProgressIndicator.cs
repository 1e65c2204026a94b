/*
 * Holds observable progress state (visibility, indeterminate flag, percentage) and a message log,
 * and raises a change notification whenever a property's value actually changes. Callers save the
 * current state with PushState and later pass the returned id to PopState. Saved states are
 * restored in stack order, so an out-of-order pop only marks its entry until every later entry is
 * also popped. The message log has its own lock, and LogMessage and ClearLog raise events after
 * updating it.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Jalvador.SharedLibrary
{
    public class ProgressIndicator : NotifyPropertyChangedBase, IProgressIndicator
    {
        /// <summary>
        /// Copy of the three display properties taken at push time. _isReadyToRestore marks an
        /// entry that its owner has popped but that still sits below an unpopped one.
        /// </summary>
        private class State
        {
            public bool _isReadyToRestore;

            public bool _isVisible;
            public bool _isIndeterminate;
            public double _percentage;

            public State(ProgressIndicator progress)
            {
                _isReadyToRestore = false;

                this._isVisible = progress.IsVisible;
                this._isIndeterminate = progress.IsIndeterminate;
                this._percentage = progress.Percentage;
            }

            public void Restore(ProgressIndicator progress)
            {
                progress.IsVisible = this._isVisible;
                progress.IsIndeterminate = this._isIndeterminate;
                progress.Percentage = this._percentage;
            }
        }

        private bool _isVisible;
        private double _percentage;

        private object _stateLock = new object();
        private List<State> _states = new List<State>();

        #region Thread-safe access to state

        /// <summary>
        /// The id is the entry's list index. Ids are handed out again once entries are removed from
        /// the end.
        /// </summary>
        public int PushState()
        {
            lock (this._stateLock)
            {
                this._states.Add(new State(this));
                return ((this._states.Count) - 1);
            }
        }

        public void PopState(int id)
        {
            lock (this._stateLock)
            {
                var count = this._states.Count;

                if (id < 0 || id >= count)
                    throw new ArgumentException("Incorrect state Id", "id");

                // Example: push ids 0 and 1, then pop 0 first. Only 0 is marked, and the loop
                // removes nothing because the last entry (1) is not ready. Popping 1 later removes
                // 1 and then 0, and state ends up holding 0, so the oldest removed snapshot wins.
                this._states[id]._isReadyToRestore = true;

                // remove all states from end-of-states that are ready to restore, to "this-state"
                var indx = count;
                State state = null;
                while (indx > 0 && this._states[indx - 1]._isReadyToRestore)
                {
                    state = this._states[--indx];
                    this._states.RemoveAt(indx);
                }

                // if we have state to restore, do it now
                if (state != null)
                    state.Restore(this);
            }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (_isVisible == value)
                    return;

                _isVisible = value;
                NotifyPropertyChanged("IsVisible");
            }
        }

        /// <summary>
        /// Starts true, so a new indicator reads as indeterminate until a caller sets it otherwise.
        /// </summary>
        private bool _isIndeterminate = true;

        public bool IsIndeterminate
        {
            get { return this._isIndeterminate; }
            set
            {
                if (this._isIndeterminate == value)
                    return;

                this._isIndeterminate = value;
                NotifyPropertyChanged("IsIndeterminate");
            }
        }

        public double Percentage
        {
            get { return _percentage; }
            set
            {
                // Exact double equality: only an identical value skips the notification.
                if (_percentage == value)
                    return;

                _percentage = value;
                NotifyPropertyChanged("Percentage");
            }
        }

        private List<string> _messageLog = new List<string>();
        private string _lastMessage = String.Empty;

        public string[] MessageLog
        {
            get
            {
                string[] result = null;
                // Copies the list under the lock, so callers get an array they can enumerate while
                // other threads keep logging.
                lock (_messageLog)
                    result = _messageLog.ToArray();
                return result;
            }
        }

        public string LastMessage
        {
            get { return _lastMessage; }
            private set
            {
                if (_lastMessage == value)
                    return;

                _lastMessage = value;
                NotifyPropertyChanged("LastMessage");
            }
        }

        public void LogMessage(string message)
        {
            // LastMessage is set outside the log lock. The event fires after the lock is released,
            // so handlers never run while holding it.
            LastMessage = message;

            lock (_messageLog)
                _messageLog.Add(message);

            var ev = MessageLogged;
            if (ev != null)
                ev(message);
        }

        public event Action<string> MessageLogged;

        public void ClearLog()
        {
            // Clears LastMessage first, so bound views empty before the log itself is cleared.
            LastMessage = string.Empty;

            lock (_messageLog)
                _messageLog.Clear();

            var ev = LogCleared;
            if (ev != null)
                ev();
        }

        public event Action LogCleared;

        #endregion
    }
}
