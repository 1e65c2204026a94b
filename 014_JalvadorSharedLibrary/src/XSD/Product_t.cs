using System.Xml.Serialization;

namespace Jalvador.SharedLibrary.XSD {
    /// <summary>
    /// A product of a vendor's template in a devices catalogue (for example the EtherCAT
    /// VendorsAndProducts.xml): the product code the template applies to.
    /// </summary>
    [System.SerializableAttribute()]
    public partial class Product_t {

        /// <summary>The product code.</summary>
        [XmlAttribute]
        public uint ID { get; set; }

        /// <summary>The product's name, as the catalogue gives it.</summary>
        [XmlAttribute]
        public string Name { get; set; }
    }
}
