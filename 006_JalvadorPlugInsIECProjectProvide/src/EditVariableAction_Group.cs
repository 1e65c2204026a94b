using System.Collections.Generic;
using System.Linq;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;

namespace Jalvador.PlugIns.IECProjectProvider
{
    /// <summary>Сlass of action for group of actions.</summary>
    /// <remarks>Действия будут выполняться в том порядке, в котором они были добавлены.
    /// Но отменены - в обратном.</remarks>
    class EditVariableAction_Group : EditVariableAction
    {
        /// <summary>List of actions.</summary>
        List<EditVariableAction> _actions = new List<EditVariableAction>();

        /// <summary>Default.</summary>
        public EditVariableAction_Group() { }

        /// <summary>Add action.</summary>
        /// <param name="action">Action that will be include in group of actions.</param>
        public void PushAction(EditVariableAction action)
        {
            // Actions run in the order they are added and are undone in reverse. Nothing checks
            // for duplicates.
            _actions.Add(action);
        }

        /// <summary>Determines whether there are any actions.</summary>
        public bool HasActions { get { return _actions.Count > 0; } }

        /// <summary>Undo of group action.</summary>
        /// <param name="editorContent"><see cref="VariablesEditorContent"/> edited variables.</param>
        /// <returns>Is operation was OK?</returns>
        public override bool Undo(VariablesEditorContent editorContent)
        {
            bool ret = false;
            // The explicit type argument selects the LINQ Reverse, which yields a reversed
            // sequence. List.Reverse() would reverse the list in place and return nothing.
            foreach (var action in _actions.Reverse<EditVariableAction>())
            {
                // The call is placed before || so every action is undone. The result is true if
                // any one succeeded, and false for an empty group.
                ret = action.Undo(editorContent) || ret;
            }
            return ret;
        }

        /// <summary>Do of group action.</summary>
        /// <param name="contentEditor"><see cref="VariablesEditorContent"/> edited variables.</param>
        /// <returns>Is operation was OK?</returns>
        public override bool Do(VariablesEditorContent contentEditor)
        {
            bool ret = false;
            foreach (var action in _actions)
            {
                // Every action runs regardless of earlier results, and the group counts as done if
                // at least one action succeeded.
                ret = action.Do(contentEditor) || ret;
            }
            return ret;
        }
    }
}
