/*
 * Registers the IEC task and IEC library project item types with the host application, and builds
 * the per-language sub-item descriptors (FBD, LD, SFC, ST, IL) that create programs in them or
 * import programs into them. Both item descriptors are lazily created singletons. Their static
 * sub-item descriptors carry lambdas that call back into CreateSubItem and ImportSubItem, passing
 * the descriptor itself. Those two methods let the user pick a target task or library, refuse a
 * running target or stop it after confirmation, then build or import the program. Every task or
 * library made by CreateProjectItem is appended to the static IECItems collection, which
 * ItemFromRemoteState searches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Xml;
using Sid.Windows.Controls;
using Jalvador.PlugIns.IECProjectProvider.Properties;
using Jalvador.SharedLibrary;
using Jalvador.CommunicationsLibrary;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;
using Jalvador.PlugIns.IECProjectProvider.Windows;
using static Jalvador.PlugIns.IECProjectProvider.Windows.K5EditorControl;
using System.Collections.ObjectModel;

namespace Jalvador.PlugIns.IECProjectProvider
{
    /// <summary>
    /// A plugin item factory that creates / imports IEC Tasks and libraries.
    /// </summary>
    public class IECControllerItemFactory : ItemFactoryBase
    {
        /// <summary>
        /// Imports an existing program file into a task or library the user picks. Returns null if
        /// no target is chosen or the user declines to stop a running one. Unlike CreateSubItem, it
        /// does no duplicate-name check here and leaves the import to the target's ImportProgram.
        /// </summary>
        internal static ISubItem ImportSubItem(IProject project, string name, string fileName, ProgramStorage_t? storage, ISubItemDescriptor descriptor)
        {
            // Select unopened FBD programs we can import to.
            List<IProjectItemDescriptor> targetDescrs = new List<IProjectItemDescriptor>();
            // The task descriptor is added first because targetDescrs[0] supplies the dialog icon
            // below.
            targetDescrs.Add(IECTaskItemDescriptor.Instance);
            targetDescrs.Add(IECLibraryItemDescriptor.Instance);
            // Both friendly names joined with "/" serve as the item name in the dialog texts,
            // since either kind of target may be chosen.
            string strTitleItemName = IECTaskItemDescriptor.Instance.FriendlyName + "/" + IECLibraryItemDescriptor.Instance.FriendlyName;
            // The "as IECProject" cast also yields null when the selected item is not an
            // IECProject, which the null check below treats as no selection.
            IECProject iecProject = IECResourceDictionary.SelectItem(project.MainWindow,
                targetDescrs,
                storage,
                false, true,
                string.Format(Localizable.FmtSelectProgramsToImportTo, name),
                string.Format(Localizable.FmtSelectProgramsToAddTo, strTitleItemName, name),
                string.Format(Localizable.FmtCreateNew___, strTitleItemName),
                string.Format(Localizable.FmtCreateNew___, strTitleItemName),
                targetDescrs[0].IconUri,
                descriptor.ParentItemDescriptor as IProjectItemDescriptor) as IECProject;
            // If nothing was selected, get out.
            if (iecProject != null)
            {
                // The iec program was running and user doesn't want to stop it so don't add the program.
                if (iecProject as IRunnableItem != null && (iecProject as IRunnableItem).IsRunning)
                {
                    // Confirm stopping the program.
                    if (MPMessageBox.Show(MPMessageBox.Outlook.Question, project.MainWindow.Window, Localizable.TitleAddProgram,
                        Localizable.PromptIECRunningCantAddProgram, TaskDialogButton.YesNo, TaskDialogResult.Yes) != TaskDialogResult.Yes)
                    {
                        // A program cannot be added while the target runs, so anything but Yes
                        // aborts the import and nothing is stopped.
                        return null;
                    }
                    (iecProject as IRunnableItem).Stop(); // else stop it.
                }
                // At this point the target either was not running or has just been stopped.
                return iecProject.ImportProgram(fileName, name, descriptor);
                
            }
            return null;
        }

        /// <summary>
        /// Creates a new, empty program sub-item of the descriptor's language in a task or library
        /// the user picks. It throws if a program of that name already exists there, and returns
        /// null on no selection or a declined stop.
        /// </summary>
        internal static ISubItem CreateSubItem(IProject project, string name, ProgramStorage_t? storage, IECSubItemDescriptor descriptor)
        {
            IECProject iecProject = null;
            // Select unopened FBD programs we can import to.
            List<IProjectItemDescriptor> targetDescrs = new List<IProjectItemDescriptor>();
            targetDescrs.Add(IECTaskItemDescriptor.Instance);
            targetDescrs.Add(IECLibraryItemDescriptor.Instance);
            string strTitleItemName = IECTaskItemDescriptor.Instance.FriendlyName + "/" + IECLibraryItemDescriptor.Instance.FriendlyName;
            // Unlike ImportSubItem, which always passes false here, this passes true only when the
            // caller gave no storage value.
            iecProject = IECResourceDictionary.SelectItem(project.MainWindow,
                targetDescrs,
                storage, !storage.HasValue, true,
                Localizable.TitleSelectIECTaskOrLibrary,
                string.Format(Localizable.FmtSelectProgramsToAddTo, strTitleItemName, name),
                string.Format(Localizable.FmtCreateNew___, strTitleItemName),
                string.Format(Localizable.FmtCreateNew___, strTitleItemName),
                targetDescrs[0].IconUri,
                descriptor.ParentItemDescriptor as IProjectItemDescriptor) as IECProject;
            // If nothing was selected, get out.
            if (iecProject != null)
            {
                // Only ProjectItemProgram entries of the chosen target are compared, so names of
                // other item kinds do not clash.
                foreach (ProjectItemProgram prog in iecProject.AllItems.OfType<ProjectItemProgram>())
                {
                    // The comparison ignores case: with an existing "Main", a new name "MAIN"
                    // gives 0 and throws.
                    if (String.Compare(prog.DisplayName, name, true) == 0)
                    {
                        // Thrown before the running check, so a clashing name never stops a
                        // running target.
                        throw new ApplicationException(Localizable.ErrSuchItemExists);
                    }
                }

                // The iec program was running and user doesn't want to stop it so don't add the program.
                if (iecProject as IRunnableItem != null && (iecProject as IRunnableItem).IsRunning)
                {
                    // Confirm stopping the program.
                    if (MPMessageBox.Show(MPMessageBox.Outlook.Question, project.MainWindow.Window, Localizable.TitleAddProgram, 
                        Localizable.PromptIECRunningCantAddProgram, TaskDialogButton.YesNo, TaskDialogResult.Yes) != TaskDialogResult.Yes)
                    {
                        return null;
                    }
                    (iecProject as IRunnableItem).Stop(); // else stop it.
                }
                // The sub-item is only constructed here with the target, descriptor and name; it
                // is returned to the caller.
                return new ProgramSubItem(iecProject, descriptor, name);
            }
            return null;
        }

        /// <summary>
        /// Shared by both descriptor types: each CreateProjectItem call appends the task or library
        /// it made, so this holds items from any project created in this process.
        /// </summary>
        public static ObservableCollection<IECProject> IECItems = new ObservableCollection<IECProject>();

        /// <summary>
        /// Linear search for the first registered item whose RemoteState is the given object. It
        /// returns null when none matches.
        /// </summary>
        public static IECProject ItemFromRemoteState(IProjectItemRemoteState rs)
        {
            foreach (IECProject item in IECItems)
            {
                // Items whose Project is null are skipped even if their RemoteState would match.
                if (item.Project != null)
                {
                    // RemoteState is an interface type, so == compares references here, not
                    // contents.
                    if (item.RemoteState == rs)
                    {
                        return item;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Describes one IEC language for programs inside a task or library, holding the language
        /// enum and exactly one file extension.
        /// </summary>
        public class IECSubItemDescriptor : SubItemDescriptor
        {
            public ProgramType ProgramLanguage { get; private set; }

            public IECSubItemDescriptor(Uri iconUri, String friendlyName, ItemDescriptorBase parentItemDescriptor, Func<IProject, String, ProgramStorage_t?, ISubItem> creator, Func<IProject, string, string, ProgramStorage_t?, ISubItem> importer, ProgramType programLanguage, string @extension)
                : base(iconUri, friendlyName, false, parentItemDescriptor, creator, importer, new List<string> { extension})
            {
                this.ProgramLanguage = programLanguage;
            }

            public override string GetFileName(string name)
            {
                // Adds the descriptor's single extension to the name to form the program's file
                // name.
                return GetNameWithSuffix(name, FileExtensions[0]);
            }

            public override string GetDisplayName(string name)
            {
                // The reverse of GetFileName: removes the same extension to get the name shown to
                // the user.
                return GetNameNoSuffix(name, FileExtensions[0]);
            }
        }

        /// <summary>
        /// The base factory receives the task and library descriptors, in that order.
        /// </summary>
        public IECControllerItemFactory()
            : base(new ItemDescriptor[] { IECTaskItemDescriptor.Instance, IECLibraryItemDescriptor.Instance })
        {
            // One encryptor per item type; the same instances are used as keys at install and
            // uninstall, so they are kept in fields.
            _taskProtector = new IECProgramEncryptor(IECTaskItemDescriptor.Instance);
            _libProtector = new IECProgramEncryptor(IECLibraryItemDescriptor.Instance);
        }
        private IECProgramEncryptor _taskProtector;
        private IECProgramEncryptor _libProtector;

        /// <summary>
        /// Called after base.OnRegister, so the base registration is in place before these
        /// components are installed.
        /// </summary>
        protected override void OnRegister()
        {
            base.OnRegister();
            IApplication app = MPSingletons.App;
            // The keys "IEC" and "IECLIB" match the key strings given to the task and library
            // descriptor constructors; both share one hibernation manager instance.
            app.InstallComponent("App.ProjectItemHibernation", "IEC", Singleton<HibernationManager>.Instance);
            app.InstallComponent("App.ProjectItemHibernation", "IECLIB", Singleton<HibernationManager>.Instance);
            app.InstallComponent("App.MainWindowOpen", "IEC", new MainWindowOpenDelegate(OnMainWindowOpened));
            // Each encryptor is passed as both key and component, and OnUnregister removes it by
            // the same key.
            app.InstallComponent("App.ProjectItemProtection", _taskProtector, _taskProtector);
            app.InstallComponent("App.ProjectItemProtection", _libProtector, _libProtector);
        }

        /// <summary>
        /// Removes everything OnRegister installed, using the same keys, and then calls the base
        /// last, the reverse of the registration order.
        /// </summary>
        protected override void OnUnregister()
        {
            IApplication app = MPSingletons.App;
            app.UninstallComponent("App.MainWindowOpen", "IEC");
            app.UninstallComponent("App.ProjectItemHibernation", "IEC");
            app.UninstallComponent("App.ProjectItemHibernation", "IECLIB");
            app.UninstallComponent("App.ProjectItemProtection", _taskProtector);
            app.UninstallComponent("App.ProjectItemProtection", _libProtector);
            base.OnUnregister();
        }

        /// <summary>
        /// Hooked to main-window open and close; only the open case does anything, installing the
        /// shared IECNavigator singleton under the breakpoints navigator slot.
        /// </summary>
        private void OnMainWindowOpened(IMainWindow mw, bool open)
        {
            if (open)
            {
                mw.InstallComponent("MainWindow.Navigator.Breakpoints", null, Singleton<IECNavigator>.Instance);
            }
        }

        /// <summary>
        /// Singleton descriptor for IEC task items: fixed file suffix, "IEC" key, internal storage,
        /// and run, listing, parameter, layout and remote capabilities.
        /// </summary>
        public class IECTaskItemDescriptor : FixedSuffixItemDescriptor
        {
            private static IECTaskItemDescriptor _instance = null;
            /// <summary>
            /// Created on first access; the static sub-item descriptors below also read this
            /// property while they are being initialized.
            /// </summary>
            public static IECTaskItemDescriptor Instance
            {
                get
                {
                    if (_instance == null)
                    {
                        _instance = new IECTaskItemDescriptor();
                    }
                    return _instance;
                }
            }

            /// <summary>
            /// Private, so Instance is the only way to get this descriptor.
            /// </summary>
            private IECTaskItemDescriptor()
                : base(IECTask.FixedSuffix, new Uri("/JalvadorSharedLibrary;component/Images/ProgramIEC.png", UriKind.RelativeOrAbsolute),
                Localizable.TitleIECTask, false, "IEC", ProgramType_t.iecProgram, ProgramStorage_t.internalStorage,
                ProjectItemTypeCapabilities.Run | ProjectItemTypeCapabilities.HasListing | ProjectItemTypeCapabilities.HasParameters |
                ProjectItemTypeCapabilities.HasLayout | ProjectItemTypeCapabilities.HasRemote,
                new List<string> { IECTask.FixedSuffix })
            {
            }

            public override void OnProjectSynchronized(IProject p)
            {
            }

            /// <summary>
            /// The lambdas refer to this same static field; they only run later, when the user
            /// creates or imports a program, by which time the field is assigned.
            /// </summary>
            public static IECSubItemDescriptor _subItemDescriptorFBD = new IECSubItemDescriptor(new Uri("/IECProjectProvider.MPV3PlugIn;component/Images/Program_FBD.png", UriKind.RelativeOrAbsolute),
                Localizable.Descr_FBD, Instance, (IProject prj, string name, ProgramStorage_t? stg) => { return IECControllerItemFactory.CreateSubItem(prj, name, stg, _subItemDescriptorFBD); }
                , (IProject prj, string name, string fileName, ProgramStorage_t? stg) => { return IECControllerItemFactory.ImportSubItem(prj, name, fileName, stg, _subItemDescriptorFBD); }
                , ProgramType.FBD, ".FBD");
            public static IECSubItemDescriptor _subItemDescriptorLD = new IECSubItemDescriptor(new Uri("/IECProjectProvider.MPV3PlugIn;component/Images/Program_LD.png", UriKind.RelativeOrAbsolute),
                Localizable.Descr_LD, Instance, (IProject prj, string name, ProgramStorage_t? stg) => { return IECControllerItemFactory.CreateSubItem(prj, name, stg, _subItemDescriptorLD); }
                , (IProject prj, string name, string fileName, ProgramStorage_t? stg) => { return IECControllerItemFactory.ImportSubItem(prj, name, fileName, stg, _subItemDescriptorLD); }
                , ProgramType.LD, ".LD");
            public static IECSubItemDescriptor _subItemDescriptorSFC = new IECSubItemDescriptor(new Uri("/IECProjectProvider.MPV3PlugIn;component/Images/Program_SFC.png", UriKind.RelativeOrAbsolute),
                Localizable.Descr_SFC, Instance, (IProject prj, string name, ProgramStorage_t? stg) => { return IECControllerItemFactory.CreateSubItem(prj, name, stg, _subItemDescriptorSFC); }
                , (IProject prj, string name, string fileName, ProgramStorage_t? stg) => { return IECControllerItemFactory.ImportSubItem(prj, name, fileName, stg, _subItemDescriptorSFC); }
                , ProgramType.SFC, ".SFC");
            public static IECSubItemDescriptor _subItemDescriptorST = new IECSubItemDescriptor(new Uri("/IECProjectProvider.MPV3PlugIn;component/Images/Program_ST.png", UriKind.RelativeOrAbsolute),
                Localizable.Descr_ST, Instance, (IProject prj, string name, ProgramStorage_t? stg) => { return IECControllerItemFactory.CreateSubItem(prj, name, stg, _subItemDescriptorST); }
                , (IProject prj, string name, string fileName, ProgramStorage_t? stg) => { return IECControllerItemFactory.ImportSubItem(prj, name, fileName, stg, _subItemDescriptorST); }
                , ProgramType.ST, ".ST");
            public static IECSubItemDescriptor _subItemDescriptorIL = new IECSubItemDescriptor(new Uri("/IECProjectProvider.MPV3PlugIn;component/Images/Program_IL.png", UriKind.RelativeOrAbsolute),
                Localizable.Descr_IL, Instance, (IProject prj, string name, ProgramStorage_t? stg) => { return IECControllerItemFactory.CreateSubItem(prj, name, stg, _subItemDescriptorIL); }
                , (IProject prj, string name, string fileName, ProgramStorage_t? stg) => { return IECControllerItemFactory.ImportSubItem(prj, name, fileName, stg, _subItemDescriptorIL); }
                , ProgramType.IL, ".IL");

            /// <summary>
            /// Static initializers run in text order, so this array must stay after the fields it
            /// lists or it would hold nulls. It offers FBD, LD, SFC and ST.
            /// </summary>
            internal static IECSubItemDescriptor[] _subItemDescriptors = new IECSubItemDescriptor[] { _subItemDescriptorFBD, _subItemDescriptorLD, _subItemDescriptorSFC, _subItemDescriptorST };
            /// <summary>
            /// Declares IEC libraries as the item type tasks depend on.
            /// </summary>
            internal static IItemDescriptorBase[] _dependecyDescriptors = new IItemDescriptorBase[] { IECLibraryItemDescriptor.Instance };

            /// <summary>
            /// Fires on ProjectItemFromStream
            /// </summary>
            /// <param name="name"></param>
            /// <param name="storage"></param>
            /// <returns></returns>
            public override IProjectItem CreateProjectItem(IProject project, string name, ProgramStorage_t? storage)
            {
                IECProject newItem = null;
                // Stays null when there is no project or main window, which leads to construction
                // on the calling thread.
                Dispatcher d = null;
                if (project != null && project.MainWindow != null)
                {
                    // FromThread returns null when the main window's thread has no dispatcher,
                    // which is the case handled next.
                    d = Dispatcher.FromThread(project.MainWindow.OwningThread);
                }

                // Handle no dispatcher gracefully.
                if (d == null)
                {
                    newItem = new IECTask(project, storage, name);
                }
                else
                {
                    // Invoke blocks until the task is built on the UI thread, so newItem is set
                    // before it is added and returned.
                    d.Invoke(() => { newItem = new IECTask(project, storage, name); });
                }
                // Added on the calling thread, so observers of IECItems get the change
                // notification on that thread.
                IECItems.Add(newItem);
                return newItem;
            }

            /// <summary>
            /// Gives a CRC for a stored task by reading its file from the project folder, named by
            /// the descriptor's suffix rule.
            /// </summary>
            private static byte [] GetItemCRC(string itemName, XmlElement serializedItem, string projectFolder)
            {
                string iecFilename = Path.Combine(projectFolder, Instance.GetFileName(itemName));
                if (File.Exists(iecFilename))
                {
                    return IECProject.GetFileCRC(iecFilename);
                }
                // When the file does not exist, a two-byte array of zeros is returned instead of a
                // file CRC.
                return new byte[2] { 0, 0 };
            }
            public override byte [] GetSerializedItemCRC(string itemName, XmlElement serializedItem, string projectFolder)
            {
                return GetItemCRC(itemName, serializedItem, projectFolder);
            }
            /// <summary>
            /// Exposes the language list built above as the sub-item kinds a task can hold.
            /// </summary>
            public override IEnumerable<IItemDescriptorBase> SubItemDescriptors { get { return _subItemDescriptors; } }
            public override System.Windows.Style GetTreeViewStyle
            {
                get
                {
                    // Tasks use the program style; the library descriptor uses the library style.
                    return IECResourceDictionary.GetProgramTreeViewItemStyle();
                }
            }
            public override IEnumerable<IItemDescriptorBase> DependencyTypes { get { return _dependecyDescriptors; } }
        }

        /// <summary>
        /// Singleton descriptor for IEC library items; it mirrors the task descriptor but uses the
        /// "IECLIB" key and the library suffix, style and constructor, and declares no dependency
        /// types.
        /// </summary>
        public class IECLibraryItemDescriptor : FixedSuffixItemDescriptor
        {
            private static IECLibraryItemDescriptor _instance = null;
            /// <summary>
            /// Created on first access, including from the static sub-item initializers below.
            /// </summary>
            public static IECLibraryItemDescriptor Instance
            {
                get
                {
                    if (_instance == null)
                    {
                        _instance = new IECLibraryItemDescriptor();
                    }
                    return _instance;
                }
            }

            private IECLibraryItemDescriptor()
                : base(IECLibrary.FixedSuffix, new Uri("/JalvadorSharedLibrary;component/Images/ProgramIECLibrary.png", UriKind.RelativeOrAbsolute),
                Localizable.TitleIECLibrary, false, "IECLIB", ProgramType_t.iecLibrary, ProgramStorage_t.internalStorage,
                ProjectItemTypeCapabilities.Run | ProjectItemTypeCapabilities.HasListing | ProjectItemTypeCapabilities.HasParameters |
                ProjectItemTypeCapabilities.HasLayout | ProjectItemTypeCapabilities.HasRemote,
                new List<string> { IECLibrary.FixedSuffix })
            {
            }

            public override void OnProjectSynchronized(IProject p)
            {
            }

            /// <summary>
            /// A separate set of language descriptors whose parent is the library descriptor, so
            /// programs created from here target libraries in the selection dialog.
            /// </summary>
            public static IECSubItemDescriptor _subItemDescriptorFBD = new IECSubItemDescriptor(new Uri("/IECProjectProvider.MPV3PlugIn;component/Images/Program_FBD.png", UriKind.RelativeOrAbsolute),
                Localizable.Descr_FBD, Instance, (IProject prj, string name, ProgramStorage_t? stg) => { return IECControllerItemFactory.CreateSubItem(prj, name, stg, _subItemDescriptorFBD); }
                , (IProject prj, string name, string fileName, ProgramStorage_t? stg) => { return IECControllerItemFactory.ImportSubItem(prj, name, fileName, stg, _subItemDescriptorFBD); }
                , ProgramType.FBD, ".FBD");
            public static IECSubItemDescriptor _subItemDescriptorLD = new IECSubItemDescriptor(new Uri("/IECProjectProvider.MPV3PlugIn;component/Images/Program_LD.png", UriKind.RelativeOrAbsolute),
                Localizable.Descr_LD, Instance, (IProject prj, string name, ProgramStorage_t? stg) => { return IECControllerItemFactory.CreateSubItem(prj, name, stg, _subItemDescriptorLD); }
                , (IProject prj, string name, string fileName, ProgramStorage_t? stg) => { return IECControllerItemFactory.ImportSubItem(prj, name, fileName, stg, _subItemDescriptorLD); }
                , ProgramType.LD, ".LD");
            public static IECSubItemDescriptor _subItemDescriptorSFC = new IECSubItemDescriptor(new Uri("/IECProjectProvider.MPV3PlugIn;component/Images/Program_SFC.png", UriKind.RelativeOrAbsolute),
                Localizable.Descr_SFC, Instance, (IProject prj, string name, ProgramStorage_t? stg) => { return IECControllerItemFactory.CreateSubItem(prj, name, stg, _subItemDescriptorSFC); }
                , (IProject prj, string name, string fileName, ProgramStorage_t? stg) => { return IECControllerItemFactory.ImportSubItem(prj, name, fileName, stg, _subItemDescriptorSFC); }
                , ProgramType.SFC, ".SFC");
            public static IECSubItemDescriptor _subItemDescriptorST = new IECSubItemDescriptor(new Uri("/IECProjectProvider.MPV3PlugIn;component/Images/Program_ST.png", UriKind.RelativeOrAbsolute),
                Localizable.Descr_ST, Instance, (IProject prj, string name, ProgramStorage_t? stg) => { return IECControllerItemFactory.CreateSubItem(prj, name, stg, _subItemDescriptorST); }
                , (IProject prj, string name, string fileName, ProgramStorage_t? stg) => { return IECControllerItemFactory.ImportSubItem(prj, name, fileName, stg, _subItemDescriptorST); }
                , ProgramType.ST, ".ST");
            public static IECSubItemDescriptor _subItemDescriptorIL = new IECSubItemDescriptor(new Uri("/IECProjectProvider.MPV3PlugIn;component/Images/Program_IL.png", UriKind.RelativeOrAbsolute),
                Localizable.Descr_IL, Instance, (IProject prj, string name, ProgramStorage_t? stg) => { return IECControllerItemFactory.CreateSubItem(prj, name, stg, _subItemDescriptorIL); }
                , (IProject prj, string name, string fileName, ProgramStorage_t? stg) => { return IECControllerItemFactory.ImportSubItem(prj, name, fileName, stg, _subItemDescriptorIL); }
                , ProgramType.IL, ".IL");

            /// <summary>
            /// Must follow the five fields above for the same initialization-order reason as in the
            /// task descriptor.
            /// </summary>
            internal static IECSubItemDescriptor[] _subItemDescriptors = new IECSubItemDescriptor[] { _subItemDescriptorFBD, _subItemDescriptorLD, _subItemDescriptorSFC, _subItemDescriptorST };

            /// <summary>
            /// Fires on ProjectItemFromStream
            /// </summary>
            /// <param name="name"></param>
            /// <param name="storage"></param>
            /// <returns></returns>
            public override IProjectItem CreateProjectItem(IProject project, string name, ProgramStorage_t? storage)
            {
                // Same threading path as the task version: build on the main window's dispatcher
                // thread when one exists, otherwise on the caller's.
                IECProject newItem = null;
                Dispatcher d = null;
                if (project != null && project.MainWindow != null)
                {
                    d = Dispatcher.FromThread(project.MainWindow.OwningThread);
                }

                // Handle no dispatcher gracefully.
                if (d == null)
                {
                    newItem = new IECLibrary(project, storage, name);
                }
                else
                {
                    // Synchronous Invoke, so newItem is assigned before the next line runs.
                    d.Invoke(() => { newItem = new IECLibrary(project, storage, name); });
                }
                // Libraries share the IECItems collection with tasks.
                IECItems.Add(newItem);
                return newItem;
            }

            /// <summary>
            /// Same CRC rule as for tasks: the library file's CRC if it exists, otherwise two zero
            /// bytes.
            /// </summary>
            private static byte[] GetItemCRC(string itemName, XmlElement serializedItem, string projectFolder)
            {
                string iecFilename = Path.Combine(projectFolder, Instance.GetFileName(itemName));
                if (File.Exists(iecFilename))
                {
                    return IECProject.GetFileCRC(iecFilename);
                }
                return new byte[2] { 0, 0 };
            }
            public override byte[] GetSerializedItemCRC(string itemName, XmlElement serializedItem, string projectFolder)
            {
                return GetItemCRC(itemName, serializedItem, projectFolder);
            }
            public override IEnumerable<IItemDescriptorBase> SubItemDescriptors { get { return _subItemDescriptors; } }
            public override System.Windows.Style GetTreeViewStyle
            {
                get
                {
                    // Libraries get their own tree style, distinct from the task program style.
                    return IECResourceDictionary.GetLibraryTreeViewItemStyle();
                }
            }
        }
    }
}
