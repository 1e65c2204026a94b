namespace Jalvador.MotionPerfect.LocalResources {
    public partial class StringTable {
        
        public static string StrProjectEncryptionNotAvailable {
            get {
                return ResourceManager.GetString("StrProjectEncryptionNotAvailable", resourceCulture);
            }
        }
        
        public static string StrProjectExportError {
            get {
                return ResourceManager.GetString("StrProjectExportError", resourceCulture);
            }
        }
        
        public static string StrProjectExportFailed {
            get {
                return ResourceManager.GetString("StrProjectExportFailed", resourceCulture);
            }
        }
        
        public static string StrProjectFileNameNeedsToMatchContainingFolderName {
            get {
                return ResourceManager.GetString("StrProjectFileNameNeedsToMatchContainingFolderName", resourceCulture);
            }
        }
        
        public static string StrProjectHasAlreadyProtectedItems {
            get {
                return ResourceManager.GetString("StrProjectHasAlreadyProtectedItems", resourceCulture);
            }
        }
        
        public static string StrProjectImportFailed {
            get {
                return ResourceManager.GetString("StrProjectImportFailed", resourceCulture);
            }
        }
        
        public static string StrProjectIsArchiveForEncryption {
            get {
                return ResourceManager.GetString("StrProjectIsArchiveForEncryption", resourceCulture);
            }
        }
        
        public static string StrProjectIsCreatedByPreviousVersionOfTheSoftware {
            get {
                return ResourceManager.GetString("StrProjectIsCreatedByPreviousVersionOfTheSoftware", resourceCulture);
            }
        }
        
        public static string StrProjectItemOfType_0_NotSupportedAndWillBeIgnored {
            get {
                return ResourceManager.GetString("StrProjectItemOfType_0_NotSupportedAndWillBeIgnored", resourceCulture);
            }
        }
        
        public static string StrProjectItemsFolderNotPresentOnSDCard {
            get {
                return ResourceManager.GetString("StrProjectItemsFolderNotPresentOnSDCard", resourceCulture);
            }
        }
        
        public static string StrProjectItemWithSameNameAlreadyExistsButDiffersInType {
            get {
                return ResourceManager.GetString("StrProjectItemWithSameNameAlreadyExistsButDiffersInType", resourceCulture);
            }
        }
        
        public static string StrProjectKey {
            get {
                return ResourceManager.GetString("StrProjectKey", resourceCulture);
            }
        }
        
        public static string StrProjectLoadError {
            get {
                return ResourceManager.GetString("StrProjectLoadError", resourceCulture);
            }
        }
        
        public static string StrProjectName_ {
            get {
                return ResourceManager.GetString("StrProjectName_", resourceCulture);
            }
        }
        
        public static string StrProjectNoLongerSynchronizedWithControllerSwitchingToToolMode {
            get {
                return ResourceManager.GetString("StrProjectNoLongerSynchronizedWithControllerSwitchingToToolMode", resourceCulture);
            }
        }
        
        public static string StrProjectPath {
            get {
                return ResourceManager.GetString("StrProjectPath", resourceCulture);
            }
        }
        
        public static string StrProjects {
            get {
                return ResourceManager.GetString("StrProjects", resourceCulture);
            }
        }
        
        public static string StrProjectSynchronisationCancelled {
            get {
                return ResourceManager.GetString("StrProjectSynchronisationCancelled", resourceCulture);
            }
        }
        
        public static string StrProjectVersionIsOldForEncryption {
            get {
                return ResourceManager.GetString("StrProjectVersionIsOldForEncryption", resourceCulture);
            }
        }
        
        public static string StrProjectWasCreatedOnADifferentControllerType {
            get {
                return ResourceManager.GetString("StrProjectWasCreatedOnADifferentControllerType", resourceCulture);
            }
        }
        
        public static string StrProjectWasEncryptedWithController {
            get {
                return ResourceManager.GetString("StrProjectWasEncryptedWithController", resourceCulture);
            }
        }
        
        public static string StrProjectWasEncryptedWithOEM {
            get {
                return ResourceManager.GetString("StrProjectWasEncryptedWithOEM", resourceCulture);
            }
        }
        
        public static string StrProjectWasEncryptedWithUser {
            get {
                return ResourceManager.GetString("StrProjectWasEncryptedWithUser", resourceCulture);
            }
        }
        
        public static string StrQuickFind {
            get {
                return ResourceManager.GetString("StrQuickFind", resourceCulture);
            }
        }
        
        public static string StrQuickReplace {
            get {
                return ResourceManager.GetString("StrQuickReplace", resourceCulture);
            }
        }
        
        public static string StrRange {
            get {
                return ResourceManager.GetString("StrRange", resourceCulture);
            }
        }
        
        public static string StrRange_ {
            get {
                return ResourceManager.GetString("StrRange_", resourceCulture);
            }
        }
        
        public static string StrReadCarefully {
            get {
                return ResourceManager.GetString("StrReadCarefully", resourceCulture);
            }
        }
        
        public static string StrReadingValues {
            get {
                return ResourceManager.GetString("StrReadingValues", resourceCulture);
            }
        }
        
        public static string StrRebuildingDirectory {
            get {
                return ResourceManager.GetString("StrRebuildingDirectory", resourceCulture);
            }
        }
        
        public static string StrRecent {
            get {
                return ResourceManager.GetString("StrRecent", resourceCulture);
            }
        }
        
        public static string StrRecentProjects___ {
            get {
                return ResourceManager.GetString("StrRecentProjects___", resourceCulture);
            }
        }
        
        public static string StrReconnect {
            get {
                return ResourceManager.GetString("StrReconnect", resourceCulture);
            }
        }
        
        public static string StrReconnecting {
            get {
                return ResourceManager.GetString("StrReconnecting", resourceCulture);
            }
        }
        
        public static string StrReconnectingToController {
            get {
                return ResourceManager.GetString("StrReconnectingToController", resourceCulture);
            }
        }
        
        public static string StrReconnectionWasCancelledByUser {
            get {
                return ResourceManager.GetString("StrReconnectionWasCancelledByUser", resourceCulture);
            }
        }
        
        public static string StrReconnectorNotInitializedProperlyOrDisposed {
            get {
                return ResourceManager.GetString("StrReconnectorNotInitializedProperlyOrDisposed", resourceCulture);
            }
        }
        
        public static string StrReconnectTimeout {
            get {
                return ResourceManager.GetString("StrReconnectTimeout", resourceCulture);
            }
        }
        
        public static string StrRedo {
            get {
                return ResourceManager.GetString("StrRedo", resourceCulture);
            }
        }
        
        public static string StrReenterPassword {
            get {
                return ResourceManager.GetString("StrReenterPassword", resourceCulture);
            }
        }
        
        public static string StrReEnumerate {
            get {
                return ResourceManager.GetString("StrReEnumerate", resourceCulture);
            }
        }
        
        public static string StrRefreshRates {
            get {
                return ResourceManager.GetString("StrRefreshRates", resourceCulture);
            }
        }
        
        public static string StrREMOTEEndOfJalvadorPCActiveXSynchronousLink {
            get {
                return ResourceManager.GetString("StrREMOTEEndOfJalvadorPCActiveXSynchronousLink", resourceCulture);
            }
        }
        
        public static string StrRemotePort {
            get {
                return ResourceManager.GetString("StrRemotePort", resourceCulture);
            }
        }
        
        public static string StrRemoteProjectData {
            get {
                return ResourceManager.GetString("StrRemoteProjectData", resourceCulture);
            }
        }
        
        public static string StrRemove {
            get {
                return ResourceManager.GetString("StrRemove", resourceCulture);
            }
        }
        
        public static string StrRemoveSettings {
            get {
                return ResourceManager.GetString("StrRemoveSettings", resourceCulture);
            }
        }
        
        public static string StrRemoveSettingsFromX {
            get {
                return ResourceManager.GetString("StrRemoveSettingsFromX", resourceCulture);
            }
        }
        
        public static string StrRemovingBackups {
            get {
                return ResourceManager.GetString("StrRemovingBackups", resourceCulture);
            }
        }
        
        public static string StrRemovingItemsOnlyAllowedInSyncMode {
            get {
                return ResourceManager.GetString("StrRemovingItemsOnlyAllowedInSyncMode", resourceCulture);
            }
        }
        
        public static string StrRemovingItemThatDoesNotBelongToTheProject {
            get {
                return ResourceManager.GetString("StrRemovingItemThatDoesNotBelongToTheProject", resourceCulture);
            }
        }
        
        public static string StrRename {
            get {
                return ResourceManager.GetString("StrRename", resourceCulture);
            }
        }
        
        public static string StrRenameFailed_0_ {
            get {
                return ResourceManager.GetString("StrRenameFailed_0_", resourceCulture);
            }
        }
        
        public static string StrRenamingItemThatDoesNotBelongToTheProject {
            get {
                return ResourceManager.GetString("StrRenamingItemThatDoesNotBelongToTheProject", resourceCulture);
            }
        }
        
        public static string StrRenamingProjectItemWithFixedName {
            get {
                return ResourceManager.GetString("StrRenamingProjectItemWithFixedName", resourceCulture);
            }
        }
        
        public static string StrReplace {
            get {
                return ResourceManager.GetString("StrReplace", resourceCulture);
            }
        }
        
        public static string StrReplaceAll {
            get {
                return ResourceManager.GetString("StrReplaceAll", resourceCulture);
            }
        }
        
        public static string StrReplacedXMatches {
            get {
                return ResourceManager.GetString("StrReplacedXMatches", resourceCulture);
            }
        }
        
        public static string StrReplacementCharacterIsZeroOrNotAValidASCIICharacter {
            get {
                return ResourceManager.GetString("StrReplacementCharacterIsZeroOrNotAValidASCIICharacter", resourceCulture);
            }
        }
        
        public static string StrReplaceWith_ {
            get {
                return ResourceManager.GetString("StrReplaceWith_", resourceCulture);
            }
        }
        
        public static string StrReplacingLine_0_ {
            get {
                return ResourceManager.GetString("StrReplacingLine_0_", resourceCulture);
            }
        }
        
        public static string StrReportPrepared {
            get {
                return ResourceManager.GetString("StrReportPrepared", resourceCulture);
            }
        }
        
        public static string StrReProgram {
            get {
                return ResourceManager.GetString("StrReProgram", resourceCulture);
            }
        }
        
        public static string StrReset {
            get {
                return ResourceManager.GetString("StrReset", resourceCulture);
            }
        }
        
        public static string StrResetAll {
            get {
                return ResourceManager.GetString("StrResetAll", resourceCulture);
            }
        }
        
        public static string StrResetAllDescription {
            get {
                return ResourceManager.GetString("StrResetAllDescription", resourceCulture);
            }
        }
        
        public static string StrResetController {
            get {
                return ResourceManager.GetString("StrResetController", resourceCulture);
            }
        }
        
        public static string StrResetControllerModifiedMC_CONFIG {
            get {
                return ResourceManager.GetString("StrResetControllerModifiedMC_CONFIG", resourceCulture);
            }
        }
        
        public static string StrResetControllerNow {
            get {
                return ResourceManager.GetString("StrResetControllerNow", resourceCulture);
            }
        }
        
        public static string StrResetDesktopDescription {
            get {
                return ResourceManager.GetString("StrResetDesktopDescription", resourceCulture);
            }
        }
        
        public static string StrResetDesktopSettings {
            get {
                return ResourceManager.GetString("StrResetDesktopSettings", resourceCulture);
            }
        }
        
        public static string StrResetLogFiles {
            get {
                return ResourceManager.GetString("StrResetLogFiles", resourceCulture);
            }
        }
        
        public static string StrResetMC {
            get {
                return ResourceManager.GetString("StrResetMC", resourceCulture);
            }
        }
        
        public static string StrResettingController {
            get {
                return ResourceManager.GetString("StrResettingController", resourceCulture);
            }
        }
        
        public static string StrResetToDefaults {
            get {
                return ResourceManager.GetString("StrResetToDefaults", resourceCulture);
            }
        }
        
        public static string StrResolve {
            get {
                return ResourceManager.GetString("StrResolve", resourceCulture);
            }
        }
        
        public static string StrResolve___ {
            get {
                return ResourceManager.GetString("StrResolve___", resourceCulture);
            }
        }
        
        public static string StrResolveEncryptionTypeDescription {
            get {
                return ResourceManager.GetString("StrResolveEncryptionTypeDescription", resourceCulture);
            }
        }
        
        public static string StrResolveProjectKeyDescription {
            get {
                return ResourceManager.GetString("StrResolveProjectKeyDescription", resourceCulture);
            }
        }
        
        public static string StrRestoreOriginalRange {
            get {
                return ResourceManager.GetString("StrRestoreOriginalRange", resourceCulture);
            }
        }
        
        public static string StrRestoreProjectFromBackup {
            get {
                return ResourceManager.GetString("StrRestoreProjectFromBackup", resourceCulture);
            }
        }
        
        public static string StrRetry {
            get {
                return ResourceManager.GetString("StrRetry", resourceCulture);
            }
        }
        
        public static string StrRetryConnectionAttempt {
            get {
                return ResourceManager.GetString("StrRetryConnectionAttempt", resourceCulture);
            }
        }
        
        public static string StrRetypeCode {
            get {
                return ResourceManager.GetString("StrRetypeCode", resourceCulture);
            }
        }
        
        public static string StrReverse {
            get {
                return ResourceManager.GetString("StrReverse", resourceCulture);
            }
        }
        
        public static string StrRun {
            get {
                return ResourceManager.GetString("StrRun", resourceCulture);
            }
        }
        
        public static string StrRunning {
            get {
                return ResourceManager.GetString("StrRunning", resourceCulture);
            }
        }
        
        public static string StrRunning___ {
            get {
                return ResourceManager.GetString("StrRunning___", resourceCulture);
            }
        }
        
        public static string StrRunningPowerUpPrograms {
            get {
                return ResourceManager.GetString("StrRunningPowerUpPrograms", resourceCulture);
            }
        }
        
        public static string StrRunNone {
            get {
                return ResourceManager.GetString("StrRunNone", resourceCulture);
            }
        }
        
        public static string StrRuntimeError {
            get {
                return ResourceManager.GetString("StrRuntimeError", resourceCulture);
            }
        }
        
        public static string StrRuntimeErrorIn_0_1_ {
            get {
                return ResourceManager.GetString("StrRuntimeErrorIn_0_1_", resourceCulture);
            }
        }
        
        public static string StrRunType {
            get {
                return ResourceManager.GetString("StrRunType", resourceCulture);
            }
        }
        
        public static string StrSameKeyAndGroup {
            get {
                return ResourceManager.GetString("StrSameKeyAndGroup", resourceCulture);
            }
        }
        
        public static string StrSameKeyAndGroupDetais {
            get {
                return ResourceManager.GetString("StrSameKeyAndGroupDetais", resourceCulture);
            }
        }
        
        public static string StrSave {
            get {
                return ResourceManager.GetString("StrSave", resourceCulture);
            }
        }
        
        public static string StrSave___ {
            get {
                return ResourceManager.GetString("StrSave___", resourceCulture);
            }
        }
        
        public static string StrSaveAs {
            get {
                return ResourceManager.GetString("StrSaveAs", resourceCulture);
            }
        }
        
        public static string StrSaveProject {
            get {
                return ResourceManager.GetString("StrSaveProject", resourceCulture);
            }
        }
        
        public static string StrSaveToFile_ {
            get {
                return ResourceManager.GetString("StrSaveToFile_", resourceCulture);
            }
        }
        
        public static string StrScanError0 {
            get {
                return ResourceManager.GetString("StrScanError0", resourceCulture);
            }
        }
        
        public static string StrScanningModules {
            get {
                return ResourceManager.GetString("StrScanningModules", resourceCulture);
            }
        }
        
        public static string StrSDCard {
            get {
                return ResourceManager.GetString("StrSDCard", resourceCulture);
            }
        }
        
        public static string StrSDCardInserted {
            get {
                return ResourceManager.GetString("StrSDCardInserted", resourceCulture);
            }
        }
        
        public static string StrSDCardNotInserted {
            get {
                return ResourceManager.GetString("StrSDCardNotInserted", resourceCulture);
            }
        }
        
        public static string StrSDCardNotPresent {
            get {
                return ResourceManager.GetString("StrSDCardNotPresent", resourceCulture);
            }
        }
        
        public static string StrSDCardNotSupported {
            get {
                return ResourceManager.GetString("StrSDCardNotSupported", resourceCulture);
            }
        }
        
        public static string StrSDCardRemoved {
            get {
                return ResourceManager.GetString("StrSDCardRemoved", resourceCulture);
            }
        }
        
        public static string StrSDDirectoryCannotBeCreated {
            get {
                return ResourceManager.GetString("StrSDDirectoryCannotBeCreated", resourceCulture);
            }
        }
        
        public static string StrSDDirectoryCannotBeMadeCurrent {
            get {
                return ResourceManager.GetString("StrSDDirectoryCannotBeMadeCurrent", resourceCulture);
            }
        }
        
        public static string StrSearchUp {
            get {
                return ResourceManager.GetString("StrSearchUp", resourceCulture);
            }
        }
        
        public static string StrSection_0_MoreThanOneStartTagsFound {
            get {
                return ResourceManager.GetString("StrSection_0_MoreThanOneStartTagsFound", resourceCulture);
            }
        }
        
        public static string StrSection_0_MoreThanOneStopTagsFound {
            get {
                return ResourceManager.GetString("StrSection_0_MoreThanOneStopTagsFound", resourceCulture);
            }
        }
        
        public static string StrSection_0_StartTagWithoutCorrespondingStopTagFound {
            get {
                return ResourceManager.GetString("StrSection_0_StartTagWithoutCorrespondingStopTagFound", resourceCulture);
            }
        }
        
        public static string StrSection_0_StopTagPrecedesStartTag {
            get {
                return ResourceManager.GetString("StrSection_0_StopTagPrecedesStartTag", resourceCulture);
            }
        }
        
        public static string StrSection_0_StopTagWithoutCorrespondingStartTagFound {
            get {
                return ResourceManager.GetString("StrSection_0_StopTagWithoutCorrespondingStartTagFound", resourceCulture);
            }
        }
        
        public static string StrSecurityCode {
            get {
                return ResourceManager.GetString("StrSecurityCode", resourceCulture);
            }
        }
        
        public static string StrSecurityCodeBig {
            get {
                return ResourceManager.GetString("StrSecurityCodeBig", resourceCulture);
            }
        }
        
        public static string StrSecurityKey {
            get {
                return ResourceManager.GetString("StrSecurityKey", resourceCulture);
            }
        }
        
        public static string StrSelect {
            get {
                return ResourceManager.GetString("StrSelect", resourceCulture);
            }
        }
        
        public static string StrSelectADifferentProject {
            get {
                return ResourceManager.GetString("StrSelectADifferentProject", resourceCulture);
            }
        }
        
        public static string StrSelectAll {
            get {
                return ResourceManager.GetString("StrSelectAll", resourceCulture);
            }
        }
        
        public static string StrSelectAllAutomatic {
            get {
                return ResourceManager.GetString("StrSelectAllAutomatic", resourceCulture);
            }
        }
        
        public static string StrSelectAProgramToEdit {
            get {
                return ResourceManager.GetString("StrSelectAProgramToEdit", resourceCulture);
            }
        }
        
        public static string StrSelectAProgramToExport {
            get {
                return ResourceManager.GetString("StrSelectAProgramToExport", resourceCulture);
            }
        }
        
        public static string StrSelectAProjectToEncrypt {
            get {
                return ResourceManager.GetString("StrSelectAProjectToEncrypt", resourceCulture);
            }
        }
        
        public static string StrSelectAxes {
            get {
                return ResourceManager.GetString("StrSelectAxes", resourceCulture);
            }
        }
        
        public static string StrSelectAxisParameters {
            get {
                return ResourceManager.GetString("StrSelectAxisParameters", resourceCulture);
            }
        }
        
        public static string StrSelectData {
            get {
                return ResourceManager.GetString("StrSelectData", resourceCulture);
            }
        }
        
        public static string StrSelectDifferentDestinationProject {
            get {
                return ResourceManager.GetString("StrSelectDifferentDestinationProject", resourceCulture);
            }
        }
        
        public static string StrSelectDifferentSourceProject {
            get {
                return ResourceManager.GetString("StrSelectDifferentSourceProject", resourceCulture);
            }
        }
        
        public static string StrSelectDrives {
            get {
                return ResourceManager.GetString("StrSelectDrives", resourceCulture);
            }
        }
        
        public static string StrSelectDrivesForWhichParametersAreToBeSavedInSTARTUPProgram {
            get {
                return ResourceManager.GetString("StrSelectDrivesForWhichParametersAreToBeSavedInSTARTUPProgram", resourceCulture);
            }
        }
        
        public static string StrSelectEncryptionType {
            get {
                return ResourceManager.GetString("StrSelectEncryptionType", resourceCulture);
            }
        }
        
        public static string StrSelectExecutableFile {
            get {
                return ResourceManager.GetString("StrSelectExecutableFile", resourceCulture);
            }
        }
        
        public static string StrSelectFilesToBeSaved {
            get {
                return ResourceManager.GetString("StrSelectFilesToBeSaved", resourceCulture);
            }
        }
        
        public static string StrSelectFolder_ {
            get {
                return ResourceManager.GetString("StrSelectFolder_", resourceCulture);
            }
        }
        
        public static string StrSelectFPGADescription {
            get {
                return ResourceManager.GetString("StrSelectFPGADescription", resourceCulture);
            }
        }
        
        public static string StrSelectFromRunningSimulators {
            get {
                return ResourceManager.GetString("StrSelectFromRunningSimulators", resourceCulture);
            }
        }
        
        public static string StrSelectItemsToDebug {
            get {
                return ResourceManager.GetString("StrSelectItemsToDebug", resourceCulture);
            }
        }
        
        public static string StrSelectItemsToDelete {
            get {
                return ResourceManager.GetString("StrSelectItemsToDelete", resourceCulture);
            }
        }
        
        public static string StrSelectItemToCopy {
            get {
                return ResourceManager.GetString("StrSelectItemToCopy", resourceCulture);
            }
        }
        
        public static string StrSelectItemToRename {
            get {
                return ResourceManager.GetString("StrSelectItemToRename", resourceCulture);
            }
        }
        
        public static string StrSelectItemToSaveToDisk {
            get {
                return ResourceManager.GetString("StrSelectItemToSaveToDisk", resourceCulture);
            }
        }
        
        public static string StrSelectNone {
            get {
                return ResourceManager.GetString("StrSelectNone", resourceCulture);
            }
        }
        
        public static string StrSelectProjectToEncryptDescription {
            get {
                return ResourceManager.GetString("StrSelectProjectToEncryptDescription", resourceCulture);
            }
        }
        
        public static string StrSelectWhereToStoreEncryptedProject {
            get {
                return ResourceManager.GetString("StrSelectWhereToStoreEncryptedProject", resourceCulture);
            }
        }
        
        public static string StrSequenceNumber {
            get {
                return ResourceManager.GetString("StrSequenceNumber", resourceCulture);
            }
        }
        
        public static string StrSerial {
            get {
                return ResourceManager.GetString("StrSerial", resourceCulture);
            }
        }
        
        public static string StrSerialInfo {
            get {
                return ResourceManager.GetString("StrSerialInfo", resourceCulture);
            }
        }
        
        public static string StrSerialPort1 {
            get {
                return ResourceManager.GetString("StrSerialPort1", resourceCulture);
            }
        }
        
        public static string StrSerialPort2 {
            get {
                return ResourceManager.GetString("StrSerialPort2", resourceCulture);
            }
        }
        
        public static string StrSerialPortX {
            get {
                return ResourceManager.GetString("StrSerialPortX", resourceCulture);
            }
        }
        
        public static string StrSeries {
            get {
                return ResourceManager.GetString("StrSeries", resourceCulture);
            }
        }
        
        public static string StrServoPeriod {
            get {
                return ResourceManager.GetString("StrServoPeriod", resourceCulture);
            }
        }
        
        public static string StrSet {
            get {
                return ResourceManager.GetString("StrSet", resourceCulture);
            }
        }
        
        public static string StrSetCustomTime {
            get {
                return ResourceManager.GetString("StrSetCustomTime", resourceCulture);
            }
        }
        
        public static string StrSetLogFileViewer {
            get {
                return ResourceManager.GetString("StrSetLogFileViewer", resourceCulture);
            }
        }
        
        public static string StrSetNewParameters {
            get {
                return ResourceManager.GetString("StrSetNewParameters", resourceCulture);
            }
        }
        
        public static string StrSettings {
            get {
                return ResourceManager.GetString("StrSettings", resourceCulture);
            }
        }
        
        public static string StrSettings_ {
            get {
                return ResourceManager.GetString("StrSettings_", resourceCulture);
            }
        }
        
        public static string StrSetYourCommandHere {
            get {
                return ResourceManager.GetString("StrSetYourCommandHere", resourceCulture);
            }
        }
        
        public static string StrShow_sc {
            get {
                return ResourceManager.GetString("StrShow_sc", resourceCulture);
            }
        }
        
        public static string StrShowAllLines {
            get {
                return ResourceManager.GetString("StrShowAllLines", resourceCulture);
            }
        }
        
        public static string StrShowFolderContentDetails {
            get {
                return ResourceManager.GetString("StrShowFolderContentDetails", resourceCulture);
            }
        }
        
        public static string StrShowHideSystemProcesses {
            get {
                return ResourceManager.GetString("StrShowHideSystemProcesses", resourceCulture);
            }
        }
        
        public static string StrShowLineNumbers {
            get {
                return ResourceManager.GetString("StrShowLineNumbers", resourceCulture);
            }
        }
        
        public static string StrShowSidebar {
            get {
                return ResourceManager.GetString("StrShowSidebar", resourceCulture);
            }
        }
        
        public static string StrSimulator {
            get {
                return ResourceManager.GetString("StrSimulator", resourceCulture);
            }
        }
        
        public static string StrSimulatorExitedUnexpectedly {
            get {
                return ResourceManager.GetString("StrSimulatorExitedUnexpectedly", resourceCulture);
            }
        }
        
        public static string StrSimulatorInstance {
            get {
                return ResourceManager.GetString("StrSimulatorInstance", resourceCulture);
            }
        }
        
        public static string StrSimulatorInstances {
            get {
                return ResourceManager.GetString("StrSimulatorInstances", resourceCulture);
            }
        }
        
        public static string StrSimulatorOnIP {
            get {
                return ResourceManager.GetString("StrSimulatorOnIP", resourceCulture);
            }
        }
        
        public static string StrSimulatorParametersHaveBeenChanged {
            get {
                return ResourceManager.GetString("StrSimulatorParametersHaveBeenChanged", resourceCulture);
            }
        }
        
        public static string StrSize {
            get {
                return ResourceManager.GetString("StrSize", resourceCulture);
            }
        }
        
        public static string StrSkip {
            get {
                return ResourceManager.GetString("StrSkip", resourceCulture);
            }
        }
        
        public static string StrSkipAll {
            get {
                return ResourceManager.GetString("StrSkipAll", resourceCulture);
            }
        }
        
        public static string StrSkipAllDescription {
            get {
                return ResourceManager.GetString("StrSkipAllDescription", resourceCulture);
            }
        }
        
        public static string StrSkipDescription {
            get {
                return ResourceManager.GetString("StrSkipDescription", resourceCulture);
            }
        }
        
        public static string StrSkipped {
            get {
                return ResourceManager.GetString("StrSkipped", resourceCulture);
            }
        }
        
        public static string StrSlot {
            get {
                return ResourceManager.GetString("StrSlot", resourceCulture);
            }
        }
        
        public static string StrSlot_ {
            get {
                return ResourceManager.GetString("StrSlot_", resourceCulture);
            }
        }
        
        public static string StrSlot_0_1_ {
            get {
                return ResourceManager.GetString("StrSlot_0_1_", resourceCulture);
            }
        }
        
        public static string StrSoftwareIsAboutToCreateBackup {
            get {
                return ResourceManager.GetString("StrSoftwareIsAboutToCreateBackup", resourceCulture);
            }
        }
        
        public static string StrSoftwareWillAttemptToContinue___ {
            get {
                return ResourceManager.GetString("StrSoftwareWillAttemptToContinue___", resourceCulture);
            }
        }
        
        public static string StrSoftwareWillCancel___ {
            get {
                return ResourceManager.GetString("StrSoftwareWillCancel___", resourceCulture);
            }
        }
        
        public static string StrSolution_ {
            get {
                return ResourceManager.GetString("StrSolution_", resourceCulture);
            }
        }
        
        public static string StrSolutionInstanceCanBeSetOnlyOnce {
            get {
                return ResourceManager.GetString("StrSolutionInstanceCanBeSetOnlyOnce", resourceCulture);
            }
        }
        
        public static string StrSolutionItemAlreadyInitialized {
            get {
                return ResourceManager.GetString("StrSolutionItemAlreadyInitialized", resourceCulture);
            }
        }
        
        public static string StrSolutionItemSingletonInstanceAlreadyAssigned {
            get {
                return ResourceManager.GetString("StrSolutionItemSingletonInstanceAlreadyAssigned", resourceCulture);
            }
        }
        
        public static string StrSolutionLoadError {
            get {
                return ResourceManager.GetString("StrSolutionLoadError", resourceCulture);
            }
        }
        
        public static string StrSolutionSaveError {
            get {
                return ResourceManager.GetString("StrSolutionSaveError", resourceCulture);
            }
        }
        
        public static string StrSomeItemsFailedToSaveToController {
            get {
                return ResourceManager.GetString("StrSomeItemsFailedToSaveToController", resourceCulture);
            }
        }
        
        public static string StrSomeOfRequestedOperationsHaveFailed {
            get {
                return ResourceManager.GetString("StrSomeOfRequestedOperationsHaveFailed", resourceCulture);
            }
        }
        
        public static string StrSomeOfRequestedValuesAreNotPresentOnTheController {
            get {
                return ResourceManager.GetString("StrSomeOfRequestedValuesAreNotPresentOnTheController", resourceCulture);
            }
        }
        
        public static string StrSomeOfTheFilesAlreadyExistAndWillGetOverwritten {
            get {
                return ResourceManager.GetString("StrSomeOfTheFilesAlreadyExistAndWillGetOverwritten", resourceCulture);
            }
        }
        
        public static string StrSomeOfTheFilesOnControllerHaveBeenModified___ {
            get {
                return ResourceManager.GetString("StrSomeOfTheFilesOnControllerHaveBeenModified___", resourceCulture);
            }
        }
        
        public static string StrSomeOfTheProgramsCannotBeImportedDirectly {
            get {
                return ResourceManager.GetString("StrSomeOfTheProgramsCannotBeImportedDirectly", resourceCulture);
            }
        }
        
        public static string StrSortBy {
            get {
                return ResourceManager.GetString("StrSortBy", resourceCulture);
            }
        }
        
        public static string StrSource {
            get {
                return ResourceManager.GetString("StrSource", resourceCulture);
            }
        }
        
        public static string StrSourceSize_ {
            get {
                return ResourceManager.GetString("StrSourceSize_", resourceCulture);
            }
        }
        
        public static string StrSpecifiedIPAddressIsUsed {
            get {
                return ResourceManager.GetString("StrSpecifiedIPAddressIsUsed", resourceCulture);
            }
        }
        
        public static string StrSpecifiedSettingsAreUsed {
            get {
                return ResourceManager.GetString("StrSpecifiedSettingsAreUsed", resourceCulture);
            }
        }
        
        public static string StrSpecifiedSimulatorNotFound {
            get {
                return ResourceManager.GetString("StrSpecifiedSimulatorNotFound", resourceCulture);
            }
        }
        
        public static string StrSpecifyCustomConnectionSettings {
            get {
                return ResourceManager.GetString("StrSpecifyCustomConnectionSettings", resourceCulture);
            }
        }
        
        public static string StrSpecifyHowProjectKeyHasBeenGenerated {
            get {
                return ResourceManager.GetString("StrSpecifyHowProjectKeyHasBeenGenerated", resourceCulture);
            }
        }
        
        public static string StrSpeed {
            get {
                return ResourceManager.GetString("StrSpeed", resourceCulture);
            }
        }
        
        public static string StrStartAt_ {
            get {
                return ResourceManager.GetString("StrStartAt_", resourceCulture);
            }
        }
        
        public static string StrStartIndexMustBeGreater {
            get {
                return ResourceManager.GetString("StrStartIndexMustBeGreater", resourceCulture);
            }
        }
        
        public static string StrStartIndexMustBePositive {
            get {
                return ResourceManager.GetString("StrStartIndexMustBePositive", resourceCulture);
            }
        }
        
        public static string StrStartingSimulator {
            get {
                return ResourceManager.GetString("StrStartingSimulator", resourceCulture);
            }
        }
        
        public static string StrStartLineLineCountSpansOutsidePossibleLineRange {
            get {
                return ResourceManager.GetString("StrStartLineLineCountSpansOutsidePossibleLineRange", resourceCulture);
            }
        }
    }
}
