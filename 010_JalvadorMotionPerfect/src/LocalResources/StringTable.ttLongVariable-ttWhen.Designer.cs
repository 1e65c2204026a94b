namespace Jalvador.MotionPerfect.LocalResources {
    public partial class StringTable {
        
        public static string ttLongVariableNameWarnings {
            get {
                return ResourceManager.GetString("ttLongVariableNameWarnings", resourceCulture);
            }
        }
        
        public static string ttManageMultipleConnections {
            get {
                return ResourceManager.GetString("ttManageMultipleConnections", resourceCulture);
            }
        }
        
        public static string ttMatchScope {
            get {
                return ResourceManager.GetString("ttMatchScope", resourceCulture);
            }
        }
        
        public static string ttMotionPerfectHelp {
            get {
                return ResourceManager.GetString("ttMotionPerfectHelp", resourceCulture);
            }
        }
        
        public static string ttMoveTheCaretToTheNextBookmark {
            get {
                return ResourceManager.GetString("ttMoveTheCaretToTheNextBookmark", resourceCulture);
            }
        }
        
        public static string ttMoveTheCaretToThePreviousBookmark {
            get {
                return ResourceManager.GetString("ttMoveTheCaretToThePreviousBookmark", resourceCulture);
            }
        }
        
        public static string ttOpenAProject {
            get {
                return ResourceManager.GetString("ttOpenAProject", resourceCulture);
            }
        }
        
        public static string ttOpenATerminalWindow {
            get {
                return ResourceManager.GetString("ttOpenATerminalWindow", resourceCulture);
            }
        }
        
        public static string ttOpenATerminalWindowOnChannel0 {
            get {
                return ResourceManager.GetString("ttOpenATerminalWindowOnChannel0", resourceCulture);
            }
        }
        
        public static string ttOpenForEdit {
            get {
                return ResourceManager.GetString("ttOpenForEdit", resourceCulture);
            }
        }
        
        public static string ttOpenTerminalToChannel0 {
            get {
                return ResourceManager.GetString("ttOpenTerminalToChannel0", resourceCulture);
            }
        }
        
        public static string ttOpenTerminalToChannel5 {
            get {
                return ResourceManager.GetString("ttOpenTerminalToChannel5", resourceCulture);
            }
        }
        
        public static string ttOpenTerminalToChannel6 {
            get {
                return ResourceManager.GetString("ttOpenTerminalToChannel6", resourceCulture);
            }
        }
        
        public static string ttOpenTerminalToChannel7 {
            get {
                return ResourceManager.GetString("ttOpenTerminalToChannel7", resourceCulture);
            }
        }
        
        public static string ttPasteFromClipboard {
            get {
                return ResourceManager.GetString("ttPasteFromClipboard", resourceCulture);
            }
        }
        
        public static string ttPasteText {
            get {
                return ResourceManager.GetString("ttPasteText", resourceCulture);
            }
        }
        
        public static string ttPauseStep {
            get {
                return ResourceManager.GetString("ttPauseStep", resourceCulture);
            }
        }
        
        public static string ttPrint {
            get {
                return ResourceManager.GetString("ttPrint", resourceCulture);
            }
        }
        
        public static string ttProgramIsEncrypted {
            get {
                return ResourceManager.GetString("ttProgramIsEncrypted", resourceCulture);
            }
        }
        
        public static string ttRangeIsOK {
            get {
                return ResourceManager.GetString("ttRangeIsOK", resourceCulture);
            }
        }
        
        public static string ttRegularExpressionHelper {
            get {
                return ResourceManager.GetString("ttRegularExpressionHelper", resourceCulture);
            }
        }
        
        public static string ttRemoveAllBreakpoints {
            get {
                return ResourceManager.GetString("ttRemoveAllBreakpoints", resourceCulture);
            }
        }
        
        public static string ttRemoveSelected {
            get {
                return ResourceManager.GetString("ttRemoveSelected", resourceCulture);
            }
        }
        
        public static string ttRemoveSimulator {
            get {
                return ResourceManager.GetString("ttRemoveSimulator", resourceCulture);
            }
        }
        
        public static string ttRemoveTheProgram {
            get {
                return ResourceManager.GetString("ttRemoveTheProgram", resourceCulture);
            }
        }
        
        public static string ttResetControllerNeeded {
            get {
                return ResourceManager.GetString("ttResetControllerNeeded", resourceCulture);
            }
        }
        
        public static string ttResolveDifferences {
            get {
                return ResourceManager.GetString("ttResolveDifferences", resourceCulture);
            }
        }
        
        public static string ttResolveUploadDifferences {
            get {
                return ResourceManager.GetString("ttResolveUploadDifferences", resourceCulture);
            }
        }
        
        public static string ttResolveUploadDifferencesFromController {
            get {
                return ResourceManager.GetString("ttResolveUploadDifferencesFromController", resourceCulture);
            }
        }
        
        public static string ttRestoreApplicationDefaultSettings {
            get {
                return ResourceManager.GetString("ttRestoreApplicationDefaultSettings", resourceCulture);
            }
        }
        
        public static string ttRevertOriginalValues {
            get {
                return ResourceManager.GetString("ttRevertOriginalValues", resourceCulture);
            }
        }
        
        public static string ttRevertToDefaultCodeFile {
            get {
                return ResourceManager.GetString("ttRevertToDefaultCodeFile", resourceCulture);
            }
        }
        
        public static string ttRun {
            get {
                return ResourceManager.GetString("ttRun", resourceCulture);
            }
        }
        
        public static string ttRunProgram {
            get {
                return ResourceManager.GetString("ttRunProgram", resourceCulture);
            }
        }
        
        public static string ttSaveProgramsFromControllerToCard {
            get {
                return ResourceManager.GetString("ttSaveProgramsFromControllerToCard", resourceCulture);
            }
        }
        
        public static string ttSaveProjectFromControllerToCard {
            get {
                return ResourceManager.GetString("ttSaveProjectFromControllerToCard", resourceCulture);
            }
        }
        
        public static string ttSaveTheProject {
            get {
                return ResourceManager.GetString("ttSaveTheProject", resourceCulture);
            }
        }
        
        public static string ttSelectAllAutomaticallyGeneratedBackupsInTheList {
            get {
                return ResourceManager.GetString("ttSelectAllAutomaticallyGeneratedBackupsInTheList", resourceCulture);
            }
        }
        
        public static string ttSelectAllBackups {
            get {
                return ResourceManager.GetString("ttSelectAllBackups", resourceCulture);
            }
        }
        
        public static string ttSelectAxesToDisplay {
            get {
                return ResourceManager.GetString("ttSelectAxesToDisplay", resourceCulture);
            }
        }
        
        public static string ttSelectedFolderDoesNotContainProject {
            get {
                return ResourceManager.GetString("ttSelectedFolderDoesNotContainProject", resourceCulture);
            }
        }
        
        public static string ttSetUserEncryptionKey {
            get {
                return ResourceManager.GetString("ttSetUserEncryptionKey", resourceCulture);
            }
        }
        
        public static string ttShowAllBackups {
            get {
                return ResourceManager.GetString("ttShowAllBackups", resourceCulture);
            }
        }
        
        public static string ttShowAllParameters {
            get {
                return ResourceManager.GetString("ttShowAllParameters", resourceCulture);
            }
        }
        
        public static string ttShowAutomaticBackupsOnly {
            get {
                return ResourceManager.GetString("ttShowAutomaticBackupsOnly", resourceCulture);
            }
        }
        
        public static string ttShowHideAnalogLinesDescription {
            get {
                return ResourceManager.GetString("ttShowHideAnalogLinesDescription", resourceCulture);
            }
        }
        
        public static string ttShowHideDigitalIOLinesDescription {
            get {
                return ResourceManager.GetString("ttShowHideDigitalIOLinesDescription", resourceCulture);
            }
        }
        
        public static string ttShowNextStatement {
            get {
                return ResourceManager.GetString("ttShowNextStatement", resourceCulture);
            }
        }
        
        public static string ttShowRecentWorkWindow {
            get {
                return ResourceManager.GetString("ttShowRecentWorkWindow", resourceCulture);
            }
        }
        
        public static string ttShowUserBackups {
            get {
                return ResourceManager.GetString("ttShowUserBackups", resourceCulture);
            }
        }
        
        public static string ttSimulatorProperties {
            get {
                return ResourceManager.GetString("ttSimulatorProperties", resourceCulture);
            }
        }
        
        public static string ttStartSimulator {
            get {
                return ResourceManager.GetString("ttStartSimulator", resourceCulture);
            }
        }
        
        public static string ttStep {
            get {
                return ResourceManager.GetString("ttStep", resourceCulture);
            }
        }
        
        public static string ttStop {
            get {
                return ResourceManager.GetString("ttStop", resourceCulture);
            }
        }
        
        public static string ttStopExecution {
            get {
                return ResourceManager.GetString("ttStopExecution", resourceCulture);
            }
        }
        
        public static string ttStopPrograms {
            get {
                return ResourceManager.GetString("ttStopPrograms", resourceCulture);
            }
        }
        
        public static string ttStopProgramsAndAxesMotion {
            get {
                return ResourceManager.GetString("ttStopProgramsAndAxesMotion", resourceCulture);
            }
        }
        
        public static string ttStopSimulator {
            get {
                return ResourceManager.GetString("ttStopSimulator", resourceCulture);
            }
        }
        
        public static string ttSwitchToQuickFind {
            get {
                return ResourceManager.GetString("ttSwitchToQuickFind", resourceCulture);
            }
        }
        
        public static string ttSwitchToQuickReplace {
            get {
                return ResourceManager.GetString("ttSwitchToQuickReplace", resourceCulture);
            }
        }
        
        public static string ttSynchronizeTheContentOfControllerAndProject {
            get {
                return ResourceManager.GetString("ttSynchronizeTheContentOfControllerAndProject", resourceCulture);
            }
        }
        
        public static string ttSyncMode {
            get {
                return ResourceManager.GetString("ttSyncMode", resourceCulture);
            }
        }
        
        public static string ttTableValues {
            get {
                return ResourceManager.GetString("ttTableValues", resourceCulture);
            }
        }
        
        public static string ttToggleBookmarkOnTheCurrentLine {
            get {
                return ResourceManager.GetString("ttToggleBookmarkOnTheCurrentLine", resourceCulture);
            }
        }
        
        public static string ttToggleBreakpoint {
            get {
                return ResourceManager.GetString("ttToggleBreakpoint", resourceCulture);
            }
        }
        
        public static string ttTogglePeriodicUpdate {
            get {
                return ResourceManager.GetString("ttTogglePeriodicUpdate", resourceCulture);
            }
        }
        
        public static string ttToolMode {
            get {
                return ResourceManager.GetString("ttToolMode", resourceCulture);
            }
        }
        
        public static string ttMinoLinHelp {
            get {
                return ResourceManager.GetString("ttMinoLinHelp", resourceCulture);
            }
        }
        
        public static string ttUncheckToDisplayOnlySelectedLines {
            get {
                return ResourceManager.GetString("ttUncheckToDisplayOnlySelectedLines", resourceCulture);
            }
        }
        
        public static string ttUncommentSelection {
            get {
                return ResourceManager.GetString("ttUncommentSelection", resourceCulture);
            }
        }
        
        public static string ttUpdateIsAvailable {
            get {
                return ResourceManager.GetString("ttUpdateIsAvailable", resourceCulture);
            }
        }
        
        public static string ttUpdateValues {
            get {
                return ResourceManager.GetString("ttUpdateValues", resourceCulture);
            }
        }
        
        public static string ttUpdateValuesForRange {
            get {
                return ResourceManager.GetString("ttUpdateValuesForRange", resourceCulture);
            }
        }
        
        public static string ttUseValueFormController {
            get {
                return ResourceManager.GetString("ttUseValueFormController", resourceCulture);
            }
        }
        
        public static string ttUseValueFromProject {
            get {
                return ResourceManager.GetString("ttUseValueFromProject", resourceCulture);
            }
        }
        
        public static string ttVRValues {
            get {
                return ResourceManager.GetString("ttVRValues", resourceCulture);
            }
        }
        
        public static string ttWatchVariable {
            get {
                return ResourceManager.GetString("ttWatchVariable", resourceCulture);
            }
        }
        
        public static string ttWatchVariables {
            get {
                return ResourceManager.GetString("ttWatchVariables", resourceCulture);
            }
        }
        
        public static string ttWhenThisOptionIsEnabledResponsesFromController___ {
            get {
                return ResourceManager.GetString("ttWhenThisOptionIsEnabledResponsesFromController___", resourceCulture);
            }
        }
    }
}
