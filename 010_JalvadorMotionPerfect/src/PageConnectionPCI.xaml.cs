/*
 * Edits the settings of a PCI board connection, a board number and a user description, exposed as
 * properties that raise PropertyChanged for XAML binding. The constructor loads a default
 * ConnectionSettingsPCI before the XAML is built, and TrySetSettings reloads the page from a
 * string dictionary. TryGetSettings goes the other way: it builds a ConnectionSettingsPCI from the
 * current values and returns that object's dictionary form.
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
    /// Interaction logic for PageConnectionPCI.xaml
    /// </summary>
    public partial class PageConnectionPCI : ContentControl, IPageConnectionSettings, INotifyPropertyChanged
    {
        #region Properties

        int _boardNumber;
        public int BoardNumber
        {
            get { return _boardNumber; }
            set
            {
                // Equal values raise no event, so reloading the same settings leaves bound
                // controls untouched.
                if (_boardNumber != value)
                {
                    _boardNumber = value;
                    NotifyPropertyChanged("BoardNumber");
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

        public PageConnectionPCI()
        {
            ConnectionSettingsPCI settings = new ConnectionSettingsPCI();
            // Values are set before InitializeComponent, so bindings created while the XAML loads
            // read these defaults.
            this.LoadSettings(settings);

            InitializeComponent();
        }

        public void LoadSettings(ConnectionSettingsPCI s)
        {
            this.BoardNumber = s.BoardNumber;
            this.UserDescription = s.UserDescription;
        }

        #endregion

        public bool TryGetSettings(out Dictionary<string, string> settings)
        {
            try
            {
                // The board number is passed as text, e.g. 2 becomes "2". An ApplicationException
                // yields false with a null dictionary, while any other exception reaches the
                // caller.
                ConnectionSettingsPCI cs = ConnectionSettingsPCI.CreateFromParams(this.BoardNumber.ToString(), this.UserDescription);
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
                // CreateFrom runs before LoadSettings, so if it throws, the page keeps its current
                // values and every exception type maps to false.
                ConnectionSettingsPCI ce = ConnectionSettingsPCI.CreateFrom(settings);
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
                // BoardNumber always holds some int, so the page never reports itself incomplete,
                // and its setter does not announce IsDefined.
                return true;  // always valid
            }
        }
    }
}
