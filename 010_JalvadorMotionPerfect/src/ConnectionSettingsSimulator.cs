/*
 * Holds the settings of a simulated controller: the host, the MPE port (23 by default), the remote
 * port (3240 by default), and optionally which installed simulator version and program to run.
 * Settings can come from a saved dictionary (CreateFrom), from a running simulator
 * (CreateFromSimulator), or be made for a new instance on free ports (CreateNewInstanceSettings).
 * CreateParameters goes the other way, to the SimulatorParameters form a simulator reports.
 * CreateCommsPort asks a SimulatorManager whether a running simulator already matches on address
 * and MPE port, starts one if none does, and then opens a TCP connection. Setters raise change
 * notifications only when the value actually changes.
 */
namespace Jalvador.MotionPerfect
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Net;

    using Jalvador.CommunicationsLibrary;
    using Jalvador.MotionPerfect.Simulator;
    using MotionPerfect.LocalResources;

    /// <summary>
    /// Settings of a simulated controller: the address and ports the simulator serves, and which
    /// installed simulator (version, program) runs it. Connecting starts that simulator when none
    /// runs with these settings, then connects over TCP as to an Ethernet controller.
    /// </summary>
    public class ConnectionSettingsSimulator : ConnectionSettings
    {
        /// <summary>
        /// Each member's name is its dictionary key; for example, Keys.RemotePort.ToString() gives
        /// "RemotePort".
        /// </summary>
        protected enum Keys
        {
            IP,
            Port,
            RemotePort,
            Version,
            PathToImage
        }

        /// <summary>
        /// Defaults to the local loopback address, where a started simulator is reached.
        /// </summary>
        public const string DefaultIP = "127.0.0.1";
        public const Int16 DefaultPort = 23;
        public const Int16 DefaultRemotePort = 3240;

        private string _ip = DefaultIP;
        private Int16 _port = DefaultPort;
        private Int16 _remotePort = DefaultRemotePort;
        private string _version;
        private string _pathToImage;
        /// <summary>
        /// Defaults to three attempts and can be changed, whereas the other connection types always
        /// try once.
        /// </summary>
        private uint _maxConnectionAttempts = 3;

        public string IP
        {
            get { return _ip; }
            set { if (_ip != value) { _ip = value; NotifyPropertyChanged("IP"); } }
        }

        public Int16 Port
        {
            get { return _port; }
            set { if (_port != value) { _port = value; NotifyPropertyChanged("Port"); } }
        }

        public Int16 RemotePort
        {
            get { return _remotePort; }
            set { if (_remotePort != value) { _remotePort = value; NotifyPropertyChanged("RemotePort"); } }
        }

        /// <summary>
        /// The simulator version to run; null or empty (or the "not set" entry) for any.
        /// </summary>
        public string Version
        {
            get { return _version; }
            set
            {
                // The "not set" entry is stored as null, so it is never compared or written out as
                // a real version.
                if (value == StringTable.StrNotSet) value = null;
                if (_version != value) { _version = value; NotifyPropertyChanged("Version"); }
            }
        }

        /// <summary>
        /// The simulator program to run; null or empty (or the "not set" entry) for the latest.
        /// </summary>
        public string PathToImage
        {
            get { return _pathToImage; }
            set
            {
                if (value == StringTable.StrNotSet) value = null;
                if (_pathToImage != value) { _pathToImage = value; NotifyPropertyChanged("PathToImage"); }
            }
        }

        public static ConnectionSettingsSimulator CreateFrom(Dictionary<string, string> src)
        {
            var sol = new ConnectionSettingsSimulator();
            string value;
            // The user description is optional; when absent, it keeps its default.
            if (src.TryGetValue(_keyUserDescription, out value)) sol.UserDescription = value;

            if (false == src.TryGetValue(Keys.IP.ToString(), out value)) throw new ApplicationException(string.Format(StringTable.ErrSettingXMissing, Keys.IP));
            // An empty IP is rejected, but nothing else about its format is checked here.
            if (value.Length == 0) throw new ApplicationException(string.Format(StringTable.ErrSettingXWrong, Keys.IP));
            sol.IP = value;

            Int16 port;
            if (false == src.TryGetValue(Keys.Port.ToString(), out value)) throw new ApplicationException(string.Format(StringTable.ErrSettingXMissing, Keys.Port));
            // Parsing as Int16 means "40000" fails and throws.
            if (false == Int16.TryParse(value, out port)) throw new ApplicationException(string.Format(StringTable.ErrSettingXWrong, Keys.Port));
            sol.Port = port;

            // RemotePort is optional and keeps 3240 when absent, but a value that is present must
            // parse.
            if (src.TryGetValue(Keys.RemotePort.ToString(), out value))
            {
                if (false == Int16.TryParse(value, out port)) throw new ApplicationException(string.Format(StringTable.ErrSettingXWrong, Keys.RemotePort));
                sol.RemotePort = port;
            }
            // Version and path are optional; the setters also turn the "not set" entry into null.
            if (src.TryGetValue(Keys.Version.ToString(), out value)) sol.Version = value;
            if (src.TryGetValue(Keys.PathToImage.ToString(), out value)) sol.PathToImage = value;
            return sol;
        }

        /// <summary>
        /// Settings that reach a running simulator; with setVersion and setPathToImage the
        /// settings also name the simulator program it runs.
        /// </summary>
        public static ConnectionSettingsSimulator CreateFromSimulator(SimulatorProxy simulator, bool setVersion, bool setPathToImage)
        {
            var sol = new ConnectionSettingsSimulator();
            // With no parameters reported, the settings keep their defaults for address and ports.
            SimulatorParameters p = simulator.SimulatorParameters;
            if (p != null)
            {
                IPAddress ip = p[SimulatorParameters.KeyIP] as IPAddress;
                string host = p[SimulatorParameters.KeyHostName] as string;
                // A reported IP address wins, then a non-empty host name, then the loopback
                // default.
                sol.IP = ip != null ? ip.ToString() : (string.IsNullOrEmpty(host) ? DefaultIP : host);
                // Ports come as UInt16 and are cast unchecked, so 40000 becomes -25536;
                // CreateParameters casts back, so the port survives the round trip.
                if (p[SimulatorParameters.KeyMPEPort] is UInt16) sol.Port = unchecked((Int16)(UInt16)p[SimulatorParameters.KeyMPEPort]);
                if (p[SimulatorParameters.KeyRemotePort] is UInt16) sol.RemotePort = unchecked((Int16)(UInt16)p[SimulatorParameters.KeyRemotePort]);
            }
            if (setVersion || setPathToImage)
            {
                // The installation is looked up only when a flag asks for it; if none is found,
                // Version and PathToImage stay null.
                SimulatorInstallation installation = SimulatorManager.FindInstallationOf(simulator);
                if (installation != null)
                {
                    if (setVersion) sol.Version = installation.Version;
                    if (setPathToImage) sol.PathToImage = installation.PathToImage;
                }
            }
            return sol;
        }

        /// <summary>
        /// Settings for one more simulator: on 127.0.0.1, with ports no existing instance uses,
        /// running the given installation (named in the settings as the flags say).
        /// </summary>
        public static ConnectionSettingsSimulator CreateNewInstanceSettings(IEnumerable<SimulatorParameters> existing, SimulatorInstallation installation, bool setVersion, bool setPathToImage, uint maxConnectionAttempts)
        {
            // MPE and remote ports of all instances go into one set, so a number used for either
            // kind blocks both.
            var used = new HashSet<int>();
            foreach (SimulatorParameters p in existing.Where(x => x != null))
            {
                foreach (string key in new[] { SimulatorParameters.KeyMPEPort, SimulatorParameters.KeyRemotePort })
                {
                    if (p[key] is UInt16)
                        used.Add((UInt16)p[key]);
                }
            }
            var sol = new ConnectionSettingsSimulator();
            sol.MaxConnectionAttempts = maxConnectionAttempts;
            // The first instance takes the controller's usual ports, the others pairs from 4000.
            int port = DefaultPort, remotePort = DefaultRemotePort;
            // The defaults 23 and 3240 are tried first; if either is taken, n=0 gives 4000/4001,
            // and if those clash, n=1 gives 4002/4003, and so on.
            for (int n = 0; used.Contains(port) || used.Contains(remotePort); n++)
            {
                port = 4000 + 2 * n;
                remotePort = port + 1;
            }
            sol.Port = (Int16)port;
            sol.RemotePort = (Int16)remotePort;
            if (installation != null)
            {
                if (setVersion) sol.Version = installation.Version;
                if (setPathToImage) sol.PathToImage = installation.PathToImage;
            }
            return sol;
        }

        /// <summary>
        /// The simulator parameters these settings stand for (as a running simulator reports them).
        /// </summary>
        public SimulatorParameters CreateParameters()
        {
            var p = new SimulatorParameters();
            // The host name is always set, but KeyIP only when IP parses as an address;
            // "localhost" yields no KeyIP, and CreateFromSimulator then reads the host name back.
            p[SimulatorParameters.KeyHostName] = IP;
            IPAddress ip;
            if (IPAddress.TryParse(IP, out ip))
                p[SimulatorParameters.KeyIP] = ip;
            // The unchecked cast mirrors the one in CreateFromSimulator, keeping negative Int16
            // ports reversible.
            p[SimulatorParameters.KeyMPEPort] = unchecked((UInt16)Port);
            p[SimulatorParameters.KeyRemotePort] = unchecked((UInt16)RemotePort);
            return p;
        }

        public void CopyFrom(ConnectionSettingsSimulator other)
        {
            // Copying goes through the setters, so each notifying property that changes raises its
            // notification; MaxConnectionAttempts is copied too.
            IP = other.IP;
            Port = other.Port;
            RemotePort = other.RemotePort;
            Version = other.Version;
            PathToImage = other.PathToImage;
            MaxConnectionAttempts = other.MaxConnectionAttempts;
            UserDescription = other.UserDescription;
        }

        /// <summary>
        /// Two settings match when they reach the same simulator (same address and MPE port).
        /// </summary>
        public bool Match(ConnectionSettingsSimulator other)
        {
            if (other == null)
                return false;
            // Remote port, version and path are ignored here; Equals adds those checks.
            return Port == other.Port && SameAddress(IP, other.IP);
        }

        private static bool SameAddress(string a, string b)
        {
            if (string.Equals(a, b, StringComparison.OrdinalIgnoreCase))
                return true;
            IPAddress ia, ib;
            return IPAddress.TryParse(a, out ia) && IPAddress.TryParse(b, out ib) && ia.Equals(ib);
        }

        /// <summary>
        /// Starts the simulator when none serves these settings, then opens the TCP link to it.
        /// </summary>
        public override void CreateCommsPort(CommunicationsPort comm, ICommunicationsContext context)
        {
            // The manager lives only for the check and start, and is disposed before the TCP link
            // opens.
            using (var sm = new SimulatorManager())
            {
                // Running simulators are converted without version or path, so only address and
                // MPE port decide whether one already serves these settings.
                if (!sm.RunningSimulators.Any(r => Match(CreateFromSimulator(r, false, false))))
                {
                    string error = null;
                    // RunSimulator signals failure by returning null and fills in the error text,
                    // which becomes the exception message.
                    if (sm.RunSimulator(this, ref error) == null)
                        throw new ApplicationException(error);
                }
            }
            // Reached whether the simulator was already running or just started; a false result
            // becomes an exception.
            if (false == comm.CreateTCP(IP, Port, RemotePort, 500, context)) throw new ApplicationException(StringTable.ErrCreateTcpConnection);
        }

        public override void PrepareCommsPort()
        {
        }

        public override Dictionary<string, string> ToDictionary()
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            d.Add(ConnectionType.Type.ToString(), ConnectionType.Simulator.ToString());
            if (!string.IsNullOrEmpty(UserDescription)) d.Add(_keyUserDescription, UserDescription);
            d.Add(Keys.IP.ToString(), IP);
            // Ports are written with the invariant culture, so no culture-specific formatting
            // enters the saved strings.
            d.Add(Keys.Port.ToString(), Port.ToString(CultureInfo.InvariantCulture));
            d.Add(Keys.RemotePort.ToString(), RemotePort.ToString(CultureInfo.InvariantCulture));
            // Version and path are written only when set, so reading the dictionary back leaves
            // them null.
            if (!string.IsNullOrEmpty(Version)) d.Add(Keys.Version.ToString(), Version);
            if (!string.IsNullOrEmpty(PathToImage)) d.Add(Keys.PathToImage.ToString(), PathToImage);
            return d;
        }

        public override String Description
        {
            get { return string.Format("{0},{1}", ConnectionType.Simulator.ToString(), DescriptionNoType); }
        }

        public override String DescriptionNoType
        {
            get { return string.Format("{0},{1}", IP, Port); }
        }

        public override ConnectionType ConnectionType
        {
            get { return ConnectionType.Simulator; }
        }

        /// <summary>
        /// A simulator just started takes a moment to serve its port, so connecting tries again.
        /// </summary>
        public override UInt32 MaxConnectionAttempts
        {
            get { return _maxConnectionAttempts; }
            // Unlike the other connection types, the setter stores the value, which
            // CreateNewInstanceSettings and CopyFrom use.
            set { _maxConnectionAttempts = value; }
        }

        public override Boolean Equals(Object obj)
        {
            ConnectionSettingsSimulator other = obj as ConnectionSettingsSimulator;
            // Null and empty count as the same; the version is compared with case, the path
            // without.
            return null != other && Match(other) && RemotePort == other.RemotePort &&
                string.Equals(Version ?? string.Empty, other.Version ?? string.Empty) &&
                string.Equals(PathToImage ?? string.Empty, other.PathToImage ?? string.Empty, StringComparison.OrdinalIgnoreCase);
        }

        public override Int32 GetHashCode()
        {
            // Only the ports are hashed; Equals requires both to be equal, so equal settings hash
            // alike even though their address texts may differ.
            return Port.GetHashCode() ^ RemotePort.GetHashCode();
        }
    }
}
