/*
 * Holds the settings of a PCI link, which is only a board number that cannot be negative.
 * CreateFrom reads the BoardNumber key and leaves validation to CreateFromParams, which also takes
 * the raw strings directly. CreateCommsPort hands the number to CommunicationsPort.CreatePCI.
 * ToDictionary writes the same keys back, and equality depends only on the board number.
 */
namespace Jalvador.MotionPerfect
{
    using System;
    using System.Collections.Generic;

    using Jalvador.CommunicationsLibrary;
    using MotionPerfect.LocalResources;

    /// <summary>
    /// PCI settings: the board (driver instance) number handed to CreatePCI.
    /// </summary>
    public class ConnectionSettingsPCI : ConnectionSettings
    {
        /// <summary>
        /// The member name is the dictionary key "BoardNumber".
        /// </summary>
        protected enum Keys
        {
            BoardNumber
        }

        public ConnectionSettingsPCI()
        {
            BoardNumber = 0;
        }

        public int BoardNumber { get; set; }

        public static ConnectionSettingsPCI CreateFrom(Dictionary<string, string> src)
        {
            string strUserDescription;
            // The user description is optional and becomes empty when absent.
            if (false == src.TryGetValue(_keyUserDescription, out strUserDescription)) strUserDescription = string.Empty;

            string strBoardNumber;
            // Only the board number is required; its value is checked in CreateFromParams.
            if (false == src.TryGetValue(Keys.BoardNumber.ToString(), out strBoardNumber)) throw new ApplicationException(string.Format(StringTable.ErrSettingXMissing, Keys.BoardNumber));

            return CreateFromParams(strBoardNumber, strUserDescription);
        }

        public static ConnectionSettingsPCI CreateFromParams(string strBoardNumber, string strUserDescription)
        {
            var sol = new ConnectionSettingsPCI();

            int boardNumber;
            // Text that is not a number, or a negative number such as "-1", throws; "0", the
            // default board, is accepted.
            if (false == int.TryParse(strBoardNumber, out boardNumber) || boardNumber < 0) throw new ApplicationException(string.Format(StringTable.ErrSettingXWrong, Keys.BoardNumber));
            sol.BoardNumber = boardNumber;
            // The description is stored as passed, so a direct caller can leave it null;
            // ToDictionary skips null and empty descriptions alike.
            sol.UserDescription = strUserDescription;
            return sol;
        }

        public override void CreateCommsPort(CommunicationsPort comm, ICommunicationsContext context)
        {
            // CreatePCI reports failure by returning false, which becomes an exception here.
            if (false == comm.CreatePCI(BoardNumber, context)) throw new ApplicationException(StringTable.ErrCreatePciConnection);
        }

        public override void PrepareCommsPort()
        {
        }

        public override Dictionary<string, string> ToDictionary()
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            // The Type key lets a reader tell which settings class to rebuild from the dictionary.
            d.Add(ConnectionType.Type.ToString(), ConnectionType.PCI.ToString());
            if (!string.IsNullOrEmpty(UserDescription)) d.Add(_keyUserDescription, UserDescription);
            d.Add(Keys.BoardNumber.ToString(), BoardNumber.ToString());
            return d;
        }

        public override String Description
        {
            get { return string.Format("{0},{1}", ConnectionType.PCI.ToString(), BoardNumber); }
        }

        public override String DescriptionNoType
        {
            // This is just the number, for example "0".
            get { return BoardNumber.ToString(); }
        }

        public override ConnectionType ConnectionType
        {
            get { return ConnectionType.PCI; }
        }

        public override UInt32 MaxConnectionAttempts
        {
            // A PCI link is always tried once, and the setter ignores any value it is given.
            get { return 1; }
            set { }
        }

        public override Boolean Equals(Object obj)
        {
            ConnectionSettingsPCI other = obj as ConnectionSettingsPCI;
            // The user description plays no part in equality, so two entries for the same board
            // are equal.
            return null != other && this.BoardNumber == other.BoardNumber;
        }

        public override Int32 GetHashCode()
        {
            return BoardNumber.GetHashCode();
        }
    }
}
