namespace Jalvador.TGDLib.Properties {
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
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
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Jalvador.TGDLib.Properties.Localizable", typeof(Localizable).Assembly);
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

        internal static string StrAnalyzingData {
            get {
                return ResourceManager.GetString("StrAnalyzingData", resourceCulture);
            }
        }

        internal static string StrAssemblyShouldBeKnown {
            get {
                return ResourceManager.GetString("StrAssemblyShouldBeKnown", resourceCulture);
            }
        }

        internal static string StrErrorParsingBindingRefreshTime {
            get {
                return ResourceManager.GetString("StrErrorParsingBindingRefreshTime", resourceCulture);
            }
        }

        internal static string StrErrorParsingTGDValue_0_ {
            get {
                return ResourceManager.GetString("StrErrorParsingTGDValue_0_", resourceCulture);
            }
        }

        internal static string StrErrorReadingBindingMode {
            get {
                return ResourceManager.GetString("StrErrorReadingBindingMode", resourceCulture);
            }
        }

        internal static string StrErrorReadingTGD {
            get {
                return ResourceManager.GetString("StrErrorReadingTGD", resourceCulture);
            }
        }

        internal static string StrLoadingComponents {
            get {
                return ResourceManager.GetString("StrLoadingComponents", resourceCulture);
            }
        }

        internal static string StrLoadingTypeDescriptors {
            get {
                return ResourceManager.GetString("StrLoadingTypeDescriptors", resourceCulture);
            }
        }

        internal static string StrMissingXMLContent {
            get {
                return ResourceManager.GetString("StrMissingXMLContent", resourceCulture);
            }
        }

        internal static string StrSizeCannotBeParsed {
            get {
                return ResourceManager.GetString("StrSizeCannotBeParsed", resourceCulture);
            }
        }

        internal static string StrTGDLoadFailedInvalidFormat {
            get {
                return ResourceManager.GetString("StrTGDLoadFailedInvalidFormat", resourceCulture);
            }
        }

        internal static string StrTGDWriteFailed {
            get {
                return ResourceManager.GetString("StrTGDWriteFailed", resourceCulture);
            }
        }

        internal static string StrTGTLoadFailed {
            get {
                return ResourceManager.GetString("StrTGTLoadFailed", resourceCulture);
            }
        }

        internal static string StrTypeAndAssemblyShouldBeKnown {
            get {
                return ResourceManager.GetString("StrTypeAndAssemblyShouldBeKnown", resourceCulture);
            }
        }

        internal static string StrTypeAndNameShouldBeKnown {
            get {
                return ResourceManager.GetString("StrTypeAndNameShouldBeKnown", resourceCulture);
            }
        }
    }
}
