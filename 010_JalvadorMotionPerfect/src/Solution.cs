/*
 * Manages a set of project items, each a SolutionItem that CreateItem loads into its own AppDomain
 * and wraps in a SolutionItemWrapper. Changes to the item collection mark the solution dirty and
 * raise property and collection notifications for the UI. Code running in any domain reaches the
 * single Solution through Instance, and work is run inside an item's domain by passing delegates
 * to ExecuteInMyContext. Saving nests each item's XML under a "Solution" root element. Loading
 * builds one new item per ProjectInfo element and then clears the dirty flag. Settings changes are
 * pushed to every domain except the one they came from.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Windows.Forms;
using System.Windows.Threading;
using System.Xml.Linq;

using Jalvador.SharedLibrary;

using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using FileDialog = Jalvador.SharedLibrary.FileDialog<System.Windows.Forms.SaveFileDialog>;
using MessageBox = System.Windows.MessageBox;
using Window = System.Windows.Window;
using TextBox = System.Windows.Controls.TextBox;
using System.Xml;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Holds the items and file state of the solution; CreateItem passes a reference to this object
    /// into each item's domain through SolutionItem.Init.
    /// </summary>
    public class Solution : MarshalByRefObjectWithInfiniteLeasing, INotifyPropertyChanged
    {
        private const string _keySolution = "Solution";
        /// <summary>
        /// Builds a dialog filter of the form "description|*.mpv3sol|" followed by the all-files
        /// resource text.
        /// </summary>
        public static readonly string s_MPV3SolutionFileDlgWildcards = string.Format("{0}|*{1}|{2}",
                                    LocalResources.StringTable.MsgMPV3SolutionFiles,
                                    ".mpv3sol",
                                    LocalResources.StringTable.FilterAllFiles);
        /// <summary>
        /// Exposed only as IEnumerable, so outside code cannot add items and bypass CreateItem.
        /// </summary>
        public IEnumerable<SolutionItemWrapper> Items { get { return _items; } }
        private ObservableCollectionEx<SolutionItemWrapper> _items;
        private string _fileName;
        public string FileName
        {
            get { return _fileName; }
            // IsSolution is computed from _fileName, so each change raises notifications for both
            // properties.
            private set
            {
                _fileName = value;
                NotifyPropertyChanged("FileName");
                NotifyPropertyChanged("IsSolution");
            }
        }
        /// <summary>
        /// Set by Init and used by CloseSplashScreen, so CloseSplashScreen depends on Init having
        /// run first.
        /// </summary>
        private AppDomain _mainDomain = null;
        /// <summary>
        /// Statics are per AppDomain, so this is non-null only in the domain where the Solution was
        /// constructed.
        /// </summary>
        private static Solution _solution = null;

        public Solution()
        {
            // Registers itself at once; the Instance setter throws if a different Solution was
            // already registered in this domain.
            Instance = this;
            _items = new ObservableCollectionEx<SolutionItemWrapper>();
            _items.CollectionChanged += ItemsCollectionChangedEventHandler;
        }
        public void Init(AppDomain mainDomain)
        {
            // Sets the Windows principal policy for this domain before the WPF application starts;
            // Run then blocks until that application exits.
            AppDomain.CurrentDomain.SetPrincipalPolicy(PrincipalPolicy.WindowsPrincipal);

            _mainDomain = mainDomain;
            var app = new AppSolution();
            app.InitializeComponent();
            app.Run();
        }

        public void CloseSplashScreen()
        {
            _mainDomain.DoCallBack(AppMain.CloseSplashScreen);
        }
        /// <summary>
        /// Item domains never construct a Solution, so this is false there even though Instance
        /// still resolves.
        /// </summary>
        public static bool IsSolutionDomain { get { return _solution != null; } }
        public static Solution Instance
        {
            get
            {
                if(_solution != null)
                {
                    return _solution;
                }
                // In an item domain the static is null, so the lookup goes through the current
                // SolutionItem's Solution; outside either kind of domain the result is null.
                var c = SolutionItem.Instance;
                if (c != null)
                {
                    return c.Solution.Instance;
                }
                return null;
            }
            set
            {
                if (_solution != null && _solution != value)
                {
                    throw new ApplicationException(LocalResources.StringTable.StrSolutionInstanceCanBeSetOnlyOnce);
                }
                _solution = value;
            }
        }

        /// <summary>
        /// Any add or remove sets the dirty flag, and both count-based properties are re-announced
        /// because either may have changed.
        /// </summary>
        private void ItemsCollectionChangedEventHandler(object sender, NotifyCollectionChangedEventArgs e)
        {
            IsDirty = true;
            NotifyPropertyChanged("IsEmpty");
            NotifyPropertyChanged("IsMultiController");
            InvokeEvent(ItemsCollectionChanged);
        }
        public bool IsSolution
        {
            get { return !String.IsNullOrEmpty(_fileName); }
        }
        public static Guid DomainID
        {
            get { return _domainID; }
        }
        /// <summary>
        /// A new Guid is created for each domain, so a settings change can be tagged with the
        /// domain it came from.
        /// </summary>
        private static Guid _domainID = Guid.NewGuid();

        private bool _isDirty = false;
        public bool IsDirty
        {
            get
            {
                if (_isDirty) return true;
                // The solution is dirty if its own flag is set or any item is dirty; only changes
                // to the own flag raise IsDirty here.
                return _items.Any(si => si.Item.IsDirty);
            }
            private set
            {
                if (_isDirty != value)
                {
                    _isDirty = value;
                    NotifyPropertyChanged("IsDirty");
                }
            }
        }
        public bool IsEmpty
        {
            get { return _items.Count == 0; }
        }
        public bool IsMultiController
        {
            get { return _items.Count > 1; }
        }
        public event EventHandler ItemsCollectionChanged;
        internal bool SaveChooseName()
        {
            var saveSolutionDialog = new FileSaveDialog(".mpv3sol")
            {
                Filter          = s_MPV3SolutionFileDlgWildcards,
                DefaultExt      = ".mpv3sol",
                Title           = LocalResources.StringTable.TitleSaveSolution,
            };
            if (saveSolutionDialog.ShowDialog(Application.Current.MainWindow) == true)
            {
                // The file is written before FileName changes, so if SaveToFile throws, FileName
                // keeps its old value and the exception propagates.
                SaveToFile(saveSolutionDialog.FileName);
                FileName = saveSolutionDialog.FileName;
                return true;
            }
            return false;
        }

        internal void Reset()
        {
            // Loops over a snapshot, so the enumeration still holds if Dispose changes _items.
            foreach(var siw in _items.ToArray())
            {
                siw.Dispose();
            }
            IsDirty = false;
            FileName = null;
            // Forces a full collection and waits for finalizers, so objects from the disposed
            // items are finalized before Reset returns.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
        internal bool NoOpenWindows
        {
            get
            {
                // Each item is asked inside its own domain whether it has a main window; with no
                // items this is true.
                return _items.All(siw => siw.Item.ExecuteInMyContext(si => (si.MainWindow == null)));
            }
        }
        internal bool CheckDuplicateProject(string projectPath, string exceptFor)
        {
            // A null or empty path never counts as a duplicate.
            if (string.IsNullOrEmpty(projectPath)) return false;
            var path = projectPath;
            foreach (var si in _items)
            if (string.IsNullOrEmpty(exceptFor) || (string.Compare(exceptFor, si.Item_ProjectPath, true) != 0))
            {

                // The path is passed as an argument to the item's context call and compared
                // case-insensitively; items with no project path never match.
                if (si.Item.ExecuteInMyContext((SolutionItem si_, string path_) => (si_.HasProjectPath && string.Compare(si_.ProjectPath, path_, true) == 0), path))
                {
                    return true;
                }
            }
            return false;
        }
        internal bool CheckDuplicateConnection(ConnectionSettings connectionSettings)
        {
            if (connectionSettings == null) return false;
            // The settings travel as a string and are rebuilt with CreateFromString inside each
            // item's domain before Equals compares them.
            var connSettingsStr = connectionSettings.ToString();
            foreach (var si in _items)
            {
                if(si.Item.ExecuteInMyContext((SolutionItem si_, string connSettingsStr_) =>
                        {
                            var cs_ = si_.Controller.ConnectionSettings;
                            var cs  = ConnectionSettings.CreateFromString(connSettingsStr_);
                            return cs_.Equals(cs);
                        }, connSettingsStr))
                {
                    return true;
                }
            }
            return false;
        }
        public void OpenAllMainWindows()
        {
            foreach (var si in _items)
            {
                si.Item.OpenMainWindow(true);
            }
        }
        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        void NotifyPropertyChanged(string propName)
        {
            if(PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        #endregion

        #region Called by UI                                             
        void InvokeEvent(EventHandler eh)
        {
            if(eh != null)
            {
                eh(this, EventArgs.Empty);
            }
        }
        internal SolutionItemWrapper CreateItem()
        {
            // The new domain gets the current domain's friendly name, and its unhandled exceptions
            // are logged through AppLog.
            var domain = AppDomain.CreateDomain(AppDomain.CurrentDomain.FriendlyName);
            domain.UnhandledException += AppLog.UnhandledExceptionEventHandler;
            // The SolutionItem is created in the new domain, and the reference returned here is
            // used to reach it.
            var si = domain.CreateInstanceFromAndUnwrap(typeof(SolutionItem).Assembly.Location, typeof(SolutionItem).FullName) as SolutionItem;
            si.Init(this);
            var siw = new SolutionItemWrapper(this, si);
            // Adding fires ItemsCollectionChanged, so every new item marks the solution dirty.
            _items.Add(siw);
            return siw;
        }
        internal void RemoveItem(SolutionItemWrapper siw)
        {
            _items.Remove(siw);
        }

        #endregion Called by UI

        #region Items Operations
        /// <summary>
        /// These overloads run the delegate against this instance, mirroring the SolutionItem calls
        /// of the same name so callers can pass work in either direction.
        /// </summary>
        internal void ExecuteInMyContext(Action<Solution> action)
        {
            action(this);
        }
        internal void ExecuteInMyContext<T>(Action<Solution, T> action, T p)
        {
            action(this, p);
        }
        internal R ExecuteInMyContext<R>(Func<Solution, R> action)
        {
            return action(this);
        }
        internal R ExecuteInMyContext<T, R>(Func<Solution, T, R> action, T p)
        {
            return action(this, p);
        }
        internal void ActivateApp()
        {
            // Only the first item with a main window is brought forward; if no item has one,
            // nothing happens.
            var siw = _items.FirstOrDefault((siw_) => siw_.Item_HasMainWindow);
            if (siw != null)
            {
                siw.Item.ExecuteInMyContext((SolutionItem si) =>
                {
                    var wnd = si.MainWindow;
                    // The window's state is changed on its own UI thread, and a minimized window
                    // is restored before Activate.
                    wnd.ExecuteInUIContext(() =>
                    {
                        if (wnd.WindowState == System.Windows.WindowState.Minimized)
                        {
                            wnd.WindowState = System.Windows.WindowState.Normal;
                        }
                        wnd.Activate();
                    });
                });
            }
        }


        internal void ExitApp()
        {
            var app = Application.Current as AppSolution;
            // Queued on the application dispatcher; each item window is closed synchronously on
            // its own dispatcher before the application's main window is closed.
            app.Dispatcher.BeginInvoke((Action)delegate() {
                foreach (var siw in _items.ToArray())
                {
                    siw.Item.ExecuteInMyContext((item) =>
                    {
                        var mw = item.MainWindow;
                        if (mw != null)
                        {
                            mw.Dispatcher.Invoke((Action)(() => mw.Close()));
                        }
                    });
                }  //end for
                if(app.MainWindow != null) app.MainWindow.Close();
            });
        }

        internal MergeTool FindMergeToolByName(string name)
        {
            return AppSolution.MergeTools.FindByName(name);
        }
        internal PlugInsManager.PlugInInfo[] GetPlugIns()
        {
            return AppSolution.PlugInsManager.ToArray();
        }

        #endregion Items Operations

        internal void DisplayApplicationSettings(string pageTypeName)
        {
            AppSolution.Current.DisplayApplicationSettings(pageTypeName);
        }

        public static void PropagateSettingsChangesCrossDomains<T>() where T : System.Configuration.ApplicationSettingsBase
        {
            // The current domain's ID is sent as the origin, so the domain that saved the settings
            // does not reload them.
            Instance.PropagateSettingsChangesCrossDomains(DomainID, typeof(T).FullName);
        }
        private void PropagateSettingsChangesCrossDomains(Guid domainID, string typeName)
        {
            //1. update settings for solution
            if(domainID != DomainID)
            {
                // Runs only when the change came from another domain; plug-in infos are passed
                // along with the settings type name.
                SettingsHelper.ReloadSettings(Instance.GetPlugIns().Select(pi => pi.Info), typeName);
            }
            //2. update settings for each item
            foreach(var siw in Instance.Items)
            {
                // Inside the item's context DomainID is that item's own ID; for example, a change
                // saved in item A's domain reloads the settings of the solution and of every item
                // except A.
                siw.Item.ExecuteInMyContext((item, dID, tn) =>
                {
                    if(dID != DomainID)
                    {
                        item.ReloadSettings(tn);
                    }
                }, domainID, typeName);
            }
        }


        public static readonly string s_DefaultSolutionAbsPath = Path.Combine(AppFolders.s_DefaultAbsFolder, "Default.mpv3sol");
        public void SaveToFile(string fileName)
        {
            try
            {
                // An empty name falls back to the default solution path, while naming the default
                // path explicitly is rejected.
                if (string.IsNullOrEmpty(fileName))
                {
                    fileName = s_DefaultSolutionAbsPath;
                }
                else if (string.Compare(fileName, s_DefaultSolutionAbsPath, true) == 0)
                {
                    throw new ApplicationException(LocalResources.StringTable.ErrCanNotSaveToDefaultSolution);
                }
                var root = SaveAsXml();
                using (var sw = new StreamWriter(fileName, false, Encoding.UTF8))
                {
                    root.Save(sw);
                }
            }
            catch(Exception ex)
            {
                // Any failure, including the rejection above, is rethrown as an
                // ApplicationException carrying the original message.
                throw new ApplicationException(string.Format(LocalResources.StringTable.ErrSaveSolutionErrorX, ex.Message));
            }
        }
        protected XElement SaveAsXml()
        {
            // Each item's XML string is parsed and nested under the root, in collection order.
            return new XElement( _keySolution, _items.Select(si => XElement.Parse(si.Item.SaveAsXmlString()) ) );
        }
        public void LoadFromFile(string fileName)
        {
            // Asking for the default path is treated as no file name, so after loading it FileName
            // is empty and IsSolution is false.
            if(string.Compare(fileName, s_DefaultSolutionAbsPath, true) == 0)
            {
                fileName = String.Empty;
            }
            string fileName_ = fileName;
            if (string.IsNullOrEmpty(fileName))
            {
                fileName_ = s_DefaultSolutionAbsPath;
            }
            // Existing items are not cleared here, so the loaded items are added to any already
            // present.
            XElement root = XElement.Load(fileName_);
            LoadFromXml(root);
            FileName = fileName;
        }
        public void LoadFromStream(System.IO.Stream stream)
        {
            using (System.Xml.XmlReader xmlReader = System.Xml.XmlReader.Create(stream))
            {
                XElement root = XElement.Load(xmlReader);
                LoadFromXml(root);
            }
            // Stream loads have no file behind them, so FileName is cleared and IsSolution becomes
            // false.
            FileName = string.Empty;
        }
        public void LoadFromXml(XElement element)
        {
            // The root must be named "Solution"; child elements with other names are skipped.
            if (element == null || element.Name != _keySolution)
            {
                throw new ApplicationException(LocalResources.StringTable.ErrUnexpectedXmlContent);
            }
            foreach(var ci in element.Elements())
            {
                switch (ci.Name.LocalName)
                {
                    case SolutionItem._keyProjectInfo:
                        {
                            // Each ProjectInfo element gets a new AppDomain through CreateItem
                            // before its XML is loaded into the item.
                            var si = this.CreateItem();
                            si.Item.LoadFromXmlString(ci.ToString());
                            break;
                        }
                    default:
                        break;
                }
            }
            // Adding items during the load set the dirty flag, so it is cleared to leave the
            // loaded state clean.
            IsDirty = false;
        }
    }
}
