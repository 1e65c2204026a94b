/*
 * The base class for connection settings, with a factory that reads a string map and dispatches on
 * its Type entry to the matching subclass parser. Each subclass builds that map in ToDictionary,
 * and the map is turned into a pipe-separated string or XML attributes and back again, so every
 * format returns through CreateFrom.
 */
namespace Jalvador.MotionPerfect
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.ComponentModel;
    using System.Xml.Linq;

    using Jalvador.CommunicationsLibrary;
    using Jalvador.SharedLibrary;
    using MotionPerfect.LocalResources;

	public abstract class ConnectionSettings : NotifyPropertyChangedBase
	{
		public static ConnectionSettings CreateFrom(Dictionary<string, string> src)
		{
			string strType;
			// The key is the name of the ConnectionType.Type member. A missing or empty value
			// throws, and Enum.Parse ignores case but throws for names the enum lacks.
			if(false == (src.TryGetValue(ConnectionType.Type.ToString(), out strType) && strType.Length > 0)) throw new ApplicationException(string.Format(StringTable.ErrWrongConnectionTypeX, strType));
			ConnectionType type = (ConnectionType)(Enum.Parse(typeof(ConnectionType), strType, true));

			switch(type)
			{
			case ConnectionType.Serial: return ConnectionSettingsSerial.CreateFrom(src);
			case ConnectionType.USB: return ConnectionSettingsUSB.CreateFrom(src);
            case ConnectionType.Ethernet: return ConnectionSettingsEthernet.CreateFrom(src);
			case ConnectionType.PCI: return ConnectionSettingsPCI.CreateFrom(src);
			case ConnectionType.FINS: return ConnectionSettingsFINS.CreateFrom(src);
            case ConnectionType.Simulator: return ConnectionSettingsSimulator.CreateFrom(src);
            }

            // Reached for parsed enum values that the switch does not list.
            throw new ApplicationException(StringTable.ErrConnectionTypeUnsupported);
		}

		public static ConnectionSettings CreateFromString(string src)
		{
			Dictionary<string,string> dic = StringToDictionary(src,'|');
			return CreateFrom(dic);
		}

		public static ConnectionSettings CreateFromXml(XElement element)
		{
			Dictionary<string,string> dic = new Dictionary<string,string>();
			foreach(var pair in element.Attributes())
			{
				dic.Add(pair.Name.LocalName,pair.Value);
			}
			return CreateFrom(dic);
		}

		public XElement SaveAsXml()
		{
			// Each map entry becomes an attribute of a Connection element, which CreateFromXml
			// reads back into the same map.
			return new XElement(_keyConnection,
				from c in this.ToDictionary()
				select new XAttribute(c.Key, c.Value)
			);
		}

		public override string ToString()
		{
			return DictionaryToString(ToDictionary(),'|');
		}

		public abstract void CreateCommsPort(CommunicationsPort comm, ICommunicationsContext context);
        public abstract void PrepareCommsPort();
        public abstract string Description {get;}
        public abstract string DescriptionNoType {get;}

        public string UserDescription
		{
			get
			{
				return _userDescription;
			}
			set
			{
				if(_userDescription != value)
				{
					_userDescription = value;
					NotifyPropertyChanged("UserDescription");
				}
			}
		}

		public abstract Dictionary<string,string> ToDictionary();

		/// <summary>
		/// Example: "Type=Ethernet|Port=5" gives two entries. Each entry must split into exactly
		/// two parts, so an empty string, a missing '=' or a value holding '=' throws. A repeated
		/// key keeps its last value.
		/// </summary>
		private static Dictionary<string,string> StringToDictionary(string s,char separator)
		{
			var dic = new Dictionary<string,string>();

			string[] entries = s.Split(separator);
			foreach(string es in entries)
			{
				String[] t = es.Split('=');
				if(2 != t.Length) throw new ApplicationException(Jalvador.SharedLibrary.Properties.Localizable.ErrParseData);
				dic[t[0]] = t[1];
			}

			return dic;
		}

		private string DictionaryToString(Dictionary<string,string> d,char separator)
		{
			var s = new StringBuilder(256);
			int count = d.Count;
			foreach(var pair in d)
			{
				s.Append(pair.Key);
				s.Append('=');
				s.Append(pair.Value);
				// The pre-decrement puts the separator between entries only, never after the last
				// one.
				if(0 < --count)
                    s.Append(separator);
			}
			return s.ToString();
		}

        public abstract uint MaxConnectionAttempts {get;set;}
        public abstract ConnectionType ConnectionType {get;}

		protected ConnectionSettings()
        {
        }

		private string _userDescription;
		public const string _keyConnection = "Connection";
        public const string _keyUserDescription = "UserDescription";
	}
}
