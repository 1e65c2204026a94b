namespace Jalvador.MotionPerfect.LocalResources {
    public partial class StringTable {
        
        public static string StrMODBUSTarget {
            get {
                return ResourceManager.GetString("StrMODBUSTarget", resourceCulture);
            }
        }
        
        public static string StrModbusTCP {
            get {
                return ResourceManager.GetString("StrModbusTCP", resourceCulture);
            }
        }
        
        public static string StrModbusTCPMode {
            get {
                return ResourceManager.GetString("StrModbusTCPMode", resourceCulture);
            }
        }
        
        public static string StrModbusTCPPort {
            get {
                return ResourceManager.GetString("StrModbusTCPPort", resourceCulture);
            }
        }
        
        public static string StrModbusTCPPortNumber {
            get {
                return ResourceManager.GetString("StrModbusTCPPortNumber", resourceCulture);
            }
        }
        
        public static string StrModification {
            get {
                return ResourceManager.GetString("StrModification", resourceCulture);
            }
        }
        
        public static string StrModificationsForX {
            get {
                return ResourceManager.GetString("StrModificationsForX", resourceCulture);
            }
        }
        
        public static string StrModify {
            get {
                return ResourceManager.GetString("StrModify", resourceCulture);
            }
        }
        
        public static string StrModifySTARTUPProgram {
            get {
                return ResourceManager.GetString("StrModifySTARTUPProgram", resourceCulture);
            }
        }
        
        public static string StrModifyTheProjectToMatchTheControllerAndThenSynchronizePrograms {
            get {
                return ResourceManager.GetString("StrModifyTheProjectToMatchTheControllerAndThenSynchronizePrograms", resourceCulture);
            }
        }
        
        public static string StrModsByController {
            get {
                return ResourceManager.GetString("StrModsByController", resourceCulture);
            }
        }
        
        public static string StrModules {
            get {
                return ResourceManager.GetString("StrModules", resourceCulture);
            }
        }
        
        public static string StrModules_ {
            get {
                return ResourceManager.GetString("StrModules_", resourceCulture);
            }
        }
        
        public static string StrModuleStaticDataNotPresentOrCorrupted {
            get {
                return ResourceManager.GetString("StrModuleStaticDataNotPresentOrCorrupted", resourceCulture);
            }
        }
        
        public static string StrMoreInfo {
            get {
                return ResourceManager.GetString("StrMoreInfo", resourceCulture);
            }
        }
        
        public static string StrMoreInfo___ {
            get {
                return ResourceManager.GetString("StrMoreInfo___", resourceCulture);
            }
        }
        
        public static string StrMoreInformation {
            get {
                return ResourceManager.GetString("StrMoreInformation", resourceCulture);
            }
        }
        
        public static string StrMotionPerfectV3 {
            get {
                return ResourceManager.GetString("StrMotionPerfectV3", resourceCulture);
            }
        }
        
        public static string StrMotionStop {
            get {
                return ResourceManager.GetString("StrMotionStop", resourceCulture);
            }
        }
        
        public static string StrMPEPort {
            get {
                return ResourceManager.GetString("StrMPEPort", resourceCulture);
            }
        }
        
        public static string StrMultiPasswordNote {
            get {
                return ResourceManager.GetString("StrMultiPasswordNote", resourceCulture);
            }
        }
        
        public static string StrMultipleControllers {
            get {
                return ResourceManager.GetString("StrMultipleControllers", resourceCulture);
            }
        }
        
        public static string StrMultipleDataDetectedSelect_ {
            get {
                return ResourceManager.GetString("StrMultipleDataDetectedSelect_", resourceCulture);
            }
        }
        
        public static string StrMustBeLowerThanMaximumAddress {
            get {
                return ResourceManager.GetString("StrMustBeLowerThanMaximumAddress", resourceCulture);
            }
        }
        
        public static string StrMustBeNonNegativeValue {
            get {
                return ResourceManager.GetString("StrMustBeNonNegativeValue", resourceCulture);
            }
        }
        
        public static string StrName {
            get {
                return ResourceManager.GetString("StrName", resourceCulture);
            }
        }
        
        public static string StrName_ {
            get {
                return ResourceManager.GetString("StrName_", resourceCulture);
            }
        }
        
        public static string StrName_0_ReservedForDifferentTypeOfItem {
            get {
                return ResourceManager.GetString("StrName_0_ReservedForDifferentTypeOfItem", resourceCulture);
            }
        }
        
        public static string StrNameContainsInvalidCharacters {
            get {
                return ResourceManager.GetString("StrNameContainsInvalidCharacters", resourceCulture);
            }
        }
        
        public static string StrNameIsReservedForItemOfOtherType {
            get {
                return ResourceManager.GetString("StrNameIsReservedForItemOfOtherType", resourceCulture);
            }
        }
        
        public static string StrNameOfTheProgram {
            get {
                return ResourceManager.GetString("StrNameOfTheProgram", resourceCulture);
            }
        }
        
        public static string StrNaNsOnControllerWillBeReplacedByZeroes {
            get {
                return ResourceManager.GetString("StrNaNsOnControllerWillBeReplacedByZeroes", resourceCulture);
            }
        }
        
        public static string StrNaNValuesWereReplaced {
            get {
                return ResourceManager.GetString("StrNaNValuesWereReplaced", resourceCulture);
            }
        }
        
        public static string StrNaNValueWithComment {
            get {
                return ResourceManager.GetString("StrNaNValueWithComment", resourceCulture);
            }
        }
        
        public static string StrNeedToSaveAsSolution {
            get {
                return ResourceManager.GetString("StrNeedToSaveAsSolution", resourceCulture);
            }
        }
        
        public static string StrNew {
            get {
                return ResourceManager.GetString("StrNew", resourceCulture);
            }
        }
        
        public static string StrNew___ {
            get {
                return ResourceManager.GetString("StrNew___", resourceCulture);
            }
        }
        
        public static string StrNewerFPGAVersionAvailable {
            get {
                return ResourceManager.GetString("StrNewerFPGAVersionAvailable", resourceCulture);
            }
        }
        
        public static string StrNewFolder {
            get {
                return ResourceManager.GetString("StrNewFolder", resourceCulture);
            }
        }
        
        public static string StrNewProjectProgramsOnTheControllerWillBeLost {
            get {
                return ResourceManager.GetString("StrNewProjectProgramsOnTheControllerWillBeLost", resourceCulture);
            }
        }
        
        public static string StrNewRange {
            get {
                return ResourceManager.GetString("StrNewRange", resourceCulture);
            }
        }
        
        public static string StrNewTime {
            get {
                return ResourceManager.GetString("StrNewTime", resourceCulture);
            }
        }
        
        public static string StrNext {
            get {
                return ResourceManager.GetString("StrNext", resourceCulture);
            }
        }
        
        public static string StrNextStep {
            get {
                return ResourceManager.GetString("StrNextStep", resourceCulture);
            }
        }
        
        public static string StrNo {
            get {
                return ResourceManager.GetString("StrNo", resourceCulture);
            }
        }
        
        public static string StrNoActiveStatusFlags {
            get {
                return ResourceManager.GetString("StrNoActiveStatusFlags", resourceCulture);
            }
        }
        
        public static string StrNoAnalogueIOLinesAvailableToDisplay {
            get {
                return ResourceManager.GetString("StrNoAnalogueIOLinesAvailableToDisplay", resourceCulture);
            }
        }
        
        public static string StrNoAutorun {
            get {
                return ResourceManager.GetString("StrNoAutorun", resourceCulture);
            }
        }
        
        public static string StrNoAxesEnabledForJogging {
            get {
                return ResourceManager.GetString("StrNoAxesEnabledForJogging", resourceCulture);
            }
        }
        
        public static string StrNoAxesSelected {
            get {
                return ResourceManager.GetString("StrNoAxesSelected", resourceCulture);
            }
        }
        
        public static string StrNoBackupSelectedToDisplay {
            get {
                return ResourceManager.GetString("StrNoBackupSelectedToDisplay", resourceCulture);
            }
        }
        
        public static string StrNoButtonsDefined {
            get {
                return ResourceManager.GetString("StrNoButtonsDefined", resourceCulture);
            }
        }
        
        public static string StrNoChange {
            get {
                return ResourceManager.GetString("StrNoChange", resourceCulture);
            }
        }
        
        public static string StrNoChangeInXDetails {
            get {
                return ResourceManager.GetString("StrNoChangeInXDetails", resourceCulture);
            }
        }
        
        public static string StrNoConnectionDefined {
            get {
                return ResourceManager.GetString("StrNoConnectionDefined", resourceCulture);
            }
        }
        
        public static string StrNoConnectionSettings {
            get {
                return ResourceManager.GetString("StrNoConnectionSettings", resourceCulture);
            }
        }
        
        public static string StrNoFeatureCodesHaveBeenRead {
            get {
                return ResourceManager.GetString("StrNoFeatureCodesHaveBeenRead", resourceCulture);
            }
        }
        
        public static string StrNoFileIsSelected {
            get {
                return ResourceManager.GetString("StrNoFileIsSelected", resourceCulture);
            }
        }
        
        public static string StrNoIntelligentDriveModulesAttached {
            get {
                return ResourceManager.GetString("StrNoIntelligentDriveModulesAttached", resourceCulture);
            }
        }
        
        public static string StrNoInterfaces {
            get {
                return ResourceManager.GetString("StrNoInterfaces", resourceCulture);
            }
        }
        
        public static string StrNoInterfacesFound {
            get {
                return ResourceManager.GetString("StrNoInterfacesFound", resourceCulture);
            }
        }
        
        public static string StrNoInternalItems {
            get {
                return ResourceManager.GetString("StrNoInternalItems", resourceCulture);
            }
        }
        
        public static string StrNoItemSelected {
            get {
                return ResourceManager.GetString("StrNoItemSelected", resourceCulture);
            }
        }
        
        public static string StrNoKeepCurrentRate {
            get {
                return ResourceManager.GetString("StrNoKeepCurrentRate", resourceCulture);
            }
        }
        
        public static string StrNoModulesDetected {
            get {
                return ResourceManager.GetString("StrNoModulesDetected", resourceCulture);
            }
        }
        
        public static string StrNone {
            get {
                return ResourceManager.GetString("StrNone", resourceCulture);
            }
        }
        
        public static string StrNoneActionToDo {
            get {
                return ResourceManager.GetString("StrNoneActionToDo", resourceCulture);
            }
        }
        
        public static string StrNonePleaseSelect {
            get {
                return ResourceManager.GetString("StrNonePleaseSelect", resourceCulture);
            }
        }
        
        public static string StrNoProcessesToDisplay {
            get {
                return ResourceManager.GetString("StrNoProcessesToDisplay", resourceCulture);
            }
        }
        
        public static string StrNoProgramsToDisplay {
            get {
                return ResourceManager.GetString("StrNoProgramsToDisplay", resourceCulture);
            }
        }
        
        public static string StrNoProject {
            get {
                return ResourceManager.GetString("StrNoProject", resourceCulture);
            }
        }
        
        public static string StrNoProjectInSelectedFolder {
            get {
                return ResourceManager.GetString("StrNoProjectInSelectedFolder", resourceCulture);
            }
        }
        
        public static string StrNoProjectItemCreatorRegisteredForItemType_0_ {
            get {
                return ResourceManager.GetString("StrNoProjectItemCreatorRegisteredForItemType_0_", resourceCulture);
            }
        }
        
        public static string StrNoProjectItemCreatorRegisteredForItemWithName_0_Type_1_Storage_2_ {
            get {
                return ResourceManager.GetString("StrNoProjectItemCreatorRegisteredForItemWithName_0_Type_1_Storage_2_", resourceCulture);
            }
        }
        
        public static string StrNoProjectSelected {
            get {
                return ResourceManager.GetString("StrNoProjectSelected", resourceCulture);
            }
        }
        
        public static string StrNormal {
            get {
                return ResourceManager.GetString("StrNormal", resourceCulture);
            }
        }
        
        public static string StrNormalAddressing {
            get {
                return ResourceManager.GetString("StrNormalAddressing", resourceCulture);
            }
        }
        
        public static string StrNormalCommPortNumber {
            get {
                return ResourceManager.GetString("StrNormalCommPortNumber", resourceCulture);
            }
        }
        
        public static string StrNormalCommunicationsPortNumber {
            get {
                return ResourceManager.GetString("StrNormalCommunicationsPortNumber", resourceCulture);
            }
        }
        
        public static string StrNoSettings {
            get {
                return ResourceManager.GetString("StrNoSettings", resourceCulture);
            }
        }
        
        public static string StrNoSimulatorIsInstalled {
            get {
                return ResourceManager.GetString("StrNoSimulatorIsInstalled", resourceCulture);
            }
        }
        
        public static string StrNoSimulatorIsRunning {
            get {
                return ResourceManager.GetString("StrNoSimulatorIsRunning", resourceCulture);
            }
        }
        
        public static string StrNoStaticModuleInfoForModuleWithID_0_ {
            get {
                return ResourceManager.GetString("StrNoStaticModuleInfoForModuleWithID_0_", resourceCulture);
            }
        }
        
        public static string StrNoSuitableTemplateMatch {
            get {
                return ResourceManager.GetString("StrNoSuitableTemplateMatch", resourceCulture);
            }
        }
        
        public static string StrNoSupportFor_0_ {
            get {
                return ResourceManager.GetString("StrNoSupportFor_0_", resourceCulture);
            }
        }
        
        public static string StrNoSupportForAdjustingDateAndTimeOnController {
            get {
                return ResourceManager.GetString("StrNoSupportForAdjustingDateAndTimeOnController", resourceCulture);
            }
        }
        
        public static string StrNote_ {
            get {
                return ResourceManager.GetString("StrNote_", resourceCulture);
            }
        }
        
        public static string StrNOTEOnlyUseDebugLoggingWhenRequested {
            get {
                return ResourceManager.GetString("StrNOTEOnlyUseDebugLoggingWhenRequested", resourceCulture);
            }
        }
        
        public static string StrNotInstalled {
            get {
                return ResourceManager.GetString("StrNotInstalled", resourceCulture);
            }
        }
        
        public static string StrNotPossibleToOverwriteProject {
            get {
                return ResourceManager.GetString("StrNotPossibleToOverwriteProject", resourceCulture);
            }
        }
        
        public static string StrNotSet {
            get {
                return ResourceManager.GetString("StrNotSet", resourceCulture);
            }
        }
        
        public static string StrNotYet {
            get {
                return ResourceManager.GetString("StrNotYet", resourceCulture);
            }
        }
        
        public static string StrNoUpdatesFound {
            get {
                return ResourceManager.GetString("StrNoUpdatesFound", resourceCulture);
            }
        }
        
        public static string StrNullOrEmptyToolName {
            get {
                return ResourceManager.GetString("StrNullOrEmptyToolName", resourceCulture);
            }
        }
        
        public static string StrNumberOfValidationKeys {
            get {
                return ResourceManager.GetString("StrNumberOfValidationKeys", resourceCulture);
            }
        }
        
        public static string StrNumberShouldBeBetween0And_0_NowIs_1_ {
            get {
                return ResourceManager.GetString("StrNumberShouldBeBetween0And_0_NowIs_1_", resourceCulture);
            }
        }
        
        public static string StrObjectDisposed {
            get {
                return ResourceManager.GetString("StrObjectDisposed", resourceCulture);
            }
        }
        
        public static string StrOccurrence {
            get {
                return ResourceManager.GetString("StrOccurrence", resourceCulture);
            }
        }
        
        public static string StrOdd {
            get {
                return ResourceManager.GetString("StrOdd", resourceCulture);
            }
        }
        
        public static string StrOemAndUserEncryptionNotSupported {
            get {
                return ResourceManager.GetString("StrOemAndUserEncryptionNotSupported", resourceCulture);
            }
        }
        
        public static string StrOemKey {
            get {
                return ResourceManager.GetString("StrOemKey", resourceCulture);
            }
        }
        
        public static string StrOemSecurityCode {
            get {
                return ResourceManager.GetString("StrOemSecurityCode", resourceCulture);
            }
        }
        
        public static string StrOemSecurityCodeSmall {
            get {
                return ResourceManager.GetString("StrOemSecurityCodeSmall", resourceCulture);
            }
        }
        
        public static string StrOK {
            get {
                return ResourceManager.GetString("StrOK", resourceCulture);
            }
        }
        
        public static string StrOnlySetStatusFlagsAreDisplayed {
            get {
                return ResourceManager.GetString("StrOnlySetStatusFlagsAreDisplayed", resourceCulture);
            }
        }
        
        public static string StrOnlyTheFirst_0_CharactersWillBeUsed {
            get {
                return ResourceManager.GetString("StrOnlyTheFirst_0_CharactersWillBeUsed", resourceCulture);
            }
        }
        
        public static string StrOpen {
            get {
                return ResourceManager.GetString("StrOpen", resourceCulture);
            }
        }
        
        public static string StrOpenAndSyncronize {
            get {
                return ResourceManager.GetString("StrOpenAndSyncronize", resourceCulture);
            }
        }
        
        public static string StrOpenAnExistingProjectAndSynchronize {
            get {
                return ResourceManager.GetString("StrOpenAnExistingProjectAndSynchronize", resourceCulture);
            }
        }
        
        public static string StrOpenAsNewController {
            get {
                return ResourceManager.GetString("StrOpenAsNewController", resourceCulture);
            }
        }
        
        public static string StrOpenFolderToViewReportFiles {
            get {
                return ResourceManager.GetString("StrOpenFolderToViewReportFiles", resourceCulture);
            }
        }
        
        public static string StrOpeningDriveControlToolWindow {
            get {
                return ResourceManager.GetString("StrOpeningDriveControlToolWindow", resourceCulture);
            }
        }
        
        public static string StrOpenWindow {
            get {
                return ResourceManager.GetString("StrOpenWindow", resourceCulture);
            }
        }
        
        public static string StrOperatingMode {
            get {
                return ResourceManager.GetString("StrOperatingMode", resourceCulture);
            }
        }
        
        public static string StrOperationCancelled {
            get {
                return ResourceManager.GetString("StrOperationCancelled", resourceCulture);
            }
        }
        
        public static string StrOperationFailed {
            get {
                return ResourceManager.GetString("StrOperationFailed", resourceCulture);
            }
        }
        
        public static string StrOperationMode {
            get {
                return ResourceManager.GetString("StrOperationMode", resourceCulture);
            }
        }
        
        public static string StrOriginalSourceCode {
            get {
                return ResourceManager.GetString("StrOriginalSourceCode", resourceCulture);
            }
        }
        
        public static string StrOut {
            get {
                return ResourceManager.GetString("StrOut", resourceCulture);
            }
        }
        
        public static string StrOver_write {
            get {
                return ResourceManager.GetString("StrOver_write", resourceCulture);
            }
        }
        
        public static string StrOverwiteProjectFolderDetails {
            get {
                return ResourceManager.GetString("StrOverwiteProjectFolderDetails", resourceCulture);
            }
        }
        
        public static string StrOverwrite {
            get {
                return ResourceManager.GetString("StrOverwrite", resourceCulture);
            }
        }
        
        public static string StrOverwriteTheCurrentProjectOnTheControllerRecommended {
            get {
                return ResourceManager.GetString("StrOverwriteTheCurrentProjectOnTheControllerRecommended", resourceCulture);
            }
        }
        
        public static string StrPageSetupFailed {
            get {
                return ResourceManager.GetString("StrPageSetupFailed", resourceCulture);
            }
        }
        
        public static string StrParameter {
            get {
                return ResourceManager.GetString("StrParameter", resourceCulture);
            }
        }
        
        public static string StrParameterBlockOfType_0_NotSupportedInLegacyMode {
            get {
                return ResourceManager.GetString("StrParameterBlockOfType_0_NotSupportedInLegacyMode", resourceCulture);
            }
        }
        
        public static string StrParameterEditingIsNotEnabled {
            get {
                return ResourceManager.GetString("StrParameterEditingIsNotEnabled", resourceCulture);
            }
        }
        
        public static string StrParameters {
            get {
                return ResourceManager.GetString("StrParameters", resourceCulture);
            }
        }
        
        public static string StrParameterValuesAreNotProvidedByController___ {
            get {
                return ResourceManager.GetString("StrParameterValuesAreNotProvidedByController___", resourceCulture);
            }
        }
        
        public static string StrParity {
            get {
                return ResourceManager.GetString("StrParity", resourceCulture);
            }
        }
        
        public static string StrParityBits {
            get {
                return ResourceManager.GetString("StrParityBits", resourceCulture);
            }
        }
        
        public static string StrPartOfTheProgramCodeWillBeReplaced {
            get {
                return ResourceManager.GetString("StrPartOfTheProgramCodeWillBeReplaced", resourceCulture);
            }
        }
        
        public static string StrPassword {
            get {
                return ResourceManager.GetString("StrPassword", resourceCulture);
            }
        }
        
        public static string StrPasswordDescription {
            get {
                return ResourceManager.GetString("StrPasswordDescription", resourceCulture);
            }
        }
        
        public static string StrPasswordLengthNote {
            get {
                return ResourceManager.GetString("StrPasswordLengthNote", resourceCulture);
            }
        }
        
        public static string StrPasswordsMismatch {
            get {
                return ResourceManager.GetString("StrPasswordsMismatch", resourceCulture);
            }
        }
        
        public static string StrPasswordTooShort {
            get {
                return ResourceManager.GetString("StrPasswordTooShort", resourceCulture);
            }
        }
        
        public static string StrPasswordValidation {
            get {
                return ResourceManager.GetString("StrPasswordValidation", resourceCulture);
            }
        }
        
        public static string StrPasteDescriptions {
            get {
                return ResourceManager.GetString("StrPasteDescriptions", resourceCulture);
            }
        }
        
        public static string StrPasteFromClipboard {
            get {
                return ResourceManager.GetString("StrPasteFromClipboard", resourceCulture);
            }
        }
        
        public static string StrPath_ {
            get {
                return ResourceManager.GetString("StrPath_", resourceCulture);
            }
        }
        
        public static string StrPathNotSelected {
            get {
                return ResourceManager.GetString("StrPathNotSelected", resourceCulture);
            }
        }
        
        public static string StrPathToImage {
            get {
                return ResourceManager.GetString("StrPathToImage", resourceCulture);
            }
        }
        
        public static string StrPaused {
            get {
                return ResourceManager.GetString("StrPaused", resourceCulture);
            }
        }
        
        public static string StrPCI {
            get {
                return ResourceManager.GetString("StrPCI", resourceCulture);
            }
        }
        
        public static string StrPid {
            get {
                return ResourceManager.GetString("StrPid", resourceCulture);
            }
        }
        
        public static string StrPlease {
            get {
                return ResourceManager.GetString("StrPlease", resourceCulture);
            }
        }
        
        public static string StrPleaseChooseDirectoryRecoverActionForTheController {
            get {
                return ResourceManager.GetString("StrPleaseChooseDirectoryRecoverActionForTheController", resourceCulture);
            }
        }
        
        public static string StrPleaseChooseResetDesktopSettingsOption {
            get {
                return ResourceManager.GetString("StrPleaseChooseResetDesktopSettingsOption", resourceCulture);
            }
        }
        
        public static string StrPleaseChooseWhatTheConnectionShouldBe {
            get {
                return ResourceManager.GetString("StrPleaseChooseWhatTheConnectionShouldBe", resourceCulture);
            }
        }
        
        public static string StrPleaseChooseWhatTheNextStepShouldBe {
            get {
                return ResourceManager.GetString("StrPleaseChooseWhatTheNextStepShouldBe", resourceCulture);
            }
        }
        
        public static string StrPleaseEnterControllerKey {
            get {
                return ResourceManager.GetString("StrPleaseEnterControllerKey", resourceCulture);
            }
        }
        
        public static string StrPleaseEnterOEMKey {
            get {
                return ResourceManager.GetString("StrPleaseEnterOEMKey", resourceCulture);
            }
        }
        
        public static string StrPleaseEnterUserKey {
            get {
                return ResourceManager.GetString("StrPleaseEnterUserKey", resourceCulture);
            }
        }
        
        public static string StrPleaseOpenThe_0_ProgramInTheEditorAndEditItAfterConfirmingThisStep {
            get {
                return ResourceManager.GetString("StrPleaseOpenThe_0_ProgramInTheEditorAndEditItAfterConfirmingThisStep", resourceCulture);
            }
        }
        
        public static string StrPleaseResolveNameClashFor0 {
            get {
                return ResourceManager.GetString("StrPleaseResolveNameClashFor0", resourceCulture);
            }
        }
        
        public static string StrPleaseSeeTheSearchResultsWindow {
            get {
                return ResourceManager.GetString("StrPleaseSeeTheSearchResultsWindow", resourceCulture);
            }
        }
        
        public static string StrPleaseSelectAnInterface {
            get {
                return ResourceManager.GetString("StrPleaseSelectAnInterface", resourceCulture);
            }
        }
        
        public static string StrPleaseSelectDifferentFolderForSavingTheProjectInNewFormat {
            get {
                return ResourceManager.GetString("StrPleaseSelectDifferentFolderForSavingTheProjectInNewFormat", resourceCulture);
            }
        }
        
        public static string StrPleaseSelectFromAvailableImages {
            get {
                return ResourceManager.GetString("StrPleaseSelectFromAvailableImages", resourceCulture);
            }
        }
        
        public static string StrPleaseSelectHowToEncryptProject {
            get {
                return ResourceManager.GetString("StrPleaseSelectHowToEncryptProject", resourceCulture);
            }
        }
        
        public static string StrPleaseSelectProjectEncryptorTask {
            get {
                return ResourceManager.GetString("StrPleaseSelectProjectEncryptorTask", resourceCulture);
            }
        }
        
        public static string StrPleaseSpecifyHowTheProjectKeyHasBeenGenerated {
            get {
                return ResourceManager.GetString("StrPleaseSpecifyHowTheProjectKeyHasBeenGenerated", resourceCulture);
            }
        }
        
        public static string StrPlugIn {
            get {
                return ResourceManager.GetString("StrPlugIn", resourceCulture);
            }
        }
        
        public static string StrPlugIns_ {
            get {
                return ResourceManager.GetString("StrPlugIns_", resourceCulture);
            }
        }
        
        public static string StrPosition {
            get {
                return ResourceManager.GetString("StrPosition", resourceCulture);
            }
        }
        
        public static string StrPotentialIPChange {
            get {
                return ResourceManager.GetString("StrPotentialIPChange", resourceCulture);
            }
        }
        
        public static string StrPotentialProblemWithProgramImportX {
            get {
                return ResourceManager.GetString("StrPotentialProblemWithProgramImportX", resourceCulture);
            }
        }
        
        public static string StrPowerCycleAndPressReconnect {
            get {
                return ResourceManager.GetString("StrPowerCycleAndPressReconnect", resourceCulture);
            }
        }
        
        public static string StrPressFinishToCompleteSequence {
            get {
                return ResourceManager.GetString("StrPressFinishToCompleteSequence", resourceCulture);
            }
        }
        
        public static string StrPressOKToApplyChanges___ {
            get {
                return ResourceManager.GetString("StrPressOKToApplyChanges___", resourceCulture);
            }
        }
        
        public static string StrPressOKToModifySTARTUPProgram___ {
            get {
                return ResourceManager.GetString("StrPressOKToModifySTARTUPProgram___", resourceCulture);
            }
        }
        
        public static string StrPressUnlockToUnlockController {
            get {
                return ResourceManager.GetString("StrPressUnlockToUnlockController", resourceCulture);
            }
        }
        
        public static string StrPreview {
            get {
                return ResourceManager.GetString("StrPreview", resourceCulture);
            }
        }
        
        public static string StrPrintFailed {
            get {
                return ResourceManager.GetString("StrPrintFailed", resourceCulture);
            }
        }
        
        public static string StrPrintInColour {
            get {
                return ResourceManager.GetString("StrPrintInColour", resourceCulture);
            }
        }
        
        public static string StrPrinting {
            get {
                return ResourceManager.GetString("StrPrinting", resourceCulture);
            }
        }
        
        public static string StrPrintPreviewFailed {
            get {
                return ResourceManager.GetString("StrPrintPreviewFailed", resourceCulture);
            }
        }
        
        public static string StrPRMBLKHandlerNotInitialized {
            get {
                return ResourceManager.GetString("StrPRMBLKHandlerNotInitialized", resourceCulture);
            }
        }
        
        public static string StrProc {
            get {
                return ResourceManager.GetString("StrProc", resourceCulture);
            }
        }
        
        public static string StrProcess {
            get {
                return ResourceManager.GetString("StrProcess", resourceCulture);
            }
        }
        
        public static string StrProcessNumberAlreadyInUse {
            get {
                return ResourceManager.GetString("StrProcessNumberAlreadyInUse", resourceCulture);
            }
        }
        
        public static string StrProcessTermination {
            get {
                return ResourceManager.GetString("StrProcessTermination", resourceCulture);
            }
        }
        
        public static string StrProcessViewer_ {
            get {
                return ResourceManager.GetString("StrProcessViewer_", resourceCulture);
            }
        }
        
        public static string StrProductCode {
            get {
                return ResourceManager.GetString("StrProductCode", resourceCulture);
            }
        }
        
        public static string StrProductNumber {
            get {
                return ResourceManager.GetString("StrProductNumber", resourceCulture);
            }
        }
        
        public static string StrProgram {
            get {
                return ResourceManager.GetString("StrProgram", resourceCulture);
            }
        }
        
        public static string StrProgram0AlreadyExists {
            get {
                return ResourceManager.GetString("StrProgram0AlreadyExists", resourceCulture);
            }
        }
        
        public static string StrProgram0IsRunningAskStopExecution {
            get {
                return ResourceManager.GetString("StrProgram0IsRunningAskStopExecution", resourceCulture);
            }
        }
        
        public static string StrProgramAlreadyAttachedCannotChangeIt {
            get {
                return ResourceManager.GetString("StrProgramAlreadyAttachedCannotChangeIt", resourceCulture);
            }
        }
        
        public static string StrProgramCompareMergeTool {
            get {
                return ResourceManager.GetString("StrProgramCompareMergeTool", resourceCulture);
            }
        }
        
        public static string StrProgramFPGASuccessfull {
            get {
                return ResourceManager.GetString("StrProgramFPGASuccessfull", resourceCulture);
            }
        }
        
        public static string StrProgramFromTheProject {
            get {
                return ResourceManager.GetString("StrProgramFromTheProject", resourceCulture);
            }
        }
        
        public static string StrProgrammingInProgress {
            get {
                return ResourceManager.GetString("StrProgrammingInProgress", resourceCulture);
            }
        }
        
        public static string StrProgramOnTheController {
            get {
                return ResourceManager.GetString("StrProgramOnTheController", resourceCulture);
            }
        }
        
        public static string StrPrograms {
            get {
                return ResourceManager.GetString("StrPrograms", resourceCulture);
            }
        }
        
        public static string StrProgramsDeleteWarning {
            get {
                return ResourceManager.GetString("StrProgramsDeleteWarning", resourceCulture);
            }
        }
        
        public static string StrProgramsInProjectDoNotMatchThoseOnController {
            get {
                return ResourceManager.GetString("StrProgramsInProjectDoNotMatchThoseOnController", resourceCulture);
            }
        }
        
        public static string StrProgramsOfEncryptionGroupX {
            get {
                return ResourceManager.GetString("StrProgramsOfEncryptionGroupX", resourceCulture);
            }
        }
        
        public static string StrProgramsOnTheControllerWillBeLost {
            get {
                return ResourceManager.GetString("StrProgramsOnTheControllerWillBeLost", resourceCulture);
            }
        }
        
        public static string StrProgramXHasNoMeaning {
            get {
                return ResourceManager.GetString("StrProgramXHasNoMeaning", resourceCulture);
            }
        }
        
        public static string StrProgramXIsOfUnknownType {
            get {
                return ResourceManager.GetString("StrProgramXIsOfUnknownType", resourceCulture);
            }
        }
        
        public static string StrProject_ {
            get {
                return ResourceManager.GetString("StrProject_", resourceCulture);
            }
        }
        
        public static string StrProjectCannotBeLoaded {
            get {
                return ResourceManager.GetString("StrProjectCannotBeLoaded", resourceCulture);
            }
        }
        
        public static string StrProjectCanNotBeOpenForSynchronizationWithController {
            get {
                return ResourceManager.GetString("StrProjectCanNotBeOpenForSynchronizationWithController", resourceCulture);
            }
        }
        
        public static string StrProjectContainsItemsWithStorageOnSDCard {
            get {
                return ResourceManager.GetString("StrProjectContainsItemsWithStorageOnSDCard", resourceCulture);
            }
        }
        
        public static string StrProjectContents_ {
            get {
                return ResourceManager.GetString("StrProjectContents_", resourceCulture);
            }
        }
        
        public static string StrProjectCRCCalculationFailed {
            get {
                return ResourceManager.GetString("StrProjectCRCCalculationFailed", resourceCulture);
            }
        }
        
        public static string StrProjectEncryptedSuccessfully {
            get {
                return ResourceManager.GetString("StrProjectEncryptedSuccessfully", resourceCulture);
            }
        }
    }
}
