/*
 * A find/replace hit on an image's file name within a design, able both to show the image and to
 * rename it. It stores the image file name and design name rather than the ImageItem. Select looks
 * the design and image up again by name and opens the image's modify dialog. Replace uses the
 * RootItem attached to the project under "HMI_RootItemObject" to find and rename the image. Both
 * methods report their outcome through IsValid, which raises PropertyChanged when it changes.
 */
using System;
using System.Linq;
using Jalvador.HMIComponents;
using Jalvador.SharedLibrary;
using System.ComponentModel;
using Jalvador.SharedLibrary.Interfaces;
using System.Text.RegularExpressions;
using System.Windows;
using System.Collections.Specialized;

namespace Jalvador.PlugIns.HMIDesigner
{
    class FindReplaceResult_ImageName : IFindReplaceResult, IReplaceMatched, INotifyPropertyChanged
    {
        Regex _search;
        string _imageName;
        string _designName;
        TextSegment _contentInDocument;
        IProject _project;

        private bool _isValid = true;

        public FindReplaceResult_ImageName(ImageItem img, TextSegment contentInDocument, Regex search)
        {
            _imageName = img.Image.FileName;
            _designName = img.Device.ItemName;
            _contentInDocument = contentInDocument;
            _project = img.Device.Project;
            _search = search;
        }

        public System.Uri Icon
        {
            get { return RootItem.UriImageIcon; }
        }

        public string DocumentName 
        {
            get { return _imageName; }
        }
        
        public string Location 
        {
            // Image hits carry no location text; it is always empty.
            get { return String.Empty; }
        }

        public TextSegment ContentAtLocation
        {
            get { return _contentInDocument; }
        }

        public bool Select()
        {
            bool success = false;
            var dsm = _project.FindItemByName<DesignItem>(_designName);
            if (dsm != null)
            {
                var img = dsm.Images.FirstOrDefault(i => i.Image.FileName == _imageName);
                if (img != null)
                {
                    HMIResourceDictionary.OpenImageModifyDlg(img);
                    success = true;
                }
            }
            // After Select, IsValid is false if the design or image can no longer be found, and
            // true once the dialog was opened.
            IsValid = success;
            return success;
        }

        public void AttemptTarget(IDocumentControl dc)
        {
        }

        public bool IsValid
        {
            get
            {
                return _isValid;
            }

            protected set
            {
                if (_isValid != value)
                {
                    _isValid = value;
                    NotifyPropertyChanged("IsValid");
                }
            }
        }

        public bool Replace(ListDictionary loadedObjects, string replacement)
        {
            bool success = false;
            var win = _project.GetAttachedObject("HMI_RootItemObject") as RootItem;
            if (win != null)
            {
                var img = win.FindImageByName(_imageName);
                if (img != null)
                {
                    // Regex.Replace substitutes every match in the file name. For example, the
                    // pattern "old" with the replacement "new" turns "old_pump_old.png" into
                    // "new_pump_new.png".
                    string newname = _search.Replace(img.FileName, replacement);
                    // A name the replacement leaves unchanged counts as success without any
                    // rename.
                    if (0 == String.CompareOrdinal(newname, img.FileName))
                        success = true;
                    else if (null == win.CanBeImageName(newname))
                    {
                        // This is reached only when CanBeImageName returns null, which the code
                        // takes as the new name being acceptable. An exception from RenameImage is
                        // swallowed and leaves success false.
                        try
                        {
                            win.RenameImage(img, newname);
                            success = true;
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            // IsValid is the inverse of success: a replaced hit is marked invalid, while a failed
            // or skipped one stays valid.
            IsValid = !success;
            return success;
            
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion // INotifyPropertyChanged Members
    }
}
