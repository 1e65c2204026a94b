namespace Jalvador.SharedLibrary.XSD {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="triomotion:controllers:dynamicData")]
    [System.Xml.Serialization.XmlRootAttribute("Controller", Namespace="triomotion:controllers:dynamicData", IsNullable=false)]
    public partial class controllerDynamicData_t : baseController_t {
    }
}
