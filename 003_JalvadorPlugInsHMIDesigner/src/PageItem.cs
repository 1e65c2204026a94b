/*
 * Keeps one HMI page inside a design item (a device), with the page's content held in its own
 * file. Only the file name and an optional template go into the project XML; the content file is
 * found through the parent owner's full path. Page starts out null and must be set through the
 * Page setter or LoadFromXml before FileName, FileNameAndPath, searching or element queries run.
 * FindAll and UpdateElementsInUse load that file into a TGDData and walk each component's
 * properties and events. MakeStartup keeps the startup flag on one page of the device.
 * PageItemDescriptor checks new page names against the project's root item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;

using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.EDPROG;
using Jalvador.HMIComponents;
using Jalvador.HMIComponents.Editor;

using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;

using Jalvador.TGDLib;

using System.Text.RegularExpressions;
using System.Xml;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// Descriptor for page sub-items that also checks names; the check is handed to the RootItem
    /// attached to the project.
    /// </summary>
    internal class PageItemDescriptor : SubItemDescriptor, INameValidator
    {
        public PageItemDescriptor(Uri iconUri, string friendlyName, bool itemNameIsFileName,
                                  ItemDescriptorBase parentItemDescriptor,
                                  Func<IProject, string, ProgramStorage_t?, ISubItem> creator,
                                  List<string> fileExtensions,
                                  Func<IProject, string, string, ProgramStorage_t?, ISubItem> importer)
            : base(iconUri, friendlyName, itemNameIsFileName, parentItemDescriptor, creator, importer, fileExtensions)
        {
        }

        public virtual bool ValidateItemName(IProject project, string name, out string failure)
        {
            // The as-cast gives null both when nothing is attached under this key and when the
            // object is not a RootItem; either way the name is rejected with the internal-error
            // message.
            var root = project.GetAttachedObject("HMI_RootItemObject") as RootItem;

            if (root != null)
                failure = root.CanBePageName(name);
            else
                failure = Properties.Localizable.ErrInternal;

            // A name is accepted exactly when the failure text is null, so CanBePageName signals
            // success by returning null.
            return failure == null;
        }
    }






    public class PageItem : SharedLibrary.NotifyPropertyChangedBase, ISubItem
    {
        #region Find & Replace
        /// <summary>
        /// Each property is tested twice, once for its value and once for its binding, so one
        /// property can give two results; events are tested for their action. Results that come
        /// back null are skipped.
        /// </summary>
        public List<IFindReplaceResult> FindAll(Regex search)
        {
            var results = new List<IFindReplaceResult>();

            // If loading or searching throws, the exception is swallowed and the results gathered
            // up to that point are returned, possibly an empty list.
            try
            {
                var props = new TGDData();

                // Reads the page file from disk on every call, at the path built from the owner
                // and the page's file name.
                props.Load(FileNameAndPath);

                foreach (var component in props.Components)
                {
                    foreach (var propDesc in component.Properties)
                    {
                        var idrr = FindReplaceResult_PropertyValue.FindIn(this, component, propDesc, search);

                        if (idrr != null)
                            results.Add(idrr);

                        idrr = FindReplaceResult_PropertyBinding.FindIn(this, component, propDesc, search);

                        if (idrr != null)
                            results.Add(idrr);
                    }

                    foreach (var eventDesc in component.Events)
                    {
                        var idrr = FindReplaceResult_EventAction.FindIn(this, component, eventDesc, search);

                        if (idrr != null)
                            results.Add(idrr);
                    }
                }
            }
            catch (Exception)
            {
            }

            return results;
        }
        #endregion Find & Replace

        #region Constants
        /// <summary>
        /// Given without a dot; Path.ChangeExtension adds one, so "Main" and "Main.old" both become
        /// "Main.TGD".
        /// </summary>
        public const string PageFileExtension = "TGD";

        private const string _keyFileName = "File";
        private const string _keyTemplate = "Template";

        /// <summary>
        /// Used both as the XML element name written by SaveAsXml and as the property name raised
        /// when Page changes.
        /// </summary>
        public const string _keyPage = "Page";
        #endregion Constants

        #region Public Properties
        public HMIPage Page
        {
            get
            {
                return _page;
            }
            set
            {
                // Compared by reference, so assigning the same instance again raises no change
                // notification.
                if (ReferenceEquals(_page, value) == false)
                {
                    _page = value;
                    NotifyPropertyChanged(_keyPage);
                }
            }
        }

        public DesignItem Device
        {
            get
            {
                return _parent;
            }
        }

        public bool IsStartup
        {
            get 
            { 
                return _isStartup;
            }
            // The setter is protected, yet MakeStartup can still clear the flag on other PageItem
            // instances because it runs inside this class.
            protected set
            {
                if (value != _isStartup)
                {
                    _isStartup = value;
                    NotifyPropertyChanged("IsStartup");
                }
            }
        }
        #endregion Public Properties

        #region Private Data
        private HMIPage _page;
        private DesignItem _parent;
        private bool _isStartup;
        /// <summary>
        /// A list of images in use.
        /// </summary>
        private List<string> _images = new List<string>();
        #endregion Private Data

        #region Constructor(s)
        /// <summary>
        /// Only the parent is stored here; _page stays null until it is assigned or loaded.
        /// </summary>
        public PageItem(DesignItem parent)
        {
            if (parent == null)
                throw new ArgumentNullException("parent");

            _parent = parent;
        }
        #endregion Constructor(s)

        #region ISubItem Members
        /// <summary>
        /// Through ISubItem this returns the page descriptor, while the explicit
        /// IItemBase.Descriptor below returns the root item descriptor, so the result depends on
        /// which interface the caller uses.
        /// </summary>
        public ISubItemDescriptor Descriptor
        {
            get 
            {
                return HMIDesignerPlugInAccessor.HMIRootFactory._pageSubItemDescriptor;
            }
        }

        public IProjectItem Parent
        {
            get 
            { 
                return _parent; 
            }
        }

        public string DisplayName
        {
            get 
            {
                // Null while no page is assigned; ItemName returns the same value.
                return (Page != null ? Page.Name : null);
            }
        }

        public string ItemName
        {
            get 
            {
                return DisplayName;
            }
        }
        #endregion ISubItem Members

        public string FileName
        {
            get
            {
                return Page.FileName;
            }
        }

        public string FileNameAndPath
        {
            get
            {
                // Dereferences Page, so it needs a page to be set; the owner turns the bare file
                // name into a full path.
                return _parent.Owner.GetItemFullPathName(Page.FileName);
            }
        }

        #region IItemBase
        IItemDescriptorBase IItemBase.Descriptor
        {
            get
            {
                return HMIDesignerPlugInAccessor.HMIRootFactory._rootItemDescriptor;
            }
        }
        #endregion IItemBase

        /// <summary>
        /// Opens the page editor for a newly added page; it returns without doing anything when
        /// there is no parent or no main window.
        /// </summary>
        public void OnAddedByUser()
        {
            if (_parent == null)
                return;

            if (_parent.Owner.Project.MainWindow == null) // Skip in unit tests.
                return;

            PageEditor.RequestOpenEditor(_parent.Owner.Project.MainWindow, this);
        }

        public void OnDelete()
        {
        }

        public void RemoveItem(ISubItem item, bool deleteLocalFiles)
        {
        }

        public IEnumerable<IItemBase> ChildItems
        {
            get
            {
                return null;
            }
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Writes one element such as &lt;Page File="Main.TGD" Template="X"/&gt;; the Template
        /// attribute is left out when the template is null or empty.
        /// </summary>
        public void SaveAsXml(XmlWriter sw)
        {
            sw.WriteStartElement(_keyPage);
            sw.WriteAttributeString(_keyFileName, _page.FileName);

            if (String.IsNullOrEmpty(_page.TGTTemplate) == false)
                sw.WriteAttributeString(_keyTemplate, _page.TGTTemplate);

            sw.WriteEndElement();
        }
        public void LoadFromXml(XmlElement element)
        {
            string filename = element.GetAttribute(_keyFileName);

            // An empty or missing File attribute aborts loading with an exception, so _page is
            // never left null after this method returns normally.
            if (String.IsNullOrEmpty(filename))
                throw new ApplicationException(Properties.Localizable.MsgFileNameCannotBeNullOrEmpty);
            else
            {
                _page = Device.Owner.GetOrCreatePageFor(filename);
            }

            // XmlElement.GetAttribute returns an empty string for a missing attribute, so an
            // element saved without a template sets TGTTemplate to "" rather than null.
            _page.TGTTemplate = element.GetAttribute(_keyTemplate);
        }
        /// <summary>
        /// Reader form reads the file name and the template, as SaveAsXml writes them; a missing
        /// Template leaves the template untouched, and any other attribute is reported as invalid.
        /// </summary>
        public void LoadFromXml(XmlReader reader)
        {
            reader.ReadXmlNode((string n, string v) =>
            {
                switch (n)
                {
                    case _keyFileName:
                        string filename = reader.Value;    // NOTE: not using the variable 'v'.

                        if (String.IsNullOrEmpty(filename))
                            throw new ApplicationException(Properties.Localizable.MsgFileNameCannotBeNullOrEmpty);
                        else
                        {
                            _page = Device.Owner.GetOrCreatePageFor(filename);
                        }
                        break;

                    case _keyTemplate:
                        _page.TGTTemplate = v;
                        break;

                    default:
                        // Unknown is returned for attribute names other than File and Template,
                        // and ReadXmlNode then reports them.
                        return XmlNodeReadResult.Unknown;
                }

                return XmlNodeReadResult.Parsed;
            },
            null);
        }

        /// <summary>
        /// Creates the item and fills it from the element; any exception from LoadFromXml passes on
        /// to the caller.
        /// </summary>
        public static PageItem FromXML(DesignItem parent, XmlElement element)
        {
            var item = new PageItem(parent);

            item.LoadFromXml(element);

            return item;
        }
        public static PageItem FromXML(DesignItem parent, XmlReader reader)
        {
            var item = new PageItem(parent);

            item.LoadFromXml(reader);

            return item;
        }

        /// <summary>
        /// Builds the content file name from a page name; an extension already on the name is
        /// replaced.
        /// </summary>
        public static string FileFromPageName(string pageName)
        {
            return Path.ChangeExtension(pageName, PageFileExtension);
        }

        /// <summary>
        /// Writes a new, empty content file at this page's full path for the given device, filled
        /// with the supplied property defaults.
        /// </summary>
        public void CreateEmptyContent(DesignItem forDevice, IEnumerable<Property> propertyDefaultValues)
        {
            HMIPage.CreateEmptyTGD(FileNameAndPath, forDevice.Device, propertyDefaultValues);
        }

        /// <summary>
        /// Does nothing if this page is already the startup page. Otherwise it sets the flag here,
        /// clears it on every other page in Device.Pages and marks the device content as modified.
        /// </summary>
        internal void MakeStartup()
        {
            if (IsStartup == false)
            {
                IsStartup = true;

                if (Parent is DesignItem)
                {
                    foreach (var page in Device.Pages)
                    {
                        if (ReferenceEquals(page, this) == false)
                            page.IsStartup = false;
                    }

                    Device.SetContentModified();
                }
            }
        }

        public class ReferencedElementsQuery
        {
            /// <summary>
            /// If not null, receives the ReferencedName of all images used in the content.
            /// </summary>
            public HashSet<string> ImagesInUse;

            /// <summary>
            /// If not null, receives all colors used in the content.
            /// </summary>
            public ColorCollection ColorsInUse;
        };

        /// <summary>
        /// Walks every property of every component and skips empty values. Image values are added
        /// to the set as written. Color values are parsed and converted from a System.Drawing color
        /// to a WPF media color with the same A, R, G and B. A value that does not parse is
        /// skipped, and a null collection turns off that kind of gathering.
        /// </summary>
        public static void QueryElementsInUse(TGDData tgd, ReferencedElementsQuery query)
        {
            foreach (TGDData.ComponentDescriptor component in tgd.Components)
            {
                foreach (var property in component.Properties)
                {
                    if (string.IsNullOrEmpty(property.Value) == false)
                    {
                        if (property.IsImageType)
                        {
                            if (query.ImagesInUse != null)
                                query.ImagesInUse.Add(property.Value);
                        }
                        else if (property.IsColorType)
                        {
                            System.Drawing.Color drawingColor;

                            // The null check comes first, so color parsing is skipped completely
                            // when colors are not requested.
                            if ((query.ColorsInUse != null) && Serializers.TryParseColor(property.Value, out drawingColor))
                            {
                                System.Windows.Media.Color mediaColor = 
                                    System.Windows.Media.Color.FromArgb(drawingColor.A, drawingColor.R, drawingColor.G, drawingColor.B);

                                query.ColorsInUse.Add(mediaColor);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads this page's file and fills the caller's query from it.
        /// </summary>
        public void UpdateElementsInUse(ReferencedElementsQuery query)
        {
            var tgd = new TGDData();

            tgd.Load(FileNameAndPath);
            QueryElementsInUse(tgd, query);

            if (query.ImagesInUse != null)
            {
                // _images is replaced with a snapshot of the whole set, including anything the
                // caller put into it beforehand; when ImagesInUse is null the previous list is
                // kept.
                _images = query.ImagesInUse.ToList();
            }
        }

        public IEnumerable<string> Images
        {
            get
            {
                return _images;
            }
        }
    }
}
