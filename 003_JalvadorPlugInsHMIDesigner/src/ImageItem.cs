/*
 * Links an HMIImage to the DesignItem that uses it and saves that link as an "Image" element with
 * a "File" attribute. Loading works from either an XmlElement or an XmlReader, and both paths pass
 * the file name to the owner's GetOrCreateImageFor. An empty or missing file name throws an
 * ApplicationException with a localized message. Image and IsInUse raise PropertyChanged when
 * their values change.
 */
using System;
using Jalvador.HMIComponents;
using Jalvador.TGDLib;
using System.ComponentModel;
using Jalvador.PlugIns.HMIDesigner.Properties;
using System.Drawing;
using System.Xml;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// helper class for a loaded image in a device
    /// </summary>
    public class ImageItem : IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Attribute name for the file name, used by saving and by both loading paths.
        /// </summary>
        private const string _keyFileName = "File";
        /// <summary>
        /// Name of the saved element and also the property name reported when Image changes.
        /// </summary>
        public const string _keyImage = "Image";

        HMIImage _image;
        DesignItem _parent;

        public HMIImage Image
        {
            get { return _image; }
            set
            {
                if (_image != value)
                {
                    _image = value;
                    NotifyPropertyChanged(_keyImage);
                }
            }
        }

        public string FileNameAndPath
        {
            // The parent's Owner resolves the full path from the image's FileName, so Image must
            // be set first.
            get { return _parent.Owner.GetItemFullPathName(Image.FileName); }
        }

        public DesignItem Device
        {
            get { return _parent; }
        }

        /// <summary>
        /// New items start as in use.
        /// </summary>
        private bool _isInUse = true;
        public bool IsInUse
        {
            get { return _isInUse; }
            set
            {
                if (_isInUse != value)
                {
                    _isInUse = value;
                    NotifyPropertyChanged("IsInUse");
                }
            }
        }

        public ImageItem(DesignItem parent)
        {
            // A parent is required, because saving, loading and path lookup all go through it.
            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }
            _parent = parent;
        }

        public void Dispose()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Writes &lt;Image File="..."/&gt;; Image must be set before saving.
        /// </summary>
        public void SaveAsXml(XmlWriter sw)
        {
            sw.WriteStartElement(_keyImage);
            sw.WriteAttributeString(_keyFileName, _image.FileName);
            sw.WriteEndElement();
        }

        public void LoadFromXml(XmlElement element)
        {
            string fileName = element.GetAttribute(_keyFileName);
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ApplicationException(Localizable.MsgFileNameCannotBeNullOrEmpty);
            }
            // Sets the field directly, so no PropertyChanged is raised for Image during loading.
            _image = Device.Owner.GetOrCreateImageFor(fileName);
        }

        /// <summary>
        /// Creates an item for the parent and loads it from a DOM element in one step.
        /// </summary>
        public static ImageItem FromXML(DesignItem parent, XmlElement element)
        {
            ImageItem item = new ImageItem(parent);
            item.LoadFromXml(element);
            return item;
        }

        public void LoadFromXml(XmlReader reader)
        {
            // The callback gets each node name and handles only "File"; any other name is reported
            // as Unknown.
            reader.ReadXmlNode(
                (n, v) =>
                {
                    switch (n)
                    {
                        case _keyFileName:
                            {
                                // The file name is read from reader.Value, not from the callback's
                                // value argument.
                                string fileName = reader.Value;
                                if (string.IsNullOrEmpty(fileName))
                                {
                                    throw new ApplicationException(Localizable.MsgFileNameCannotBeNullOrEmpty);
                                }
                                _image = Device.Owner.GetOrCreateImageFor(fileName);
                            }
                            break;
                        default:
                            return Jalvador.TGDLib.XmlNodeReadResult.Unknown;
                    }
                    return TGDLib.XmlNodeReadResult.Parsed;
                },
                null
                );
        }

        /// <summary>
        /// Creates an item for the parent and loads it from a reader in one step.
        /// </summary>
        public static ImageItem FromXML(DesignItem parent, XmlReader reader)
        {
            ImageItem item = new ImageItem(parent);
            item.LoadFromXml(reader);
            return item;
        }
    }

}
