/*
 * Represents an IEC library: a project item that has no executable path and is not runnable, but
 * whose library status and edits affect the IECTask items in the same project that depend on it.
 * The library flag is written in two places, a database property and a K5.LIB file in the project
 * folder. Creating, renaming, deleting, re-flagging and dirtying the library each walk
 * Project.Items for tasks that depend on this library, then rewrite or mark those tasks. Metadata
 * is an XML file with one root element that holds only bookmarks. Database work goes through DBSrv
 * with this item's DbClient.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;

using Jalvador.SharedLibrary;
using Jalvador.PlugIns.IECProjectProvider.Internal;
using Jalvador.PlugIns.IECProjectProvider.Properties;

using Jalvador.CommunicationsLibrary;
namespace Jalvador.PlugIns.IECProjectProvider.IEC61331
{
    public class IECLibrary : IECProject
    {
        #region Public Properties

        public const string IECItemType                         = "IECLIB";

        #endregion
        #region Public Interface

        public IECLibrary(IProject project, ProgramStorage_t? storage, string name)
            : base(project, storage, name) { }

        public static string FormatLibName(string libName)
        {
            // Builds the "|_" form of a library name. For example, "Motors" becomes "|_Motors".
            return string.Format("|_{0}", libName);
        }

        public string LibName
        {
            get { return FormatLibName(DisplayName); }
        }

        public static string ExtractLibName(string libPath)
        {
            // Null or empty input gives an empty string, not null.
            if (string.IsNullOrEmpty(libPath))
                return string.Empty;
            // Trims '|' and '_' from both ends, then whitespace, so "|_Motors" gives back
            // "Motors". Leading or trailing underscores in the name itself are removed as well, so
            // "|_Lib_" gives "Lib".
            return libPath.Trim('|', '_').Trim();
        }

        public override bool IsEditable { get { return true; } }
        
        public override string IECExecutablePath { get { return string.Empty; } }
        
        public override bool IsRunnableType { get { return false; } }
        /// <summary>
        /// The getter always reports true; the setter's value only controls what is written to the
        /// database.
        /// </summary>
        public override bool IsLibrary
        {
            get
            {
                return true;
            }
            set
            {
                //We don't want a file in the zip since a typical |_ item has no content at all,
                //So we store this info in the DB
                DBSrv.SetProperty(DbClient, ProjectID, ProjectID, 10u, (value) ? "LIB" : null);

                //For Dependency checking purposes, we want create a special file in case we don't 
                //know a project is of type library from the DB (this happens when we try to connect in simulation mode).
                try
                {
                    // create a file in the project folder that flags this project as library
                    string flagfilepath = System.IO.Path.Combine(IECProjectPath, "K5.LIB");
                    // Creates or overwrites the flag file. Any exception here is swallowed, so the
                    // notify, clean, dependency and upload steps below still run.
                    using (StreamWriter sw = File.CreateText(flagfilepath))
                    {
                        sw.WriteLine("K5Lib");
                    }
                }
                catch (Exception)
                {
                    //Compat tests will fail eventually.
                } 

                // After notifying, the setter cleans the build output, removes this library from
                // every dependent task's list, and marks the project for re-zipping and upload.
                NotifyPropertyChanged("IsLibrary");

                //When the user changes the library flag, all program must be revalidated.
                Cmp.CleanProject(IECProjectPath);
                
                //Dependent projects must be validated after this change.
                UpdateDependentProjects(true); //Remove the dependency
                //Files need to be re-transfered/ re-zipped
                FileNeedsZipping = true;
                FileNeedsUpload = true;
            }
        }

        public override string ItemType { get { return IECItemType; } }

        public override bool CreateContent()
        {
            try
            {
                // Order matters. Content is created and loaded from IECProjectPath first. Then the
                // library flag is set, which writes the database property and flag file, cleans
                // the build and updates dependents. After that come the predefined objects,
                // SetDirty, and packing into ProjectFolder.
                ProjectIO.CreateContent(this);
                LoadExisting(IECProjectPath);
                IsLibrary = true;
                AddPredefinedObjects();
                this.SetDirty();
                ProjectIO.PackContent(this.ProjectFolder, this);
            }
            catch (Exception ex)
            {
                // Any failure is logged and rethrown as ProjectItemLoadFailedException, so true is
                // returned only on success.
                Logger.LogMessage(LogMessageType.Error, ex.Message);
                throw new ProjectItemLoadFailedException(this, ex.Message);
            }
            return true;
        }
        public override void SaveAsXml(System.Xml.XmlWriter sw)
        {
            //noop, we don't have something to write here.
        }
        public override void LoadFromXml(System.Xml.XmlElement element)
        {
            //noop, we don't have something to write here.
        }

        public override void SynchronizeMetadata(IController c, ProjectItemSyncAction action) 
        { 
            // The work runs in the UI context. If Dispatcher is null, nothing runs at all,
            // including the compatibility check.
            Dispatcher?.ExecuteInUIContext(() =>
            {
                // Every action except ObjectLoaded runs the compatibility check. Actions not
                // listed in the switch get only that check.
                if (action != ProjectItemSyncAction.ObjectLoaded)
                    this.PerformCompatibilityCheck(c);

                switch (action)
                {
                    case ProjectItemSyncAction.Renamed:
                    case ProjectItemSyncAction.CleanBuild:
                        this.SaveMetadata();
                        break;
                    // PreCompatScan and CopyToController clear bookmarks before saving, so the
                    // saved metadata holds no bookmarks.
                    case ProjectItemSyncAction.PreCompatScan:
                        this.Bookmarks.Clear();
                        this.SaveMetadata();
                        break;
                    case ProjectItemSyncAction.CopyToController:
                        this.Bookmarks.Clear();
                        this.SaveMetadata();
                        break;
                }
            });
        }

        public override void RemoveItem(ISubItem item, bool deleteLocalFiles)
        {
            // A protected library rejects all removals. Only ProjectItemProgram items are deleted;
            // other item types are ignored.
            if (this.IsProtected)
                throw new ApplicationException(Localizable.StrItemIsProtected);

            ProjectItemProgram p = item as ProjectItemProgram;
            if (p != null)
                DeleteProgram(p);
        }

        public override void RenameContent(string newName)
        {
            // Null or whitespace-only names throw.
            if (newName == null || newName.Trim().Length == 0)
                throw new ArgumentException("newName");

            // The name comparison ignores case, so renaming "Motors" to "MOTORS" returns without
            // doing anything.
            if (string.Compare(DisplayName, newName, true) == 0)
                return; //No renaming needed here

            UserCancelEventArgs e = new UserCancelEventArgs();
            //We don't user the +Check methods here because they won't pass due to content conflicts
            PrepareForProjectCheck(e);

            // If preparation for the project check sets Cancel, the rename stops before anything
            // is changed.
            if (e.Cancel)
                return;//End here

            // The old name and paths are captured before SetDisplayName. They are needed for
            // rollback and for deleting the old files afterwards.
            string oldName = ItemName;
            string oldFile = this.FileNameAndPath;
            string oldMetaData = this.MetadataFilePath();

            //get the list of project that depends on this one
            Dictionary<IECTask, List<IECLibrary>> dependency = new Dictionary<IECTask, List<IECLibrary>>();
            //finds the dependencies of all the tasks.
            foreach (IECTask tt in Project.Items.OfType<IECTask>())
            {
                // Each dependent task's library list is recorded before the rename, so it can be
                // set again on the task after the renamed files are written.
                if (tt.IsDependentUpon(this))
                {
                    List<IECLibrary> tdependencies = tt.GetLibraryDependencies().ToList();
                    dependency.Add(tt, tdependencies);
                }
            }

            this.SetDisplayName(newName);
            // The database rename uses IECProjectPath as it stands after the display name changed.
            DBSrv.RenameProject(this.DbClient, this.ItemID, this.IECProjectPath);

            try
            {
                this.FileNeedsZipping = true;
                this.SaveContentTo(this.ProjectFolder);
                this.FileNeedsUpload = true;
            }
            catch (Exception ex)
            {
                //Revert to old
                this.SetDisplayName(oldName);
                // On a save failure, the display name and database path are put back before the
                // wrapped exception is thrown. The old files are then kept.
                DBSrv.RenameProject(this.DbClient, this.ItemID, this.IECProjectPath);

                throw new ApplicationException(string.Format(Localizable.FailedToRename_X, ex.Message), ex);
            }
            // The old content and metadata files are deleted only after the save under the new
            // name succeeded.
            ProjectIO.DeleteFileObjectNoExceptions(oldFile);
            ProjectIO.DeleteFileObjectNoExceptions(oldMetaData);

            //Restore dependencies
            foreach (IECTask tt in dependency.Keys)
            {
                tt.SetLibraryDependencies(dependency[tt]);
            }
        }

        public override void OnDelete() 
        {
            //get the list of project that depends on this one
            bool prj_lib_InUse = false;
            //finds the dependencies of all the tasks.
            foreach (IECTask tt in Project.Items.OfType<IECTask>())
            {
                // The search stops at the first dependent task. The message only informs the user;
                // deletion is not blocked.
                if (tt.IsDependentUpon(this))
                {
                    prj_lib_InUse = true;
                    break;
                }
            }
            //Display message
            if (prj_lib_InUse == true)
            {
                MPMessageBox.Show(MPMessageBox.Outlook.Information, System.Windows.Window.GetWindow(this.MainWindow as System.Windows.DependencyObject), Localizable.StrDelete, Localizable.StrThisProjectIsInUse);
            }

            // Removes this library from every dependent task's list.
            UpdateDependentProjects(true);            
        }

        public override void SaveContents(string path)
        {
            // Saves metadata first, then each attached control's contents, then the project in the
            // database.
            SaveMetadata(path);
            foreach (var c in AttachedControls)
                c.SaveContents();
            DBSrv.SaveProject(this.DbClient, this.ProjectID);
        }

        internal override IProjectItemDescriptor GetDescriptor()
        {
            return IECControllerItemFactory.IECLibraryItemDescriptor.Instance;
        }

        protected override void RemoteState_PropertyChanged(object sender, PropertyChangedEventArgs e) { }

        public override void UpdateLibraries(bool force)
        {
            // The existing library dependencies are cleared before the base class updates
            // libraries.
            ClearLibraryDependencies();
            base.UpdateLibraries(force);
        }

        protected override void OnProjectLoaded()
        {
            //noop
        }

        public override void UpdateControlState(Controls.K5ControlBase control)
        {
            control.UpdateControlStateForLibrary(this);
        }

        protected override void LoadMetadata()
        {
            // With no project path, there is no metadata file to locate, so nothing is loaded.
            if (string.IsNullOrEmpty(IECProjectPath))
                return;

            string metaFilePath = MetadataFilePath();

            if (File.Exists(metaFilePath))
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(metaFilePath);

                    foreach (XmlElement e in doc.ChildNodes.OfType<XmlElement>())
                    {
                        // Only top-level elements named s_keyIECRoot are read for bookmarks. A
                        // load or parse error is logged and not rethrown.
                        if (string.Compare(s_keyIECRoot, e.Name) == 0)
                            LoadBookmarks(e);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogMessage(LogMessageType.Error, ex.Message);
                }
            }
        }

        protected override void SaveMetadata(string path = null)
        {
            try
            {
                // FileMode.Create overwrites any existing file. Errors are logged and not
                // rethrown, so callers cannot tell that the save failed.
                string mdFile = MetadataFilePath(path);
                using (FileStream fs = new FileStream(mdFile, FileMode.Create, FileAccess.ReadWrite))
                using (XmlTextWriter xw = new XmlTextWriter(fs, Encoding.UTF8))
                {
                    xw.Formatting = Formatting.Indented;
                    xw.Indentation = 4;

                    xw.WriteStartDocument();
                    xw.WriteStartElement(s_keyIECRoot);
                    this.SaveBookmarks(xw);
                    xw.WriteEndElement();
                    xw.WriteEndDocument();

                }
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Error, ex.Message);
            }
        }

        internal override void UpdateDependentProjects(Boolean removeDependencyOnThis)
        {
            //update the dependenced projects
            foreach (IECTask tt in Project.Items.OfType<IECTask>())
            {
                if (tt.IsDependentUpon(this))
                {
                    // With removeDependencyOnThis false, each dependent task gets its own list set
                    // back unchanged.
                    List<IECLibrary> tdependencies = tt.GetLibraryDependencies().ToList();
                    if(removeDependencyOnThis)
                        tdependencies.Remove(this);

                    tt.SetLibraryDependencies(tdependencies);
                }
            }
        }

        /// <summary>
        /// Marks this library for zipping and upload. It then calls SetDirty on each task that
        /// depends on it.
        /// </summary>
        internal override void SetDirty()
        {
            this.FileNeedsUpload = true;
            this.FileNeedsZipping = true;
            //Cascade recursively dependents
            this.MarkDependentProjectsDirty();
        }
        private void MarkDependentProjectsDirty()
        {
            foreach (IECTask tt in Project.Items.OfType<IECTask>())
            {
                if (tt.IsDependentUpon(this))
                {
                    tt.SetDirty();
                }
            }
        }
        public override void ConnectIfNeeded(bool outputProgress)
        {
            //noop
        }

        public void CleanBuildResult()
        {
            // Cleans the build output only. It skips the database, flag-file and dependent-task
            // steps that the IsLibrary setter performs.
            Cmp.CleanProject(IECProjectPath);
        }

        #endregion
        #region Fields

        internal static readonly string FixedSuffix             = ".IECLIB";

        #endregion
    }
}
