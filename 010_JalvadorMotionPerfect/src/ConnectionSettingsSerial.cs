/*
 * Holds the settings of a serial link: the COM port number kept as text, and a PortMode_t.
 * CreateFrom requires the Port key, falls back to the normal mode when PortMode is absent, and
 * passes both to CreateFromParams. That method checks that the port is from 1 to 255 and parses
 * the mode without regard to case. PortName turns the number into a "COM" name, which
 * CreateCommsPort hands to CreateRS232 together with the mode.
 */
namespace Jalvador.MotionPerfect
{
    using System;
    using System.Collections.Generic;

    using Jalvador.CommunicationsLibrary;
    using MotionPerfect.LocalResources;

    /// <summary>
    /// Serial settings: the COM port number ("1" for COM1) and the port mode handed to CreateRS232.
    /// </summary>
    public class ConnectionSettingsSerial : ConnectionSettings
    {
        protected enum Keys
        {
            Port,
            PortMode
        }

        public ConnectionSettingsSerial()
        {
            // The port is kept as bare digits; "1" gives the port name "COM1".
            Port = "1";
            PortMode = PortMode_t.normal;
        }

        public string Port { get; set; }
        public PortMode_t PortMode { get; set; }

        public static ConnectionSettingsSerial CreateFrom(Dictionary<string, string> src)
        {
            string strUserDescription;
            if (false == src.TryGetValue(_keyUserDescription, out strUserDescription)) strUserDescription = string.Empty;

            string strPort;
            if (false == src.TryGetValue(Keys.Port.ToString(), out strPort)) throw new ApplicationException(string.Format(StringTable.ErrSettingXMissing, Keys.Port));

            string strPortMode;
            // A missing mode falls back to normal instead of failing, unlike a missing port.
            if (false == src.TryGetValue(Keys.PortMode.ToString(), out strPortMode)) strPortMode = PortMode_t.normal.ToString();

            return CreateFromParams(strPort, strPortMode, strUserDescription);
        }

        public static ConnectionSettingsSerial CreateFromParams(string strPort, string strPortMode, string strUserDescription)
        {
            var sol = new ConnectionSettingsSerial();

            int port;
            // Null, empty, non-numeric or out-of-range values throw; for example "0" and "256"
            // fail, "255" passes.
            if (string.IsNullOrEmpty(strPort) || false == int.TryParse(strPort, out port) || port < 1 || port > 255) throw new ApplicationException(string.Format(StringTable.ErrSettingXWrong, Keys.Port));
            // The port is written back from the parsed number, so "007" is stored as "7" and names
            // COM7; equal ports therefore compare equal as strings.
            sol.Port = port.ToString();

            PortMode_t portMode;
            // The third argument makes the parse ignore case, so "NORMAL" gives PortMode_t.normal.
            if (false == Enum.TryParse(strPortMode, true, out portMode)) throw new ApplicationException(string.Format(StringTable.ErrSettingXWrong, Keys.PortMode));
            sol.PortMode = portMode;

            sol.UserDescription = strUserDescription;
            return sol;
        }

        public string PortName
        {
            // For example, Port "3" gives "COM3".
            get { return "COM" + Port; }
        }

        public override void CreateCommsPort(CommunicationsPort comm, ICommunicationsContext context)
        {
            // CreateRS232 reports failure by returning false, which becomes an exception here.
            if (false == comm.CreateRS232(PortName, PortMode, context)) throw new ApplicationException(StringTable.ErrCreateSerialConnection);
        }

        public override void PrepareCommsPort()
        {
        }

        public override Dictionary<string, string> ToDictionary()
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            d.Add(ConnectionType.Type.ToString(), ConnectionType.Serial.ToString());
            // The description is written only when it is set, which matches CreateFrom's empty
            // default.
            if (!string.IsNullOrEmpty(UserDescription)) d.Add(_keyUserDescription, UserDescription);
            d.Add(Keys.Port.ToString(), Port);
            d.Add(Keys.PortMode.ToString(), PortMode.ToString());
            return d;
        }

        public override String Description
        {
            // Shows the type and the COM name, for example "Serial,COM1".
            get { return string.Format("{0},{1}", ConnectionType.Serial.ToString(), PortName); }
        }

        public override String DescriptionNoType
        {
            get { return PortName; }
        }

        public override ConnectionType ConnectionType
        {
            get { return ConnectionType.Serial; }
        }

        public override UInt32 MaxConnectionAttempts
        {
            // A serial link is always tried once, and the setter ignores any value it is given.
            get { return 1; }
            set { }
        }

        public override Boolean Equals(Object obj)
        {
            ConnectionSettingsSerial other = obj as ConnectionSettingsSerial;
            if (null == other)
                return false;
            // Port and mode decide equality, and the user description is ignored.
            return this.Port == other.Port && this.PortMode == other.PortMode;
        }

        public override Int32 GetHashCode()
        {
            // A null port hashes as 0; both fields also appear in Equals, so equal settings hash
            // alike.
            return (null == Port ? 0 : Port.GetHashCode()) ^ PortMode.GetHashCode();
        }
    }
}
