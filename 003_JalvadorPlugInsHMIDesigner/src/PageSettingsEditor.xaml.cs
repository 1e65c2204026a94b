using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Jalvador.PlugIns.HMIDesigner.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
	/// Denote all needed settings in case of primary tab - Design and which tool windows will be activated
	/// </summary>
    public partial class PageSettingsEditor : PageSettingsBase, INotifyPropertyChanged
    {
        // primary fields for some settings
        private uint _gridSize;
        private bool _hoverControlEffect;
        private bool _isEnabledPropertiesTool;
        private bool _isEnabledToolboxTool;
        private bool _isEnabledBindingWindowTool;
        private bool _isEnableDeviceEventUIMessages;
        private System.Drawing.Color _selectionThemeColor;
        /// <summary>
        /// Raw stored value. 4 selects the extended version check and 3 the normal one. Any other
        /// stored number is kept as is until the checkbox is toggled.
        /// </summary>
        private int _hmiClientVersionFieldCheck = Settings.Default.VersionFieldCheck;

        /// <summary>
		/// Prepare the current option page instance with initial settings page title on treeview 
		/// which fetched  from localized resources,
		/// call initializeComponents() and reloadValues which fill some fields with correct values
		/// and also finally declare dataContext - this property used by bindings of GUI to manage the property of class
		/// </summary>
        public PageSettingsEditor()
            : base()
        {
            // InitializeComponent runs before ReloadValues so the controls exist when the loaded
            // values are assigned.
            TreePath = Localizable.TreePathHMISettings;
            InitializeComponent();
            ReloadValues();
            // DataContext is set last, so the bindings read the values that were just loaded.
            this.DataContext = this;
        }

        #region NotifyPropertyChanging changed stuff

        /// <summary>
		/// Declare a public property of grid size which call the notifyPropertyChanged()
		/// </summary>
        public uint SettingGridSize
        {
            get { return _gridSize; }
            set
            {
                // Setters raise PropertyChanged only when the value really changes, so reloading
                // identical values triggers no UI refresh.
                if (_gridSize != value)
                {
                    _gridSize = value;
                    NotifyPropertyChanged("SettingGridSize");
                }
            }
        }

        /// <summary>
		/// Declare a public property of sub-components hovering effect
		/// which call the notifyPropertyChanged()
        /// </summary>
        public bool SettingHoverControlEffect
        {
            get { return _hoverControlEffect; }
            set
            {
                if (_hoverControlEffect != value)
                {
                    _hoverControlEffect = value;
                    NotifyPropertyChanged("SettingHoverControlEffect");
                }
            }
        }

        /// <summary>
		/// Declare a public property of property grid window opening setting
		/// which call the notifyPropertyChanged()
        /// </summary>
        public bool SettingIsEnabledPropertiesTool
        {
            get { return _isEnabledPropertiesTool; }
            set
            {
                if (_isEnabledPropertiesTool != value)
                {
                    _isEnabledPropertiesTool = value;
                    NotifyPropertyChanged("SettingIsEnabledPropertiesTool");
                }
            }
        }

        /// <summary>
		/// Declare a public property of Toolbox window opening setting
		/// which call the notifyPropertyChanged()
        /// </summary>
        public bool SettingIsEnabledToolboxTool
        {
            get { return _isEnabledToolboxTool; }
            set
            {
                if (_isEnabledToolboxTool != value)
                {
                    _isEnabledToolboxTool = value;
                    NotifyPropertyChanged("SettingIsEnabledToolboxTool");
                }
            }
        }

        /// <summary>
		/// Declare a public property of Binding window opening setting
		/// which call the notifyPropertyChanged()
        /// </summary>
        public bool SettingIsEnabledBindingWindowTool
        {
            get { return _isEnabledBindingWindowTool; }
            set
            {
                if (_isEnabledBindingWindowTool != value)
                {
                    _isEnabledBindingWindowTool = value;
                    NotifyPropertyChanged("SettingIsEnabledBindingWindowTool");
                }
            }
        }

        /// <summary>
		/// Declare a public property of Device Event messages window opening setting
		/// which call the notifyPropertyChanged()
        /// </summary>
        public bool SettingEnableDeviceEventUIMessages
        {
            get { return _isEnableDeviceEventUIMessages; }
            set
            {
                if (_isEnableDeviceEventUIMessages != value)
                {
                    _isEnableDeviceEventUIMessages = value;
                    NotifyPropertyChanged("SettingEnableDeviceEventUIMessages");
                }
            }
        }

        /// <summary>
		/// Declare a public property of Selection Theme settings (white, orange, black)
		/// which call the notifyPropertyChanged()
        /// </summary>
        public System.Drawing.Color SelectionThemeColor
        {
            get { return _selectionThemeColor; }
            set
            {
                // System.Drawing.Color.Equals also compares the color name and its known-color
                // state. A named color and an unnamed one with the same ARGB count as different
                // and raise a notification.
                if (!_selectionThemeColor.Equals(value))
                {
                    _selectionThemeColor = value;
                    NotifyPropertyChanged("SelectionThemeColor");
                }
            }
        }

        /// <summary>
        /// HMI Client Version CheckExtended usage setting
        /// </summary>
        public bool SettingIsExendedHMIVersionCheck
        {
            get
            {
                // Only 4 reads as extended. A stored 5, for example, reads false, and setting
                // false then leaves 5 in place because the getter already reports false.
                return _hmiClientVersionFieldCheck == 4;
            }
            set
            {
                if (SettingIsExendedHMIVersionCheck != value)
                {
                    // Toggling always writes one of the two valid values, 4 or 3.
                    _hmiClientVersionFieldCheck = value ? 4 : 3;
                    NotifyPropertyChanged("SettingIsExendedHMIVersionCheck");
                }
            }
        }

        /// <summary>
        /// Write-only setter used by loading. It stores the value without the 3/4 mapping and
        /// always notifies, so the checkbox refreshes even when the value is unchanged.
        /// </summary>
        private int HmiClientVersionFieldCheck { set { _hmiClientVersionFieldCheck = value; NotifyPropertyChanged("SettingIsExendedHMIVersionCheck"); } }
        #endregion

        /// <summary>
		/// Implementation of INotifyPropertyChanged interface for enable
		/// synchronized GUI render operations.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        // Notify named property on change
        private void NotifyPropertyChanged(String name)
        {
            // There are no subscribers until a binding attaches, so notifications raised before
            // DataContext is set go nowhere.
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
		/// Basic override for saving the new values in case
		/// where user set these & appropriate interaction happens.
        /// </summary>
        public override void SaveValues()
        {
            Settings.Default.EditorGridSize = SettingGridSize;
            Settings.Default.EditorHoverEffect = SettingHoverControlEffect;
            Settings.Default.IsEnabledPropertiesTool = SettingIsEnabledPropertiesTool;
            Settings.Default.IsEnabledToolboxTool = SettingIsEnabledToolboxTool;
            Settings.Default.IsEnabledBindingWindowTool = SettingIsEnabledBindingWindowTool;
            Settings.Default.EnableDeviceEventUIMessages = SettingEnableDeviceEventUIMessages;
            Settings.Default.SelectionThemeColor = SelectionThemeColor;
            // The raw field is written back, so a stored value other than 3 or 4 survives a save
            // unless the checkbox was toggled.
            Settings.Default.VersionFieldCheck = _hmiClientVersionFieldCheck;

            // Nothing reaches the user settings file before this call. The assignments above
            // change only the in-memory Settings.Default.
            Settings.Default.Save();
        }

        /// <summary>
		/// Basic override in case when user ever want
		/// to reload current settings.
        /// </summary>
        public override void ReloadValues()
        {
            // Reload drops unsaved in-memory changes to Settings.Default. The fields are then
            // refilled from the stored values.
            Settings.Default.Reload();
            LoadFromSettings();
        }

        /// <summary>
		/// Basic override in case when user decide to reset all settings.
        /// </summary>
        public override void ResetValues()
        {
            // Reset returns the stored user values to their defaults before the fields are
            // refilled.
            Settings.Default.Reset();
            LoadFromSettings();
        }

        // Load primary settings
        private void LoadFromSettings()
        {
            // Values go through the public setters so bound controls get change notifications.
            SettingGridSize = Settings.Default.EditorGridSize;
            SettingHoverControlEffect = Settings.Default.EditorHoverEffect;
            SettingIsEnabledPropertiesTool = Settings.Default.IsEnabledPropertiesTool;
            SettingIsEnabledToolboxTool = Settings.Default.IsEnabledToolboxTool;
            SettingIsEnabledBindingWindowTool = Settings.Default.IsEnabledBindingWindowTool;
            SettingEnableDeviceEventUIMessages = Settings.Default.EnableDeviceEventUIMessages;
            SelectionThemeColor = Settings.Default.SelectionThemeColor;
            // Goes through the private setter, not SettingIsExendedHMIVersionCheck, so the stored
            // number is kept unmapped.
            HmiClientVersionFieldCheck = Settings.Default.VersionFieldCheck;
        }
    }
}
