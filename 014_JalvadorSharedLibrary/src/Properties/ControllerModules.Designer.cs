namespace Jalvador.SharedLibrary.Properties {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal partial class ControllerModules {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ControllerModules() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Jalvador.SharedLibrary.Properties.ControllerModules", typeof(ControllerModules).Assembly);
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

        internal static string module_20 {
            get {
                return ResourceManager.GetString("module_20", resourceCulture);
            }
        }
        
        internal static string module_20_s {
            get {
                return ResourceManager.GetString("module_20_s", resourceCulture);
            }
        }
        
        internal static string module_21 {
            get {
                return ResourceManager.GetString("module_21", resourceCulture);
            }
        }
        
        internal static string module_21_s {
            get {
                return ResourceManager.GetString("module_21_s", resourceCulture);
            }
        }

        internal static string module_22 {
            get {
                return ResourceManager.GetString("module_22", resourceCulture);
            }
        }
        
        internal static string module_22_s {
            get {
                return ResourceManager.GetString("module_22_s", resourceCulture);
            }
        }
        
        internal static string module_23 {
            get {
                return ResourceManager.GetString("module_23", resourceCulture);
            }
        }
        
        internal static string module_23_s {
            get {
                return ResourceManager.GetString("module_23_s", resourceCulture);
            }
        }

        internal static string module_24 {
            get {
                return ResourceManager.GetString("module_24", resourceCulture);
            }
        }
        
        internal static string module_24_s {
            get {
                return ResourceManager.GetString("module_24_s", resourceCulture);
            }
        }
        
        internal static string module_25 {
            get {
                return ResourceManager.GetString("module_25", resourceCulture);
            }
        }
        
        internal static string module_25_s {
            get {
                return ResourceManager.GetString("module_25_s", resourceCulture);
            }
        }
        
        internal static string module_26 {
            get {
                return ResourceManager.GetString("module_26", resourceCulture);
            }
        }
        
        internal static string module_26_s {
            get {
                return ResourceManager.GetString("module_26_s", resourceCulture);
            }
        }

        internal static string module_27 {
            get {
                return ResourceManager.GetString("module_27", resourceCulture);
            }
        }
        
        internal static string module_27_s {
            get {
                return ResourceManager.GetString("module_27_s", resourceCulture);
            }
        }

        internal static string module_28 {
            get {
                return ResourceManager.GetString("module_28", resourceCulture);
            }
        }
        
        internal static string module_28_s {
            get {
                return ResourceManager.GetString("module_28_s", resourceCulture);
            }
        }
        
        internal static string module_29 {
            get {
                return ResourceManager.GetString("module_29", resourceCulture);
            }
        }
        
        internal static string module_29_s {
            get {
                return ResourceManager.GetString("module_29_s", resourceCulture);
            }
        }

        internal static string module_30 {
            get {
                return ResourceManager.GetString("module_30", resourceCulture);
            }
        }

        internal static string module_30_s {
            get {
                return ResourceManager.GetString("module_30_s", resourceCulture);
            }
        }

        internal static string module_31 {
            get {
                return ResourceManager.GetString("module_31", resourceCulture);
            }
        }
        
        internal static string module_31_s {
            get {
                return ResourceManager.GetString("module_31_s", resourceCulture);
            }
        }
        
        internal static string module_32 {
            get {
                return ResourceManager.GetString("module_32", resourceCulture);
            }
        }
        
        internal static string module_32_s {
            get {
                return ResourceManager.GetString("module_32_s", resourceCulture);
            }
        }

        internal static string module_33 {
            get {
                return ResourceManager.GetString("module_33", resourceCulture);
            }
        }
        
        internal static string module_33_s {
            get {
                return ResourceManager.GetString("module_33_s", resourceCulture);
            }
        }

        internal static string module_34 {
            get {
                return ResourceManager.GetString("module_34", resourceCulture);
            }
        }

        internal static string module_34_s {
            get {
                return ResourceManager.GetString("module_34_s", resourceCulture);
            }
        }

        internal static string module_35 {
            get {
                return ResourceManager.GetString("module_35", resourceCulture);
            }
        }
        
        internal static string module_35_s {
            get {
                return ResourceManager.GetString("module_35_s", resourceCulture);
            }
        }

        internal static string module_36 {
            get {
                return ResourceManager.GetString("module_36", resourceCulture);
            }
        }
        
        internal static string module_36_s {
            get {
                return ResourceManager.GetString("module_36_s", resourceCulture);
            }
        }
        
        internal static string module_37 {
            get {
                return ResourceManager.GetString("module_37", resourceCulture);
            }
        }
        
        internal static string module_37_s {
            get {
                return ResourceManager.GetString("module_37_s", resourceCulture);
            }
        }

        internal static string module_38 {
            get {
                return ResourceManager.GetString("module_38", resourceCulture);
            }
        }
        
        internal static string module_38_s {
            get {
                return ResourceManager.GetString("module_38_s", resourceCulture);
            }
        }

        internal static string module_39 {
            get {
                return ResourceManager.GetString("module_39", resourceCulture);
            }
        }
        
        internal static string module_39_s {
            get {
                return ResourceManager.GetString("module_39_s", resourceCulture);
            }
        }
        
        internal static string module_40 {
            get {
                return ResourceManager.GetString("module_40", resourceCulture);
            }
        }
        
        internal static string module_40_s {
            get {
                return ResourceManager.GetString("module_40_s", resourceCulture);
            }
        }

        internal static string module_41 {
            get {
                return ResourceManager.GetString("module_41", resourceCulture);
            }
        }
        
        internal static string module_41_s {
            get {
                return ResourceManager.GetString("module_41_s", resourceCulture);
            }
        }

        internal static string module_42 {
            get {
                return ResourceManager.GetString("module_42", resourceCulture);
            }
        }
        
        internal static string module_42_s {
            get {
                return ResourceManager.GetString("module_42_s", resourceCulture);
            }
        }
        
        internal static string module_43 {
            get {
                return ResourceManager.GetString("module_43", resourceCulture);
            }
        }
        
        internal static string module_43_s {
            get {
                return ResourceManager.GetString("module_43_s", resourceCulture);
            }
        }

        internal static string module_44 {
            get {
                return ResourceManager.GetString("module_44", resourceCulture);
            }
        }
        
        internal static string module_44_s {
            get {
                return ResourceManager.GetString("module_44_s", resourceCulture);
            }
        }
        
        internal static string module_45 {
            get {
                return ResourceManager.GetString("module_45", resourceCulture);
            }
        }
        
        internal static string module_45_s {
            get {
                return ResourceManager.GetString("module_45_s", resourceCulture);
            }
        }

        internal static string module_49 {
            get {
                return ResourceManager.GetString("module_49", resourceCulture);
            }
        }
        
        internal static string module_49_s {
            get {
                return ResourceManager.GetString("module_49_s", resourceCulture);
            }
        }
        
        internal static string module_50 {
            get {
                return ResourceManager.GetString("module_50", resourceCulture);
            }
        }
        
        internal static string module_50_s {
            get {
                return ResourceManager.GetString("module_50_s", resourceCulture);
            }
        }
        
        internal static string module_51 {
            get {
                return ResourceManager.GetString("module_51", resourceCulture);
            }
        }
        
        internal static string module_51_s {
            get {
                return ResourceManager.GetString("module_51_s", resourceCulture);
            }
        }

        internal static string module_63 {
            get {
                return ResourceManager.GetString("module_63", resourceCulture);
            }
        }
        
        internal static string module_63_s {
            get {
                return ResourceManager.GetString("module_63_s", resourceCulture);
            }
        }
        
        internal static string module_64 {
            get {
                return ResourceManager.GetString("module_64", resourceCulture);
            }
        }
        
        internal static string module_64_s {
            get {
                return ResourceManager.GetString("module_64_s", resourceCulture);
            }
        }
        
        internal static string module_65 {
            get {
                return ResourceManager.GetString("module_65", resourceCulture);
            }
        }
        
        internal static string module_65_s {
            get {
                return ResourceManager.GetString("module_65_s", resourceCulture);
            }
        }
        
        internal static string module_66 {
            get {
                return ResourceManager.GetString("module_66", resourceCulture);
            }
        }
        
        internal static string module_66_s {
            get {
                return ResourceManager.GetString("module_66_s", resourceCulture);
            }
        }
        
        internal static string module_67 {
            get {
                return ResourceManager.GetString("module_67", resourceCulture);
            }
        }
        
        internal static string module_67_s {
            get {
                return ResourceManager.GetString("module_67_s", resourceCulture);
            }
        }
        
        internal static string module_68 {
            get {
                return ResourceManager.GetString("module_68", resourceCulture);
            }
        }
        
        internal static string module_68_s {
            get {
                return ResourceManager.GetString("module_68_s", resourceCulture);
            }
        }
        
        internal static string module_69 {
            get {
                return ResourceManager.GetString("module_69", resourceCulture);
            }
        }
        
        internal static string module_69_s {
            get {
                return ResourceManager.GetString("module_69_s", resourceCulture);
            }
        }
        
        internal static string module_70 {
            get {
                return ResourceManager.GetString("module_70", resourceCulture);
            }
        }
        
        internal static string module_70_s {
            get {
                return ResourceManager.GetString("module_70_s", resourceCulture);
            }
        }
        
        internal static string module_71 {
            get {
                return ResourceManager.GetString("module_71", resourceCulture);
            }
        }
        
        internal static string module_71_s {
            get {
                return ResourceManager.GetString("module_71_s", resourceCulture);
            }
        }
        
        internal static string module_72 {
            get {
                return ResourceManager.GetString("module_72", resourceCulture);
            }
        }
        
        internal static string module_72_s {
            get {
                return ResourceManager.GetString("module_72_s", resourceCulture);
            }
        }
        
        internal static string module_73 {
            get {
                return ResourceManager.GetString("module_73", resourceCulture);
            }
        }
        
        internal static string module_73_s {
            get {
                return ResourceManager.GetString("module_73_s", resourceCulture);
            }
        }
        
        internal static string module_74 {
            get {
                return ResourceManager.GetString("module_74", resourceCulture);
            }
        }
        
        internal static string module_74_s {
            get {
                return ResourceManager.GetString("module_74_s", resourceCulture);
            }
        }
        
        internal static string module_75 {
            get {
                return ResourceManager.GetString("module_75", resourceCulture);
            }
        }
        
        internal static string module_75_s {
            get {
                return ResourceManager.GetString("module_75_s", resourceCulture);
            }
        }

        internal static string module_Unknown {
            get {
                return ResourceManager.GetString("module_Unknown", resourceCulture);
            }
        }
        
        internal static string module_Unknown_s {
            get {
                return ResourceManager.GetString("module_Unknown_s", resourceCulture);
            }
        }
    }
}
