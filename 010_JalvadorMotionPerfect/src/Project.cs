/*
 * Keeps a project's items (programs and other item types) in an observable collection and
 * optionally links each item to a connected controller's matching remote state. It loads either a
 * legacy INI-style .prj file or the XML .mpv3prj format, and saves to XML, to INI, to a folder or
 * to a zip archive. Collection-changing handlers on Programs and on the controller's RemoteStates
 * keep each item's RemoteState link current and dispose items as they leave the collection.
 * Setting FileName opens a read handle on the project file, and Reset, which LoadFromFile calls
 * first, clears items, names and backups. Backups are kept in a Backup subfolder and can be
 * skipped when the project CRC is unchanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

using Sid.Windows.Controls;

using ICSharpCode.SharpZipLib.Zip;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Project maintains a collection of programs - each program is identified as an item in a list.
    /// A project may optionally be setup to connect to a controller.
    /// </summary>
    public class Project : NotifyPropertyChangedBase, IProject, IDisposable
    {
        #region Member Variables
        /// <summary>
        /// INI section and key names read by LoadFromPRJ and written by SaveToPRJ;
        /// s_snameController also serves as the property-change name for Controller.
        /// </summary>
        internal const string s_keyType = "Type";
        internal const string s_snameController = "Controller";
        internal const string s_snamePrograms = "Programs";
        internal const string s_snameProgType = "ProgramType";
        internal const string s_snameProgAutorun = "AutoRun";
        internal const string s_snameProgCRC = "ProgramCRC";
        internal const string s_snameRunOnProccess = "RunOnProcess";
        internal const string s_snameIO_Description = "IO_Description";
        internal const string s_snameHideDigitalIOBank = "HideDigitalIOBank";

        /// <summary>
        /// Version written by SaveAsXml. LoadFromXml rejects a larger on-disk version and treats a
        /// smaller one as not up to date, which leaves the project dirty after loading.
        /// </summary>
        internal const uint CurrentProjectFileVersion = 1;
        /// <summary>
        /// Element and attribute names of the XML project format, shared by SaveAsXml, LoadFromXml,
        /// LoadProjectItemFromXml and GetProjectCRC.
        /// </summary>
        internal const string _keyProjectVersion = "Version";
        internal const string _keyProject = "Project";
        internal const string _keyProductID = "ProductId";
        internal const string _keyProductName = "ProductName";
        internal const string _keyProjectEncryptionType = "Encryption";
        internal const string _keyItems = "Items";
        internal const string _keyEnvironment = "Environment";
        internal const string _keyItem = "Item";
        internal const string _keyItemType = "Type";
        internal const string _keyItemName = "Name";
        internal const string _keyItemStorage = "Storage";

        /// <summary>
        /// Each extension is applied to "&lt;folder&gt;\&lt;folder name&gt;" by
        /// CleanUpProjectFolder in DeleteProjectFiles mode to remove the project file and its
        /// sibling files.
        /// </summary>
        private static string[] _projectRelatedFileExtensions = new string[] { ".mpv3prj", ".mpv3ic", ".mpv3rc", ".mpv3dlt", ".prj" };
        #endregion

        #region prj file
        /// <summary>
        /// Imports a legacy INI project: the Controller section gives the product, the Programs
        /// section lists item names, and the optional ProgramType, AutoRun, ProgramCRC and
        /// RunOnProcess sections give per-item settings keyed by item name. A missing Controller or
        /// Programs section, or a missing Type key, throws ProjectLoadException. Items are added to
        /// Programs without creating content or uploading anything.
        /// </summary>
        private void LoadFromPRJ(string fileName, ProjectLoadFailureHandler failureHandler)
        {
            string projPath = Path.GetDirectoryName(fileName);
            INIFile iniFile = new INIFile(fileName);

            // An INI file carries no version number, so the on-disk version is recorded as 0.
            ProjectFileVersionOnDisk = 0;

            Dictionary<string, string> section = iniFile.GetSection(s_snameController);
            if (section == null)
                throw new ProjectLoadException(string.Format(StringTable.StrMissingSection_0_, s_snameController));

            string sType;
            if (!INIFile.TryGetValue(section, s_keyType, out sType))
                throw new ProjectLoadException(string.Format(StringTable.StrMissingElementInSection_0_1_, s_snameController, s_keyType));

            ProductName = sType;
            // The pattern allows leading whitespace and is not anchored, so "MC123" or " mc123"
            // gives group "123" and ProductId 123. With no match ProductId keeps its current
            // value, which is 0 after the Reset in LoadFromFile.
            Regex regCt = new System.Text.RegularExpressions.Regex(@"\s*MC(\d+)", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
            Match match = regCt.Match(sType);
            if (match.Success)
            {
                int nProdId = 0;
                // If parsing fails, for example on a digit run too long for int, nProdId stays 0
                // and ProductId becomes 0.
                int.TryParse(match.Groups[1].Value, out nProdId);
                ProductId = nProdId;
            }

            section = iniFile.GetSection(s_snamePrograms);
            if (section == null)
                throw new ProjectLoadException(string.Format(StringTable.StrMissingSection_0_, s_snamePrograms));

            // These four sections are optional, so each may be null; every lookup below checks for
            // null before using it.
            Dictionary<string, string> progTypeSection = iniFile.GetSection(s_snameProgType);
            Dictionary<string, string> autorunSection = iniFile.GetSection(s_snameProgAutorun);
            Dictionary<string, string> encryptionCRC = iniFile.GetSection(s_snameProgCRC);
            Dictionary<string, string> processAffinity = iniFile.GetSection(s_snameRunOnProccess);

            foreach (KeyValuePair<string, string> pair in section)
            {
                // Only keys beginning with "Program" (a case-sensitive comparison) and having a
                // non-empty value name an item; all other keys in the section are skipped.
                if (!pair.Key.StartsWith("Program") || string.IsNullOrEmpty(pair.Value))
                    continue; //Key was not found

                string projItem = pair.Value.Trim();

                int nType;
                // The type comes from the ProgramType section when it holds a parseable number for
                // this item. Otherwise the files next to the project are probed in a fixed order
                // and the first existing extension decides, so an item that has both a .bas and a
                // .txt file is treated as basic.
                if (progTypeSection == null || !INIFile.TryGetValue(progTypeSection, projItem, out nType))
                { 
                    //Add check to find correct type 
                    string fullPath = Path.Combine(projPath, projItem);
                    if (File.Exists(Path.ChangeExtension(fullPath, ".bas")))
                        nType = (int)ProgramType_t.basic;
                    else if (File.Exists(Path.ChangeExtension(fullPath, ".txt")))
                        nType =(int)ProgramType_t.textFile;
                    else if (File.Exists(Path.ChangeExtension(fullPath, ".enc")))
                        nType = (int)ProgramType_t.encryptedBasic;
                    else if (File.Exists(Path.ChangeExtension(fullPath, ".gco")))
                        nType = (int)ProgramType_t.GCode;
                    else if (File.Exists(Path.ChangeExtension(fullPath, ".iec")))//File ext is iec
                    {
                        // An .iec item is offered to the failure handler. With no handler, or a
                        // handler that returns true, the item is skipped; a handler that returns
                        // false cancels the whole load with OperationCanceledException.
                        if (failureHandler == null || failureHandler.ProjectItemLoadFailureHandler(this, projItem, ProgramType_t.iecProgram, string.Format(StringTable.StrProgramXHasNoMeaning, projItem)))
                            continue;
                        throw new OperationCanceledException(); //canceled
                    }
                    else
                    {
                        // No recognised file next to the project means the item's type cannot be
                        // determined, and the load stops.
                        throw new ProjectLoadException(string.Format(StringTable.StrProgramXIsOfUnknownType, projItem));
                    }
                }

                ProgramType_t type = (ProgramType_t)(nType);

                // GCode items are stored as text files, so every type later written by SaveToPRJ
                // for them is textFile.
                if (type == ProgramType_t.GCode)
                    type = ProgramType_t.textFile;

                // Content is not created and nothing is sent to the controller at this point. A
                // name that matches an existing item, ignoring case, throws from CreateAndAddItem.
                Program prog = CreateAndAddItem(projItem, type, null, false, true) as Program;

                // The result is null when the descriptor creates an item that is not a Program;
                // such an item stays in the project but receives none of the settings below.
                if (prog != null)
                {
                    // An item without an AutoRun entry gets 0. nType is reused here as a scratch
                    // value for the parsed setting.
                    if (autorunSection != null && INIFile.TryGetValue(autorunSection, prog.ItemName, out nType))
                    {
                        prog.AutorunProcess = nType;
                    }
                    else
                        prog.AutorunProcess = 0;

                    //Encryption CRC
                    ushort crc = 0;
                    // Encrypted types must have both the ProgramCRC section and an entry for the
                    // item, or the load fails; non-encrypted items get a CRC of 0.
                    if (prog.Type.IsEncrypted())
                    {
                        if (encryptionCRC == null)//There should be an entry for each encrypted program in the project
                            throw new ProjectLoadException(string.Format(StringTable.StrMissingSection_0_, s_snameProgCRC));
                         
                        if (!INIFile.TryGetValue(encryptionCRC, prog.ItemName, out crc))
                            throw new ProjectLoadException(string.Format(StringTable.StrMissingElementInSection_0_1_, s_snameProgCRC, prog.ItemName));
                    }
                    prog.EncryptionCRC = crc;

                    // Process affinity is set only when an entry exists; otherwise the item keeps
                    // whatever value it already has.
                    if (processAffinity != null && INIFile.TryGetValue(processAffinity, prog.ItemName, out nType))
                    {
                        prog.ProcessAffinity = nType;
                    }
                }
            }

            Dictionary<string, string> ioSection = iniFile.GetSection(s_snameIO_Description);
            Dictionary<string, string> hideIOBanksSection = iniFile.GetSection(s_snameHideDigitalIOBank);
            // The conversion runs when either section exists, and each converter receives its own
            // section, which may still be null.
            if (ioSection != null || hideIOBanksSection != null)
            {
                DigitalIOControl.PRJInfoToXML(ImportedToolContents, hideIOBanksSection);
                Controller.PRJInfoToXML(ImportedRemoteContents, ioSection);
            }
        }
        /// <summary>
        /// Save the current project to file
        /// </summary>
        /// <param name="filename">Must be a fully qualified path</param>
        public void SaveToPRJ(string filename)
        {
            try
            {
                string path = Path.GetDirectoryName(filename);

                CreateProjectFolder(filename, FolderCleanupMode.DeleteAllFiles);

                // A deferred LINQ query that is enumerated twice: once to build the sections and
                // once to save content.
                IEnumerable<Program> programs = Programs.OfType<Program>();
                INIFile iniFile = new INIFile();

                var controller = new Dictionary<string, string>();
                iniFile.Sections[s_snameController] = controller;
                controller[s_keyType] = Controller.ProductName;

                var programsSection = new Dictionary<string, string>();
                iniFile.Sections[s_snamePrograms] = programsSection;

                var progType = new Dictionary<string, string>();
                iniFile.Sections[s_snameProgType] = progType;
                var progAutorun = new Dictionary<string, string>();
                iniFile.Sections[s_snameProgAutorun] = progAutorun;
                Dictionary<string, string> progCRC = null;
                Dictionary<string, string> progProcessAff = null;
                int i = 0;
                foreach (Program prog in programs)
                {
                    // Keys are numbered with two digits in save order: Program00, Program01 and so
                    // on; the 101st item gets "Program100".
                    string item = string.Format("Program{0:D2}", i++);

                    programsSection[item] = prog.ItemName;
                    // Types are written as their integer values, which LoadFromPRJ reads back
                    // through its ProgramType lookup.
                    progType[prog.ItemName] = ((int)prog.Type).ToString();
                    progAutorun[prog.ItemName] = (prog.AutorunProcess).ToString();

                    if (prog.Type.IsEncrypted())
                    {
                        // The ProgramCRC section is created only when at least one encrypted
                        // program exists, matching LoadFromPRJ, which requires the section only
                        // for encrypted items.
                        if (progCRC == null)
                        {
                            progCRC = new Dictionary<string, string>();
                            iniFile.Sections[s_snameProgCRC] = progCRC;
                        }
                        progCRC[prog.ItemName] = prog.EncryptionCRC.ToString();
                    }

                    // An affinity of -1 is not written, so the RunOnProcess section exists only if
                    // some program has another value.
                    if (prog.ProcessAffinity != -1)
                    {
                        if (progProcessAff == null)
                        {
                            progProcessAff = new Dictionary<string, string>();
                            iniFile.Sections[s_snameRunOnProccess] = progProcessAff;
                        }
                        progProcessAff[prog.ItemName] = prog.ProcessAffinity.ToString();
                    }
                }

                // The INI file is written before the program files, so a failure while saving
                // content leaves the INI on disk.
                iniFile.Write(filename);

                foreach (Program prog in programs)
                {
                    prog.SaveContentTo(path);
                }
            }
            catch (CancelableOperationException)
            {//nothing to do, user canceled
            }
            catch (Exception ex)
            {
                throw new ApplicationException(string.Format(StringTable.ErrSaveProjectErrorX, ex.Message), ex);
            }
        } 
        #endregion

        #region Program Collection
        /// <summary>
        /// Creates a new program item
        /// </summary>
        /// <param name="name">The name of the program</param>
        /// <returns>The created program item</returns>
        private IProjectItem CreateProjectItem(string name, string projectItemType, ProgramStorage_t? storage)
        {
            if (string.IsNullOrEmpty(projectItemType))
                throw new ArgumentException("projectItemType");

            IProjectItemDescriptor descriptor = RegistryProjectItemDescriptors.GetDescriptorByType(projectItemType);
            if (descriptor == null)
                throw new ApplicationException(string.Format(StringTable.StrNoProjectItemCreatorRegisteredForItemType_0_, projectItemType));

            return CreateProjectItem(name, descriptor, storage);
            
        }

        /// <summary>
        /// Validates and builds a new item without adding it to Programs. The checks run in order:
        /// descriptor and name present, no existing item with the same name ignoring case, the
        /// descriptor accepts the name and storage, the name is not reserved for another
        /// descriptor, and the singleton rule. A null result from the descriptor throws.
        /// </summary>
        private IProjectItem CreateProjectItem(string name, IProjectItemDescriptor descriptor, ProgramStorage_t? storage)
        {
            if (descriptor == null)
                throw new ArgumentNullException("descriptor");
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("name");

            IProjectItem existingItem = FindItemByName<IProjectItem>(name); //See comments in ItemDescriptorBase.GetItemName
            if (existingItem != null)
                throw new ApplicationException(StringTable.ErrProgramWithSuchNameExists);
           
            if (!descriptor.IsDescriptorOfItem(name, descriptor.Type, storage))
                throw new ApplicationException(string.Format(StringTable.StrCannotCreateProjectItemOfType_0_WithName_1_, descriptor.ItemType, name));

            if (RegistryProjectItemDescriptors.IsNameReserved(name, descriptor))
                throw new ApplicationException(string.Format(StringTable.StrName_0_ReservedForDifferentTypeOfItem, name));

            ItemDescriptor.ThrowOnSingletoneCheck(descriptor, this);
            
            IProjectItem item = descriptor.CreateProjectItem(this, name, storage);
            if(item == null)
                throw new ApplicationException(string.Format(StringTable.StrCannotCreateProjectItemOfType_0_, descriptor.ItemType));

            return item;
        }

        /// <summary>
        /// Picks the descriptor from the name, type and storage, then calls the descriptor-based
        /// overload. The duplicate-name check here runs again inside CreateProjectItem.
        /// </summary>
        internal IProjectItem CreateAndAddItem(string name, ProgramType_t type, ProgramStorage_t? storage, bool createContent, bool addToProject)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("name");

            IProjectItem existingItem = FindItemByName<IProjectItem>(name); //See comments in ItemDescriptorBase.GetItemName
            if (existingItem != null)
                throw new ApplicationException(StringTable.ErrProgramWithSuchNameExists);

            IProjectItemDescriptor descriptor = RegistryProjectItemDescriptors.FindDescriptor(name, type, storage);
            if(descriptor == null)
                throw new ApplicationException(string.Format(StringTable.StrNoProjectItemCreatorRegisteredForItemWithName_0_Type_1_Storage_2_, name, type, storage));
            
             return CreateAndAddItem(name, descriptor, storage, createContent, addToProject);
        }
        public IProjectItem CreateAndAddItem(string name, IProjectItemDescriptor descriptor, ProgramStorage_t? storage)
        {
            return CreateAndAddItem(name, descriptor, storage, true, true);
        }
        /// <summary>
        /// Builds the item and, when createContent is set, creates its content and reconciles it
        /// with the controller. Without a remote state, created content is uploaded and synced, or
        /// else an empty item is created on the controller; an existing remote state of another
        /// type is rejected. Any exception disposes the new item and rethrows, so a failed item is
        /// never added.
        /// </summary>
        public IProjectItem CreateAndAddItem(string name, IProjectItemDescriptor descriptor, ProgramStorage_t? storage, bool createContent, bool addToProject)
        {
            IProjectItem item = CreateProjectItem(name, descriptor, storage);

            try
            {
                if (createContent)
                {
                    bool contentCreated = item.CreateContent();
                    // If dirty upload to controller so controller contains copy, and sync contextToRemoteState
                    if (Controller != null)
                    {
                        RemoteStateBase programRemoteState = Controller.FindRemoteStateForItem(item);
                        if (programRemoteState == null)
                        {
                            if (contentCreated) //upload to controller
                            {
                                if (!Controller.TransferToControllerAndSync(item, true))
                                    throw new ApplicationException(StringTable.StrFailedToTransferProjectItemToController);
                            }
                            else Controller.CreateItem(item.ItemName, item.Type);
                        }
                        else if (item.Type != programRemoteState.Type)
                            throw new ApplicationException(StringTable.StrProjectItemWithSameNameAlreadyExistsButDiffersInType);
                    }
                }
            }
            catch
            {
                if (item != null)
                    item.Dispose();
                throw;
            }

            // Adding to Programs raises CollectionChanging, and OnProgramsCollectionChanging links
            // the new item to its remote state.
            if (addToProject)
                AddItem(item);

            return item;
        }

        /// <summary>
        /// Mirrors an item that already exists on the controller: content is not created, so
        /// nothing is uploaded back.
        /// </summary>
        internal IProjectItem CreateItemFromRemoteState(IProjectItemRemoteState prs)
        {
            return CreateAndAddItem(prs.ItemName, prs.Descriptor, prs.Storage, false, true);
        }

        /// <summary>
        /// The requested name is normalised by the source item's descriptor, and the copy passes
        /// every CreateProjectItem check before content is copied. When both a controller and a
        /// source remote state exist, the copy is either uploaded (if its file needs upload) or
        /// copied on the controller directly. Content is then loaded and the item added last.
        /// </summary>
        public IProjectItem CopyItem(IProjectItem existingItem, string name, ProgramStorage_t storage)
        {
            IProjectItemDescriptor descriptor = existingItem.Descriptor;
            string copyItemName = descriptor.GetItemName(name); 
             
            IProjectItem newItem = CreateProjectItem(copyItemName, descriptor, storage);
            newItem.CopyContentFrom(existingItem);

            if (Controller != null && existingItem.RemoteState != null)
            {
                if (newItem.FileNeedsUpload)
                    Controller.TransferToControllerAndSync(newItem, true);
                else
                    Controller.CopyItem(existingItem.RemoteState, copyItemName, newItem.Storage, newItem.FileNameAndPath);
            }

            //LoadContent to initialize the editor
            newItem.LoadContent();
            AddItem(newItem);
            return newItem;
        }

        /// <summary>
        /// Membership is by reference, so adding the same instance twice has no effect.
        /// </summary>
        public void AddItem(IProjectItem item)
        {
            if (item == null)
                throw new ArgumentNullException("item");

            if (!Programs.Contains(item))
                Programs.Add(item);
        }

        /// <summary>
        /// Tear-down order: close editors, notify the item, drop its managed contents, optionally
        /// delete its local file and erase its content, take it out of Programs, then remove it
        /// from the controller through its remote state. Removing it from Programs also closes its
        /// editors again and disposes it through OnProgramsCollectionChanging.
        /// </summary>
        public void RemoveItem(IProjectItem p, bool deleteLocalFiles)
        {
            if (p == null)
                throw new System.ArgumentNullException("item");

            // The item must point to this project and still be found by name; otherwise
            // InvalidOperationException is thrown.
            if (p.Project != this || FindItemByName<IProjectItem>(p.ItemName) == null)
                throw new System.InvalidOperationException(StringTable.StrRemovingItemThatDoesNotBelongToTheProject);

            p.CloseOpenedContentEditors(null);

            //Notify item
            p.OnDelete();

            // Remove from the contents manager
            MPSingletons.MainWindow.ItemContentsManager.DeleteItemsContent(p);

            if (deleteLocalFiles)
            {
                // The file is deleted only if it exists; the item's in-memory content is then
                // erased as well.
                string filePC = p.FileNameAndPath;
                if (File.Exists(filePC))
                    File.Delete(filePC);

                p.EraseContent(); //Erase the content member variable but do not remove from programs collection            
            }

            Programs.Remove(p); //Remove from programs collection

            if (Controller != null && p.RemoteState != null)
                Controller.RemoveItem(p.RemoteState);
        }

        /// <summary>
        /// Renames an item in the contents manager, in its own content and on the controller. Items
        /// with a fixed-name descriptor cannot be renamed, and the new name is normalised by the
        /// descriptor before any checks.
        /// </summary>
        public void RenameItem(IProjectItem p, string newName)
        {
            if (p == null)
                throw new System.ArgumentNullException("item");

            if (p.Project != this || false == Programs.Contains(p))
                throw new System.InvalidOperationException(StringTable.StrRenamingItemThatDoesNotBelongToTheProject);

            IProjectItemDescriptor descriptor = p.Descriptor;
            
            if(p.Descriptor is FixedNameItemDescriptor)
                throw new System.InvalidOperationException(StringTable.StrRenamingProjectItemWithFixedName);
            
            string descWithNewName = descriptor.GetItemName(newName);
            // An exact, case-sensitive match with the current name ends the call without changes.
            if(descWithNewName == p.ItemName)
                return; 

            // This lookup ignores case, so a change of case only (for example "abc" to "ABC")
            // finds the item itself and throws.
            if (FindItemByName<IProjectItem>(descWithNewName) != null) //See comments in ItemDescriptorBase.GetItemName
                throw new ApplicationException(StringTable.StrItemWithSuchNameAlreadyExistInTheProject);

            if(RegistryProjectItemDescriptors.IsNameReserved(descWithNewName, descriptor))
                throw new ApplicationException(string.Format(StringTable.StrName_0_ReservedForDifferentTypeOfItem, newName));

            //Rename the content
            MPSingletons.MainWindow.ItemContentsManager.RenameItemsContent(p, descWithNewName);
               
            p.RenameContent(descWithNewName);

            SetDirty();

            //Rename on controller
            IProjectItemRemoteState programRemoteState = p.RemoteState;
            // If the item's file needs upload, the old controller entry is removed and the item is
            // uploaded again; otherwise the controller entry is renamed to p.ItemName as it stands
            // after RenameContent.
            if (Controller != null && programRemoteState != null)
            {
                if (p.FileNeedsUpload)
                {
                    Controller.RemoveItem(programRemoteState);
                    Controller.TransferToControllerAndSync(p, true);
                }
                else
                    Controller.RenameItem(programRemoteState, p.ItemName);
            }
        }


        /// <summary>
        /// Re-links every item when the controller changes; with no controller every RemoteState
        /// becomes null.
        /// </summary>
        private void UpdateRemoteStates()
        {
            Controller cntrl = Controller;
            foreach (IProjectItem pn in Programs)
            {
                pn.RemoteState = cntrl == null ? null : cntrl.FindRemoteStateForItem(pn);
            }
        }

        #region IncludesChangedEventHandler

        public event IncludesChangedEventHandler IncludesChanged;
        /// <summary>
        /// Raises IncludesChanged to subscribers, if any, with the caller's collection-change
        /// arguments.
        /// </summary>
        public void FireIncludesChanged(NotifyCollectionChangedEventArgs args)
        {
            if (IncludesChanged != null)
                IncludesChanged(this, args); //fire
        }

        /// <summary>
        /// Get a list of belonging to the project that include the specified program
        /// </summary>
        /// <param name="programName"></param>
        /// <returns></returns>
        public List<IProjectItem> GetIncludersOf(string programName)
        {
            List<IProjectItem> list = null;
            lock (Programs)
            {
                foreach (var p in Programs.OfType<Program>())
                {
                    foreach (var inc in p.Includes)
                    {
                        Program includer = inc.Includer;
                        if (includer != null && inc.IncludedProgram == programName)
                        {
                            if (list == null)
                                list = new List<IProjectItem>();
                            list.Add(includer);
                        }
                    }
                }
                return list;
            }
        }
        
       /// <summary>
       /// Delegates to Program_MC_CONFIG, passing this project.
       /// </summary>
       public IMCConfigParameterEditor CreateConfigurationContext()
       {
          return Program_MC_CONFIG.CreateParameterEditor(this);
       }

        #endregion 
        #endregion

        #region Backup
        /// <summary>
        /// Backups found on disk by ReadBackupList or created by CreateBackup, emptied by Reset.
        /// </summary>
        public ProjectBackupCollection Backups
        {
            get;
            private set;
        }
        /// <summary>
        /// Create a backup of the current project content without unloading any opened editors
        /// </summary>
        /// <param name="note"></param>
        public ProjectBackup CreateBackup(string note, bool forced, bool userInvoked)
        {
            if (!IsProject)
                return null;

            ProjectBackup backup = null;
            if (!forced && !IsDirty)
            {
                ushort crc = GetProjectCRC(FileName);
                backup = Backups.GetLatest();
                
                if (backup != null && backup.TotalCRC == crc)
                    return backup; //a backup already exists
            }

            backup = ProjectBackup.BackupProject(this, note, userInvoked);
            if (backup != null)
                Backups.Add(backup);

            if(!userInvoked)
                LimitBackups();

            return backup;
        }

        /// <summary>
        /// Runs ApplyBackupLimit in the UI context with a progress message, using the configured
        /// maximum backup count.
        /// </summary>
        public void LimitBackups()
        {
            CancelableOperation.ExecuteInUIContext(
                (oc)=>
                { 
                    CancelableOperation.Progress.LogMessage(StringTable.StrRemovingBackups);
                    ApplyBackupLimit(Properties.ProjectBackupSettings.Default.MaxProjectBackupCount, oc);
                }, 500);

        }

        /// <summary>
        /// Rebuilds Backups from the subfolders of "&lt;project folder&gt;\Backup". A folder that
        /// fails to read is skipped without a message, and the number of backups found is returned.
        /// </summary>
        public int ReadBackupList()
        {
            Backups.Clear();
            string backupPath = System.IO.Path.Combine(FolderFromFile(FileName), "Backup");
            if (System.IO.Directory.Exists(backupPath))
            {
                string[] pathListing = System.IO.Directory.GetDirectories(backupPath);

                foreach(string item in pathListing)
                {
                    try
                    {
                        ProjectBackup bk = ProjectBackup.ReadFromFolder(this, item);
                        if (bk != null)
                            Backups.Add(bk);
                    }
                    catch (Exception )
                    {}
                }
            }
            return Backups.Count;
        }

        /// <summary>
        /// Deletes one backup, optionally after an OK/Cancel prompt. Returns true only when the
        /// folder was deleted, and only then is the backup removed from the collection.
        /// </summary>
        public bool RemoveBackup(ProjectBackup backup, bool promptUser)
        {
            // prompt user use message box to confirm delete
            TaskDialogResult res = promptUser ?
                        MPMessageBox.Show(
                                  MPMessageBox.Outlook.Question,
                                  MainWindow.Instance,
                                  StringTable.TitleDeleteBackup,
                                  string.Format(StringTable.StrDelete_0_Backup, backup.FolderName),
                                  TaskDialogButton.OKCancel,
                                  TaskDialogResult.None
                                  )
                        : TaskDialogResult.Ok;

            if (res == TaskDialogResult.Ok)
            {
                // remove backup
                bool deleted = ProjectBackup.DeleteBackup(backup.GetBackupFolderPath());

                if (deleted)
                {
                    Backups.Remove(backup);
                    return true;
                }
            }

            return false;
        }
      
        /// <summary>
        /// The index advances only when a deletion fails, because a successful removal shifts the
        /// next backup into slot i. For example, with three backups where the second cannot be
        /// deleted, the first and third are removed and the result is false. A cancel stops the
        /// loop early.
        /// </summary>
        public bool RemoveAllBackups(ICommunicationsContext context)
        {
            int i = 0;
            while (i < Backups.Count && !context.Cancel)
            {
                ProjectBackup backup = Backups[i];
                if (ProjectBackup.DeleteBackup(backup.GetBackupFolderPath()))
                {
                    Backups.Remove(backup);
                }
                else i++;

                CancelableOperation.UpdateUI();
            }
            return Backups.Count == 0;
        }
      /// <summary>
      /// Delete the backups in the collection 
      /// </summary>
      /// <param name="backups"></param>
      /// <param name="context"></param>
      /// <returns></returns>
        public bool RemoveBackups(IEnumerable<ProjectBackup> backups, ICommunicationsContext context)
        {
            foreach (ProjectBackup backup in backups)
            {
                if (context.Cancel)
                    return false;

                if (ProjectBackup.DeleteBackup(backup.GetBackupFolderPath()))
                {
                    Backups.Remove(backup);
                }

                CancelableOperation.UpdateUI();
            }
            return true;
        }

        /// <summary>
        /// User backups are neither counted against the limit nor deleted. For example, with
        /// maxCount 3, five scheduled and two user backups, j starts at 2 and the first two
        /// non-user backups in collection order are deleted. Nothing happens for maxCount 0 or
        /// below, or when the total is already within the limit.
        /// </summary>
        public void ApplyBackupLimit(int maxCount, ICommunicationsContext context)
        {
            if (maxCount < Backups.Count && maxCount > 0)
            {
                int nScheduledCount = 0;
                foreach (ProjectBackup backup in Backups)
                {
                    if (backup.IsUserBackup)
                        continue;
                    ++nScheduledCount;
                }
                if (nScheduledCount > maxCount)
                {
                    List<ProjectBackup> todelete = new List<ProjectBackup>();
                    int i = 0, j = nScheduledCount - maxCount;
                    while (j > 0)
                    {
                        ProjectBackup backup = Backups[i];
                        if (!backup.IsUserBackup)
                        {
                            todelete.Add(Backups[i]);
                            --j;
                        }
                        ++i;
                    }
                RemoveBackups(todelete, context);
            }
         }
      }
        #endregion

        #region Directory copy
        /// <summary>
        /// Copies files, and when requested subfolders, into the destination, creating it if
        /// needed. A missing source returns true with nothing copied. Any exception at one level
        /// returns false for that level, and a failed subfolder makes the result false while the
        /// remaining subfolders are still copied.
        /// </summary>
        public static bool CopyDirectory(string SourcePath, string DestinationPath, bool overwriteexisting, bool recurcive)
        {
            bool ret = true;
            try
            {
                // A trailing backslash is added so that names can be appended by plain string
                // concatenation below.
                SourcePath = SourcePath.EndsWith(@"\") ? SourcePath : SourcePath + @"\";
                DestinationPath = DestinationPath.EndsWith(@"\") ? DestinationPath : DestinationPath + @"\";

                if (Directory.Exists(SourcePath))
                {
                    if (Directory.Exists(DestinationPath) == false)
                        Directory.CreateDirectory(DestinationPath);
                    foreach (string fls in Directory.GetFiles(SourcePath))
                    {
                        FileInfo flinfo = new FileInfo(fls);
                        flinfo.CopyTo(DestinationPath + flinfo.Name, overwriteexisting);
                    }
                    if (recurcive)
                    {
                        foreach (string drs in Directory.GetDirectories(SourcePath))
                        {
                            DirectoryInfo drinfo = new DirectoryInfo(drs);
                            if (CopyDirectory(drs, DestinationPath + drinfo.Name, overwriteexisting, recurcive) == false)
                                ret = false;
                        }
                    }
                }
            }
            catch (Exception )
            {
                ret = false;
            }

            return ret;
        }
        #endregion

        #region Items collection notifications
        /// <summary>
        /// For each index in the reported range, added items are linked to the controller's
        /// matching remote state. Removed items have their editors closed and are disposed, so
        /// taking an item out of Programs (through RemoveItem, Reset or a load failure) always
        /// disposes it.
        /// </summary>
        private void OnProgramsCollectionChanging(object sender, NotifyCollectionChangingEventArgs args)
        {
            if (args.Action == NotifyCollectionChangingAction.Add)
            {
                if (Controller != null)
                {
                    for (int i = args.StartIndex, iend = args.StartIndex + args.Count; i < iend; ++i)
                    {
                        IProjectItem item = Programs[i];
                        item.RemoteState = Controller.FindRemoteStateForItem(item);
                    }
                }
            }
            else if (args.Action == NotifyCollectionChangingAction.Remove)
            {
                for (int i = args.StartIndex, iend = args.StartIndex + args.Count; i < iend; ++i)
                {
                    IProjectItem item = Programs[i];
                    item.CloseOpenedContentEditors(null);
                    item.Dispose();
                }
            }
        }

        /// <summary>
        /// Any change to Programs, including Clear during Reset or loading, marks the project
        /// dirty.
        /// </summary>
        void OnProgramsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            IsDirty = true; 
        }

        /// <summary>
        /// Keeps items in step with the controller's RemoteStates. A new remote state is attached
        /// to the project item with the same name, ignoring case. A removed one is detached only if
        /// the item still points to that exact instance, so a newer link is left alone.
        /// </summary>
        private void OnRemoteStatesCollectionChanging(object sender, NotifyCollectionChangingEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangingAction.Add:
                    {
                        for (int i = e.StartIndex, iend = e.StartIndex + e.Count; i < iend; ++i)
                        {
                            RemoteStateBase r = Controller.RemoteStates[i];
                            IProjectItem p = FindItemByName<IProjectItem>(r.ItemName);
                            if (p != null)
                            {
                                p.RemoteState = r;
                            }
                        }
                        break;
                    }
                case NotifyCollectionChangingAction.Remove:
                    {
                        for (int i = e.StartIndex, iend = e.StartIndex + e.Count; i < iend; ++i)
                        {
                            RemoteStateBase r = Controller.RemoteStates[i];
                            IProjectItem p = FindItemByName<IProjectItem>(r.ItemName);
                            if (p != null && p.RemoteState == r)
                            {
                                p.RemoteState = null;
                            }
                        }
                        break;
                    }
            }
        }
        #endregion

        #region IProject
        IController IProject.Controller
        {
            get { return Controller; }
        }

        IMainWindow IProject.MainWindow
        {
            // The main window is reached through the controller, so it is null when no controller
            // is set.
            get { return Controller != null ? Controller.MainWindow : null; }
        }

        IEnumerable<IProjectItem> IProject.Items
        {
            get { return Programs; }
        }
        #endregion

        #region Storage 
        /// <summary>
        /// Encrypts the item with the encryptor registered for it; with no registered encryptor the
        /// call does nothing. CanProtectItem reports whether one exists.
        /// </summary>
        public void ProtectItem(IProjectItem item, IEncryptionService srvc)
        {
            IProjectItemEncryptor encryptor = Singleton<ProjectEncrytionRegistry>.Instance.FindEncryptorFor(item);
            if (encryptor != null)
                encryptor.Encrypt(item, srvc);
        }
        public bool CanProtectItem(IProjectItem item)
        {
            IProjectItemEncryptor encryptor = Singleton<ProjectEncrytionRegistry>.Instance.FindEncryptorFor(item);
            return encryptor != null;
        }

        public bool HasItem(string itemName)
        {
            return FindItemByName<IProjectItem>(itemName) != null;
        }

        /// <summary>
        /// Starts as an empty string; Reset sets it to null, which also counts as a change in the
        /// setter.
        /// </summary>
        private string _filename = "";
        /// <summary>
        /// The setter marks the project dirty, raises change notifications for FileName,
        /// FriendlyName and IsProject, and reopens the read handle on the new file.
        /// </summary>
        public string FileName 
        {
            get{return _filename;}

            private set
            {
                if (_filename != value)
                {
                    IsDirty = true;
                    _filename = value;

                    NotifyPropertyChanged("FileName");
                    NotifyPropertyChanged("FriendlyName"); 
                    NotifyPropertyChanged("IsProject");

                    UpdateProjectFolderLocker();
                }
            }
        }

        public void SetDirty()
        {
            IsDirty = true;
        }

        /// <summary>
        /// Requires a project file and throws without one. A null item returns the project folder;
        /// otherwise the item's file name is joined to it.
        /// </summary>
        public string GetItemFileAndPath(IProjectItem item)
        {
            if (!IsProject)
                throw new Exception(StringTable.StrCannotBuildItemFilePathWithoutAValidProject);

            string prjFolder = Path.GetDirectoryName(_filename);

            if (item == null)
                return prjFolder;

            return Path.Combine(prjFolder, item.FileName);
        }

        /// <summary>
        /// Lookup ignores case using the invariant culture and returns the first item of type T in
        /// collection order. A null or empty name returns null without taking the lock.
        /// </summary>
        public T FindItemByName<T>(string name) where T : class, IProjectItem
        {
            if (string.IsNullOrEmpty(name))
                return null;

            lock (Programs)
            {
                return Programs.OfType<T>().FirstOrDefault(p => name.Equals(p.ItemName, StringComparison.InvariantCultureIgnoreCase));
            }
        }
        #endregion

        #region Attachable object
        /// <summary>
        /// Holds arbitrary objects that other code attaches to the project by name.
        /// </summary>
        private Dictionary<string, object> _attatchedObjects = new Dictionary<string, object>();

        public object GetAttachedObject(string name)
        {
            object obj;
            _attatchedObjects.TryGetValue(name, out obj);
            return obj;
        }

        public T GetAttachedObject<T>(string name) where T: class
        {
            object obj;
            _attatchedObjects.TryGetValue(name, out obj);
            return obj as T; 
        }

        /// <summary>
        /// Passing null removes an existing entry. For a name not yet present, null is stored as an
        /// entry, and reading it still gives null.
        /// </summary>
        public void SetAttachedObject(string name, object obj)
        {
            if (obj == null && _attatchedObjects.ContainsKey(name))
                _attatchedObjects.Remove(name);
            else
                _attatchedObjects[name] = obj;
        }
        #endregion

        #region Serialization settings
        /// <summary>
        /// Resolved on each read from RuntimeContentsService for this project.
        /// </summary>
        public string RuntimeContentsFolder { get { return RuntimeContentsService.GetRuntimeFolderFor(this); } }
        
        //The controller if the project is connected to a PC card
        public Controller Controller
        {
            get { return _controller; }
            // The setter moves the RemoteStates subscription from the old controller to the new
            // one, raises a change notification, then re-links every item. Assigning the same
            // controller again does nothing.
            set
            {
                if (_controller == value)
                    return;
                
                if(_controller != null)
                {
                    _controller.RemoteStates.CollectionChanging -= OnRemoteStatesCollectionChanging;
                }

                _controller = value;

                if (_controller != null)
                {
                    _controller.RemoteStates.CollectionChanging += OnRemoteStatesCollectionChanging;
                }
                NotifyPropertyChanged(s_snameController);
                UpdateRemoteStates();
            }
        }

        public ObservableCollectionEx<IProjectItem> Programs
        {
            get;
            private set;
        }
 
        public XmlRegistry ImportedToolContents { get;  private set; }

        public XmlRegistry ImportedRemoteContents { get;  private set; }

        /// <summary>
        /// Null with no file; for "C:\Work\Demo.mpv3prj" it gives "Demo".
        /// </summary>
        public string FriendlyName
        {
            get { return string.IsNullOrEmpty(_filename) ? null : Path.GetFileNameWithoutExtension(_filename); }
        }
        
        // Changes will trigger a save on exit
        public bool IsDirty
        {
            get 
            { 
                return _bDirty; 
            }

            set
            {
                if (_bDirty != value)
                {
                    _bDirty = value;
                    NotifyPropertyChanged("IsDirty");
                }
            }
        }
        private bool _bDirty;

        public bool IsEmpty
        {
            get { return Programs.Count == 0; }
        }

        /// <summary>
        /// Change notifications use _keyProductID and _keyProductName, whose text matches these
        /// property names.
        /// </summary>
        int _productId = 0;
        public int ProductId
        {
            get { return _productId; }
            set 
            {
                if (_productId != value)
                {
                    _productId = value;
                    NotifyPropertyChanged(_keyProductID);
                }
            }
        }

        string _productName = null;
        public string ProductName
        {
            get { return _productName; }
            private set
            {
                if (_productName != value)
                {
                    _productName = value;
                    NotifyPropertyChanged(_keyProductName);
                }
            }
        }

        /// <summary>
        /// 0 after an INI import or for an XML file with a missing or unreadable Version attribute;
        /// otherwise the version read from the file.
        /// </summary>
        public uint ProjectFileVersionOnDisk
        {
            get;
            private set;
        }

        public bool IsProject
        {
            get { return !string.IsNullOrEmpty(FileName); }
        }
        #endregion

        #region Application start up

        /// <summary>
        /// Registers with RuntimeContentsService (Reset unregisters) and wires the Programs event
        /// handlers before any item can be added.
        /// </summary>
        public Project()
        {
            RuntimeContentsService.Register(this);

            Programs = new ObservableCollectionEx<IProjectItem>();
            Programs.CollectionChanging += OnProgramsCollectionChanging;
            Programs.CollectionChanged += OnProgramsCollectionChanged;

            Backups = new ProjectBackupCollection();

            ImportedToolContents = new XmlRegistry(); //by window names
            ImportedRemoteContents = new XmlRegistry(); //by widgets names

            _projectEnvironment = new ProjectEnvironment(this);

        }

        /// <summary>
        /// Clearing Controller detaches the RemoteStates handler. OnDispose(false) skips the
        /// disposing branch, so the finalizer does not call Reset.
        /// </summary>
        ~Project()
        {
            Controller = null;
            OnDispose(false);
        }

        public void Dispose()
        {
            OnDispose(true);
        }


        public event DisposingEventHandler Disposing;

        /// <summary>
        /// Only explicit disposal raises Disposing (with the finalizer flag false) and calls Reset.
        /// The flag blocks re-entry only while this call runs and is cleared in the finally block,
        /// so a later Dispose runs again.
        /// </summary>
        protected virtual void OnDispose(bool isDisposing)
        {
            try
            {
                if (isDisposing && !_isInDisposing)
                {
                    _isInDisposing = true; //to prevent so thread from getting in here in the finalizer
                    if (Disposing != null)
                        Disposing(this, !isDisposing);

                    Reset();
                }
            }
            finally
            {
                _isInDisposing = false;
            }
        }

        private bool _isInDisposing; // = false 
        private Controller _controller;
        private ProjectEnvironment _projectEnvironment;

        #endregion

        #region Disposing

        /// <summary>
        /// Check with objects that are registered with the project to determine if it is safe to close the project for editing 
        /// Will prompt the user (through a callback) if project has changed
        /// </summary>
        /// <param name="bUserPrompted"></param>
        /// <returns></returns>
        public event EventHandler OnClosing;
        
         /// <summary>
         /// Calls each OnClosing handler in turn with one shared UserCancelEventArgs. The first
         /// handler that sets Cancel stops the loop, later handlers are not called, and its
         /// UserPrompted value is returned through the out parameter.
         /// </summary>
         public bool CanBeClosed(out bool bUserPrompted)
        {
            UserCancelEventArgs args = new UserCancelEventArgs();
            
            if (OnClosing != null)
            {
                foreach (EventHandler eh in OnClosing.GetInvocationList())
                {
                    eh(this, args); // fire the OnClosing events
                    if (args.Cancel)
                    {
                        bUserPrompted = args.UserPrompted;
                        return false; //abort
                    }
                }
            }

            bUserPrompted = false;
            return true;
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Copies the controller's product id and name into the project and returns true if either
        /// of them differed.
        /// </summary>
        internal bool ControllerToProjectValues(Controller c)
        {
            bool bChangedValues = ProductId != c.ProductId || ProductName != c.ProductName;

            ProductId = c.ProductId;
            ProductName = c.ProductName;
            return bChangedValues;
        }
        #endregion

        #region Services

        /// <summary>
        /// Clearing Programs disposes every item through the collection-changing handler. FileName
        /// is set to null before IsDirty is cleared, because the FileName setter marks the project
        /// dirty and releases the file handle.
        /// </summary>
        public void Reset()
        {
            lock (this)
            {
                Programs.Clear();
                ImportedToolContents.Reset();
                ImportedRemoteContents.Reset();

                FileName = null;
                IsDirty = false;

                ProductId = 0;
                ProductName = null;

                Backups.Clear();

                RuntimeContentsService.Unregister(this);
            }
        }

        /// <summary>
        /// Counts items, of any kind, whose type reports itself as encrypted.
        /// </summary>
        public int GetEncryptedProgramCount()
        {
            int nRes = 0;
            foreach (IProjectItem item in Programs)
            {
                if (item.Type.IsEncrypted())
                    ++nRes;
            }
            return nRes;
        }
        #endregion

        #region Project folder Management
        /// <summary>
        /// A read handle kept open on the project file while the project uses it. Its share mode
        /// allows reading and writing but not deletion, so the file cannot be deleted while the
        /// handle is open.
        /// </summary>
        FileStream _projectFolderLocker;
        /// <summary>
        /// Releases any previous handle and opens a new one only if the file exists, so a new or
        /// null file name leaves no handle.
        /// </summary>
        private void UpdateProjectFolderLocker()
        {
            ReleaseProjectFolderLocker();

            if(File.Exists(_filename))
                _projectFolderLocker = new FileStream(_filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        }

        public void ReleaseProjectFolderLocker()
        {
            if(_projectFolderLocker != null)
            {
                _projectFolderLocker.Dispose();
                _projectFolderLocker = null;
            }
        }

        /// <summary>
        /// True only when every bit of mask is set in component.
        /// </summary>
        public static bool IsSet(ProjectComponent component, ProjectComponent mask)
        {
            return (component & mask) == mask;
        }

        /// <summary>
        /// With an empty programFile this returns the project folder, which is null when the
        /// project has no file.
        /// </summary>
        public string GetProgramFullPath(string programFile)
        {
            string folder = FolderFromFile(FileName);
            if (string.IsNullOrEmpty(programFile))
                return folder;

            return Path.Combine(folder, programFile);
        }

        public static string FolderFromFile(string projectFile)
        {
            if (string.IsNullOrEmpty(projectFile))
                return null;

            return Path.GetDirectoryName(projectFile);
        }

        /// <summary>
        /// Builds the project file path from a folder: "C:\Work\Demo" gives
        /// "C:\Work\Demo\Demo.mpv3prj".
        /// </summary>
        public static string FileFromFolder(string path)
        {
            return FileFromFolder(path, ".mpv3prj");
        }

        public static string FileFromFolder(string path, string ext)
        {
            if (string.IsNullOrEmpty(path))
                return null;

            string name = Path.GetFileName(path);
            return Path.Combine(path, name + ext);
        }

        /// <summary>
        /// Does nothing for a missing folder, DoNothing mode or an empty folder. DeleteAllFiles
        /// removes every top-level file and subfolder and ignores failures on each one.
        /// DeleteProjectFiles removes only the project file, its sibling files and the Backup
        /// folder, and errors there propagate.
        /// </summary>
        public static void CleanUpProjectFolder(string folder, FolderCleanupMode cleanup)
        {
            if (!Directory.Exists(folder) || cleanup == FolderCleanupMode.DoNothing || !Directory.EnumerateFileSystemEntries(folder).Any())
                return;

            switch (cleanup)
            {
                case FolderCleanupMode.DeleteAllFiles:
                    {
                        DirectoryInfo dirInfo = new DirectoryInfo(folder);
                        foreach (FileInfo file in dirInfo.GetFiles("*.*", SearchOption.TopDirectoryOnly))
                        {
                            try
                            {
                                file.Delete();
                            }
                            catch (Exception)
                            { }
                        }

                        foreach (DirectoryInfo dir in dirInfo.GetDirectories("*.*", SearchOption.TopDirectoryOnly))
                        {
                            try
                            {
                                dir.Delete(true);
                            }
                            catch (Exception)
                            { }
                        }
                        break;
                    }
                case FolderCleanupMode.DeleteProjectFiles:
                    {
                        string projectFile = Path.Combine(folder, Path.GetFileName(folder));
                        foreach (string ext in _projectRelatedFileExtensions)
                        {
                            // File.Delete does not throw when the file is missing, so extensions
                            // with no file are passed over.
                            File.Delete(Path.ChangeExtension(projectFile, ext));
                        }

                        string backupFolder = Path.Combine(folder, "Backup");
                        if (Directory.Exists(backupFolder))
                        {
                            foreach (string backup in Directory.GetDirectories(backupFolder))
                            {
                                Directory.Delete(backup, true);
                                CancelableOperation.UpdateUI();
                            }
                            Directory.Delete(backupFolder, true);
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// path is the project file path, not the folder. A path with no directory part throws. A
        /// missing folder is created, while an existing one is cleaned in the UI context according
        /// to cleanUp.
        /// </summary>
        public static void CreateProjectFolder(string path, FolderCleanupMode cleanUp)
        {
            string directoryName = Path.GetDirectoryName(path);
            if (string.IsNullOrEmpty(directoryName))
                throw new ApplicationException(StringTable.ErrEmptyName);

            if (!Directory.Exists(directoryName))
                Directory.CreateDirectory(directoryName);
            else if (cleanUp != FolderCleanupMode.DoNothing)
                CancelableOperation.ExecuteInUIContext((oc) => CleanUpProjectFolder(directoryName, cleanUp), 500);
        }
        #endregion

        #region Save project
        /// <summary>
        /// Writes the selected components in order: prepare or clean the folder, write the XML
        /// project file, copy sibling files and backups when the folder changes, and save item
        /// content. FileName changes only after every step succeeds and only if assignFileName is
        /// set.
        /// </summary>
        public void SaveContentToFile(string filename, ProjectComponent components, FolderCleanupMode cleanUp, bool assignFileName)
        {
            try
            {
                CreateProjectFolder(filename, cleanUp);
                string path = Path.GetDirectoryName(filename);

                string oldFolderName = FolderFromFile(FileName);
                // Copying is needed only when there was a previous folder and its path string
                // differs from the target folder.
                bool copyFile = !string.IsNullOrEmpty(oldFolderName) && oldFolderName != path;
                if (IsSet(components, ProjectComponent.ProjectFile))
                {
                    using (FileStream fs = new FileStream(filename, FileMode.Create, FileAccess.ReadWrite))
                    {
                        using (XmlTextWriter sw = new XmlTextWriter(fs, Encoding.UTF8))
                        {
                            sw.Formatting = Formatting.Indented;
                            sw.Indentation = 4;

                            sw.WriteStartDocument();
                            SaveAsXml(sw);
                            sw.WriteEndDocument();
                        }
                    }
                }

                // Copy the project related files to the new folder
                if (copyFile)
                {
                    // Each sibling file is copied from the current project location, or a stale
                    // copy in the target is deleted when the source is missing.
                    if (IsSet(components, ProjectComponent.ItemContentsFile))
                        CopyOrDeleteFile(FileName, filename, ".mpv3ic");

                    if (IsSet(components, ProjectComponent.RemoteContentsFile))
                        CopyOrDeleteFile(FileName, filename, ".mpv3rc");

                    if (IsSet(components, ProjectComponent.DesktopLayoutFile))
                        CopyOrDeleteFile(FileName, filename, ".mpv3dlt");
                }

                if (IsSet(components, ProjectComponent.ItemsContent))
                {
                    foreach (IProjectItem ip in Programs)
                    {
                        // Each item is prepared for the project check before its content is
                        // written to the target folder.
                        ip.PrepareForProjectCheck(null);
                        ip.SaveContentTo(path);
                    }
                }

                if (IsSet(components, ProjectComponent.Backups))
                {
                    // Backups are copied only to a new folder. The target Backup folder is deleted
                    // first, and any failed copy stops the save with an exception.
                    if (copyFile)
                    {
                        // remove previous backup folder
                        string destPath = ProjectBackup.GetBackupsFolderPath(path);
                        if (Directory.Exists(destPath))
                            Directory.Delete(destPath, true);

                        if (Backups.Count > 0)
                        {
                            foreach (ProjectBackup bk in Backups)
                            {
                                if (!CopyDirectory(bk.GetBackupFolderPath(), Path.Combine(destPath, bk.FolderName), true, true))
                                    throw new ApplicationException(StringTable.StrCannotSaveBackupContent);
                            }
                        }
                    }
                }
            }
            catch (CancelableOperationException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new ApplicationException(string.Format(StringTable.ErrSaveProjectErrorX, ex.Message), ex);
            }

            if (assignFileName)
                FileName = filename;
        }

        /// <summary>
        /// With an extension, both paths are switched to it, for example "C:\A\P.mpv3prj" with
        /// ".mpv3ic" gives "C:\A\P.mpv3ic". The destination then mirrors the source: it is
        /// overwritten when the source exists and deleted when the source does not.
        /// </summary>
        private void CopyOrDeleteFile(string src, string dst, string ext)
        {
            if (!string.IsNullOrWhiteSpace(ext))
            {
                src = Path.ChangeExtension(src, ext);
                dst = Path.ChangeExtension(dst, ext);
            }

            if (File.Exists(src))
            {
                File.Copy(src, dst, true);
            }
            else if (File.Exists(dst))
            {
                File.Delete(dst);
            }
        }

        /// <summary>
        /// Saves every component into "&lt;temp&gt;\&lt;guid&gt;\&lt;project name&gt;" and zips the
        /// GUID folder recursively, so the archive root holds the project folder. The temporary
        /// folder is registered with the cleanup list that is disposed at the end of the using
        /// block. FileName is left unchanged.
        /// </summary>
        public void SaveToZIP(string fileName)
        {
            try
            {
                string tempFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

                using (DirectoryCleanupList cl = new DirectoryCleanupList())
                {
                    Directory.CreateDirectory(tempFolder);
                    cl.Add(tempFolder);

                    string projFolder = Path.Combine(tempFolder, Path.GetFileNameWithoutExtension(FileName));
                    SaveContentToFolder(projFolder, ProjectComponent.All, FolderCleanupMode.DeleteAllFiles);

                    using (Stream zipStream = File.Create(fileName))
                    {
                        FastZip fastZip = new FastZip();
                        ZipEntryFactory entryFactory = new ZipEntryFactory(ZipEntryFactory.TimeSetting.CreateTimeUtc);
                        fastZip.EntryFactory = entryFactory;
                        fastZip.CreateEmptyDirectories = true;
                        fastZip.CreateZip(zipStream, tempFolder, true, null, null);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new ApplicationException(string.Format(StringTable.ErrSaveProjectErrorX, ex.Message), ex);
            }
        }

        /// <summary>
        /// The project file is named after the folder: "D:\Out\Demo" gives
        /// "D:\Out\Demo\Demo.mpv3prj". FileName is not reassigned.
        /// </summary>
        public void SaveContentToFolder(string folderName, ProjectComponent components, FolderCleanupMode cleanUp)
        {
            string projName = Path.GetFileName(folderName);
            string file = Path.Combine(folderName, projName + ".mpv3prj");
            SaveContentToFile(file, components, cleanUp, false);
        }

        /// <summary>
        /// Serializes the project
        /// The writer 'sw' is not closed and must be closed elsewhere
        /// </summary>
        /// <param name="sw"></param>
        public void SaveAsXml(XmlWriter sw)
        {
            sw.WriteStartElement(_keyProject);
            sw.WriteAttributeString(_keyProjectVersion, CurrentProjectFileVersion.ToString());
            sw.WriteAttributeString(_keyProductID, ProductId.ToString());
            sw.WriteAttributeString(_keyProductName, ProductName);

            sw.WriteStartElement(_keyEnvironment);
            _projectEnvironment.SaveAsXml(sw);
            sw.WriteEndElement();

            sw.WriteStartElement(_keyItems);

            foreach (IProjectItem item in Programs)
            {
                sw.WriteStartElement(_keyItem);
                sw.WriteAttributeString(_keyItemType, item.Descriptor.ItemType);
                sw.WriteAttributeString(_keyItemName, item.ItemName);
                sw.WriteAttributeString(_keyItemStorage, item.Storage.ToString());

                item.SaveAsXml(sw);

                sw.WriteEndElement();
            }

            sw.WriteEndElement();
            sw.WriteEndElement();
            sw.Flush();

            IsDirty = false;
        }
        #endregion

        #region Load project
        /// <summary>
        /// Opens the file for read/write, creating it if missing and deleting it again afterwards.
        /// An IOException is ignored; other failures, such as denied access, become
        /// ProjectLoadException.
        /// </summary>
        private void CheckUserHasWriteAccess(string projectPath)
        {
            try
            {
                bool bNewFile = !File.Exists(projectPath);
                using (File.Open(projectPath, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                {}
                if (bNewFile)
                    File.Delete(projectPath);
            }
            catch (IOException)
            {
            }
            catch (Exception ex)
            {
                throw new ProjectLoadException(ex.Message);
            }
        }

        /// <summary>
        /// Always starts from Reset. A .prj file (extension compared ignoring case) is imported
        /// with FileName set to the .mpv3prj path beside it and is left dirty, so the next save
        /// writes the XML format. XML is loaded with no resolver, so no external resources are
        /// fetched. XML and IO failures reset the project again and are wrapped in
        /// ProjectLoadException.
        /// </summary>
        public void LoadFromFile(string filename, ProjectComponent components, ProjectLoadFailureHandler failureHandler)
        {
            try
            {
                Reset();
                CheckUserHasWriteAccess(filename);

                if (0 == string.Compare(Path.GetExtension(filename), ".prj", true))
                {
                    FileName = Path.ChangeExtension(filename, ".mpv3prj");
                    LoadFromPRJ(filename, failureHandler);
                    IsDirty = true;
                }
                else
                {
                    FileName = filename;
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load(filename);
                    bool upToDate = LoadFromXml(doc.DocumentElement, IsSet(components, ProjectComponent.ItemsContent), failureHandler);
                    if (IsSet(components, ProjectComponent.Backups))
                        ReadBackupList();
                    IsDirty = !upToDate;
                }
            }
            catch (XmlException ex)
            {
                Reset();
                throw new ProjectLoadException(ex.Message, ex);
            }
            catch (IOException ex)
            {
                Reset();
                throw new ProjectLoadException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Loads the project from its xml element
        /// </summary>
        /// <returns>false if the file has an older project file version</returns>
        private bool LoadFromXml(XmlElement element, bool loadContent, ProjectLoadFailureHandler failureHandler)
        {
            if (element == null || element.Name != _keyProject)
                throw new ProjectLoadException(StringTable.ErrUnexpectedXmlContent);

            bool upToDate = true;
            ProjectFileVersionOnDisk = CurrentProjectFileVersion;

            uint version = 0;
            string attr = element.GetAttribute(_keyProjectVersion);
            // A missing attribute leaves version 0 and an unparseable one also gives 0, so both
            // count as an older file.
            if (!string.IsNullOrEmpty(attr) && !uint.TryParse(attr, out version))
                version = 0;

            if (version > CurrentProjectFileVersion)
                throw new ProjectLoadException(StringTable.StrWarningProjectWasCreatedWithMoreRecent);

            if (version < CurrentProjectFileVersion)
                upToDate = false;

            ProjectFileVersionOnDisk = version;

            int nProductId;
            if (!int.TryParse(element.GetAttribute(_keyProductID), out nProductId))
                throw new ProjectLoadException(StringTable.ErrXmlInvalidControllerProductID);
            ProductId = nProductId;

            ProductName = element.GetAttribute(_keyProductName);

            try
            {
                foreach (XmlElement em in element.ChildNodes)
                {
                    switch (em.Name)
                    {
                        case _keyItems:
                            // Clearing disposes any items already present through the
                            // collection-changing handler.
                            Programs.Clear();

                            foreach (XmlNode proj in em.ChildNodes)
                            {
                                if (proj.NodeType == XmlNodeType.Element && proj.Name == _keyItem)
                                    LoadProjectItemFromXml((XmlElement)proj, _keyItemType, failureHandler);
                            }

                            if (loadContent)
                            {
                                // Content is loaded item by item in the queue order built by
                                // SortItemsByDependentDescriptors, so dependencies are loaded
                                // first.
                                var programs = SortItemsByDependentDescriptors(Programs);
                                while (programs.Count > 0)
                                {
                                    IProjectItem prog = programs.Dequeue();

                                    try
                                    {
                                        prog.LoadContent();
                                    }
                                    catch (ProjectItemLoadFailedException ex)
                                    {
                                        // With no handler the failing item is dropped silently;
                                        // with a handler, false aborts the whole load and true
                                        // drops the item and marks the project as modified.
                                        if (failureHandler != null && !failureHandler.ProjectItemLoadFailureHandler(this, ex.Item.ItemName, ex.Item.Type, ex.Message))
                                        {
                                            throw new ProjectLoadException(string.Format(StringTable.StrItem_0_FailedToLoad_1_, ex.Item.DisplayName, ex.Message));
                                        }

                                        // Otherwise remove program
                                        Programs.Remove(ex.Item);
                                        ex.Item.Dispose();
                                        if (failureHandler != null)
                                            failureHandler.ProjectModified = true;
                                    }
                                }
                            }
                            break;

                        case _keyEnvironment:
                            _projectEnvironment.LoadFromXml(em);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new ProjectLoadException(ex.Message, ex);
            }

            return upToDate;
        }

        /// <summary>
        /// Groups items by their distinct descriptors and queues the groups in dependency order,
        /// keeping input order within each group. For example, if B depends on A and C depends on
        /// B, the A items come first, then B, then C.
        /// </summary>
        public static Queue<IProjectItem> SortItemsByDependentDescriptors(IEnumerable<IProjectItem> itemsToLoad)
        {
            HashSet<IItemDescriptorBase> descriptors = new HashSet<IItemDescriptorBase>();
            foreach (IProjectItem item in itemsToLoad)
            {
                descriptors.Add(item.Descriptor);
            }

            Queue<IProjectItem> sortedItems = new Queue<IProjectItem>();
            PushDependencyItems(descriptors.ToList(), itemsToLoad.ToList(), sortedItems);
            return sortedItems;
        }

        /// <summary>
        /// Each pass first takes a descriptor with no dependencies. Otherwise it takes one none of
        /// whose dependencies is still waiting; dependencies not present among the project's
        /// descriptors count as satisfied. If no descriptor qualifies, the remaining ones depend on
        /// each other and an exception is thrown.
        /// </summary>
        private static void PushDependencyItems(List<IItemDescriptorBase> groups, List<IProjectItem> itemsToLoad, Queue<IProjectItem> sortedItems)
        {
            while (groups.Count > 0)
            {
                IItemDescriptorBase readyGroup = null;
                #region check no dependency first
                foreach (IItemDescriptorBase group in groups)
                {
                    if (group.DependencyTypes == null || group.DependencyTypes.Count() == 0)
                    {
                        readyGroup = group;
                        break;
                    }
                }
                #endregion
                #region check no dependency in the group is missing
                // This loop is reached only when every remaining descriptor has a non-empty
                // dependency list, so DependencyTypes can be enumerated here.
                if (readyGroup == null)
                    foreach (IItemDescriptorBase group in groups)
                    {
                        bool dependencyIsReady = true;
                        foreach (IItemDescriptorBase dependency in group.DependencyTypes)
                        {
                            if (groups.Contains(dependency))
                            {
                                dependencyIsReady = false;
                                break;
                            }
                        }
                        if (dependencyIsReady)
                        {
                            readyGroup = group;
                            break;
                        }
                    }
                #endregion
                if(readyGroup != null)
                {
                    groups.Remove(readyGroup);
                    foreach (IProjectItem item in itemsToLoad)
                    {
                        if (item.Descriptor == readyGroup)
                            sortedItems.Enqueue(item);
                    }
                }else
                    throw new ApplicationException(StringTable.StrTypesCircularDependency);
            }
        }

        /// <summary>
        /// Create a new project item and add it to the Programs collection
        /// </summary>
        /// <param name="xmlItem"></param>
        private void LoadProjectItemFromXml(XmlElement xmlItem, string keyTypeAttribute, ProjectLoadFailureHandler failureHandler)
        {
            try
            {
                string name = xmlItem.GetAttribute(_keyItemName);
                string itemType = xmlItem.GetAttribute(keyTypeAttribute);
                string storage = xmlItem.GetAttribute(_keyItemStorage);
                ProgramStorage_t? desiredStorage = null;
                
                if (!string.IsNullOrEmpty(storage) && Enum.IsDefined(typeof(ProgramStorage_t), storage))
                    desiredStorage = (ProgramStorage_t)Enum.Parse(typeof(ProgramStorage_t), storage);
                 
                IProjectItem item = CreateProjectItem(name, itemType, desiredStorage);
                if (item == null)
                {
                    Logger.LogMessage(LogMessageType.Warning, string.Format(StringTable.StrProjectItemOfType_0_NotSupportedAndWillBeIgnored, xmlItem.GetAttribute(_keyItemType)));
                    return;
                }
                item.LoadFromXml(xmlItem);
                Programs.Add(item);
            }
            catch (ProjectItemLoadFailedException ex)
            {
                if (failureHandler != null && !failureHandler.ProjectItemLoadFailureHandler(this, ex.Item.ItemName, ex.Item.Type, ex.Message))
                {
                    throw new ProjectLoadException(string.Format(StringTable.StrItem_0_FailedToLoad_1_, ex.Item.DisplayName, ex.Message));
                }

                // Otherwise remove program
                Programs.Remove(ex.Item);
                ex.Item.Dispose();
                if (failureHandler != null)
                    failureHandler.ProjectModified = true;
            }
        }
        #endregion

        #region Project CRC
        /// <summary>
        /// Passes the project file bytes to one CRC16 instance, then the .mpv3ic and .mpv3rc files
        /// when present, then each item's serialized CRC in file order. The final result is read
        /// from the first two bytes with BitConverter. A temporary Project supplies the folder path
        /// and is disposed, which releases the file handle it opened. Any failure becomes an
        /// ApplicationException.
        /// </summary>
        public static ushort GetProjectCRC(string filename)
        {
            try
            {
                CRC16 crc = new CRC16(CRC16.DefaultPolynomial);
                crc.Initialize();

                byte[] buf = File.ReadAllBytes(filename);
                crc.ComputeHash(buf);

                string includeFile = Path.ChangeExtension(filename, ".mpv3ic");
                if (File.Exists(includeFile))
                {
                    buf = File.ReadAllBytes(includeFile);
                    crc.ComputeHash(buf);
                }

                string remoteFile = Path.ChangeExtension(filename, ".mpv3rc");
                if (File.Exists(remoteFile))
                {
                    buf = File.ReadAllBytes(remoteFile);
                    crc.ComputeHash(buf);
                }

                using (Project crcProject = new Project())
                {
                    crcProject.FileName = filename;
                    string projectFolder = crcProject.GetItemFileAndPath(null);

                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load(filename);
                    XmlElement element = doc.DocumentElement;
                    if (element != null && element.Name == _keyProject)
                    {
                        foreach (XmlElement em in element.ChildNodes)
                        {
                            switch (em.Name)
                            {
                                case _keyItems:
                                    {
                                        foreach (XmlNode proj in em.ChildNodes)
                                        {
                                            if (proj.NodeType == XmlNodeType.Element && proj.Name == _keyItem)
                                            {
                                                XmlElement xmlItem = proj as XmlElement;
                                                string itemType = xmlItem.GetAttribute(_keyItemType);
                                                crc.ComputeHash(GetItemCRC(itemType, xmlItem, projectFolder));
                                            }
                                        }
                                        break;
                                    }
                            }
                        }
                    }
                }

                byte[] itemCRC = crc.ComputeHash("");
                return itemCRC == null ? (ushort)0 : BitConverter.ToUInt16(itemCRC, 0);
            }
            catch(Exception ex)
            {
                throw new ApplicationException(StringTable.StrProjectCRCCalculationFailed, ex);
            }
        }

        /// <summary>
        /// An unknown item type contributes two zero bytes, so the project CRC can still be
        /// computed.
        /// </summary>
        internal static byte[] GetItemCRC(string itemType, XmlElement xmlItemSerialization, string projectFolder)
        {
            IProjectItemDescriptor descriptor = RegistryProjectItemDescriptors.GetDescriptorByType(itemType);
            if(descriptor == null)
            {
                return new byte[2];
            }

            string itemName = xmlItemSerialization.GetAttribute(_keyItemName);
            return descriptor.GetSerializedItemCRC(itemName, xmlItemSerialization, projectFolder);
        }
        #endregion

        #region Nested types
        /// <summary>
        /// ProjectItemLoadFailureHandler returns true to drop the failing item and continue, or
        /// false to abort the load. ProjectModified is set by the XML loading paths whenever an
        /// item is dropped.
        /// </summary>
        public abstract class ProjectLoadFailureHandler
        {
            public bool ProjectModified;

            public abstract bool ProjectItemLoadFailureHandler(Project project, string itemName, ProgramType_t type, string failureMessage);
        }

        /// <summary>
        /// The finalizer flag is false when raised from OnDispose, since only explicit disposal
        /// raises the event.
        /// </summary>
        public delegate void DisposingEventHandler(Project sender, bool finalizer);

        public delegate void IncludesChangedEventHandler(Project project, NotifyCollectionChangedEventArgs args);
        #endregion
    }//Project

}
