using Jalvador.PlugIns.IECProjectProvider.IEC61331;

namespace Jalvador.PlugIns.IECProjectProvider
{
    /// <summary>Сlass of action for change type of variable.</summary>
    public class EditVariableAction_ChangeType : EditVariableAction
    {
        /// <summary>
        /// The variable is referenced by group and display name and is resolved through the project
        /// on every call.
        /// </summary>
        string _variableName;
        string _oldVariableType;
        string _newVariableType;
        string _groupName;

        IECProject _project;
        bool _changed;

        /// <summary>Initialize instance of <see cref="EditVariableAction_ChangeType"/>.</summary>
        /// <param name="var">Variable.</param>
        /// <param name="oldType">Old type of variable.</param>
        /// <param name="newType">New type of variable.</param>
        public EditVariableAction_ChangeType(ProjectItemVar var, string oldType, string newType)
        {
            _variableName = var.DisplayName;
            _newVariableType = newType;
            _oldVariableType = oldType;
            _groupName = var.Group.DisplayName;
            _project = var.IECProject;
            // If the variable's type already differs from oldType, the change counts as done. Do
            // then returns true untouched until Undo restores oldType.
            _changed = var.VariableType != oldType;
        }

        /// <summary>Changes type of variable.</summary>
        /// <param name="contentEditor"><see cref="VariablesEditorContent"/> where edited variables.</param>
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
                variable.VariableType = _newVariableType;
                // The type is read back after the write. If it does not match, the action stays
                // not-done and Do returns false.
                _changed = string.Compare(variable.VariableType, _newVariableType) == 0;
                if (_changed)
                {
                    contentEditor.SelectedVariable = variable;
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>Changes type of variable to original.</summary>
        /// <param name="editorContent"><see cref="VariablesEditorContent"/> where edited variables.</param>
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
                variable.VariableType = _oldVariableType;
                // _changed becomes false only after the old type is confirmed, which keeps Do and
                // Undo paired.
                if (string.Compare(variable.VariableType, _oldVariableType) == 0)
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
