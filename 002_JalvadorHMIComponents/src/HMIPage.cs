/*
 * Holds a page's owner, file name and template with change notification, and writes a new empty
 * form file for a device. Setting FileName also recomputes the read-only Name and raises
 * notifications for both. CreateEmptyTGD builds a form sized to the device's screen and set to its
 * platform, applies the BackColor and BindingRefreshPeriod defaults, then saves it.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using System.IO;
using Jalvador.TGDLib;

namespace Jalvador.HMIComponents
{
    public class HMIPage : INotifyPropertyChanged
    {
        #region Fields
        private object _owner;
        private string _fileName;
        private string _name;
        private string _template;
        #endregion

        #region Properties

        public object Owner
        {
            get { return _owner; }
            set
            {
                // Owner is typed as object, so this is a reference comparison; the event fires
                // only when a different instance is assigned.
                if (_owner != value)
                {
                    _owner = value;
                    NotifyPropertyChanged("Owner");
                }
            }
        }

        public string FileName
        {
            get { return _fileName; }
            set
            {
                if (_fileName != value)
                {
                    _fileName = value;

                    // Example: "pages\Main.tgd" gives a Name of "Main"; a null or empty file name
                    // clears Name to null.
                    _name = !string.IsNullOrEmpty(_fileName) 
                        ? Path.GetFileNameWithoutExtension(_fileName) : null;
                    
                    // Name is only ever set here, so its notification is raised alongside
                    // FileName's.
                    NotifyPropertyChanged("FileName");
                    NotifyPropertyChanged("Name");
                }
            }

        }

        public string Name
        {
            get
            {
                return _name;
            }
        }

        public string TGTTemplate
        {
            get { return _template; }
            set
            {
                if (_template != value)
                {
                    _template = value;
                    NotifyPropertyChanged("TGTTemplate");
                }
            }
        }

        #endregion

        #region IPropertyChangedMethods
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            // With no subscribers, nothing is raised.
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region Static methods
        public static void CreateEmptyTGD(string fileName, HMIDesign forDevice, IEnumerable<Property> propertyDefaultValues)
        {
            var tgdForm = new Jalvador.TGDLib.TGDData();
            tgdForm.Form.Size = forDevice.ScreenSize;

            tgdForm.Form.Platform = forDevice.Platform;
            
            // A null list leaves the form's own defaults in place.
            if(propertyDefaultValues != null)
            {
                foreach (var prop in propertyDefaultValues)
                {
                    // Empty default values are skipped, and properties with other names fall
                    // through unused.
                    if (!string.IsNullOrEmpty(prop.DefaultValue))
                    {
                        if (prop.Name == "BackColor")
                        {
                            // The target type comes from the field's current value, so the string
                            // is parsed as a Color.
                            tgdForm.Form.BackColor = (System.Drawing.Color)
                                    Serializers.ParseValue(prop.DefaultValue, tgdForm.Form.BackColor.GetType(), null);

                            continue;
                        }

                        if (prop.Name == "BindingRefreshPeriod")
                        {
                            tgdForm.Form.BindingRefreshPeriod = (int)
                                    Serializers.ParseValue(prop.DefaultValue, tgdForm.Form.BindingRefreshPeriod.GetType(), null);

                            continue;
                        }

                    }
                }
            }
            tgdForm.Save(fileName, null);
        }
        #endregion
    }
}
