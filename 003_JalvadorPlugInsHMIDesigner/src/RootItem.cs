using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.HMIComponents;
using Jalvador.TGDLib;
using Jalvador.PlugIns.HMIDesigner.Properties;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// The HMI root of a project (one per project, attached to it as "HMI_RootItemObject"): the registries of the
    /// design devices, of the pages and images they share (one HMIPage/HMIImage object per file), the editors
    /// open on them, the panels connected to the controller's HMI server, and the FTP transfers to a panel.
    /// </summary>
    public class RootItem : IFileFolderContext
    {
        internal const string _itemType = "HMI";
        const string _attachedObjectName = "HMI_RootItemObject";

        // Names of the files on the panel (its FTP root is the client's folder).
        const string _deviceTGIFile = "JalvadorConfig.tgi";
        const string _deviceClientFile = ClientUpdates.HmiExeSearchPattern;

        public static readonly Uri UriPageIcon = new Uri("/HMIDesigner.MPV3PlugIn;component/Images/RootItemPage.png", UriKind.RelativeOrAbsolute);
        public static readonly Uri UriImageIcon = new Uri("/HMIDesigner.MPV3PlugIn;component/Images/RootItemImage.png", UriKind.RelativeOrAbsolute);

        readonly IProject _project;
        readonly ObservableCollection<DesignItem> _devices = new ObservableCollection<DesignItem>();
        readonly Dictionary<string, HMIPage> _pages = new Dictionary<string, HMIPage>(StringComparer.OrdinalIgnoreCase);
        readonly ObservableCollection<HMIImage> _images = new ObservableCollection<HMIImage>();
        readonly List<IDocumentContainer> _openedDocuments = new List<IDocumentContainer>();
        readonly Dictionary<Platform, PrivateTGT> _privateTGTs = new Dictionary<Platform, PrivateTGT>();
        // Held as object and made on first use: ColorCollection holds WPF colours.
        object _colorsInUse;

        #region Construction
        RootItem(IProject project)
        {
            _project = project;
        }

        /// <summary>
        /// The project's root, created and attached on first use; null without a project.
        /// </summary>
        public static RootItem GetOrCreate(IProject project)
        {
            if (project == null) return null;
            var root = project.GetAttachedObject(_attachedObjectName) as RootItem;
            if (root == null)
            {
                root = new RootItem(project);
                project.SetAttachedObject(_attachedObjectName, root);
            }
            return root;
        }

        /// <summary>
        /// Creates a page in the project's HMI design (the page descriptor's creator).
        /// </summary>
        public static ISubItem CreateSubItem(IProject project, string name, ProgramStorage_t? storage)
        {
            var root = GetOrCreate(project);
            var design = root == null ? null : root.Devices.FirstOrDefault();
            if (design == null) throw new ApplicationException(Localizable.ErrInternal);
            return design.AddPage(name);
        }
        #endregion

        public IProject Project { get { return _project; } }

        public ObservableCollection<DesignItem> Devices { get { return _devices; } }

        public IEnumerable<HMIPage> Pages { get { return _pages.Values; } }

        public ObservableCollection<HMIImage> Images { get { return _images; } }

        public List<IDocumentContainer> OpenedDocuments { get { return _openedDocuments; } }

        public ColorCollection ColorsInUse { get { return (ColorCollection)(_colorsInUse ?? (_colorsInUse = new ColorCollection())); } }

        public void RegisterDevice(DesignItem device)
        {
            if (!_devices.Contains(device)) _devices.Add(device);
        }

        public void UnregisterDevice(DesignItem device)
        {
            _devices.Remove(device);
        }

        #region Files
        /// <summary>
        /// The folder of the HMI files: the project's folder.
        /// </summary>
        public string GetHMIFolderPath()
        {
            return Path.GetDirectoryName(_project.FileName);
        }

        public string GetItemFullPathName(string fileName)
        {
            return Path.Combine(GetHMIFolderPath(), fileName);
        }

        string IFileFolderContext.BuildFileLocation(string file)
        {
            return GetItemFullPathName(file);
        }

        public PrivateTGT GetPrivateTGT(Platform platform)
        {
            PrivateTGT tgt;
            if (!_privateTGTs.TryGetValue(platform, out tgt))
                _privateTGTs[platform] = tgt = new PrivateTGT(platform);
            return tgt;
        }
        #endregion

        #region Pages
        public HMIPage GetOrCreatePageFor(string fileName)
        {
            HMIPage page;
            if (!_pages.TryGetValue(fileName, out page))
                _pages[fileName] = page = new HMIPage { FileName = fileName, Owner = this };
            return page;
        }

        public HMIPage FindPageByName(string name)
        {
            return _pages.Values.FirstOrDefault(p => string.Compare(p.Name, name, true) == 0);
        }

        public IEnumerable<DesignItem> UsersOf(HMIPage page)
        {
            return _devices.Where(d => d.Pages.Any(p => ReferenceEquals(p.Page, page)));
        }

        public DesignItem FirstUserOf(HMIPage page)
        {
            return UsersOf(page).FirstOrDefault();
        }

        /// <summary>
        /// Null when the name can name a new page, else the reason it cannot.
        /// </summary>
        public string CanBePageName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return Localizable.ErrNameCannotBeEmpty;
            if (name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                return Localizable.ErrNameContainsInvalidSymbols;
            if (FindPageByName(name) != null)
                return Localizable.ErrPageWithSuchNameExists;
            return null;
        }

        /// <summary>
        /// Renames the page file and the page in every design that uses it.
        /// </summary>
        public void RenamePage(HMIPage page, string newName)
        {
            string newFile = PageItem.FileFromPageName(newName);
            File.Move(GetItemFullPathName(page.FileName), GetItemFullPathName(newFile));
            _pages.Remove(page.FileName);
            page.FileName = newFile;
            _pages[newFile] = page;
            foreach (var d in UsersOf(page)) d.SetContentModified();
        }

        /// <summary>
        /// Re-reads the images and colours the page file uses, and marks each design's images in use or not.
        /// </summary>
        public void UpdateElementsInUse(string pageFileName)
        {
            foreach (var device in _devices)
            {
                var inUse = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (var p in device.Pages)
                {
                    var query = new PageItem.ReferencedElementsQuery { ImagesInUse = new HashSet<string>() };
                    if (string.Compare(p.FileName, pageFileName, true) == 0) query.ColorsInUse = ColorsInUse;
                    try { p.UpdateElementsInUse(query); } catch (Exception) { }
                    inUse.UnionWith(p.Images);
                }
                foreach (var img in device.Images) img.IsInUse = inUse.Contains(img.Image.FileName);
            }
        }
        #endregion

        #region Images
        public HMIImage GetOrCreateImageFor(string fileName)
        {
            var img = FindImageByName(fileName);
            if (img == null)
            {
                img = new HMIImage(LoadImage, null, fileName, 0, this);
                _images.Add(img);
            }
            return img;
        }

        Bitmap LoadImage(string fileName, out long fileSize)
        {
            string path = GetItemFullPathName(fileName);
            fileSize = new FileInfo(path).Length;
            using (var src = Image.FromFile(path))
                return new Bitmap(src);
        }

        public HMIImage FindImageByName(string fileName)
        {
            return _images.FirstOrDefault(i => string.Compare(i.FileName, fileName, true) == 0);
        }

        /// <summary>
        /// Null when the file name can name an image, else the reason it cannot.
        /// </summary>
        public string CanBeImageName(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
                return Localizable.ErrNameCannotBeEmpty;
            if (fileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                return Localizable.ErrNameContainsInvalidSymbols;
            if (FindImageByName(fileName) != null || File.Exists(GetItemFullPathName(fileName)))
                return Localizable.ErrImageWithSuchNameExists;
            return null;
        }

        /// <summary>
        /// Renames the image file; the designs listing it are marked modified.
        /// </summary>
        public void RenameImage(HMIImage image, string newFileName)
        {
            File.Move(GetItemFullPathName(image.FileName), GetItemFullPathName(newFileName));
            image.FileName = newFileName;
            foreach (var d in _devices.Where(d => d.Images.Any(i => ReferenceEquals(i.Image, image))))
                d.SetContentModified();
        }

        /// <summary>
        /// Copies image files into the HMI folder and registers them; a null file list asks the user for the
        /// files. Returns the images added, or null when the user cancels.
        /// </summary>
        public List<HMIImage> AddImage(string[] files)
        {
            if (files == null)
            {
                var dlg = new Microsoft.Win32.OpenFileDialog { Filter = Localizable.FilterImageFiles, Multiselect = true };
                if (dlg.ShowDialog() != true) return null;
                files = dlg.FileNames;
            }
            var added = new List<HMIImage>();
            foreach (var file in files)
            {
                string name = Path.GetFileName(file);
                string target = GetItemFullPathName(name);
                if (string.Compare(Path.GetFullPath(file), Path.GetFullPath(target), true) != 0)
                    File.Copy(file, target, true);
                var img = GetOrCreateImageFor(name);
                long size;
                img.SetLoadedImage(LoadImage(name, out size), size);
                added.Add(img);
            }
            return added;
        }

        /// <summary>
        /// Records that the page uses the image: each design using the page lists the image.
        /// </summary>
        public void AddImageLink(HMIImage image, HMIPage page)
        {
            if (image == null || page == null) return;
            foreach (var d in UsersOf(page))
            {
                if (d.Images.FindByFileName(image.FileName) == null)
                {
                    d.Images.Add(new ImageItem(d) { Image = image });
                    d.SetContentModified();
                }
            }
        }
        #endregion

        #region Connected panels
        public event Action<RootItem, HMI_SERVER.HmiClientData> AddingConnection;
        public event Action<RootItem, int> RemoveConnection;

        static IController s_controller;
        static Timer s_pollTimer;
        static List<HMI_SERVER.HmiClientData> s_clients = new List<HMI_SERVER.HmiClientData>();
        const int _pollPeriod = 5000;

        /// <summary>
        /// Follows the panels connected to the controller's HMI server while the controller is online.
        /// </summary>
        public static void SubscribeToController(IController c)
        {
            if (c == null) return;
            s_controller = c;
            c.ConnectionStateChanged += OnConnectionStateChanged;
            s_pollTimer = new Timer(_ => PollClients(), null, 0, _pollPeriod);
        }

        public static void UnSubscribeFromController(IController c)
        {
            if (c == null) return;
            c.ConnectionStateChanged -= OnConnectionStateChanged;
            if (s_pollTimer != null) s_pollTimer.Dispose();
            s_pollTimer = null;
            s_controller = null;
        }

        static void OnConnectionStateChanged(object sender, ConnectionStateChangeArgs e)
        {
            PollClients();
        }

        /// <summary>
        /// Reads the HMI server's client list and raises AddingConnection for each new session and
        /// RemoveConnection for each session gone, on the roots of the open project.
        /// </summary>
        static void PollClients()
        {
            var c = s_controller;
            if (c == null || c.CommandQueue == null) return;
            List<HMI_SERVER.HmiClientData> now;
            try
            {
                if (!HMI_SERVER.ExecuteGetHmiClientData(c.CommandQueue, out now, null) || now == null)
                    now = new List<HMI_SERVER.HmiClientData>();
            }
            catch (Exception) { now = new List<HMI_SERVER.HmiClientData>(); }

            var mw = c.MainWindow ?? MPSingletons.MainWindow;
            var root = mw == null ? null : GetOrCreate(mw.Project);
            List<HMI_SERVER.HmiClientData> added, removed;
            lock (s_clients)
            {
                added = now.Where(n => !s_clients.Any(o => o.session == n.session)).ToList();
                removed = s_clients.Where(o => !now.Any(n => n.session == o.session)).ToList();
                s_clients = now;
            }
            if (root == null) return;
            foreach (var r in removed)
            {
                foreach (var d in root.Devices) d.ConnectedDevices.Remove(d.ConnectedDevices.FirstOrDefault(x => x.session == r.session));
                if (root.RemoveConnection != null) root.RemoveConnection(root, r.session);
            }
            foreach (var a in added)
            {
                // A panel counts as connected to each design made for its platform.
                foreach (var d in root.Devices.Where(d => d.Device.Platform == a.platform.ToHmiEnum())) d.ConnectedDevices.Add(a);
                if (root.AddingConnection != null) root.AddingConnection(root, a);
            }
        }
        #endregion

        #region Device setup and FTP
        /// <summary>
        /// Opens the panel setup dialog for the main window's project and controller.
        /// </summary>
        public static void RunHMIDeviceSetup(IMainWindow mw)
        {
            if (mw == null) return;
            IPAddress controllerIP;
            HMIResourceDictionary.GetControllerIP(mw.Controller, out controllerIP);
            var w = new UniplayDeviceSetupWindow(GetOrCreate(mw.Project), controllerIP) { Owner = mw as Window };
            w.ShowDialog();
        }

        static void FtpDownload(string remoteFile, string localFile, IPAddress ip)
        {
            var req = (FtpWebRequest)WebRequest.Create(new Uri(string.Format("ftp://{0}/{1}", ip, remoteFile)));
            req.Method = WebRequestMethods.Ftp.DownloadFile;
            req.UseBinary = true;
            using (var resp = req.GetResponse())
            using (var src = resp.GetResponseStream())
            using (var dst = File.Create(localFile))
                src.CopyTo(dst);
        }

        static void FtpUpload(string localFile, string remoteFile, IPAddress ip)
        {
            var req = (FtpWebRequest)WebRequest.Create(new Uri(string.Format("ftp://{0}/{1}", ip, remoteFile)));
            req.Method = WebRequestMethods.Ftp.UploadFile;
            req.UseBinary = true;
            using (var src = File.OpenRead(localFile))
            using (var dst = req.GetRequestStream())
                src.CopyTo(dst);
            req.GetResponse().Close();
        }

        public static void ReadTGIFromDeviceViaFTP(string localFile, IPAddress ip)
        {
            FtpDownload(_deviceTGIFile, localFile, ip);
        }

        public static void WriteTGIToDeviceViaFTP(string localFile, IPAddress ip)
        {
            FtpUpload(localFile, _deviceTGIFile, ip);
        }

        public static void ReadVersionFromDeviceViaFTP(string localFile, IPAddress ip)
        {
            FtpDownload(UniplayVersionFile.DefaultFileName, localFile, ip);
        }

        public static void WriteUniplayToDeviceViaFTP(string executable, IPAddress ip)
        {
            FtpUpload(executable, _deviceClientFile, ip);
        }
        #endregion
    }
}
