/*
 * Keeps per-device CoE object metadata: a cache of data type, access and name keyed by object
 * address, and a list of named categories with one selected. GetCombinedInfo reads the cache
 * first. On a miss it asks the info service for the object and entry descriptions and caches what
 * it builds. The cache and categories can be written to or read from an XML file checked against
 * an embedded schema, or kept in the shared XML registry under a key built from the device's
 * vendor and product IDs. Loading either replaces the current state or merges into it, and each
 * load path sets the selected category again afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.CO;
using static Jalvador.CommunicationsLibrary.ETHERCAT.CoE;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
  /// <summary>
  /// Equality and hashing cover the selected category, the cache and the categories; the info
  /// service is not compared.
  /// </summary>
  internal class EtherCAT_CoE_Info : NotifyPropertyChangedBase
  {
    /// <summary>
    /// A value found in the list becomes the only category with IsSelected set. A value not in the
    /// list, including null, is stored and notified but leaves every flag as it was.
    /// </summary>
    public virtual Category_t SelectedCategory
    {
      get { return _selectedCategory; }
      set
      {
        if (_selectedCategory != value)
        {
          _selectedCategory = value;
          NotifyPropertyChanged("SelectedCategory");
          if (_categories != null && _categories.Contains(value))
          {
            foreach (Category_t c in _categories)
              c.IsSelected = (c == value);
          }
        }
      }
    }

    public ObservableCollectionEx<Category_t> Categories
    {
      get { return _categories; }
    }

    /// <summary>
    /// Clones are stored, so later changes to the caller's categories do not reach this list. Null
    /// or empty input leaves the list empty, and the selected category then becomes null.
    /// </summary>
    public void SetCategories(IEnumerable<Category_t> categories)
    {
      _categories.Clear();
      if (categories != null && categories.Any())
      {
        foreach (Category_t c in categories)
          _categories.Add(c.Clone());
      }
      UpdateSelectedCategory();
    }

    public EtherCAT_CoE_InfoService InfoService { get; private set; }

    /// <summary>
    /// Prefers the first category already flagged IsSelected and falls back to the first item; an
    /// empty list gives null. For example, flags false, true, false select the second category.
    /// </summary>
    private void UpdateSelectedCategory()
    {
      SelectedCategory = _categories.FirstOrDefault(c => c.IsSelected) ?? _categories.FirstOrDefault();
    }

    private ObservableCollectionEx<Category_t> _categories = new ObservableCollectionEx<Category_t>();

    /// <summary>
    /// The new dictionary holds the same CustomInfo references as the source, while the categories
    /// are cloned through SetCategories.
    /// </summary>
    public EtherCAT_CoE_Info(EtherCAT_CoE_Info info)
    {
      if (info == null)
        throw new ArgumentNullException("info");
      InfoService = info.InfoService;
      _customInfos = new Dictionary<Object_t, CustomInfo>(info._customInfos);
      SetCategories(info.Categories);
    }

    public EtherCAT_CoE_Info(EtherCAT_CoE_InfoService infoService)
    {
      if (infoService == null)
        throw new ArgumentNullException("infoService");
      InfoService = infoService;
      _customInfos = new Dictionary<Object_t, CustomInfo>();
    }

    /// <summary>
    /// Runs once for all instances, so every load shares one reader configuration and its schema.
    /// </summary>
    static EtherCAT_CoE_Info()
    {
      _xws = new XmlWriterSettings();
      _xrs = new XmlReaderSettings();
      InitXml();
    }

    public void Reset()
    {
      _customInfos.Clear();
      SetCategories(null);
    }

    /// <summary>
    /// Both cache accessors lock on the dictionary itself. This one returns null for an unknown
    /// address.
    /// </summary>
    public CustomInfo GetCustomInfo(Object_t address)
    {
      lock (_customInfos)
        return (_customInfos.ContainsKey(address)) ? _customInfos[address] : null;
    }

    /// <summary>
    /// Replaces any entry already stored for this address.
    /// </summary>
    public void SetCustomInfo(Object_t address, DataType dataType, Access? access, string name)
    {
      lock (_customInfos)
        _customInfos[address] = new CustomInfo(dataType, access, name);
    }

    /// <summary>
    /// A cached entry always wins. Otherwise the object and entry descriptions are fetched inside
    /// ExecuteInContext with the given context. If either description is null, nothing is cached
    /// and null is returned, so the next call tries the lookup again.
    /// </summary>
    public CustomInfo GetCombinedInfo(Object_t address, ICommunicationsContext context = null)
    {
      CustomInfo customInfo = GetCustomInfo(address);

      if (customInfo == null)
      {
        EtherCAT_CoE_InfoService.ExecuteInContext(context, (oc) =>
          {
            ObjectInfo oi = InfoService.GetObjectInfo(address.Index, oc);
            if (oi != null)
            {
              EntryInfo ei = InfoService.GetEntryInfo(address.Index, address.SubIndex, oc);
              if (ei != null)
              {
                // The object name is used only for an object whose MaxSubIndex is 0. For example,
                // MaxSubIndex 3 takes the entry's Data string instead, and a null object name also
                // falls back to Data.
                string name = ((oi != null && oi.MaxSubIndex == 0) ? oi.Name : null) ?? ei.Data;
                customInfo = new CustomInfo(ei.DataType, ei.Access, name);
                SetCustomInfo(address, ei.DataType, ei.Access, name);
              }
            }
          });
      }

      return customInfo;
    }

    /// <summary>
    /// Describes one address. Two instances are equal when data type, access and name all match.
    /// </summary>
    internal class CustomInfo : IEquatable<CustomInfo>
    {
      public DataType DataType { get; set; }
      public Access? Access { get; set; }
      public string Name { get; set; }

      public CustomInfo(DataType dataType, Access? access, string name)
      {
        DataType = dataType;
        Access = access;
        Name = name;
      }

      public override bool Equals(object obj)
      {
        if (ReferenceEquals(this, obj))
          return true;

        CustomInfo ci = obj as CustomInfo;
        if (ci == null)
          return false;

        return (DataType == ci.DataType && Access == ci.Access && Name == ci.Name);
      }

      public override int GetHashCode()
      {
        // A null Access and a null Name each contribute 0 to the hash.
        return DataType.GetHashCode() ^ Access.GetHashCode() ^ ((Name == null) ? 0 : Name.GetHashCode());
      }

      /// <summary>
      /// object.Equals deals with null on either side before it calls the override.
      /// </summary>
      public static bool operator ==(CustomInfo left, CustomInfo right)
      {
        return object.Equals(left, right);
      }

      public static bool operator !=(CustomInfo left, CustomInfo right)
      {
        return !object.Equals(left, right);
      }

      bool IEquatable<CustomInfo>.Equals(CustomInfo other)
      {
        return Equals(other);
      }
    }

    /// <summary>
    /// The cache and the categories are compared in enumeration order, so the same content in a
    /// different order counts as unequal.
    /// </summary>
    public override bool Equals(object obj)
    {
      if (ReferenceEquals(this, obj))
        return true;

      EtherCAT_CoE_Info other = obj as EtherCAT_CoE_Info;
      if (other == null)
        return false;

      ObservableCollectionEx<Category_t> otherCategories = other._categories;

      return _selectedCategory == other._selectedCategory
        && _customInfos.SequenceEqual(other._customInfos)
        && (((_categories == null) && (otherCategories == null)) || ((_categories != null) && (otherCategories != null) && _categories.SequenceEqual(otherCategories)));
    }

    /// <summary>
    /// Because XOR ignores order, the cache and category terms stay the same however the items are
    /// ordered.
    /// </summary>
    public override int GetHashCode()
    {
      return ((_selectedCategory == null) ? 0 : _selectedCategory.GetHashCode())
        ^ (_customInfos.Aggregate(0, (s, ci) => s ^ ci.Key.Index.GetHashCode() ^ ci.Key.SubIndex.GetHashCode() ^ ci.Value.GetHashCode()))
        ^ ((_categories == null) ? 0 : _categories.Aggregate(0, (s, c) => s ^ c.GetHashCode()));
    }

    private Dictionary<Object_t, CustomInfo> _customInfos;
    private Category_t _selectedCategory;

    private static XmlWriterSettings _xws;
    private static XmlReaderSettings _xrs;

    /// <summary>
    /// Indentation only affects files written by SaveToFile. DTDs are parsed, but with a null
    /// resolver no external resources are fetched. The schema stream is read from a manifest
    /// resource of this assembly.
    /// </summary>
    private static void InitXml()
    {
      _xws.Indent = true;
      ParameterRepository.PrepareXmlSettingsForSchemaValidation(_xrs);
      _xrs.DtdProcessing = DtdProcessing.Parse;
      _xrs.XmlResolver = null;
      using (Stream strm = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("Jalvador.PlugIns.ModuleEtherCAT.XMLData.DriveData.EtherCAT.CoEInfo.xsd"))
        ParameterRepository.AddSchemaToXmlSettings(_xrs, strm);
    }

    private const string _keyCoEInfoTemplate = "CoEInfo_{0}_{1}";

    /// <summary>
    /// For example, vendor 2 and product 7 give "CoEInfo_2_7". A null result when there is no
    /// device makes SaveToContent and LoadFromContent stop early.
    /// </summary>
    public string ConstructCoEInfoName()
    {
      EtherCATDevice device = InfoService.Device;
      return (device != null) ? string.Format(_keyCoEInfoTemplate, device.VendorID, device.ProductID) : null;
    }

    /// <summary>
    /// An empty cache or an empty category list is written as a null array. A null Access is
    /// written as 0 with AccessSpecified false, which FromSerialization reads back as null.
    /// </summary>
    private CoEInfo_t ToSerialization()
    {
      return new CoEInfo_t()
      {
        ObjectInfos = _customInfos.Any() ?
          _customInfos
            .Select(customInfo => new { isi = customInfo.Key, customInfo })
            .Select(a => new { a, ci = a.customInfo.Value })
            .Select(a => new { a, hasAccess = (a.ci.Access != null) })
            .Select(a => new ObjectInfo_t()
            {
              Index = a.a.a.isi.Index,
              SubIndex = a.a.a.isi.SubIndex,
              DataType = (int)a.a.ci.DataType,
              Access = a.hasAccess ? (int)a.a.ci.Access.Value : 0,
              AccessSpecified = a.hasAccess,
              Name = a.a.ci.Name
            }
          )
          .ToArray()
        : null,
        Categories = ((_categories != null) && _categories.Any()) ? _categories.ToArray() : null
      };
    }

    /// <summary>
    /// Without merge, the cache is cleared and the categories are replaced. With merge, incoming
    /// entries overwrite cached ones at the same address, and categories are combined by name.
    /// </summary>
    private void FromSerialization(CoEInfo_t CoEInfo, bool merge)
    {
      if (!merge) _customInfos.Clear();

      ObjectInfo_t[] objectInfos = CoEInfo.ObjectInfos;
      if (objectInfos != null)
      {
        foreach (ObjectInfo_t oi in objectInfos)
        {
          // Relies on a conversion from ObjectInfo_t to Object_t.
          Object_t isi = oi;
          int dataType = oi.DataType;
          Access? access = (oi.AccessSpecified) ? (Access?)oi.Access : null;
          SetCustomInfo(isi, (DataType)dataType, access, oi.Name);
        }
      }

      Category_t[] categories = CoEInfo.Categories;

      {
        if (merge)
        {
          if (categories != null)
          {
            foreach (Category_t yoCategory in categories)
            {
              // A category with the same name is replaced at the same position only when the
              // incoming one has objects. If the existing one also has objects, the replacement
              // holds the union, for example A,B with B,C gives A,B,C; otherwise it is a clone of
              // the incoming one. A category with an unknown name is appended as a clone.
              Category_t category = _categories.FirstOrDefault(c => c.Name == yoCategory.Name);
              if (category != null)
              {
                Object_t[] objects = category.Objects;
                Object_t[] yoObjects = yoCategory.Objects;
                if ((yoObjects != null) && yoObjects.Any())
                {
                  int index = _categories.IndexOf(category);
                  _categories.RemoveAt(index);
                  if ((objects != null) && objects.Any())
                  {
                    Object_t[] newObjects = objects.Union(yoObjects).Distinct().ToArray();
                    _categories.Insert(index, new Category_t() { Name = category.Name, IsSelected = category.IsSelected, Objects = newObjects });
                  }
                  else
                  {
                    _categories.Insert(index, yoCategory.Clone());
                  }
                }
              }
              else
              {
                _categories.Add(yoCategory.Clone());
              }
            }
            // The selection is recomputed only when incoming categories were present.
            UpdateSelectedCategory();
          }
        }
        else
        {
          SetCategories(categories);
        }
      }
    }

    /// <summary>
    /// Any failure is logged and not rethrown, so callers get no error signal.
    /// </summary>
    public void SaveToFile(string fileName)
    {
      try
      {
        CoEInfo_t CoEInfo = ToSerialization();
        if (CoEInfo != null)
        {
          using (XmlWriter xw = XmlWriter.Create(fileName, _xws))
            ParameterRepository.SerializeToXMLWriter(xw, CoEInfo);
        }
      }
      catch (Exception exc)
      {
        Logger.LogMessage(LogMessageType.Error, exc.Message);
      }
    }

    /// <summary>
    /// Serializes into an in-memory document and stores its root under the device key. A failure is
    /// logged, and the registry is left unchanged when the exception comes before SetXmlContent.
    /// </summary>
    public void SaveToContent()
    {
      try
      {
        string contentName = ConstructCoEInfoName();
        if (contentName == null) return;
        CoEInfo_t CoEInfo = this.ToSerialization();
        XmlRegistry xmlRegistry = MPSingletons.MainWindow.XmlRegistry;
        if (CoEInfo != null)
        {
          XDocument xDocument = new XDocument();
          using (XmlWriter xw = xDocument.CreateWriter())
            ParameterRepository.SerializeToXMLWriter(xw, CoEInfo);
          xmlRegistry.SetXmlContent(contentName, xDocument.Root);
        }
        else
        {
          xmlRegistry.RemoveXmlContent(contentName);
        }
      }
      catch (Exception exc)
      {
        Logger.LogMessage(LogMessageType.Error, exc.Message);
      }
    }

    /// <summary>
    /// Uses the CoE info path from the device template and replaces the current state. Without such
    /// a path, the state is cleared.
    /// </summary>
    public void LoadDeviceDefault()
    {
      string deviceDefaultCoEInfoPath = (InfoService.Device != null && InfoService.Device.Template != null) ? InfoService.Device.Template.CoEInfoPath : null;
      if (!string.IsNullOrEmpty(deviceDefaultCoEInfoPath))
        LoadFromFile(deviceDefaultCoEInfoPath, false);
      else
        Reset();
    }

    public void LoadFromFile(string fileName, bool merge)
    {
      try
      {
        // A relative path is resolved against the drive data folder.
        string fullFileName = Path.IsPathRooted(fileName) ? fileName : Path.Combine(ParameterRepository.FullXMLDataDriveDataFolder, fileName);
        CoEInfo_t CoEInfo;
        Jalvador.SharedLibrary.ParameterRepository.DeserializeFromXMLFile(fullFileName, _xrs, out CoEInfo);
        FromSerialization(CoEInfo, merge);
      }
      catch (Exception exc)
      {
        Logger.LogMessage(LogMessageType.Error, exc.Message);
      }
    }

    /// <summary>
    /// Returns true only after the content was found and deserialized. It returns false when there
    /// is no device key, no stored content, no child element, or when an exception is logged.
    /// </summary>
    public bool LoadFromContent()
    {
      try
      {
        string contentName = ConstructCoEInfoName();
        if (contentName == null) return false;
        XmlRegistry xmlRegistry = MPSingletons.MainWindow.XmlRegistry;
        XElement xContent = xmlRegistry.FindXmlContent(contentName);
        if (xContent == null) return false;
        // The first child element of the stored content is taken as the serialized CoE info.
        XElement xCoEInfo = xContent.Elements().FirstOrDefault();
        if (xCoEInfo == null) return false;
        using (XmlReader xr = xCoEInfo.CreateReader())
        {
          CoEInfo_t CoEInfo;
          ParameterRepository.DeserializeFromXMLReader(xr, out CoEInfo);
          FromSerialization(CoEInfo, false);
        }
        return true;
      }
      catch (Exception exc)
      {
        Logger.LogMessage(LogMessageType.Error, exc.Message);
        return false;
      }
    }
  }
}
