using System;
using System.Reflection;

namespace Jalvador.TECP {
    public class Constants {
        public const int SL_DEFAULT_PORT = 80;      // http port is default for TCP
        public const int SL_MAX_DATA_SIZE = 5000;   // max data size of a message
        /// <summary>
        /// All messages start with this 12-byte header, which TECPResponseMessage.setFields and
        /// ToString lay out in this order.
        /// </summary>
        public const int SL_MESSAGE_HDR = 12;       // message format has 12 byte header
                                                    // 0-3 bytes hold data length (not including header)
                                                    // 4-7 up to 4 byte message tag  
                                                    // 8-9 two byte command 
                                                    // 10 command version
                                                    // 11 number of parameters
        // arguments are described by the following. Each
        // argument is a sequence of bytes.
        // 1 type of argument - each type is expected at certain index
        // 2-4 any paramters specific to argument type
        // 4-n argument data
        // continue for numArgs
        public const int SL_NUM_COMMANDS = 36;       // max number of commands 
        public const int SL_NUM_DATA_ARGS = 10;      // max data parameters per command
        public const int TECP_VERSION_MAJOR = 0;
        public const int TECP_VERSION_MINOR = 2;

        /// <summary>
        /// The status sent with CS: a status report (the server logs its mode) or the page the
        /// client shows.
        /// </summary>
        public enum CurrentStatus { STS_IDLE = 0, STS_PAGE = 1 }
        public enum StatusMode { SMODE_ONLINE = 0 }

        public static readonly int ENGINE_VERSION_MAJOR;
        public static readonly int ENGINE_VERSION_MINOR;
        public static readonly int ENGINE_VERSION_BUILD;
        public static readonly int ENGINE_VERSION_REVISION;

        /// <summary>
        /// The engine version is read from this assembly's own version at type initialisation, so
        /// it follows whatever version the build sets.
        /// </summary>
        static Constants()
        {
            Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            ENGINE_VERSION_MAJOR = version.Major;
            ENGINE_VERSION_MINOR = version.Minor;
            ENGINE_VERSION_BUILD = version.Build;
            ENGINE_VERSION_REVISION = version.Revision;
        }
    }
}
