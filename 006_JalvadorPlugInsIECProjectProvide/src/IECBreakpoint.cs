using System;
using System.Globalization;
using System.Xml;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IECProjectProvider
{
    /// <summary>
    /// A breakpoint at a line and column of an IEC program, known to the runtime by BkpID once set
    /// there (-1 while not set). Stored in the project's editor state as an "IECBreakpoint" element.
    /// </summary>
    public class IECBreakpoint : NotifyPropertyChangedBase, IBreakpoint
    {
        private readonly BreakpointManager _manager;
        private bool _isBkpEnabled;
        private int _bkpID = -1;

        public IECBreakpoint(BreakpointManager manager)
        {
            _manager = manager;
        }

        public IECBreakpoint(BreakpointManager manager, string programName, int line, int pos)
            : this(manager)
        {
            BkpFile = programName;
            BkpLine = line;
            BkpPos = pos;
        }

        public BreakpointManager Manager { get { return _manager; } }

        public IBreakpointProvider BkpProvider { get { return _manager; } }

        /// <summary>Name of the program the breakpoint is in.</summary>
        public string BkpFile { get; private set; }
        public int BkpLine { get; private set; }
        public int BkpPos { get; private set; }

        public int BkpID
        {
            get { return _bkpID; }
            set
            {
                if (_bkpID == value)
                    return;
                _bkpID = value;
                NotifyPropertyChanged("BkpID");
                NotifyPropertyChanged("IsHit");
            }
        }

        public bool IsHit { get { return _bkpID >= 0; } }

        public bool IsBkpEnabled
        {
            get { return _isBkpEnabled; }
            set
            {
                if (_isBkpEnabled == value)
                    return;
                _isBkpEnabled = value;
                NotifyPropertyChanged("IsBkpEnabled");
            }
        }

        /// <summary>"program: (column, line)", the form the runtime reports hits in.</summary>
        public string CodeLocation
        {
            get { return string.Format(CultureInfo.InvariantCulture, "{0}: ({1}, {2})", BkpFile, BkpPos, BkpLine); }
        }

        public void SaveAsXml(XmlWriter xml)
        {
            xml.WriteStartElement("IECBreakpoint");
            xml.WriteAttributeString("File", BkpFile ?? string.Empty);
            xml.WriteAttributeString("Line", BkpLine.ToString(CultureInfo.InvariantCulture));
            xml.WriteAttributeString("Pos", BkpPos.ToString(CultureInfo.InvariantCulture));
            xml.WriteAttributeString("Enabled", IsBkpEnabled ? "1" : "0");
            xml.WriteEndElement();
        }

        /// <summary>Throws when an attribute is missing or not a number.</summary>
        public void LoadFromXml(XmlElement xml)
        {
            BkpFile = xml.GetAttribute("File");
            BkpLine = int.Parse(xml.GetAttribute("Line"), CultureInfo.InvariantCulture);
            BkpPos = int.Parse(xml.GetAttribute("Pos"), CultureInfo.InvariantCulture);
            _isBkpEnabled = xml.GetAttribute("Enabled") == "1";
        }

        public override string ToString()
        {
            return CodeLocation;
        }
    }
}
