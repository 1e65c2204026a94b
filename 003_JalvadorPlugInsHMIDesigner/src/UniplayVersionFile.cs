/*
 * Reads and writes an XML version record holding a platform, a Windows version, a canvas size, a
 * client version and a TECP version string. The Windows version and the canvas size are each
 * packed into one integer, split into a high 16 bits and a low 16 bits, and MajorMinor unpacks
 * them on load. LoadFromFile resets the object before parsing, so elements absent from the file
 * keep their reset values.
 */
using System;
using System.Drawing;
using System.IO;
using System.Xml;
using Jalvador.TGDLib;
using Jalvador.PlugIns.HMIDesigner.Properties;

namespace Jalvador.PlugIns.HMIDesigner
{

    public class UniplayVersionFile
    {
        Size _canvasSize = new Size();

        public const string DefaultFileName = "Uniplay.dat";

        const string _keyUniplayVersionData = "UniplayVersionData";
        const string _keyWindowsVersion = "windows_version";
        const string _keyPlatform = "platform";
        const string _keyCanvasSize = "canvas_size";
        const string _keyEngineVersion = "engine_version";
        const string _keyClientVersion = "executable_version";
        const string _keyTECPVersion = "tecp_version";

        public string WindowsVersion { get; private set; }

        public Platform Platform { get; private set; }

        public Size CanvasSize
        {
            get { return _canvasSize; }
            private set { _canvasSize = value; }
        }

        public Version ClientVersion { get; private set; }

        public string TECPVersion { get; private set; }

        public void Reset()
        {
            WindowsVersion = TECPVersion = string.Empty;
            ClientVersion = new Version();
            Platform = Platform.WindowsDesktop;
            _canvasSize.Width = _canvasSize.Height = 0;
        }

        /// <summary>
        /// Splits a 32-bit integer into its high 16 bits, Major, and its low 16 bits, Minor. For
        /// example, 65538 gives Major 1 and Minor 2, written back as "1.2".
        /// </summary>
        struct MajorMinor
        {
            public ushort Minor;
            public ushort Major;
            public static MajorMinor FromSingleValueString( string val )
            {
                int dw;
                // Text that is not an int, including empty text, raises a FormatException naming
                // the value.
                if( !int.TryParse( val, out dw ) ) throw new FormatException( string.Format( Localizable.MsgValue0CannotBeParsed, val ));
                return new MajorMinor{ Minor = (ushort)(dw & 0xffff), Major = (ushort)(dw >> 16) };
            }
            public string ToSingleValueString()
            {
                return string.Format("{0}.{1}", Major, Minor);
            }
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
            xml.WriteStartElement(_keyUniplayVersionData);

            xml.WriteStartElement(_keyPlatform);
            xml.WriteString(this.Platform.ToString());
            xml.WriteEndElement();

            xml.WriteStartElement(_keyWindowsVersion);
            xml.WriteValue(PackMajorMinor(WindowsVersion));
            xml.WriteEndElement();

            xml.WriteStartElement(_keyCanvasSize);
            // Height goes to the high 16 bits and width to the low 16 bits. A canvas 800 wide and
            // 480 high is stored as 480 * 65536 + 800 = 31458080, which LoadFromXml splits back
            // into Minor 800 for width and Major 480 for height.
            xml.WriteValue( (CanvasSize.Height << 16) | _canvasSize.Width);
            xml.WriteEndElement();

            xml.WriteStartElement(_keyEngineVersion);
            // Both the engine and the executable elements carry ClientVersion; on load either one
            // sets it, and the later element in the file wins.
            xml.WriteValue(ClientVersion.ToString());
            xml.WriteEndElement();

            xml.WriteStartElement(_keyClientVersion);
            xml.WriteValue(ClientVersion.ToString());
            xml.WriteEndElement();

            xml.WriteStartElement(_keyTECPVersion);
            xml.WriteValue(TECPVersion);
            xml.WriteEndElement();

            xml.WriteEndElement();
        }

        /// <summary>
        /// Packs "major.minor" into one integer the same way as the canvas size, so "1.2" becomes
        /// 65538. Any value without exactly one dot, including an empty string, is written
        /// unchanged, and parts that are not ushort numbers throw.
        /// </summary>
        static string PackMajorMinor(string val)
        {
            string[] parts = val.Split('.');
            if (parts.Length != 2) return val;
            return ((ushort.Parse(parts[0]) << 16) | ushort.Parse(parts[1])).ToString();
        }

        void LoadFromXml(XmlElement xml)
        {
            if (string.Compare(xml.Name, _keyUniplayVersionData) != 0) return;

            foreach (XmlNode xn in xml.ChildNodes)
            {
                switch (xn.Name)
                {
                    case _keyPlatform:
                        Platform = (Platform)Enum.Parse(typeof(Platform), xn.InnerText);
                        break;
                    case _keyWindowsVersion:
                        // The stored integer is turned back into "major.minor" text, the inverse
                        // of PackMajorMinor.
                        WindowsVersion = MajorMinor.FromSingleValueString(xn.InnerText).ToSingleValueString();
                        break;
                    case _keyCanvasSize:
                        MajorMinor mj = MajorMinor.FromSingleValueString(xn.InnerText);
                        _canvasSize.Width = mj.Minor;
                        _canvasSize.Height = mj.Major;
                        break;
                    case _keyClientVersion:
                    case _keyEngineVersion:
                        // Version parsing throws on text that is not a two- to four-part version.
                        ClientVersion = new Version(xn.InnerText);
                        break;
                    case _keyTECPVersion:
                        TECPVersion = xn.InnerText;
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
    }
}
