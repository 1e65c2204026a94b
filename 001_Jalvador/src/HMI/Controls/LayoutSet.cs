using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using Jalvador.HMI.Support;
using Jalvador.HMI.Controls.Rendering;

namespace Jalvador.HMI.Controls
{
    /// <summary>
    /// Holds the layouts and render styles loaded from one XML file whose root element is
    /// "layouts".
    /// </summary>
    public class LayoutSet
    {
        /// <summary>
        /// XML content key identifiers
        /// </summary>
        private const string s_keyLayouts = "layouts";

        /// <summary>
        /// A list of known layouts
        /// </summary>
        internal List<LayoutDef> Layouts = new List<LayoutDef>();

        /// <summary>
        /// Collection of styles to be applied to a render operation
        /// </summary>
        internal RenderParamDictionary RenderParams;

        public void Clear()
        {
            Layouts.Clear();
            _allLocales.Clear();
            _defaultLocale = null;
        }

        /// <summary>
        /// A list of all locales we managed to find
        /// </summary>
        protected List<string> _allLocales = new List<string>();

        /// <summary>
        /// Our default locale, as given in our constructor
        /// </summary>
        private string _defaultLocale = null;

        public LayoutSet() { }

        public LayoutSet(string fileName, string[] localeFilter)
        {
            LoadFrom(fileName, localeFilter);
        }

        /// <summary>
        /// Load layout definitions from a layout XML file
        /// </summary>
        /// <param name="fileName">The file name to load from</param>
        /// <param name="localeFilter">A list of locales to search</param>
        public void LoadFrom(string fileName, string[] localeFilter)
        {
            // Layouts and locales are cleared before loading, but RenderParams is not, so loading
            // again adds to the styles already held.
            this.Clear();
            // FileShare.None means the load fails while another process has the file open.
            using (var filestreamReader = new System.IO.FileStream(fileName,
                                                               System.IO.FileMode.Open,
                                                               System.IO.FileAccess.Read,
                                                               System.IO.FileShare.None))
            {
                // Create a "forgiving" set of settings
                var xrSettings = new XmlReaderSettings();                
                // Whitespace is ignored so the walk in ReadXmlNode only ever sees elements and
                // text.
                xrSettings.IgnoreWhitespace = true;
                // Create an XML reader off it
                using (var reader = XmlReader.Create(filestreamReader, xrSettings))
                {
                    reader.MoveToContent();
                    if (!reader.Name.Equals(s_keyLayouts))
                        throw new ApplicationException("Missing content: " + s_keyLayouts);

                    Extensions.ReadXmlNode(reader,
                                           null,
                                           (XmlReader r) =>
                                           {
                                               switch (r.Name)
                                               {
                                                   case "render":
                                                       if (RenderParams == null)
                                                           RenderParams = new RenderParamDictionary();
                                                       RenderParams.Add(RenderParameters.FromXml(r));
                                                       break;
                                                   case "layout":
                                                       // The locales found while parsing are gathered into
                                                       // _allLocales; a null result drops a layout without
                                                       // error.
                                                       LayoutDef l = LayoutDef.FromXml(r, localeFilter, _allLocales);
                                                       if (l != null)
                                                           Layouts.Add(l);
                                                       break;
                                                   default:
                                                       return XmlNodeReadResult.Unknown;
                                               }
                                               return XmlNodeReadResult.Parsed;
                                           },
                                           null);

                }
            }
            // The default is set only after a successful load; if parsing throws, it stays null
            // from Clear.
            _defaultLocale = localeFilter != null && localeFilter.Length > 0 ? localeFilter[0] : null;
        }

        /// <summary>
        /// Save all layouts in this set to a file
        /// </summary>
        /// <param name="fileName">The file name to save to</param>
        public void SaveToFile(string fileName)
        {
            // FileMode.Create truncates an existing file, so a failure while writing leaves a
            // partial file.
            using (var fileStream = new System.IO.FileStream(fileName, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite))
            {
                using (var writer = new XmlTextWriter(fileStream, System.Text.Encoding.UTF8))
                {
                    writer.Formatting = Formatting.Indented;
                    writer.Indentation = 4;
                    writer.WriteStartDocument();
                    writer.WriteStartElement(s_keyLayouts);
                    // Render styles are written before layouts; LoadFrom accepts either in any
                    // order.
                    if (RenderParams != null)
                        foreach (var param in RenderParams.Params)
                            param.SaveToXml(writer);
                    foreach (var layout in Layouts)
                        layout.SaveToXml(writer);
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                }
            }
        }

        /// <summary>
        /// Gets a list of all discovered locale
        /// </summary>
        /// <returns>A list of all locales</returns>
        public System.Collections.Generic.IList<string> GetLocales()
        {
            // Callers get a read-only view that still reflects later loads.
            return _allLocales.AsReadOnly();
        }

        /// <summary>
        /// Gets our default locale, as given in our constructor, or <code>null</code>
        /// if no locales were given.
        /// </summary>
        public string DefaultLocale { get { return this._defaultLocale; } }
    }
}
