/*
 * Backs an add-item dialog where the user picks an item type from the __types tree and enters a
 * name through a NameDialog. Storage and an imported file path can also be set. Property setters
 * raise change notifications only on real changes. The descriptor setter also refreshes the
 * properties derived from it and re-runs name validation. Types with a fixed display name lock the
 * name field and restore the user's earlier name when deselected. The control listens to the
 * controller's PropertyChanged from construction until the NameDialog closes.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Jalvador.MotionPerfect
{
	/// <summary>
	/// Interaction logic for ProgramAddControl.xaml
	/// </summary>
	public partial class ProgramAddControl : System.Windows.Controls.UserControl, System.ComponentModel.INotifyPropertyChanged
	{
		private Jalvador.SharedLibrary.IItemDescriptorBase _itemDescriptor;
		private bool _canSelectStorage = true;
		/// <summary>
		/// Null means no explicit storage choice, so ItemStorage falls back to a default.
		/// </summary>
		private Jalvador.CommunicationsLibrary.ProgramStorage_t? _itemStorage;
		private string _importedFile;

		private bool _canChangeItemDescriptor = true, _canOverwriteExisting;


		/// <summary>
		/// _isFixedName is true while the name is forced by a fixed-name descriptor.
		/// _oldUnfixedName keeps the user's name so it can be restored.
		/// </summary>
		private bool _isFixedName;
		private string _oldUnfixedName;

		private bool _isImportMode;
		private bool _showSubItemTypes;
		///////////////////////////////////////////////////////////
		/// <summary>
		/// project is must, but could be dummy
		/// </summary>
		public Jalvador.SharedLibrary.IProject Project{ get; private set;}
		public Jalvador.SharedLibrary.NameDialog NameDialog{ get; private set;}

		public string ItemName { get { return NameDialog.ItemName; } set { NameDialog.ItemName = value; } }

		public Jalvador.SharedLibrary.IItemDescriptorBase ItemDescriptor
		{
			get { return _itemDescriptor; }
			// The extra notifications cover getters that derive from the descriptor. Re-validating
			// matters because name rules depend on the selected type.
			set
			{
				if (value != _itemDescriptor)
				{
					_itemDescriptor = value;

					NotifyPropertyChanged("ItemDescriptor");
					NotifyPropertyChanged("RootItemDescriptor");
					NotifyPropertyChanged("CanSelectStorage");
					NotifyPropertyChanged("ItemStorage");

					UpdateItemDescriptorSelection();
					NameDialog.ValidateName();
				}
			}
		}

		/// <summary>
		/// Follows ParentItemDescriptor to the top. Returns null when nothing is selected or the
		/// top descriptor is not an IProjectItemDescriptor.
		/// </summary>
		public Jalvador.SharedLibrary.IProjectItemDescriptor RootItemDescriptor
		{
			get
			{
				var load = this._itemDescriptor;
				while (load != null && load.ParentItemDescriptor != null)
				{
					load = load.ParentItemDescriptor;
				}
				return load as Jalvador.SharedLibrary.IProjectItemDescriptor;
			}
		}

		/// <summary>
		/// Both capability bits must be set; a root with only HasSubItems yields false even when
		/// _canSelectStorage is true.
		/// </summary>
		public bool CanSelectStorage
		{
			get
			{
				var rd = this.RootItemDescriptor;
				const Jalvador.SharedLibrary.ProjectItemTypeCapabilities SpcMask = Jalvador.SharedLibrary.ProjectItemTypeCapabilities.HasSubItems | Jalvador.SharedLibrary.ProjectItemTypeCapabilities.InTreeOfPrograms;
				return this._canSelectStorage && rd != null && (rd.Capabilities & SpcMask) == SpcMask;
			}
			set
			{
				if (value != this._canSelectStorage)
				{
					this._canSelectStorage = value;
					this.NotifyPropertyChanged("CanSelectStorage");
				}
			}
		}

		/// <summary>
		/// Without an SD card internal storage is always reported. Otherwise the explicit choice
		/// wins, then the root's DefaultStorage, then internal storage.
		/// </summary>
		public Jalvador.CommunicationsLibrary.ProgramStorage_t? ItemStorage
		{
			get
			{
                if (!(Project.Controller.IsSDCardPresent))
                    return Jalvador.CommunicationsLibrary.ProgramStorage_t.internalStorage;
                
				return this._itemStorage ?? (this.RootItemDescriptor != null ? this.RootItemDescriptor.DefaultStorage : Jalvador.CommunicationsLibrary.ProgramStorage_t.internalStorage);
			}
			set
			{
				if (value != this._itemStorage)
				{
					this._itemStorage = value;
					this.NotifyPropertyChanged("ItemStorage");
				}
			}
		}

		/// <summary>
		/// Host-based path
		/// </summary>
		public string ImportedFile
		{
			get { return this._importedFile; }
			set
			{
				if (value != this._importedFile)
				{
					this._importedFile = value;
					this.NotifyPropertyChanged("ImportedFile");
				}
			}
		}

        public bool CanChangeItemDescriptor
        {
            get{ return this._canChangeItemDescriptor;}
            set
            {
                if (value != this._canChangeItemDescriptor)
                {
                    this._canChangeItemDescriptor = value;
                    this.NotifyPropertyChanged("CanChangeItemDescriptor");
                }
            }
        }

        public bool CanOverwriteExisting
        {
            get { return this._canOverwriteExisting; }
            set
            {
                if (value != this._canOverwriteExisting)
                {
                    this._canOverwriteExisting = value;
                    this.NotifyPropertyChanged("CanOverwriteExisting");
                }
            }
        }

        private void __types_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Tree nodes that are not item descriptors are ignored and leave the selection
            // unchanged.
            var d = e.NewValue as Jalvador.SharedLibrary.IItemDescriptorBase;
            if (null == d)
                return;

            this.ItemDescriptor = d;

            var fD = d as Jalvador.SharedLibrary.FixedNameItemDescriptor;
            bool bSetFixedName = (null != fD);
            if (bSetFixedName)
            {
                // The typed name is saved only on the change from unfixed to fixed. Moving between
                // two fixed types therefore keeps the user's name rather than a fixed display
                // name.
                if (!this._isFixedName)
                    this._oldUnfixedName = this.NameDialog.ItemName;

                this.NameDialog.ItemName = fD.FixedDisplayName;
            }
            else if (this._isFixedName) // restore unfixed name
                    this.NameDialog.ItemName = this._oldUnfixedName;

            this.NameDialog.EnableNameEdit(!bSetFixedName);
            this._isFixedName = bSetFixedName;
        }

        public bool IsImportMode
        {
            get { return this._isImportMode;}
            private set { this._isImportMode = value; }
        }

        public bool ShowSubItemTypes
        { 
            get{ return this._showSubItemTypes;}
            private set{this._showSubItemTypes = value;}
            }

        public System.Collections.IEnumerable Descriptors { get; private set; }

        ////////////////////////////
        public ProgramAddControl(Jalvador.SharedLibrary.IProject project, bool isImportMode, bool showSubItemTypes, System.Collections.IEnumerable descriptors)
        {
            this.IsImportMode = isImportMode;
            this.ShowSubItemTypes = showSubItemTypes;
            // A null descriptor collection falls back to the registry's descriptor list.
            this.Descriptors = descriptors != null ? descriptors : Jalvador.MotionPerfect.RegistryProjectItemDescriptors.Descriptors;

            if (null == project.Controller)
                throw new ArgumentNullException("project.Controller");

            this.Project = project;


            // The validator returns error text, or null when the name is valid. Order of checks:
            // empty name, then normalisation through GetItemName. Project item types next go
            // through the controller's CanBeItemName, a duplicate check unless overwriting is
            // allowed, and a reserved-name check. Other types are validated by INameValidator only
            // when they are sub-item descriptors.
            this.NameDialog = new Jalvador.SharedLibrary.NameDialog( this,
                                                                (s, name) =>
                                                                {
                                                                    if (string.IsNullOrEmpty(name))
                                                                        return Jalvador.MotionPerfect.LocalResources.StringTable.ErrEmptyName;

                                                                    if (null != this.ItemDescriptor)
                                                                    {
                                                                        name = this.ItemDescriptor.GetItemName(name);

                                                                        string error = null;

                                                                        var itemDescriptor = this.ItemDescriptor as Jalvador.SharedLibrary.IProjectItemDescriptor;
                                                                        if (null != itemDescriptor)
                                                                        {
                                                                            if (!this.Project.Controller.CanBeItemName(name, !this.CanOverwriteExisting, out error))
                                                                                return error;

                                                                            if (!this.CanOverwriteExisting)
                                                                            {
                                                                                if (null != this.Project.FindItemByName<Jalvador.SharedLibrary.IProjectItem>(name))
                                                                                    return Jalvador.MotionPerfect.LocalResources.StringTable.ErrProgramWithSuchNameExists;
                                                                            }

                                                                            if (Jalvador.MotionPerfect.RegistryProjectItemDescriptors.IsNameReserved(name, itemDescriptor))
                                                                                return Jalvador.MotionPerfect.LocalResources.StringTable.StrNameIsReservedForItemOfOtherType;                                                                        
                                                                        }
                                                                        else
                                                                        {
                                                                            var nameValidatator = this.ItemDescriptor as Jalvador.SharedLibrary.INameValidator;
                                                                            // close dialog for not sub item only
                                                                            if (null != nameValidatator && this.ItemDescriptor is Jalvador.SharedLibrary.ISubItemDescriptor && !nameValidatator.ValidateItemName(project, name, out error))
                                                                                return error;
                                                                        }
                                                                    }

                                                                    return null;
                                                                }
                                                                );

            this.NameDialog.Title = Jalvador.MotionPerfect.LocalResources.StringTable.TitleAddNewItem;
            // Applies the descriptor's naming to the final name. It also drops the handler added
            // below, so controller changes stop reaching this control once the dialog closes.
            this.NameDialog.Closed += (_, __) =>
			{
                if (null != this.ItemDescriptor && !string.IsNullOrEmpty(this.ItemName))
                    this.ItemName = this.ItemDescriptor.GetItemName(this.ItemName);

                this.Project.Controller.PropertyChanged -= this.Controller_PropertyChanged;
            };

            this.Project.Controller.PropertyChanged += this.Controller_PropertyChanged;


            this.ImportedFile = string.Empty;
            InitializeComponent();
            // Tree item containers exist only after loading, so the tree selection is synced here.
            // The BAS descriptor is used when nothing was chosen before.
            this.Loaded += (object o, RoutedEventArgs e) =>
			{
				if (null == this.ItemDescriptor)
                    this.InitItemDescriptor();
                else
					this.UpdateItemDescriptorSelection();

				this.NotifyPropertyChanged("ItemName");
			};
		}

		public ProgramAddControl(Jalvador.SharedLibrary.IProject project, bool isImportMode)
			:this(project, isImportMode, true, Jalvador.MotionPerfect.RegistryProjectItemDescriptors.Descriptors)
		{
		}
		#region INotifyPropertyChanged Members
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		protected void NotifyPropertyChanged(string propertyName)
		{
			// Copying the handler to a local means a concurrent unsubscribe cannot null it between
			// the check and the call.
			var ev = PropertyChanged;
			ev?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
		#endregion


		private void InitItemDescriptor()
		{
			this.ItemDescriptor = Jalvador.MotionPerfect.NativeProjectItemFactory._cidBAS;
		}

		private void UpdateItemDescriptorSelection()
		{
			// ContainerFromItem yields null when no container exists for the descriptor, and then
			// the tree selection is left as is.
			var tvi = this.__types.ItemContainerGenerator.ContainerFromItem(this._itemDescriptor) as System.Windows.Controls.TreeViewItem;
			if (null != tvi)
				tvi.IsSelected = true;
		}

        private void Controller_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch(e.PropertyName)
            {
                case  "IsSDCardPresent":
                    // A root type without sub-items is reset to the BAS descriptor. ItemStorage is
                    // then re-announced in either case, because its getter depends on the card.
                    if (!Jalvador.SharedLibrary.ProjectItemTypeCapabilitiesExensions.IsSet(this.RootItemDescriptor.Capabilities, Jalvador.SharedLibrary.ProjectItemTypeCapabilities.HasSubItems))
                    { // set focus to task
                        this.InitItemDescriptor();
                    }
                    this.NotifyPropertyChanged("ItemStorage");
                    break;

                case "IsSynchronized":
                    // Controller synchronisation closes the dialog with a false result.
                    this.NameDialog.DialogResult = false; // exit by CANCEL
                    break;
            }
        }
	}
}
