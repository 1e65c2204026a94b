/*
 * Base class for the items of an IEC project. Each item keeps its owning project and its database
 * item ID, and reads or writes its comment, description and property list through DBSrv calls
 * keyed by the project's DbClient and IDs. Controls attached to an item are also registered with
 * the project, and they lock the item until the last one is detached. Changes to the comment or
 * description raise PropertyChanged, and Dispose raises Disposing. Subclasses supply DisplayName
 * and IsLocked and may override export, copy and checks, whose base versions do nothing or return
 * null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using Jalvador.PlugIns.IECProjectProvider.Controls;
using Jalvador.PlugIns.IECProjectProvider.Internal;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IECProjectProvider.IEC61331
{
	public abstract class IECItem : INotifyPropertyChanged, IDisposable, IExportable, IComparable
	{
		/// <summary>
		/// Subclasses can reach this list. A control attached twice is listed twice, and each
		/// detach removes only one entry.
		/// </summary>
		protected List<IK5Control> _attachedControls = new List<IK5Control>();
		private IECProject _project;
		private uint _itemID;
		private uint _onlineItemID;

		protected IECItem(IECProject project, uint itemID)
		{
			IECProject = project;
			ItemID = itemID;
		}

		/// <summary>
		/// The finalizer passes false, so OnDispose skips OnDisposing and Disposing is raised only
		/// by an explicit Dispose call.
		/// </summary>
		~IECItem()
		{
			OnDispose(false);
		}

		public void Dispose()
		{
			OnDispose(true);
		}

		protected virtual void OnDispose(bool isDisposing)
		{
			if (isDisposing)
				OnDisposing();
		}

		public IECProject IECProject
		{
			get { return _project; }
			protected set { _project = value; }
		}

		public uint ItemID
		{
			get { return _itemID; }
			protected set { _itemID = value; }
		}

		public uint OnlineID
		{
			get { return _onlineItemID; }
			set { _onlineItemID = value; }
		}

		public IMainWindow MainWindow
		{
			get
			{
				// Returns null instead of throwing when the item has no project or the project has
				// no Project.
				IECProject project = IECProject;
				if (project == null)
					return null;
				if (project.Project == null)
					return null;
				return project.Project.MainWindow;
			}
		}

		public IController Controller
		{
			get
			{
				if (IECProject == null)
					return null;
				if (IECProject.Project == null)
					return null;
				return IECProject.Project.Controller;
			}
		}

		public virtual void AttachControl(IK5Control control)
		{
			_attachedControls.Add(control);
			// Forwards the control to the owning project unless this item is the project itself,
			// which keeps the call from recursing into the same object.
			if (this != IECProject)
			{ IECProject.AttachControl(control); }
			this.IsLocked = true;
		}

		public virtual void DetachControl(IK5Control control)
		{
			if (this != IECProject)
			{ IECProject.DetachControl(control); }
			_attachedControls.Remove(control);

			// Unlocks only when no controls remain. For example, with two controls attached, one
			// detach leaves IsLocked true.
			if (_attachedControls.Count == 0)
			{ IsLocked = false; }
		}

		public IEnumerable<IK5Control> AttachedControls
		{
			get { return _attachedControls; }
		}

		public Dictionary<uint, string> ItemProperties
		{
			get
			{
				// Builds a new dictionary on each read. It asks for the property count, fills an
				// array of that size with property IDs, then fetches each value. Null or empty
				// values are skipped. A repeated ID keeps its first value, because Add throws and
				// the exception is swallowed.
				Dictionary<uint, string> values = new Dictionary<uint, string>();
				uint nbProps = DBSrv.GetNbProp(IECProject.DbClient, IECProject.ItemID, ItemID);
				if (nbProps > 0)
				{
					uint[] propIds = new uint[nbProps];
					DBSrv.GetProps(IECProject.DbClient, IECProject.ItemID, ItemID, propIds);
					foreach (uint propId in propIds)
					{
						string val = DBSrv.GetProperty(IECProject.DbClient, IECProject.ItemID, ItemID, propId);
						if (!String.IsNullOrEmpty(val))
						{
							try
							{
								values.Add(propId, val);
							}
							catch (Exception)
							{
								//Duplicate key
							}
						}
					}
				}
				return values;
			}
		}

		#region "ItemDescriptor"

		public virtual string ItemType
		{
			get { return String.Empty; }
		}

		public virtual string ItemSubType
		{
			get { return String.Empty; }
		}
		#endregion "ItemDescriptor"
		#region Events Raising
		public event ProjectItemEventHandler Disposing;

		private void OnDisposing()
		{
			if (Disposing != null)
			{ Disposing(this, ProjectItemEventArgs.Empty); }
		}

		public virtual void RemoveFromProject()
		{ }

		public virtual IECItem Copy(string newName)
		{
			return null;
		}

		public virtual void ExportToFile(string fileName)
		{ }

		internal virtual IItemDescriptorBase InternalGetDescriptor()
		{
			return null;
		}

		public virtual String Comment
		{
			get
			{
				// The database length is raised by one to leave room for a terminator, so a
				// 10-character comment gets a buffer capacity of 11. Description repeats this with
				// 3 in place of 2.
				int commentLength = (int)DBSrv.GetCommentLength(IECProject.DbClient, IECProject.ProjectID, ItemID, 2) + 1;
				System.Text.StringBuilder comment = new System.Text.StringBuilder(commentLength);
				DBSrv.GetComment(IECProject.DbClient, IECProject.ProjectID, ItemID, 2, comment, (uint)commentLength);
				return comment.ToString();
			}
			set
			{
				// Compares against a fresh database read, so an unchanged value causes no write
				// and no event.
				if (value != Comment)
				{
					DBSrv.SetComment(IECProject.DbClient, IECProject.ProjectID, ItemID, 2, value);
					NotifyPropertyChanged("Comment");
				}
			}
		}

		public virtual String Description
		{
			get
			{
				int descLength = (int)DBSrv.GetCommentLength(IECProject.DbClient, IECProject.ProjectID, ItemID, 3) + 1;
				System.Text.StringBuilder desc = new System.Text.StringBuilder(descLength);
				DBSrv.GetComment(IECProject.DbClient, IECProject.ProjectID, ItemID, 3, desc, (uint)descLength);
				return desc.ToString();
			}
			set
			{
				if (value != Description)
				{
					DBSrv.SetComment(IECProject.DbClient, IECProject.ProjectID, ItemID, 3, value);
					NotifyPropertyChanged("Description");
				}
			}
		}

		public virtual IECDescriptor EditableProperties
		{
			get
			{
				var converter = new ProgramTypeToIconConverter();
				// The icon URI comes from ProgramTypeToIconConverter applied to the item itself.
				// The cast yields null if the converter returns something other than a Uri.
				var descriptor = new IECDescriptor(ItemType, ItemSubType, converter.Convert(this, typeof(Uri), null, null) as Uri)
				{
					Name = DisplayName,
					Comment = Comment,
					Description = Description
				};
				return descriptor;
			}
			set
			{
				// Each assignment goes through the property setters, so only the values that
				// differ are written and notified.
				DisplayName = value.Name;
				Comment = value.Comment;
				Description = value.Description;
			}
		}

		public abstract String DisplayName { get; set; }

		public abstract bool IsLocked { get; set; }

		public virtual bool IsExternal
		{
			get { return false; }
		}
		#endregion
		#region Checks
		public virtual IEnumerable<CompatibilityIssue> CompatibilityCheck(IController controller)
		{
			return null;
		}
		#endregion

		#region "INotifyPropertyChanged Members"
		public event PropertyChangedEventHandler PropertyChanged;

		public virtual void NotifyPropertyChanged(string propertyName)
		{
			// Copies the handler to a local so that a subscriber removed between the null check
			// and the call cannot cause a null invocation.
			PropertyChangedEventHandler copy = PropertyChanged;
			if (copy != null)
			{ copy(this, new PropertyChangedEventArgs(propertyName)); }
		}

		#endregion

		#region IExportable Members

		public void SaveToFile(string fileName)
		{
			// Routes the IExportable entry point to the overridable ExportToFile, which does
			// nothing in this base class.
			ExportToFile(fileName);
		}

		#endregion

		#region IComparable Members

		public virtual Int32 CompareTo(object obj)
		{
			// Items are ordered by DisplayName. Any object that is not an IECItem, including null,
			// returns 1 and so sorts before this item.
			IECItem item = obj as IECItem;
			if (item == null)
				return 1;
			return DisplayName.CompareTo(item.DisplayName);
		}

		#endregion

	}
}
