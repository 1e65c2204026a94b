/*
 * Edits serial connection settings (a COM port, a port mode and a user description) as properties
 * bound through INotifyPropertyChanged. Defaults come from a new ConnectionSettingsSerial loaded
 * before the XAML is built, and the constructor then fills the cbPort combo with COM1 to COM255.
 * TryGetSettings packs the current text values into a ConnectionSettingsSerial dictionary, and
 * TrySetSettings unpacks such a dictionary back into the page. IsDefined tells whether both the
 * port and the mode are filled in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.ComponentModel;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for PageConnectionSerial.xaml
    /// </summary>
    public partial class PageConnectionSerial : ContentControl, IPageConnectionSettings, INotifyPropertyChanged
    {
        #region Properties

        string _commPort;
        public string CommPort
        {
            get { return _commPort; }
            set
            {
                if (_commPort != value)
                {
                    _commPort = value;
                    NotifyPropertyChanged("CommPort");
                    // IsDefined depends on this value, so bound controls are told to re-read it
                    // whenever CommPort changes; PortMode does the same.
                    NotifyPropertyChanged("IsDefined");
                }
            }
        }

        string _portMode;
        public string PortMode
        {
            get { return _portMode; }
            set
            {
                if (_portMode != value)
                {
                    _portMode = value;
                    NotifyPropertyChanged("PortMode");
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

        public PageConnectionSerial()
        {
            ConnectionSettingsSerial settings = new ConnectionSettingsSerial();
            // Loaded before InitializeComponent, so the XAML bindings start from the default
            // settings.
            this.LoadSettings(settings);

            InitializeComponent();

            // populate the combo with possible values
            for (int i = 1; i <= 255; i++)
            {
                // Each item keeps the bare number as its Tag and shows a label, e.g. i = 7 gives
                // Tag "7" and Content "COM7".
                ComboBoxItem item = new ComboBoxItem();
                item.Tag = i.ToString();
                item.Content = string.Format("COM{0}",i);
                cbPort.Items.Add(item);
            }
        }

        public void LoadSettings(ConnectionSettingsSerial s)
        {
            this.CommPort = s.Port;
            // The page stores the mode as text via ToString, and that text is what TryGetSettings
            // later passes back to CreateFromParams.
            this.PortMode = s.PortMode.ToString();
            this.UserDescription = s.UserDescription;
        }

        #endregion

        /// <summary>
        /// Try to get the settings packed in a ready to serialize or connect format.
        /// </summary>
        /// <param name="settings">dictionary of strings with parameter -> value</param>
        /// <returns>True if the settings where packed correctly.</returns>
        public bool TryGetSettings(out Dictionary<string, string> settings)
        {
            try
            {
                // Only an ApplicationException is turned into false with a null dictionary; other
                // exceptions escape to the caller.
                ConnectionSettingsSerial cs = ConnectionSettingsSerial.CreateFromParams(this.CommPort, this.PortMode, this.UserDescription);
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
                // If CreateFrom throws, LoadSettings is never reached, so the page keeps its
                // current values; every exception type maps to false.
                ConnectionSettingsSerial cs = ConnectionSettingsSerial.CreateFrom(settings);
                LoadSettings(cs);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// True if the current form has all the information ready to be used
        /// </summary>
        public bool IsDefined
        {
            get
            {
                // Checks presence only: any non-empty port and mode count as defined, whether or
                // not CreateFromParams would accept them.
                return !string.IsNullOrEmpty(this.CommPort) &&
                    !string.IsNullOrEmpty(this.PortMode);
            }
        }
    }
}
