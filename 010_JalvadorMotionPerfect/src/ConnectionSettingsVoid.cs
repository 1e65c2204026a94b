/*
 * A settings object that stands for no connection, shared as one instance behind a private
 * constructor. It cannot create a port, writes an empty map and describes itself with the
 * no-connection text.
 */
namespace Jalvador.MotionPerfect
{
	using System;
	using System.Collections.Generic;

    using Jalvador.SharedLibrary;
    using Jalvador.CommunicationsLibrary;
    using MotionPerfect.LocalResources;

    public class ConnectionSettingsVoid : ConnectionSettings
    {
        public static ConnectionSettingsVoid Instance
        {
            get
            {
                return _instance;
            }
        }

        private ConnectionSettingsVoid()
        {
        }

        public override void CreateCommsPort(CommunicationsPort comm, ICommunicationsContext context)
        {
            throw new ApplicationException(StringTable.ErrUnsupportedConnectionType);
        }

        public override void PrepareCommsPort()
        {
        }

        /// <summary>
        /// Empty, so ToString yields an empty string and SaveAsXml an element with no attributes.
        /// </summary>
        public override Dictionary<string,string> ToDictionary()
		{
			return new Dictionary<string,string>();
		}

        public override String Description
        {
            get
            {
                return StringTable.StrNoConnectionDefined;
            }
        }

        public override string DescriptionNoType
        {
            get
            {
                return StringTable.StrNoConnectionDefined;
            }
        }

        public override ConnectionType ConnectionType
        {
            // Reports the Type member, which neither the factory switch nor the page table
            // handles.
            get { return ConnectionType.Type; }
        }

        public override uint MaxConnectionAttempts
        {
            get { return 1; }
            set { }
        }

        /// <summary>
        /// Any Void equals any other. This agrees with the inherited hash, since only the one
        /// static instance can be created.
        /// </summary>
        public override Boolean Equals(Object obj)
        {
            return (obj is ConnectionSettingsVoid);
        }

        public override Int32 GetHashCode()
        {
            return base.GetHashCode();
        }

        private static ConnectionSettingsVoid _instance = new ConnectionSettingsVoid();
    }
}
