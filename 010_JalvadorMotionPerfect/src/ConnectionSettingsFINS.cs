/*
 * Holds the settings of a FINS link: the peer's IP, its FINS port (9600 by default) and the
 * destination unit address. CreateFrom rebuilds them from the string dictionary that ToDictionary
 * writes. It throws an ApplicationException with a localized message when a key is missing or a
 * value does not parse. CreateCommsPort hands the three values to CommunicationsPort.CreateFINS.
 * Equality and hashing use IP, port and unit address, but not the user description.
 */
namespace Jalvador.MotionPerfect
{
    using System;
    using System.Collections.Generic;

    using Jalvador.CommunicationsLibrary;
    using MotionPerfect.LocalResources;

    /// <summary>
    /// FINS settings: the peer's IP, its FINS port and the destination unit address handed to
    /// CreateFINS.
    /// </summary>
    public class ConnectionSettingsFINS : ConnectionSettings
    {
        /// <summary>
        /// Each member's name is its dictionary key; for example, Keys.Port.ToString() gives
        /// "Port".
        /// </summary>
        protected enum Keys
        {
            IP,
            Port,
            UnitAddress
        }

        public ConnectionSettingsFINS()
        {
            IP = string.Empty;
            Port = 9600;
            UnitAddress = 0;
        }

        public string IP { get; set; }
        public Int16 Port { get; set; }
        public byte UnitAddress { get; set; }

        public static ConnectionSettingsFINS CreateFrom(Dictionary<string, string> src)
        {
            string strUserDescription;
            // The user description is optional and becomes empty when absent.
            if (false == src.TryGetValue(_keyUserDescription, out strUserDescription)) strUserDescription = string.Empty;

            string strIP;
            // All three required keys are looked up before any parsing, so a missing key is
            // reported ahead of a malformed value.
            if (false == src.TryGetValue(Keys.IP.ToString(), out strIP)) throw new ApplicationException(string.Format(StringTable.ErrSettingXMissing, Keys.IP));

            string strPort;
            if (false == src.TryGetValue(Keys.Port.ToString(), out strPort)) throw new ApplicationException(string.Format(StringTable.ErrSettingXMissing, Keys.Port));

            string strUnitAddress;
            if (false == src.TryGetValue(Keys.UnitAddress.ToString(), out strUnitAddress)) throw new ApplicationException(string.Format(StringTable.ErrSettingXMissing, Keys.UnitAddress));

            var sol = new ConnectionSettingsFINS();
            // An empty IP is rejected, but nothing else about its format is checked here.
            if (strIP.Length == 0) throw new ApplicationException(string.Format(StringTable.ErrSettingXWrong, Keys.IP));
            sol.IP = strIP;

            Int16 port;
            // Parsing as Int16 means "40000" fails and throws, while a negative text such as "-1"
            // parses and is kept.
            if (false == Int16.TryParse(strPort, out port)) throw new ApplicationException(string.Format(StringTable.ErrSettingXWrong, Keys.Port));
            sol.Port = port;

            byte unitAddress;
            // The unit address must fit a byte, 0 to 255; "256" throws.
            if (false == byte.TryParse(strUnitAddress, out unitAddress)) throw new ApplicationException(string.Format(StringTable.ErrSettingXWrong, Keys.UnitAddress));
            sol.UnitAddress = unitAddress;

            sol.UserDescription = strUserDescription;
            return sol;
        }

        public override void CreateCommsPort(CommunicationsPort comm, ICommunicationsContext context)
        {
            // CreateFINS reports failure by returning false, which becomes an exception here.
            if (false == comm.CreateFINS(IP, Port, UnitAddress, context)) throw new ApplicationException(StringTable.ErrCreateFinsConnection);
        }

        public override void PrepareCommsPort()
        {
        }

        public override Dictionary<string, string> ToDictionary()
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            // The Type key comes first so a reader can tell which settings class to build; the
            // description is written only when it is not empty, which matches CreateFrom's empty
            // default.
            d.Add(ConnectionType.Type.ToString(), ConnectionType.FINS.ToString());
            if (!string.IsNullOrEmpty(UserDescription)) d.Add(_keyUserDescription, UserDescription);
            d.Add(Keys.IP.ToString(), IP);
            d.Add(Keys.Port.ToString(), Port.ToString());
            d.Add(Keys.UnitAddress.ToString(), UnitAddress.ToString());
            return d;
        }

        public override String Description
        {
            // Unlike DescriptionNoType, this text shows the type and IP but no port.
            get { return string.Format("{0},{1}", ConnectionType.FINS.ToString(), IP); }
        }

        public override String DescriptionNoType
        {
            get { return string.Format("{0},{1}", IP, Port); }
        }

        public override ConnectionType ConnectionType
        {
            get { return ConnectionType.FINS; }
        }

        public override UInt32 MaxConnectionAttempts
        {
            // A FINS link is always tried once, and the setter ignores any value it is given.
            get { return 1; }
            set { }
        }

        public override Boolean Equals(Object obj)
        {
            ConnectionSettingsFINS other = obj as ConnectionSettingsFINS;
            return null != other && this.IP == other.IP && this.Port == other.Port && this.UnitAddress == other.UnitAddress;
        }

        public override Int32 GetHashCode()
        {
            // A null IP hashes as 0; all three fields also appear in Equals, so equal settings
            // hash alike.
            return (null == IP ? 0 : IP.GetHashCode()) ^ Port.GetHashCode() ^ UnitAddress.GetHashCode();
        }
    }
}
