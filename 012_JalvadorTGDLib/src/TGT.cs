/*
 * Keeps a catalogue of UI component descriptors, the assemblies they come from, enum type
 * descriptors and a UI layout, and stores all of it as XML. ImportAssembly scans an assembly's
 * exported types for classes deriving from Control or ContainerControl. It drops components whose
 * types have disappeared, adds new ones and reloads properties of existing ones. Save writes a TGT
 * root with version attributes, then components grouped by assembly, enum descriptors and the
 * layout. Load reads the same shape back through ReadXmlNode callbacks, then resolves property
 * types and rebuilds the assembly list. LoadingBegin and LoadingEnd bracket import, save and load,
 * with LoadingProgress between them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using System.Xml;

using Jalvador.TGDLib.Properties;

namespace Jalvador.TGDLib {
	public class TGT {
		#region Public API
		public const int VersionMajor = 1;
		public const int VersionMinor = 0;

		// Components
		const string s_KeyComponents = "Components";
		const string s_KeyComponent = "Component";
		const string s_KeyTypeDescriptors = "TypeDescriptors";
		/// <summary>
		/// These attribute names are written on the root by Save and read back by Load; renaming
		/// either stops older files from giving their version.
		/// </summary>
		public const string s_keyVersionMajor = "VerMajor";
		public const string s_keyVersionMinor = "VerMinor";
		public const string s_KeyTGT = "TGT";
		public const string s_XSDNamespace = @"belladex:hmi:tgt";
		public const string IconFolder = "TGT\\Icons";
		
		public TGT() {
		}

		#region Events
		public event EventHandler LoadingBegin;
		public event EventHandler<TGTLoadEventArgs> LoadingProgress;
		public event EventHandler LoadingEnd;
		#endregion

		#region Public properties
		public ObservableCollection<Component> Components {
			get {
				return _components;
			}
		}

		/// <summary>
		/// This is the attribute name written on each Assembly element and matched exactly when
		/// reading, so changing it breaks reading files that were already saved.
		/// </summary>
		const string s_keyAssemblyFullName = "FulName";
		public const string s_keyAssemblies = "Assemblies";
		const string s_keyAssembly = "Assembly";
		const string s_keyComponents = s_KeyComponents;

		public ObservableCollection<string> Assemblies {
			get {
				return _assemblies;
			}
		}
		public ObservableCollection<EnumTypeDescriptor> Enums {
			get { return _enums; }
		}
		public UILayout UILayout {
			get { return _uiLayout; }
		}
		#endregion

		#region Static members
		/// <summary>
		/// A fresh list is built on each access. Index 0, Control, is the type whose assembly
		/// LoadSystemAssemblies imports and whose assembly BaseControlResourceManager reads.
		/// </summary>
		public static List<Type> BaseControlTypes {
			get {
				return new List<Type>() { typeof(Control), typeof(ContainerControl) };
			}
		}

		static ResourceManager _baseControlResourceManager;
		public static ResourceManager BaseControlResourceManager {
			get {
				if (_baseControlResourceManager == null) {
					// The manager is created lazily on first access and cached in the static field
					// for every later call.
					_baseControlResourceManager = new global::System.Resources.ResourceManager("System.Windows.Forms", BaseControlTypes[0].Assembly);
				}
				return _baseControlResourceManager;
			}
		} 
		#endregion

		void RaiseEvent(EventHandler e) {
			if(e != null) {
				e(this, EventArgs.Empty);
			}
		}
		void RaiseEvent(EventHandler<TGTLoadEventArgs> e, double percentage, string message) {
			if(e != null) {
				e(this, new TGTLoadEventArgs(percentage, message));
			}
		}

		#region Public methods
		/// <summary>
		/// LoadFromStream and LoadFromFile call this first, so a load replaces the current content
		/// rather than merging into it.
		/// </summary>
		public void Clear() {
			_assemblies.Clear();
			_components.Clear();
			_enums.Clear();
			_uiLayout.Clear();
		}
		public void New() {
			Clear();
			UpdateUsedAssemblies();
		}


		/// <summary>
		/// When checkForPresense is true, the import is skipped if Assemblies already holds the
		/// exact full name of Control's assembly. Otherwise the assembly is imported with
		/// updateVersion true.
		/// </summary>
		public void LoadSystemAssemblies(bool checkForPresense) {
			var baseControlType = TGT.BaseControlTypes[0];
			if(baseControlType != null) {
				bool skip = false;
				if(checkForPresense) {
					foreach(string s in Assemblies) {
						if(string.Compare(s, baseControlType.Assembly.FullName) == 0) {
							skip = true;
							break;
						}
					}
				}
				if(!skip)
					ImportAssembly(baseControlType.Assembly, TGT.BaseControlResourceManager, true);
			}
		}
		public bool HasAssembly(Assembly asm, bool fullMatch) {
			if(fullMatch) {
				return Assemblies.Contains(asm.FullName);
			} else {
				foreach(string s in Assemblies) {
					var sasm = new AssemblyName(s);
					var nasm = new AssemblyName(asm.FullName);
					if(string.Compare(sasm.Name, nasm.Name) == 0)
						return true;
				}
			}
			return false;
		}
		public void ImportAssembly(Assembly assembly, ResourceManager rm, bool updateVersion) {
			Type[] exportedTypes = null;
			exportedTypes = assembly.GetExportedTypes();
			if(exportedTypes == null)
				return;
			var nAssemblyName = new AssemblyName(assembly.FullName);
			//-------------------------------------
			var removeList = new List<Component>();
			foreach(Component c in Components) {
				bool isMatch = false;
				// With updateVersion, components match by simple assembly name, so entries
				// recorded under another version of the assembly are also pruned and then
				// refreshed below.
				if(!updateVersion)
					isMatch = string.Compare(c.Assembly, assembly.FullName) == 0;
				else {
					AssemblyName cAn = new AssemblyName(c.Assembly);
					isMatch = string.Compare(cAn.Name, nAssemblyName.Name) == 0;
				}
				if(isMatch) {
					bool found = false;
					foreach(Type t in exportedTypes) {
						if(string.Compare(c.TypeName, t.FullName) == 0) {
							found = true;
							break;
						}
					}
					if(!found) {
						removeList.Add(c);
					}
				}
			}
			foreach(Component c in removeList)
				Components.Remove(c);
			//-------------------------------------
			List<string> baseTypes = new List<String>();
			foreach(Type t in BaseControlTypes) {
				baseTypes.Add(t.FullName);
			}

			// Progress is reported before each type as i/step*100. With 4 exported types, the
			// values are 0, 25, 50 and 75.
			var step = exportedTypes.Count();
			var i = 0.0;
			try {
				this.RaiseEvent(LoadingBegin);
				foreach(Type t in exportedTypes) {
					this.RaiseEvent(LoadingProgress, i / step * 100, string.Format("Loading types {0}%", (int)(i / step * 100)));
					i++;
					// Abstract and non-public types are skipped, but they still count toward
					// progress.
					if(t.IsAbstract || !t.IsVisible)
						continue;
					// Walks from the type up through its base types. The first type in the chain
					// whose full name is Control or ContainerControl qualifies it, and the break
					// below ends the walk after that single match.
					for(Type atype = t; atype != null; atype = atype.BaseType) {
						bool match = false;
						foreach(string bt in baseTypes) {
							if(string.Compare(atype.FullName, bt) == 0) {
								match = true;
								break;
							}
						}
						if(match) {
							Component toUpdate = null;
							foreach(Component c in Components) {
								if(string.Compare(c.TypeName, t.FullName) == 0) {

									bool matchF = false;
									if(!updateVersion)
										matchF = string.Compare(c.Assembly, t.Assembly.FullName) == 0;
									else {
										AssemblyName assemblyName = new AssemblyName(c.Assembly);
										matchF = string.Compare(assemblyName.Name, nAssemblyName.Name) == 0;
									}
									if(matchF) {
										toUpdate = c;
										break;
									}
								}
							}
							// A newly found type becomes a component with IsUsed false. An
							// existing match keeps its own state and only reloads its properties
							// from the type.
							if(toUpdate == null) {
								var chold = new Component(this, t, rm);
								chold.IsUsed = false;
								this.Components.Add(chold);
							} else {
								toUpdate.LoadPropertiesFromType(t, rm, updateVersion);
							}
						
							break;
						}
					}
				}
				// This is inside the try, so LoadingEnd is still raised from finally if reflection
				// or enumeration throws.
				this.UpdateUsedAssemblies();
			}
			finally {
				this.RaiseEvent(LoadingEnd);
			}

		}
		/// <summary>
		/// Returns the descriptor whose name matches exactly, or creates and registers a new one.
		/// This keeps at most one descriptor per name among those added here.
		/// </summary>
		public EnumTypeDescriptor RequestEnumTypeDescriptor(string typeName) {
			foreach(EnumTypeDescriptor e in Enums) {
				if(string.Compare(typeName, e.EnumTypeName) == 0)
					return e;
			}
			var retval = new EnumTypeDescriptor(typeName);
			Enums.Add(retval);
			return retval;
		}

		public void UpdatePropertyTypes() {
			foreach(var c in Components) {
				c.UpdatePropertyTypes();
			}
		}

		/// <summary>
		/// Builds the distinct list of assemblies used by components. The stored list is replaced
		/// only when some used assembly is missing from it. For example, stored [A,B] with used [A]
		/// stays [A,B], while used [A,C] becomes [A,C].
		/// </summary>
		public void UpdateUsedAssemblies() {
			var newList = new List<string>();
			foreach(Component c in Components) {
				if(!newList.Contains(c.Assembly))
					newList.Add(c.Assembly);
			}
			bool doUpdate = false;
			foreach(string s in newList) {
				if(!_assemblies.Contains(s)) {
					doUpdate = true;
					break;
				}
			}
			if(doUpdate) {
				this._assemblies.Clear();
				foreach(string s in newList) {
					this._assemblies.Add(s);
				}
			}
		}

		public void Save(string fileName) {
			// FileMode.Create truncates an existing file before writing.
			using(var fs = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite)) {
				using(var writer = new XmlTextWriter(fs, System.Text.Encoding.UTF8)) {
					writer.Formatting = Formatting.Indented;
					writer.Indentation = 4;
					writer.WriteStartDocument();
					this.Save(writer);
					writer.WriteEndDocument();
				}
			}
		}

		public delegate void SaveComponentInXmlDelegate(Component c, XmlWriter sw);
		/// <summary>
		/// Components are grouped by their assembly string and keep their input order within each
		/// group. Each group is written as Assembly (with its name attribute) &gt; Components &gt;
		/// Component. The callback writes the body inside each Component element.
		/// </summary>
		public static void SaveComponentsInXml(IEnumerable<Component> components, XmlWriter sw, TGT.SaveComponentInXmlDelegate saveComponent) {
			var assemblies = new Dictionary<string, List<Component>>();
			foreach(Component c in components) {
				List<Component> cc;
				if(assemblies.TryGetValue(c.Assembly, out cc)) {
					cc.Add(c);
				} else {
					cc = new List<Component>();
					cc.Add(c);
					assemblies[c.Assembly] = cc;
				}
			}
			sw.WriteStartElement(s_keyAssemblies);
			foreach(var kvp in assemblies) {
				sw.WriteStartElement(s_keyAssembly);
				sw.WriteAttributeString(s_keyAssemblyFullName, kvp.Key);
				sw.WriteStartElement(s_keyComponents);
				foreach(var c in kvp.Value) {
					sw.WriteStartElement(s_KeyComponent);
					saveComponent(c, sw);
					sw.WriteEndElement();
				}
				sw.WriteEndElement();//KeyComponents
				sw.WriteEndElement();//KeyAssembly
			}
			sw.WriteEndElement();//Assemblies
		}

		public void Save(XmlWriter x) {

			try {
				this.RaiseEvent(LoadingBegin);
				// The root carries the namespace, but LoadFromStream checks only the element name
				// when reading.
				x.WriteStartElement(s_KeyTGT, s_XSDNamespace);
				x.WriteAttributeString(s_keyVersionMajor, VersionMajor.ToString());
				x.WriteAttributeString(s_keyVersionMinor, VersionMinor.ToString());
				SaveComponentsInXml(Components, x, (c, w) => {
					c.Save(w);
				});
				var step = (double)Enums.Count;
				var i = 0.0;
				x.WriteStartElement(s_KeyTypeDescriptors);
				foreach(EnumTypeDescriptor e in Enums) {
					this.RaiseEvent(LoadingProgress, i / step * 100, string.Format("Saving type descriptors {0}%", (int)(i / step * 100)));
					i++;
					x.WriteStartElement("EnumDescriptor");
					e.Save(x);
					x.WriteEndElement();
				}
				x.WriteEndElement();//TypeDescriptors with TD
				_uiLayout.WriteToXml(x);
				x.WriteEndElement();//TGT with tgt
			} finally {
				this.RaiseEvent(LoadingEnd);
			}
		}
		/// <summary>
		/// OnlyUsed makes Load discard components whose IsUsed is false. All keeps every component.
		/// </summary>
		public enum LoadMode {
			All,
			OnlyUsed
		}
		
		/// <summary>
		/// Any failure, such as a missing file or bad content, is written to the console and
		/// rethrown. The new exception carries the localized load-failed message, with the original
		/// as its inner exception.
		/// </summary>
		public static TGT Load(string fileName, LoadMode loadMode) {
			try {
				using(Stream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read)) {
					var retval = Load(stream, loadMode);
					stream.Close();
					return retval;
				}
			} catch(Exception x) {
				System.Console.Write(x);
				throw new System.Exception(Localizable.StrTGTLoadFailed, x);
			}
		}

		/// <summary>
		/// Same as the static Load, but it fills this instance. Content is cleared before the file
		/// is opened, so a failed open leaves it empty.
		/// </summary>
		public void LoadFromFile(string fileName, LoadMode loadMode) {
			this.Clear();
			try {
				using(Stream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read)) {
					this.LoadFromStream(stream, loadMode);
					stream.Close();
				}
			} catch(Exception x) {
				System.Console.Write(x);
				throw new System.Exception(Localizable.StrTGTLoadFailed, x);
			}
		}

		public static TGT Load(Stream fStream, LoadMode loadMode) {
			var retval = new TGT();
			retval.LoadFromStream(fStream, loadMode);
			return retval;
		}

		public void LoadFromStream(Stream fStream, LoadMode loadMode) {
			this.Clear();
			XmlReaderSettings settings = new XmlReaderSettings();
			settings.IgnoreWhitespace = true;
			using(XmlReader reader = XmlReader.Create(fStream, settings)) {
				// MoveToContent skips the XML declaration, so the name checked here is the root
				// element's. Any root other than TGT throws.
				reader.MoveToContent();
				if(!reader.Name.Equals(TGT.s_KeyTGT)) {
					throw new ApplicationException(Localizable.StrMissingXMLContent + s_KeyTGT);
				}
				this.Load(reader, loadMode);
			}
		}

		public delegate void AddComponentDelegate(Component c);
		
		/// <summary>
		/// Only Assembly children are parsed here; other names are returned as Unknown to
		/// ReadXmlNode.
		/// </summary>
		public static void LoadComponentsFromXml(XmlReader reader, TGT owner, AddComponentDelegate addComponentHandler) {
			reader.ReadXmlNode(null, (r) => {
				switch(r.Name) {
					case s_keyAssembly: {
							ReadComponentAssembly(r, owner, addComponentHandler);
							break;
						}
					default:
						return XmlNodeReadResult.Unknown;
				}
				return XmlNodeReadResult.Parsed;
			});
		}

		static void ReadComponentAssembly(XmlReader reader, TGT owner, AddComponentDelegate addComponentHandler) {
			string assemblyName = null;
			// Component elements rely on the assembly name attribute having been captured. If that
			// name is missing or empty, the first Component throws.
			reader.ReadXmlNode((n, v) => {
				switch(n) {
					case TGT.s_keyAssemblyFullName: {
							assemblyName = v;
							break;
						}
					default:
						return XmlNodeReadResult.Unknown;
				}
				return XmlNodeReadResult.Parsed;
			}, (r) => {
				switch(r.Name) {
					case s_keyComponents: {
							r.ReadXmlNode(null, (rr) => {
								switch(rr.Name) {
									case s_KeyComponent: {
											if(string.IsNullOrEmpty(assemblyName))
												throw new ApplicationException(Localizable.StrAssemblyShouldBeKnown);
											var c = new Component(owner, assemblyName);
											c.Load(rr);
											addComponentHandler(c);
											break;
										}
									default:
										return XmlNodeReadResult.Unknown;
								}
								return XmlNodeReadResult.Parsed;
							});
							break;
						}
					default:
						return XmlNodeReadResult.Unknown;
				}
				return XmlNodeReadResult.Parsed;
			});
		}

		public void Load(XmlReader reader, LoadMode loadMode) {
			// If the root has no version attributes, these defaults of 1 and 0 are used. Values
			// that fail to parse also fall back to 1 and 0.
			int versionMajor = VersionMajor;
			int versionMinor = VersionMinor;
			try {
				this.RaiseEvent(LoadingBegin);
				reader.ReadXmlNode((n, v) => {
					switch(n) {
						case s_keyVersionMajor:
							try {
								versionMajor = int.Parse(v);
							}
							catch(System.FormatException) {
								versionMajor = 1;
							}
							break;
						case s_keyVersionMinor:
							try {
								versionMinor = int.Parse(v);
							} catch(System.FormatException) {
								versionMinor = 0;
							}
							break;
						default:
							return XmlNodeReadResult.Unknown;
					}
					return XmlNodeReadResult.Parsed;
				}, (r) => {
					switch(r.Name) {
						case s_keyAssemblies: {
								this.RaiseEvent(LoadingProgress, 25, Localizable.StrLoadingComponents);
								// In OnlyUsed mode, unused components are still read fully and
								// only then dropped.
								LoadComponentsFromXml(r, this, (c) => {
									if(loadMode != TGT.LoadMode.OnlyUsed || c.IsUsed)
										Components.Add(c);
								});
								break;
							}
						case s_KeyTypeDescriptors: {
								this.RaiseEvent(LoadingProgress, 50, Localizable.StrLoadingTypeDescriptors);
								ReadTypeDescriptorsFromXml(r, versionMajor, versionMinor);
								break;
							}
						case "UILayout": {
								_uiLayout.ReadFromXml(r);
								break;
							}
						default:
							return XmlNodeReadResult.Unknown;
					}
					return XmlNodeReadResult.Parsed;
				});			
				// Runs after every child element is read: property types are resolved against the
				// loaded enum descriptors and the assembly list is rebuilt. Progress is reported
				// at 25, 50 and 90.
				this.RaiseEvent(LoadingProgress, 90, Localizable.StrAnalyzingData);
				this.UpdatePropertyTypes();
				this.UpdateUsedAssemblies();
			} finally {
				this.RaiseEvent(LoadingEnd);
			}
		}

		void ReadTypeDescriptorsFromXml(XmlReader reader, int versionMajor, int versionMinor) {
			// Only major version 1 is handled; for any other major version no enum descriptors are
			// added.
			if(versionMajor == 1) {
				reader.ReadXmlNode(null, (r) => {
					switch(r.Name) {
						case "EnumDescriptor": {
								var aEnum = new EnumTypeDescriptor(r.Value);
								aEnum.Load(r);
								Enums.Add(aEnum);
								break;
							}
						default:
							return XmlNodeReadResult.Unknown;
					}
					return XmlNodeReadResult.Parsed;
				});
			}
		}

		/// <summary>
		/// Removes every component whose assembly string equals the name exactly. It then drops the
		/// name and resyncs the list with the remaining components.
		/// </summary>
		public void RemoveAssembly(string assemblyName) {
			List<Component> removeList = new List<Component>();
			foreach(var c in this.Components) {
				if(string.Compare(assemblyName, c.Assembly) == 0) {
					removeList.Add(c);
				}
			}
			foreach(var c in removeList) {
				this.Components.Remove(c);
			}
			this._assemblies.Remove(assemblyName);
			this.UpdateUsedAssemblies();

		}
		#endregion
		#endregion//Public API

		/// <summary>
		/// Uses an ordinal, case-sensitive match on type name and returns the first match, or null
		/// if there is none. GetProperty and GetEvent both rely on it.
		/// </summary>
		public Component FindComponent(string typeName) {
			foreach(Component c in _components) {
				if(string.CompareOrdinal(c.TypeName, typeName) == 0)
					return c;
			}
			return null;
		}
		public Property GetProperty(string componentType, string propertyName, bool bindableOnly) {
			var cc = FindComponent(componentType);
			if(cc != null)
				return cc.GetProperty(propertyName, true, bindableOnly);
			return null;
		}
		public Event GetEvent(string componentType, string eventName) {
			var cc = FindComponent(componentType);
			if(cc != null)
				return cc.GetEvent(eventName, true);
			return null;
		}

		/// <summary>
		/// Decides by suffix alone: any type name ending in "TextBox", such as
		/// "System.Windows.Forms.RichTextBox", counts as accepting text.
		/// </summary>
		public bool CheckCanInputText(string controlTypeName) {
			if(controlTypeName.EndsWith(@"TextBox")) {
				return true;
			}
			return false;
		}

		ObservableCollection<Component> _components = new ObservableCollection<Component>();
		ObservableCollection<string> _assemblies = new ObservableCollection<string>();
		ObservableCollection<EnumTypeDescriptor> _enums = new ObservableCollection<EnumTypeDescriptor>();

		UILayout _uiLayout = new UILayout();
	}
}
