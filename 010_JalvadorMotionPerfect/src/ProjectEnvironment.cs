/*
 * Writes the software version and controller firmware details into project XML, and keeps
 * controller details loaded from XML for later saves. SaveAsXml prefers live data from
 * Project.Controller. When there is none, it writes back the Controller element that LoadFromXml
 * stored earlier. Assigning a different Project discards that stored element, so details from a
 * loaded file never sit alongside a new project.
 */
using Jalvador.SharedLibrary;
using System.Xml;
using Collections = System.Collections.Generic;
using System.Linq;

namespace Jalvador.MotionPerfect
{
  public class ProjectEnvironment : NotifyPropertyChangedBase
  {
    #region Constants

    /// <summary>
    /// Element and attribute names shared by SaveAsXml and LoadControllerInfo, so what is written
    /// can be found again on load.
    /// </summary>
    internal const string _keySoftware = "Software";
    internal const string _keySoftwareVersion = "SoftwareVersion";
    internal const string _keyController = "Controller";
    internal const string _keyControllerVersion = "ControllerVersion";
    internal const string _keyControllerFPGAVersion = "ControllerFPGAVersion";
    internal const string _keyModules = "Modules";
    internal const string _keyModule = "Module";
    internal const string _keyModuleId = "ModuleId";
    internal const string _keyFPGAVersion = "FPGAVersion";

    #endregion Constants

    #region Variables

    private Project _project;
    /// <summary>
    /// Deep copy of the last loaded Controller element; it is written out only when there is no
    /// live controller.
    /// </summary>
    private XmlElement _xmlNode;

    #endregion Variables

    #region Properties

    public Project Project
    {
      get { return _project; }
      // The setter only does anything when the value changes. Constructing with a null project
      // therefore leaves everything at its defaults.
      private set { if (_project != value) { _project = value; NotifyPropertyChanged("Project"); InvalidateInfo(); } }
    }

    private XmlElement XmlNode
    {
      get { return _xmlNode; }
      set { if (_xmlNode != value) { _xmlNode = value; NotifyPropertyChanged("XmlNode"); } }
    }

    #endregion Properties
    
    #region Constructors
    
    public ProjectEnvironment(Project project)
    {
      this.Project = project;
    }
    
    #endregion Constructors
    
    #region Interface

    private void InvalidateInfo()
    {
      XmlNode = null;
    }
    
    /// <summary>
    /// Writes sibling elements into whatever element the caller has open: Software always, then
    /// either the live Controller, the stored node, or nothing. Modules is omitted when the module
    /// list is null, but written empty when the list has no modules.
    /// </summary>
    public void SaveAsXml(XmlWriter sw)
    {
      sw.WriteStartElement(_keySoftware);
      sw.WriteAttributeString(_keySoftwareVersion, VersionInfo.FileVersion);
      sw.WriteEndElement();

      if (Project != null && Project.Controller != null)
      {
        Controller cont = Project.Controller;

        sw.WriteStartElement(_keyController);
        sw.WriteAttributeString(_keyControllerVersion, cont.FirmwareVersion.ToString());
        sw.WriteAttributeString(_keyControllerFPGAVersion, cont.VersionFPGA);

        Collections.IEnumerable<ControllerModule> mods = cont.Modules;
        if (mods != null)
        {
          sw.WriteStartElement(_keyModules);
          foreach (ControllerModule mod in mods)
          {
            sw.WriteStartElement(_keyModule);
            sw.WriteAttributeString(_keyModuleId, mod.Id.ToString());
            sw.WriteAttributeString(_keyFPGAVersion, mod.VersionFPGA);
            sw.WriteEndElement();
          }
          sw.WriteEndElement();
        }

        sw.WriteEndElement();
      }
      else if(XmlNode != null)
      {
        XmlNode.WriteTo(sw);
      }
    }

    public void LoadFromXml(XmlElement element)
    {
      InvalidateInfo();
      // The result is null when the element has no Controller child, which clears any earlier
      // stored node.
      XmlNode = LoadControllerInfo(element);
    }

    /// <summary>
    /// The name match ignores case and the first match wins. CloneNode(true) makes a deep copy, so
    /// the stored node does not depend on the source document.
    /// </summary>
    private XmlElement LoadControllerInfo(XmlElement element)
    {
      foreach(XmlElement child in element.ChildNodes.OfType<XmlElement>())
      {
        if(string.Compare(child.Name, _keyController, true) == 0)
          return child.CloneNode(true) as XmlElement;
      }

      return null;
    }

    #endregion Interface
  }
}
