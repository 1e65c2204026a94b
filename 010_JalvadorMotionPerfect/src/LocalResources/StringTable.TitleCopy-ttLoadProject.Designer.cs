namespace Jalvador.MotionPerfect.LocalResources {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    public partial class StringTable {
        
        public static string TitleCopyItem {
            get {
                return ResourceManager.GetString("TitleCopyItem", resourceCulture);
            }
        }
        
        public static string TitleCreateDirectory {
            get {
                return ResourceManager.GetString("TitleCreateDirectory", resourceCulture);
            }
        }
        
        public static string TitleCreateScriptFile {
            get {
                return ResourceManager.GetString("TitleCreateScriptFile", resourceCulture);
            }
        }
        
        public static string TitleCreateZIPArchive {
            get {
                return ResourceManager.GetString("TitleCreateZIPArchive", resourceCulture);
            }
        }
        
        public static string TitleDebug {
            get {
                return ResourceManager.GetString("TitleDebug", resourceCulture);
            }
        }
        
        public static string TitleDelete {
            get {
                return ResourceManager.GetString("TitleDelete", resourceCulture);
            }
        }
        
        public static string TitleDeleteAllPrograms {
            get {
                return ResourceManager.GetString("TitleDeleteAllPrograms", resourceCulture);
            }
        }
        
        public static string TitleDeleteBackup {
            get {
                return ResourceManager.GetString("TitleDeleteBackup", resourceCulture);
            }
        }
        
        public static string TitleDeleteFiles {
            get {
                return ResourceManager.GetString("TitleDeleteFiles", resourceCulture);
            }
        }
        
        public static string TitleDiagnostics {
            get {
                return ResourceManager.GetString("TitleDiagnostics", resourceCulture);
            }
        }
        
        public static string TitleDigitalIOConfiguration {
            get {
                return ResourceManager.GetString("TitleDigitalIOConfiguration", resourceCulture);
            }
        }
        
        public static string TitleDigitalIOStatus {
            get {
                return ResourceManager.GetString("TitleDigitalIOStatus", resourceCulture);
            }
        }
        
        public static string TitleDirectoryCorrupted {
            get {
                return ResourceManager.GetString("TitleDirectoryCorrupted", resourceCulture);
            }
        }
        
        public static string TitleDirectoryIsNotEmpty {
            get {
                return ResourceManager.GetString("TitleDirectoryIsNotEmpty", resourceCulture);
            }
        }
        
        public static string TitleDisplayAllPrograms {
            get {
                return ResourceManager.GetString("TitleDisplayAllPrograms", resourceCulture);
            }
        }
        
        public static string TitleDisplayInternalProgramsOnly {
            get {
                return ResourceManager.GetString("TitleDisplayInternalProgramsOnly", resourceCulture);
            }
        }
        
        public static string TitleDisplayMemoryCardProgramsOnly {
            get {
                return ResourceManager.GetString("TitleDisplayMemoryCardProgramsOnly", resourceCulture);
            }
        }
        
        public static string TitleDuplicatedConnection {
            get {
                return ResourceManager.GetString("TitleDuplicatedConnection", resourceCulture);
            }
        }
        
        public static string TitleEdit {
            get {
                return ResourceManager.GetString("TitleEdit", resourceCulture);
            }
        }
        
        public static string TitleEncryptedContent {
            get {
                return ResourceManager.GetString("TitleEncryptedContent", resourceCulture);
            }
        }
        
        public static string TitleEncryptProject {
            get {
                return ResourceManager.GetString("TitleEncryptProject", resourceCulture);
            }
        }
        
        public static string TitleEnteringDirectMode {
            get {
                return ResourceManager.GetString("TitleEnteringDirectMode", resourceCulture);
            }
        }
        
        public static string TitleEraseControllerContent {
            get {
                return ResourceManager.GetString("TitleEraseControllerContent", resourceCulture);
            }
        }
        
        public static string TitleErrorCreatingFile {
            get {
                return ResourceManager.GetString("TitleErrorCreatingFile", resourceCulture);
            }
        }
        
        public static string TitleErrorReadingFile {
            get {
                return ResourceManager.GetString("TitleErrorReadingFile", resourceCulture);
            }
        }
        
        public static string TitleErrorWritingFile {
            get {
                return ResourceManager.GetString("TitleErrorWritingFile", resourceCulture);
            }
        }
        
        public static string TitleEthernetInterfaceConfiguration {
            get {
                return ResourceManager.GetString("TitleEthernetInterfaceConfiguration", resourceCulture);
            }
        }
        
        public static string TitleExportPRJFile {
            get {
                return ResourceManager.GetString("TitleExportPRJFile", resourceCulture);
            }
        }
        
        public static string TitleFeatureCodeChange {
            get {
                return ResourceManager.GetString("TitleFeatureCodeChange", resourceCulture);
            }
        }
        
        public static string TitleFeatureConfiguration_0_ {
            get {
                return ResourceManager.GetString("TitleFeatureConfiguration_0_", resourceCulture);
            }
        }
        
        public static string TitleFindReplace {
            get {
                return ResourceManager.GetString("TitleFindReplace", resourceCulture);
            }
        }
        
        public static string TitleFolderExists {
            get {
                return ResourceManager.GetString("TitleFolderExists", resourceCulture);
            }
        }
        
        public static string TitleGeneral {
            get {
                return ResourceManager.GetString("TitleGeneral", resourceCulture);
            }
        }
        
        public static string TitleGenerateProjectKey {
            get {
                return ResourceManager.GetString("TitleGenerateProjectKey", resourceCulture);
            }
        }
        
        public static string TitleGenerateValidationKeys {
            get {
                return ResourceManager.GetString("TitleGenerateValidationKeys", resourceCulture);
            }
        }
        
        public static string TitleGoTo {
            get {
                return ResourceManager.GetString("TitleGoTo", resourceCulture);
            }
        }
        
        public static string TitleImportFile {
            get {
                return ResourceManager.GetString("TitleImportFile", resourceCulture);
            }
        }
        
        public static string TitleImportProject {
            get {
                return ResourceManager.GetString("TitleImportProject", resourceCulture);
            }
        }
        
        public static string TitleIntelligentDrives {
            get {
                return ResourceManager.GetString("TitleIntelligentDrives", resourceCulture);
            }
        }
        
        public static string TitleIPParametersMismatch {
            get {
                return ResourceManager.GetString("TitleIPParametersMismatch", resourceCulture);
            }
        }
        
        public static string TitleIPSubnetMismatch {
            get {
                return ResourceManager.GetString("TitleIPSubnetMismatch", resourceCulture);
            }
        }
        
        public static string TitleItemTypeSelection {
            get {
                return ResourceManager.GetString("TitleItemTypeSelection", resourceCulture);
            }
        }
        
        public static string TitleJogAxes {
            get {
                return ResourceManager.GetString("TitleJogAxes", resourceCulture);
            }
        }
        
        public static string TitleLanguage {
            get {
                return ResourceManager.GetString("TitleLanguage", resourceCulture);
            }
        }
        
        public static string TitleLoadFailure {
            get {
                return ResourceManager.GetString("TitleLoadFailure", resourceCulture);
            }
        }
        
        public static string TitleLoadProgramFiles {
            get {
                return ResourceManager.GetString("TitleLoadProgramFiles", resourceCulture);
            }
        }
        
        public static string TitleLoadProject {
            get {
                return ResourceManager.GetString("TitleLoadProject", resourceCulture);
            }
        }
        
        public static string TitleLoadSystemSoftware {
            get {
                return ResourceManager.GetString("TitleLoadSystemSoftware", resourceCulture);
            }
        }
        
        public static string TitleLongVariable {
            get {
                return ResourceManager.GetString("TitleLongVariable", resourceCulture);
            }
        }
        
        public static string TitleMacroButtons {
            get {
                return ResourceManager.GetString("TitleMacroButtons", resourceCulture);
            }
        }
        
        public static string TitleMainWindowV_0_ {
            get {
                return ResourceManager.GetString("TitleMainWindowV_0_", resourceCulture);
            }
        }
        
        public static string TitleMemoryCardManager {
            get {
                return ResourceManager.GetString("TitleMemoryCardManager", resourceCulture);
            }
        }
        
        public static string TitleMissingValuesOnTheController {
            get {
                return ResourceManager.GetString("TitleMissingValuesOnTheController", resourceCulture);
            }
        }
        
        public static string TitleMotionPerfectV3Options {
            get {
                return ResourceManager.GetString("TitleMotionPerfectV3Options", resourceCulture);
            }
        }
        
        public static string TitleMultiPasswords {
            get {
                return ResourceManager.GetString("TitleMultiPasswords", resourceCulture);
            }
        }
        
        public static string TitleNameMismatch {
            get {
                return ResourceManager.GetString("TitleNameMismatch", resourceCulture);
            }
        }
        
        public static string TitleNewCodeFile {
            get {
                return ResourceManager.GetString("TitleNewCodeFile", resourceCulture);
            }
        }
        
        public static string TitleNewFile {
            get {
                return ResourceManager.GetString("TitleNewFile", resourceCulture);
            }
        }
        
        public static string TitleNewProject {
            get {
                return ResourceManager.GetString("TitleNewProject", resourceCulture);
            }
        }
        
        public static string TitleOpenProject {
            get {
                return ResourceManager.GetString("TitleOpenProject", resourceCulture);
            }
        }
        
        public static string TitleOutput {
            get {
                return ResourceManager.GetString("TitleOutput", resourceCulture);
            }
        }
        
        public static string TitleOverwriteExistingFiles {
            get {
                return ResourceManager.GetString("TitleOverwriteExistingFiles", resourceCulture);
            }
        }
        
        public static string TitleOverwriteFiles {
            get {
                return ResourceManager.GetString("TitleOverwriteFiles", resourceCulture);
            }
        }
        
        public static string TitlePassword {
            get {
                return ResourceManager.GetString("TitlePassword", resourceCulture);
            }
        }
        
        public static string TitlePleaseChooseHowTheProjectForThatControllerShouldBeObtained {
            get {
                return ResourceManager.GetString("TitlePleaseChooseHowTheProjectForThatControllerShouldBeObtained", resourceCulture);
            }
        }
        
        public static string TitlePluginsConfiguration {
            get {
                return ResourceManager.GetString("TitlePluginsConfiguration", resourceCulture);
            }
        }
        
        public static string TitlePowerUpProcessResolve {
            get {
                return ResourceManager.GetString("TitlePowerUpProcessResolve", resourceCulture);
            }
        }
        
        public static string TitleProcessAffinity {
            get {
                return ResourceManager.GetString("TitleProcessAffinity", resourceCulture);
            }
        }
        
        public static string TitleProgramAutorun {
            get {
                return ResourceManager.GetString("TitleProgramAutorun", resourceCulture);
            }
        }
        
        public static string TitleProgramCompareCustomTool {
            get {
                return ResourceManager.GetString("TitleProgramCompareCustomTool", resourceCulture);
            }
        }
        
        public static string TitleProgramEditorFontsAndColors {
            get {
                return ResourceManager.GetString("TitleProgramEditorFontsAndColors", resourceCulture);
            }
        }
        
        public static string TitleProgramEditorGeneral {
            get {
                return ResourceManager.GetString("TitleProgramEditorGeneral", resourceCulture);
            }
        }
        
        public static string TitleProgramFPGA {
            get {
                return ResourceManager.GetString("TitleProgramFPGA", resourceCulture);
            }
        }
        
        public static string TitleProgramProperties {
            get {
                return ResourceManager.GetString("TitleProgramProperties", resourceCulture);
            }
        }
        
        public static string TitleProject {
            get {
                return ResourceManager.GetString("TitleProject", resourceCulture);
            }
        }
        
        public static string TitleProjectCheck {
            get {
                return ResourceManager.GetString("TitleProjectCheck", resourceCulture);
            }
        }
        
        public static string TitleProjectEncryptor {
            get {
                return ResourceManager.GetString("TitleProjectEncryptor", resourceCulture);
            }
        }
        
        public static string TitleProjectItemLoadFailed {
            get {
                return ResourceManager.GetString("TitleProjectItemLoadFailed", resourceCulture);
            }
        }
        
        public static string TitleProjectKey {
            get {
                return ResourceManager.GetString("TitleProjectKey", resourceCulture);
            }
        }
        
        public static string TitleProjectLoadFailed {
            get {
                return ResourceManager.GetString("TitleProjectLoadFailed", resourceCulture);
            }
        }
        
        public static string TitleProjectManager {
            get {
                return ResourceManager.GetString("TitleProjectManager", resourceCulture);
            }
        }
        
        public static string TitleProjectPassword {
            get {
                return ResourceManager.GetString("TitleProjectPassword", resourceCulture);
            }
        }
        
        public static string TitleProjectSettings {
            get {
                return ResourceManager.GetString("TitleProjectSettings", resourceCulture);
            }
        }
        
        public static string TitleRecentWork {
            get {
                return ResourceManager.GetString("TitleRecentWork", resourceCulture);
            }
        }
        
        public static string TitleRemoveControllers {
            get {
                return ResourceManager.GetString("TitleRemoveControllers", resourceCulture);
            }
        }
        
        public static string TitleRenameItem {
            get {
                return ResourceManager.GetString("TitleRenameItem", resourceCulture);
            }
        }
        
        public static string TitleResetAll {
            get {
                return ResourceManager.GetString("TitleResetAll", resourceCulture);
            }
        }
        
        public static string TitleResetDesktop {
            get {
                return ResourceManager.GetString("TitleResetDesktop", resourceCulture);
            }
        }
        
        public static string TitleResolveDifferences {
            get {
                return ResourceManager.GetString("TitleResolveDifferences", resourceCulture);
            }
        }
        
        public static string TitleResolveProgramDifferences {
            get {
                return ResourceManager.GetString("TitleResolveProgramDifferences", resourceCulture);
            }
        }
        
        public static string TitleResolveProjectDefaultKey {
            get {
                return ResourceManager.GetString("TitleResolveProjectDefaultKey", resourceCulture);
            }
        }
        
        public static string TitleResolveProjectEncryptionType {
            get {
                return ResourceManager.GetString("TitleResolveProjectEncryptionType", resourceCulture);
            }
        }
        
        public static string TitleResolveProjectKey {
            get {
                return ResourceManager.GetString("TitleResolveProjectKey", resourceCulture);
            }
        }
        
        public static string TitleResolveProjectKeyForX {
            get {
                return ResourceManager.GetString("TitleResolveProjectKeyForX", resourceCulture);
            }
        }
        
        public static string TitleRunAgain {
            get {
                return ResourceManager.GetString("TitleRunAgain", resourceCulture);
            }
        }
        
        public static string TitleSaveChanges {
            get {
                return ResourceManager.GetString("TitleSaveChanges", resourceCulture);
            }
        }
        
        public static string TitleSaveProgram {
            get {
                return ResourceManager.GetString("TitleSaveProgram", resourceCulture);
            }
        }
        
        public static string TitleSavePrograms {
            get {
                return ResourceManager.GetString("TitleSavePrograms", resourceCulture);
            }
        }
        
        public static string TitleSaveProject {
            get {
                return ResourceManager.GetString("TitleSaveProject", resourceCulture);
            }
        }
        
        public static string TitleSaveProjectAs {
            get {
                return ResourceManager.GetString("TitleSaveProjectAs", resourceCulture);
            }
        }
        
        public static string TitleSaveSolution {
            get {
                return ResourceManager.GetString("TitleSaveSolution", resourceCulture);
            }
        }
        
        public static string TitleSecurityCodeApplied {
            get {
                return ResourceManager.GetString("TitleSecurityCodeApplied", resourceCulture);
            }
        }
        
        public static string TitleSelectConnectionState {
            get {
                return ResourceManager.GetString("TitleSelectConnectionState", resourceCulture);
            }
        }
        
        public static string TitleSelectDateAndTime {
            get {
                return ResourceManager.GetString("TitleSelectDateAndTime", resourceCulture);
            }
        }
        
        public static string TitleSelectLogFile {
            get {
                return ResourceManager.GetString("TitleSelectLogFile", resourceCulture);
            }
        }
        
        public static string TitleSelectRangeBoundaries {
            get {
                return ResourceManager.GetString("TitleSelectRangeBoundaries", resourceCulture);
            }
        }
        
        public static string TitleSerialInterfaceConfiguration {
            get {
                return ResourceManager.GetString("TitleSerialInterfaceConfiguration", resourceCulture);
            }
        }
        
        public static string TitleSetOEMSecurityCode {
            get {
                return ResourceManager.GetString("TitleSetOEMSecurityCode", resourceCulture);
            }
        }
        
        public static string TitleSetUserSecurityCode {
            get {
                return ResourceManager.GetString("TitleSetUserSecurityCode", resourceCulture);
            }
        }
        
        public static string TitleSimulatorProperties {
            get {
                return ResourceManager.GetString("TitleSimulatorProperties", resourceCulture);
            }
        }
        
        public static string TitleSoftwareStopSequenceIssuedToController {
            get {
                return ResourceManager.GetString("TitleSoftwareStopSequenceIssuedToController", resourceCulture);
            }
        }
        
        public static string TitleSolutionManager {
            get {
                return ResourceManager.GetString("TitleSolutionManager", resourceCulture);
            }
        }
        
        public static string TitleSTARTUPProgram {
            get {
                return ResourceManager.GetString("TitleSTARTUPProgram", resourceCulture);
            }
        }
        
        public static string TitleStoreUserSecurityCode {
            get {
                return ResourceManager.GetString("TitleStoreUserSecurityCode", resourceCulture);
            }
        }
        
        public static string TitleSystemSoftwareNotCompatible {
            get {
                return ResourceManager.GetString("TitleSystemSoftwareNotCompatible", resourceCulture);
            }
        }
        
        public static string TitleTableViewer {
            get {
                return ResourceManager.GetString("TitleTableViewer", resourceCulture);
            }
        }
        
        public static string TitleTakeCareToCheckThat0ZeroIsNotConfusedWithOAnd1OneIsNotConfusedWithI {
            get {
                return ResourceManager.GetString("TitleTakeCareToCheckThat0ZeroIsNotConfusedWithOAnd1OneIsNotConfusedWithI", resourceCulture);
            }
        }
        
        public static string TitleTerminal {
            get {
                return ResourceManager.GetString("TitleTerminal", resourceCulture);
            }
        }
        
        public static string TitleTicksDisplay {
            get {
                return ResourceManager.GetString("TitleTicksDisplay", resourceCulture);
            }
        }
        
        public static string TitleToolbox {
            get {
                return ResourceManager.GetString("TitleToolbox", resourceCulture);
            }
        }
        
        public static string TitleUnlockController {
            get {
                return ResourceManager.GetString("TitleUnlockController", resourceCulture);
            }
        }
        
        public static string TitleUnsupportedFiles {
            get {
                return ResourceManager.GetString("TitleUnsupportedFiles", resourceCulture);
            }
        }
        
        public static string TitleUpdateAvailable {
            get {
                return ResourceManager.GetString("TitleUpdateAvailable", resourceCulture);
            }
        }
        
        public static string TitleValidationKeysType {
            get {
                return ResourceManager.GetString("TitleValidationKeysType", resourceCulture);
            }
        }
        
        public static string TitleVRViewer {
            get {
                return ResourceManager.GetString("TitleVRViewer", resourceCulture);
            }
        }
        
        public static string TitleWatchVariables {
            get {
                return ResourceManager.GetString("TitleWatchVariables", resourceCulture);
            }
        }
        
        public static string ttAddRemoveButtons {
            get {
                return ResourceManager.GetString("ttAddRemoveButtons", resourceCulture);
            }
        }
        
        public static string ttAddSelectedFilesToControllerProject {
            get {
                return ResourceManager.GetString("ttAddSelectedFilesToControllerProject", resourceCulture);
            }
        }
        
        public static string ttAddToProject___ {
            get {
                return ResourceManager.GetString("ttAddToProject___", resourceCulture);
            }
        }
        
        public static string ttAdjustDateAndTimeOnController {
            get {
                return ResourceManager.GetString("ttAdjustDateAndTimeOnController", resourceCulture);
            }
        }
        
        public static string ttAnalogueIOStatus {
            get {
                return ResourceManager.GetString("ttAnalogueIOStatus", resourceCulture);
            }
        }
        
        public static string ttApplyToController {
            get {
                return ResourceManager.GetString("ttApplyToController", resourceCulture);
            }
        }
        
        public static string ttAppProblemContentLink {
            get {
                return ResourceManager.GetString("ttAppProblemContentLink", resourceCulture);
            }
        }
        
        public static string ttArchiveSelectedBackups {
            get {
                return ResourceManager.GetString("ttArchiveSelectedBackups", resourceCulture);
            }
        }
        
        public static string ttAutoFormatProgramText {
            get {
                return ResourceManager.GetString("ttAutoFormatProgramText", resourceCulture);
            }
        }
        
        public static string ttAutoTabInOnEnter {
            get {
                return ResourceManager.GetString("ttAutoTabInOnEnter", resourceCulture);
            }
        }
        
        public static string ttAxisParametersControl {
            get {
                return ResourceManager.GetString("ttAxisParametersControl", resourceCulture);
            }
        }
        
        public static string ttBreakpoints {
            get {
                return ResourceManager.GetString("ttBreakpoints", resourceCulture);
            }
        }
        
        public static string ttChangeRangeOfAddresses {
            get {
                return ResourceManager.GetString("ttChangeRangeOfAddresses", resourceCulture);
            }
        }
        
        public static string ttChangeTheCodeFile {
            get {
                return ResourceManager.GetString("ttChangeTheCodeFile", resourceCulture);
            }
        }
        
        public static string ttCheckToExportToSTARTUP {
            get {
                return ResourceManager.GetString("ttCheckToExportToSTARTUP", resourceCulture);
            }
        }
        
        public static string ttCleansAnyPreviouslyCachedStaticData___ {
            get {
                return ResourceManager.GetString("ttCleansAnyPreviouslyCachedStaticData___", resourceCulture);
            }
        }
        
        public static string ttClearAllBookmarksInThisFile {
            get {
                return ResourceManager.GetString("ttClearAllBookmarksInThisFile", resourceCulture);
            }
        }
        
        public static string ttClearAxisStatusError {
            get {
                return ResourceManager.GetString("ttClearAxisStatusError", resourceCulture);
            }
        }
        
        public static string ttClearDown {
            get {
                return ResourceManager.GetString("ttClearDown", resourceCulture);
            }
        }
        
        public static string ttClearUp {
            get {
                return ResourceManager.GetString("ttClearUp", resourceCulture);
            }
        }
        
        public static string ttClickForLogOptions {
            get {
                return ResourceManager.GetString("ttClickForLogOptions", resourceCulture);
            }
        }
        
        public static string ttClickForProjectOptions {
            get {
                return ResourceManager.GetString("ttClickForProjectOptions", resourceCulture);
            }
        }
        
        public static string ttClickToChangeConnectionSettings {
            get {
                return ResourceManager.GetString("ttClickToChangeConnectionSettings", resourceCulture);
            }
        }
        
        public static string ttClickToEditParameters {
            get {
                return ResourceManager.GetString("ttClickToEditParameters", resourceCulture);
            }
        }
        
        public static string ttClickToEditRange {
            get {
                return ResourceManager.GetString("ttClickToEditRange", resourceCulture);
            }
        }
        
        public static string ttClickToLoadExistingOrCreateANewProject {
            get {
                return ResourceManager.GetString("ttClickToLoadExistingOrCreateANewProject", resourceCulture);
            }
        }
        
        public static string ttClickToManageSimulators {
            get {
                return ResourceManager.GetString("ttClickToManageSimulators", resourceCulture);
            }
        }
        
        public static string ttClickToReEnumerateInterfaces {
            get {
                return ResourceManager.GetString("ttClickToReEnumerateInterfaces", resourceCulture);
            }
        }
        
        public static string ttClickToUnlockTheController {
            get {
                return ResourceManager.GetString("ttClickToUnlockTheController", resourceCulture);
            }
        }
        
        public static string ttCommandTemplate {
            get {
                return ResourceManager.GetString("ttCommandTemplate", resourceCulture);
            }
        }
        
        public static string ttCommentSelection {
            get {
                return ResourceManager.GetString("ttCommentSelection", resourceCulture);
            }
        }
        
        public static string ttCompile {
            get {
                return ResourceManager.GetString("ttCompile", resourceCulture);
            }
        }
        
        public static string ttConfigDigitalIOLineStatus {
            get {
                return ResourceManager.GetString("ttConfigDigitalIOLineStatus", resourceCulture);
            }
        }
        
        public static string ttConnectToController {
            get {
                return ResourceManager.GetString("ttConnectToController", resourceCulture);
            }
        }
        
        public static string ttConnectToControllerInDirectMode {
            get {
                return ResourceManager.GetString("ttConnectToControllerInDirectMode", resourceCulture);
            }
        }
        
        public static string ttConnectToControllerInSyncMode {
            get {
                return ResourceManager.GetString("ttConnectToControllerInSyncMode", resourceCulture);
            }
        }
        
        public static string ttConnectToControllerInToolMode {
            get {
                return ResourceManager.GetString("ttConnectToControllerInToolMode", resourceCulture);
            }
        }
        
        public static string ttContinueExecution {
            get {
                return ResourceManager.GetString("ttContinueExecution", resourceCulture);
            }
        }
        
        public static string ttCopyAllToController {
            get {
                return ResourceManager.GetString("ttCopyAllToController", resourceCulture);
            }
        }
        
        public static string ttCopyAllToProject {
            get {
                return ResourceManager.GetString("ttCopyAllToProject", resourceCulture);
            }
        }
        
        public static string ttCopyToClipboard {
            get {
                return ResourceManager.GetString("ttCopyToClipboard", resourceCulture);
            }
        }
        
        public static string ttCopyToController {
            get {
                return ResourceManager.GetString("ttCopyToController", resourceCulture);
            }
        }
        
        public static string ttCopyToProject {
            get {
                return ResourceManager.GetString("ttCopyToProject", resourceCulture);
            }
        }
        
        public static string ttCreateANewDirectory {
            get {
                return ResourceManager.GetString("ttCreateANewDirectory", resourceCulture);
            }
        }
        
        public static string ttCreateNewCodeFile {
            get {
                return ResourceManager.GetString("ttCreateNewCodeFile", resourceCulture);
            }
        }
        
        public static string ttCreateNewProject {
            get {
                return ResourceManager.GetString("ttCreateNewProject", resourceCulture);
            }
        }
        
        public static string ttCursorDown {
            get {
                return ResourceManager.GetString("ttCursorDown", resourceCulture);
            }
        }
        
        public static string ttCursorLeft {
            get {
                return ResourceManager.GetString("ttCursorLeft", resourceCulture);
            }
        }
        
        public static string ttCursorRight {
            get {
                return ResourceManager.GetString("ttCursorRight", resourceCulture);
            }
        }
        
        public static string ttCursorUp {
            get {
                return ResourceManager.GetString("ttCursorUp", resourceCulture);
            }
        }
        
        public static string ttDefineNewRangeOfValues {
            get {
                return ResourceManager.GetString("ttDefineNewRangeOfValues", resourceCulture);
            }
        }
        
        public static string ttDeleteAllBAckups {
            get {
                return ResourceManager.GetString("ttDeleteAllBAckups", resourceCulture);
            }
        }
        
        public static string ttDeleteItem {
            get {
                return ResourceManager.GetString("ttDeleteItem", resourceCulture);
            }
        }
        
        public static string ttDeleteOlderBackups {
            get {
                return ResourceManager.GetString("ttDeleteOlderBackups", resourceCulture);
            }
        }
        
        public static string ttDeleteRange {
            get {
                return ResourceManager.GetString("ttDeleteRange", resourceCulture);
            }
        }
        
        public static string ttDeleteSelectedBackups {
            get {
                return ResourceManager.GetString("ttDeleteSelectedBackups", resourceCulture);
            }
        }
        
        public static string ttDeleteSelectedDirectory {
            get {
                return ResourceManager.GetString("ttDeleteSelectedDirectory", resourceCulture);
            }
        }
        
        public static string ttDeleteSelectedFilesFromCard {
            get {
                return ResourceManager.GetString("ttDeleteSelectedFilesFromCard", resourceCulture);
            }
        }
        
        public static string ttDigitalIOStatus {
            get {
                return ResourceManager.GetString("ttDigitalIOStatus", resourceCulture);
            }
        }
        
        public static string ttDirectMode {
            get {
                return ResourceManager.GetString("ttDirectMode", resourceCulture);
            }
        }
        
        public static string ttDisconnected {
            get {
                return ResourceManager.GetString("ttDisconnected", resourceCulture);
            }
        }
        
        public static string ttDisconnectFromController {
            get {
                return ResourceManager.GetString("ttDisconnectFromController", resourceCulture);
            }
        }
        
        public static string ttDisplayAllBreakpoints {
            get {
                return ResourceManager.GetString("ttDisplayAllBreakpoints", resourceCulture);
            }
        }
        
        public static string ttDisplayMotionPerfectv3Options {
            get {
                return ResourceManager.GetString("ttDisplayMotionPerfectv3Options", resourceCulture);
            }
        }
        
        public static string ttDoubleClickToAddNewProgram {
            get {
                return ResourceManager.GetString("ttDoubleClickToAddNewProgram", resourceCulture);
            }
        }
        
        public static string ttDoubleClickToEdit {
            get {
                return ResourceManager.GetString("ttDoubleClickToEdit", resourceCulture);
            }
        }
        
        public static string ttDoubleClickToOpenCANIOTool {
            get {
                return ResourceManager.GetString("ttDoubleClickToOpenCANIOTool", resourceCulture);
            }
        }
        
        public static string ttDoubleClickToOpenTableValuesViewer {
            get {
                return ResourceManager.GetString("ttDoubleClickToOpenTableValuesViewer", resourceCulture);
            }
        }
        
        public static string ttDoubleClickToOpenVRValuesViewer {
            get {
                return ResourceManager.GetString("ttDoubleClickToOpenVRValuesViewer", resourceCulture);
            }
        }
        
        public static string ttDoubleClickToOpenWatchVariablesValuesViewer {
            get {
                return ResourceManager.GetString("ttDoubleClickToOpenWatchVariablesValuesViewer", resourceCulture);
            }
        }
        
        public static string ttDoubleClickToRenameTheAxis {
            get {
                return ResourceManager.GetString("ttDoubleClickToRenameTheAxis", resourceCulture);
            }
        }
        
        public static string ttDoubleClickToSelectAxesToBeDisplayedInControllerSTree {
            get {
                return ResourceManager.GetString("ttDoubleClickToSelectAxesToBeDisplayedInControllerSTree", resourceCulture);
            }
        }
        
        public static string ttEnableDisableSelected {
            get {
                return ResourceManager.GetString("ttEnableDisableSelected", resourceCulture);
            }
        }
        
        public static string ttEnableMultipleKeyEncryption {
            get {
                return ResourceManager.GetString("ttEnableMultipleKeyEncryption", resourceCulture);
            }
        }
        
        public static string ttFind {
            get {
                return ResourceManager.GetString("ttFind", resourceCulture);
            }
        }
        
        public static string ttFindAndReplace {
            get {
                return ResourceManager.GetString("ttFindAndReplace", resourceCulture);
            }
        }
        
        public static string ttFindInProject {
            get {
                return ResourceManager.GetString("ttFindInProject", resourceCulture);
            }
        }
        
        public static string ttFormatSimulatorLocation {
            get {
                return ResourceManager.GetString("ttFormatSimulatorLocation", resourceCulture);
            }
        }
        
        public static string ttGoTo {
            get {
                return ResourceManager.GetString("ttGoTo", resourceCulture);
            }
        }
        
        public static string ttGoToLabel {
            get {
                return ResourceManager.GetString("ttGoToLabel", resourceCulture);
            }
        }
        
        public static string ttGoToSourceCode {
            get {
                return ResourceManager.GetString("ttGoToSourceCode", resourceCulture);
            }
        }
        
        public static string ttGoToStepLine {
            get {
                return ResourceManager.GetString("ttGoToStepLine", resourceCulture);
            }
        }
        
        public static string ttHideThisNotification {
            get {
                return ResourceManager.GetString("ttHideThisNotification", resourceCulture);
            }
        }
        
        public static string ttImportsCodesFromAuxiliaryFile {
            get {
                return ResourceManager.GetString("ttImportsCodesFromAuxiliaryFile", resourceCulture);
            }
        }
        
        public static string ttIntelligentDrivesConfiguration {
            get {
                return ResourceManager.GetString("ttIntelligentDrivesConfiguration", resourceCulture);
            }
        }
        
        public static string ttJogAxes {
            get {
                return ResourceManager.GetString("ttJogAxes", resourceCulture);
            }
        }
        
        public static string ttKeywordAssist {
            get {
                return ResourceManager.GetString("ttKeywordAssist", resourceCulture);
            }
        }
        
        public static string ttLoadPreviouslyStoredValuesOfTheSettings {
            get {
                return ResourceManager.GetString("ttLoadPreviouslyStoredValuesOfTheSettings", resourceCulture);
            }
        }
        
        public static string ttLoadProjectFromCardToController {
            get {
                return ResourceManager.GetString("ttLoadProjectFromCardToController", resourceCulture);
            }
        }
    }
}
