/*
 * Models a simulation configuration file holding a name, a target platform, a page size and two
 * polling values, stored as a small XML document with a TGV root element. LoadFromFile resets the
 * object, parses the file and fills only the elements it finds, so missing elements keep their
 * reset values. TGVRepository loads every *.TGV file from a TGV folder once, in its static
 * constructor, and offers a default entry through GetDefaultTGV. SetDesignParameters copies the
 * platform and page size into an HMIDesign.
 */
using System;
using System.IO;
using System.Drawing;
using System.Linq;
using System.Xml;
using System.Collections.Generic;
using Jalvador.TGDLib;
using Jalvador.HMIComponents;
using Jalvador.PlugIns.HMIDesigner.Properties;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// represents valid TGV file
    /// It is known format file containing data for simulation in design mode for particular platform. 
    /// Default TGV files are stored in PlugIn folder under TGV subdirectory
    /// </summary>
    public class TGV
    {
        /// <summary>
        /// Kept as a field rather than an auto-property because LoadFromXml passes it by ref to
        /// Serializers.TryParseSize, which a property cannot be.
        /// </summary>
        Size _pageSize = new Size();

        // XML format keys
        const string _keyTGV = "TGV";
        const string _keyConfigName = "ConfigName";
        const string _keyPlatform = "Platform";
        const string _keyPageSize = "PageSize";
        const string _keyPollGranularity = "PollGranularity";
        const string _keyPollBase = "PollBase";
        const string _keyIsDefault = "IsDefault";

        // --- properties
        public string ConfingName { get; private set; }

        public Platform Platform { get; private set; }

        public Size PageSize
        {
            get { return _pageSize; }
            private set { _pageSize = value; }
        }

        public uint PollGranularity { get; private set; }

        public uint PollBase { get; private set; }

        public bool IsDefault { get; private set; }
        // --- 

        public void Reset()
        {
            ConfingName = string.Empty;
            Platform = Platform.WindowsDesktop;
            _pageSize.Width = _pageSize.Height = 0;
            PollBase = PollGranularity = 0;
        }

        #region Serialization
        public void SaveToFile(string fileName)
        {
            using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite))
            {
                using (XmlTextWriter xw = new XmlTextWriter(fs, System.Text.Encoding.UTF8))
                {
                    xw.Formatting = Formatting.Indented;
                    xw.Indentation = 4;
                    xw.WriteStartDocument();
                    this.SaveToXml(xw);
                    xw.WriteEndDocument();
                }
            }
        }

        void SaveToXml(XmlWriter xml)
        {
            xml.WriteStartElement(_keyTGV);

            // IsDefault is written as an attribute of the root, as True or False, and read back
            // with bool.Parse.
            xml.WriteAttributeString(_keyIsDefault, IsDefault.ToString());

            xml.WriteStartElement(_keyConfigName);
            xml.WriteValue(ConfingName);
            xml.WriteEndElement();

            xml.WriteStartElement(_keyPlatform);
            xml.WriteString(this.Platform.ToString());
            xml.WriteEndElement();

            xml.WriteStartElement(_keyPageSize);
            // Width and height go through SerializeSize with a comma separator; LoadFromXml reads
            // them back with TryParseSize.
            xml.WriteValue(Serializers.SerializeSize(PageSize, ','));
            xml.WriteEndElement();

            xml.WriteStartElement(_keyPollGranularity);
            // Cast to long because XmlWriter.WriteValue has no uint overload and an int could not
            // hold values above int.MaxValue.
            xml.WriteValue((long)PollGranularity);
            xml.WriteEndElement();

            xml.WriteStartElement(_keyPollBase);
            xml.WriteValue((long)PollBase);
            xml.WriteEndElement();

            xml.WriteEndElement();
        }

        void LoadFromXml(XmlElement xml)
        {
            // A root element with any other name is ignored, leaving whatever values the object
            // already holds.
            if (string.Compare(xml.Name, _keyTGV) != 0) return;

            string boolstr = xml.GetAttribute(_keyIsDefault);
            if (!string.IsNullOrEmpty(boolstr)) IsDefault = bool.Parse(boolstr);

            foreach (XmlNode xn in xml.ChildNodes)
            {
                // Unknown child names fall through the switch and are skipped; a repeated element
                // overwrites the earlier value.
                switch (xn.Name)
                {
                    case _keyConfigName:
                        ConfingName = xn.InnerText;
                        break;
                    case _keyPlatform:
                        // Enum.Parse and uint.Parse throw on text they cannot read, which aborts
                        // the load partway through.
                        Platform = (Platform)Enum.Parse(typeof(Platform), xn.InnerText);
                        break;
                    case _keyPageSize:
                        if (!Serializers.TryParseSize(xn.InnerText, ref _pageSize)) throw new FormatException(Localizable.MsgSizeCannotBeParsed);
                        break;
                    case _keyPollGranularity:
                        PollGranularity = uint.Parse(xn.InnerText);
                        break;
                    case _keyPollBase:
                        PollBase = uint.Parse(xn.InnerText);
                        break;
                }
            }
        }

        public void LoadFromFile(string fileName)
        {
            Reset();
            XmlDocument xd = new XmlDocument();
            // With no resolver, the load does not fetch external DTDs or entities.
            xd.XmlResolver = null;
            xd.Load(fileName);
            XmlElement xml = xd.DocumentElement;
            if (xml != null) LoadFromXml(xml);
        }
        #endregion Serialization

        // --- non-persistent routines
        public void SetDesignParameters(HMIDesign target)
        {
            target.Platform = Platform;
            target.ScreenSize = PageSize;
        }
    }

    /// <summary>
    /// This static class expose TGV file system repository
    /// with default TGV files coming from the PlugIn bundle.
    /// </summary>
    public static class TGVRepository
    {
        public static List<TGV> Items { get { return _items; } }

        static List<TGV> _items = new List<TGV>();

        static TGVRepository()
        {
            // The folder is found relative to the assembly that defines TGTRepository.
            System.Reflection.Assembly plugin = System.Reflection.Assembly.GetAssembly(typeof(Jalvador.TGDLib.TGTRepository));
            string path = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(plugin.Location), "TGV");
            if (Directory.Exists(path))
            {
                string[] files = Directory.GetFiles(path, "*.TGV");
                foreach (string f in files)
                {
                    TGV t = new TGV();
                    try
                    {
                        // A file that throws while loading is dropped; a file whose root is not
                        // TGV loads without error and is added with reset values.
                        t.LoadFromFile(f);
                        _items.Add(t);
                    }
                    catch (Exception) { }
                }
            }
        }

        /// <summary>
        /// Returns the first item flagged IsDefault, else the first loaded item, else null when no
        /// file was read. Directory.GetFiles does not guarantee an order, so the fallback item is
        /// not tied to a particular file name.
        /// </summary>
        public static TGV GetDefaultTGV()
        {
            TGV ret = Items.FirstOrDefault(x => x.IsDefault);
            if (ret == null && Items.Count > 0) ret = Items[0];
            return ret;
        }
    }
}
