/*
 * Loads a table of named firmware features, each with one or more version ranges, from XML
 * embedded in the assembly. It answers whether a given firmware version supports a named feature.
 * The static constructor reads and schema-validates the data once, on first use of FeaturesHelper,
 * and IsFeatureSupported then searches the stored result.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace Jalvador.SharedLibrary.XSD {
	#region controller firmware XML interface
	//======================================================================
	// controller firmware XML interface.
	//======================================================================

	[System.Serializable]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "triomotion:firmware:features")]
	[System.Xml.Serialization.XmlRootAttribute(Namespace = "triomotion:firmware:features", IsNullable = false)]
	public class Features {

		[System.Xml.Serialization.XmlElementAttribute("Feature")]
		public feature_t[] Feature { get; set; }
	}

	[System.Serializable]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "triomotion:firmware:features")]
	public class feature_t {

		public string Description { get; set; }

		[System.Xml.Serialization.XmlElementAttribute("Version")]
		public versionRange_t[] Version { get; set; }

		[System.Xml.Serialization.XmlAttributeAttribute(DataType = "Name")]
		public string Name { get; set; }
	}

	[System.Serializable]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "triomotion:firmware:features")]
	public class versionRange_t {

		[System.Xml.Serialization.XmlAttributeAttribute()]
		public decimal Min { get; set; }

		[System.Xml.Serialization.XmlAttributeAttribute()]
		public decimal Max { get; set; }

		/// <summary>
		/// False means the Max attribute was absent, which IsFeatureSupported treats as a range
		/// with no upper end.
		/// </summary>
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool MaxSpecified { get; set; }
	}

	public static class FeaturesHelper {
		static Features _features;

		/// <summary>
		/// Runs once before the first member access. If loading throws, the type fails to
		/// initialize and every later call throws too.
		/// </summary>
		static FeaturesHelper() {
			var _assembly = typeof(XSD.FeaturesHelper).Assembly;
			using (var _xmlStream = _assembly.GetManifestResourceStream("Jalvador.SharedLibrary.XMLData.ControllerFirmware.controller_firmware.xml")) {
				var _xrs = new XmlReaderSettings();
				using (var _xsdStream = _assembly.GetManifestResourceStream("Jalvador.SharedLibrary.XMLData.ControllerFirmware.controller_firmware.xsd")) {
					// The settings are prepared before the schema is added, and the schema stream
					// is disposed when this block ends, before the document is read.
					ParameterRepository.PrepareXmlSettingsForSchemaValidation(_xrs);
					ParameterRepository.AddSchemaToXmlSettings(_xrs, _xsdStream);
				}
				ParameterRepository.DeserializeFromXMLStream(_xmlStream, _xrs, out _features);
			}
		}

		public static bool IsFeatureSupported(string featureName, double version) {
			// Names are compared with ==, so matching is exact and case-sensitive; an unknown name
			// returns false.
			var feature = _features.Feature.FirstOrDefault(f => f.Name == featureName);
			if (feature == null)
				return false;
			// The double-to-decimal cast keeps at most 15 significant digits, so 2.1 becomes 2.1m
			// and compares equal to a Min of 2.1 read from XML.
			var v = (decimal)version;
			// One matching range is enough, and both ends are inclusive. With ranges 1.0 to 1.5
			// and 2.0 with no Max, version 1.7 fails and 2.3 passes.
			return feature.Version.Any(ver => ver.Min <= v && (!ver.MaxSpecified || ver.Max >= v));
		}
	}

	#endregion
}
