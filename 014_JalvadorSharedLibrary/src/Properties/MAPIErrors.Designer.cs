namespace Jalvador.SharedLibrary.Properties {
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    internal class MAPIErrors {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal MAPIErrors() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Jalvador.SharedLibrary.Properties.MAPIErrors", typeof(MAPIErrors).Assembly);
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
        
        internal static string MAPIError0 {
            get {
                return ResourceManager.GetString("MAPIError0", resourceCulture);
            }
        }
        
        internal static string MAPIError1 {
            get {
                return ResourceManager.GetString("MAPIError1", resourceCulture);
            }
        }
        
        internal static string MAPIError10 {
            get {
                return ResourceManager.GetString("MAPIError10", resourceCulture);
            }
        }
        
        internal static string MAPIError11 {
            get {
                return ResourceManager.GetString("MAPIError11", resourceCulture);
            }
        }
        
        internal static string MAPIError12 {
            get {
                return ResourceManager.GetString("MAPIError12", resourceCulture);
            }
        }
        
        internal static string MAPIError13 {
            get {
                return ResourceManager.GetString("MAPIError13", resourceCulture);
            }
        }
        
        internal static string MAPIError14 {
            get {
                return ResourceManager.GetString("MAPIError14", resourceCulture);
            }
        }
        
        internal static string MAPIError15 {
            get {
                return ResourceManager.GetString("MAPIError15", resourceCulture);
            }
        }
        
        internal static string MAPIError16 {
            get {
                return ResourceManager.GetString("MAPIError16", resourceCulture);
            }
        }
        
        internal static string MAPIError17 {
            get {
                return ResourceManager.GetString("MAPIError17", resourceCulture);
            }
        }
        
        internal static string MAPIError18 {
            get {
                return ResourceManager.GetString("MAPIError18", resourceCulture);
            }
        }
        
        internal static string MAPIError19 {
            get {
                return ResourceManager.GetString("MAPIError19", resourceCulture);
            }
        }
        
        internal static string MAPIError2 {
            get {
                return ResourceManager.GetString("MAPIError2", resourceCulture);
            }
        }
        
        internal static string MAPIError20 {
            get {
                return ResourceManager.GetString("MAPIError20", resourceCulture);
            }
        }
        
        internal static string MAPIError21 {
            get {
                return ResourceManager.GetString("MAPIError21", resourceCulture);
            }
        }
        
        internal static string MAPIError22 {
            get {
                return ResourceManager.GetString("MAPIError22", resourceCulture);
            }
        }
        
        internal static string MAPIError23 {
            get {
                return ResourceManager.GetString("MAPIError23", resourceCulture);
            }
        }
        
        internal static string MAPIError24 {
            get {
                return ResourceManager.GetString("MAPIError24", resourceCulture);
            }
        }
        
        internal static string MAPIError25 {
            get {
                return ResourceManager.GetString("MAPIError25", resourceCulture);
            }
        }
        
        internal static string MAPIError26 {
            get {
                return ResourceManager.GetString("MAPIError26", resourceCulture);
            }
        }

        internal static string MAPIError3 {
            get {
                return ResourceManager.GetString("MAPIError3", resourceCulture);
            }
        }
        
        internal static string MAPIError4 {
            get {
                return ResourceManager.GetString("MAPIError4", resourceCulture);
            }
        }
        
        internal static string MAPIError5 {
            get {
                return ResourceManager.GetString("MAPIError5", resourceCulture);
            }
        }
        
        internal static string MAPIError6 {
            get {
                return ResourceManager.GetString("MAPIError6", resourceCulture);
            }
        }
        
        internal static string MAPIError7 {
            get {
                return ResourceManager.GetString("MAPIError7", resourceCulture);
            }
        }
        
        internal static string MAPIError8 {
            get {
                return ResourceManager.GetString("MAPIError8", resourceCulture);
            }
        }
        
        internal static string MAPIError9 {
            get {
                return ResourceManager.GetString("MAPIError9", resourceCulture);
            }
        }
        
        internal static string StrFormatMAPIError {
            get {
                return ResourceManager.GetString("StrFormatMAPIError", resourceCulture);
            }
        }
    }
}
