/*
 * Undoable edits to an IEC project's variables, struct types and bindings, each given as a Do and
 * Undo pair that also selects the affected item in the editor view. The actions store names,
 * indexes and serialized text instead of object references, and look items up in the project again
 * on every call. When the project gives a recreated item a different name, the stored name is
 * updated so the next call still finds it. Rename and comment actions treat an item that already
 * differs from the old value as already changed, and the binding action assumes it was already
 * applied; in those cases the first Do changes nothing.
 */
using System;
using System.ComponentModel.Design;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;
using Jalvador.SharedLibrary;


namespace Jalvador.PlugIns.IECProjectProvider
{
	public abstract class EditVariableAction
	{
		#region IEditVariableAction implementation

		/// <summary>
		/// Perform the action
		/// </summary>
		/// <returns>bool</returns>
		/// <param name="contentEditor">Used in action with focus change purpose</param>
		public abstract bool Do (VariablesEditorContent contentEditor);
		
		/// <summary>
		/// Undo the action, bring back to previous state
		/// </summary>
		/// <returns>bool</returns>
		/// <param name="contentEditor">Used in action with focus change purpose</param>
		public abstract bool Undo (VariablesEditorContent contentEditor);

		#endregion
	}
	
	/// <summary>
	/// Performs a variable insertion to the project. XML serialized variable is required to insert, as well as the group name information
	/// the insertion will happen at the end of the group
	/// </summary>
	public class EditVariableAction_Insert : EditVariableAction
	{
		protected IECProject _project;
		protected string _serializedVar = string.Empty;
		protected string _groupName = string.Empty;
		/// <summary>
		/// Empty until a Do succeeds, then holds the name the inserted variable actually received.
		/// </summary>
		protected string _variableName = string.Empty;
		private bool _isFirstExecute = true;
		
		public EditVariableAction_Insert (string serializedVar, ProjectItemGroup group)
		{
			_serializedVar = serializedVar;
			_groupName = group.DisplayName;
			_project = group.IECProject;
		}
		
		#region IEditVariableAction implementation
		public override bool Do (VariablesEditorContent contentEditor)
		{
			ProjectItemVar itemVar = ProjectItemVar.InsertFromSerialized (_serializedVar, _project.FindGroup (_groupName));

			//if inserted, keep name and enter rename mode:
			if (itemVar != null)
			{
				// Undo finds the variable by the name it actually got, which may differ from the
				// serialized one.
				_variableName = itemVar.DisplayName;
				
				contentEditor.SelectedVariable = itemVar;
				// Only the first Do enters rename mode, while a redo just inserts and selects.
				// BeginInvoke defers the rename command until the dispatcher gets to it, after the
				// current work and the selection change.
				if (_isFirstExecute)
				{
					contentEditor.Dispatcher.BeginInvoke (new Action (delegate()
					{
						VariablesEditorContent.Cmd_Rename.Execute(null, contentEditor);
					}));
					_isFirstExecute = false;
				}
				return true;
			}
			return false;
		}
		
		//Undo insertion
		public override bool Undo (VariablesEditorContent editorContent)
		{
			ProjectItemVar var = _project.FindVariable (_groupName, _variableName);
			if (var != null)
			{
				var.RemoveFromProject ();
				return true;
			}
			return false;
		}
		#endregion
		
	}

	/// <summary>
	/// Performs a variable insertion to the project. Just specify the struct type
	/// </summary>
	public class EditVariableAction_InsertStruct : EditVariableAction
	{
		protected IECProject _project;
		protected string _groupName = string.Empty;
		private bool _isFirstExecute = true;
		
		public EditVariableAction_InsertStruct (string groupName, IECProject project)
		{
			_groupName = groupName;
			_project = project;
		}
		
		#region IEditVariableAction implementation
		public override bool Do (VariablesEditorContent contentEditor)
		{
			// The stored group name is passed in, and if a struct comes back, its name replaces
			// the stored one so Undo and redo find the struct by it.
			var i =_project.AddNewType(_groupName, string.Empty, string.Empty);

			//if inserted, select it and enter rename mode:
			if (i != null)
			{

				
				var type = i as ProjectItemTypeStruct;
				if (type != null)
					_groupName = type.DisplayName;
				contentEditor.SelectedGroup = _project.FindGroup (_groupName);
				if (_isFirstExecute)
				{
					contentEditor.Dispatcher.BeginInvoke (new Action (delegate()
					{
						VariablesEditorContent.Cmd_Rename.Execute(null, contentEditor);
					}));
					_isFirstExecute = false;
				}
				return true;
			}
			return false;
		}
		
		//Undo insertion
		public override bool Undo (VariablesEditorContent editorContent)
		{
			var type = _project.FindType<ProjectItemTypeStruct> (_groupName);
			if (type != null)
			{
				type.RemoveFromProject ();
				return true;
			}
			return false;
		}
		#endregion		
	}

	/// <summary>
	/// Performs a variable insertion to the project and variable binding. XML serialized variable is required to insert. Only works in Global Variables Group
	/// </summary>
	public class EditVariableAction_InsertIO : EditVariableAction_Insert
	{
		VariableBinding _binding;
		
		/// <summary>
		/// The serialized text is built from the name and type, and the target group is always
		/// GlobalVariables.
		/// </summary>
		public EditVariableAction_InsertIO (string varName, VariableBinding binding, IECProject project, string variableType) : base (ProjectItemVar.FormatSerializedString (varName, variableType), project.GlobalVariables)
		{
			_binding = binding;
		}

		public override bool Do (VariablesEditorContent contentEditor)
		{
			try
			{
				// base.Do inserts the variable, selects it, and on its first run schedules rename
				// mode.
				if (!base.Do (contentEditor))
					return false;

				ProjectItemVar var = _project.FindVariable (_project.GlobalVariables.DisplayName, _variableName);
				if (var != null)
				{
					// The binding is applied after the insertion; Undo is the inherited one, which
					// only removes the variable.
					_binding.ApplyTo (var);
					contentEditor.SelectedVariable = var;
					return true;
				}
				return false;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
	
	/// <summary>
	/// Performs a variable deletion in the project.
	/// </summary>
	public class EditVariableAction_Delete : EditVariableAction
	{
		private int _index;
		private IECProject _project;
		private string _serializedVar = string.Empty;
		private string _varName = string.Empty;
		private string _groupName = string.Empty;
		
		public EditVariableAction_Delete (ProjectItemVar var)
		{
			// This serialized copy, taken at construction, is what Undo inserts again.
			_serializedVar = var.ToString ();
			_varName = var.DisplayName;
			_groupName = var.Group.DisplayName;
			_project = var.IECProject;
			_index = var.IndexInGroup;
		}
		
		#region IEditVariableAction implementation
		public override bool Do (VariablesEditorContent contentEditor)
		{
			ProjectItemVar var = _project.FindVariable (_groupName, _varName);
			if (var != null)
			{
				// The index is read again on each Do, so Undo puts the variable back where it was
				// just before this removal.
				_index = var.IndexInGroup;
				var.RemoveFromProject ();
				return true;
			}
			return false;
		}
		
		//Undo deletion
		public override bool Undo (VariablesEditorContent editorContent)
		{
			// The variable is inserted at the saved index, and the name it gets is stored so a
			// redo deletes the right variable.
			ProjectItemVar var = ProjectItemVar.InsertFromSerialized (_serializedVar, _project.FindGroup (_groupName), _index);
			if (var != null)
			{
				_varName = var.DisplayName;
				editorContent.SelectedVariable = var;
				return true;
			}
			return false;
		}
		#endregion
	}

	/// <summary>
	/// Performs a  struct deletion in the project.
	/// </summary>
	public class EditVariableAction_DeleteStruct : EditVariableAction
	{
		private IECProject _project;
		private string _groupName = string.Empty;
		private Dictionary<string, string> _vars = new Dictionary<string, string> ();
		private string _comment = string.Empty;
		
		public EditVariableAction_DeleteStruct (ProjectItemGroup group)
		{
			_groupName = group.DisplayName;
			_project = group.IECProject;
		}
		
		#region IEditVariableAction implementation
		public override bool Do (VariablesEditorContent contentEditor)
		{
			// Cleared so that each Do captures the group's variables as they are now, not as an
			// earlier run left them.
			_vars.Clear ();
			var type = _project.FindType<ProjectItemTypeStruct> (_groupName);
			if (type != null)
			{
				_comment = type.Comment;
				// The variables are serialized before RemoveFromProject so Undo can rebuild them
				// into the recreated group.
				foreach (ProjectItemVar var in _project.FindGroup (_groupName).Variables)
				{
					_vars.Add (var.DisplayName, var.ToString ());
				}
				type.RemoveFromProject ();
				return true;
			}
			return false;
		}
		
		//Undo deletion
		public override bool Undo (VariablesEditorContent editorContent)
		{
			// The struct is recreated with its saved comment, and the name the project gives it
			// replaces the stored one.
			var type = _project.AddNewType(_groupName, _comment, string.Empty) as ProjectItemTypeStruct;
			if (type != null)
			{
				_groupName = type.DisplayName;
				var group = _project.FindGroup(_groupName);
				if (group != null)
				{
					foreach (string name in _vars.Keys)
					{
						ProjectItemVar.InsertFromSerialized (_vars[name], group);
					}
					// If the group isn't found, the variables are not restored, yet Undo still
					// returns true because the struct exists.
					editorContent.SelectedGroup = group;
				}
				return true;
			}
			return false;
		}
		#endregion
	}
	
	/// <summary>
	/// Performs a variable move within the project.
	/// </summary>
	public class EditVariableAction_Move : EditVariableAction
	{
		private int _index;
		private IECProject _project;
		private string _serializedCopy = string.Empty;
		private string _variableName = string.Empty;
		private string _groupName = string.Empty;
		private string _originalGroupName = string.Empty;

		public EditVariableAction_Move (ProjectItemVar droppedVar, ProjectItemGroup group)
		{
			
			_serializedCopy = droppedVar.ToString ();
			_project = droppedVar.IECProject;
			_variableName = droppedVar.DisplayName;
			_groupName = group.DisplayName;
			_originalGroupName = droppedVar.Group.DisplayName;
			_index = droppedVar.IndexInGroup;
		}
		
		#region IEditVariableAction implementation
		public override bool Do (VariablesEditorContent contentEditor)
		{
			ProjectItemVar oldVar = _project.FindVariable (_originalGroupName, _variableName);
			if (oldVar == null)
				return false;

			// The index and the serialized text are refreshed on every Do. For example, a variable
			// at index 2 in group A moved to group B is inserted into B, and Undo inserts the copy
			// back into A at index 2.
			_index = oldVar.IndexInGroup;
			_serializedCopy = oldVar.ToString ();
			// The variable is removed before the insertion; if the insertion then fails, it stays
			// removed and Do returns false.
			oldVar.RemoveFromProject ();
			ProjectItemVar newVar = ProjectItemVar.InsertFromSerialized (_serializedCopy, _project.FindGroup (_groupName));
			if (newVar == null)
				return false;

			_variableName = newVar.DisplayName;
		
			contentEditor.SelectedVariable = newVar;
			return true;
		}
		
		//Undo move
		public override bool Undo (VariablesEditorContent editorContent)
		{
			ProjectItemVar newVar = _project.FindVariable (_groupName, _variableName);
			if (newVar == null)
				return false;

			ProjectItemVar oldVar = ProjectItemVar.InsertFromSerialized (_serializedCopy, _project.FindGroup (_originalGroupName), _index);
			if (oldVar == null)
				return false;

			// The moved variable is removed only after the copy is back in its old group, so a
			// failed insertion leaves it where it is.
			newVar.RemoveFromProject ();
			_variableName = oldVar.DisplayName;
			
			editorContent.SelectedVariable = oldVar;
			return true;
		}
		#endregion
	}
	
	/// <summary>
	/// Performs a variable rename within the project
	/// </summary>
	public class EditVariableAction_Rename : EditVariableAction
	{
		private string _variableName;
		private string _newVariableName;
		private string _groupName;
		private IECProject _project;
		private bool _renamed;

		public EditVariableAction_Rename (ProjectItemVar var, string oldName, string newName)
		{
			
			_variableName = oldName;
			_newVariableName = newName;
			_groupName = var.Group.DisplayName;
			_project = var.IECProject;
			// True when the variable's name no longer matches oldName, meaning the rename has
			// already happened, so the first Do doesn't rename again.
			_renamed = var.DisplayName != oldName;
		}
		
		#region IEditVariableAction implementation
		public override bool Do (VariablesEditorContent contentEditor)
		{
			if (_renamed)
				return true;

			ProjectItemVar var = _project.FindVariable (_groupName, _variableName);
			if (var != null)
			{
				var.DisplayName = _newVariableName;
				// The assignment inside the condition marks the rename as done only if the project
				// kept exactly the new name. An altered or rejected name leaves _renamed false and
				// returns false.
				if (_renamed = string.Compare (var.DisplayName, _newVariableName) == 0)
				{
					contentEditor.SelectedVariable = var;
					return true;
				}
				return false;
			}
			return false;
		}
		
		//Undo rename
		public override bool Undo (VariablesEditorContent editorContent)
		{
			if (!_renamed)
				return false;

			ProjectItemVar var = _project.FindVariable (_groupName, _newVariableName);
			if (var != null)
			{			
				var.DisplayName = _variableName;
				if (string.Compare (var.DisplayName, _variableName) == 0)
				{
					// Clearing the flag lets a later Do rename again as a redo.
					_renamed = false;
					editorContent.SelectedVariable = var;
					return true;						
				}
				return false;
			}
			return false;						
		}
		#endregion
	}

	/// <summary>
	/// Performs a group rename within the project
	/// </summary>
	public class EditVariableAction_RenameGroup : EditVariableAction
	{
		private string _groupName;
		private string _newGroupName;
		private IECProject _project;
		private bool _renamed;

		public EditVariableAction_RenameGroup (ProjectItemGroup group, string oldName, string newName)
		{
			
			_newGroupName = newName;
			_groupName = oldName;
			_project = group.IECProject;
			// True when the group already carries a name other than oldName, so the first Do skips
			// the rename.
			_renamed = group.DisplayName != oldName;
		}
		
		#region IEditVariableAction implementation
		public override bool Do (VariablesEditorContent contentEditor)
		{
			if (_renamed)
				return true;

			ProjectItemGroup group = _project.FindGroup (_groupName);
			if (group != null)
			{
				group.DisplayName = _newGroupName;
				// The rename counts as done only if the group kept exactly the new name.
				if (_renamed = string.Compare (group.DisplayName, _newGroupName) == 0)
				{
					contentEditor.SelectedGroup = group;
					return true;
				}
				return false;
			}
			return false;
		}
		
		//Undo rename
		public override bool Undo (VariablesEditorContent editorContent)
		{
			if (!_renamed)
				return false;

			ProjectItemGroup group = _project.FindGroup (_newGroupName);
			if (group != null)
			{			
				group.DisplayName = _groupName;
				if (string.Compare (group.DisplayName, _groupName) == 0)
				{
					// Clearing the flag lets a later Do rename the group again.
					_renamed = false;
					editorContent.SelectedGroup = group;
					return true;						
				}
				return false;
			}
			return false;						
		}
		#endregion
	}
	
	/// <summary>
	/// Performs Comment editing action
	/// </summary>
	public class EditVariableAction_Comment : EditVariableAction
	{
		private string _variableName;
		private string _newVariableComment;
		private string _oldVariableComment;
		private string _groupName;
		private IECProject _project;
		private bool _changed;
		
		public EditVariableAction_Comment (ProjectItemVar var, string oldComment, string newComment)
		{
			
			_variableName = var.DisplayName;
			_newVariableComment = newComment;
			_oldVariableComment = oldComment;
			_groupName = var.Group.DisplayName;
			_project = var.IECProject;
			// True when the comment already differs from oldComment, so the first Do leaves it as
			// it is.
			_changed = var.Comment != oldComment;
		}
		
		#region IEditVariableAction implementation
		public override bool Do (VariablesEditorContent contentEditor)
		{
			if (_changed)
				return true;

			ProjectItemVar var = _project.FindVariable (_groupName, _variableName);
			if (var != null)
			{
				var.Comment = _newVariableComment;
				// The comment counts as changed only if the variable kept exactly the new text.
				if (_changed = string.Compare (var.Comment, _newVariableComment) == 0)
				{
					contentEditor.SelectedVariable = var;
					return true;
				}
				return false;
			}
			return false;
		}
		
		//Undo Comment
		public override bool Undo (VariablesEditorContent editorContent)
		{
			if (!_changed)
				return false;

			ProjectItemVar var = _project.FindVariable (_groupName, _variableName);
			if (var != null)
			{			
				var.Comment = _oldVariableComment;
				if (string.Compare (var.Comment, _oldVariableComment) == 0)
				{
					// Clearing the flag lets a later Do set the new comment again.
					_changed = false;
					editorContent.SelectedVariable = var;
					return true;						
				}
				return false;
			}
			return false;	
		}
		#endregion
	}

	/// <summary>
	/// Records a binding that was already applied to a variable. The first Do only clears the flag,
	/// Undo applies the old binding, and a later Do applies the new one. Each applied binding is
	/// followed by CheckBinding against the variable's controller.
	/// </summary>
	public class EditVariableAction_BindingApplied : EditVariableAction
	{
		private string _variableName;
		private VariableBinding _newBinding;
		private VariableBinding _oldBinding;
		private string _groupName;
		private IECProject _project;
		private bool _applied = true;

		//Applied already
		public EditVariableAction_BindingApplied (ProjectItemVar var, VariableBinding binding)
		{
			
			_variableName = var.DisplayName;
			// The variable's current binding is cloned as the new state, and the binding passed in
			// is cloned as the old state.
			_newBinding = var.Binding.Clone();
			_oldBinding = binding.Clone();
			_groupName = var.Group.DisplayName;
			_project = var.IECProject;
			_applied = true;
		}
		
		#region IEditVariableAction implementation
		public override bool Do (VariablesEditorContent contentEditor)
		{
			if (_applied)	//applied
			{
				// Clearing the flag makes every later Do, after an Undo, really apply the new
				// binding.
				_applied = false;
				return true;
			}

			ProjectItemVar var = _project.FindVariable (_groupName, _variableName);
			if (var != null)
			{			
				_newBinding.ApplyTo (var);
				VariableBinding.CheckBinding (var, var.Controller);
				contentEditor.SelectedVariable = var;
				return true;
			}
			return false;
		}
		
		//Undo binding
		public override bool Undo (VariablesEditorContent editorContent)
		{
			ProjectItemVar var = _project.FindVariable (_groupName, _variableName);
			if (var != null)
			{			
				_oldBinding.ApplyTo (var);
				VariableBinding.CheckBinding (var, var.Controller);
				editorContent.SelectedVariable = var;
				return true;
			}
			return false;	
		}
		#endregion
	}
}
