/*
 * Ethernet connection settings holding a peer IP and two 16-bit ports, read from and written to
 * the base class's string map. CreateFrom checks that each required key exists, and
 * CreateFromParams starts from the defaults, then validates and converts the values. The settings
 * create a TCP port on the communications port and compare by IP and ports alone.
 */
namespace Jalvador.MotionPerfect
{
    using System;
    using System.Collections.Generic;

    using Jalvador.CommunicationsLibrary;
    using MotionPerfect.LocalResources;

    public class ConnectionSettingsEthernet : ConnectionSettings
    {
        /// <summary>
        /// The member names are the map keys, so renaming one changes the stored format.
        /// </summary>
        protected enum Keys
        {
            IP,
            Port,
            RemotePort
        }

        public ConnectionSettingsEthernet()
        {
            LoadDefaults();
        }

        public void LoadDefaults()
        {
            IP = JalvadorData_t.TcpDefaultPeerAddress;
            Port = JalvadorData_t.TcpMPEPort;
            RemotePort = JalvadorData_t.TcpREMOTEPort;
        }

        public string IP { get; set; }
        public Int16 Port { get; set; }
        public Int16 RemotePort { get; set; }

        /// <summary>
        /// UserDescription is optional and defaults to empty; a missing IP, Port or RemotePort
        /// throws with that key's name.
        /// </summary>
        public static ConnectionSettingsEthernet CreateFrom(Dictionary<string, string> src)
        {
            string strUserDescription;
            if (false == src.TryGetValue(_keyUserDescription, out strUserDescription)) strUserDescription = string.Empty;

            string strIP;
            if (false == src.TryGetValue(Keys.IP.ToString(), out strIP)) throw new ApplicationException(string.Format(StringTable.ErrSettingXMissing, Keys.IP));

            String strPort;
            if (false == src.TryGetValue(Keys.Port.ToString(), out strPort)) throw new ApplicationException(string.Format(StringTable.ErrSettingXMissing, Keys.Port));

            string strRemotePort;
            if (false == src.TryGetValue(Keys.RemotePort.ToString(), out strRemotePort)) throw new ApplicationException(string.Format(StringTable.ErrSettingXMissing, Keys.RemotePort));

            return CreateFromParams(strIP, strPort, strRemotePort, strUserDescription);
        }

        public static ConnectionSettingsEthernet CreateFromParams(string strIP, string strPort, string strRemotePort, string strUserDescription)
        {
            var sol = new ConnectionSettingsEthernet();

            // Only an empty IP is rejected here; its form is not checked.
            if (strIP.Length == 0) throw new ApplicationException(string.Format(StringTable.ErrSettingXWrong, Keys.IP));
            sol.IP = strIP;

            Int16 port;
            // Int16.TryParse limits ports to -32768..32767, so "40000" fails and throws, as does
            // an empty or non-numeric string.
            if (false == Int16.TryParse(strPort, out port)) throw new ApplicationException(string.Format(StringTable.ErrSettingXWrong, Keys.Port));
            sol.Port = port;
            
            Int16 remotePort;
            if (false == Int16.TryParse(strRemotePort, out remotePort)) throw new ApplicationException(string.Format(StringTable.ErrSettingXWrong, Keys.RemotePort));
            sol.RemotePort = remotePort;

            sol.UserDescription = strUserDescription;

            return sol;
        }

        public override void CreateCommsPort(CommunicationsPort comm, ICommunicationsContext context)
        {
            // A false return from CreateTCP becomes an exception.
            if (false == comm.CreateTCP(IP, Port, RemotePort, 500, context)) throw new ApplicationException(StringTable.ErrCreateTcpConnection);
        }

        public override void PrepareCommsPort()
        {
        }

        /// <summary>
        /// Uses the layout CreateFrom expects, so ToString output parses back to equal settings. An
        /// empty UserDescription is left out and reads back as empty.
        /// </summary>
        public override Dictionary<string, string> ToDictionary()
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            d.Add(ConnectionType.Type.ToString(), ConnectionType.Ethernet.ToString());
            if (!string.IsNullOrEmpty(UserDescription)) d.Add(_keyUserDescription, UserDescription);

            d.Add(Keys.IP.ToString(), IP);
            d.Add(Keys.Port.ToString(), Port.ToString());
            d.Add(Keys.RemotePort.ToString(), RemotePort.ToString());
            return d;
        }

        public override String Description
        {
            get
            {
                return string.Format("{0},{1}", ConnectionType.Ethernet.ToString(), IP);
            }
        }

        public override String DescriptionNoType
        {
            get
            {
                return string.Format("{0},{1}", IP, Port);
            }
        }

        public override ConnectionType ConnectionType
        {
            get { return ConnectionType.Ethernet; }
        }

        /// <summary>
        /// Fixed at one; assigned values are discarded.
        /// </summary>
        public override UInt32 MaxConnectionAttempts
        {
            get { return 1; }
            set { }
        }

        /// <summary>
        /// UserDescription takes no part, so two entries that differ only in description are equal;
        /// IP compares case-sensitively.
        /// </summary>
        public override Boolean Equals(Object obj)
        {
            ConnectionSettingsEthernet other = obj as ConnectionSettingsEthernet;
            if (null == other)
                return false;

            return this.IP == other.IP &&
                this.Port == other.Port &&
                this.RemotePort == other.RemotePort;
        }

        public override Int32 GetHashCode()
        {
            // Hashes the same three fields as Equals; unchecked lets the multiply by 397 wrap
            // instead of throwing on overflow.
            unchecked
            {
                Int32 hash = (null == IP) ? 0 : IP.GetHashCode();
                hash = (hash * 397) ^ Port.GetHashCode();
                hash = (hash * 397) ^ RemotePort.GetHashCode();
                return hash;
            }
        }
    }
}
