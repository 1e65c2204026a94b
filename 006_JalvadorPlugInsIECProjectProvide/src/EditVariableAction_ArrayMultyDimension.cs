using Jalvador.PlugIns.IECProjectProvider.IEC61331;

namespace Jalvador.PlugIns.IECProjectProvider
{
    /// <summary>Сlass of action for change ArrayMultyDimension of variable.</summary>
    public class EditVariableAction_ArrayMultyDimension : EditVariableAction
    {
        /// <summary>
        /// The variable is kept as its group and display name, not as an object, and is looked up
        /// again in the project on every Do and Undo.
        /// </summary>
        string _variableName;
        string _newVariableArrayMultyDimension;
        string _oldVariableArrayMultyDimension;
        string _groupName;

        IECProject _project;
        bool _changed;

        /// <summary>Initialize instance of <see cref="EditVariableAction_ArrayMultyDimension"/>.</summary>
        /// <param name="var">Variable.</param>
        /// <param name="oldArrayMultyDimension">Old ArrayMultyDimension of variable.</param>
        /// <param name="newArrayMultyDimension">New ArrayMultyDimension of variable.</param>
        public EditVariableAction_ArrayMultyDimension(ProjectItemVar var, string oldArrayMultyDimension, string newArrayMultyDimension)
        {
            _variableName = var.DisplayName;
            _newVariableArrayMultyDimension = newArrayMultyDimension;
            _oldVariableArrayMultyDimension = oldArrayMultyDimension;
            _groupName = var.Group.DisplayName;
            _project = var.IECProject;
            // _changed starts true when the variable no longer holds the old value, meaning the
            // edit was already applied when the action was made. The first Do then returns true
            // without writing, and only Undo touches the variable.
            _changed = var.ArrayMultyDimension != oldArrayMultyDimension;
        }

        /// <summary>Changes ArrayMultyDimension of variable.</summary>
        /// <param name="contentEditor">Content editor.</param>
        /// <returns>Is operation was OK?</returns>
        public override bool Do(VariablesEditorContent contentEditor)
        {
            // Если операция вызывалась дважды, значит она уже была выполнена.
            // Дожидаемся вызова контр-операции, что бы всё вернуть обратно.
            if (_changed)
                return true;

            var variable = _project.FindVariable(_groupName, _variableName);
            if (variable != null)
            {
                variable.ArrayMultyDimension = _newVariableArrayMultyDimension;
                // The value is read back after assignment. If the setter did not keep the new
                // string, _changed stays false and Do reports failure.
                _changed = string.Compare(variable.ArrayMultyDimension, _newVariableArrayMultyDimension) == 0;
                if (_changed)
                {
                    // The selection moves to the edited variable only when the edit succeeded.
                    contentEditor.SelectedVariable = variable;
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>Changes ArrayMultyDimension of variable to original.</summary>
        /// <param name="editorContent">Content editor.</param>
        /// <returns>Is operation was OK?</returns>
        public override bool Undo(VariablesEditorContent editorContent)
        {
            // Если операция вызывалась дважды, значит она уже была отменена.
            // Дожидаемся вызова контр-операции, что бы всё восстановить.
            if (!_changed)
                return false;

            var variable = _project.FindVariable(_groupName, _variableName);
            if (variable != null)
            {
                variable.ArrayMultyDimension = _oldVariableArrayMultyDimension;
                // _changed is cleared only when the old value really came back. After a failed
                // Undo it stays true, so a later Undo tries again.
                if (string.Compare(variable.ArrayMultyDimension, _oldVariableArrayMultyDimension) == 0)
                {
                    _changed = false;
                    editorContent.SelectedVariable = variable;
                    return true;
                }
                return false;
            }
            return false;
        }
    }
}
