namespace Jalvador.MotionPerfect.LocalResources {
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    public partial class StringTable {
        
        /// <summary>
        ///   Looks up a localized string similar to Plug-in cannot be loaded..
        /// </summary>
        public static string ErrPlugInCannotBeLoaded {
            get {
                return ResourceManager.GetString("ErrPlugInCannotBeLoaded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Program &apos;{0}&apos; cannot be renamed, when not connected to a controller in Tool Mode..
        /// </summary>
        public static string ErrProgramCannotRenameNotConnectedInToolMode {
            get {
                return ResourceManager.GetString("ErrProgramCannotRenameNotConnectedInToolMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Program &apos;{0}&apos; cannot be saved into Controller. x12 error: {1}.
        /// </summary>
        public static string ErrProgramDownloadError {
            get {
                return ResourceManager.GetString("ErrProgramDownloadError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error reading program from disk.
        ///File &apos;{0}&apos; does not exist..
        /// </summary>
        public static string ErrProgramFileXDoesNotExist {
            get {
                return ResourceManager.GetString("ErrProgramFileXDoesNotExist", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Program &apos;{0}&apos; cannot be read from Controller. x12 error: {1}.
        /// </summary>
        public static string ErrProgramReadFromControllerFailed {
            get {
                return ResourceManager.GetString("ErrProgramReadFromControllerFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Program &apos;{0}&apos; cannot be sent to controller. Reason: {1}.
        /// </summary>
        public static string ErrProgramSaveErrorX {
            get {
                return ResourceManager.GetString("ErrProgramSaveErrorX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Controller program with such name exists. .
        /// </summary>
        public static string ErrProgramWithSuchNameExists {
            get {
                return ResourceManager.GetString("ErrProgramWithSuchNameExists", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Program &apos;{0}&apos; cannot be saved to Disk and Controller!.
        /// </summary>
        public static string ErrProgramXSave {
            get {
                return ResourceManager.GetString("ErrProgramXSave", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error reading file path from ZIP.
        ///Project (*.PRJ) or controller program (*.BAS) file is already present in target location!.
        /// </summary>
        public static string ErrProjectIsBeingUsedAlready {
            get {
                return ResourceManager.GetString("ErrProjectIsBeingUsedAlready", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error reading controller params.
        /// </summary>
        public static string ErrReadingControllerParams {
            get {
                return ResourceManager.GetString("ErrReadingControllerParams", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error reading merged result; Error copying files of &apos;{0}&apos; back to its source.
        /// </summary>
        public static string ErrReadMergedResult {
            get {
                return ResourceManager.GetString("ErrReadMergedResult", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error reading program &apos;{0}&apos; from controller!.
        /// </summary>
        public static string ErrReadProgramFromController {
            get {
                return ResourceManager.GetString("ErrReadProgramFromController", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error obtaining response from controller to &quot;{0}&quot; command. Communications failed or timed out..
        /// </summary>
        public static string ErrReceiveCmdResponseTimeout {
            get {
                return ResourceManager.GetString("ErrReceiveCmdResponseTimeout", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remove breakpoint &apos;{0}&apos;; error: {1}.
        /// </summary>
        public static string ErrRemoveBreakpointInXErrorY {
            get {
                return ResourceManager.GetString("ErrRemoveBreakpointInXErrorY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Program &apos;{0}&apos; cannot be removed from Controller!.
        /// </summary>
        public static string ErrRemoveProgramX {
            get {
                return ResourceManager.GetString("ErrRemoveProgramX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Controller program &apos;{0}&apos; does not exist!.
        /// </summary>
        public static string ErrRemovingProgramThatIsNotOnController {
            get {
                return ResourceManager.GetString("ErrRemovingProgramThatIsNotOnController", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error reseting breakpoints in &apos;{0}&apos; (err: {1}).
        /// </summary>
        public static string ErrResetBreakpointsInXErrorY {
            get {
                return ResourceManager.GetString("ErrResetBreakpointsInXErrorY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error reseting log file &apos;{0}&apos;.
        /// </summary>
        public static string ErrResetLogFileX {
            get {
                return ResourceManager.GetString("ErrResetLogFileX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error restoring layout &apos;{0}&apos;.
        /// </summary>
        public static string ErrRestoreLayoutErrorX {
            get {
                return ResourceManager.GetString("ErrRestoreLayoutErrorX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to General error occured while running merge tool..
        /// </summary>
        public static string ErrRunMergeTool {
            get {
                return ResourceManager.GetString("ErrRunMergeTool", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error saving project..
        /// </summary>
        public static string ErrSaveProject {
            get {
                return ResourceManager.GetString("ErrSaveProject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error on saving project &apos;{0}&apos;.
        /// </summary>
        public static string ErrSaveProjectErrorX {
            get {
                return ResourceManager.GetString("ErrSaveProjectErrorX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error on saving solution &apos;{0}&apos;.
        /// </summary>
        public static string ErrSaveSolutionErrorX {
            get {
                return ResourceManager.GetString("ErrSaveSolutionErrorX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error saving work history to disk..
        /// </summary>
        public static string ErrSaveWorkHistory {
            get {
                return ResourceManager.GetString("ErrSaveWorkHistory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Secret code cannot be white spaces. .
        /// </summary>
        public static string ErrSecurityCodeCanNotBeWhiteSpaces {
            get {
                return ResourceManager.GetString("ErrSecurityCodeCanNotBeWhiteSpaces", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Secret code cannot contain carriage return or line feed symbols..
        /// </summary>
        public static string ErrSecurityCodeCanNotContainLF {
            get {
                return ResourceManager.GetString("ErrSecurityCodeCanNotContainLF", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Secret code cannot have trailing white spaces..
        /// </summary>
        public static string ErrSecurityCodeWhiteSpacesEnd {
            get {
                return ResourceManager.GetString("ErrSecurityCodeWhiteSpacesEnd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Secret code cannot have leading white spaces..
        /// </summary>
        public static string ErrSecurityCodeWhiteSpacesStart {
            get {
                return ResourceManager.GetString("ErrSecurityCodeWhiteSpacesStart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error sending &quot;{0}&quot; command to controller..
        /// </summary>
        public static string ErrSendCmdString {
            get {
                return ResourceManager.GetString("ErrSendCmdString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to An error occurred while serializing content: &apos;{0}&apos;.
        /// </summary>
        public static string ErrSerializingContentX {
            get {
                return ResourceManager.GetString("ErrSerializingContentX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error setting breakpoint at &apos;{0}&apos; error: {1}.
        /// </summary>
        public static string ErrSetBreakpointInXErrorY {
            get {
                return ResourceManager.GetString("ErrSetBreakpointInXErrorY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Setting &apos;{0}&apos; is missing in &apos;{1}&apos;.
        /// </summary>
        public static string ErrSettingXMissing {
            get {
                return ResourceManager.GetString("ErrSettingXMissing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Setting &apos;{0}&apos; is wrong in &apos;{1}&apos;.
        /// </summary>
        public static string ErrSettingXWrong {
            get {
                return ResourceManager.GetString("ErrSettingXWrong", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error setting value: &apos;{0}&apos;.
        /// </summary>
        public static string ErrSetValueX {
            get {
                return ResourceManager.GetString("ErrSetValueX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error starting port reader..
        /// </summary>
        public static string ErrStartPortReader {
            get {
                return ResourceManager.GetString("ErrStartPortReader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error performing Step Run..
        /// </summary>
        public static string ErrStepRun {
            get {
                return ResourceManager.GetString("ErrStepRun", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error performing Step Run &apos;{0}&apos;!.
        /// </summary>
        public static string ErrStepRunXErrorY {
            get {
                return ResourceManager.GetString("ErrStepRunXErrorY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error stopping &apos;{0}&apos;. Error: &apos;{1}&apos;.
        /// </summary>
        public static string ErrStopXErrorY {
            get {
                return ResourceManager.GetString("ErrStopXErrorY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error storing layout &apos;{0}&apos;.
        /// </summary>
        public static string ErrStoreLayout {
            get {
                return ResourceManager.GetString("ErrStoreLayout", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Tool does not have a controller..
        /// </summary>
        public static string ErrToolHasNoController {
            get {
                return ResourceManager.GetString("ErrToolHasNoController", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to There is not live connection to controller.
        ///Tool still has connection settings of last controller..
        /// </summary>
        public static string ErrToolNotConnectedToController {
            get {
                return ResourceManager.GetString("ErrToolNotConnectedToController", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to refresh controller parameters when disconnected from controller.
        ///When prompted to delete tool please select Yes..
        /// </summary>
        public static string ErrToolParamRefreshWhenNoController {
            get {
                return ResourceManager.GetString("ErrToolParamRefreshWhenNoController", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to change to state &apos;{0}&apos;. Reason &apos;{1}&apos;.
        /// </summary>
        public static string ErrUnableToChangeToX {
            get {
                return ResourceManager.GetString("ErrUnableToChangeToX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unexpected message format &apos;{0}&apos;..
        /// </summary>
        public static string ErrUnexpectedMessageFormatX {
            get {
                return ResourceManager.GetString("ErrUnexpectedMessageFormatX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unexpected value &apos;{0}&apos; in &apos;{1}&apos;..
        /// </summary>
        public static string ErrUnexpectedValueXStringY {
            get {
                return ResourceManager.GetString("ErrUnexpectedValueXStringY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unexpected Xml content.
        ///Tool will check for updates when next opened..
        /// </summary>
        public static string ErrUnexpectedXmlContent {
            get {
                return ResourceManager.GetString("ErrUnexpectedXmlContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unknown file type..
        /// </summary>
        public static string ErrUnknownFileType {
            get {
                return ResourceManager.GetString("ErrUnknownFileType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unknown program list format &apos;{0}&apos;!.
        /// </summary>
        public static string ErrUnknownProgListFormat {
            get {
                return ResourceManager.GetString("ErrUnknownProgListFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unknown program list format &apos;{0}&apos;!.
        /// </summary>
        public static string ErrUnknownProgListFormat_0 {
            get {
                return ResourceManager.GetString("ErrUnknownProgListFormat_0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Another client is using the Motion Perfect interface. 
        ///
        ///Do you wish to override this?.
        /// </summary>
        public static string ErrUnlockControllerMessage {
            get {
                return ResourceManager.GetString("ErrUnlockControllerMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unsupported connection type.
        /// </summary>
        public static string ErrUnsupportedConnectionType {
            get {
                return ResourceManager.GetString("ErrUnsupportedConnectionType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Program &apos;{0}&apos; cannot be read from Disk or Controller!.
        /// </summary>
        public static string ErrUploadProgram {
            get {
                return ResourceManager.GetString("ErrUploadProgram", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error fetching value: &apos;{0}&apos;.
        /// </summary>
        public static string ErrValueFetch {
            get {
                return ResourceManager.GetString("ErrValueFetch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Value must be between &apos;0&apos; to &apos;1&apos; in Timeout box..
        /// </summary>
        public static string ErrValueOutOfRange0_1 {
            get {
                return ResourceManager.GetString("ErrValueOutOfRange0_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error updating value: &apos;{0}&apos;.
        /// </summary>
        public static string ErrValueUpdate {
            get {
                return ResourceManager.GetString("ErrValueUpdate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Acceptable Variable &apos;{0}&apos; should be aliased to &apos;{1}&apos;, Do you wish to change it?.
        /// </summary>
        public static string ErrVariableNameAliasMismatch {
            get {
                return ResourceManager.GetString("ErrVariableNameAliasMismatch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Data item limit would be exceeded; maximum data count is: &apos;0&apos;.
        /// </summary>
        public static string ErrWouldExceedMaximumDataCountOf0 {
            get {
                return ResourceManager.GetString("ErrWouldExceedMaximumDataCountOf0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error writing data &apos;{0}&apos; to comm port..
        /// </summary>
        public static string ErrWriteDataToComm {
            get {
                return ResourceManager.GetString("ErrWriteDataToComm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error writing file..
        /// </summary>
        public static string ErrWriteFile {
            get {
                return ResourceManager.GetString("ErrWriteFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error writing file &apos;{0}&apos;.
        ///Permission denied..
        /// </summary>
        public static string ErrWriteFileXPermission {
            get {
                return ResourceManager.GetString("ErrWriteFileXPermission", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error writing controller program &apos;{0}&apos;.
        /// </summary>
        public static string ErrWriteProgramToController {
            get {
                return ResourceManager.GetString("ErrWriteProgramToController", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wrong connection type &apos;{0}&apos;.
        /// </summary>
        public static string ErrWrongConnectionTypeX {
            get {
                return ResourceManager.GetString("ErrWrongConnectionTypeX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Attribute &apos;{0}&apos; not found!.
        /// </summary>
        public static string ErrXmlAttribXNotFound {
            get {
                return ResourceManager.GetString("ErrXmlAttribXNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unexpected attribute value &apos;{1}&apos; in &apos;{0}&apos;.
        /// </summary>
        public static string ErrXmlAttribXUnexpectedValueY {
            get {
                return ResourceManager.GetString("ErrXmlAttribXUnexpectedValueY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error reading BOOKMARK serialization node(s)..
        /// </summary>
        public static string ErrXmlBookmarkSerializationNode {
            get {
                return ResourceManager.GetString("ErrXmlBookmarkSerializationNode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error reading BREAKPOINT serialization node(s)..
        /// </summary>
        public static string ErrXmlBreakpointSerializationNode {
            get {
                return ResourceManager.GetString("ErrXmlBreakpointSerializationNode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid axis index.
        /// </summary>
        public static string ErrXmlInvalidAxisIndex {
            get {
                return ResourceManager.GetString("ErrXmlInvalidAxisIndex", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid breakpoint enabled state.
        /// </summary>
        public static string ErrXmlInvalidBreakpointEnabledState {
            get {
                return ResourceManager.GetString("ErrXmlInvalidBreakpointEnabledState", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid controller local path in project file!.
        /// </summary>
        public static string ErrXmlInvalidControllerLocalPath {
            get {
                return ResourceManager.GetString("ErrXmlInvalidControllerLocalPath", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid controller product id in project file!.
        /// </summary>
        public static string ErrXmlInvalidControllerProductID {
            get {
                return ResourceManager.GetString("ErrXmlInvalidControllerProductID", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid data value &apos;{0}&apos; for &apos;{1}&apos;.
        /// </summary>
        public static string ErrXmlInvalidDataFor {
            get {
                return ResourceManager.GetString("ErrXmlInvalidDataFor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid program name.
        /// </summary>
        public static string ErrXmlInvalidProgramName {
            get {
                return ResourceManager.GetString("ErrXmlInvalidProgramName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid program type.
        /// </summary>
        public static string ErrXmlInvalidProgramType {
            get {
                return ResourceManager.GetString("ErrXmlInvalidProgramType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Xml connection settings node not found!.
        /// </summary>
        public static string ErrXmlNoConnectionSettings {
            get {
                return ResourceManager.GetString("ErrXmlNoConnectionSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &apos;{0}&apos; node not found in &apos;{1}’ node.
        /// </summary>
        public static string ErrXNotFoundInContextY {
            get {
                return ResourceManager.GetString("ErrXNotFoundInContextY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to All Files (*.*)|*.*.
        /// </summary>
        public static string FilterAllFiles {
            get {
                return ResourceManager.GetString("FilterAllFiles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Executable files  (*.ZIP, *.ACC)|*.ZIP;*.ACC.
        /// </summary>
        public static string FilterExecutableFiles {
            get {
                return ResourceManager.GetString("FilterExecutableFiles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Feature Codes Files  (*.RSL)|*.RSL.
        /// </summary>
        public static string FilterFeatureCodeFiles {
            get {
                return ResourceManager.GetString("FilterFeatureCodeFiles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Import/Export Values  (*.TXT, *.CSV)|*.TXT;*.CSV.
        /// </summary>
        public static string FilterImportExportValues {
            get {
                return ResourceManager.GetString("FilterImportExportValues", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Log Files  (*.LOG)|*.LOG.
        /// </summary>
        public static string FilterLogFiles {
            get {
                return ResourceManager.GetString("FilterLogFiles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Script Files  (*.GRP, *.GRP)|*.GRP;*.GRP.
        /// </summary>
        public static string FilterScriptFiles {
            get {
                return ResourceManager.GetString("FilterScriptFiles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ZIP Archive Files (*.ZIP)|*.ZIP.
        /// </summary>
        public static string FilterZIPArchiveFiles {
            get {
                return ResourceManager.GetString("FilterZIPArchiveFiles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} {1}= {2}.
        /// </summary>
        public static string FormatPowerUpEntry {
            get {
                return ResourceManager.GetString("FormatPowerUpEntry", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Script {0} - Ended at {1}.
        /// </summary>
        public static string FormatScriptEnded {
            get {
                return ResourceManager.GetString("FormatScriptEnded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Running File: {0}, line {1}.
        /// </summary>
        public static string FormatScriptRunningFile {
            get {
                return ResourceManager.GetString("FormatScriptRunningFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Script {0} - Started at {1}.
        /// </summary>
        public static string FormatScriptStarted {
            get {
                return ResourceManager.GetString("FormatScriptStarted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Test Fail: Line {0} : {1} Expected: {2} Received: {3}.
        /// </summary>
        public static string FormatScriptTestFail {
            get {
                return ResourceManager.GetString("FormatScriptTestFail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Test Pass: Line {0} : {1} Value {2}.
        /// </summary>
        public static string FormatScriptTestPass {
            get {
                return ResourceManager.GetString("FormatScriptTestPass", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Test Summary - number of tests: {0}, passed: {1}, failed: {2}.
        /// </summary>
        public static string FormatScriptTestSummary {
            get {
                return ResourceManager.GetString("FormatScriptTestSummary", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Step 1/6: Measuring Encoder...
        ///This could take up to 16s to complete, please wait..
        /// </summary>
        public static string FormatStep1 {
            get {
                return ResourceManager.GetString("FormatStep1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Step 2/6: Setting CAN Node ID...
        ///Please wait..
        /// </summary>
        public static string FormatStep2 {
            get {
                return ResourceManager.GetString("FormatStep2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Step 3/6: Verifying Devices connected to CAN network...
        ///Please wait..
        /// </summary>
        public static string FormatStep3 {
            get {
                return ResourceManager.GetString("FormatStep3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Step 4/6: Measure feedback based phase commutation per axis (PHASESPECTRUM) or  Pick-Up Table (PICKWRT) values...
        ///This could take up to 80 seconds to complete, please wait..
        /// </summary>
        public static string FormatStep4 {
            get {
                return ResourceManager.GetString("FormatStep4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Step 5/6: Setting Brake Mode...
        ///Please wait..
        /// </summary>
        public static string FormatStep5 {
            get {
                return ResourceManager.GetString("FormatStep5", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Step 6/6: Applying Settings...
        ///Please wait..
        /// </summary>
        public static string FormatStep6 {
            get {
                return ResourceManager.GetString("FormatStep6", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0}: {1}.
        /// </summary>
        public static string FormatTwoFields {
            get {
                return ResourceManager.GetString("FormatTwoFields", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Startup Mode.
        /// </summary>
        public static string gbStartupMode {
            get {
                return ResourceManager.GetString("gbStartupMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to select axes.
        /// </summary>
        public static string hlSelectAxes {
            get {
                return ResourceManager.GetString("hlSelectAxes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to _About MotionPerfect V3 ....
        /// </summary>
        public static string mh_AboutMotionPerfectV3___ {
            get {
                return ResourceManager.GetString("mh_AboutMotionPerfectV3___", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Check for Updates.
        /// </summary>
        public static string mh_CheckForUpdates {
            get {
                return ResourceManager.GetString("mh_CheckForUpdates", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Connect in &amp;Direct mode.
        /// </summary>
        public static string mh_ConnectInDirectMode {
            get {
                return ResourceManager.GetString("mh_ConnectInDirectMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &amp;Controller.
        /// </summary>
        public static string mh_Controller {
            get {
                return ResourceManager.GetString("mh_Controller", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &amp;Debug.
        /// </summary>
        public static string mh_Debug {
            get {
                return ResourceManager.GetString("mh_Debug", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &amp;Digital IO status.
        /// </summary>
        public static string mh_DigitalIOStatus {
            get {
                return ResourceManager.GetString("mh_DigitalIOStatus", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to _Disconnect.
        /// </summary>
        public static string mh_Disconnect {
            get {
                return ResourceManager.GetString("mh_Disconnect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &amp;Edit.
        /// </summary>
        public static string mh_Edit {
            get {
                return ResourceManager.GetString("mh_Edit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &amp;Help.
        /// </summary>
        public static string mh_Help {
            get {
                return ResourceManager.GetString("mh_Help", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to _Jog axes.
        /// </summary>
        public static string mh_JogAxes {
            get {
                return ResourceManager.GetString("mh_JogAxes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to _Load ....
        /// </summary>
        public static string mh_Load___ {
            get {
                return ResourceManager.GetString("mh_Load___", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &amp;Motion Perfect V3 help.
        /// </summary>
        public static string mh_MotionPerfectV3Help {
            get {
                return ResourceManager.GetString("mh_MotionPerfectV3Help", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save _As ....
        /// </summary>
        public static string mh_New___ {
            get {
                return ResourceManager.GetString("mh_New___", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to _Save to disk ....
        /// </summary>
        public static string mh_SaveToDisk___ {
            get {
                return ResourceManager.GetString("mh_SaveToDisk___", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &amp;Search.
        /// </summary>
        public static string mh_Search {
            get {
                return ResourceManager.GetString("mh_Search", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to T_ools.
        /// </summary>
        public static string mh_Tools {
            get {
                return ResourceManager.GetString("mh_Tools", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to _Window.
        /// </summary>
        public static string mh_Window {
            get {
                return ResourceManager.GetString("mh_Window", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Analog IO status.
        /// </summary>
        public static string mhAnalogueIOStatus {
            get {
                return ResourceManager.GetString("mhAnalogueIOStatus", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Any character in the set.
        /// </summary>
        public static string mhAnyCharacterInTheSet {
            get {
                return ResourceManager.GetString("mhAnyCharacterInTheSet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Any character not in the set.
        /// </summary>
        public static string mhAnyCharacterNotInTheSet {
            get {
                return ResourceManager.GetString("mhAnyCharacterNotInTheSet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Any single character.
        /// </summary>
        public static string mhAnySingleCharacter {
            get {
                return ResourceManager.GetString("mhAnySingleCharacter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Exit.
        /// </summary>
        public static string mhAppExit {
            get {
                return ResourceManager.GetString("mhAppExit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Axis Parameters control.
        /// </summary>
        public static string mhAxisParametersControl {
            get {
                return ResourceManager.GetString("mhAxisParametersControl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Backups.
        /// </summary>
        public static string mhBackups {
            get {
                return ResourceManager.GetString("mhBackups", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Beginning of line.
        /// </summary>
        public static string mhBeginningOfLine {
            get {
                return ResourceManager.GetString("mhBeginningOfLine", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Beginning of word.
        /// </summary>
        public static string mhBeginningOfWord {
            get {
                return ResourceManager.GetString("mhBeginningOfWord", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Breakpoints ....
        /// </summary>
        public static string mhBreakpoints___ {
            get {
                return ResourceManager.GetString("mhBreakpoints___", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Build and run.
        /// </summary>
        public static string mhBuildRun {
            get {
                return ResourceManager.GetString("mhBuildRun", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to CAN IO status.
        /// </summary>
        public static string mhCANIOStatus {
            get {
                return ResourceManager.GetString("mhCANIOStatus", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Change Range ....
        /// </summary>
        public static string mhChangeRange___ {
            get {
                return ResourceManager.GetString("mhChangeRange___", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to _Clear output window.
        /// </summary>
        public static string mhClearOutputWindow {
            get {
                return ResourceManager.GetString("mhClearOutputWindow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Communications.
        /// </summary>
        public static string mhCommunications {
            get {
                return ResourceManager.GetString("mhCommunications", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &amp;Communications ....
        /// </summary>
        public static string mhCommunications___ {
            get {
                return ResourceManager.GetString("mhCommunications___", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &amp;Connect in Sync mode.
        /// </summary>
        public static string mhConnectIn_SyncMode {
            get {
                return ResourceManager.GetString("mhConnectIn_SyncMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Connect in &amp;Tool mode.
        /// </summary>
        public static string mhConnectIn_ToolMode {
            get {
                return ResourceManager.GetString("mhConnectIn_ToolMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Connection Settings.
        /// </summary>
        public static string mhConnectionSettings {
            get {
                return ResourceManager.GetString("mhConnectionSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Controller Directory.
        /// </summary>
        public static string mhControllerDirectory {
            get {
                return ResourceManager.GetString("mhControllerDirectory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enable Features.
        /// </summary>
        public static string mhControllerEnableFeatures {
            get {
                return ResourceManager.GetString("mhControllerEnableFeatures", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Load System Software.
        /// </summary>
        public static string mhControllerLoadSystemSoftware {
            get {
                return ResourceManager.GetString("mhControllerLoadSystemSoftware", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Mem Card.
        /// </summary>
        public static string mhControllerMemCard {
            get {
                return ResourceManager.GetString("mhControllerMemCard", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Processes.
        /// </summary>
        public static string mhControllerProcesses {
            get {
                return ResourceManager.GetString("mhControllerProcesses", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Program FPGA.
        /// </summary>
        public static string mhControllerProgramFPGA {
            get {
                return ResourceManager.GetString("mhControllerProgramFPGA", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Recover from EPROM.
        /// </summary>
        public static string mhControllerRecoverFromEPROM {
            get {
                return ResourceManager.GetString("mhControllerRecoverFromEPROM", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reset.
        /// </summary>
        public static string mhControllerReset {
            get {
                return ResourceManager.GetString("mhControllerReset", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Control&amp;ler tree.
        /// </summary>
        public static string mhControllerTreeWindow {
            get {
                return ResourceManager.GetString("mhControllerTreeWindow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Create backup.
        /// </summary>
        public static string mhCreateBackup {
            get {
                return ResourceManager.GetString("mhCreateBackup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to _Delete ....
        /// </summary>
        public static string mhD_elete___ {
            get {
                return ResourceManager.GetString("mhD_elete___", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &amp;Date and Time.
        /// </summary>
        public static string mhDateAndTime {
            get {
                return ResourceManager.GetString("mhDateAndTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to _Delete.
        /// </summary>
        public static string mhDelete {
            get {
                return ResourceManager.GetString("mhDelete", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete _all ....
        /// </summary>
        public static string mhDeleteAll___ {
            get {
                return ResourceManager.GetString("mhDeleteAll___", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete all backups.
        /// </summary>
        public static string mhDeleteAllBackups {
            get {
                return ResourceManager.GetString("mhDeleteAllBackups", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete all &amp;programs.
        /// </summary>
        public static string mhDeleteAllPrograms {
            get {
                return ResourceManager.GetString("mhDeleteAllPrograms", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete backup.
        /// </summary>
        public static string mhDeleteBackup {
            get {
                return ResourceManager.GetString("mhDeleteBackup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete directory.
        /// </summary>
        public static string mhDeleteDirectory {
            get {
                return ResourceManager.GetString("mhDeleteDirectory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete line.
        /// </summary>
        public static string mhDeleteLine {
            get {
                return ResourceManager.GetString("mhDeleteLine", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &amp;Delete Watch.
        /// </summary>
        public static string mhDeleteWatch {
            get {
                return ResourceManager.GetString("mhDeleteWatch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete word.
        /// </summary>
        public static string mhDeleteWord {
            get {
                return ResourceManager.GetString("mhDeleteWord", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to _Diagnostics.
        /// </summary>
        public static string mhDiagnostics {
            get {
                return ResourceManager.GetString("mhDiagnostics", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &amp;Edit.
        /// </summary>
        public static string mhEdit {
            get {
                return ResourceManager.GetString("mhEdit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &amp;Edit settings ....
        /// </summary>
        public static string mhEditSettings___ {
            get {
                return ResourceManager.GetString("mhEditSettings___", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Encrypt project.
        /// </summary>
        public static string mhEncryptProject {
            get {
                return ResourceManager.GetString("mhEncryptProject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to End of line.
        /// </summary>
        public static string mhEndOfLine {
            get {
                return ResourceManager.GetString("mhEndOfLine", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to End of word.
        /// </summary>
        public static string mhEndOfWord {
            get {
                return ResourceManager.GetString("mhEndOfWord", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Escape special character.
        /// </summary>
        public static string mhEscapeSpecialCharacter {
            get {
                return ResourceManager.GetString("mhEscapeSpecialCharacter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to _Export.
        /// </summary>
        public static string mhExport {
            get {
                return ResourceManager.GetString("mhExport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to _Export values ....
        /// </summary>
        public static string mhExportValues___ {
            get {
                return ResourceManager.GetString("mhExportValues___", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to _Generate ....
        /// </summary>
        public static string mhGenerate___ {
            get {
                return ResourceManager.GetString("mhGenerate___", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to _Import ....
        /// </summary>
        public static string mhImport___ {
            get {
                return ResourceManager.GetString("mhImport___", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to _Import values ....
        /// </summary>
        public static string mhImportValues___ {
            get {
                return ResourceManager.GetString("mhImportValues___", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Intelligent Drives.
        /// </summary>
        public static string mhIntelligent_Drives {
            get {
                return ResourceManager.GetString("mhIntelligent_Drives", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Interfaces.
        /// </summary>
        public static string mhInterfaces {
            get {
                return ResourceManager.GetString("mhInterfaces", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Interfaces ....
        /// </summary>
        public static string mhInterfacesDots {
            get {
                return ResourceManager.GetString("mhInterfacesDots", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Line Break.
        /// </summary>
        public static string mhLineBreak {
            get {
                return ResourceManager.GetString("mhLineBreak", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to _Load ....
        /// </summary>
        public static string mhLoad___ {
            get {
                return ResourceManager.GetString("mhLoad___", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Load backup.
        /// </summary>
        public static string mhLoadBackup {
            get {
                return ResourceManager.GetString("mhLoadBackup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Load program.
        /// </summary>
        public static string mhLoadProgram {
            get {
                return ResourceManager.GetString("mhLoadProgram", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Load program ....
        /// </summary>
        public static string mhLoadProgram__ {
            get {
                return ResourceManager.GetString("mhLoadProgram__", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Load project.
        /// </summary>
        public static string mhLoadProject {
            get {
                return ResourceManager.GetString("mhLoadProject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lock Controller.
        /// </summary>
        public static string mhLockController {
            get {
                return ResourceManager.GetString("mhLockController", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to _Logging.
        /// </summary>
        public static string mhLogging {
            get {
                return ResourceManager.GetString("mhLogging", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Loggi&amp;ng options ....
        /// </summary>
        public static string mhLoggingOptions___ {
            get {
                return ResourceManager.GetString("mhLoggingOptions___", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &amp;Manage.
        /// </summary>
        public static string mhManage {
            get {
                return ResourceManager.GetString("mhManage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to _Manage Simulators ....
        /// </summary>
        public static string mhManageSimulators___ {
            get {
                return ResourceManager.GetString("mhManageSimulators___", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to _Modify STARTUPprogram.
        /// </summary>
        public static string mhModifySTARTUPProgram {
            get {
                return ResourceManager.GetString("mhModifySTARTUPProgram", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to _More.
        /// </summary>
        public static string mhMore {
            get {
                return ResourceManager.GetString("mhMore", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Motion Perfect 2 project (*.prj).
        /// </summary>
        public static string mhMotionPerfect2ProjectPRJ {
            get {
                return ResourceManager.GetString("mhMotionPerfect2ProjectPRJ", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Motion Perfect 2 project (*.zip).
        /// </summary>
        public static string mhMotionPerfect2ZIP {
            get {
                return ResourceManager.GetString("mhMotionPerfect2ZIP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New ....
        /// </summary>
        public static string mhNew___ {
            get {
                return ResourceManager.GetString("mhNew___", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New directory.
        /// </summary>
        public static string mhNewDirectory {
            get {
                return ResourceManager.GetString("mhNewDirectory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to One or more of the preceding line element.
        /// </summary>
        public static string mhOneOrMore {
            get {
                return ResourceManager.GetString("mhOneOrMore", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to _Options ....
        /// </summary>
        public static string mhOptions___ {
            get {
                return ResourceManager.GetString("mhOptions___", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Or.
        /// </summary>
        public static string mhOr {
            get {
                return ResourceManager.GetString("mhOr", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Output window.
        /// </summary>
        public static string mhOutputWindow {
            get {
                return ResourceManager.GetString("mhOutputWindow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pro&amp;gram.
        /// </summary>
        public static string mhPro_gram {
            get {
                return ResourceManager.GetString("mhPro_gram", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to _Project.
        /// </summary>
        public static string mhProject {
            get {
                return ResourceManager.GetString("mhProject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Change Project ....
        /// </summary>
        public static string mhProjectChange {
            get {
                return ResourceManager.GetString("mhProjectChange", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Check the project for problems.
        /// </summary>
        public static string mhProjectCheck {
            get {
                return ResourceManager.GetString("mhProjectCheck", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Close _Project.
        /// </summary>
        public static string mhProjectClose {
            get {
                return ResourceManager.GetString("mhProjectClose", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to _Add new controller to project ....
        /// </summary>
        public static string mhProjectControllerAdd {
            get {
                return ResourceManager.GetString("mhProjectControllerAdd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to _Remove selected controller ....
        /// </summary>
        public static string mhProjectControllerRemove {
            get {
                return ResourceManager.GetString("mhProjectControllerRemove", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Create project from connected controller ....
        /// </summary>
        public static string mhProjectCreateFromController {
            get {
                return ResourceManager.GetString("mhProjectCreateFromController", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to _Load ....
        /// </summary>
        public static string mhProjectLoad {
            get {
                return ResourceManager.GetString("mhProjectLoad", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to _Create ....
        /// </summary>
        public static string mhProjectNew {
            get {
                return ResourceManager.GetString("mhProjectNew", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to _Recent.
        /// </summary>
        public static string mhProjectRecent {
            get {
                return ResourceManager.GetString("mhProjectRecent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to _Save ....
        /// </summary>
        public static string mhProjectSave {
            get {
                return ResourceManager.GetString("mhProjectSave", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save As ....
        /// </summary>
        public static string mhProjectSaveAs {
            get {
                return ResourceManager.GetString("mhProjectSaveAs", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to _Project tree.
        /// </summary>
        public static string mhProjectTreeWindow {
            get {
                return ResourceManager.GetString("mhProjectTreeWindow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &amp;Reformat.
        /// </summary>
        public static string mhReformat {
            get {
                return ResourceManager.GetString("mhReformat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to _Rename ....
        /// </summary>
        public static string mhRename___ {
            get {
                return ResourceManager.GetString("mhRename___", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rename Axis ....
        /// </summary>
        public static string mhRenameAxis___ {
            get {
                return ResourceManager.GetString("mhRenameAxis___", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to _Report a problem.
        /// </summary>
        public static string mhReportProblem {
            get {
                return ResourceManager.GetString("mhReportProblem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reset window layout.
        /// </summary>
        public static string mhResetWindowLayout {
            get {
                return ResourceManager.GetString("mhResetWindowLayout", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Revert to backup.
        /// </summary>
        public static string mhRevertToBackup {
            get {
                return ResourceManager.GetString("mhRevertToBackup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to _Run AUTORUN programs.
        /// </summary>
        public static string mhRunAUTORUNPrograms {
            get {
                return ResourceManager.GetString("mhRunAUTORUNPrograms", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to _Save To Controller.
        /// </summary>
        public static string mhSaveProgram {
            get {
                return ResourceManager.GetString("mhSaveProgram", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to _Save.
        /// </summary>
        public static string mhSaveProject {
            get {
                return ResourceManager.GetString("mhSaveProject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Script.
        /// </summary>
        public static string mhScript {
            get {
                return ResourceManager.GetString("mhScript", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select _All.
        /// </summary>
        public static string mhSelect_All {
            get {
                return ResourceManager.GetString("mhSelect_All", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select _None.
        /// </summary>
        public static string mhSelect_None {
            get {
                return ResourceManager.GetString("mhSelect_None", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Set OEM Encryption Key.
        /// </summary>
        public static string mhSetOEMEncryptionKey {
            get {
                return ResourceManager.GetString("mhSetOEMEncryptionKey", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Set User Encryption Key.
        /// </summary>
        public static string mhSetUserEncryptionKey {
            get {
                return ResourceManager.GetString("mhSetUserEncryptionKey", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Set &amp;Value/s ....
        /// </summary>
        public static string mhSetValueS {
            get {
                return ResourceManager.GetString("mhSetValueS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to _Show/Hide axes ....
        /// </summary>
        public static string mhShowHideAxes___ {
            get {
                return ResourceManager.GetString("mhShowHideAxes___", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Show recent work ....
        /// </summary>
        public static string mhShowRecentWork___ {
            get {
                return ResourceManager.GetString("mhShowRecentWork___", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to S&amp;olution Manager.
        /// </summary>
        public static string mhSolutionManager {
            get {
                return ResourceManager.GetString("mhSolutionManager", resourceCulture);
            }
        }
    }
}
