// Stand-in for AvalonEdit's undo stack (ICSharpCode.AvalonEdit.Document): it records the document's changes,
// groups them (undo groups, continued groups) and undoes/redoes a group at once. Only the members the IDE calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace ICSharpCode.AvalonEdit.Document
{
    /// <summary>An operation that can be undone and redone.</summary>
    public interface IUndoableOperation
    {
        void Undo();
        void Redo();
    }

    /// <summary>The undo and redo history of a document.</summary>
    public sealed class UndoStack : INotifyPropertyChanged
    {
        private sealed class Group : IUndoableOperation
        {
            public readonly List<IUndoableOperation> Operations = new List<IUndoableOperation>();
            public object Descriptor;
            public TextDocument Document;

            public void Undo()
            {
                if (Document != null) Document.BeginUpdate();
                try { for (int i = Operations.Count - 1; i >= 0; i--) Operations[i].Undo(); }
                finally { if (Document != null) Document.EndUpdate(); }
            }

            public void Redo()
            {
                if (Document != null) Document.BeginUpdate();
                try { foreach (var op in Operations) op.Redo(); }
                finally { if (Document != null) Document.EndUpdate(); }
            }
        }

        private sealed class ChangeOperation : IUndoableOperation
        {
            private readonly TextDocument _document;
            private readonly DocumentChangeEventArgs _change;

            public ChangeOperation(TextDocument document, DocumentChangeEventArgs change)
            {
                _document = document;
                _change = change;
            }

            public void Undo() { _document.Replace(_change.Offset, _change.InsertionLength, _change.RemovedText); }
            public void Redo() { _document.Replace(_change.Offset, _change.RemovalLength, _change.InsertedText); }
        }

        private readonly List<IUndoableOperation> _undo = new List<IUndoableOperation>();
        private readonly List<IUndoableOperation> _redo = new List<IUndoableOperation>();
        private int _groupDepth;
        private Group _openGroup;
        private bool _allowContinue;
        private bool _running;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>True while changes are recorded (false while an undo or redo runs).</summary>
        public bool AcceptChanges { get { return !_running; } }
        public bool CanUndo { get { return _undo.Count > 0; } }
        public bool CanRedo { get { return _redo.Count > 0; } }

        public void StartUndoGroup() { StartUndoGroup(null); }

        public void StartUndoGroup(object groupDescriptor)
        {
            if (_groupDepth++ == 0)
                _openGroup = new Group { Descriptor = groupDescriptor };
        }

        /// <summary>Starts a group that continues the last one when that had the same descriptor and nothing came after it.</summary>
        public void StartContinuedUndoGroup(object groupDescriptor = null)
        {
            if (_groupDepth == 0)
            {
                var last = _undo.Count > 0 ? _undo[_undo.Count - 1] as Group : null;
                if (_allowContinue && last != null && Equals(last.Descriptor, groupDescriptor))
                {
                    _undo.RemoveAt(_undo.Count - 1);
                    _openGroup = last;
                }
                else
                    _openGroup = new Group { Descriptor = groupDescriptor };
            }
            _groupDepth++;
        }

        public void EndUndoGroup()
        {
            if (_groupDepth == 0) throw new InvalidOperationException("There are no open undo groups.");
            if (--_groupDepth == 0)
            {
                Group group = _openGroup;
                _openGroup = null;
                if (group.Operations.Count > 0)
                {
                    PushDone(group);
                    _allowContinue = true;
                }
            }
        }

        /// <summary>Closes every open group.</summary>
        public void EndOpenedUndoGroups()
        {
            while (_groupDepth > 0)
                EndUndoGroup();
        }

        /// <summary>Adds an operation (to the open group, if any).</summary>
        public void Push(IUndoableOperation operation)
        {
            if (operation == null) throw new ArgumentNullException("operation");
            if (_running) return;
            if (_groupDepth > 0)
                _openGroup.Operations.Add(operation);
            else
            {
                PushDone(operation);
                _allowContinue = false;
            }
        }

        internal void Record(TextDocument document, DocumentChangeEventArgs change)
        {
            if (_running) return;
            if (_groupDepth > 0 && _openGroup.Document == null)
                _openGroup.Document = document;
            Push(new ChangeOperation(document, change));
        }

        public bool Undo()
        {
            if (_groupDepth != 0) throw new InvalidOperationException("Cannot undo while an undo group is open.");
            if (_undo.Count == 0) return false;
            IUndoableOperation op = _undo[_undo.Count - 1];
            _undo.RemoveAt(_undo.Count - 1);
            Run(op.Undo);
            _redo.Add(op);
            _allowContinue = false;
            Changed();
            return true;
        }

        public bool Redo()
        {
            if (_groupDepth != 0) throw new InvalidOperationException("Cannot redo while an undo group is open.");
            if (_redo.Count == 0) return false;
            IUndoableOperation op = _redo[_redo.Count - 1];
            _redo.RemoveAt(_redo.Count - 1);
            Run(op.Redo);
            _undo.Add(op);
            _allowContinue = false;
            Changed();
            return true;
        }

        /// <summary>Forgets the whole history.</summary>
        public void ClearAll()
        {
            // This stub clears the history even while an undo group is open; AvalonEdit's ClearAll
            // throws InvalidOperationException if any undo group is still open.
            _undo.Clear();
            _redo.Clear();
            _allowContinue = false;
            Changed();
        }

        private void Run(Action action)
        {
            _running = true;
            try { action(); }
            finally { _running = false; }
        }

        private void PushDone(IUndoableOperation operation)
        {
            _undo.Add(operation);
            _redo.Clear();
            Changed();
        }

        private void Changed()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CanUndo"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CanRedo"));
        }
    }
}
