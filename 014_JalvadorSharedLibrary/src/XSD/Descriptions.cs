/*
 * XML-serializable description content. anyDescription_t holds either an "html" element, read into
 * xhtmlDescription_t, or a "text" element read as a plain string; the element name picks the type
 * of Item. xhtmlDescription_t keeps all of its child elements as raw XmlElement nodes, with no
 * schema of their own.
 */
using System.Xml.Serialization;

namespace Jalvador.SharedLibrary.XSD {
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="belladex:refschemas")]
    public partial class xhtmlDescription_t {
        
        /// <summary>
        /// Raw child elements in document order; null when the html element has no children.
        /// </summary>
        private System.Xml.XmlElement[] anyField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement[] Any {
            get {
                return this.anyField;
            }
            set {
                this.anyField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="belladex:refschemas")]
    public partial class anyDescription_t {
        
        /// <summary>
        /// Holds an xhtmlDescription_t or a string, or null when neither element is present.
        /// </summary>
        private object itemField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("html", typeof(xhtmlDescription_t))]
        [System.Xml.Serialization.XmlElementAttribute("text", typeof(string))]
        public object Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
    }
}
