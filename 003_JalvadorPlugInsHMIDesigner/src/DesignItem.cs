using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.HMIComponents;
using Jalvador.TGDLib;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// The HMI design item of a project: one panel device (its HMIDesign settings), its pages and its images.
    /// The project file holds &lt;Device/&gt;, &lt;Page/&gt; and &lt;Image/&gt; elements; the item's own file
    /// (name.HMI) is the manifest the panel reads: device attributes, page files and image files.
    /// </summary>
    public class DesignItem : ProjectItemBase, IFindReplaceProvider
    {
        public const string FixedFileSuffix = ".HMI";

        const string _keyDevice = "Device";
        const string _keyPlatform = "Platform";
        const string _keyScreenSize = "ScreenResolution";
        const string _keyMinClientVersion = "MinClientVersion";
        const string _keyStartupPage = "StartupPage";

        readonly HMIDesign _device;
        readonly ObservableCollection<PageItem> _pages = new ObservableCollection<PageItem>();
        readonly ImageItemCollection _images;
        bool _fileNeedsUpload;
        bool _loading;

        public DesignItem(IProject project, string name, ProgramStorage_t? storage)
            : base(project, name, HMIDesignerPlugInAccessor.HMIRootFactory._rootItemDescriptor, storage)
        {
            _device = new HMIDesign(this);
            _images = new ImageItemCollection(this);
            // A new design takes the default device template, if the plug-in ships one.
            var tgv = TGVRepository.GetDefaultTGV();
            if (tgv != null) tgv.SetDesignParameters(_device);
        }

        public HMIDesign Device { get { return _device; } }

        public ObservableCollection<PageItem> Pages { get { return _pages; } }

        public ImageItemCollection Images { get { return _images; } }

        /// <summary>
        /// Panels on the controller's HMI server made for this design's platform.
        /// </summary>
        public ObservableCollection<HMI_SERVER.HmiClientData> ConnectedDevices { get; } = new ObservableCollection<HMI_SERVER.HmiClientData>();

        public bool RefersTo(HMIPage page)
        {
            return _pages.Any(p => ReferenceEquals(p.Page, page));
        }

        /// <summary>
        /// The HMI root of the project this design belongs to.
        /// </summary>
        public RootItem Owner { get { return RootItem.GetOrCreate(Project); } }

        /// <summary>
        /// Marks the project dirty and the design file as changed, so it is written and uploaded again.
        /// </summary>
        public void SetContentModified()
        {
            if (_loading) return;
            FileNeedsUpload = true;
            if (Project != null) Project.SetDirty();
        }

        public override bool FileNeedsUpload
        {
            get { return _fileNeedsUpload; }
            set
            {
                if (_fileNeedsUpload != value)
                {
                    _fileNeedsUpload = value;
                    NotifyPropertyChanged("FileNeedsUpload");
                }
            }
        }

        #region Project file
        public override void SaveAsXml(XmlWriter sw)
        {
            sw.WriteStartElement(_keyDevice);
            sw.WriteAttributeString(_keyPlatform, _device.Platform.ToString());
            sw.WriteAttributeString(_keyScreenSize, Serializers.SerializeSize(_device.ScreenSize));
            sw.WriteAttributeString(_keyMinClientVersion, _device.MinClientVersion.ToString());
            var startup = _pages.FirstOrDefault(p => p.IsStartup);
            if (startup != null) sw.WriteAttributeString(_keyStartupPage, startup.FileName);
            sw.WriteEndElement();
            foreach (var page in _pages) page.SaveAsXml(sw);
            foreach (var image in _images) image.SaveAsXml(sw);
        }

        public override void LoadFromXml(XmlElement element)
        {
            _pages.Clear();
            _images.Clear();
            string startup = null;
            // The project file's item holds Device, Page and Image; the manifest (TGM) nests them in Device.
            foreach (XmlElement child in element.GetElementsByTagName("*"))
            {
                switch (child.Name)
                {
                    case _keyDevice:
                        _device.Platform = (Platform)Enum.Parse(typeof(Platform), child.GetAttribute(_keyPlatform));
                        var size = _device.ScreenSize;
                        if (Serializers.TryParseSize(child.GetAttribute(_keyScreenSize), ref size)) _device.ScreenSize = size;
                        Version v;
                        if (Version.TryParse(child.GetAttribute(_keyMinClientVersion), out v)) _device.MinClientVersion = v;
                        startup = child.GetAttribute(_keyStartupPage);
                        break;
                    case PageItem._keyPage:
                        _pages.Add(PageItem.FromXML(this, child));
                        break;
                    case ImageItem._keyImage:
                        _images.Add(ImageItem.FromXML(this, child));
                        break;
                }
            }
            // The project file names the start page by its file, the manifest by its page name.
            var sp = _pages.FirstOrDefault(p => string.Compare(p.FileName, PageItem.FileFromPageName(startup), true) == 0);
            // Marking the start page read from the file is no change to the design.
            _loading = true;
            if (sp != null) sp.MakeStartup();
            _loading = false;
            Owner.RegisterDevice(this);
        }
        #endregion

        #region Content (the manifest file)
        /// <summary>
        /// Writes the manifest into the folder path: &lt;TGM&gt;&lt;Device Platform ScreenResolution StartupPage&gt;&lt;Pages/&gt;&lt;Images/&gt;;
        /// into another folder than the design's own (Save As, backups, zip export) its pages and images are copied too.
        /// </summary>
        public override void SaveContentTo(string path)
        {
            var settings = new XmlWriterSettings { Indent = true };
            using (var xw = XmlWriter.Create(Path.Combine(path, FileName), settings))
            {
                xw.WriteStartElement("TGM");
                xw.WriteAttributeString("VerMajor", "1");
                xw.WriteAttributeString("VerMinor", "0");
                xw.WriteStartElement(_keyDevice);
                xw.WriteAttributeString(_keyPlatform, _device.Platform.ToString());
                xw.WriteAttributeString(_keyScreenSize, Serializers.SerializeSize(_device.ScreenSize));
                var startup = _pages.FirstOrDefault(p => p.IsStartup) ?? _pages.FirstOrDefault();
                xw.WriteAttributeString(_keyStartupPage, startup == null ? string.Empty : startup.Page.Name);
                xw.WriteStartElement("Pages");
                foreach (var page in _pages) page.SaveAsXml(xw);
                xw.WriteEndElement();
                // The catalogue's defaults, which the pages leave out and the panel reads from here.
                xw.WriteStartElement(TGT.s_KeyTGT);
                var tgt = TGTRepository.GetItem(_device.Platform);
                if (tgt != null) TGT.SaveComponentsInXml(tgt.Components.Where(c => c.IsUsed), xw, (c, w) => c.SaveInTGM(w));
                xw.WriteEndElement();
                xw.WriteStartElement("Images");
                foreach (var image in _images) image.SaveAsXml(xw);
                xw.WriteEndElement();
                xw.WriteEndElement();
                xw.WriteEndElement();
            }
            foreach (var entry in UploadEntries().Skip(1))
                if (string.Compare(Path.GetFullPath(entry.fileName), Path.GetFullPath(Path.Combine(path, entry.programName)), true) != 0)
                    File.Copy(entry.fileName, Path.Combine(path, entry.programName), true);
        }

        public override bool CreateContent()
        {
            SaveContentTo(Owner.GetHMIFolderPath());
            return true;
        }

        /// <summary>
        /// A design the controller holds (the project check's Copy to project): reads the fetched manifest and
        /// fetches the pages and images it lists into the project folder; a failed fetch is an error to the check's caller.
        /// </summary>
        public override void LoadContent()
        {
            if (RemoteStateInternal == null) return;
            var manifest = new XmlDocument();
            manifest.Load(FileNameAndPath);
            LoadFromXml(manifest.DocumentElement);
            if (!RemoteStateInternal.Controller.TransferFromController(UploadEntries().Skip(1)))
                throw new ApplicationException(Properties.Localizable.StrTransferError);
        }

        public override void EraseContent()
        {
            if (File.Exists(FileNameAndPath)) File.Delete(FileNameAndPath);
        }

        public override byte[] GetCRC()
        {
            return File.Exists(FileNameAndPath) ? GetFileCRC(FileNameAndPath) : null;
        }

        /// <summary>
        /// CRC of the design's manifest file in the project folder, without creating the item.
        /// </summary>
        public static byte[] GetItemCRC(string itemName, XmlElement serializedItem, string projectFolder)
        {
            string file = Path.Combine(projectFolder, Path.ChangeExtension(itemName, FixedFileSuffix));
            return File.Exists(file) ? GetFileCRC(file) : new byte[2];
        }

        public override void CloseOpenedContentEditors(UserCancelEventArgs args)
        {
            var root = Owner;
            foreach (var doc in root.OpenedDocuments.ToList())
            {
                var editor = doc.Content as PageEditor;
                if (editor != null && _pages.Any(p => ReferenceEquals(p.Page, editor.Page)))
                    doc.Close();
            }
        }

        /// <summary>
        /// Writes the manifest; a design still to be uploaded goes up with its pages and images while the
        /// controller is synchronized (e.g. as sync mode ends).
        /// </summary>
        public override void PrepareForProjectCheck(UserCancelEventArgs args)
        {
            if (FileNeedsUpload) SaveAndUpload(Project.Controller);
            else SaveContentTo(Owner.GetHMIFolderPath());
        }

        /// <summary>
        /// After the check's Copy to controller, which sends the manifest, the pages and images follow it.
        /// </summary>
        public override void SynchronizeMetadata(IController c, ProjectItemSyncAction action)
        {
            if (action == ProjectItemSyncAction.CopyToController)
                FileNeedsUpload = !c.TransferToController(UploadEntries().Skip(1));
        }
        #endregion

        #region Sub items
        public override void OnAddedByUser()
        {
            CreateContent();
        }

        public override void OnDelete()
        {
            Owner.UnregisterDevice(this);
        }

        public override void RemoveItem(ISubItem item, bool deleteLocalFiles)
        {
            var page = item as PageItem;
            if (page != null && _pages.Remove(page))
            {
                if (deleteLocalFiles && Owner.UsersOf(page.Page).Any() == false && File.Exists(page.FileNameAndPath))
                    File.Delete(page.FileNameAndPath);
                SetContentModified();
            }
        }

        public override System.Collections.Generic.IEnumerable<IItemBase> ChildItems { get { return _pages; } }

        /// <summary>
        /// Adds a new page to this design; its TGD file is created with the device's defaults.
        /// </summary>
        internal PageItem AddPage(string pageName)
        {
            var item = new PageItem(this) { Page = Owner.GetOrCreatePageFor(PageItem.FileFromPageName(pageName)) };
            if (!File.Exists(item.FileNameAndPath))
                item.CreateEmptyContent(this, null);
            _pages.Add(item);
            if (_pages.Count == 1) item.MakeStartup();
            SetContentModified();
            return item;
        }
        #endregion

        #region Find & Replace
        /// <summary>
        /// Matches in the page names, the image names and the pages' property values, bindings and event actions.
        /// </summary>
        public List<IFindReplaceResult> FindAll(IFindReplaceTextParams search)
        {
            var regex = new Regex(search.ToRegexSearchString(), search.ToRegexOptions(false));
            var results = new List<IFindReplaceResult>();
            foreach (var page in _pages)
            {
                if (page.Page == null) continue;
                foreach (Match m in regex.Matches(page.Page.Name))
                    results.Add(new FindReplaceResult_PageName(page, new TextSegment(page.Page.Name, m.Index, m.Length), regex));
                results.AddRange(page.FindAll(regex));
            }
            foreach (var image in _images)
            {
                if (image.Image == null) continue;
                foreach (Match m in regex.Matches(image.Image.FileName))
                    results.Add(new FindReplaceResult_ImageName(image, new TextSegment(image.Image.FileName, m.Index, m.Length), regex));
            }
            return results;
        }

        public bool CanReplace { get { return true; } }

        /// <summary>
        /// Replaces every match; pages not open in an editor are loaded once and written back afterwards.
        /// </summary>
        public List<IFindReplaceResult> ReplaceAll(IFindReplaceTextParams search)
        {
            var results = FindAll(search);
            var loaded = new ListDictionary();
            foreach (var r in results.OfType<IReplaceMatched>())
                r.Replace(loaded, search.ReplaceString);
            foreach (DictionaryEntry entry in loaded)
            {
                var tgd = entry.Value as TGDData;
                if (tgd != null)
                    tgd.Save(Owner.GetItemFullPathName((string)entry.Key), Owner.GetPrivateTGT(_device.Platform));
            }
            return results;
        }
        #endregion

        /// <summary>
        /// Writes the manifest and, when the controller is synchronized, sends it with the pages and
        /// images it lists and tells a connected panel that its HMI file changed; otherwise the design
        /// stays marked for upload.
        /// </summary>
        public void SaveAndUpload(IController controller)
        {
            SaveContentTo(Owner.GetHMIFolderPath());
            FileNeedsUpload = true;
            if (controller != null && controller.IsSynchronized)
            {
                FileNeedsUpload = !controller.TransferToController(UploadEntries());
                HMI_SERVER.ExecuteSetHmiEditorEvent(controller.CommandQueue, HMI_SERVER.HMI_EDITOR_EVENT_t.HMI_FILE_CHANGED, null);
            }
        }

        /// <summary>
        /// The files the panel fetches: the manifest under the item's name, then each page and image
        /// under the name the manifest gives it, as binary files: the design is the controller's only
        /// hmiDesign entry of it.
        /// </summary>
        public List<ProgramProtocol.ProgramEntry> UploadEntries()
        {
            var entries = new List<ProgramProtocol.ProgramEntry> { new ProgramProtocol.ProgramEntry(FileNameAndPath, ItemName, Type, Storage) };
            entries.AddRange(_pages.Select(p => new ProgramProtocol.ProgramEntry(p.FileNameAndPath, p.FileName, ProgramType_t.binary, Storage)));
            entries.AddRange(_images.Select(i => new ProgramProtocol.ProgramEntry(i.FileNameAndPath, i.Image.FileName, ProgramType_t.binary, Storage)));
            return entries;
        }
    }
}
