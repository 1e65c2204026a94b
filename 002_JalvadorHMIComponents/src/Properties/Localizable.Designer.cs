namespace Jalvador.HMIComponents.Properties {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Localizable {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Localizable() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Jalvador.HMIComponents.Properties.Localizable", typeof(Localizable).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string StrAControlWithSuchNameAlreadyExists___ {
            get {
                return ResourceManager.GetString("StrAControlWithSuchNameAlreadyExists___", resourceCulture);
            }
        }
        
        internal static string StrAppend_0_With_1_ {
            get {
                return ResourceManager.GetString("StrAppend_0_With_1_", resourceCulture);
            }
        }
        
        internal static string StrBindingChangedFor_0_ {
            get {
                return ResourceManager.GetString("StrBindingChangedFor_0_", resourceCulture);
            }
        }
        
        internal static string StrCannotCreateComponentDescriptorFor {
            get {
                return ResourceManager.GetString("StrCannotCreateComponentDescriptorFor", resourceCulture);
            }
        }
        
        internal static string StrCannotCreateInstanceOfType {
            get {
                return ResourceManager.GetString("StrCannotCreateInstanceOfType", resourceCulture);
            }
        }
        
        internal static string StrCannotFindTheRequestedType {
            get {
                return ResourceManager.GetString("StrCannotFindTheRequestedType", resourceCulture);
            }
        }
        
        internal static string StrCannotLoadAssembly {
            get {
                return ResourceManager.GetString("StrCannotLoadAssembly", resourceCulture);
            }
        }
        
        internal static string StrCannotSaveTGDFile {
            get {
                return ResourceManager.GetString("StrCannotSaveTGDFile", resourceCulture);
            }
        }
        
        internal static string StrChanged_0_ {
            get {
                return ResourceManager.GetString("StrChanged_0_", resourceCulture);
            }
        }
        
        internal static string StrChangedZOrder {
            get {
                return ResourceManager.GetString("StrChangedZOrder", resourceCulture);
            }
        }
        
        internal static string StrCopyingHostedContentOfDifferentType {
            get {
                return ResourceManager.GetString("StrCopyingHostedContentOfDifferentType", resourceCulture);
            }
        }
        
        internal static string StrCreated {
            get {
                return ResourceManager.GetString("StrCreated", resourceCulture);
            }
        }
        
        internal static string StrCreatedInstanceIsNotAControl {
            get {
                return ResourceManager.GetString("StrCreatedInstanceIsNotAControl", resourceCulture);
            }
        }
        
        internal static string StrDecrement_0_By_1_ {
            get {
                return ResourceManager.GetString("StrDecrement_0_By_1_", resourceCulture);
            }
        }
        
        internal static string StrDeleted {
            get {
                return ResourceManager.GetString("StrDeleted", resourceCulture);
            }
        }
        
        internal static string StrEventActionsChangedFor_0_ {
            get {
                return ResourceManager.GetString("StrEventActionsChangedFor_0_", resourceCulture);
            }
        }
        
        internal static string StrExecute_0_ {
            get {
                return ResourceManager.GetString("StrExecute_0_", resourceCulture);
            }
        }
        
        internal static string StrGoTo_0_Page {
            get {
                return ResourceManager.GetString("StrGoTo_0_Page", resourceCulture);
            }
        }
        
        internal static string StrIncrement_0_By_1_ {
            get {
                return ResourceManager.GetString("StrIncrement_0_By_1_", resourceCulture);
            }
        }
        
        internal static string StrInvalidFormatForOpenKeyPadAction_0_ {
            get {
                return ResourceManager.GetString("StrInvalidFormatForOpenKeyPadAction_0_", resourceCulture);
            }
        }
        
        internal static string StrInvalidFormatForVSAction_0_ {
            get {
                return ResourceManager.GetString("StrInvalidFormatForVSAction_0_", resourceCulture);
            }
        }

        internal static string StrLayoutFor {
            get {
                return ResourceManager.GetString("StrLayoutFor", resourceCulture);
            }
        }
        
        internal static string StrNoPageLoaded {
            get {
                return ResourceManager.GetString("StrNoPageLoaded", resourceCulture);
            }
        }
        
        internal static string StrNull {
            get {
                return ResourceManager.GetString("StrNull", resourceCulture);
            }
        }
        
        internal static string StrOpen_0_KeypadFor_1_ {
            get {
                return ResourceManager.GetString("StrOpen_0_KeypadFor_1_", resourceCulture);
            }
        }
        
        internal static string StrPage {
            get {
                return ResourceManager.GetString("StrPage", resourceCulture);
            }
        }
        
        internal static string StrRightClickToEdit {
            get {
                return ResourceManager.GetString("StrRightClickToEdit", resourceCulture);
            }
        }
        
        internal static string StrSet_0_To_1_ {
            get {
                return ResourceManager.GetString("StrSet_0_To_1_", resourceCulture);
            }
        }
        
        internal static string StrTGDLoadFailed {
            get {
                return ResourceManager.GetString("StrTGDLoadFailed", resourceCulture);
            }
        }
        
        internal static string StrToggle0 {
            get {
                return ResourceManager.GetString("StrToggle0", resourceCulture);
            }
        }
        
        internal static string StrUnknownActionSyntax {
            get {
                return ResourceManager.GetString("StrUnknownActionSyntax", resourceCulture);
            }
        }
        
        internal static string StrUnknownMCSourceBASICSyntax {
            get {
                return ResourceManager.GetString("StrUnknownMCSourceBASICSyntax", resourceCulture);
            }
        }
        
        internal static string StrUnknownMCSourceTGDSyntax {
            get {
                return ResourceManager.GetString("StrUnknownMCSourceTGDSyntax", resourceCulture);
            }
        }
        
        internal static string StrVirtualKeyboardSettings {
            get {
                return ResourceManager.GetString("StrVirtualKeyboardSettings", resourceCulture);
            }
        }
    }
}
