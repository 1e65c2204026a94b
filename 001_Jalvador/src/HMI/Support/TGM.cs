/*
 * Reads a TGM XML manifest and keeps the version, the device platform, the screen resolution, the
 * startup page, the list of page files and the default property values for each component.
 * setupTags builds a tree of TGMTag nodes, each naming an element, the child elements allowed
 * under it and a callback. load walks the XML with a stack of these nodes, and each callback reads
 * attributes or text from the shared m_reader when its element is reached. DefaultPropertySetters
 * later turns the collected component defaults into PropSetter lists keyed by control type, so it
 * must be read after load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;

namespace Jalvador.HMI.Support
{
    internal class TGM
    {
		#region Constants 
		/// <summary>
		/// The indentation of these constants sketches the element nesting. The nesting load
		/// actually accepts is the one wired in setupTags.
		/// </summary>
		public const string TAG_TGM = "TGM";
			public const string TAG_DEVICE = "Device";
				public const string ATTR_DEVICE_PLATFORM = "Platform";
				public const string ATTR_DEVICE_SCREENRESOLUTION = "ScreenResolution";
				public const string ATTR_DEVICE_STARTUPPAGE = "StartupPage";				
				public const string TAG_PAGES = "Pages";
					public const string TAG_PAGE = "Page";
						public const string ATTR_PAGE_FILE = "File";
				public const string TAG_TGT = "TGT";
					public const string TAG_COMPONENTS = "Components";
						public const string TAG_COMPONENT = "Component";
							/// <summary>
							/// Component and Property children share the element name Type. load
							/// tells them apart only by which parent node is on top of the tag
							/// stack.
							/// </summary>
							public const string TAG_COMPONENT_TYPE = "Type";
					public const string TAG_ASSEMBLIES = "Assemblies";
						public const string TAG_ASSEMBLY = "Assembly";
					public const string TAG_PROPERTIES = "Properties";
						public const string TAG_PROPERTY = "Property";
							public const string TAG_PROPERTY_TYPE = "Type";
							public const string TAG_PROPERTY_NAME = "Name";
							public const string TAG_PROPERTY_DEFAULTVALUE = "DefaultValue";

				public const string TAG_IMAGES = "Images";
					public const string TAG_IMAGE = "Image";

		public const string ATTR_VERMAJOR = "VerMajor";
		public const string ATTR_VERMINOR = "VerMinor";

		public const string FILE_EXTENSION = ".tgm";
		#endregion 

        #region Local Variables

        private ObjectFactory.Platform m_runnningPlatform;
        private string m_platform;
		private string m_screenRes;
        private uint m_VerMajor;
        private uint m_VerMinor;
		private string m_startupPage;
        	
		/// <summary>
		/// Holds the File attribute of each Page element in document order. A file's position in
		/// this list is the page index used by getPageIdx and getPageName.
		/// </summary>
		private List<string> m_pageFileList;
          
        /// <summary>
        /// Unnamed root node of the tag tree; its only allowed child is the TGM element.
        /// </summary>
        public readonly TGMTag rootTag;
        /// <summary>
        /// During load, holds the path of matched nodes from the root down to the most recently
        /// entered known element.
        /// </summary>
        private Stack<TGMTag> tagStack;
        /// <summary>
        /// Shared with every callback. Each callback runs while the reader is positioned on its own
        /// element's start tag.
        /// </summary>
        private XmlReader m_reader;

        /// <summary>
        /// Holds one entry per Component element, filled in piece by piece by the component and
        /// property callbacks as their child elements are reached.
        /// </summary>
        private List<TGTControl> m_defaults;

		/// <summary>
		/// Built on the first read of DefaultPropertySetters and reused after that.
		/// </summary>
		private Dictionary<Type, List<PropSetter>> m_propSetters;

		// To keep all factory calls centralized.
		private SharedPollingData m_sharedData;
		private Assembly m_WinFormAsm;
        #endregion

        #region Constructors
        public TGM(ObjectFactory.Platform z_Platform, SharedPollingData z_PollingData)
        {
            m_runnningPlatform = z_Platform;
			m_sharedData = z_PollingData;
            // The tag tree is built once per instance and reused by every load.
            rootTag = setupTags();

            tagStack = new Stack<TGMTag>();
            m_pageFileList = new List<string>();

            m_defaults = new List<TGTControl>();
			// For identifying Windows/System classnames for datatype mapping; uses
			// one instance, keeps us closest in sync w/ our run-time, so shouldn't
			// spoof us with extra control types if owner pulled in something else.
			m_WinFormAsm = Assembly.Load("System.Windows.Forms");
        }
        #endregion

        #region Public
        /// <summary>
        /// Load completely
        /// </summary>
        public TGD.ErrorCode load(string z_AbsolutePath, bool z_Log)
        {
            Stream fileReader = null;
			try
			{
				if (z_Log) JalvadorLogger.WriteLine("Reading" + z_AbsolutePath);
				try
				{
					// FileShare.None makes other opens of the file fail while it is being read. A
					// missing file raises FileNotFoundException, which is an IOException, so load
					// returns READ_EXCEPTION.
					fileReader = new FileStream(z_AbsolutePath, FileMode.Open, FileAccess.Read, FileShare.None);
				}
				catch (IOException ioe)
				{
					JalvadorLogger.WriteLine("IOException occurred when opening file {0}", z_AbsolutePath);
					JalvadorLogger.WriteLine(ioe.ToString());
					if (fileReader != null)
					{
						fileReader.Close();
					}
					return TGD.ErrorCode.READ_EXCEPTION;
				}

				// set up reader
				XmlReaderSettings settings = new XmlReaderSettings();
				settings.IgnoreWhitespace = true;	// lots of file formatting whitespace between tags and attributes
				m_reader = XmlReader.Create(fileReader, settings);
				// Skips the XML declaration and any leading comments so that the reader starts on
				// the root element.
				m_reader.MoveToContent();

				// Depth of the last element pushed onto tagStack. It starts at -1 so that the root
				// element at depth 0 never triggers popping.
				int previousDepth = -1;
				if (z_Log) JalvadorLogger.WriteLine("Reader.Name TGD?" + m_reader.Name + " Depth=" + m_reader.Depth.ToString());

				// The lists filled by the callbacks are not reset here, so repeated loads on one
				// instance add to the earlier results.
				tagStack.Clear();

				tagStack.Push(rootTag);

				do
				{
					// Only start tags drive the walk; end tags and text are passed over by the
					// loop's Read.
					if (m_reader.IsStartElement())
					{
						// A start tag at or above the last pushed depth closes that element and
						// any deeper ones. For example, after Page at depth 3 is pushed, a
						// following TGT at depth 2 pops 3 - 2 + 1 = 2 nodes (Page and Pages),
						// which leaves Device on top and previousDepth at 1.
						if (m_reader.Depth <= previousDepth)
						{
							//handle going back down
							for (int index = previousDepth - m_reader.Depth + 1; index > 0; index--)
							{
								tagStack.Pop();
							}
							previousDepth = m_reader.Depth - 1;
						}

						TGMTag foundTag = null;
						// Only the children allowed under the current top node are checked, using
						// string.CompareTo, which compares by culture and is case-sensitive.
						foreach (TGMTag possibleTag in tagStack.Peek().m_possibleTags)
						{
							if (possibleTag.m_name.CompareTo(m_reader.Name) == 0)
							{
								foundTag = possibleTag;
								break;
							}
						}

						if (foundTag != null)
						{
							// The callback runs after the push, while m_reader is still on this
							// element's start tag, so it can read the element's attributes or step
							// into its text.
							previousDepth = m_reader.Depth;
							tagStack.Push(foundTag);
							if (foundTag.m_callback != null)
							{
								foundTag.m_callback();
							}
						}
						else
						{
							//read a little bit more
							int waitForDepth = m_reader.Depth;
							if (!m_reader.IsEmptyElement)
							do
							{
								m_reader.Read();
							} while (m_reader.Depth != waitForDepth);
							if (z_Log) JalvadorLogger.WriteLine("Found unknown tag {0} as child of {1}", m_reader.Name, tagStack.Count > 0 ? tagStack.Peek().m_name : "root");
							continue;
						}
						if (z_Log) JalvadorLogger.WriteLine("Reader.Name 673" + m_reader.Name + " Depth=" + m_reader.Depth.ToString());
					}
				} while (m_reader.Read());
			}
			catch (XmlException xe)
			{
				// Malformed XML anywhere in the file ends the walk with XML_READ_ERROR. Whatever
				// the callbacks stored before the error is kept.
				JalvadorLogger.WriteLine("Exception occurred while parsing TGM file");
				JalvadorLogger.WriteLine(xe.ToString());
				return TGD.ErrorCode.XML_READ_ERROR;
			}
			finally
			{
				// Runs on every return path, including the early READ_EXCEPTION one.
				if (fileReader != null)
				{
					fileReader.Close();
				}
			}
			return TGD.ErrorCode.NO_ERROR;
        }

        public List<string> getFilesToLoad()
        {
            // Returns the list itself rather than a copy, so a caller's changes affect later index
            // lookups.
            return m_pageFileList;
        }

		public string getStartPage()
		{
			return m_startupPage;
		}

		public int getStartPageIdx()
		{
			return getPageIdx(m_startupPage);
		}

		public int getPageIdx(string z_PageName)
		{
			int idx = 0;
			foreach (string fileName in m_pageFileList)
			{
				// Compares the part of each file name before its first '.', ignoring case. For
				// example, "Main.tgd" matches "main" and gives 0 when it is the first entry. The
				// method returns -1 when no entry matches.
				if (String.Compare(fileName.Substring(0, fileName.IndexOf('.')), z_PageName, true) == 0)
				{
					return idx;
				}
				idx++;
			}
			return -1;
		}

		public string getPageName(int z_PageIdx)
		{
			// Path.GetFileNameWithoutExtension strips only the last extension. An index outside
			// the list gives an empty string.
			if (z_PageIdx >= 0 && z_PageIdx < m_pageFileList.Count)
			{
				return Path.GetFileNameWithoutExtension(m_pageFileList[z_PageIdx]);
			}
			return string.Empty;
		}
        #endregion

        #region Internal
        public void platformTagCallback()
        {
            // GetAttribute yields null for any of these three attributes that is absent.
            m_platform = m_reader.GetAttribute(ATTR_DEVICE_PLATFORM);
            m_screenRes = m_reader.GetAttribute(ATTR_DEVICE_SCREENRESOLUTION);
			m_startupPage = m_reader.GetAttribute(ATTR_DEVICE_STARTUPPAGE);
        }
        public void pagesTagCallback()
        {
        }
        public void pageTagCallback()
        {
            // Appends one entry per Page element; a Page without a File attribute adds null.
            m_pageFileList.Add(m_reader.GetAttribute(ATTR_PAGE_FILE));
        }
        public void TGTTagCallback() { }
        #region TGT Callbacks
        public void ComponentTagCallback()
        {
            // Starts a new component record. The Type and Property callbacks that follow fill it
            // by always targeting the last entry.
            m_defaults.Add(new TGTControl());
        }
        public void ComponentTypeTagCallback()
        {
            if (!m_reader.IsEmptyElement)
            {
                // ReadStartElement moves past the start tag onto the text node, so Value is the
                // element's text. That text is the type name that DefaultPropertySetters looks up
                // later.
                m_reader.ReadStartElement();
                m_defaults[m_defaults.Count - 1].m_type = m_reader.Value;
            }
        }

		public void ComponentAssemblyTagCallback()
		{
			if (!m_reader.IsEmptyElement)
			{
				m_reader.ReadStartElement();
				m_defaults[m_defaults.Count - 1].m_assembly = m_reader.Value.Trim().Split(',')[0];
			}
		}
       
        public void ComponentPropertiesTagCallback() { }
        public void ComponentPropertyTagCallback()
        {
            // Adds the property record that the Name, Type and DefaultValue callbacks then fill by
            // targeting the last property of the last component.
            m_defaults[m_defaults.Count - 1].m_props.Add(new TGTProperty());
        }
        public void PropertyNameCallback()
        {
            if (!m_reader.IsEmptyElement)
            {
                m_reader.ReadStartElement();
                m_defaults[m_defaults.Count - 1].m_props[m_defaults[m_defaults.Count - 1].m_props.Count - 1].m_name = m_reader.Value;
            }
        }
        public void PropertyTypeCallback()
        {
            if (!m_reader.IsEmptyElement)
            {
                m_reader.ReadStartElement();
                m_defaults[m_defaults.Count - 1].m_props[m_defaults[m_defaults.Count - 1].m_props.Count - 1].m_type = m_reader.Value;
            }
        }
        public void PropertyDefaultCallback()
        {
            if (!m_reader.IsEmptyElement)
            {
                m_reader.ReadStartElement();
                // The default is kept as text here; DefaultPropertySetters converts it through
                // ObjectFactory.
                m_defaults[m_defaults.Count - 1].m_props[m_defaults[m_defaults.Count - 1].m_props.Count - 1].m_defval = m_reader.Value;
            }
        }
        #endregion
        public void TGMTagCallback()
        {
            // UInt32.Parse throws on a missing or non-numeric attribute. load catches only
            // XmlException, so such an error reaches load's caller.
            m_VerMajor = UInt32.Parse(m_reader.GetAttribute(ATTR_VERMAJOR));
            m_VerMinor = UInt32.Parse(m_reader.GetAttribute(ATTR_VERMINOR));
        }
        public void AssembliesTagCallback() { }
        public void AssemblyTagCallback() { }
        public void ComponentsTagCallback() { }

        /// <summary>
        /// The callbacks are bound to this instance, so the tree serves only this object's reader
        /// and lists.
        /// </summary>
        public TGMTag setupTags()
        {
            // The root has no name and is never matched itself; it only supplies the allowed
            // top-level element.
            TGMTag tgmRoot = new TGMTag(null, null, null);

            TGMTag tgmTag = new TGMTag(TGM.TAG_TGM, new string[]{TGM.ATTR_VERMAJOR, TGM.ATTR_VERMINOR},
                                       new TGMTag.CallbackDelegate(TGMTagCallback));

            TGMTag platformTag = new TGMTag(TGM.TAG_DEVICE, 
					new string[]{TGM.ATTR_DEVICE_PLATFORM, TGM.ATTR_DEVICE_SCREENRESOLUTION, TGM.ATTR_DEVICE_STARTUPPAGE}, 
					new TGMTag.CallbackDelegate(platformTagCallback));

            TGMTag pagesTag = new TGMTag(TGM.TAG_PAGES, null, new TGMTag.CallbackDelegate(pagesTagCallback));
            
            TGMTag pageTag = new TGMTag(TGM.TAG_PAGE, new string[]{TGM.ATTR_PAGE_FILE},
                                        new TGMTag.CallbackDelegate(pageTagCallback));
            TGMTag imagesTag = new TGMTag(TGM.TAG_IMAGES, null, null);
            TGMTag imageTag = new TGMTag(TGM.TAG_IMAGE, null, null);
            TGMTag tgtTag = new TGMTag(TGM.TAG_TGT, null, new TGMTag.CallbackDelegate(TGTTagCallback));
            TGMTag assembliesTag = new TGMTag(TGM.TAG_ASSEMBLIES, null, new TGMTag.CallbackDelegate(AssembliesTagCallback));
            TGMTag assemblyTag = new TGMTag(TGM.TAG_ASSEMBLY, null, new TGMTag.CallbackDelegate(AssemblyTagCallback));
            TGMTag componentsTag = new TGMTag(TGM.TAG_COMPONENTS, null, new TGMTag.CallbackDelegate(ComponentsTagCallback));
            TGMTag componentTag = new TGMTag(TGM.TAG_COMPONENT, null, new TGMTag.CallbackDelegate(ComponentTagCallback));
            TGMTag componentTypeTag = new TGMTag(TGM.TAG_COMPONENT_TYPE, null, new TGMTag.CallbackDelegate(ComponentTypeTagCallback));
            TGMTag propertiesTag = new TGMTag(TGM.TAG_PROPERTIES, null, new TGMTag.CallbackDelegate(ComponentPropertiesTagCallback));
            TGMTag propertyTag = new TGMTag(TGM.TAG_PROPERTY, null, new TGMTag.CallbackDelegate(ComponentPropertyTagCallback));
            TGMTag propertyTypeTag = new TGMTag(TGM.TAG_PROPERTY_TYPE, null, new TGMTag.CallbackDelegate(PropertyTypeCallback));
            TGMTag propertyNameTag = new TGMTag(TGM.TAG_PROPERTY_NAME, null, new TGMTag.CallbackDelegate(PropertyNameCallback));
            TGMTag propertyDefaultTag = new TGMTag(TGM.TAG_PROPERTY_DEFAULTVALUE, null, new TGMTag.CallbackDelegate(PropertyDefaultCallback));

            // These assignments define the accepted nesting. An element placed under a parent that
            // does not list it here is skipped by load as unknown.
            tgmRoot.m_possibleTags = new TGMTag[] { tgmTag };
                tgmTag.m_possibleTags = new TGMTag[] { platformTag };
                    platformTag.m_possibleTags = new TGMTag[] { pagesTag, tgtTag, imagesTag };
                        imagesTag.m_possibleTags = new TGMTag[] { imageTag };
                        pagesTag.m_possibleTags = new TGMTag[] { pageTag };
                        tgtTag.m_possibleTags = new TGMTag[] { assembliesTag };
                            assembliesTag.m_possibleTags = new TGMTag[] { assemblyTag };
                            assemblyTag.m_possibleTags = new TGMTag[]{componentsTag};
                            componentsTag.m_possibleTags = new TGMTag[]{componentTag};
                                componentTag.m_possibleTags = new TGMTag[]{propertiesTag, componentTypeTag};
                                    propertiesTag.m_possibleTags = new TGMTag[]{propertyTag};
                                        propertyTag.m_possibleTags = new TGMTag[]{propertyNameTag, propertyTypeTag, propertyDefaultTag};

            return tgmRoot;
        }
        #endregion

		#region TGD Specific Functions
		public Dictionary<Type, List<PropSetter>> DefaultPropertySetters
		{
			get
			{
				// Built lazily on the first read and then cached, so a later load does not rebuild
				// it.
				if (m_propSetters != null)
					return m_propSetters;
				else if (m_defaults == null)
					throw new InvalidOperationException("Cannot obtain defaults before loading TGM!");
				
				m_propSetters = new Dictionary<Type,List<PropSetter>>();
                foreach (TGTControl tgtCtrl in m_defaults)
                {
					// Type names are looked up first in System.Windows.Forms and then in the
					// assembly holding this class. A name that resolves in neither is logged and
					// dropped.
					Type z_CtrlType = m_WinFormAsm.GetType(tgtCtrl.m_type);
					// Might be from the owning assembly, try it
					if (z_CtrlType == null)
						z_CtrlType = Assembly.GetExecutingAssembly().GetType(tgtCtrl.m_type);

					if (z_CtrlType != null)
					{
						List<PropSetter> setterList = new List<PropSetter>();
						foreach (TGTProperty tgtProp in tgtCtrl.m_props)
						{
							PropertyInfo propInfo = z_CtrlType.GetProperty(tgtProp.m_name);
							// Each property's default string is converted against the resolved
							// PropertyInfo for the running platform, using the shared polling
							// data.
							object z_PropValue = ObjectFactory.CreateObjectFromString(tgtProp.m_defval, propInfo, m_runnningPlatform, m_sharedData);
							setterList.Add(new PropSetter(propInfo, z_PropValue));
						}
						// Two Component entries that resolve to the same type make Dictionary.Add
						// throw ArgumentException.
						m_propSetters.Add(z_CtrlType, setterList);
					}
					else
						JalvadorLogger.WriteLine("Type {0} cannot be loaded, TGM info ignored", tgtCtrl.m_type);
				}
				return m_propSetters;
			}
		}
        public uint MinorVersion
        {
            get { return m_VerMinor; }
        }
        public uint MajorVersion
        {
            get { return m_VerMajor; }
        }

		/// <summary>
		/// A node of the tag tree: an element name, the child nodes allowed under it, and the
		/// callback that load runs when the element is entered.
		/// </summary>
		public class TGMTag
		{
			#region Variables
			public string m_name;
			public TGMTag[] m_possibleTags;
			public string[] m_possibleAttribs;
			public CallbackDelegate m_callback;
			#endregion

			#region Constructors
			public TGMTag(string z_name, string[] z_attribs, CallbackDelegate z_callback)
			{
				m_name = z_name;
				m_possibleAttribs = z_attribs;
				m_callback = z_callback;
			}
			#endregion

			#region Delegate Functions
			public delegate void CallbackDelegate();
			#endregion 
		}

		/// <summary>
		/// Holds the defaults for one Component element as raw strings taken from the file.
		/// </summary>
		public class TGTControl
		{
			public string m_type;
			public string m_assembly;
			public List<TGTProperty> m_props;

			public TGTControl()
			{
				m_props = new List<TGTProperty>();
			}
		}

		public class TGTProperty
		{
			public string m_type;
			public string m_name;
			public string m_defval;
		}

		#endregion
	}
}
