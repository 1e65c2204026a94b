using System;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;

namespace Jalvador.PlugIns.IECProjectProvider
{
    /// <summary>Сlass of action for isert new variable.</summary>
    public class EditVariableAction_InsertToSub : EditVariableAction
    {
        string _variableName;
        string _groupName;
        IECProject _project;
        bool _input;
        bool _output;
        /// <summary>
        /// Only the first Do starts the rename. A redo creates the variable again without
        /// prompting.
        /// </summary>
        bool _isFirstExecute = true;

        /// <summary>Initialize instance of <see cref="EditVariableAction_InsertToSub"/> for inserting new variable.</summary>
        /// <param name="group">Group of variables.</param>
        /// <param name="input">Input.</param>
        /// <param name="output">Output.</param>
        public EditVariableAction_InsertToSub(ProjectItemGroup group, bool input, bool output)
        {
            _groupName = group.DisplayName;
            _project = group.IECProject;
            _input = input;
            _output = output;
        }

        /// <summary>Insert new variable.</summary>
        /// <param name="contentEditor"><see cref="VariablesEditorContent"/> edited variables.</param>
        /// <returns>Is operation was OK?</returns>
        public override bool Do(VariablesEditorContent contentEditor)
        {
            var group = _project.FindProgram(_groupName);

            if (group != null)
            {
                // An empty name is passed in. The group assigns the name, which is read back
                // below.
                var newVar = group.CreateNewVariable(string.Empty, _input, _output);
                if (newVar != null)
                {
                    // The name is recorded on every Do, so Undo removes the variable created by
                    // the latest Do.
                    _variableName = newVar.DisplayName;
                    contentEditor.SelectedVariable = newVar;
                    if (_isFirstExecute)
                    {
                        // Переименовываем переменную.
                        contentEditor.Dispatcher.BeginInvoke(new Action(() =>
                            VariablesEditorContent.Cmd_Rename.Execute(null, contentEditor)));
                        _isFirstExecute = false;
                    }
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>Delete variable.</summary>
        /// <param name="editorContent"><see cref="VariablesEditorContent"/> edited variables.</param>
        /// <returns>Is operation was OK?</returns>
        public override bool Undo(VariablesEditorContent editorContent)
        {
            var variable = _project.FindVariable(_groupName, _variableName);
            if (variable != null)
            {
                // Undo removes the variable but does not change the editor's selection.
                variable.RemoveFromProject();
                return true;
            }
            return false;
        }
    }
}
