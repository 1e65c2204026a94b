/*
 * Holds the state needed to encrypt a project: per-type security codes, password, encryption
 * group, source and destination paths, and the loaded source project with one ProgramEntry per
 * item. Changing the encryption type, the password or a security code re-derives ProjectKey
 * through GenerateKeyCore and a FileEncryptor delegate, unless LockProjectKey has frozen the key.
 * Setting SourceProjectPath disposes the previous project, loads the new one, records any load
 * error, rebuilds the entries and re-validates the group. EncryptProject saves a copy to the
 * destination, protects the marked items in the source, then saves and reloads it. Dispose saves
 * the recently used controller keys.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.IO;

namespace Jalvador.MotionPerfect
{
    using Jalvador.SharedLibrary;

    /// <summary>
    /// Core Project encryption class. All controller project encryption functionality is provided
    /// by this class.
    /// </summary>
    public partial class ProjectEncryptor : NotifyPropertyChangedBase, IDisposable, IEncryptionContext
    {
        #region Private Members =============================================================================
        /// <summary>
        /// May be null; LaunchHelp then does nothing.
        /// </summary>
        private SharedLibrary.Help.DisplayHelp _help;

        private bool _isDisposed;
        private IMainWindow _mw;

        /// <summary>
        /// Rebuilt by FillEntries whenever the source project changes; exposed read-only as
        /// Entries.
        /// </summary>
        private ObservableCollection<ProgramEntry> _items = new ObservableCollection<ProgramEntry>();

        private string _projectKey = string.Empty;
        private string _controllerSecurityCode = string.Empty;
        private string _controllerSecurityCodeError = string.Empty;
        private string _oemSecurityCode = string.Empty;
        private string _oemSecurityCodeError = string.Empty;
        private string _userSecurityCode = string.Empty;
        private string _userSecurityCodeError = string.Empty;
        private string _encryptionGroup = string.Empty;
        private string _encryptionGroupError = string.Empty;
        private DataFieldMode _encryptionGroupMode;
        private string _password = string.Empty;
        private string _featureEnableCode = string.Empty;
        private ProjectEncryptionType _encryptionType = ProjectEncryptionType.Controller;

        private string _sourceProjectPath = string.Empty;
        private string _destinationProjectPath = string.Empty;
        /// <summary>
        /// Starts as the no-project message and is cleared only after a project loads without
        /// error.
        /// </summary>
        private string _sourceProjectLoadError = LocalResources.StringTable.StrNoProjectSelected;
        private IProject _sourceProject;
        private FolderCleanupMode _folderCleanupMode = FolderCleanupMode.DeleteProjectFiles;
        /// <summary>
        /// While true, the ProjectKey setter ignores writes, so regenerated keys cannot replace a
        /// key set by LockProjectKey.
        /// </summary>
        private bool _projectKeyLock = false;
    
        #endregion Private Members

        #region Cctor/Dctor ==================================================================================
        
        public ProjectEncryptor( IMainWindow mw, SharedLibrary.Help.DisplayHelp help )
        {
            _help = help;
            // Recently used keys are loaded before the null check, so they are loaded even when
            // the constructor then throws.
            RecentlyUsedControllerKeys.Load();

            //---------------------------------------------------------------------
            // Get reference to the MainWindow
            //---------------------------------------------------------------------
            if( mw == null )
                throw new ArgumentNullException("MainWindow");

            _mw = mw;
            
            //---------------------------------------------------------------------
            // Initialise values
            //---------------------------------------------------------------------
            OemSecurityCode = ControllerSecurityCode = UserSecurityCode = string.Empty;
            Password = string.Empty;
            // When a controller is connected, its security code goes through the
            // ControllerSecurityCode setter, which validates it and regenerates the key. The code
            // is added to the recently used list only if it is not already there.
            if( _mw.Controller.ConnectionState != ConnectionState.Disconnected )
            {
                ControllerSecurityCode = _mw.Controller.GetSecurityCode();

                if( RecentlyUsedControllerKeys.ContainsKey(ControllerSecurityCode) == false )
                    RecentlyUsedControllerKeys.AddControllerKey(ControllerSecurityCode, true);
            }

            // Assigning the path immediately loads the open project through the SourceProjectPath
            // setter.
            if (_mw.Project.IsProject)
                SourceProjectPath = _mw.Project.FileName;
            else
                SourceProjectPath = string.Empty;

            DestinationProjectPath = string.Empty;
            // Controller is already the field's initial value, so this assignment triggers neither
            // key generation nor notification.
            EncryptionType = ProjectEncryptionType.Controller;
        }
        /// <summary>
        /// Finalization passes false, so it only marks the object disposed and never saves the
        /// recently used keys.
        /// </summary>
        ~ProjectEncryptor()
        {
            OnDispose(false);
        }

        private void OnDispose( bool isDisposing )
        {
            // Only the first explicit Dispose saves the keys; the flag makes later calls skip the
            // save.
            if(isDisposing && !_isDisposed )
                RecentlyUsedControllerKeys.Save();

            _isDisposed = true;
        }
        #endregion Cctor/Dctor

        #region Private Functions ============================================================================

#region Key Generation

        /// <summary>
        /// Generic core function for generating Controller/OEM/User Keys based on respective Security Codes and the
        /// user password.
        /// </summary>
        private string GenerateKeyCore( string password, string securityCode, 
            FileEncryptor.GetProjectKeyDelegate generateKeyProc, string generalErrorMessage )
        {
            // An empty code clears the key (unless locked) and reports no error, so an untouched
            // code field is not flagged.
            if( string.IsNullOrEmpty(securityCode) )
            {
                ProjectKey = string.Empty;
                return string.Empty;
            }

            //---------------------------------------------------------------------
            // Assume Security Code is valid
            //---------------------------------------------------------------------
            string securityCodeError = ValidateSecurityCode(securityCode);

            string projectKey = string.Empty;
            // A key is produced only for a valid code plus a password of at least
            // MinPasswordLength (4) characters. With "abc" the key becomes empty, and the returned
            // error reflects only code validation.
            if( string.IsNullOrEmpty(securityCodeError) && 
                string.IsNullOrEmpty(password) == false && 
                password.Length >= MinPasswordLength && 
                string.IsNullOrEmpty(securityCode) == false )
            {
                // The delegate writes the key into this buffer and receives its capacity of 250 as
                // the size limit.
                StringBuilder sb = new StringBuilder(250);

                // A false result from the key procedure replaces the returned error with the
                // caller-specific general message.
                if (generateKeyProc(sb, (uint)sb.Capacity, securityCode, Password))
                    projectKey = sb.ToString();
                else
                    securityCodeError = generalErrorMessage;
            }

            // The key is written even when empty, so a failed or incomplete input clears any
            // previous key, except while locked.
            ProjectKey = projectKey;

            return securityCodeError;
        }

        /// <summary>
        /// Generate Project Key based on ControllerSecurityCode entered by user and the Password entered on users behalf.
        /// </summary>
        private void GenerateControllerKey()
        {
            ControllerSecurityCodeError = GenerateKeyCore(Password, ControllerSecurityCode,
                FileEncryptor.GetControllerKey, LocalResources.StringTable.StrInvalidControllerSecurityCode);
        }

        /// <summary>
        /// Generate Project Key based on OemSecurityCode entered by user and the Password entered on users behalf.
        /// </summary>
        private void GenerateOemKey()
        {
            OemSecurityCodeError = GenerateKeyCore(Password, OemSecurityCode,
                FileEncryptor.GetOemKey, LocalResources.StringTable.StrInvalidOEMSecurityCode);
        }

        /// <summary>
        /// Generate Project Key based on UserSecurityCode entered by user and the Password entered on users behalf.
        /// </summary>
        private void GenerateUserKey()
        {
            UserSecurityCodeError = GenerateKeyCore(Password, UserSecurityCode,
                FileEncryptor.GetUserKey, LocalResources.StringTable.StrInvalidUserSecurityCode);
        }

#endregion Key Generation

        /// <summary>
        /// Only the code for the currently selected type drives the key; the other codes are kept
        /// but ignored. An unknown type leaves the key unchanged.
        /// </summary>
        private void GenerateProjectKey()
        {
            switch( EncryptionType )
            {
                case ProjectEncryptionType.Controller:  GenerateControllerKey();    break;
                case ProjectEncryptionType.Oem:         GenerateOemKey();           break;
                case ProjectEncryptionType.User:        GenerateUserKey();          break;
                default: break;
            }
        }

        /// <summary>
        /// Returns an empty string for no error. Empty input counts as valid. Otherwise input is
        /// rejected for being all whitespace, for leading whitespace and for trailing whitespace,
        /// in that order. Because Trim also removes CR/LF, line breaks at either end are reported
        /// as start or end whitespace, and only interior ones reach the final check, e.g. "A\nB".
        /// </summary>
        private string ValidateSecurityCode(string securityCode)
        {
            if( string.IsNullOrEmpty(securityCode) )
                return string.Empty;

            // Ensure Security Code doesn't contain spaces
            string tmp = securityCode.Trim();
            if( string.IsNullOrEmpty(tmp) )
                return LocalResources.StringTable.ErrSecurityCodeCanNotBeWhiteSpaces;
            
            // Check Left Space
            tmp = securityCode.TrimStart();
            if( string.Compare(tmp, securityCode) != 0 )
                return LocalResources.StringTable.ErrSecurityCodeWhiteSpacesStart;

            // Check Right Space
            tmp = tmp.TrimEnd();
            if( string.Compare(tmp, securityCode) != 0 )
                return LocalResources.StringTable.ErrSecurityCodeWhiteSpacesEnd;

            // nor does it contain CR/LF
            if( tmp.IndexOfAny(new char[] { '\r', '\n' }) != -1 )
                return LocalResources.StringTable.ErrSecurityCodeCanNotContainLF;

            // No error
            return string.Empty;
        }

        private void FillEntries()
        {
            // Handlers are detached from the old entries before the list is cleared, so discarded
            // entries do not keep them.
            UnsubscribeHandlers();

            _items.Clear();
            if( SourceProject != null )
            {
                foreach( IProjectItem item in SourceProject.Items )
                {
                    ProgramEntry entry = new ProgramEntry(item);
                    _items.Add(entry);
                }
            }

            // Reattaches every registered item handler to the new entries.
            SubscribeHandlers();
        }
        #endregion Private Functions

        #region Public Properties ============================================================================

#region Encryption Keys

        /// <summary>
        /// Shared with the password page for both its tooltip and its next-page check.
        /// </summary>
        public int MinPasswordLength { get { return 4; } }

        /// <summary>
        /// Return the Encryption Keys related to Entries in the Source Project
        /// </summary>
        public IEnumerable<ProgramEntry> Entries { get { return _items; } }

        public IMainWindow MainWindow { get { return _mw; } }

        public ProjectEncryptionType EncryptionType 
        {
            get
            {
                return _encryptionType;
            }
            set
            {
                if( value != _encryptionType )
                {
                    _encryptionType = value;
                    // The key is regenerated before the type notification, so listeners of
                    // EncryptionType already see the matching ProjectKey.
                    GenerateProjectKey();
                    NotifyPropertyChanged("EncryptionType");
                }
            }
        }

        /// <remarks>This property is strictly a calculated property from the underlying 'FileEncryptor.GetXXXKey'
        /// depending on the selected 'EncryptionType' by the user. Technically, it is a 'dead-end' and should only
        /// exist in an Dependency way. However due to the interface constraints included in 'EncryptWizardProject'
        /// WizardPage's (OnNext/OnReset), the 'ProjectFileEncrypt' file uses the 'ProjectEncryptor.EncryptionKey'
        /// for setting up the 'EncryptorData.ProjectKey'
        /// </remarks>
        public string ProjectKey
        {
            get
            {
                return _projectKey;
            }
            private set
            {
                // Silently drops writes while locked, including the empty key GenerateKeyCore
                // writes on bad input.
                if( ProjectKeyLock == true )
                    return;

                if( _projectKey != value )
                {
                    _projectKey = value;
                    NotifyPropertyChanged("ProjectKey");
                }
            }
        }

        private bool ProjectKeyLock
        {
            get
            {
                return _projectKeyLock;
            }
            set
            {
                if( _projectKeyLock != value )
                {
                    _projectKeyLock = value;
                    NotifyPropertyChanged("ProjectKeyLock");
                }
            }
        }
 
        public string ControllerSecurityCode
        {
            get
            {
                return _controllerSecurityCode;
            }
            set
            {
                if( _controllerSecurityCode != value )
                {
                    _controllerSecurityCode = value;
                    // The validation error is set first. When Controller is the current type,
                    // GenerateProjectKey then replaces it with GenerateKeyCore's result, which may
                    // be the general failure message.
                    ControllerSecurityCodeError = ValidateSecurityCode(_controllerSecurityCode);
                    GenerateProjectKey();
                    NotifyPropertyChanged("ControllerSecurityCode");
                }
            }
        }

        public string ControllerSecurityCodeError
        {
            get
            {
                return _controllerSecurityCodeError;
            }
            private set
            {
                if( _controllerSecurityCodeError != value )
                {
                    _controllerSecurityCodeError = value;
                    NotifyPropertyChanged("ControllerSecurityCodeError");
                }
            }
        }
                    
        public string OemSecurityCode
        {
            get
            {
                return _oemSecurityCode;
            }
            set
            {
                if( _oemSecurityCode != value )
                {
                    _oemSecurityCode = value;
                    // Same pattern as the controller code: validation first, then key generation
                    // overwrites the error only when the type is Oem.
                    OemSecurityCodeError = ValidateSecurityCode(_oemSecurityCode);
                    GenerateProjectKey();
                    NotifyPropertyChanged("OemSecurityCode");
                }
            }
        }
        
        public string OemSecurityCodeError
        {
            get
            {
                return _oemSecurityCodeError;
            }
            private set
            {
                if( _oemSecurityCodeError != value )
                {
                    _oemSecurityCodeError = value;
                    NotifyPropertyChanged("OemSecurityCodeError");
                }
            }
        }

        public string UserSecurityCode
        {
            get
            {
                return _userSecurityCode;
            }
            set
            {
                if( _userSecurityCode != value )
                {
                    _userSecurityCode = value;
                    // Same pattern again, with key generation applying only when the type is User.
                    UserSecurityCodeError = ValidateSecurityCode(_userSecurityCode);
                    GenerateProjectKey();
                    NotifyPropertyChanged("UserSecurityCode");
                }
            }
        }

        public string UserSecurityCodeError
        {
            get
            {
                return _userSecurityCodeError;
            }
            private set
            {
                if( _userSecurityCodeError != value )
                {
                    _userSecurityCodeError = value;
                    NotifyPropertyChanged("UserSecurityCodeError");
                }
            }
        }

        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                if( _password != value )
                {
                    _password = value;
                    // Re-derives the key from the current type's code. The password page sets this
                    // in OnNextPage.
                    GenerateProjectKey();
                    NotifyPropertyChanged("Password");
                }
            }
        }

        public string EncryptionGroup
        {
            get
            {
                return _encryptionGroup;
            }
            set
            {
                if ( _encryptionGroup != value )
                {
                    _encryptionGroup = value;
                    // Validation runs before the notification, so the page's handler sees the
                    // updated EncryptionGroupError when it re-evaluates CanMoveToNextPage.
                    ValidateEncryptionGroup();
                    NotifyPropertyChanged("EncryptionGroup");
                }
            }
        }

        public DataFieldMode EncryptionGroupMode
        {
            get
            {
                return _encryptionGroupMode;
            }
            set
            {
                if ( _encryptionGroupMode != value )
                {
                    // Only notifies; the password page recomputes the group field's visibility and
                    // read-only state from this.
                    _encryptionGroupMode = value;
                    NotifyPropertyChanged("EncryptionGroupMode");
                }
            }
        }

        public string EncryptionGroupError
        {
            get
            {
                return _encryptionGroupError;
            }
            private set
            {
                if( _encryptionGroupError != value )
                {
                    _encryptionGroupError = value;
                    NotifyPropertyChanged("EncryptionGroupError");
                }
            }
        }

        public string FeatureEnableCode
        {
            get
            {
                return _featureEnableCode;
            }
            set 
            {
                if(_featureEnableCode != value)
                {
                    _featureEnableCode = value;
                    NotifyPropertyChanged("FeatureEnableCode");
                }
            }
        }

#endregion Encryption Keys

#region Project Error 

        public string SourceProjectLoadError
        {
            get
            {
                return _sourceProjectLoadError;
            }
            private set
            {
                if( _sourceProjectLoadError != value )
                {
                    _sourceProjectLoadError = value;
                    NotifyPropertyChanged("SourceProjectLoadError");
                }
            }
        }
        #endregion Project Error

#region Source Project

        /// <summary>
        /// Determine the Path of the project that needs to be encrypted/decrypted. 
        /// </summary>
        public string SourceProjectPath
        {
            get
            {
                return _sourceProjectPath;
            }
            // Order matters: the old project is disposed first, and the error is reset to
            // no-project before loading. An empty path or missing main window therefore leaves no
            // project, that message and an empty entry list.
            set
            {
                if( _sourceProjectPath != value )
                {
                    // Dispose the old source project
                    DisposeProject();

                    _sourceProjectPath = value;

                    // Load the new source project
                    SourceProjectLoadError = LocalResources.StringTable.StrNoProjectSelected;
                    if (this.MainWindow != null && string.IsNullOrEmpty(_sourceProjectPath) == false)
                    {
                        // Load the new project
                        try
                        {
                            SourceProject = this.MainWindow.ProjectManager.ReadProject(_sourceProjectPath);
                            // A project that already has encrypted items is disposed, and the
                            // throw routes into the catch below, so its message becomes the load
                            // error. This check only rejects projects when multi-password
                            // encryption is disabled.
                            if (SourceProject != null && ProjectHasProtectedItems(SourceProject))
                            {
                                DisposeProject();
                                throw new ApplicationException(LocalResources.StringTable.StrProjectHasAlreadyProtectedItems);
                            }
                            else
                            {
                                SourceProjectLoadError = string.Empty;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any load failure is reported as text rather than propagated.
                            // SourceProject stays null because the old project was already
                            // disposed.
                            SourceProjectLoadError = ex.Message;
                        }
                    }

                    NotifyPropertyChanged("SourceProjectPath");

                    // Entries and group validation are refreshed on every path change, including
                    // failed loads.
                    FillEntries();
                    ValidateEncryptionGroup();
                }
            }
        }

        /// <summary>
        /// Get a reference to the Source Project
        /// </summary>
        public IProject SourceProject 
        {
            get 
            { 
                return _sourceProject; 
            }
            private set
            {
                if(_sourceProject != value)
                {
                    _sourceProject = value;

                    NotifyPropertyChanged("SourceProject");
                }
            }
        }

        private void DisposeProject()
        {
            if( SourceProject != null && this.MainWindow != null )
            {
                // The project manager releases the project, and the reference is cleared so later
                // calls do nothing.
                this.MainWindow.ProjectManager.DisposeProject(SourceProject);
                SourceProject = null;
            }
        }

        public void LockProjectKey( string projectKey )
        {
            // Writes the field directly because the setter would reject the write once the lock is
            // set. The explicit notification replaces the one the setter would have raised.
            _projectKey = projectKey;
            ProjectKeyLock = true;
            NotifyPropertyChanged("ProjectKey");
        }

        public void UnlockProjectKey()
        {
            ProjectKeyLock = false;
            // After unlocking, the key is rebuilt from the current type, code and password,
            // discarding the locked value.
            GenerateProjectKey();
        }

#endregion Source Project

#region Destination Project

        /// <summary>
        /// Determine the Path of the project that needs be output by the encryption/decryption process.
        /// </summary>
        public string DestinationProjectPath
        {
            get
            {
                return _destinationProjectPath;
            }
            set
            {
                if (_destinationProjectPath != value)
                {
                    _destinationProjectPath = value;

                    NotifyPropertyChanged("DestinationProjectPath");
                }
            }
        }

        public FolderCleanupMode FolderCleanupMode
        {
            get
            {
                return _folderCleanupMode;
            }
            set
            {
                if( _folderCleanupMode != value )
                {
                    _folderCleanupMode = value;
                    NotifyPropertyChanged("FolderCleanupMode");
                }
            }
        }
        #endregion Destination Project
        #endregion Properties

        #region Public Functions ==================================================================================
        /// <summary>
        /// Only applies with multi-password encryption enabled. It reports whether any encrypted
        /// item already uses this group name, compared case-insensitively.
        /// </summary>
        private bool CheckForSameEncryptionGroups( IProject project )
        {
            if (Properties.Settings.Default.EnableMultiPasswordEncryption == false)
                return false;

            foreach ( IProjectItem item in project.Items )
            {
                if ( item.IsItemEncrypted &&
                    string.Compare(item.EncryptionGroup, EncryptionGroup, true) == 0 )
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The inverse setting of the check above: only with multi-password encryption disabled
        /// does any encrypted item count as already protected.
        /// </summary>
        private bool ProjectHasProtectedItems( IProject project )
        {
            if (Properties.Settings.Default.EnableMultiPasswordEncryption)
                return false;

            foreach (IProjectItem item in project.Items)
            {
                if (item.IsItemEncrypted)
                    return true;
            }
            return false;
        }

        public string ValidateProject(IProject project)
        {
            return ValidateProject(project, false);
        }

        private void ValidateEncryptionGroup()
        {
            string encryptionGroupError = string.Empty;

            // With multi-password encryption disabled, the group is never validated and the error
            // is always cleared.
            if ( Properties.Settings.Default.EnableMultiPasswordEncryption == true )
            {
                if ( string.IsNullOrWhiteSpace(EncryptionGroup) )
                    encryptionGroupError = LocalResources.StringTable.StrEncryptionGroupCanNotBeEmpty;
                else if ( SourceProject != null && CheckForSameEncryptionGroups(SourceProject) == true )
                    encryptionGroupError = LocalResources.StringTable.ErrGroupNameAlreadyExists;
            }

            EncryptionGroupError = encryptionGroupError;
        }

        /// <summary>
        /// Returns the first problem found, or an empty string when the project is acceptable. The
        /// destination comparison ignores case, so "C:\A.prj" and "c:\a.prj" count as the same
        /// file.
        /// </summary>
        public string ValidateProject(IProject project, bool checkForSameUserID)
        {
            if (ProjectHasProtectedItems(project))
                return LocalResources.StringTable.StrProjectHasAlreadyProtectedItems;

            if ( checkForSameUserID && CheckForSameEncryptionGroups(project) == true )
                return LocalResources.StringTable.ErrGroupNameAlreadyExists;

            if( string.Compare(project.FileName, DestinationProjectPath, true) == 0 )
                return LocalResources.StringTable.StrSelectDifferentSourceProject;

            return string.Empty;

        }

        public void EncryptProject()
        {
            // The work runs through CancelableOperation in UI context. When the destination is
            // empty or no project is loaded, nothing happens at all.
            SharedLibrary.CancelableOperation.ExecuteInUIContext(delegate(SharedLibrary.CancelableOperation.UICancelableOperationContext oc)
            {
                // Parameters should have been validated prior to starting process
                if ( string.IsNullOrEmpty(DestinationProjectPath) == false && SourceProject != null && SourceProject.IsProject == true )
                {
                    // if project is encrypted prior to decrypting then it will be impossible to 
                    // encrypt the project from within this encryptor, but the project can still be
                    // decrypted using the encryptor.
                    //
                    string preliminaryTestResult = ValidateProject(SourceProject, true);
                    // Validation problems abort the operation as ApplicationException with the
                    // localized message.
                    if (string.IsNullOrEmpty(preliminaryTestResult) == false)
                        throw new ApplicationException(preliminaryTestResult);

                    // Ensure that the chosen destination is NOT the current project
                    if (this.MainWindow.Project.IsProject && string.Compare(DestinationProjectPath, this.MainWindow.Project.FileName, true) == 0)
                        throw new ApplicationException(LocalResources.StringTable.StrNotPossibleToOverwriteProject);

                    ProjectComponent components = ProjectComponent.All;
                    // The destination receives the project as it is before protection. The marked
                    // items below are then protected in the source project itself.
                    this.MainWindow.ProjectManager.SaveProjectAs(SourceProject, DestinationProjectPath, components, FolderCleanupMode.DoNothing);

                    // It makes sense to move controller security code to the front of the MRU
                    RecentlyUsedControllerKeys.AddControllerKey(ControllerSecurityCode, true);

                    // Overwrite is enabled, and every protected item uses this password and group.
                    FileEncryptionService fes = new FileEncryptionService();
                    fes.Overwrite = true;
                    // Set the actual password used to open files
                    fes.Password = Password;

                    // Group assigned to all source files
                    fes.EncryptionGroup = EncryptionGroup;

                    // Source files to encrypt
                    foreach( ProgramEntry progEntry in this.Entries )
                    {
                        if( progEntry.MarkForEncryption )
                        {
                            // Only entries the user marked are protected.
                            SourceProject.ProtectItem(progEntry.Program, fes);
                        }
                    }
                    // Save source project File
                    this.MainWindow.ProjectManager.SaveProject(SourceProject, components);

                    // Reload source project
                    string sourceProjectPath = SourceProjectPath;
                    // The setter acts only on a changed value, so the field is cleared first to
                    // force a full reload, entry rebuild and group check.
                    _sourceProjectPath = string.Empty;
                    SourceProjectPath = sourceProjectPath;

                }
            },
            CancelableOperation.UICancelableOperationOption.Default);
        }
        #endregion

        #region HelpProcessingSupport =============================================================================

        public void LaunchHelp(string helpTopic)
        {
            if( _help != null )
            {
                _mw.RunTryCatchBlock( delegate()
                {
                    // The topic is upper-cased before lookup; a null or empty topic becomes an
                    // empty string. Exceptions go through the main window's try-catch wrapper.
                    _help.LaunchHelp(string.IsNullOrEmpty(helpTopic) == false ? helpTopic.ToUpper() : string.Empty);
                });
            }
        }
        #endregion HelpProcessing Support

        #region List<ProjectEntry> Implementation =================================================================
        /// <summary>
        /// Handlers registered from outside, attached to every current entry and re-attached to
        /// each new set of entries.
        /// </summary>
        private List<PropertyChangedEventHandler> _itemHandlers = new List<PropertyChangedEventHandler>();

        private void SubscribeHandlers(ProgramEntry item)
        {
            foreach (PropertyChangedEventHandler handler in _itemHandlers)
            {
                item.PropertyChanged += handler;
            }
        }

        private void SubscribeHandlers()
        {
            // C# events allow the same handler twice, so a full unsubscribe pass comes first to
            // keep each handler attached once per entry.
            UnsubscribeHandlers();

            // Nothing is attached when no project is loaded.
            if (SourceProject != null)
            {
                foreach (ProgramEntry entry in this.Entries)
                {
                    SubscribeHandlers(entry);
                }
            }
        }

        private void UnsubscribeHandlers(ProgramEntry item)
        {
            foreach (PropertyChangedEventHandler handler in _itemHandlers)
            {
                item.PropertyChanged -= handler;
            }
        }

        private void UnsubscribeHandlers()
        {
            foreach (ProgramEntry entry in this.Entries)
            {
                UnsubscribeHandlers(entry);
            }
        }

        public void RegisterProjectItemEventHandler(PropertyChangedEventHandler handler)
        {
            // Registering a handler twice is ignored; a new handler is attached to all existing
            // entries right away.
            if (_itemHandlers.Contains(handler) == false)
            {
                _itemHandlers.Add(handler);

                SubscribeHandlers();
            }
        }

        public void UnregisterProjectItemEventHandler(PropertyChangedEventHandler handler)
        {
            // Only removes the handler from the list used by later subscribe and unsubscribe
            // passes.
            _itemHandlers.Remove(handler);
        }
        #endregion List<ProjectEntry> Implementation

        #region IDisposable Members ===============================================================================
        /// <summary>
        /// Part of <see cref="IDisposable"/> interface. Perform dispose.
        /// </summary>
        public void Dispose()
        {
            // Saves the recently used controller keys on the first call.
            OnDispose(true);
        }
        #endregion
    }
}
