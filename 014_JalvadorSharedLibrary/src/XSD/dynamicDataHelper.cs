/*
 * Builds one schema-validating XmlReaderSettings when the type is first used, loading three
 * embedded schemas into it. ReadControllerData then reuses those settings to read a controller
 * dynamic-data XML file into a controllerDynamicData_t.
 */
namespace Jalvador.SharedLibrary.XSD {
    using Jalvador.SharedLibrary;

    using System.Reflection;

    using System.Xml;
    using System.IO;

    public static class dynamicDataHelper {

        /// <summary>
        /// Filled once by the static constructor and shared by every ReadControllerData call.
        /// </summary>
        private static XmlReaderSettings _xrs;


        static dynamicDataHelper() {
            _xrs = new XmlReaderSettings();
            ParameterRepository.PrepareXmlSettingsForSchemaValidation(_xrs);
            // DTDs in the input are parsed instead of prohibited, which is the XmlReaderSettings
            // default.
            _xrs.DtdProcessing = DtdProcessing.Parse;
            // Resource names must match the embedded names exactly, or GetManifestResourceStream
            // returns null.
            Assembly a = typeof(controllerStaticData_t).Assembly;
            using (Stream s = a.GetManifestResourceStream("Jalvador.SharedLibrary.XMLData.ControllerData.Common.ControllerDefsCommon.xsd")) {
                ParameterRepository.AddSchemaToXmlSettings(_xrs, s);
            }
            using (Stream s = a.GetManifestResourceStream("Jalvador.SharedLibrary.XMLData.RefSchemas.DiagramData.xsd")) {
                ParameterRepository.AddSchemaToXmlSettings(_xrs, s);
            }
            using (Stream s = a.GetManifestResourceStream("Jalvador.SharedLibrary.XMLData.ControllerData.Dynamic.MC_FILE.xsd")) {
                ParameterRepository.AddSchemaToXmlSettings(_xrs, s);
            }
        }


        public static void ReadControllerData(string fileName, out controllerDynamicData_t dynamicData) {
            ParameterRepository.DeserializeFromXMLFile<controllerDynamicData_t>(fileName, _xrs , out dynamicData);
        }
    }
}
