using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.ComponentModel;
using System.Net;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for PageConnectionEThernet.xaml
    /// </summary>
    public partial class PageConnectionEthernet : ContentControl, IPageConnectionSettings, INotifyPropertyChanged
    {
        #region Properties

        string _ip;
        /// <summary>
        /// A string representation of the target IP address of the controller
        /// </summary>
        public string IP
        {
            get { return _ip; }
            set
            {
                if (_ip != value)
                {
                    _ip = value;
                    NotifyPropertyChanged("IP");
                    // IsDefined depends on IP, so bound views must re-read it whenever IP changes.
                    NotifyPropertyChanged("IsDefined");
                }
            }
        }

        /// <summary>
        /// A short cannot hold port numbers above 32767.
        /// </summary>
        short _port;
        /// <summary>
        /// The Local port to be binded for transmission.
        /// </summary>
        public short Port
        {
            get { return _port; }
            set
            {
                if (_port != value)
                {
                    _port = value;
                    NotifyPropertyChanged("Port");
                }
            }
        }

        short _remotePort;
        /// <summary>
        /// The destination port of the controller.
        /// </summary>
        public short RemotePort
        {
            get { return _remotePort; }
            set
            {
                if (_remotePort != value)
                {
                    _remotePort = value;
                    NotifyPropertyChanged("RemotePort");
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

        public PageConnectionEthernet()
        {
            ConnectionSettingsEthernet settings = new ConnectionSettingsEthernet();
            // The defaults are loaded before InitializeComponent, so the controls bind to them
            // from the start.
            this.LoadSettings(settings);

            InitializeComponent();
        }

        public void LoadSettings(ConnectionSettingsEthernet s)
        {
            this.IP = s.IP;
            this.Port = s.Port;
            this.RemotePort = s.RemotePort;
            this.UserDescription = s.UserDescription;
        }

        #endregion

        /// <summary>
        /// Try to load the settings into the packet for later usage if formed correctly
        /// </summary>
        /// <param name="settings">Dictionary string object with the settings contained </param>
        /// <returns>True if the settings where correctly translated into the class</returns>
        public bool TryGetSettings(out Dictionary<string, string> settings)
        {
            try
            {
                // The ports are turned back into strings so they go through the same validation as
                // text input. On failure, settings is null and the result is false.
                ConnectionSettingsEthernet cs = ConnectionSettingsEthernet.CreateFromParams(this.IP, this.Port.ToString(), this.RemotePort.ToString(), this.UserDescription);
                settings = cs.ToDictionary();
            }
            catch (ApplicationException)
            {
                settings = null;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Try to load the settings into the page for later editing.
        /// </summary>
        /// <param name="settings">Dictionary with the items contained</param>
        /// <returns>True if all the required information could be read and the input page has
        /// been updated</returns>
        public bool TrySetSettings(Dictionary<string, string> settings)
        {
            try
            {
                // Any exception counts as failure. Since LoadSettings comes after CreateFrom, a
                // bad dictionary changes nothing on the page.
                var ce = ConnectionSettingsEthernet.CreateFrom(settings);
                LoadSettings(ce);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool IsDefined
        {
            get
            {
                // IsDefined needs a literal address that IPAddress.TryParse accepts, including
                // IPv6. Host names fail. Short forms such as "10" pass and read as 0.0.0.10.
                if (string.IsNullOrEmpty(this.IP)) return false;
                IPAddress addr = null;
                return IPAddress.TryParse(this.IP, out addr);
            }
        }
    }
}
