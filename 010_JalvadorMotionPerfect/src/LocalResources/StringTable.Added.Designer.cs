namespace Jalvador.MotionPerfect.LocalResources {
    // Keys the code reads that no other StringTable piece declares.
    public partial class StringTable {
        
        public static string ResetMessageText {
            get {
                return ResourceManager.GetString("ResetMessageText", resourceCulture);
            }
        }
        
        public static string ResetMessage2 {
            get {
                return ResourceManager.GetString("ResetMessage2", resourceCulture);
            }
        }
        
        public static string StrResetFailureTroubleShoot {
            get {
                return ResourceManager.GetString("StrResetFailureTroubleShoot", resourceCulture);
            }
        }
        
        public static string StrUnknown {
            get {
                return ResourceManager.GetString("StrUnknown", resourceCulture);
            }
        }
        
        public static string StrWaitingForReset6 {
            get {
                return ResourceManager.GetString("StrWaitingForReset6", resourceCulture);
            }
        }
    }
}
