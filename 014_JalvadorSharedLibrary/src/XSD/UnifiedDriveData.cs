/*
 * Defines XML-serializable classes for drive parameter data in the schema namespace named on each
 * XmlType attribute, plus a static reader that deserializes such files with schema validation.
 * Each class keeps one private field per property and has no logic, so XmlSerializer maps elements
 * and attributes onto them directly. DefaultValue attributes keep values equal to their defaults
 * out of written XML, and the constructors set the fields to those same defaults. driveDataHelper
 * builds a single XmlReaderSettings with three embedded schemas in its static constructor and
 * reuses it for every Read call.
 */
using System.Xml.Serialization;
namespace Jalvador.SharedLibrary.XSD {
/// <summary>
/// Describes one device parameter: its identifying numbers, name and description, data type, a
/// value held in Item as one of several element types, units, and access and visibility flags.
/// </summary>
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="triomotion:driveparams:unified")]
public class deviceParameter_t {
    
    private uint groupField;
    
    private uint numberField;
    
    private uint indexField;
    
    private string nameField;
    
    private anyDescription_t descriptionField;
    
    private paramDataType_t dataTypeField;
    
    private object itemField;
    
    private string unitsField;
    
    private int setInPhaseField;
    
    private bool setInPhaseFieldSpecified;
    
    private readWriteAccess_t accessField;
    
    private bool visibleField;
    
    private bool showableField;
    
    private bool requiresResetField;
    
    private deviceParameterType_t typeField;
    
    /// <summary>
    /// group and index carry DefaultValue 0, so XmlSerializer leaves them out when they are 0;
    /// number has no DefaultValue and is written even when 0.
    /// </summary>
    [System.ComponentModel.DefaultValueAttribute(typeof(uint), "0")]
    public uint group {
        get {
            return this.groupField;
        }
        set {
            this.groupField = value;
        }
    }
    
    public uint number {
        get {
            return this.numberField;
        }
        set {
            this.numberField = value;
        }
    }
    
    [System.ComponentModel.DefaultValueAttribute(typeof(uint), "0")]
    public uint index {
        get {
            return this.indexField;
        }
        set {
            this.indexField = value;
        }
    }
    
    public string name {
        get {
            return this.nameField;
        }
        set {
            this.nameField = value;
        }
    }
    
    public anyDescription_t description {
        get {
            return this.descriptionField;
        }
        set {
            this.descriptionField = value;
        }
    }
    
    /// <summary>
    /// dataType defaults to uint both here and in the constructor. The two must match, or a value
    /// omitted on write would read back as the constructor value rather than the attribute default.
    /// </summary>
    [System.ComponentModel.DefaultValueAttribute(paramDataType_t.@uint)]
    public paramDataType_t dataType {
        get {
            return this.dataTypeField;
        }
        set {
            this.dataTypeField = value;
        }
    }
    
    /// <summary>
    /// When writing, XmlSerializer picks the element name from Item's runtime type; when reading,
    /// it picks the type from the element name. Assigning a type not listed here makes
    /// serialization fail.
    /// </summary>
    [System.Xml.Serialization.XmlElementAttribute("byteValue", typeof(byteValue_t))]
    [System.Xml.Serialization.XmlElementAttribute("ulongValue", typeof(ulongValue_t))]
    [System.Xml.Serialization.XmlElementAttribute("enumList", typeof(enumList_t))]
    [System.Xml.Serialization.XmlElementAttribute("intList", typeof(intList_t))]
    [System.Xml.Serialization.XmlElementAttribute("stringList", typeof(stringList_t))]
    [System.Xml.Serialization.XmlElementAttribute("sbyteValue", typeof(sbyteValue_t))]
    [System.Xml.Serialization.XmlElementAttribute("shortValue", typeof(shortValue_t))]
    [System.Xml.Serialization.XmlElementAttribute("ushortValue", typeof(ushortValue_t))]
    [System.Xml.Serialization.XmlElementAttribute("intValue", typeof(intValue_t))]
    [System.Xml.Serialization.XmlElementAttribute("uintValue", typeof(uintValue_t))]
    [System.Xml.Serialization.XmlElementAttribute("longValue", typeof(longValue_t))]
    public object Item {
        get {
            return this.itemField;
        }
        set {
            this.itemField = value;
        }
    }
    
    public string units {
        get {
            return this.unitsField;
        }
        set {
            this.unitsField = value;
        }
    }
    
    /// <summary>
    /// setInPhase is written only when setInPhaseSpecified is true, and reading a setInPhase
    /// element sets that flag to true; this is the XmlSerializer Specified pattern for an optional
    /// int.
    /// </summary>
    public int setInPhase {
        get {
            return this.setInPhaseField;
        }
        set {
            this.setInPhaseField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool setInPhaseSpecified {
        get {
            return this.setInPhaseFieldSpecified;
        }
        set {
            this.setInPhaseFieldSpecified = value;
        }
    }
    
    /// <summary>
    /// access defaults to none, and the three bool flags below default to false; all of these are
    /// omitted on write when they equal their defaults.
    /// </summary>
    [System.ComponentModel.DefaultValueAttribute(readWriteAccess_t.none)]
    public readWriteAccess_t access {
        get {
            return this.accessField;
        }
        set {
            this.accessField = value;
        }
    }
    
    [System.ComponentModel.DefaultValueAttribute(false)]
    public bool visible {
        get {
            return this.visibleField;
        }
        set {
            this.visibleField = value;
        }
    }
    
    [System.ComponentModel.DefaultValueAttribute(false)]
    public bool showable {
        get {
            return this.showableField;
        }
        set {
            this.showableField = value;
        }
    }
    
    [System.ComponentModel.DefaultValueAttribute(false)]
    public bool requiresReset {
        get {
            return this.requiresResetField;
        }
        set {
            this.requiresResetField = value;
        }
    }
    
    /// <summary>
    /// Written as an XML attribute rather than an element, and omitted when it equals parameter.
    /// </summary>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(deviceParameterType_t.parameter)]
    public deviceParameterType_t type {
        get {
            return this.typeField;
        }
        set {
            this.typeField = value;
        }
    }

    /// <summary>
    /// Sets the same values named in the DefaultValue attributes. The serializer skips absent
    /// elements, which leaves these constructor values in place.
    /// </summary>
    public deviceParameter_t() {
        this.groupField = ((uint)(0));
        this.indexField = ((uint)(0));
        this.dataTypeField = paramDataType_t.@uint;
        this.accessField = readWriteAccess_t.none;
        this.visibleField = false;
        this.showableField = false;
        this.typeField = deviceParameterType_t.parameter;
        this.requiresResetField = false;
    }
}

/// <summary>
/// Pairs a parameter number with a pattern string; nothing in these classes interprets the pattern.
/// </summary>
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="triomotion:driveparams:unified")]
public class driveCheck_t {
    
    private uint parameterNumberField;
    
    private string checkPatternField;
    
    public uint parameterNumber {
        get {
            return this.parameterNumberField;
        }
        set {
            this.parameterNumberField = value;
        }
    }
    
    public string checkPattern {
        get {
            return this.checkPatternField;
        }
        set {
            this.checkPatternField = value;
        }
    }
    
}

}

namespace Jalvador.SharedLibrary.XSD {
/// <summary>
/// Wraps one driveCheck_t as its check element.
/// </summary>
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="triomotion:driveparams:unified")]
public class driveChecks_t {
    
    private driveCheck_t checkField;
    
    public driveCheck_t check {
        get {
            return this.checkField;
        }
        set {
            this.checkField = value;
        }
    }
}

}

namespace Jalvador.SharedLibrary.XSD {
/// <summary>
/// One operating mode: the element text is the bool value, and an optional default attribute marks
/// it.
/// </summary>
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="triomotion:driveparams:unified")]
public class driveOperatingMode_t {
    
    private bool defaultField;
    
    private bool valueField;
    
    [System.ComponentModel.DefaultValueAttribute(false)]
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public bool @default {
        get {
            return this.defaultField;
        }
        set {
            this.defaultField = value;
        }
    }
    
    /// <summary>
    /// XmlText maps the element content, so the text must be a valid XML boolean such as true,
    /// false, 1 or 0.
    /// </summary>
    [System.Xml.Serialization.XmlTextAttribute()]
    public bool Value {
        get {
            return this.valueField;
        }
        set {
            this.valueField = value;
        }
    }

    public driveOperatingMode_t() {
        this.defaultField = false;
    }
}

/// <summary>
/// Groups the position, velocity and torque mode entries; an absent element leaves its property
/// null.
/// </summary>
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="triomotion:driveparams:unified")]
public class driveOperatingModes_t {
    
    private driveOperatingMode_t modePositionField;
    
    private driveOperatingMode_t modeVelocityField;
    
    private driveOperatingMode_t modeTorqueField;
    
    public driveOperatingMode_t modePosition {
        get {
            return this.modePositionField;
        }
        set {
            this.modePositionField = value;
        }
    }
    
    public driveOperatingMode_t modeVelocity {
        get {
            return this.modeVelocityField;
        }
        set {
            this.modeVelocityField = value;
        }
    }
    
    public driveOperatingMode_t modeTorque {
        get {
           return this.modeTorqueField; }
        set {
           this.modeTorqueField = value; }
    }
}

}

namespace Jalvador.SharedLibrary.XSD {
/// <summary>
/// An integer x and y pair, serialized as two child elements.
/// </summary>
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="triomotion:driveparams:unified")]
public class intPoint_t {
    
    private int xField;
    
    private int yField;
    
    public int x {
        get {
            return this.xField;
        }
        set {
            this.xField = value;
        }
    }
    
    public int y {
        get {
            return this.yField;
        }
        set {
            this.yField = value;
        }
    }
}
}

namespace Jalvador.SharedLibrary.XSD {
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;
using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Schema;
using System.Reflection;
using System.Xml.Serialization;

  public static class driveDataHelper
  {
    /// <summary>
    /// Runs once before the first Read. It first applies the shared preparation from
    /// ParameterRepository, then sets DTD handling, then adds the three embedded schemas.
    /// </summary>
    static driveDataHelper()
      {
      _xrs = new XmlReaderSettings();
      ParameterRepository.PrepareXmlSettingsForSchemaValidation(_xrs);
      // DTDs are parsed, but with XmlResolver null no external resource is fetched, so validation
      // uses only the embedded schemas added below.
      _xrs.DtdProcessing = DtdProcessing.Parse;
      _xrs.XmlResolver = null;
      // If this static constructor throws, every later use of driveDataHelper throws
      // TypeInitializationException.
      using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("Jalvador.SharedLibrary.XMLData.RefSchemas.DiagramData.xsd"))
        {
        ParameterRepository.AddSchemaToXmlSettings(_xrs, s);
        }
      using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("Jalvador.SharedLibrary.XMLData.RefSchemas.Descriptions.xsd"))
        {
        ParameterRepository.AddSchemaToXmlSettings(_xrs, s);
        }
      using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("Jalvador.SharedLibrary.XMLData.DriveData.UnifiedDriveData.xsd"))
        {
        ParameterRepository.AddSchemaToXmlSettings(_xrs, s);
        }
      }
    
    
    /// <summary>
    /// T must derive from deviceData_t. The same shared settings are passed on each call, so every
    /// file is checked against the same schemas.
    /// </summary>
    public static void Read<T>(string fileName, out T driveData) where T : deviceData_t
      {
      ParameterRepository.DeserializeFromXMLFile<T>(fileName, _xrs, out driveData);
      }
    
    /// <summary>
    /// Assigned only in the static constructor and then shared by all reads.
    /// </summary>
    private static XmlReaderSettings _xrs;
    }
}
