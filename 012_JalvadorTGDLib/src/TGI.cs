/*
 * Holds engine connection settings (server, client and gateway addresses) plus HMI locale
 * settings, and stores them as one XML element with a child element per setting. LoadFromFile
 * resets every field to the Default values and then overwrites the ones found in the file, so a
 * missing element keeps its default. Elements the reader does not recognize can be kept as raw XML
 * when PreserveUnknownElements is set. SaveToXml writes them back between two marker comments,
 * which the reader skips so they do not pile up over repeated load and save cycles.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;

#endregion //using Directives

namespace Jalvador.TGDLib
{
	public class TGI
	{
        const string _keyTGI = "JalvadorEngineConfig";
        const string _keyClientIP = "LocalAddress";
        const string _keyClientGateway = "Gateway";
        const string _keyServerIP = "MCAddress";
        const string _keyServerPort = "Port";
        //HMI
        const string _keyLocale = "Locale";
        const string _keyExtraKbdLocales = "ExtraKbdLocales";

        /// <summary>
        /// Outer XML of unrecognized child elements, created on first use during load and null
        /// until then. LoadDefaults clears it, so a reload does not accumulate entries.
        /// </summary>
        List<string> _unknownElements;

        #region Properties

        /// <summary>
        /// Must be true while loading for unknown elements to be captured, and true again while
        /// saving for them to be written back.
        /// </summary>
        public bool PreserveUnknownElements { get; set; }

        #endregion //Properties

        #region Data members

		public string ClientIP;
		public string ClientGateway;
		public string ServerIP;

        #region HMI properties

        public string Locale;
        /// <summary>
        /// Extra keyboard locales; null means none. The file stores them as one ';'-separated
        /// string.
        /// </summary>
        public string[] KbdLocales;
        readonly char[] s_LocaleSeparator = new char[] { ';' };

        #endregion //HMI properties

		#endregion //Data members

        /// <summary>
        /// Shared fallback values copied by LoadDefaults. It is a static instance with writable
        /// fields, so changing them changes the defaults for every later load.
        /// </summary>
        public static readonly TGI Default = new TGI()
        { 
            ClientIP = "192.168.0.251",
            ServerIP = "192.168.0.250",
            ClientGateway = "192.168.0.1",
            Locale = "en-US",
            KbdLocales = null,
        };

        public void LoadDefaults()
        {
            this.ClientIP = TGI.Default.ClientIP;
            this.ServerIP = TGI.Default.ServerIP;
            this.ClientGateway = TGI.Default.ClientGateway;
            this.Locale = TGI.Default.Locale;
            this.KbdLocales = TGI.Default.KbdLocales;

            if (_unknownElements != null)
            {
                _unknownElements.Clear();
            }
        }

        public void SaveToFile(string fileName)
        {
            // FileMode.Create replaces the content of any existing file with the same name.
            using (var xmlStream = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite))
            {
                using (var xml = new XmlTextWriter(xmlStream, Encoding.UTF8))
                {
                    xml.Formatting = Formatting.Indented;
                    xml.Indentation = 4;

                    xml.WriteStartDocument();

                    SaveToXml(xml);

                    xml.WriteEndDocument();
                }
            }
        }

        void SaveToXml(XmlTextWriter xml)
        {
            xml.WriteStartElement(TGI._keyTGI);

            xml.WriteElementString(TGI._keyServerIP, this.ServerIP);
            xml.WriteElementString(TGI._keyClientIP, this.ClientIP);
            xml.WriteElementString(TGI._keyClientGateway, this.ClientGateway);

            if (!string.IsNullOrEmpty(this.Locale))
            {
                xml.WriteElementString(TGI._keyLocale, this.Locale);
            }

            // Null or empty entries are skipped while joining; for example {"de-DE", "", "fr-FR"}
            // becomes "de-DE;fr-FR". A non-null array with no usable entry still writes an empty
            // element, which LoadFromXml turns back into null.
            if (this.KbdLocales != null)
            {
                StringBuilder sbLocales = new StringBuilder(32);

                for (int i = 0; i < this.KbdLocales.Length; i++)
                {
                    if (!string.IsNullOrEmpty(this.KbdLocales[i]))
                    {
                        if (sbLocales.Length > 0) //add set element separator
                            sbLocales.Append(s_LocaleSeparator[0]);
                        
                        sbLocales.Append(this.KbdLocales[i]);
                    }
                }

                xml.WriteElementString(TGI._keyExtraKbdLocales, sbLocales.ToString());
            }

            //preserve unknown elements
            if (this.PreserveUnknownElements && _unknownElements != null && _unknownElements.Count > 0)
            {
                //indent unknown elements
                var indent = string.Empty;

                // WriteRaw bypasses the writer's own indentation, so one level of indent is built
                // by hand. It is made from Indentation copies of IndentChar and written before
                // each raw element and before the closing marker.
                if (xml.Formatting == Formatting.Indented)
                {
                    var sb = new StringBuilder(xml.Indentation);
                    sb.Append(xml.IndentChar, xml.Indentation);
                    indent = sb.ToString();
                }

                xml.WriteComment("Unrecognized by editor:");
                xml.WriteWhitespace("\n");

                // Each stored string is the OuterXml captured at load time, written verbatim with
                // a newline after it.
                foreach (var item in _unknownElements)
                {
                    if (xml.Formatting == Formatting.Indented)
                    {
                        xml.WriteRaw(indent);
                    }

                    xml.WriteRaw(item);
                    xml.WriteWhitespace("\n");
                }

                if (xml.Formatting == Formatting.Indented)
                {
                    xml.WriteRaw(indent);
                }

                xml.WriteComment(":Unrecognized by editor");
                xml.WriteWhitespace("\n");
            }

            xml.WriteEndElement();
        }

        void LoadFromXml(XmlElement xml)
        {
            // The root must be the config element. Any other root throws, with the localized
            // missing-content message followed by the expected element name.
            if (string.Compare(xml.Name, _keyTGI) != 0)
            {
                throw new ApplicationException(Properties.Localizable.StrMissingXMLContent + _keyTGI);
            }

            foreach (XmlNode child in xml.ChildNodes)
            {
                // Skipping comments keeps the preservation markers that SaveToXml writes from
                // being captured as unknown content and written again on the next save.
                if (child.NodeType == XmlNodeType.Comment)
                {
                    continue;
                }

                switch (child.Name)
                {
                    case _keyClientIP:
                        this.ClientIP = child.InnerText;
                        break;

                    case _keyClientGateway:
                        this.ClientGateway = child.InnerText;
                        break;

                    case _keyServerIP:
                        this.ServerIP = child.InnerText;
                        break;

                    case _keyLocale:
                        // Trailing whitespace is trimmed from the locale text, but not from the
                        // address values.
                        this.Locale = child.InnerText.TrimEnd();
                        break;

                    case _keyExtraKbdLocales:
                        var sLocales = child.InnerText.TrimEnd();
                        // RemoveEmptyEntries drops blanks left by doubled or trailing separators,
                        // so "de-DE;;fr-FR;" yields two locales. Text with no locale at all ends
                        // as null, matching the save side.
                        this.KbdLocales = sLocales.Split(s_LocaleSeparator, StringSplitOptions.RemoveEmptyEntries);

                        if (this.KbdLocales.Length == 0)
                        {
                            this.KbdLocales = null;
                        }
                        break;

                    default:
                        // Captured only while PreserveUnknownElements is true; otherwise unknown
                        // elements are dropped, and a later save leaves them out.
                        if (this.PreserveUnknownElements)
                        {
                            //store unknown element content
                            if (_unknownElements == null)
                            {
                                _unknownElements = new List<string>();
                            }
                            _unknownElements.Add(child.OuterXml);
                        }
                        break;
                }
            }
        }

        public void LoadFromFile(string fileName)
        {
            //load defaults 1st
            this.LoadDefaults();

            XmlDocument xml = new XmlDocument();
            // With no resolver set, loading the document does not fetch external DTDs or entities.
            xml.XmlResolver = null;
            xml.Load(fileName);

            var xmlElement = xml.DocumentElement;
            if (xmlElement != null)
            {
                this.LoadFromXml(xmlElement);
            }
        }
    }
}
