/*
 * Reads a controller's static product data from an XML file into controllerStaticData_t, which
 * adds a Communications section to baseController_t. staticDataHelper builds one reader
 * configuration in its static constructor, with three schemas from embedded resources and DTD
 * parsing enabled. Every ReadControllerData call reuses that configuration.
 */
using System;
using System.Reflection;
using System.Xml;

namespace Jalvador.SharedLibrary.XSD {
	#region controller XML interface
	//======================================================================
	// controller XML interface.
	//======================================================================

	[System.Serializable]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="triomotion:controllers:staticData")]
	[System.Xml.Serialization.XmlRootAttribute("Controller", Namespace="triomotion:controllers:staticData", IsNullable=false)]
	public class controllerStaticData_t : baseController_t {
		public communicationsConfig_t Communications { get; set; }
	}

	public static class staticDataHelper {
		static XmlReaderSettings _xrs;

		static staticDataHelper() {
			_xrs = new XmlReaderSettings();
			ParameterRepository.PrepareXmlSettingsForSchemaValidation(_xrs);
			// Set after the shared preparation call, so this value replaces any DTD setting that
			// call leaves in place.
			_xrs.DtdProcessing = DtdProcessing.Parse;

			var _assembly = typeof(XSD.controllerStaticData_t).Assembly;

			// Schemas are added in this order, common definitions first, and each stream is closed
			// once it has been added.
			using (var _descriptionStream = _assembly.GetManifestResourceStream("Jalvador.SharedLibrary.XMLData.ControllerData.Common.ControllerDefsCommon.xsd")) {
				ParameterRepository.AddSchemaToXmlSettings(_xrs, _descriptionStream);
			}
			using (var _descriptionStream = _assembly.GetManifestResourceStream("Jalvador.SharedLibrary.XMLData.RefSchemas.DiagramData.xsd")) {
				ParameterRepository.AddSchemaToXmlSettings(_xrs, _descriptionStream);
			}
			using (var stream = _assembly.GetManifestResourceStream("Jalvador.SharedLibrary.XMLData.ControllerData.Static.ProductData.xsd")) {
				ParameterRepository.AddSchemaToXmlSettings(_xrs, stream);
			}
		}

		public static void ReadControllerData(string fileName, out controllerStaticData_t driveData) {
			// Passes the shared settings rather than a schema name, so all three schemas apply to
			// every file read.
			ParameterRepository.DeserializeFromXMLFile(fileName, _xrs, out driveData);
		}
	}

	#endregion
}
