/*
 * Builds the wizard that edits the STARTUP programs of a controller's drives, and keeps its pages
 * in step with which drives are selected. DrivesContext owns the WizardDialog and its two fixed
 * pages. When the drive page activates, it scans the controller into ModuleInfo and DriveInfo
 * objects, and every drive starts selected. Each change to a drive's IsSelected is seen by its
 * ModuleInfo and by DrivesContext, which rebuilds one editor per module Id that has selected
 * drives and inserts each editor's page between the drive page and the final page. The final page
 * calls ApplyAllChanges, and cancelling warns before unsaved editor changes are discarded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Jalvador.SharedLibrary;
using MessageBox = Jalvador.SharedLibrary.MPMessageBox;
using MessageBoxButton = Sid.Windows.Controls.TaskDialogButton;
using MessageBoxResult = Sid.Windows.Controls.TaskDialogResult;

namespace Jalvador.MotionPerfect
{
    public class ModifyStartupProgramWizard
    {
        /// <summary>
        /// The returned dialog is the caller's only handle; the DrivesContext behind it stays
        /// reachable through the pages that hold it as their DataContext.
        /// </summary>
        public static WizardDialog CreateWizardDialog(IStartupProgramEditHelper startupProgramEditHelper, IController controller)
        {
            var dc = new DrivesContext(startupProgramEditHelper, controller);
            return dc.Wizard;
        }

        public class ModuleInfo : NotifyPropertyChangedBase
        {
            public ControllerModule Module { get; private set; }
            public string Description { get; private set; }
            private List<DriveInfo> _driveInfos = new List<DriveInfo>();

            /// <summary>
            /// True when at least one of the module's drives is selected, so a module with no
            /// drives reads false. Setting it writes the same value to every drive, and each drive
            /// that actually changes raises its own notification.
            /// </summary>
            public bool IsSelected
            {
                get { return _driveInfos.Any(di => di.IsSelected); }
                set
                {
                    foreach (var di in _driveInfos) di.IsSelected = value;
                }
            }

            public List<DriveInfo> DriveInfos { get { return _driveInfos; } }

            public ModuleInfo(ControllerModule module)
            {
                Module = module;
                if (module == null) throw new ArgumentNullException("module");
                Description = string.Format(
                    LocalResources.StringTable.Str_0_ModuleOnSlot_1_, module.ShortName, module.Slot);
            }

            public DriveInfo AddDrive(IIntelligentDrive drive)
            {
                if (drive == null) throw new ArgumentNullException("drive");
                // A drive is accepted only if its Parent is this module's Control object, so a
                // ModuleInfo never lists another module's drives.
                if (drive.Parent != Module.Control)
                    throw new ArgumentException(LocalResources.StringTable.StrDriveIsNotConnectedTheSameModule, "drive");
                var di = new DriveInfo(drive, this);
                // The module forwards each drive's IsSelected change as its own, so bindings on
                // the aggregate IsSelected stay current.
                di.PropertyChanged += OnDriveInfo_PropertyChanged;
                _driveInfos.Add(di);
                return di;
            }

            private void OnDriveInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "IsSelected")
                {
                    NotifyPropertyChanged("IsSelected");
                }
            }
        }

        public class DriveInfo : NotifyPropertyChangedBase
        {
            public ModuleInfo ModuleInfo { get; private set; }
            public IIntelligentDrive Drive { get; private set; }
            /// <summary>
            /// Drives start selected, so after the scan every usable drive is included until the
            /// user clears it.
            /// </summary>
            private bool _isSelected = true;

            public bool IsSelected
            {
                get { return _isSelected; }
                set
                {
                    // Notifying only on a real change stops DrivesContext from rebuilding editors
                    // when a value is rewritten unchanged, for example when ModuleInfo.IsSelected
                    // sets all drives to a value some already have.
                    if (_isSelected == value) return;
                    _isSelected = value;
                    NotifyPropertyChanged("IsSelected");
                }
            }

            public DriveInfo(IIntelligentDrive drive, ModuleInfo moduleInfo)
            {
                Drive = drive;
                ModuleInfo = moduleInfo;
            }
        }

        public class DrivesContext : NotifyPropertyChangedBase
        {
            private IController _controller;
            private IStartupProgramEditHelper _startupProgramEditHelper;
            private WizardDialog _wizard;
            private ModifyStartupProgramWizardPage_SelectDrives _drivesPage;
            private ModifyStartupProgramWizardPage_FinalConfirm _finalPage;

            public WizardDialog Wizard
            {
                get { return _wizard; }
            }

            private List<ModuleInfo> _moduleInfos = new List<ModuleInfo>();

            private List<ModuleInfo> ModuleInfos
            {
                get { return _moduleInfos; }
            }

            private ObservableCollectionEx<DriveInfo> _driveInfos = new ObservableCollectionEx<DriveInfo>();

            public ObservableCollectionEx<DriveInfo> DriveInfos
            {
                get { return _driveInfos; }
            }

            public bool AnyDriveSelected
            {
                get { return _driveInfos.Any(di => di.IsSelected); }
            }

            private List<IStartupProgramEditor> _editors = new List<IStartupProgramEditor>();

            public List<IStartupProgramEditor> Editors
            {
                get { return _editors; }
            }

            public DrivesContext(IStartupProgramEditHelper startupProgramEditHelper, IController controller)
            {
                _startupProgramEditHelper = startupProgramEditHelper;
                _controller = controller;
                // The drive page is added before the final page; PopulateEditors relies on this
                // order and places editor pages in the gap between them.
                _wizard = new WizardDialog();
                _wizard.Cancel += OnCancel;
                _wizard.Width = 800;
                _wizard.Height = 600;
                _wizard.Title = LocalResources.StringTable.StrModifySTARTUPProgram;
                _drivesPage = new ModifyStartupProgramWizardPage_SelectDrives(_wizard, this);
                _wizard.AddPage(_drivesPage);
                _finalPage = new ModifyStartupProgramWizardPage_FinalConfirm(_wizard, this);
                _wizard.AddPage(_finalPage);
            }

            public void PopulateDrives()
            {
                // Once both lists have entries the scan is skipped, so revisiting the drive page
                // keeps the existing selections and editors.
                if (_moduleInfos.Any() && _driveInfos.Any()) return;
                // The scan runs through CancelableOperation with a fresh communications context,
                // which is passed to every Initialize call.
                CancelableOperation.ExecuteInThread<Jalvador.CommunicationsLibrary.SimpleCommunicationsContext>(oc =>
                {
                    CancelableOperation.Progress.LogMessage(LocalResources.StringTable.StrInitializingDrives___);
                    foreach (var module in _controller.Modules)
                    {
                        if (module.StaticData.ControlsDrives)
                        {
                            var mc = module.Control;
                            // IsInitialized is compared with true, so any other value triggers
                            // initialization, and the later check admits only controls that really
                            // reached true.
                            if (mc.IsInitialized != true)
                            {
                                mc.Initialize(false, false, oc);
                            }
                            // A module is listed only if its control initialized, allows STARTUP
                            // modification and has at least one child. Children that are not
                            // IIntelligentDrive are skipped below, and drives that fail to
                            // initialize are dropped while the module stays listed.
                            if (mc.IsInitialized == true && mc.CanModifySTARTUP && mc.Children != null && mc.Children.Count() > 0)
                            {
                                var mi = new ModuleInfo(module);
                                _moduleInfos.Add(mi);
                                foreach (var drive in mc.Children.OfType<IIntelligentDrive>())
                                {
                                    if (drive.IsInitialized != true)
                                    {
                                        drive.Initialize(false, false, oc);
                                    }
                                    if (drive.IsInitialized == true)
                                    {
                                        var di = mi.AddDrive(drive);
                                        // DrivesContext and the ModuleInfo both listen to the same
                                        // DriveInfo, so a single checkbox change updates the
                                        // module aggregate and triggers an editor rebuild.
                                        di.PropertyChanged += OnDriveInfo_PropertyChanged;
                                        DriveInfos.Add(di);
                                    }
                                }
                            }
                        }
                    }
                }, new Jalvador.CommunicationsLibrary.SimpleCommunicationsContext(), 500);
                // The first build passes false and starts from an empty cache, so every editor is
                // newly created.
                PopulateEditors(false);
            }

            private void OnDriveInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "IsSelected")
                {
                    NotifyPropertyChanged("AnyDriveSelected");
                    // Every selection change rebuilds the editors and pages but reuses existing
                    // editor objects, so they come back with whatever state they hold.
                    PopulateEditors(true);
                }
            }

            /// <summary>
            /// Holds editors set aside during rebuilds. An editor whose module Id has no selected
            /// drive waits here and is handed back if those drives are selected again.
            /// </summary>
            private List<IStartupProgramEditor> _editorsCache = new List<IStartupProgramEditor>();

            private void PopulateEditors(bool reuseCached)
            {
                // When reusing, the current editors move to the cache before _editors is cleared;
                // otherwise the cache is emptied so no old editor survives.
                if (reuseCached)
                    _editorsCache.AddRange(_editors);
                else
                    _editorsCache.Clear();
                _editors.Clear();
                var idx = _wizard.IndexOfPage(_drivesPage) + 1;
                // Removes every page between the drive page and the final page. Example: drive
                // page at 0, editor pages at 1 and 2, final page at 3 gives idx 1, and page 1 is
                // removed twice until the final page sits at 1.
                while (_wizard.IndexOfPage(_finalPage) > idx)
                    _wizard.RemovePage(idx);
                // Grouping by Module.Id yields one editor per Id, shared by all listed modules
                // with that Id, and groups keep the order in which modules were scanned.
                var moduleInfoGroupings = _moduleInfos.GroupBy(mi => mi.Module.Id);
                foreach (var moduleInfoGrouping in moduleInfoGroupings)
                {
                    // A group gets no editor if it has no selected drive, no registered
                    // descriptor, or a descriptor that creates no editor.
                    if (!moduleInfoGrouping.Any(mi => mi.IsSelected)) continue;
                    var moduleId = moduleInfoGrouping.Key;
                    var moduleDescriptor = ModuleDescriptorRegistry.SafeGetDescriptor(moduleId);
                    if (moduleDescriptor == null) continue;
                    IStartupProgramEditor editor = null;
                    if (reuseCached)
                    {
                        // A reused editor is taken out of the cache so it cannot be matched twice.
                        editor = _editorsCache.FirstOrDefault(e => e.ModuleId == moduleId);
                        if (editor != null) _editorsCache.Remove(editor);
                    }
                    if (editor == null)
                        editor = moduleDescriptor.CreateStartupProgramEditor(_wizard, _startupProgramEditHelper);
                    if (editor == null) continue;
                    // Only the selected drives of all modules in the group are handed over. If the
                    // editor rejects them, it is kept neither in _editors nor in the cache.
                    if (!editor.AssignDrivesForProcessing(
                        moduleInfoGrouping.SelectMany(
                            mi => mi.DriveInfos,
                            (mi, di) => new { mi, di })
                        .Where(a => a.di.IsSelected)
                        .Select(a => a.di.Drive)
                        )) continue;
                    _editors.Add(editor);
                    var wp = editor.WizardPage;
                    // Each page goes in at idx, which then advances, so editor pages appear in
                    // group order ahead of the final page.
                    if (wp != null) _wizard.InsertPage(wp, idx++, false);
                }
            }

            public void ApplyAllChanges()
            {
                // Applies only the editors currently in _editors, in page order; editors waiting
                // in the cache are not applied.
                foreach (var ed in _editors) ed.ApplyChanges();
            }

            private void OnCancel(object sender, CancelEventArgs e)
            {
                // The final page sets DialogResult to true after it applies the changes, so
                // closing at that point needs no warning.
                if (Wizard.DialogResult == true) return;

                // If no editor reports changes, the wizard closes without asking.
                if (!_editors.Any(ed => ed.HasChanges))
                {
                    return;
                }

                var mr = MessageBox.Show(
                    MessageBox.Outlook.Warning, Wizard, LocalResources.StringTable.StrModifySTARTUPProgram,
                    LocalResources.StringTable.StrWARNINGAllChangesWillBeDiscarded___, MessageBoxButton.YesNo,
                    MessageBoxResult.No);

                // The warning defaults to No, and any answer other than Yes cancels the close.
                e.Cancel = mr != MessageBoxResult.Yes;
            }

            public int CurrentModule
            {
                get { return _currentModule; }
                set
                {
                    if (_currentModule == value) return;
                    _currentModule = value;
                    NotifyPropertyChanged("CurrentModule");
                }
            }

            private int _currentModule;
        }
    }
}
