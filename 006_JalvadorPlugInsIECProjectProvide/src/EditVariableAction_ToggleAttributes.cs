using Jalvador.PlugIns.IECProjectProvider.IEC61331;

namespace Jalvador.PlugIns.IECProjectProvider
{
    /// <summary>Сlass of action for change attribute of variable.</summary>
    public class EditVariableAction_ToggleAttributes : EditVariableAction
    {
        /// <summary>
        /// No before or after state is stored. Each call simply toggles whatever the variable
        /// currently has.
        /// </summary>
        string _variableName;
        string _groupName;
        IECProject _project;

        /// <summary>Initialize instance of <see cref="EditVariableAction_ToggleAttributes"/>.</summary>
        /// <param name="var">Variable.</param>
        public EditVariableAction_ToggleAttributes(ProjectItemVar var)
        {
            _variableName = var.DisplayName;
            _groupName = var.Group.DisplayName;
            _project = var.IECProject;
        }

        /// <summary>Toggles variable attribute.</summary>
        /// <param name="contentEditor"><see cref="VariablesEditorContent"/> edited variables.</param>
        /// <returns>Is operation was OK?</returns>
        public override bool Do(VariablesEditorContent contentEditor)
        {
            var variable = _project.FindVariable(_groupName, _variableName);
            if (variable == null)
                return false;

            var oldAttributes = variable.Attributes;
            variable.ToggleAttributes();
            contentEditor.SelectedVariable = variable;

            // Returns true only if the Attributes string differs after the toggle. The selection
            // has already moved even when this returns false.
            return !(string.Compare(oldAttributes, variable.Attributes) == 0);
        }

        /// <summary>Toggles variable attribute.</summary>
        /// <param name="editorContent"><see cref="VariablesEditorContent"/> edited variables.</param>
        /// <returns>Is operation was OK?</returns>
        public override bool Undo(VariablesEditorContent editorContent)
        {
            // Undo calls Do again, so undoing is just one more toggle.
            return Do(editorContent);
        }
    }
}
