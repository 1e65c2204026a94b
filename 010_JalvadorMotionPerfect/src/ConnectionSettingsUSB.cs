/*
 * Holds the settings of a USB connection, which are just a device number kept as a string plus the
 * inherited user description. Settings are loaded through CreateFrom, which reads a saved
 * key/value dictionary and passes the values to CreateFromParams to be checked. ToDictionary
 * writes them back in the same key form. CreateCommsPort then parses the number again and opens
 * the port with it. Equality and hashing look only at DeviceID.
 */
namespace Jalvador.MotionPerfect
{
    using System;
    using System.Collections.Generic;

    using Jalvador.CommunicationsLibrary;
    using MotionPerfect.LocalResources;

    /// <summary>
    /// USB settings: the device (driver instance) number handed to CreateUSB.
    /// </summary>
    public class ConnectionSettingsUSB : ConnectionSettings
    {
        /// <summary>
        /// Member names become dictionary keys through ToString, so renaming DeviceID changes the
        /// key that is read and written.
        /// </summary>
        protected enum Keys
        {
            DeviceID
        }

        public ConnectionSettingsUSB()
        {
            DeviceID = "0";
        }

        public string DeviceID { get; set; }

        public static ConnectionSettingsUSB CreateFrom(Dictionary<string, string> src)
        {
            string strUserDescription;
            if (false == src.TryGetValue(_keyUserDescription, out strUserDescription)) strUserDescription = string.Empty;

            string strDeviceID;
            // The description is optional and falls back to empty, but a missing device number
            // stops loading with an error.
            if (false == src.TryGetValue(Keys.DeviceID.ToString(), out strDeviceID)) throw new ApplicationException(string.Format(StringTable.ErrSettingXMissing, Keys.DeviceID));

            return CreateFromParams(strDeviceID, strUserDescription);
        }

        public static ConnectionSettingsUSB CreateFromParams(string strDeviceID, string strUserDescription)
        {
            var sol = new ConnectionSettingsUSB();

            int deviceID;
            // Values such as "abc" or "-1" are refused, and the number is stored re-formatted, so
            // "007" is kept as "7".
            if (false == int.TryParse(strDeviceID, out deviceID) || deviceID < 0) throw new ApplicationException(string.Format(StringTable.ErrSettingXWrong, Keys.DeviceID));
            sol.DeviceID = deviceID.ToString();
            sol.UserDescription = strUserDescription;
            return sol;
        }

        public override void CreateCommsPort(CommunicationsPort comm, ICommunicationsContext context)
        {
            // DeviceID is expected to be numeric here, as CreateFromParams ensures, and a false
            // result from CreateUSB becomes an ApplicationException.
            if (false == comm.CreateUSB(int.Parse(DeviceID), context)) throw new ApplicationException(StringTable.ErrErrorCreatingUSBConnection);
        }

        public override void PrepareCommsPort()
        {
        }

        public override Dictionary<string, string> ToDictionary()
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            d.Add(ConnectionType.Type.ToString(), ConnectionType.USB.ToString());
            // An empty description is left out, and CreateFrom reads it back as empty.
            if (!string.IsNullOrEmpty(UserDescription)) d.Add(_keyUserDescription, UserDescription);
            d.Add(Keys.DeviceID.ToString(), DeviceID);
            return d;
        }

        public override String Description
        {
            // For example, device 0 gives "USB,0".
            get { return string.Format("{0},{1}", ConnectionType.USB.ToString(), DeviceID); }
        }

        public override String DescriptionNoType
        {
            get { return DeviceID; }
        }

        public override ConnectionType ConnectionType
        {
            get { return ConnectionType.USB; }
        }

        public override UInt32 MaxConnectionAttempts
        {
            // USB is always tried once, and the setter ignores what it is given.
            get { return 1; }
            set { }
        }

        public override Boolean Equals(Object obj)
        {
            ConnectionSettingsUSB other = obj as ConnectionSettingsUSB;
            // UserDescription is not compared, so settings that differ only in description are
            // equal, which matches GetHashCode.
            return null != other && this.DeviceID == other.DeviceID;
        }

        public override Int32 GetHashCode()
        {
            return null == DeviceID ? 0 : DeviceID.GetHashCode();
        }
    }
}
