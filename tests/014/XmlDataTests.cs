/*
 * Checks that the shipped XML data files, the embedded XSD schemas and the serializer classes
 * agree. Schemas builds validating reader settings from embedded schema resources, and Read
 * deserializes through a reader made with them. RoundTrip serializes an object and reads it back
 * through that reader, so any class that writes something its schema rejects fails the test. The
 * tests cover the data files beside the built assembly, an enum's written names, round trips of
 * the controller, module and drive types, and the refusal of an unknown element.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using Jalvador.SharedLibrary.XSD;
using Xunit;

namespace Jalvador.Tests.P014
{
    /// <summary>
    /// The XMLData files and embedded schemas the shared library's readers load. ParameterRepository itself
    /// does not load under Mono (its image cache is a WPF type), so each read is done as its reader does it:
    /// the same embedded schemas in one reader settings object, errors fatal, then XmlSerializer.
    /// </summary>
    public class XmlDataTests
    {
        /// <summary>
        /// Each resource argument is appended to this prefix to name an embedded resource; a wrong
        /// name gives a null stream, and the schema read then fails.
        /// </summary>
        private const string Prefix = "Jalvador.SharedLibrary.XMLData.";
        /// <summary>
        /// The layout file's elements are in this namespace, so Descendants must use qualified
        /// names: a bare "Group" would match nothing, and Assert.All over an empty sequence passes.
        /// </summary>
        private static readonly XNamespace Layout = "belladex:axisparameterslayout";
        /// <summary>
        /// The data files are read from an XMLData folder next to the built assembly, not from
        /// embedded resources, so they must be present in the output folder.
        /// </summary>
        private static readonly string _folder = Path.Combine(Path.GetDirectoryName(typeof(Axes_t).Assembly.Location), "XMLData");

        private static XmlReaderSettings Schemas(params string[] resources)
        {
            var settings = new XmlReaderSettings { ValidationType = ValidationType.Schema };
            // Only errors throw, and the exception comes out of whichever read is under way, so a
            // validation failure fails the test at that read.
            settings.ValidationEventHandler += (o, e) => { if (e.Severity == XmlSeverityType.Error) throw e.Exception; };
            // Every listed schema goes into the one schema set that the reader validates against.
            foreach (var resource in resources)
                using (var stream = typeof(Axes_t).Assembly.GetManifestResourceStream(Prefix + resource))
                    settings.Schemas.Add(XmlSchema.Read(stream, null));
            return settings;
        }

        private static T Read<T>(TextReader text, XmlReaderSettings settings)
        {
            // Deserialize pulls each node through the validating reader, so the whole document is
            // checked before the object is returned.
            using (var reader = XmlReader.Create(text, settings))
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
        }

        /// <summary>
        /// Writing is not validated; the check happens only when the text is read back.
        /// </summary>
        private static T RoundTrip<T>(T data, XmlReaderSettings settings)
        {
            var text = new StringWriter();
            // A StringWriter writes UTF-16 text; reading it back through a StringReader keeps it
            // as text, so no bytes are decoded.
            new XmlSerializer(typeof(T)).Serialize(text, data);
            return Read<T>(new StringReader(text.ToString()), settings);
        }

        [Fact]
        public void ShippedDataFilesValidateAndGiveWhatTheirReadersLookUp()
        {
            // axisDataHelper: AxisData\Axes.xml
            var axes = Read<Axes_t>(File.OpenText(Path.Combine(_folder, "AxisData", "Axes.xml")), Schemas("AxisData.AxisData.xsd"));
            // Axes.xml must hold an axis with ID 0 and no axis selection.
            Assert.Contains(axes.Axis, a => a.ID == 0 && a.AxisSelectType == axisSelect_t.None);

            // AxisParametersLayout.Instance: AxisParametersLayout\AxisParametersLayout.xml
            // (validated only: the class's static constructor reads the layout through ParameterRepository)
            XDocument layout;
            using (var reader = XmlReader.Create(Path.Combine(_folder, "AxisParametersLayout", "AxisParametersLayout.xml"), Schemas("AxisParametersLayout.AxisParametersLayout.xsd")))
                layout = XDocument.Load(reader);
            // Every Group must have at least one Param somewhere below it.
            Assert.All(layout.Descendants(Layout + "Group"), g => Assert.NotEmpty(g.Descendants(Layout + "Param")));
            Assert.Contains(layout.Descendants(Layout + "Param"), p => (string)p.Attribute("Name") == "ATYPE");

            // FeaturesHelper: the embedded feature list
            using (var xml = typeof(Axes_t).Assembly.GetManifestResourceStream(Prefix + "ControllerFirmware.controller_firmware.xml"))
            {
                var features = Read<Features>(new StreamReader(xml), Schemas("ControllerFirmware.controller_firmware.xsd"));
                // A feature with no version entries would also pass, because All is true on an
                // empty list.
                Assert.Contains(features.Feature, f => f.Name == "IOMAP_Supported" && f.Version.All(v => !v.MaxSpecified));
            }
        }

        [Fact]
        public void SerialLineTypeIsWrittenAndReadAsItsOwnWiring()
        {
            var serializer = new XmlSerializer(typeof(serialLine_t));
            var text = new StringWriter();
            // The enum member is written as its XML name, not as its C# identifier.
            serializer.Serialize(text, serialLine_t.RS_485_4_wire);
            Assert.Contains(">RS-485, 4 wire<", text.ToString());
            // Changing only the text selects the other member, so reading also goes by the XML
            // name.
            Assert.Equal(serialLine_t.RS_485_2_wire, serializer.Deserialize(new StringReader(text.ToString().Replace("4 wire", "2 wire"))));
        }

        [Fact]
        public void ControllerModuleAndDriveSchemasTakeWhatTheirClassesWrite()
        {
            // One geometry object is shared by the static-data and module round trips.
            var geometry = new geometry_t { Parts = new[] { new offset_t { X = 1, Y = 2 } } };

            // staticDataHelper, dynamicDataHelper and moduleDataHelper each add the common definitions and the diagram schema.
            var staticData = RoundTrip(new controllerStaticData_t { Name = "C", NameSpecified = true, Geometry = geometry, GeometrySpecified = true, IO = new ioConfig_t(), IOSpecified = true, Communications = new communicationsConfig_t() },
                Schemas("ControllerData.Common.ControllerDefsCommon.xsd", "RefSchemas.DiagramData.xsd", "ControllerData.Static.ProductData.xsd"));
            // Y was set from the integer 2 and reads back as 2.0 after the round trip.
            Assert.Equal(2.0, staticData.Geometry.Parts[0].Y);
            // Only the ID is set and nothing is asserted, so this step checks only that the result
            // validates and deserializes.
            RoundTrip(new controllerDynamicData_t { ID = 7, IDSpecified = true },
                Schemas("ControllerData.Common.ControllerDefsCommon.xsd", "RefSchemas.DiagramData.xsd", "ControllerData.Dynamic.MC_FILE.xsd"));
            var modules = RoundTrip(new Modules_t { Module = new[] { new Modules_t.Module_t { ID = 3, IDSpecified = true, Geometry = geometry, GeometrySpecified = true } } },
                Schemas("RefSchemas.DiagramData.xsd", "ControllerData.Common.ControllerDefsCommon.xsd", "ControllerData.Modules.ModuleData.xsd"));
            Assert.Equal(3, modules.Module[0].ID);

            // driveDataHelper
            var driveSchemas = Schemas("RefSchemas.DiagramData.xsd", "RefSchemas.Descriptions.xsd", "DriveData.UnifiedDriveData.xsd");
            // The parameter's Item holds an intValue_t whose range is min 0 to max 9, with a
            // default of 1.
            var drive = RoundTrip(new driveData_t
            {
                Name = "D",
                parameters = new[] { new deviceParameter_t { number = 5, description = new anyDescription_t { Item = "text" }, dataType = paramDataType_t.@int, Item = new intValue_t { min = 0, max = 9, @default = 1 } } },
            }, driveSchemas);
            // The number field is unsigned, so the expected value is written as 5u.
            Assert.Equal(5u, drive.parameters[0].number);

            // An element the class does not have is refused, as ParameterRepository's handler refuses it.
            Assert.ThrowsAny<Exception>(() => Read<controllerStaticData_t>(new StringReader(
                "<Controller xmlns='triomotion:controllers:staticData'><Colour xmlns='triomotion:controllers:commonData'>red</Colour></Controller>"),
                Schemas("ControllerData.Common.ControllerDefsCommon.xsd", "RefSchemas.DiagramData.xsd", "ControllerData.Static.ProductData.xsd")));
        }
    }
}
