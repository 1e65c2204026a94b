using Jalvador.PlugIns.IECProjectProvider.IEC61331;

namespace Jalvador.PlugIns.IECProjectProvider
{
    /// <summary>Сlass of action for isert init value of variable.</summary>
    public class EditVariableAction_InitValue : EditVariableAction
    {
        /// <summary>
        /// The variable is identified by group and display name and is found again in the project
        /// each time the action runs.
        /// </summary>
        string _variableName;
        string _newVariableInitValue;
        string _oldVariableInitValue;
        string _groupName;

        IECProject _project;
        bool _changed;

        /// <summary>Initialize instance of <see cref="EditVariableAction_InitValue"/>.</summary>
        /// <param name="var">Variable.</param>
        /// <param name="oldInitValue">Old init value of variable.</param>
        /// <param name="newInitValue">New init value of variable.</param>
        public EditVariableAction_InitValue(ProjectItemVar var, string oldInitValue, string newInitValue)
        {
            _variableName = var.DisplayName;
            _newVariableInitValue = newInitValue;
            _oldVariableInitValue = oldInitValue;
            _groupName = var.Group.DisplayName;
            _project = var.IECProject;
            // The action is created as already done when the variable no longer holds
            // oldInitValue. The first Do then returns true and writes nothing.
            _changed = var.InitialValue != oldInitValue;
        }

        /// <summary>Changes init value of variable.</summary>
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
                variable.InitialValue = _newVariableInitValue;
                // Success is judged by reading InitialValue back, not by the assignment itself. A
                // rejected value leaves _changed false.
                _changed = string.Compare(variable.InitialValue, _newVariableInitValue) == 0;
                if (_changed)
                {
                    contentEditor.SelectedVariable = variable;
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>Changes init value of variable to original.</summary>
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
                variable.InitialValue = _oldVariableInitValue;
                // The flag is reset only when the old value is confirmed, so Do and Undo keep
                // alternating.
                if (string.Compare(variable.InitialValue, _oldVariableInitValue) == 0)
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
