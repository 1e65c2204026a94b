using System;
using System.ComponentModel;

namespace Jalvador.SharedLibrary
{
	/// <summary>
	/// Scope that starts an edit on construction and commits it on Dispose unless CancelEdit was
	/// called first.
	/// </summary>
	public class EditableObjectScopeHelper : IDisposable
	{
		IEditableObject _editableObject;

		/// <summary>
		/// Initializes a new instance of EditableObjectScopeHelper which will automatically
		/// call BeginEdit on the given target if it supports IEditableObject.
		/// </summary>
		/// <param name="editableObject"></param>
		public EditableObjectScopeHelper(object editableObject)
		{
			_editableObject = editableObject as IEditableObject;
			if (_editableObject != null)
			{
				_editableObject.BeginEdit();
			}
		}
		#region Implementation of IDisposable
		/// <summary>
		/// Will call EndEdit on the target if it has been successfully started through Begin.
		/// </summary>
		public void Dispose()
		{
			if (_editableObject != null)
			{
				_editableObject.EndEdit();
				// Clearing the target makes Dispose and CancelEdit one-shot; after either, the
				// other does nothing.
				_editableObject = null;
			}
		}
		#endregion

		public void CancelEdit()
		{
			if (_editableObject != null)
			{
				_editableObject.CancelEdit();
				_editableObject = null;
			}
		}
	}
}
