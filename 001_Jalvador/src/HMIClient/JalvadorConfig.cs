using System;
using System.IO;
using System.Text;
using System.Xml;
using Jalvador.HMI.Support;

namespace Jalvador.HMIClient
{
    /// <summary>
    /// The panel settings, kept in JalvadorConfig.tgi beside the program. The root element and the
    /// MCAddress, LocalAddress, Gateway, Port, Locale and ExtraKbdLocales elements are the ones the
    /// HMI designer's TGI writes; the other elements are the panel's own, and the designer keeps
    /// them as unknown elements. A missing element keeps its default.
    /// </summary>
    public class JalvadorConfig
    {
        public const string FileName = "JalvadorConfig.tgi";
        const string KeyRoot = "JalvadorEngineConfig";

        public string MCAddress = "192.168.0.250";
        public string LocalAddress = "192.168.0.251";
        public string Gateway = "192.168.0.1";
        public string Locale = "en-US";
        public string ExtraKbdLocales;
        public short Port;
        public short ServerPort;
        public short ScreenW = 800;
        public short ScreenH = 480;
        public bool KioskMode;
        public bool HideMouse;
        public bool TopmostWindow;

        private string m_FileName;

        public string Path { get { return m_FileName; } }

        /// <summary>
        /// Reads the file; when it is absent or unreadable the defaults stay and SaveConfigFile
        /// writes a new one.
        /// </summary>
        public static JalvadorConfig Load(string z_FileName)
        {
            JalvadorConfig cfg = new JalvadorConfig();
            cfg.m_FileName = z_FileName;
            if (!File.Exists(z_FileName))
                return cfg;
            try
            {
                XmlDocument xml = new XmlDocument();
                xml.XmlResolver = null;
                xml.Load(z_FileName);
                if (xml.DocumentElement == null || xml.DocumentElement.Name != KeyRoot)
                    throw new ApplicationException("Missing content: " + KeyRoot);
                foreach (XmlNode child in xml.DocumentElement.ChildNodes)
                {
                    if (child.NodeType != XmlNodeType.Element)
                        continue;
                    string v = child.InnerText.Trim();
                    switch (child.Name)
                    {
                        case "MCAddress": cfg.MCAddress = v; break;
                        case "LocalAddress": cfg.LocalAddress = v; break;
                        case "Gateway": cfg.Gateway = v; break;
                        case "Locale": cfg.Locale = v; break;
                        case "ExtraKbdLocales": cfg.ExtraKbdLocales = v.Length > 0 ? v : null; break;
                        case "Port": cfg.Port = Int16.Parse(v); break;
                        case "ServerPort": cfg.ServerPort = Int16.Parse(v); break;
                        case "ScreenW": cfg.ScreenW = Int16.Parse(v); break;
                        case "ScreenH": cfg.ScreenH = Int16.Parse(v); break;
                        case "KioskMode": cfg.KioskMode = Boolean.Parse(v); break;
                        case "HideMouse": cfg.HideMouse = Boolean.Parse(v); break;
                        case "TopmostWindow": cfg.TopmostWindow = Boolean.Parse(v); break;
                    }
                }
            }
            catch (Exception e)
            {
                JalvadorLogger.WriteLine("Error reading {0}: {1}", z_FileName, e.Message);
            }
            return cfg;
        }

        public void SaveConfigFile()
        {
            using (XmlTextWriter xml = new XmlTextWriter(m_FileName, Encoding.UTF8))
            {
                xml.Formatting = Formatting.Indented;
                xml.Indentation = 4;
                xml.WriteStartDocument();
                xml.WriteStartElement(KeyRoot);
                xml.WriteElementString("MCAddress", MCAddress);
                xml.WriteElementString("LocalAddress", LocalAddress);
                xml.WriteElementString("Gateway", Gateway);
                xml.WriteElementString("Port", Port.ToString());
                if (!String.IsNullOrEmpty(Locale))
                    xml.WriteElementString("Locale", Locale);
                if (!String.IsNullOrEmpty(ExtraKbdLocales))
                    xml.WriteElementString("ExtraKbdLocales", ExtraKbdLocales);
                xml.WriteElementString("ServerPort", ServerPort.ToString());
                xml.WriteElementString("ScreenW", ScreenW.ToString());
                xml.WriteElementString("ScreenH", ScreenH.ToString());
                xml.WriteElementString("KioskMode", KioskMode.ToString());
                xml.WriteElementString("HideMouse", HideMouse.ToString());
                xml.WriteElementString("TopmostWindow", TopmostWindow.ToString());
                xml.WriteEndElement();
                xml.WriteEndDocument();
            }
        }

        /// <summary>
        /// The keyboard layouts to load: the UI locale first (the default layout), then the extra
        /// keyboard locales, ';'-separated.
        /// </summary>
        public string GetLocaleFilter()
        {
            if (String.IsNullOrEmpty(ExtraKbdLocales))
                return Locale;
            return String.IsNullOrEmpty(Locale) ? ExtraKbdLocales : Locale + ";" + ExtraKbdLocales;
        }

        /// <summary>CRC16 of the file, sent to the server in the IN handshake; 0 when there is none.</summary>
        public int GetCRC()
        {
            ushort crc;
            return File.Exists(m_FileName) && Utilities.CalculateFileCrc(m_FileName, out crc) ? crc : 0;
        }
    }
}
