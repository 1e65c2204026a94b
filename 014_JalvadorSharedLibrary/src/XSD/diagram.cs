/*
 * XML-serializable data classes for diagram layout, in one shared namespace. geometry_t holds a
 * list of offset parts and a list of named connectors, each connector with its own offset, while
 * size_t carries a width and a height. Each property only reads or writes its backing field, with
 * no checks, so any double value, including negative ones, is written and read back as given.
 * Element names follow the property names.
 */
using System.Xml.Serialization;

namespace Jalvador.SharedLibrary.XSD {
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="belladex:diagramData")]
    public partial class size_t {
        
        /// <summary>
        /// Width and Height are separate elements; their units are whatever the diagram data uses.
        /// </summary>
        private double widthField;
        
        private double heightField;
        
        /// <remarks/>
        public double Width {
            get {
                return this.widthField;
            }
            set {
                this.widthField = value;
            }
        }
        
        /// <remarks/>
        public double Height {
            get {
                return this.heightField;
            }
            set {
                this.heightField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="belladex:diagramData")]
    public partial class offset_t {
        
        /// <summary>
        /// X and Y pair up as one position; the same type serves as a part of a geometry and as a
        /// connector's position.
        /// </summary>
        private double xField;
        
        private double yField;
        
        /// <remarks/>
        public double X {
            get {
                return this.xField;
            }
            set {
                this.xField = value;
            }
        }
        
        /// <remarks/>
        public double Y {
            get {
                return this.yField;
            }
            set {
                this.yField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="belladex:diagramData")]
    public partial class connectorInfo_t {
        
        /// <summary>
        /// Name is null when the element is missing; nothing here enforces that names are unique
        /// within a geometry.
        /// </summary>
        private string nameField;
        
        /// <summary>
        /// Null when no Offset element is present.
        /// </summary>
        private offset_t offsetField;
        
        /// <remarks/>
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        /// <remarks/>
        public offset_t Offset {
            get {
                return this.offsetField;
            }
            set {
                this.offsetField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="belladex:diagramData")]
    public partial class geometry_t {
        
        /// <summary>
        /// Written as a Parts wrapper element with one Part child per entry; because IsNullable is
        /// false, null entries are not written.
        /// </summary>
        private offset_t[] partsField;
        
        /// <summary>
        /// Written as a Connectors wrapper with one Connector child per entry, following the same
        /// rule for null entries as Parts.
        /// </summary>
        private connectorInfo_t[] connectorsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("Part", IsNullable=false)]
        public offset_t[] Parts {
            get {
                return this.partsField;
            }
            set {
                this.partsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("Connector", IsNullable=false)]
        public connectorInfo_t[] Connectors {
            get {
                return this.connectorsField;
            }
            set {
                this.connectorsField = value;
            }
        }
    }
}
