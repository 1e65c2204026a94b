/*
 * Reads vendor and product catalogs for the EtherCAT plug-in: vendors hold templates, and
 * templates hold images, a CoE info path, a series, products and geometry. One XmlReaderSettings
 * instance is built once in the static constructor. It is loaded with the shared DiagramData
 * schema and this assembly's VendorsAndProducts schema, then reused by both read methods. Both
 * methods hand deserialization and validation to ParameterRepository.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;
using Product_t = Jalvador.SharedLibrary.XSD.Product_t;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    /* VendorsAndProducts hierarchy */
    [XmlRoot("Vendors", Namespace = "belladex:device:ethercat:vendors_and_products")]
    public class Vendors_t
    {
        /// <summary>
        /// XmlElement without a wrapper puts each &lt;Vendor&gt; directly under &lt;Vendors&gt;,
        /// unlike the wrapped Products list in Template_t.
        /// </summary>
        [XmlElement("Vendor")]
        public Vendor_t[] Vendors { get; set; }
    }

    [XmlType(Namespace = "belladex:device:ethercat:vendors_and_products")]
    public class Vendor_t
    {
        [XmlAttribute]
        public uint ID { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlElement("Template")]
        public Template_t[] Templates { get; set; }
    }

    [XmlType(Namespace = "belladex:device:ethercat:vendors_and_products")]
    public class Template_t
    {
        [XmlAttribute]
        public string ID { get; set; }

        public string SmallImagePath { get; set; }

        public string BigImagePath { get; set; }

        public string CoEInfoPath { get; set; }

        public string Series { get; set; }

        /// <summary>
        /// Products is wrapped: &lt;Products&gt;&lt;Product/&gt;...&lt;/Products&gt;. Product_t
        /// comes from the alias above, which pins it to the SharedLibrary XSD type.
        /// </summary>
        [XmlArrayItem("Product")]
        public Product_t[] Products { get; set; }

        public geometry_t Geometry { get; set; }

    }

    /// <summary>
    /// Helper class to handle the vendors_and_products
    /// </summary>
    public class VendorsAndProductsHelper
    {
        /// <summary>
        /// Static field initializers run before the static constructor body, so _xrs exists when it
        /// is configured below.
        /// </summary>
        private static Type _myType = typeof(VendorsAndProductsHelper);
        private static XmlReaderSettings _xrs = new XmlReaderSettings();

        /// <summary>
        /// Both schemas must be added before the first read. A failed resource load here makes the
        /// type unusable for the rest of the process.
        /// </summary>
        static VendorsAndProductsHelper()
        {
            // Prepare for schema validation via XmlReader
            ParameterRepository.PrepareXmlSettingsForSchemaValidation(_xrs);
            // DiagramData data requires parsing
            _xrs.DtdProcessing = DtdProcessing.Parse;

            // Prepare validation against DiagramData data by adding schema.
            using (Stream stream = typeof(ParameterRepository).Assembly.GetManifestResourceStream("Jalvador.SharedLibrary.XMLData.RefSchemas.DiagramData.xsd"))
            {
                ParameterRepository.AddSchemaToXmlSettings(_xrs, stream);
            }

            // Prepare validation against vendors and products data by adding schema.
            using (Stream stream = _myType.Assembly.GetManifestResourceStream("Jalvador.PlugIns.ModuleEtherCAT.XMLData.DriveData.EtherCAT.VendorsAndProducts.xsd"))
            {
                ParameterRepository.AddSchemaToXmlSettings(_xrs, stream);
            }
        }

        public static void ReadFile(string fileName, out Vendors_t vendorsAndProducts)
        {
            // fileName is a file system path, validated against the same settings used for
            // embedded resources.
            ParameterRepository.DeserializeFromXMLFile(fileName, _xrs, out vendorsAndProducts);
        }

        public static void ReadStream(string streamPath, out Vendors_t vendorsAndProducts)
        {
            // streamPath is a manifest resource name looked up in this plug-in's assembly, not the
            // caller's, and the stream is disposed after deserialization.
            using (Stream stream = _myType.Assembly.GetManifestResourceStream(streamPath))
            {
                ParameterRepository.DeserializeFromXMLStream<Vendors_t>(stream, _xrs, out vendorsAndProducts);
            }
        }
    }
}
