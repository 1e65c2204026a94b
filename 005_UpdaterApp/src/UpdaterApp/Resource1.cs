/*
 * Typed access to the UpdaterApp.Resource1 resources of this assembly: the embedded SharpZipLib
 * bytes are read through one resource manager, made on first use, in the culture set in Culture.
 */
namespace UpdaterApp {
    [System.Diagnostics.DebuggerNonUserCode()]
    internal class Resource1 {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        /// Null until set; a null culture makes lookups use the current UI culture.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;
        

        internal Resource1() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                // Made on first read and reused after that.
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("UpdaterApp.Resource1", typeof(Resource1).Assembly);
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
        
        /// <summary>
        /// The bytes of ICSharpCode.SharpZipLib.dll, written to disk and loaded by reflection.
        /// </summary>
        internal static byte[] ICSharpCode_SharpZipLib {
            get {
                // A missing name yields null, which the cast passes on; a value that is not a byte
                // array makes the cast throw.
                object obj = ResourceManager.GetObject("ICSharpCode_SharpZipLib", resourceCulture);
                return ((byte[])(obj));
            }
        }
    }
}
