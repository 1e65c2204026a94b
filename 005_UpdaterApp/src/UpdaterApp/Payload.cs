/*
 * Strongly typed accessor for the UpdaterApp.Payload resources in this assembly. A ResourceManager
 * created on first use looks up each embedded binary by name, and the properties return it as a
 * byte array, honouring Culture when it is set.
 */
namespace UpdaterApp {
    [System.Diagnostics.DebuggerNonUserCode()]
    internal class Payload {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        

        internal Payload() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                // Created lazily on the first property read and reused after that.
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("UpdaterApp.Payload", typeof(Payload).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                // Null by default, in which case ResourceManager lookups use the current UI
                // culture.
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static byte[] HMIClientZIP {
            get {
                // GetObject returns null when no resource has this name, and the cast then yields
                // null instead of throwing.
                object obj = ResourceManager.GetObject("HMIClientZIP", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] HMIStartupEXE {
            get {
                object obj = ResourceManager.GetObject("HMIStartupEXE", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] TGIPatch {
            get {
                object obj = ResourceManager.GetObject("TGIPatch", resourceCulture);
                return ((byte[])(obj));
            }
        }
    }
}
