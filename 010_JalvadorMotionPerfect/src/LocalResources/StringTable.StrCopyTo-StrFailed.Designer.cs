namespace Jalvador.MotionPerfect.LocalResources {
    public partial class StringTable {
        
        public static string StrCopyToClipboard {
            get {
                return ResourceManager.GetString("StrCopyToClipboard", resourceCulture);
            }
        }
        
        public static string StrCouldNotPause_0_1_ {
            get {
                return ResourceManager.GetString("StrCouldNotPause_0_1_", resourceCulture);
            }
        }
        
        public static string StrCount_ {
            get {
                return ResourceManager.GetString("StrCount_", resourceCulture);
            }
        }
        
        public static string StrCountShouldBeGreaterThanZero {
            get {
                return ResourceManager.GetString("StrCountShouldBeGreaterThanZero", resourceCulture);
            }
        }
        
        public static string StrCPU_ {
            get {
                return ResourceManager.GetString("StrCPU_", resourceCulture);
            }
        }
        
        public static string StrCRCCalculationFailed {
            get {
                return ResourceManager.GetString("StrCRCCalculationFailed", resourceCulture);
            }
        }
        
        public static string StrCreate {
            get {
                return ResourceManager.GetString("StrCreate", resourceCulture);
            }
        }
        
        public static string StrCreateANewEmptyProject {
            get {
                return ResourceManager.GetString("StrCreateANewEmptyProject", resourceCulture);
            }
        }
        
        public static string StrCreateAProjectFromController {
            get {
                return ResourceManager.GetString("StrCreateAProjectFromController", resourceCulture);
            }
        }
        
        public static string StrCreateBackup {
            get {
                return ResourceManager.GetString("StrCreateBackup", resourceCulture);
            }
        }
        
        public static string StrCreateX {
            get {
                return ResourceManager.GetString("StrCreateX", resourceCulture);
            }
        }
        
        public static string StrCurrent {
            get {
                return ResourceManager.GetString("StrCurrent", resourceCulture);
            }
        }
        
        public static string StrCurrentConnectionSettingsAre {
            get {
                return ResourceManager.GetString("StrCurrentConnectionSettingsAre", resourceCulture);
            }
        }
        
        public static string StrCurrentFPGA_ {
            get {
                return ResourceManager.GetString("StrCurrentFPGA_", resourceCulture);
            }
        }
        
        public static string StrCustom {
            get {
                return ResourceManager.GetString("StrCustom", resourceCulture);
            }
        }
        
        public static string StrCutDescriptions {
            get {
                return ResourceManager.GetString("StrCutDescriptions", resourceCulture);
            }
        }
        
        public static string StrDataBits {
            get {
                return ResourceManager.GetString("StrDataBits", resourceCulture);
            }
        }
        
        public static string StrDataFormat {
            get {
                return ResourceManager.GetString("StrDataFormat", resourceCulture);
            }
        }
        
        public static string StrDataLocation {
            get {
                return ResourceManager.GetString("StrDataLocation", resourceCulture);
            }
        }
        
        public static string StrDate {
            get {
                return ResourceManager.GetString("StrDate", resourceCulture);
            }
        }
        
        public static string StrDateAndTimeFormat {
            get {
                return ResourceManager.GetString("StrDateAndTimeFormat", resourceCulture);
            }
        }
        
        public static string StrDateFormat {
            get {
                return ResourceManager.GetString("StrDateFormat", resourceCulture);
            }
        }
        
        public static string StrDebug {
            get {
                return ResourceManager.GetString("StrDebug", resourceCulture);
            }
        }
        
        public static string StrDebugLogs {
            get {
                return ResourceManager.GetString("StrDebugLogs", resourceCulture);
            }
        }
        
        public static string StrDedicatedFolderName {
            get {
                return ResourceManager.GetString("StrDedicatedFolderName", resourceCulture);
            }
        }
        
        public static string StrDef_ {
            get {
                return ResourceManager.GetString("StrDef_", resourceCulture);
            }
        }
        
        public static string StrDefault {
            get {
                return ResourceManager.GetString("StrDefault", resourceCulture);
            }
        }
        
        public static string StrDefaultGateway {
            get {
                return ResourceManager.GetString("StrDefaultGateway", resourceCulture);
            }
        }
        
        public static string StrDefaultGroup {
            get {
                return ResourceManager.GetString("StrDefaultGroup", resourceCulture);
            }
        }
        
        public static string StrDefaults {
            get {
                return ResourceManager.GetString("StrDefaults", resourceCulture);
            }
        }
        
        public static string StrDefaultSolution {
            get {
                return ResourceManager.GetString("StrDefaultSolution", resourceCulture);
            }
        }
        
        public static string StrDefaultX {
            get {
                return ResourceManager.GetString("StrDefaultX", resourceCulture);
            }
        }
        
        public static string StrDelete {
            get {
                return ResourceManager.GetString("StrDelete", resourceCulture);
            }
        }
        
        public static string StrDelete_0_Backup {
            get {
                return ResourceManager.GetString("StrDelete_0_Backup", resourceCulture);
            }
        }
        
        public static string StrDeleteAllTheProjectBackups {
            get {
                return ResourceManager.GetString("StrDeleteAllTheProjectBackups", resourceCulture);
            }
        }
        
        public static string StrDeleteOlder {
            get {
                return ResourceManager.GetString("StrDeleteOlder", resourceCulture);
            }
        }
        
        public static string StrDeleteRange {
            get {
                return ResourceManager.GetString("StrDeleteRange", resourceCulture);
            }
        }
        
        public static string StrDeleteReport {
            get {
                return ResourceManager.GetString("StrDeleteReport", resourceCulture);
            }
        }
        
        public static string StrDeleteReportFiles {
            get {
                return ResourceManager.GetString("StrDeleteReportFiles", resourceCulture);
            }
        }
        
        public static string StrDeleteSelected {
            get {
                return ResourceManager.GetString("StrDeleteSelected", resourceCulture);
            }
        }
        
        public static string StrDeleteX {
            get {
                return ResourceManager.GetString("StrDeleteX", resourceCulture);
            }
        }
        
        public static string StrDeletingLines {
            get {
                return ResourceManager.GetString("StrDeletingLines", resourceCulture);
            }
        }
        
        public static string StrDescription {
            get {
                return ResourceManager.GetString("StrDescription", resourceCulture);
            }
        }
        
        public static string StrDescriptorFor_0_KeyAlreadyRegistered {
            get {
                return ResourceManager.GetString("StrDescriptorFor_0_KeyAlreadyRegistered", resourceCulture);
            }
        }
        
        public static string StrDesktopLayout {
            get {
                return ResourceManager.GetString("StrDesktopLayout", resourceCulture);
            }
        }
        
        public static string StrDesktopLoadFailed {
            get {
                return ResourceManager.GetString("StrDesktopLoadFailed", resourceCulture);
            }
        }
        
        public static string StrDetails {
            get {
                return ResourceManager.GetString("StrDetails", resourceCulture);
            }
        }
        
        public static string StrDevices {
            get {
                return ResourceManager.GetString("StrDevices", resourceCulture);
            }
        }
        
        public static string StrDiagChannelChange {
            get {
                return ResourceManager.GetString("StrDiagChannelChange", resourceCulture);
            }
        }
        
        public static string StrDiagCommsDataBuffering {
            get {
                return ResourceManager.GetString("StrDiagCommsDataBuffering", resourceCulture);
            }
        }
        
        public static string StrDiagCommsDispatchReply {
            get {
                return ResourceManager.GetString("StrDiagCommsDispatchReply", resourceCulture);
            }
        }
        
        public static string StrDiagCommsError {
            get {
                return ResourceManager.GetString("StrDiagCommsError", resourceCulture);
            }
        }
        
        public static string StrDiagCommsLocking {
            get {
                return ResourceManager.GetString("StrDiagCommsLocking", resourceCulture);
            }
        }
        
        public static string StrDiagCommsMessage {
            get {
                return ResourceManager.GetString("StrDiagCommsMessage", resourceCulture);
            }
        }
        
        public static string StrDiagCommsReplyAtTool {
            get {
                return ResourceManager.GetString("StrDiagCommsReplyAtTool", resourceCulture);
            }
        }
        
        public static string StrDiagCommsRequestInProject {
            get {
                return ResourceManager.GetString("StrDiagCommsRequestInProject", resourceCulture);
            }
        }
        
        public static string StrDiagCommsSendFromTool {
            get {
                return ResourceManager.GetString("StrDiagCommsSendFromTool", resourceCulture);
            }
        }
        
        public static string StrDiagCommsTransmitReceive {
            get {
                return ResourceManager.GetString("StrDiagCommsTransmitReceive", resourceCulture);
            }
        }
        
        public static string StrDiagFINSComms {
            get {
                return ResourceManager.GetString("StrDiagFINSComms", resourceCulture);
            }
        }
        
        public static string StrDiagnosticLoggingOn {
            get {
                return ResourceManager.GetString("StrDiagnosticLoggingOn", resourceCulture);
            }
        }
        
        public static string StrDiagnostics {
            get {
                return ResourceManager.GetString("StrDiagnostics", resourceCulture);
            }
        }
        
        public static string StrDiagReceiveLoopCounter {
            get {
                return ResourceManager.GetString("StrDiagReceiveLoopCounter", resourceCulture);
            }
        }
        
        public static string StrDiagRxPollZeroCount {
            get {
                return ResourceManager.GetString("StrDiagRxPollZeroCount", resourceCulture);
            }
        }
        
        public static string StrDiagStatusMessage {
            get {
                return ResourceManager.GetString("StrDiagStatusMessage", resourceCulture);
            }
        }
        
        public static string StrDiagTxRxCharacterCount {
            get {
                return ResourceManager.GetString("StrDiagTxRxCharacterCount", resourceCulture);
            }
        }
        
        public static string StrDigitalIOInput {
            get {
                return ResourceManager.GetString("StrDigitalIOInput", resourceCulture);
            }
        }
        
        public static string StrDigitalIOLinesDescriptionsFound___ {
            get {
                return ResourceManager.GetString("StrDigitalIOLinesDescriptionsFound___", resourceCulture);
            }
        }
        
        public static string StrDigitalIOLinesUpdateFailed {
            get {
                return ResourceManager.GetString("StrDigitalIOLinesUpdateFailed", resourceCulture);
            }
        }
        
        public static string StrDigitalIOOutput {
            get {
                return ResourceManager.GetString("StrDigitalIOOutput", resourceCulture);
            }
        }
        
        public static string StrDigitalIOTool {
            get {
                return ResourceManager.GetString("StrDigitalIOTool", resourceCulture);
            }
        }
        
        public static string StrDirectConnection {
            get {
                return ResourceManager.GetString("StrDirectConnection", resourceCulture);
            }
        }
        
        public static string StrDirectConnections {
            get {
                return ResourceManager.GetString("StrDirectConnections", resourceCulture);
            }
        }
        
        public static string StrDirectoryCorrupt {
            get {
                return ResourceManager.GetString("StrDirectoryCorrupt", resourceCulture);
            }
        }
        
        public static string StrDirectoryNameTooLongWrongPath {
            get {
                return ResourceManager.GetString("StrDirectoryNameTooLongWrongPath", resourceCulture);
            }
        }
        
        public static string StrDisable {
            get {
                return ResourceManager.GetString("StrDisable", resourceCulture);
            }
        }
        
        public static string StrDisableFurtherWarnings {
            get {
                return ResourceManager.GetString("StrDisableFurtherWarnings", resourceCulture);
            }
        }
        
        public static string StrDisconnected {
            get {
                return ResourceManager.GetString("StrDisconnected", resourceCulture);
            }
        }
        
        public static string StrDisplayAllFeatures {
            get {
                return ResourceManager.GetString("StrDisplayAllFeatures", resourceCulture);
            }
        }
        
        public static string StrDisplayDesktopResetWarning {
            get {
                return ResourceManager.GetString("StrDisplayDesktopResetWarning", resourceCulture);
            }
        }
        
        public static string StrDisplayIOLinesAs {
            get {
                return ResourceManager.GetString("StrDisplayIOLinesAs", resourceCulture);
            }
        }
        
        public static string StrDisplayNumbersInToolsInNeutralFormat {
            get {
                return ResourceManager.GetString("StrDisplayNumbersInToolsInNeutralFormat", resourceCulture);
            }
        }
        
        public static string StrDone {
            get {
                return ResourceManager.GetString("StrDone", resourceCulture);
            }
        }
        
        public static string StrDoNotCancel {
            get {
                return ResourceManager.GetString("StrDoNotCancel", resourceCulture);
            }
        }
        
        public static string StrDoubleclickToOpen {
            get {
                return ResourceManager.GetString("StrDoubleclickToOpen", resourceCulture);
            }
        }
        
        public static string StrDoYouReallyWantToDeleteAllTheProgramsOnTheController {
            get {
                return ResourceManager.GetString("StrDoYouReallyWantToDeleteAllTheProgramsOnTheController", resourceCulture);
            }
        }
        
        public static string StrDoYouWantToChangeTheCodeForFeature_0_1_CurrentCodeIs_2_ {
            get {
                return ResourceManager.GetString("StrDoYouWantToChangeTheCodeForFeature_0_1_CurrentCodeIs_2_", resourceCulture);
            }
        }
        
        public static string StrDoYouWantToChangeUpdateRate {
            get {
                return ResourceManager.GetString("StrDoYouWantToChangeUpdateRate", resourceCulture);
            }
        }
        
        public static string StrDoYouWantToDeleteSelectedFiles {
            get {
                return ResourceManager.GetString("StrDoYouWantToDeleteSelectedFiles", resourceCulture);
            }
        }
        
        public static string StrDoYouWantToProceed {
            get {
                return ResourceManager.GetString("StrDoYouWantToProceed", resourceCulture);
            }
        }
        
        public static string StrDoYouWantToRemoveSelectedControllers {
            get {
                return ResourceManager.GetString("StrDoYouWantToRemoveSelectedControllers", resourceCulture);
            }
        }
        
        public static string StrDoYouWantToResetTheControllerNow {
            get {
                return ResourceManager.GetString("StrDoYouWantToResetTheControllerNow", resourceCulture);
            }
        }
        
        public static string StrDriveEnable {
            get {
                return ResourceManager.GetString("StrDriveEnable", resourceCulture);
            }
        }
        
        public static string StrDriveInitialzationFailed {
            get {
                return ResourceManager.GetString("StrDriveInitialzationFailed", resourceCulture);
            }
        }
        
        public static string StrDriveIsNotConnectedTheSameModule {
            get {
                return ResourceManager.GetString("StrDriveIsNotConnectedTheSameModule", resourceCulture);
            }
        }
        
        public static string StrDuplicatedSectionFound {
            get {
                return ResourceManager.GetString("StrDuplicatedSectionFound", resourceCulture);
            }
        }
        
        public static string StrDuplicateProcessesFoundDoYouWantToResetAll {
            get {
                return ResourceManager.GetString("StrDuplicateProcessesFoundDoYouWantToResetAll", resourceCulture);
            }
        }
        
        public static string StrDuplicateRange {
            get {
                return ResourceManager.GetString("StrDuplicateRange", resourceCulture);
            }
        }
        
        public static string StrEdit {
            get {
                return ResourceManager.GetString("StrEdit", resourceCulture);
            }
        }
        
        public static string StrEditable_ {
            get {
                return ResourceManager.GetString("StrEditable_", resourceCulture);
            }
        }
        
        public static string StrEditAs____ {
            get {
                return ResourceManager.GetString("StrEditAs____", resourceCulture);
            }
        }
        
        public static string StrEditConnectionSettings {
            get {
                return ResourceManager.GetString("StrEditConnectionSettings", resourceCulture);
            }
        }
        
        public static string StrEditing {
            get {
                return ResourceManager.GetString("StrEditing", resourceCulture);
            }
        }
        
        public static string StrEditorFont {
            get {
                return ResourceManager.GetString("StrEditorFont", resourceCulture);
            }
        }
        
        public static string StrEmptyLinesAddedAtTheEnd {
            get {
                return ResourceManager.GetString("StrEmptyLinesAddedAtTheEnd", resourceCulture);
            }
        }
        
        public static string StrEmptyLinesRemovedAtTheEnd {
            get {
                return ResourceManager.GetString("StrEmptyLinesRemovedAtTheEnd", resourceCulture);
            }
        }
        
        public static string StrEmptyStringIsNotAllowed {
            get {
                return ResourceManager.GetString("StrEmptyStringIsNotAllowed", resourceCulture);
            }
        }
        
        public static string StrEnable {
            get {
                return ResourceManager.GetString("StrEnable", resourceCulture);
            }
        }
        
        public static string StrEnableCode {
            get {
                return ResourceManager.GetString("StrEnableCode", resourceCulture);
            }
        }
        
        public static string StrEnabled {
            get {
                return ResourceManager.GetString("StrEnabled", resourceCulture);
            }
        }
        
        public static string StrEnabledFeatures {
            get {
                return ResourceManager.GetString("StrEnabledFeatures", resourceCulture);
            }
        }
        
        public static string StrEnableEditing {
            get {
                return ResourceManager.GetString("StrEnableEditing", resourceCulture);
            }
        }
        
        public static string StrEnableIntelligentDriveCommsLogWindows {
            get {
                return ResourceManager.GetString("StrEnableIntelligentDriveCommsLogWindows", resourceCulture);
            }
        }
        
        public static string StrEnableLoggingToFile {
            get {
                return ResourceManager.GetString("StrEnableLoggingToFile", resourceCulture);
            }
        }
        
        public static string StrEnableLoggingWithOutputDebugString {
            get {
                return ResourceManager.GetString("StrEnableLoggingWithOutputDebugString", resourceCulture);
            }
        }
        
        public static string StrEnableMultipleKeyEncryption {
            get {
                return ResourceManager.GetString("StrEnableMultipleKeyEncryption", resourceCulture);
            }
        }
        
        public static string StrEncrypt {
            get {
                return ResourceManager.GetString("StrEncrypt", resourceCulture);
            }
        }
        
        public static string StrEncryptAnotherProject {
            get {
                return ResourceManager.GetString("StrEncryptAnotherProject", resourceCulture);
            }
        }
        
        public static string StrEncryptDescription {
            get {
                return ResourceManager.GetString("StrEncryptDescription", resourceCulture);
            }
        }
        
        public static string StrEncryptFinishedDescription {
            get {
                return ResourceManager.GetString("StrEncryptFinishedDescription", resourceCulture);
            }
        }
        
        public static string StrEncryption {
            get {
                return ResourceManager.GetString("StrEncryption", resourceCulture);
            }
        }
        
        public static string StrEncryptionGroup {
            get {
                return ResourceManager.GetString("StrEncryptionGroup", resourceCulture);
            }
        }
        
        public static string StrEncryptionGroupCanNotBeEmpty {
            get {
                return ResourceManager.GetString("StrEncryptionGroupCanNotBeEmpty", resourceCulture);
            }
        }
        
        public static string StrEncryptionTypeDescription {
            get {
                return ResourceManager.GetString("StrEncryptionTypeDescription", resourceCulture);
            }
        }
        
        public static string StrEncryptionUsrXCollisionMsg {
            get {
                return ResourceManager.GetString("StrEncryptionUsrXCollisionMsg", resourceCulture);
            }
        }
        
        public static string StrEncryptProjectDescription {
            get {
                return ResourceManager.GetString("StrEncryptProjectDescription", resourceCulture);
            }
        }
        
        public static string StrEncryptWith {
            get {
                return ResourceManager.GetString("StrEncryptWith", resourceCulture);
            }
        }
        
        public static string StrEndAt_ {
            get {
                return ResourceManager.GetString("StrEndAt_", resourceCulture);
            }
        }
        
        public static string StrEndIndexCanNotExceedLimit {
            get {
                return ResourceManager.GetString("StrEndIndexCanNotExceedLimit", resourceCulture);
            }
        }
        
        public static string StrEndpoints {
            get {
                return ResourceManager.GetString("StrEndpoints", resourceCulture);
            }
        }
        
        public static string StrEnterANameForTheNewDirectory {
            get {
                return ResourceManager.GetString("StrEnterANameForTheNewDirectory", resourceCulture);
            }
        }
        
        public static string StrEnterANameForTheProjectANewFolderWillBeCreated {
            get {
                return ResourceManager.GetString("StrEnterANameForTheProjectANewFolderWillBeCreated", resourceCulture);
            }
        }
        
        public static string StrEnterAnExistingProjectKeyDescription {
            get {
                return ResourceManager.GetString("StrEnterAnExistingProjectKeyDescription", resourceCulture);
            }
        }
        
        public static string StrEnterANumericCode {
            get {
                return ResourceManager.GetString("StrEnterANumericCode", resourceCulture);
            }
        }
        
        public static string StrEnterAPasswordForEncryption {
            get {
                return ResourceManager.GetString("StrEnterAPasswordForEncryption", resourceCulture);
            }
        }
        
        public static string StrEnterAPasswordForEncryptionDescription {
            get {
                return ResourceManager.GetString("StrEnterAPasswordForEncryptionDescription", resourceCulture);
            }
        }
        
        public static string StrEnterCode {
            get {
                return ResourceManager.GetString("StrEnterCode", resourceCulture);
            }
        }
        
        public static string StrEnterControllerKeyDescription {
            get {
                return ResourceManager.GetString("StrEnterControllerKeyDescription", resourceCulture);
            }
        }
        
        public static string StrEnterControllerSecurityCode {
            get {
                return ResourceManager.GetString("StrEnterControllerSecurityCode", resourceCulture);
            }
        }
        
        public static string StrEnterControllerSecurityCodeDescription {
            get {
                return ResourceManager.GetString("StrEnterControllerSecurityCodeDescription", resourceCulture);
            }
        }
        
        public static string StrEnterGroupName {
            get {
                return ResourceManager.GetString("StrEnterGroupName", resourceCulture);
            }
        }
        
        public static string StrEnterOemSecurityCode {
            get {
                return ResourceManager.GetString("StrEnterOemSecurityCode", resourceCulture);
            }
        }
        
        public static string StrEnterOemSecurityCodeDescription {
            get {
                return ResourceManager.GetString("StrEnterOemSecurityCodeDescription", resourceCulture);
            }
        }
        
        public static string StrEnterPassword {
            get {
                return ResourceManager.GetString("StrEnterPassword", resourceCulture);
            }
        }
        
        public static string StrEnterPasswordsForEncryptionDescription {
            get {
                return ResourceManager.GetString("StrEnterPasswordsForEncryptionDescription", resourceCulture);
            }
        }
        
        public static string StrEnterTheCodeAgain {
            get {
                return ResourceManager.GetString("StrEnterTheCodeAgain", resourceCulture);
            }
        }
        
        public static string StrEnterTheCodeThatWasUsedToLockTheController {
            get {
                return ResourceManager.GetString("StrEnterTheCodeThatWasUsedToLockTheController", resourceCulture);
            }
        }
        
        public static string StrEnterUserSecurityCode {
            get {
                return ResourceManager.GetString("StrEnterUserSecurityCode", resourceCulture);
            }
        }
        
        public static string StrEnterUserSecurityCodeDescription {
            get {
                return ResourceManager.GetString("StrEnterUserSecurityCodeDescription", resourceCulture);
            }
        }
        
        public static string StrEnterValidCommandOrParam {
            get {
                return ResourceManager.GetString("StrEnterValidCommandOrParam", resourceCulture);
            }
        }
        
        public static string StrEntries {
            get {
                return ResourceManager.GetString("StrEntries", resourceCulture);
            }
        }
        
        public static string StrEnumeratingCommInterfaces___ {
            get {
                return ResourceManager.GetString("StrEnumeratingCommInterfaces___", resourceCulture);
            }
        }
        
        public static string StrErrMsgChooseHowToProceed {
            get {
                return ResourceManager.GetString("StrErrMsgChooseHowToProceed", resourceCulture);
            }
        }
        
        public static string StrError {
            get {
                return ResourceManager.GetString("StrError", resourceCulture);
            }
        }
        
        public static string StrError_ {
            get {
                return ResourceManager.GetString("StrError_", resourceCulture);
            }
        }
        
        public static string StrErrorConnectingToTheController {
            get {
                return ResourceManager.GetString("StrErrorConnectingToTheController", resourceCulture);
            }
        }
        
        public static string StrErrorInBackupRead_0_ {
            get {
                return ResourceManager.GetString("StrErrorInBackupRead_0_", resourceCulture);
            }
        }
        
        public static string StrErrorOnApplyingParameters {
            get {
                return ResourceManager.GetString("StrErrorOnApplyingParameters", resourceCulture);
            }
        }
        
        public static string StrEthernet {
            get {
                return ResourceManager.GetString("StrEthernet", resourceCulture);
            }
        }
        
        public static string StrEthernetFirmwareVersion {
            get {
                return ResourceManager.GetString("StrEthernetFirmwareVersion", resourceCulture);
            }
        }
        
        public static string StrEthernetGuardSettingsByIP_PROTOCOL_CTRL {
            get {
                return ResourceManager.GetString("StrEthernetGuardSettingsByIP_PROTOCOL_CTRL", resourceCulture);
            }
        }
        
        public static string StrEthernetIPInput {
            get {
                return ResourceManager.GetString("StrEthernetIPInput", resourceCulture);
            }
        }
        
        public static string StrEthernetIpInput100 {
            get {
                return ResourceManager.GetString("StrEthernetIpInput100", resourceCulture);
            }
        }
        
        public static string StrEthernetIPOutput {
            get {
                return ResourceManager.GetString("StrEthernetIPOutput", resourceCulture);
            }
        }
        
        public static string StrEthernetIpOutput101 {
            get {
                return ResourceManager.GetString("StrEthernetIpOutput101", resourceCulture);
            }
        }
        
        public static string StrEthernetSettings {
            get {
                return ResourceManager.GetString("StrEthernetSettings", resourceCulture);
            }
        }
        
        public static string StrEven {
            get {
                return ResourceManager.GetString("StrEven", resourceCulture);
            }
        }
        
        public static string StrEvents {
            get {
                return ResourceManager.GetString("StrEvents", resourceCulture);
            }
        }
        
        public static string StrEventWithSuchIDAlreadyRegistered {
            get {
                return ResourceManager.GetString("StrEventWithSuchIDAlreadyRegistered", resourceCulture);
            }
        }
        
        public static string StrExecuteHALTCommand {
            get {
                return ResourceManager.GetString("StrExecuteHALTCommand", resourceCulture);
            }
        }
        
        public static string StrExecuting0 {
            get {
                return ResourceManager.GetString("StrExecuting0", resourceCulture);
            }
        }
        
        public static string StrExecutingHALTCommand {
            get {
                return ResourceManager.GetString("StrExecutingHALTCommand", resourceCulture);
            }
        }
        
        public static string StrExistingSectionWillBeDeleted {
            get {
                return ResourceManager.GetString("StrExistingSectionWillBeDeleted", resourceCulture);
            }
        }
        
        public static string StrExit {
            get {
                return ResourceManager.GetString("StrExit", resourceCulture);
            }
        }
        
        public static string StrExportToXProgram {
            get {
                return ResourceManager.GetString("StrExportToXProgram", resourceCulture);
            }
        }
        
        public static string StrExportToXProgramFailed {
            get {
                return ResourceManager.GetString("StrExportToXProgramFailed", resourceCulture);
            }
        }
        
        public static string StrExportValues {
            get {
                return ResourceManager.GetString("StrExportValues", resourceCulture);
            }
        }
        
        public static string StrExternalMergeToolLaunched {
            get {
                return ResourceManager.GetString("StrExternalMergeToolLaunched", resourceCulture);
            }
        }
        
        public static string StrFailed {
            get {
                return ResourceManager.GetString("StrFailed", resourceCulture);
            }
        }
        
        public static string StrFailedToBindToIShellFolderInterface {
            get {
                return ResourceManager.GetString("StrFailedToBindToIShellFolderInterface", resourceCulture);
            }
        }
        
        public static string StrFailedToChangeSDCardCurrentFolderTo {
            get {
                return ResourceManager.GetString("StrFailedToChangeSDCardCurrentFolderTo", resourceCulture);
            }
        }
        
        public static string StrFailedToChangeSDCardCurrentFolderToRoot {
            get {
                return ResourceManager.GetString("StrFailedToChangeSDCardCurrentFolderToRoot", resourceCulture);
            }
        }
        
        public static string StrFailedToCreate_0_FolderOnSDCard {
            get {
                return ResourceManager.GetString("StrFailedToCreate_0_FolderOnSDCard", resourceCulture);
            }
        }
        
        public static string StrFailedToCreateNewFolder {
            get {
                return ResourceManager.GetString("StrFailedToCreateNewFolder", resourceCulture);
            }
        }
        
        public static string StrFailedToDetectSDCardPresence {
            get {
                return ResourceManager.GetString("StrFailedToDetectSDCardPresence", resourceCulture);
            }
        }
        
        public static string StrFailedToEncryptFile_X {
            get {
                return ResourceManager.GetString("StrFailedToEncryptFile_X", resourceCulture);
            }
        }
        
        public static string StrFailedToFetchIOMAP {
            get {
                return ResourceManager.GetString("StrFailedToFetchIOMAP", resourceCulture);
            }
        }
        
        public static string StrFailedToGetControllerFirmwareVersion {
            get {
                return ResourceManager.GetString("StrFailedToGetControllerFirmwareVersion", resourceCulture);
            }
        }
        
        public static string StrFailedToGetDesktopsFullPIDL {
            get {
                return ResourceManager.GetString("StrFailedToGetDesktopsFullPIDL", resourceCulture);
            }
        }
        
        public static string StrFailedToGetDesktopsIShellFolder {
            get {
                return ResourceManager.GetString("StrFailedToGetDesktopsIShellFolder", resourceCulture);
            }
        }
        
        public static string StrFailedToGetFolderInfo {
            get {
                return ResourceManager.GetString("StrFailedToGetFolderInfo", resourceCulture);
            }
        }
        
        public static string StrFailedToGetIShellFolderInterface {
            get {
                return ResourceManager.GetString("StrFailedToGetIShellFolderInterface", resourceCulture);
            }
        }
        
        public static string StrFailedToGetNormalIcon {
            get {
                return ResourceManager.GetString("StrFailedToGetNormalIcon", resourceCulture);
            }
        }
        
        public static string StrFailedToGetOpenIcon {
            get {
                return ResourceManager.GetString("StrFailedToGetOpenIcon", resourceCulture);
            }
        }
        
        public static string StrFailedToGetTheContentsOfSDCardRootFolder {
            get {
                return ResourceManager.GetString("StrFailedToGetTheContentsOfSDCardRootFolder", resourceCulture);
            }
        }
        
        public static string StrFailedToGetTheCurrentFolderOnSDCard {
            get {
                return ResourceManager.GetString("StrFailedToGetTheCurrentFolderOnSDCard", resourceCulture);
            }
        }
        
        public static string StrFailedToGetTheItemsListOnSDCard {
            get {
                return ResourceManager.GetString("StrFailedToGetTheItemsListOnSDCard", resourceCulture);
            }
        }
        
        public static string StrFailedToInitializeTraceListeners_0_ {
            get {
                return ResourceManager.GetString("StrFailedToInitializeTraceListeners_0_", resourceCulture);
            }
        }
        
        public static string StrFailedToReadBreakpointsFor_0_FromController_1_ {
            get {
                return ResourceManager.GetString("StrFailedToReadBreakpointsFor_0_FromController_1_", resourceCulture);
            }
        }
        
        public static string StrFailedToReconnect {
            get {
                return ResourceManager.GetString("StrFailedToReconnect", resourceCulture);
            }
        }
        
        public static string StrFailedToReleaseBlockForUpdatingAxisParameters_ {
            get {
                return ResourceManager.GetString("StrFailedToReleaseBlockForUpdatingAxisParameters_", resourceCulture);
            }
        }
        
        public static string StrFailedToRemoveItem_0_ {
            get {
                return ResourceManager.GetString("StrFailedToRemoveItem_0_", resourceCulture);
            }
        }
        
        public static string StrFailedToRenameItem_0_To_1_ {
            get {
                return ResourceManager.GetString("StrFailedToRenameItem_0_To_1_", resourceCulture);
            }
        }
        
        public static string StrFailedToRestoreLastCurrentFolderOnSDCard {
            get {
                return ResourceManager.GetString("StrFailedToRestoreLastCurrentFolderOnSDCard", resourceCulture);
            }
        }
        
        public static string StrFailedToSaveProject {
            get {
                return ResourceManager.GetString("StrFailedToSaveProject", resourceCulture);
            }
        }
        
        public static string StrFailedToSaveRemoteProjectData {
            get {
                return ResourceManager.GetString("StrFailedToSaveRemoteProjectData", resourceCulture);
            }
        }
        
        public static string StrFailedToSendReport_0 {
            get {
                return ResourceManager.GetString("StrFailedToSendReport_0", resourceCulture);
            }
        }
        
        public static string StrFailedToTransferProjectItemToController {
            get {
                return ResourceManager.GetString("StrFailedToTransferProjectItemToController", resourceCulture);
            }
        }
    }
}
