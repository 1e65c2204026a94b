/*
 * Registers the HMI design plug-in with the host application and checks controller firmware before
 * HMI design items are created. The static constructor builds one shared PlugInBase from the root
 * item factory and the properties tool factory. It also applies the saved selection colour and
 * reapplies it whenever that setting changes. When the host registers the root factory, it
 * installs a page hibernation manager and a main-window hook; the hook adds menus and a toolbar
 * button and subscribes RootItem to the window's controller, and closing or unregistering undoes
 * these steps. CreateProjectItem calls CheckFirmwareCompatibility before it builds a DesignItem
 * and attaches it to the project's RootItem.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;

using Jalvador.HMIComponents.Editor;
using System.IO;
using Jalvador.HMIComponents;
using Jalvador.PlugIns.HMIDesigner.Properties;
using static Jalvador.PlugIns.HMIDesigner.PageEditor;

namespace Jalvador.PlugIns.HMIDesigner
{
    static class HMIDesignerPlugInAccessor
    {
        /// <summary>
        /// Lowest firmware version accepted for every product id, compared as a double in
        /// CheckFirmwareCompatibility.
        /// </summary>
        const double _minFWVersion = 2.0199; // all controllers
        #region singleton guts
        /// <summary>
        /// Static field initializers run in text order before the static constructor body, so
        /// _factory already exists when the constructor hands it to PlugInBase.
        /// </summary>
        static HMIRootFactory _factory = new HMIRootFactory();
        static SharedLibrary.PlugInBase _plugin;

        internal static HMIRootFactory RootItemFactory { get { return _factory; } }

        public static SharedLibrary.PlugInBase Instance { get { return _plugin; } }
        #endregion singleton guts


        static HMIDesignerPlugInAccessor()
        {
            _plugin = new SharedLibrary.PlugInBase(
                new IFactoryBase[]{
                    _factory,
                    PropertiesControl.Factory,
                }
            );

            // prepare win32 HMI platform update in advance to avoid delays in connecting to HMI
            ClientUpdates.Find(TGDLib.Platform.WindowsDesktop);

            #region color coding
            {
                UIElements.ChangeColorSchemeTo(Settings.Default.SelectionThemeColor);
                Settings.Default.PropertyChanged += OnSettingsPropertyChanged;
            }
            #endregion
        }

        /// <summary>
        /// Returns null when the firmware is acceptable, or a localized error text otherwise.
        /// Product ids 403 and 405 are first rejected inside the band 2.0192 to 2.0195 inclusive,
        /// and every product is then rejected below _minFWVersion. For example, 2.0193 on product
        /// 403 gives the out-of-range message. 2.0197 on product 405 passes the band test but gives
        /// the too-low message, and 2.0199 returns null.
        /// </summary>
        public static string CheckFirmwareCompatibility(IController c)
        {
            if (c == null) throw new ArgumentNullException("c");
            double fw = c.FirmwareVersion;
            if(c.ProductId == 403 || c.ProductId == 405)
            {
                if(fw>=2.0192 && fw<=2.0195)
                    return string.Format(Localizable.ErrIncompatibleHMIFirmwareVersion0OutOfRange, fw);
            }
            if (fw < _minFWVersion)
                return string.Format(Localizable.ErrIncompatibleHMIFirmwareVersion0TooLow1, fw, _minFWVersion);

            return null;
        }

        private static void OnSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Events raised by any other settings object are ignored.
            if (sender != Settings.Default) return;
            if (e.PropertyName == "SelectionThemeColor")
            {
                UIElements.ChangeColorSchemeTo(Settings.Default.SelectionThemeColor);
            }
        }

        internal class HMIRootFactory : ItemFactoryBase
        {
            /// <summary>
            /// This field must stay above the page descriptor, which takes it as its parent: static
            /// initializers run in text order, and swapping the two would pass a null parent.
            /// </summary>
            internal static HMIItemDescriptor _rootItemDescriptor = new HMIItemDescriptor();
            internal static PageItemDescriptor _pageSubItemDescriptor = new PageItemDescriptor(
                Jalvador.PlugIns.HMIDesigner.RootItem.UriImageIcon, Jalvador.PlugIns.HMIDesigner.Properties.Localizable.StrHMIPage,
                itemNameIsFileName : true, 
                parentItemDescriptor : _rootItemDescriptor, 
                creator : RootItem.CreateSubItem, fileExtensions : null, importer : null);

            public HMIRootFactory()
                : base(new ItemDescriptor[] { _rootItemDescriptor })
            {
            }

            /// <summary>
            /// OnUnregister removes these two entries in reverse order, then calls the base and
            /// saves the settings.
            /// </summary>
            protected override void OnRegister()
            {
                base.OnRegister();
                IApplication a = MPSingletons.App;
                a.InstallComponent("App.ProjectItemHibernation", "HMIPage", Singleton<PageEditor.HibernationManager>.Instance);
                a.InstallComponent("App.MainWindowOpen", RootItem._itemType, new MainWindowOpenDelegate(this.OnMainWindowOpened));
            }
            protected override void OnUnregister()
            {
                IApplication a = MPSingletons.App;
                a.UninstallComponent("App.MainWindowOpen", RootItem._itemType);
                a.UninstallComponent("App.ProjectItemHibernation", "HMIPage");

                base.OnUnregister();
                Settings.Default.Save();
            }

            /// <summary>
            /// Called with open true when a main window opens and false when it closes; the
            /// controller subscription made on open is undone on close for the same mw.Controller.
            /// </summary>
            private void OnMainWindowOpened(IMainWindow mw, bool open)
            {
                if(open)
                {
                    mw.InstallComponent("MainWindow.Menu.Controller", RootItem._itemType, new FetchUIObjectDelegate(HMIResourceDictionary.GetMenuItem_Program));
                    mw.InstallComponent("MainWindow.Menu.Edit", RootItem._itemType, new FetchUIObjectDelegate(HMIResourceDictionary.GetMenuItem_Edit));
                    mw.InstallComponent("MainWindow.Menu.Tools", RootItem._itemType, new FetchUIObjectDelegate(HMIResourceDictionary.GetMenuItem_Tools));
                    mw.InstallComponent("MainWindow.Help.Help", RootItem._itemType, new FetchUIObjectDelegate(HMIResourceDictionary.GetMenuItem_Help));
                    // tool buttons
                    mw.InstallComponent("MainWindow.ToolBar", RootItem._itemType, new FetchUIObjectDelegate(HMIResourceDictionary.GetLounchWin32HMIClient_Button));
                    RootItem.SubscribeToController(mw.Controller);
                }
                else
                {
                    RootItem.UnSubscribeFromController(mw.Controller);
                }
            }

            internal class HMIItemDescriptor : FixedSuffixItemDescriptor
            {
                public HMIItemDescriptor()
                    : base(DesignItem.FixedFileSuffix, new Uri("/HMIDesigner.MPV3PlugIn;component/Images/itemDevice.png", UriKind.RelativeOrAbsolute),
                            Localizable.StrHMIDesign, true,
                            RootItem._itemType, ProgramType_t.hmiDesign, ProgramStorage_t.internalStorage, (ProjectItemTypeCapabilities)183,
                            new List<string>() { DesignItem.FixedFileSuffix })
                {
                }

                public override IEnumerable<IItemDescriptorBase> SubItemDescriptors
                {
                    get
                    {
                        yield return _pageSubItemDescriptor;
                    }
                }

                public override IProjectItem CreateProjectItem(IProject project, string name, ProgramStorage_t? storage)
                {
                    // The singleton check only runs when a project is given, and
                    // project.Controller below is likewise read only when a project is given.
                    if (project != null) ItemDescriptor.ThrowOnSingletoneCheck(this, project);
                    // check if connected HMI's FW is out of allowed range:
                    IController contr = ((project != null ? project.Controller : null) ?? MPSingletons.Controller);
                    // The firmware check runs only when the connection state is DirectMode or
                    // later in the enum order; with no controller or a lower state the item is
                    // created without the check.
                    if (contr != null && contr.ConnectionState >= ConnectionState.DirectMode)
                    {
                        string fwerr = CheckFirmwareCompatibility(contr);
                        // Incompatible firmware aborts creation with the localized text from
                        // CheckFirmwareCompatibility, before any RootItem or DesignItem is made.
                        if (fwerr != null) throw new ApplicationException(fwerr);
                    }
                    // Because of the null check below, creation still succeeds when GetOrCreate
                    // yields no root; the DesignItem is then returned without being registered.
                    RootItem root = RootItem.GetOrCreate(project);
                    DesignItem createng = new DesignItem(project, name, storage);
                    if (root != null) root.RegisterDevice(createng);
                    return createng;
                }

                public override bool IsDescriptorOfItem(string name, ProgramType_t? type, ProgramStorage_t? storage)
                {
                    return base.IsDescriptorOfItem(name, type, storage);
                }

                public override byte[] GetSerializedItemCRC(string itemName, System.Xml.XmlElement serializedItem, string projectFolder)
                {
                    return DesignItem.GetItemCRC(itemName, serializedItem, projectFolder);
                }
                public override System.Windows.Style GetTreeViewStyle
                {
                    get { return HMIResourceDictionary.GetRootTreeViewItemStyle(); }
                }

                public override void OnProjectSynchronized(IProject p)
                {
                }
            }
        }
    }
}
