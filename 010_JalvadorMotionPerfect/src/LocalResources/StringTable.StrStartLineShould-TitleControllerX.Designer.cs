#pragma warning disable 1591

namespace Jalvador.MotionPerfect.LocalResources {
    public partial class StringTable {

        public static string StrStartLineShouldBeBetween0And_0_ {
            get {
                return ResourceManager.GetString("StrStartLineShouldBeBetween0And_0_", resourceCulture);
            }
        }
        
        public static string StrStartPosIsOutsideTheBoundsOfSearchedString {
            get {
                return ResourceManager.GetString("StrStartPosIsOutsideTheBoundsOfSearchedString", resourceCulture);
            }
        }
        
        public static string StrStartStop {
            get {
                return ResourceManager.GetString("StrStartStop", resourceCulture);
            }
        }

        public static string StrSTARTUPProgramGenerationToolFailed_0_ {
            get {
                return ResourceManager.GetString("StrSTARTUPProgramGenerationToolFailed_0_", resourceCulture);
            }
        }
        
        public static string StrSTARTUPProgramIsAlreadyBeingModified {
            get {
                return ResourceManager.GetString("StrSTARTUPProgramIsAlreadyBeingModified", resourceCulture);
            }
        }

        public static string StrStatus {
            get {
                return ResourceManager.GetString("StrStatus", resourceCulture);
            }
        }
        
        public static string StrStatusFlagsMixedMode {
            get {
                return ResourceManager.GetString("StrStatusFlagsMixedMode", resourceCulture);
            }
        }
        
        public static string StrStayDisconnected {
            get {
                return ResourceManager.GetString("StrStayDisconnected", resourceCulture);
            }
        }
        
        public static string StrStepping___ {
            get {
                return ResourceManager.GetString("StrStepping___", resourceCulture);
            }
        }
        
        public static string StrStopBits {
            get {
                return ResourceManager.GetString("StrStopBits", resourceCulture);
            }
        }
        
        public static string StrStopping___ {
            get {
                return ResourceManager.GetString("StrStopping___", resourceCulture);
            }
        }

        public static string StrStoppingPrograms {
            get {
                return ResourceManager.GetString("StrStoppingPrograms", resourceCulture);
            }
        }

        public static string StrStoppingProgramsAndMotion {
            get {
                return ResourceManager.GetString("StrStoppingProgramsAndMotion", resourceCulture);
            }
        }

        public static string StrStopProgramsFailedWith {
            get {
                return ResourceManager.GetString("StrStopProgramsFailedWith", resourceCulture);
            }
        }

        public static string StrStorage {
            get {
                return ResourceManager.GetString("StrStorage", resourceCulture);
            }
        }
        
        public static string StrStorage_ {
            get {
                return ResourceManager.GetString("StrStorage_", resourceCulture);
            }
        }

        public static string StrStore {
            get {
                return ResourceManager.GetString("StrStore", resourceCulture);
            }
        }

        public static string StrStoreProjectTo {
            get {
                return ResourceManager.GetString("StrStoreProjectTo", resourceCulture);
            }
        }
        
        public static string StrStoreSecurityCode {
            get {
                return ResourceManager.GetString("StrStoreSecurityCode", resourceCulture);
            }
        }
        
        public static string StrStoreToController {
            get {
                return ResourceManager.GetString("StrStoreToController", resourceCulture);
            }
        }

        public static string StrStyle {
            get {
                return ResourceManager.GetString("StrStyle", resourceCulture);
            }
        }

        public static string StrSubnetMask {
            get {
                return ResourceManager.GetString("StrSubnetMask", resourceCulture);
            }
        }
        
        public static string StrSuchConnectionAlreadyExistsInTheSolution {
            get {
                return ResourceManager.GetString("StrSuchConnectionAlreadyExistsInTheSolution", resourceCulture);
            }
        }

        public static string StrSwitchTo_0_ {
            get {
                return ResourceManager.GetString("StrSwitchTo_0_", resourceCulture);
            }
        }
        
        public static string StrSwitchToTextMode {
            get {
                return ResourceManager.GetString("StrSwitchToTextMode", resourceCulture);
            }
        }
        
        public static string StrSwitchToToolMode {
            get {
                return ResourceManager.GetString("StrSwitchToToolMode", resourceCulture);
            }
        }
        
        public static string StrSwitchToToolModeAndSynchronizeLater {
            get {
                return ResourceManager.GetString("StrSwitchToToolModeAndSynchronizeLater", resourceCulture);
            }
        }
        
        public static string StrSynchronization {
            get {
                return ResourceManager.GetString("StrSynchronization", resourceCulture);
            }
        }

        public static string StrSynchronizationError {
            get {
                return ResourceManager.GetString("StrSynchronizationError", resourceCulture);
            }
        }

        public static string StrSynchronizationErrorMessageX {
            get {
                return ResourceManager.GetString("StrSynchronizationErrorMessageX", resourceCulture);
            }
        }
        
        public static string StrSynchronize {
            get {
                return ResourceManager.GetString("StrSynchronize", resourceCulture);
            }
        }
        
        public static string StrSynchronizeTheContent {
            get {
                return ResourceManager.GetString("StrSynchronizeTheContent", resourceCulture);
            }
        }
        
        public static string StrSynchronizeWithPCClock {
            get {
                return ResourceManager.GetString("StrSynchronizeWithPCClock", resourceCulture);
            }
        }

        public static string StrSystem {
            get {
                return ResourceManager.GetString("StrSystem", resourceCulture);
            }
        }

        public static string StrSystemInformation {
            get {
                return ResourceManager.GetString("StrSystemInformation", resourceCulture);
            }
        }

        public static string StrSystemSoftware_0_NotCompatible {
            get {
                return ResourceManager.GetString("StrSystemSoftware_0_NotCompatible", resourceCulture);
            }
        }
        
        public static string StrTABLE {
            get {
                return ResourceManager.GetString("StrTABLE", resourceCulture);
            }
        }
        
        public static string StrTABLE_0_ {
            get {
                return ResourceManager.GetString("StrTABLE_0_", resourceCulture);
            }
        }
        
        public static string StrTableAndVRsViewer {
            get {
                return ResourceManager.GetString("StrTableAndVRsViewer", resourceCulture);
            }
        }
        
        public static string StrTableData {
            get {
                return ResourceManager.GetString("StrTableData", resourceCulture);
            }
        }

        public static string StrTableRangeAndCount {
            get {
                return ResourceManager.GetString("StrTableRangeAndCount", resourceCulture);
            }
        }

        public static string StrTabWidthIndent1To8 {
            get {
                return ResourceManager.GetString("StrTabWidthIndent1To8", resourceCulture);
            }
        }

        public static string StrTarget {
            get {
                return ResourceManager.GetString("StrTarget", resourceCulture);
            }
        }

        public static string StrTargetDirectoryNotEmpty {
            get {
                return ResourceManager.GetString("StrTargetDirectoryNotEmpty", resourceCulture);
            }
        }
        
        public static string StrTerminalFont {
            get {
                return ResourceManager.GetString("StrTerminalFont", resourceCulture);
            }
        }

        public static string StrTerminateMergeProcess {
            get {
                return ResourceManager.GetString("StrTerminateMergeProcess", resourceCulture);
            }
        }
        
        public static string StrText {
            get {
                return ResourceManager.GetString("StrText", resourceCulture);
            }
        }
        
        public static string StrTextEditor {
            get {
                return ResourceManager.GetString("StrTextEditor", resourceCulture);
            }
        }

        public static string StrThe_0_ProgramWillBeOverwritten {
            get {
                return ResourceManager.GetString("StrThe_0_ProgramWillBeOverwritten", resourceCulture);
            }
        }

        public static string StrTheCodeShouldBeADecimalNumberOfMaximum7Digits {
            get {
                return ResourceManager.GetString("StrTheCodeShouldBeADecimalNumberOfMaximum7Digits", resourceCulture);
            }
        }

        public static string StrTheCodeWasRejectedByController {
            get {
                return ResourceManager.GetString("StrTheCodeWasRejectedByController", resourceCulture);
            }
        }

        public static string StrTheControllerAlreadyHasAProject {
            get {
                return ResourceManager.GetString("StrTheControllerAlreadyHasAProject", resourceCulture);
            }
        }

        public static string StrTheControllerKeyHasBeenGenerated {
            get {
                return ResourceManager.GetString("StrTheControllerKeyHasBeenGenerated", resourceCulture);
            }
        }
        
        public static string StrTheDirectory_0_IsNotEmptyAllOfItsContentWillBeLost {
            get {
                return ResourceManager.GetString("StrTheDirectory_0_IsNotEmptyAllOfItsContentWillBeLost", resourceCulture);
            }
        }

        public static string StrTheExistingProgramWillBeOverwritten {
            get {
                return ResourceManager.GetString("StrTheExistingProgramWillBeOverwritten", resourceCulture);
            }
        }

        public static string StrTheFeatureCodeFileCannotBeCreated {
            get {
                return ResourceManager.GetString("StrTheFeatureCodeFileCannotBeCreated", resourceCulture);
            }
        }

        public static string StrTheFeatureCodeFileCannotBeOverwritten {
            get {
                return ResourceManager.GetString("StrTheFeatureCodeFileCannotBeOverwritten", resourceCulture);
            }
        }

        public static string StrTheFeatureCodeFileCannotBeRead {
            get {
                return ResourceManager.GetString("StrTheFeatureCodeFileCannotBeRead", resourceCulture);
            }
        }

        public static string StrTheFollowingFilesAlreadyExistOnTheController {
            get {
                return ResourceManager.GetString("StrTheFollowingFilesAlreadyExistOnTheController", resourceCulture);
            }
        }

        public static string StrTheFollowingFilesAreNotSupportedByTheProject {
            get {
                return ResourceManager.GetString("StrTheFollowingFilesAreNotSupportedByTheProject", resourceCulture);
            }
        }

        public static string StrTheModificationsCannotBeUndone {
            get {
                return ResourceManager.GetString("StrTheModificationsCannotBeUndone", resourceCulture);
            }
        }
        
        public static string StrTheNextOperationWillWriteTheSelectedParameter___ {
            get {
                return ResourceManager.GetString("StrTheNextOperationWillWriteTheSelectedParameter___", resourceCulture);
            }
        }
        
        public static string StrTheOEMKeyHasBeenGenerated {
            get {
                return ResourceManager.GetString("StrTheOEMKeyHasBeenGenerated", resourceCulture);
            }
        }
        
        public static string StrTheProjectKeyIsUsedForProjects {
            get {
                return ResourceManager.GetString("StrTheProjectKeyIsUsedForProjects", resourceCulture);
            }
        }

        public static string StrThereAreEncryptedProgramsOnTheController {
            get {
                return ResourceManager.GetString("StrThereAreEncryptedProgramsOnTheController", resourceCulture);
            }
        }
        
        public static string StrThereAreNoUsableComponentsForThisItem {
            get {
                return ResourceManager.GetString("StrThereAreNoUsableComponentsForThisItem", resourceCulture);
            }
        }
        
        public static string StrTheStringDoesNotRepresentAValidDataPleaseCheckTheFormat {
            get {
                return ResourceManager.GetString("StrTheStringDoesNotRepresentAValidDataPleaseCheckTheFormat", resourceCulture);
            }
        }
        
        public static string StrTheSystemWasUnableToInitializeAllIntelligentDrives___ {
            get {
                return ResourceManager.GetString("StrTheSystemWasUnableToInitializeAllIntelligentDrives___", resourceCulture);
            }
        }
        
        public static string StrTheUserKeyHasBeenGenerated {
            get {
                return ResourceManager.GetString("StrTheUserKeyHasBeenGenerated", resourceCulture);
            }
        }

        public static string StrThisIsATextMessage {
            get {
                return ResourceManager.GetString("StrThisIsATextMessage", resourceCulture);
            }
        }
        
        public static string StrThisMayCauseTheControllerToHangUpOrCrash {
            get {
                return ResourceManager.GetString("StrThisMayCauseTheControllerToHangUpOrCrash", resourceCulture);
            }
        }
        
        public static string StrThisOptionWillImpactSpeed {
            get {
                return ResourceManager.GetString("StrThisOptionWillImpactSpeed", resourceCulture);
            }
        }
        
        public static string StrThisWillRunSystem___ {
            get {
                return ResourceManager.GetString("StrThisWillRunSystem___", resourceCulture);
            }
        }
        
        public static string StrThisWillTerminateCommunications___ {
            get {
                return ResourceManager.GetString("StrThisWillTerminateCommunications___", resourceCulture);
            }
        }

        public static string StrTime {
            get {
                return ResourceManager.GetString("StrTime", resourceCulture);
            }
        }
        
        public static string StrTimedOut {
            get {
                return ResourceManager.GetString("StrTimedOut", resourceCulture);
            }
        }
        
        public static string StrTimeFormatHMS {
            get {
                return ResourceManager.GetString("StrTimeFormatHMS", resourceCulture);
            }
        }
        
        public static string StrTimeout {
            get {
                return ResourceManager.GetString("StrTimeout", resourceCulture);
            }
        }
        
        public static string StrTipDoubleClickToGoToTheLocation {
            get {
                return ResourceManager.GetString("StrTipDoubleClickToGoToTheLocation", resourceCulture);
            }
        }

        public static string StrTipDoubleClickToLoadTheItem {
            get {
                return ResourceManager.GetString("StrTipDoubleClickToLoadTheItem", resourceCulture);
            }
        }

        public static string StrTipDoubleClickToNextOccurrence {
            get {
                return ResourceManager.GetString("StrTipDoubleClickToNextOccurrence", resourceCulture);
            }
        }
        
        public static string StrTipHoldCtrlOrShiftForMultipleSelection {
            get {
                return ResourceManager.GetString("StrTipHoldCtrlOrShiftForMultipleSelection", resourceCulture);
            }
        }
        
        public static string StrTitle {
            get {
                return ResourceManager.GetString("StrTitle", resourceCulture);
            }
        }

        public static string StrTo_ {
            get {
                return ResourceManager.GetString("StrTo_", resourceCulture);
            }
        }

        public static string StrToBeDisplayed {
            get {
                return ResourceManager.GetString("StrToBeDisplayed", resourceCulture);
            }
        }
        
        public static string StrTokenCommPortNumber {
            get {
                return ResourceManager.GetString("StrTokenCommPortNumber", resourceCulture);
            }
        }

        public static string StrTokenCommunicationsPortNumber {
            get {
                return ResourceManager.GetString("StrTokenCommunicationsPortNumber", resourceCulture);
            }
        }
        
        public static string StrTokenTypeOfUnknownValue_0_ {
            get {
                return ResourceManager.GetString("StrTokenTypeOfUnknownValue_0_", resourceCulture);
            }
        }
        
        public static string StrToolbarPreview {
            get {
                return ResourceManager.GetString("StrToolbarPreview", resourceCulture);
            }
        }
        
        public static string StrToolConfiguration {
            get {
                return ResourceManager.GetString("StrToolConfiguration", resourceCulture);
            }
        }
        
        public static string StrTooManyEntriesXTotalYPerformanceWarning {
            get {
                return ResourceManager.GetString("StrTooManyEntriesXTotalYPerformanceWarning", resourceCulture);
            }
        }

        public static string StrMinoLin {
            get {
                return ResourceManager.GetString("StrMinoLin", resourceCulture);
            }
        }
        
        public static string StrTryToRecover {
            get {
                return ResourceManager.GetString("StrTryToRecover", resourceCulture);
            }
        }
        
        public static string StrType {
            get {
                return ResourceManager.GetString("StrType", resourceCulture);
            }
        }

        public static string StrType_ {
            get {
                return ResourceManager.GetString("StrType_", resourceCulture);
            }
        }

        public static string StrTypeDoesNotSupportExpectedFunctionalityConstructor {
            get {
                return ResourceManager.GetString("StrTypeDoesNotSupportExpectedFunctionalityConstructor", resourceCulture);
            }
        }
        
        public static string StrTypeInfo {
            get {
                return ResourceManager.GetString("StrTypeInfo", resourceCulture);
            }
        }

        public static string StrTypesCircularDependency {
            get {
                return ResourceManager.GetString("StrTypesCircularDependency", resourceCulture);
            }
        }
        
        public static string StrUnableToGetNumberOfRealIOLines {
            get {
                return ResourceManager.GetString("StrUnableToGetNumberOfRealIOLines", resourceCulture);
            }
        }
        
        public static string StrUndo {
            get {
                return ResourceManager.GetString("StrUndo", resourceCulture);
            }
        }
        
        public static string StrUndoChanges {
            get {
                return ResourceManager.GetString("StrUndoChanges", resourceCulture);
            }
        }

        public static string StrUnexpectedCOMPILEMessageFormat {
            get {
                return ResourceManager.GetString("StrUnexpectedCOMPILEMessageFormat", resourceCulture);
            }
        }
        
        public static string StrUnknownTarget {
            get {
                return ResourceManager.GetString("StrUnknownTarget", resourceCulture);
            }
        }
        
        public static string StrUnlock {
            get {
                return ResourceManager.GetString("StrUnlock", resourceCulture);
            }
        }
        
        public static string StrUnlockController {
            get {
                return ResourceManager.GetString("StrUnlockController", resourceCulture);
            }
        }
        
        public static string StrUnlockingController {
            get {
                return ResourceManager.GetString("StrUnlockingController", resourceCulture);
            }
        }
        
        public static string StrUnlockTheController {
            get {
                return ResourceManager.GetString("StrUnlockTheController", resourceCulture);
            }
        }

        public static string StrUnsynchronizedProject0 {
            get {
                return ResourceManager.GetString("StrUnsynchronizedProject0", resourceCulture);
            }
        }
        
        public static string StrUntitled {
            get {
                return ResourceManager.GetString("StrUntitled", resourceCulture);
            }
        }

        public static string StrUpdateIsAvailable {
            get {
                return ResourceManager.GetString("StrUpdateIsAvailable", resourceCulture);
            }
        }

        public static string StrUpdateOfControllersDateAndTimeTookTooLongAndWasCancelled {
            get {
                return ResourceManager.GetString("StrUpdateOfControllersDateAndTimeTookTooLongAndWasCancelled", resourceCulture);
            }
        }

        public static string StrUpdateRate {
            get {
                return ResourceManager.GetString("StrUpdateRate", resourceCulture);
            }
        }

        public static string StrUpdatesFound {
            get {
                return ResourceManager.GetString("StrUpdatesFound", resourceCulture);
            }
        }

        public static string StrUpdateX {
            get {
                return ResourceManager.GetString("StrUpdateX", resourceCulture);
            }
        }
        
        public static string StrUpdateXFromController {
            get {
                return ResourceManager.GetString("StrUpdateXFromController", resourceCulture);
            }
        }
        
        public static string StrUpdatingSimulatorInfo {
            get {
                return ResourceManager.GetString("StrUpdatingSimulatorInfo", resourceCulture);
            }
        }
        
        public static string StrUploadEncryptedProjectToController {
            get {
                return ResourceManager.GetString("StrUploadEncryptedProjectToController", resourceCulture);
            }
        }
        
        public static string StrUSB {
            get {
                return ResourceManager.GetString("StrUSB", resourceCulture);
            }
        }

        public static string StrUse {
            get {
                return ResourceManager.GetString("StrUse", resourceCulture);
            }
        }

        public static string StrUseAnExistingProjectKey {
            get {
                return ResourceManager.GetString("StrUseAnExistingProjectKey", resourceCulture);
            }
        }

        public static string StrUseControllerVersion {
            get {
                return ResourceManager.GetString("StrUseControllerVersion", resourceCulture);
            }
        }

        public static string StrUseDevelopmentVersionChecking {
            get {
                return ResourceManager.GetString("StrUseDevelopmentVersionChecking", resourceCulture);
            }
        }
        
        public static string StrUserBackup {
            get {
                return ResourceManager.GetString("StrUserBackup", resourceCulture);
            }
        }
        
        public static string StrUserBackups {
            get {
                return ResourceManager.GetString("StrUserBackups", resourceCulture);
            }
        }

        public static string StrUseRegularExpressions {
            get {
                return ResourceManager.GetString("StrUseRegularExpressions", resourceCulture);
            }
        }

        public static string StrUserKey {
            get {
                return ResourceManager.GetString("StrUserKey", resourceCulture);
            }
        }

        public static string StrUserSecurityCode {
            get {
                return ResourceManager.GetString("StrUserSecurityCode", resourceCulture);
            }
        }
        
        public static string StrUserSecurityCodeSmall {
            get {
                return ResourceManager.GetString("StrUserSecurityCodeSmall", resourceCulture);
            }
        }
        
        public static string StrUsingControllerSecurityCode {
            get {
                return ResourceManager.GetString("StrUsingControllerSecurityCode", resourceCulture);
            }
        }
        
        public static string StrUsingOEMSecurityCode {
            get {
                return ResourceManager.GetString("StrUsingOEMSecurityCode", resourceCulture);
            }
        }
        
        public static string StrUsingUserSecurityCode {
            get {
                return ResourceManager.GetString("StrUsingUserSecurityCode", resourceCulture);
            }
        }
        
        public static string StrValidationKeys {
            get {
                return ResourceManager.GetString("StrValidationKeys", resourceCulture);
            }
        }
        
        public static string StrValidationKeys___ {
            get {
                return ResourceManager.GetString("StrValidationKeys___", resourceCulture);
            }
        }

        public static string StrValidationKeysDescriptions {
            get {
                return ResourceManager.GetString("StrValidationKeysDescriptions", resourceCulture);
            }
        }

        public static string StrValidationKeysTypeDescription {
            get {
                return ResourceManager.GetString("StrValidationKeysTypeDescription", resourceCulture);
            }
        }

        public static string StrValueMustBeAtLeast1 {
            get {
                return ResourceManager.GetString("StrValueMustBeAtLeast1", resourceCulture);
            }
        }
        
        public static string StrValueNotSelected {
            get {
                return ResourceManager.GetString("StrValueNotSelected", resourceCulture);
            }
        }
        
        public static string StrValueStored {
            get {
                return ResourceManager.GetString("StrValueStored", resourceCulture);
            }
        }

        public static string StrVariableNameLongerThanTheMaximum___ {
            get {
                return ResourceManager.GetString("StrVariableNameLongerThanTheMaximum___", resourceCulture);
            }
        }

        public static string StrVariableNameTooLong {
            get {
                return ResourceManager.GetString("StrVariableNameTooLong", resourceCulture);
            }
        }

        public static string StrVariables {
            get {
                return ResourceManager.GetString("StrVariables", resourceCulture);
            }
        }
        
        public static string StrVariablesAllLowerCase {
            get {
                return ResourceManager.GetString("StrVariablesAllLowerCase", resourceCulture);
            }
        }
        
        public static string StrVersion_0_ {
            get {
                return ResourceManager.GetString("StrVersion_0_", resourceCulture);
            }
        }

        public static string StrVersionInfo {
            get {
                return ResourceManager.GetString("StrVersionInfo", resourceCulture);
            }
        }

        public static string StrViewLogFiles {
            get {
                return ResourceManager.GetString("StrViewLogFiles", resourceCulture);
            }
        }
        
        public static string StrViewReport {
            get {
                return ResourceManager.GetString("StrViewReport", resourceCulture);
            }
        }
        
        public static string StrVR {
            get {
                return ResourceManager.GetString("StrVR", resourceCulture);
            }
        }
        
        public static string StrVR_0_ {
            get {
                return ResourceManager.GetString("StrVR_0_", resourceCulture);
            }
        }
        
        public static string StrVrRangeAndCount {
            get {
                return ResourceManager.GetString("StrVrRangeAndCount", resourceCulture);
            }
        }

        public static string StrWarning {
            get {
                return ResourceManager.GetString("StrWarning", resourceCulture);
            }
        }

        public static string StrWarning_ {
            get {
                return ResourceManager.GetString("StrWarning_", resourceCulture);
            }
        }

        public static string StrWARNINGAllChangesWillBeDiscarded___ {
            get {
                return ResourceManager.GetString("StrWARNINGAllChangesWillBeDiscarded___", resourceCulture);
            }
        }

        public static string StrWARNINGFlashProgrammingInProgress {
            get {
                return ResourceManager.GetString("StrWARNINGFlashProgrammingInProgress", resourceCulture);
            }
        }
        
        public static string StrWARNINGFPGAProgrammingInProgress {
            get {
                return ResourceManager.GetString("StrWARNINGFPGAProgrammingInProgress", resourceCulture);
            }
        }
        
        public static string StrWarningIntelligentDriveControlToolWindows___ {
            get {
                return ResourceManager.GetString("StrWarningIntelligentDriveControlToolWindows___", resourceCulture);
            }
        }

        public static string StrWARNINGLockingTheController {
            get {
                return ResourceManager.GetString("StrWARNINGLockingTheController", resourceCulture);
            }
        }

        public static string StrWarningNotToPowerOffControllerDuringStoreOperation {
            get {
                return ResourceManager.GetString("StrWarningNotToPowerOffControllerDuringStoreOperation", resourceCulture);
            }
        }
        
        public static string StrWarningProjectWasCreatedWithMoreRecent {
            get {
                return ResourceManager.GetString("StrWarningProjectWasCreatedWithMoreRecent", resourceCulture);
            }
        }

        public static string StrWarnings {
            get {
                return ResourceManager.GetString("StrWarnings", resourceCulture);
            }
        }

        public static string StrWARNINGTheCurrentProjectOnTheControllerWillBeLost {
            get {
                return ResourceManager.GetString("StrWARNINGTheCurrentProjectOnTheControllerWillBeLost", resourceCulture);
            }
        }

        public static string StrWARNINGThisIsNOTAnEmergencyStop {
            get {
                return ResourceManager.GetString("StrWARNINGThisIsNOTAnEmergencyStop", resourceCulture);
            }
        }
        
        public static string StrWatchdog {
            get {
                return ResourceManager.GetString("StrWatchdog", resourceCulture);
            }
        }
        
        public static string StrWeight {
            get {
                return ResourceManager.GetString("StrWeight", resourceCulture);
            }
        }

        public static string StrWhileRestoringAProjectFromBackupAlsoRestore {
            get {
                return ResourceManager.GetString("StrWhileRestoringAProjectFromBackupAlsoRestore", resourceCulture);
            }
        }
        
        public static string StrWillCleanAndRebuildControllerDirectory {
            get {
                return ResourceManager.GetString("StrWillCleanAndRebuildControllerDirectory", resourceCulture);
            }
        }

        public static string StrWouldYouLikeToConnectToEthernetPort {
            get {
                return ResourceManager.GetString("StrWouldYouLikeToConnectToEthernetPort", resourceCulture);
            }
        }
        
        public static string StrWriteTheSelectedParameterValues___ {
            get {
                return ResourceManager.GetString("StrWriteTheSelectedParameterValues___", resourceCulture);
            }
        }
        
        public static string StrWritingValues {
            get {
                return ResourceManager.GetString("StrWritingValues", resourceCulture);
            }
        }

        public static string StrXMatchesFound {
            get {
                return ResourceManager.GetString("StrXMatchesFound", resourceCulture);
            }
        }

        public static string StrXMatchesFoundCanceled {
            get {
                return ResourceManager.GetString("StrXMatchesFoundCanceled", resourceCulture);
            }
        }

        public static string StrXMatchesNotReplaced {
            get {
                return ResourceManager.GetString("StrXMatchesNotReplaced", resourceCulture);
            }
        }

        public static string StrXONXOFFActive {
            get {
                return ResourceManager.GetString("StrXONXOFFActive", resourceCulture);
            }
        }

        public static string StrXONXOFFInactive {
            get {
                return ResourceManager.GetString("StrXONXOFFInactive", resourceCulture);
            }
        }

        public static string StrY {
            get {
                return ResourceManager.GetString("StrY", resourceCulture);
            }
        }

        public static string StrYes {
            get {
                return ResourceManager.GetString("StrYes", resourceCulture);
            }
        }

        public static string StrYesCancelIt {
            get {
                return ResourceManager.GetString("StrYesCancelIt", resourceCulture);
            }
        }
        
        public static string StrYesChangeRefreshRate {
            get {
                return ResourceManager.GetString("StrYesChangeRefreshRate", resourceCulture);
            }
        }

        public static string StXDoesNotExistWillCreate {
            get {
                return ResourceManager.GetString("StXDoesNotExistWillCreate", resourceCulture);
            }
        }

        public static string tbTerminalLogFormat {
            get {
                return ResourceManager.GetString("tbTerminalLogFormat", resourceCulture);
            }
        }

        public static string tbTerminalLogOff {
            get {
                return ResourceManager.GetString("tbTerminalLogOff", resourceCulture);
            }
        }

        public static string TitleAboutMotionPerfectV3 {
            get {
                return ResourceManager.GetString("TitleAboutMotionPerfectV3", resourceCulture);
            }
        }

        public static string TitleAccessDenied {
            get {
                return ResourceManager.GetString("TitleAccessDenied", resourceCulture);
            }
        }

        public static string TitleAddItemsCopy {
            get {
                return ResourceManager.GetString("TitleAddItemsCopy", resourceCulture);
            }
        }

        public static string TitleAddNewItem {
            get {
                return ResourceManager.GetString("TitleAddNewItem", resourceCulture);
            }
        }
        
        public static string TitleAnalogueIOStatus___ {
            get {
                return ResourceManager.GetString("TitleAnalogueIOStatus___", resourceCulture);
            }
        }
        
        public static string TitleAxisParametersTool {
            get {
                return ResourceManager.GetString("TitleAxisParametersTool", resourceCulture);
            }
        }

        public static string TitleAxisParams {
            get {
                return ResourceManager.GetString("TitleAxisParams", resourceCulture);
            }
        }
        
        public static string TitleAXISSTATUSValueVisualisation {
            get {
                return ResourceManager.GetString("TitleAXISSTATUSValueVisualisation", resourceCulture);
            }
        }
        
        public static string TitleBackupManager {
            get {
                return ResourceManager.GetString("TitleBackupManager", resourceCulture);
            }
        }

        public static string TitleChangeFile {
            get {
                return ResourceManager.GetString("TitleChangeFile", resourceCulture);
            }
        }

        public static string TitleChannelSnifferX {
            get {
                return ResourceManager.GetString("TitleChannelSnifferX", resourceCulture);
            }
        }

        public static string TitleChannelX {
            get {
                return ResourceManager.GetString("TitleChannelX", resourceCulture);
            }
        }
        
        public static string TitleChoosePasswordType {
            get {
                return ResourceManager.GetString("TitleChoosePasswordType", resourceCulture);
            }
        }

        public static string TitleCloseDialog {
            get {
                return ResourceManager.GetString("TitleCloseDialog", resourceCulture);
            }
        }
        
        public static string TitleCodeFailed {
            get {
                return ResourceManager.GetString("TitleCodeFailed", resourceCulture);
            }
        }

        public static string TitleCompilationFailed {
            get {
                return ResourceManager.GetString("TitleCompilationFailed", resourceCulture);
            }
        }

        public static string TitleCompletedWithErrors {
            get {
                return ResourceManager.GetString("TitleCompletedWithErrors", resourceCulture);
            }
        }

        public static string TitleConnection {
            get {
                return ResourceManager.GetString("TitleConnection", resourceCulture);
            }
        }

        public static string TitleConnectToEthernetPort {
            get {
                return ResourceManager.GetString("TitleConnectToEthernetPort", resourceCulture);
            }
        }
        
        public static string TitleController {
            get {
                return ResourceManager.GetString("TitleController", resourceCulture);
            }
        }
        
        public static string TitleControllerDirectory {
            get {
                return ResourceManager.GetString("TitleControllerDirectory", resourceCulture);
            }
        }
        
        public static string TitleControllerError {
            get {
                return ResourceManager.GetString("TitleControllerError", resourceCulture);
            }
        }
        
        public static string TitleControllerMessages {
            get {
                return ResourceManager.GetString("TitleControllerMessages", resourceCulture);
            }
        }
        
        public static string TitleControllerProcesses {
            get {
                return ResourceManager.GetString("TitleControllerProcesses", resourceCulture);
            }
        }

        public static string TitleControllerProject {
            get {
                return ResourceManager.GetString("TitleControllerProject", resourceCulture);
            }
        }

        public static string TitleControllerProperties {
            get {
                return ResourceManager.GetString("TitleControllerProperties", resourceCulture);
            }
        }
        
        public static string TitleControllerReset {
            get {
                return ResourceManager.GetString("TitleControllerReset", resourceCulture);
            }
        }
        
        public static string TitleControllerTimeControl {
            get {
                return ResourceManager.GetString("TitleControllerTimeControl", resourceCulture);
            }
        }
        
        public static string TitleControllerX {
            get {
                return ResourceManager.GetString("TitleControllerX", resourceCulture);
            }
        }
    }
}
#pragma warning restore 1591
