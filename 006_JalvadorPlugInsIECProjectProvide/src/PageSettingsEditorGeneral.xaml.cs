/*
 * Backs a settings page that edits three editor options: tab size, automatic variable declaration
 * and prompting for an instance. The constructor sets the page's tree path, builds the XAML, loads
 * the stored values and then binds the page to itself. The three properties hold edits only on the
 * page. SaveValues copies them into EditorSettings, saves both settings stores and then applies
 * the editor settings. ReloadValues and ResetValues refill the properties from the store, which
 * raises change events so the bound controls refresh.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Jalvador.PlugIns.IECProjectProvider.Properties;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IECProjectProvider {
	/// <summary>
	/// Interaction logic for PageSettingsEditorGeneral.xaml
	/// </summary>
	public partial class PageSettingsEditorGeneral : PageSettingsBase, INotifyPropertyChanged {
		/// <summary>
		/// Page-local copies of the settings; the settings store is not touched until SaveValues
		/// copies these back.
		/// </summary>
		private uint _tabSize;
		private bool _autoDeclareVar;
		private bool _promptAfterInsert;

		public PageSettingsEditorGeneral() {
			TreePath = Localizable.TreePathIECSettingsGeneral;
			InitializeComponent();
            // Values are loaded before DataContext is assigned, so the first binding pass already
            // reads the stored settings.
            ReloadValues();
			DataContext = this;
        }

		/// <summary>
		/// The real setting for the editor tab size.
		/// </summary>
		public uint SettingTabSize {
			get { return _tabSize; }
			set {
				// Events are raised only on a real change, so assigning the current value again
				// leaves bound controls alone.
				if (_tabSize != value) {
					_tabSize = value;
					NotifyPropertyChanged("SettingTabSize");
				}
			}
		}

		public bool AutoDeclareVar {
			get { return _autoDeclareVar; }
			set {
				if (_autoDeclareVar != value) {
					_autoDeclareVar = value;
					NotifyPropertyChanged("AutoDeclareVar");
				}
			}
		}

		/// <summary>
		/// Backed by _promptAfterInsert; the event name must match the property name for bindings
		/// to refresh.
		/// </summary>
		public bool PromptForInstance {
			get { return _promptAfterInsert; }
			set {
				if (_promptAfterInsert != value) {
					_promptAfterInsert = value;
					NotifyPropertyChanged("PromptForInstance");
				}
			}
		}
        #region data binding support for noitf

        public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raises nothing when no binding has subscribed, as during construction before DataContext
		/// is set.
		/// </summary>
		private void NotifyPropertyChanged(string name) {
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(name));
		}

        #endregion
        #region page settings interface methods
		/// <summary>
		/// Save values and update the editor
		/// </summary>
		public override void SaveValues() {
			// Copy the page values into EditorSettings before saving, or the saved file keeps the
			// old values.
			EditorSettings.Default.TabSize = SettingTabSize;
			EditorSettings.Default.AutoDeclareInstance = AutoDeclareVar;
			EditorSettings.Default.PromptForInstance = PromptForInstance;
			EditorSettings.Default.Save();

			Settings.Default.Save();

			// Runs last, after both stores are saved, so it comes after the new values are
			// written.
			IECEditorSettings.ApplyEditorSettings();
		}

		/// <summary>
		/// Reload values from settings for this page
		/// </summary>
		public override void ReloadValues() {
			// Reload drops any unsaved changes in the store; each assignment below raises
			// PropertyChanged only where the value differs from the page's current one.
			EditorSettings.Default.Reload();
			SettingTabSize = EditorSettings.Default.TabSize;
			AutoDeclareVar = EditorSettings.Default.AutoDeclareInstance;
			PromptForInstance = EditorSettings.Default.PromptForInstance;

			Settings.Default.Reload();
		}
        /// <summary>
        /// Resets all values
        /// </summary>
		public override void ResetValues() {
			// Restores the store's defaults and then shows them on the page through the same
			// property setters.
			EditorSettings.Default.Reset();
			SettingTabSize = EditorSettings.Default.TabSize;
			AutoDeclareVar = EditorSettings.Default.AutoDeclareInstance;
			PromptForInstance = EditorSettings.Default.PromptForInstance;

			Settings.Default.Reset();
		}

        public List<IECColorDescriptor> ColorDescriptors { get; private set; }

        #endregion
    }
}
