/*
 * Edits USB connection settings, a device ID and a user description, and exposes them as bindable
 * properties. The page starts from a default ConnectionSettingsUSB loaded before the XAML is
 * built. TrySetSettings refills it from a string dictionary, and TryGetSettings hands its values
 * back in that same dictionary form. IsDefined requires only a device ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for PageConnectionUSB.xaml
    /// </summary>
    public partial class PageConnectionUSB : ContentControl, IPageConnectionSettings, INotifyPropertyChanged
    {
        #region Properties

        string _deviceID;
        public string DeviceID
        {
            get { return _deviceID; }
            set
            {
                if (_deviceID != value)
                {
                    _deviceID = value;
                    NotifyPropertyChanged("DeviceID");
                    // IsDefined is derived from DeviceID, so its change is announced too;
                    // UserDescription does not affect it.
                    NotifyPropertyChanged("IsDefined");
                }
            }
        }

        string _userDescription;
        public string UserDescription
        {
            get { return _userDescription; }
            set
            {
                if (_userDescription != value)
                {
                    _userDescription = value;
                    NotifyPropertyChanged("UserDescription");
                }
            }
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Constructors and Init

        public PageConnectionUSB()
        {
            ConnectionSettingsUSB settings = new ConnectionSettingsUSB();
            // Runs before InitializeComponent, so bindings made while loading the XAML see these
            // defaults.
            this.LoadSettings(settings);

            InitializeComponent();
        }

        public void LoadSettings(ConnectionSettingsUSB s)
        {
            this.DeviceID = s.DeviceID;
            this.UserDescription = s.UserDescription;
        }

        #endregion


        /// <summary>
        /// Get the settings contained in the page into a dictionary, for further serialization or usage.
        /// </summary>
        /// <param name="settings">The dictionary in string/string containing parameter->value pairs.</param>
        /// <returns>True when the page had all the required info in the page.</returns>
        public bool TryGetSettings(out Dictionary<string, string> settings)
        {
            try
            {
                // An ApplicationException from building the settings gives false and a null
                // dictionary; other exception types are not caught here.
                ConnectionSettingsUSB cs = ConnectionSettingsUSB.CreateFromParams(this.DeviceID, this.UserDescription);
                settings = cs.ToDictionary();
            }
            catch (ApplicationException)
            {
                settings = null;
                return false;
            }

            return true;
        }

        public bool TrySetSettings(Dictionary<string, string> settings)
        {
            try
            {
                // If CreateFrom throws, the empty catch falls through to return false, and the
                // page values stay as they were.
                ConnectionSettingsUSB c = ConnectionSettingsUSB.CreateFrom(settings);
                LoadSettings(c);
                return true;
            }
            catch (Exception)
            { }
            return false;
        }

        public bool IsDefined
        { 
            get
            {
                // Any non-empty device ID counts; its format is left to CreateFromParams when the
                // settings are read out.
                return !string.IsNullOrEmpty(this.DeviceID);
            }
        }
    }
}
