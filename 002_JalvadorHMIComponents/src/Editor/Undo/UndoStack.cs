/*
 * Keeps the editor's undo and redo history as two stacks, plus a stack of groups that are still
 * open. Actions are recorded only while IsCollecting is true. A new action clears the redo history
 * and then goes into the innermost open group, or onto the undo stack when no group is open.
 * OpenGroup and CloseGroup must be paired: closing pops the innermost group and, if it is not
 * empty, hands it to its parent group or to the undo stack. UndoLast and RedoLast move one entry
 * between the stacks and switch collecting off while that entry runs, so the entry's own changes
 * are not recorded again.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Jalvador.HMIComponents.Editor.Undo
{
    class UndoStack : INotifyPropertyChanged
    {
        HMIEditorControl _editor;
        Stack<IUndoAction> _undoActions = new Stack<IUndoAction>();
        Stack<IUndoAction> _redoActions = new Stack<IUndoAction>();

        /// <summary>
        /// Nested groups stack here; only the outermost group reaches the undo stack, and only when
        /// it is closed.
        /// </summary>
        Stack<UndoGroup> _groups = new Stack<UndoGroup>();

        public UndoStack(HMIEditorControl editor)
        {
            _editor = editor;
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        public bool CanUndo
        {
            get { return _canUndo; }
            private set
            {
                if (value != _canUndo)
                {
                    _canUndo = value;
                }
                // The notification is raised on every set, even when the value did not change, so
                // each UpdateState call announces both flags.
                NotifyPropertyChanged("CanUndo");
            }
        }

        public bool CanRedo
        {
            get { return _canRedo; }
            private set
            {
                if (value != _canRedo)
                {
                    _canRedo = value;
                }
                NotifyPropertyChanged("CanRedo");
            }
        }

        bool _canUndo;
        bool _canRedo;
        bool _isCollecting;

        public bool IsCollecting
        {
            get { return _isCollecting; }
            set
            {
                if (value != _isCollecting)
                {
                    _isCollecting = value;
                }
                NotifyPropertyChanged("IsCollecting");
            }
        }

        /// <summary>
        /// A false result means no group was pushed; calling CloseGroup anyway would pop an
        /// enclosing group if one is open.
        /// </summary>
        public bool OpenGroup(string name)
        {
            if (_isCollecting)
            {
                _groups.Push(new UndoGroup(name));
            }
            return _isCollecting;
        }

        public void CloseGroup()
        {
            if (_groups.Count > 0)
            {
                UndoGroup g = _groups.Pop();
                // Empty groups are dropped, so an operation that recorded nothing leaves no blank
                // entry in the history.
                if (!g.IsEmpty)
                {
                    if (_groups.Count > 0)
                    {
                        _groups.Peek().AddAction(g);
                    }
                    else
                    {
                        // The outermost group goes through AddAction, which also clears the redo
                        // stack; if collecting was switched off after the group opened, the group
                        // is dropped here.
                        AddAction(g);
                    }
                }
            }
        }

        public void AddAction(IUndoAction action)
        {
            if (!_isCollecting)
            {
                return;
            }

            // we should clear the redo stack now
            _redoActions.Clear();

            // While a group is open, the action joins that group and does not appear on the undo
            // stack until the outermost group closes.
            if (_groups.Count > 0)
            {
                _groups.Peek().AddAction(action);
            }
            else
            {
                _undoActions.Push(action);
            }
            UpdateState();
        }

        void UpdateState()
        {
            CanUndo = _undoActions.Count > 0;
            CanRedo = _redoActions.Count > 0;
        }

        public void UndoLast()
        {
            // Undo is refused while a group is open, because the actions collected so far are not
            // yet on the undo stack.
            if (_groups.Count > 0)
            {
                return;
            }

            if (_undoActions.Count > 0)
            {
                // The previous flag is restored in the finally block, so collecting resumes in its
                // earlier state even if the action's Undo throws.
                bool oldIsCollecting = IsCollecting;
                try
                {
                    IsCollecting = false; // we want to disable the normal undo collect while doing undo

                    IUndoAction action = _undoActions.Pop();
                    action.Undo();
                    _redoActions.Push(action);

                    UpdateState();
                }
                finally
                {
                    IsCollecting = oldIsCollecting;
                }
            }
        }

        public void RedoLast()
        {
            if (_redoActions.Count > 0)
            {
                bool oldIsCollecting = IsCollecting;
                try
                {
                    // This return is inside the try block, so the finally block still runs and
                    // writes back the unchanged IsCollecting value, which raises its notification.
                    if (_groups.Count > 0)
                    {
                        return;
                    }

                    IsCollecting = false; // we want to disable the normal undo collect while redoing

                    IUndoAction action = _redoActions.Pop();
                    action.Redo();
                    _undoActions.Push(action);
                    
                    UpdateState();
                }
                finally
                {
                    IsCollecting = oldIsCollecting;
                }
            }
        }

        /// <summary>
        /// Open groups and the IsCollecting flag are left as they are; only the two histories are
        /// emptied.
        /// </summary>
        public void Clear()
        {
            _redoActions.Clear();
            _undoActions.Clear();
            UpdateState();
        }

        public IEnumerable<object> UndoActions
        {
            // A Stack enumerates in pop order, so the most recent undo entry is yielded first.
            get { foreach (object v in _undoActions) { yield return v; } }
        }
    }
}
