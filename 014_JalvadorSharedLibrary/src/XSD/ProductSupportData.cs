/*
 * Maps per-controller module lists from XML into Modules_t and looks up one module by controller
 * id and module id. moduleDataHelper configures reader settings with three schemas once.
 * GetModuleByType then loads each controller's file from the data folder on first request and
 * keeps the result in a dictionary keyed by controller id. A lookup that finds no file, no list or
 * no matching module returns a shared placeholder module instead of null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;


namespace Jalvador.SharedLibrary.XSD {
	#region modules XML interface
	//======================================================================
	// modules XML interface.
	//======================================================================

	[System.Serializable]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "triomotion:controllers:moduleData")]
	[System.Xml.Serialization.XmlRootAttribute("Modules", Namespace = "triomotion:controllers:moduleData", IsNullable = false)]
	public class Modules_t {
		[System.Xml.Serialization.XmlElementAttribute("Module")]
		public Module_t[] Module { get; set; }

		[System.Serializable]
		[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "triomotion:controllers:moduleData")]
		public class Module_t {
			/// <summary>
			/// Each ...Specified flag tells XmlSerializer whether to write its paired member and is
			/// set on read when that element was present; while the flag is false, the value is
			/// left out.
			/// </summary>
			[System.Xml.Serialization.XmlIgnoreAttribute]
			public bool IDSpecified { get; set; }

			public int ID { get; set; }

			[System.Xml.Serialization.XmlIgnoreAttribute]
			public bool ProductNumberSpecified { get; set; }

			public int ProductNumber { get; set; }

			[System.Xml.Serialization.XmlIgnoreAttribute]
			public bool DescriptionSpecified { get; set; }

			public string Description { get; set; }

			[System.Xml.Serialization.XmlIgnoreAttribute]
			public bool ShortDescriptionSpecified { get; set; }

			public string ShortDescription { get; set; }

			[System.Xml.Serialization.XmlElementAttribute("AnalogueInputs")]
			public AnalogueInputs_t[] AnalogueInputs { get; set; }

			[System.Xml.Serialization.XmlIgnoreAttribute]
			public bool AnalogueInputsSpecified { get; set; }

			[System.Xml.Serialization.XmlIgnoreAttribute]
			public bool GeometrySpecified { get; set; }

			public geometry_t Geometry { get; set; }

			/// <summary>
			/// Written as an AxisTypes element holding one ID element per value.
			/// </summary>
			[System.Xml.Serialization.XmlArrayItemAttribute("ID", IsNullable = false)]
			public int[] AxisTypes { get; set; }

			[System.Xml.Serialization.XmlIgnoreAttribute]
			public bool AxisTypesSpecified { get; set; }

			[System.Xml.Serialization.XmlIgnoreAttribute]
			public bool SLM_ASICsSpecified { get; set; }

			[System.ComponentModel.DefaultValueAttribute(0)]
			public int SLM_ASICs { get; set; }

			[System.Xml.Serialization.XmlIgnoreAttribute]
			public bool ControlsDrivesSpecified { get; set; }

			[System.ComponentModel.DefaultValueAttribute(false)]
			public bool ControlsDrives { get; set; }

			/// <summary>
			/// These starting values equal the DefaultValue attributes on SLM_ASICs and
			/// ControlsDrives.
			/// </summary>
			public Module_t() {
				this.SLM_ASICs = 0;
				this.ControlsDrives = false;
			}

			[System.Serializable]
			[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "triomotion:controllers:moduleData")]
			public class AnalogueInputs_t {
				public int Count { get; set; }

				[System.Xml.Serialization.XmlIgnoreAttribute]
				public bool CountSpecified { get; set; }

				public analogueInput_t Type { get; set; }

				[System.Xml.Serialization.XmlIgnoreAttribute]
				public bool TypeSpecified { get; set; }

				public analogueInputGroup_t Group { get; set; }

				[System.Xml.Serialization.XmlIgnoreAttribute]
				public bool GroupSpecified { get; set; }
			}
		}
	}

	public static class moduleDataHelper {
		static XmlReaderSettings _xrs;
		/// <summary>
		/// Returned for every failed lookup. It is one shared instance, so a change a caller makes
		/// to it shows up in every later fallback.
		/// </summary>
		static Modules_t.Module_t _unknownModule;
		/// <summary>
		/// Keyed by controller id. A null value records a failed load, so that file is not tried
		/// again.
		/// </summary>
		static Dictionary<int, Modules_t> _dictModules;

		static moduleDataHelper() {
			_xrs = new XmlReaderSettings();
			_unknownModule = new Modules_t.Module_t { ID = -1, Description = "Unknown", ShortDescription = "?" };
			_dictModules = new Dictionary<int, Modules_t>();
			ParameterRepository.PrepareXmlSettingsForSchemaValidation(_xrs);
			// Set after the preparation call, so parsing DTDs is the setting the reader ends up
			// with.
			_xrs.DtdProcessing = DtdProcessing.Parse;

			var _assembly = typeof(XSD.controllerStaticData_t).Assembly;

			using (var _descriptionStream = _assembly.GetManifestResourceStream("Jalvador.SharedLibrary.XMLData.RefSchemas.DiagramData.xsd")) {
				ParameterRepository.AddSchemaToXmlSettings(_xrs, _descriptionStream);
			}
			using (var _descriptionStream = _assembly.GetManifestResourceStream("Jalvador.SharedLibrary.XMLData.ControllerData.Common.ControllerDefsCommon.xsd")) {
				ParameterRepository.AddSchemaToXmlSettings(_xrs, _descriptionStream);
			}
			using (var _descriptionStream = _assembly.GetManifestResourceStream("Jalvador.SharedLibrary.XMLData.ControllerData.Modules.ModuleData.xsd")) {
				ParameterRepository.AddSchemaToXmlSettings(_xrs, _descriptionStream);
			}
		}

		/// <summary>
		/// Exposes the live cache itself, including null entries for failed loads, so changes made
		/// through it affect later lookups.
		/// </summary>
		public static Dictionary<int, Modules_t> DictModules {
			get { return _dictModules; }
		}

		public static Modules_t.Module_t GetModuleByType(int cid, int mid) {
			Modules_t mods;

			// A cached null counts as present, so a controller whose file failed to load goes
			// straight to the fallback.
			if (_dictModules.ContainsKey(cid))
				mods = _dictModules[cid];
			else {
				try {
					// The file name comes from the controller id: cid 5 reads
					// ControllerData\Modules\Modules_5.xml under FullXMLDataFolder.
					ParameterRepository.DeserializeFromXMLFile(Path.Combine(ParameterRepository.FullXMLDataFolder, string.Format(@"ControllerData\Modules\Modules_{0}.xml", cid)), _xrs, out mods);
				}
				catch (Exception) {
					// Any exception, such as from a missing or invalid file, ends here and is
					// cached as null.
					mods = null;
				}

				_dictModules[cid] = mods;
			}

			// Each null step falls through to the placeholder. For mid 12 with no module whose ID
			// is 12, the caller gets the module with ID -1 and description Unknown.
			var modules = mods == null ? null : mods.Module;
			var mod = modules == null ? null : modules.FirstOrDefault(m => m.ID == mid);
			if (mod == null)
				mod = _unknownModule;
			return mod;
		}
	}

	#endregion
}
