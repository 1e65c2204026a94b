/*
 * Bundles several undo actions into one entry that is undone and redone as a unit. Actions are
 * appended in the order they happened. Undo walks them from last to first, so each change is
 * reverted in the state that followed it, and Redo replays them from first to last. The list is
 * created by the first AddAction, so a group that never received an action holds no list and
 * reports IsEmpty.
 */
using System.Collections.Generic;
using System.Linq;

namespace Jalvador.HMIComponents.Editor.Undo
{
    class UndoGroup : IUndoAction
    {
        List<IUndoAction> _actions;

        protected string _name;

        public UndoGroup(string name)
        {
            _name = name;
        }

        public void AddAction(IUndoAction action)
        {
            if (_actions == null)
            {
                _actions = new List<IUndoAction>();
            }
            _actions.Add(action);
        }

        #region IUndoAction Members

        public virtual void Undo()
        {
            if (_actions != null)
            {
                // The reverse order matters when actions touch the same object. For example, if a
                // control is created and then edited, the edit is undone before the creation
                // removes the control.
                for (int i = _actions.Count - 1; i >= 0; i--)
                {
                    _actions[i].Undo();
                }
            }
        }

        public virtual void Redo()
        {
            if (_actions != null)
            {
                foreach (IUndoAction action in _actions)
                {
                    action.Redo();
                }
            }
        }

        public virtual string Name
        {
            get { return _name; }
        }

        #endregion

        /// <summary>
        /// Recalls the last action in the list and removes it from the list.
        /// </summary>
        public IUndoAction RemoveLast()
        {
            if (_actions.Count > 0)
            {
                IUndoAction action = _actions[_actions.Count - 1];
                _actions.RemoveAt(_actions.Count - 1);
                return action;
            }
            return null;
        }

        public bool IsEmpty
        {
            // A group whose list was never created and a group whose list was emptied by
            // RemoveLast both count as empty, and UndoStack.CloseGroup discards such groups.
            get { return _actions == null || _actions.Count == 0; }
        }
    }
}
