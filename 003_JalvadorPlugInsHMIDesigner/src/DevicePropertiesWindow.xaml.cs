/*
 * A dialog that edits a design's target platform and screen resolution. The constructor copies the
 * device's current platform and size, fills in the name and resolution text, and selects the
 * matching template in the configurations combo. Each edit of the resolution text is parsed back
 * into ScreenSize, and OK is enabled only for a positive width and height. Choosing a template
 * copies its platform and page size into the fields. OK only sets DialogResult; the values reach
 * the design only when SetParamsTo is called, which also marks the design modified.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Jalvador.TGDLib;

namespace Jalvador.PlugIns.HMIDesigner
{
    #region DevicePropertiesWindow

    public partial class DevicePropertiesWindow : Window, System.ComponentModel.INotifyPropertyChanged
    {
        #region DevicePropertiesWindow() .ctor

        public DevicePropertiesWindow(DesignItem device)
        {
            // The backing fields are set before InitializeComponent and DataContext, so bindings
            // see the device's values when they load. The named controls used below exist only
            // after InitializeComponent.
            IsDataEditable = true;
            _platform = device.Device.Platform;
            _screenSize = device.Device.ScreenSize;
            DataContext = this;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ShowInTaskbar = false;
            InitializeComponent();
            __deviceName.Text = device.DisplayName;
            __screenResolution.Text = Serializers.SerializeSize(ScreenSize);
            // OK starts disabled if the stored size, once serialized, does not parse back to a
            // positive width and height.
            __ok.IsEnabled = DataFromControls();
            SelectMatchedTemplate();
        }

        #endregion

        private Platform _platform;
        private System.Drawing.Size _screenSize;

        #region INotifyPropertyChanged Impl

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Command Handlers

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            // Validates again, so a text that does not parse leaves the dialog open instead of
            // closing it.
            if (!DataFromControls())
                return;
            DialogResult = true;
        }

        #endregion

        #region Public

        public Platform Platform
        {
            get { return _platform; }
            set
            {
                // The equality check skips the change notification when the value is unchanged.
                if (value == _platform) 
                    return;
                _platform = value;
                NotifyPropertyChanged("Platform");
            }
        }

        public System.Drawing.Size ScreenSize
        {
            get { return _screenSize; }
            set
            {
                if (value == _screenSize)
                    return;
                _screenSize = value;
                NotifyPropertyChanged("ScreenSize");
            }
        }

        #endregion

        #region Private

        /// <summary>
        /// Finds the first repository template whose platform and page size match the current
        /// values. With no match, SelectedItem becomes null and the combo clears. OK is enabled
        /// whenever the selection actually changes.
        /// </summary>
        private void SelectMatchedTemplate()
        {
            TGV t = TGVRepository.Items.FirstOrDefault(t1 => t1.Platform == Platform && t1.PageSize.Equals(ScreenSize));
            if (__comboConfigs != null && t != __comboConfigs.SelectedItem)
            {
                __comboConfigs.SelectedItem = t;
                __ok.IsEnabled = true;
            }
        }

        // validate controls and store data in the, returns: true - OK; false - validation failed 
        private bool DataFromControls()
        {
            // Empty or whitespace text, text that will not parse, or a zero or negative width or
            // height returns false and leaves ScreenSize unchanged. On success, ScreenSize raises
            // PropertyChanged only if the size differs.
            string screenResolution = __screenResolution.Text.Trim();
            if (string.IsNullOrEmpty(screenResolution))
                return false;
            var size = new System.Drawing.Size();
            if (!Serializers.TryParseSize(screenResolution, ref size) || size.Width <= 0 || size.Height <= 0)
                return false;
            ScreenSize = size;
            return true;
        }

        /// <summary>
        /// Writes the platform and size into device.Device and marks the design modified, without
        /// validating again.
        /// </summary>
        public void SetParamsTo(DesignItem device)
        {
            device.Device.Platform = Platform;
            device.Device.ScreenSize = ScreenSize;
            device.SetContentModified();
        }

        #endregion

        public bool IsDataEditable { get; set; }

        #region control event handlers

        private void screenResolution_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Each text change re-validates and re-matches the template, so OK and the combo track
            // the typed value.
            __ok.IsEnabled = DataFromControls();
            SelectMatchedTemplate();
        }

        private void KnownDeviceTypes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var cb = sender as ComboBox;
            if (cb != null)
            {
                // A cleared selection passes null, which LoadTGV ignores.
                LoadTGV(cb.SelectedItem as TGV);
            }
        }

        private void Platform_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var cb = sender as ComboBox;
            if (cb != null)
                SelectMatchedTemplate();
        }

        #endregion

        /// <summary>
        /// A static table pairing each platform id with a display name; Platforms holds a single
        /// Windows CE entry.
        /// </summary>
        private class PlatformInfo
        {
            public static PlatformInfo[] Platforms = new[]
                                                         {
                                                             new PlatformInfo(Platform.WindowsCE, "Windows CE"),
                                                         };

            public Platform PlatformID { get; private set; }
            public string FriendlyName { get; private set; }

            public PlatformInfo(Platform id, string friendlyName)
            {
                PlatformID = id;
                FriendlyName = friendlyName;
            }
        }

        void LoadTGV(TGV tgv)
        {
            if (tgv != null)
            {
                Platform = tgv.Platform;
                ScreenSize = tgv.PageSize;
                // Rewrites the resolution text in the serializer's format, so the text box matches
                // the template's size.
                __screenResolution.Text = Serializers.SerializeSize(ScreenSize);
                __ok.IsEnabled = true;
            }
        }
    }

    #endregion
}
