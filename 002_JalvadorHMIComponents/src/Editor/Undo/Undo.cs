/*
 * Undo actions for the HMI editor that record a host's name and the values before and after a
 * change, then re-apply one or the other on Undo or Redo. The control-level base resolves the host
 * by name through the editor on each call. The event and property bases narrow that to a named
 * event host or property host before calling the concrete override. Values are cloned when
 * recorded and again when applied, so the stored snapshots are never shared with live objects.
 * UndoZOrder records child indices instead, and UndoGroupScope brackets several changes into one
 * group.
 */
using System;
using System.Windows.Forms;
using Jalvador.HMIComponents.Properties;	// for Localizable properties

/// <summary>implementation of an Undo framework extension to the basic HMI Editor features</summary>
namespace Jalvador.HMIComponents.Editor.Undo 
{
	/// <summary>base class</summary>
    internal abstract class UndoControlChangeBase : IUndoAction
    {
		private HMIEditorControl _context;
		private string _hostName;
		protected string _name;

        public UndoControlChangeBase(HMIEditorControl editor, string hostName, string name)
        {
			this._context = editor;
			this._hostName = hostName;
            this._name = name;
        }

		#region IUndoAction Members

		public virtual void Undo()
		{
			// The host is looked up by name on every call rather than held by reference; if no
			// host carries that name, nothing happens.
			ControlHost host = this._context.FindHostByName(this._hostName);
			if (host != null)
				UndoCore(host);
		}

		/// <summary>inverse to Undo() operation</summary>
		public virtual void Redo()
		{
			ControlHost host = this._context.FindHostByName(this._hostName);
			if (host != null)
				RedoCore(host);
		}

		/// <summary>name of this operation</summary>
		public virtual string Name
		{
			get
			{
				return _name;
			}
		}

		#endregion

		#region operation implementation
		/// <summary>virtual undo operation</summary>
		/// <param name="host"></param>
		protected abstract void UndoCore(ControlHost host);
		/// <summary>virtual redo operation</summary>
		/// <param name="host"></param>
		protected abstract void RedoCore(ControlHost host);
		#endregion

    } // end of class
    
	/// <summary>base class for undoing EventHost changes</summary>
	internal abstract class UndoEventMetadataChangeBase : UndoControlChangeBase
    {
		/// <summary>name of the changed event</summary>
		protected readonly string _eventName;

		#region operation implementation
		protected sealed override void UndoCore(ControlHost host)
		{
			// The event host found by name is passed straight to the concrete override.
			ContentHost.EventHost eh = host.GetEventHost(this._eventName);
			UndoCore(eh);
		}
		protected sealed override void RedoCore(ControlHost host)
		{
			ContentHost.EventHost eh = host.GetEventHost(this._eventName);
			RedoCore(eh);
		}

		protected abstract void UndoCore(ContentHost.EventHost eventHost);
		protected abstract void RedoCore(ContentHost.EventHost eventHost);
		#endregion

		protected UndoEventMetadataChangeBase(
            HMIEditorControl editor,
            string hostName,
			string eventName,
            string name) :
			base(editor, hostName, name)
        {
			this._eventName = eventName;
        }

	}// end of class

	/// <summary> ActionList'ов для события </summary>
	internal class UndoEventActionsChanged : UndoEventMetadataChangeBase
	{
		EventActionList _oldValue, _newValue;

		#region implementation
		protected override void UndoCore(ContentHost.EventHost eventHost)
		{
			// A fresh clone is assigned each time, so later edits to the live list cannot alter
			// _oldValue and repeated undo/redo cycles restore the same contents; null restores an
			// absent list.
			eventHost.ActionList = _oldValue == null ? null : _oldValue.Clone();
		}

		protected override void RedoCore(ContentHost.EventHost eventHost)
		{
			eventHost.ActionList = _newValue == null ? null : _newValue.Clone();
		}
		#endregion

		public UndoEventActionsChanged(
			HMIEditorControl editor,
			string hostName,
			string eventName,
			EventActionList oldValue,
			EventActionList newValue)
			: base(editor, hostName, eventName, String.Format(Localizable.StrEventActionsChangedFor_0_, eventName))
		{
            // Cloned here so the caller may keep changing its own lists after the change is
            // recorded.
            _oldValue = (oldValue == null ? null : oldValue.Clone());
            _newValue = (newValue == null ? null : newValue.Clone());
		}
	}// end of class

	/// <summary>to be used within "using()" sectors to mark all enclosed changes as one group</summary>
	/// <remarks>
	/// does nothing if HMIEditorControl already has an Undo group scope opened with OpenUndoGroup()
	/// </remarks>
	internal class UndoGroupScope : IDisposable
	{
		private bool _opened;
		private HMIEditorControl _editor;
		public UndoGroupScope(HMIEditorControl editor, string groupName)
		{
			_editor = editor;
			// Dispose closes the group only when this call reported opening it, so a scope that
			// did not open the group leaves it to whoever did.
			_opened = editor.OpenUndoGroup(groupName);
		}

		#region IDisposable Members

		public void Dispose()
		{
			if (_opened)
				_editor.CloseUndoGroup();
		}

		#endregion
	}// end of class

    internal abstract class UndoPropertyMetadataChangeBase : UndoControlChangeBase
    {
		/// <summary>name of the changed property</summary>
		protected readonly string _propName;

		#region operation implementation
		protected sealed override void UndoCore(ControlHost host)
		{
			// Same name-based narrowing as the event variant, for a property host.
			ContentHost.PropertyHost ph = host.GetPropertyHost(this._propName);
			UndoCore(ph);
		}
		protected sealed override void RedoCore(ControlHost host)
		{
			ContentHost.PropertyHost ph = host.GetPropertyHost(this._propName);
			RedoCore(ph);
		}

		protected abstract void UndoCore(ContentHost.PropertyHost propHost);
		protected abstract void RedoCore(ContentHost.PropertyHost propHost);
		#endregion

		protected UndoPropertyMetadataChangeBase(
            HMIEditorControl editor,
            string hostName,
			string propName,
            string name) :
			base(editor, hostName, name)
        {
			this._propName = propName;
        }

	}// end of class


	/// <summary> binding изменения</summary>
	internal class UndoPropertyBindingChange : UndoPropertyMetadataChangeBase
	{
		PropertyDataBinding _oldValue, _newValue;

		#region implementation
		protected override void UndoCore(ContentHost.PropertyHost propHost)
		{
			// Same clone-on-apply rule as for action lists; null clears the binding.
			propHost.Binding = _oldValue == null ? null : _oldValue.Clone();
		}

		protected override void RedoCore(ContentHost.PropertyHost propHost)
		{
			propHost.Binding = _newValue == null ? null : _newValue.Clone();
		}
		#endregion

		public UndoPropertyBindingChange(
			HMIEditorControl editor,
			string hostName,
			string propName,
			PropertyDataBinding oldValue,
			PropertyDataBinding newValue)
			: base(editor, hostName, propName, String.Format(Localizable.StrBindingChangedFor_0_, propName))
		{
            _oldValue = (oldValue == null ? null : oldValue.Clone());
            _newValue = (newValue == null ? null : newValue.Clone());
		}
	}// end of class

    /// <summary> z-order изменения</summary>
	internal class UndoZOrder : IUndoAction
	{
		private HMIEditorControl _context;
		private string _hostName;
		protected string _name;

		private
			int _oldValue = -1, _newValue = -1;

		public UndoZOrder(
			HMIEditorControl editor,
			ControlHost host,
			int oldValue,
			int newValue)
		{
			this._context = editor;
			// Only the name is kept, so the action acts on whichever host carries that name when
			// it runs.
			this._hostName = host.Name;
			this._oldValue = oldValue;
			this._newValue = newValue;
			this._name = Localizable.StrChangedZOrder;
		}

		#region IUndoAction Members

		public virtual void Undo()
		{
			ControlHost host = this._context.FindHostByName(this._hostName);
			// A host without a parent has no sibling order to change, so it is skipped; the
			// indices are positions in the parent's Controls collection.
			if (host != null && host.Parent != null)
				host.Parent.Controls.SetChildIndex(host, this._oldValue);
		}

		public virtual void Redo()
		{
			ControlHost host = this._context.FindHostByName(this._hostName);
			if (host != null && host.Parent != null)
				host.Parent.Controls.SetChildIndex(host, this._newValue);
		}

		public virtual string Name
		{
			get
			{
				return _name;
			}
		}

		#endregion
	}

}// end of NS
