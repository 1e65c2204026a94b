using System;

namespace Jalvador.CommunicationsLibrary
{
    /// <summary>
    /// Handles table access.
    /// </summary>
    public class TABLEVALUES : Command
    {
        /// <summary>
        /// Range addressing support of table memory.
        /// 
        /// Generally supersedes use of Command.Execute.
        /// </summary>
        /// <param name="commandQueue"></param>
        /// <param name="range"></param>
        /// <param name="array"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public static bool Execute(CommandQueue commandQueue, Range_t range, Double?[] array, ICommunicationsContext context)
        {
            // Range ends are inclusive: 0 to 9 gives 10 entries, and end below start gives a
            // non-positive length that is rejected.
            int arrayLength = range.endAddress - range.startAddress + 1;

            if( arrayLength<=0 )
			{
                return false;
			}

            if( array == null )
			{
                return false;
			}

            if( array.Length < arrayLength )
			{
                return false;
			}

            String response;
            if (!Command.Execute(commandQueue, range.ConstructCommand(), out response, context)) return false;

            // Commas become line breaks and doubled breaks become spaces; Split with no arguments
            // then splits on any whitespace, so an empty reply becomes a single empty entry.
            String[] responses = response.Replace(',', '\r').Replace("\r\r", " ").Trim().Split();
            switch( range.format )
            {
                case 0:
                    {
                        // The ASCII reply must hold exactly one entry per address in the range,
                        // otherwise nothing is reported as read.
                        if (range.startAddress + responses.Length != range.endAddress + 1) return false;

                        for (int i = 0; i < responses.Length; i++)
                        {
                            array[i] = FromStringFromController(responses[i]);
                        }
                    }
                    break;
                case 1:
                    {
                        int pos = 0;
                        for (int i = 0; i < responses.Length; i++)
                        {
                            // An entry of the form "kN" means the next value repeats N times. For
                            // example, "k3 1.5 2" fills 1.5, 1.5, 1.5, 2. An empty entry fails on
                            // the index.
                            if (responses[i][0] == 'k')
                            {
                                int count;
                                // A zero or negative repeat count is rejected as a malformed
                                // reply.
                                if (!Int32.TryParse(responses[i].Substring(1), out count) || count <= 0) return false;
                                i++;
                                if (i >= responses.Length) return false;
                                var v = FromStringFromController(responses[i]);
                                for (int j = 0; j < count; j++)
                                {
                                    // pos counts entries already stored, so the check runs before
                                    // the store and fires once pos reaches arrayLength.
                                    if (pos >= arrayLength) return false;
                                    array[pos++] = v;
                                }
                            }
                            else
                            {
                                if (pos >= arrayLength) return false;
                                array[pos++] = FromStringFromController(responses[i]);
                            }
                        }
                    }
                    break;
                // Only formats 0 and 1 are handled; any other value fails after the command has
                // already been sent.
                default: return false;
            }

            return true;
        }

        /// <summary>
        /// A struct representing table access info.
        /// </summary>
        public struct Range_t
        {
            /// <summary>
            /// The starting address of the data to return in the range. 
            /// The lowest address must be greater than or equal to 0.
            /// </summary>
            public int startAddress;
            /// <summary>
            /// The ending address of the data to return in the range. 
            /// The highest address must not be greater than 1048575.
            /// </summary>
            public int endAddress;
            /// <summary>
            /// Optional. The format of the data to be returned in the range. 
            /// Valid values are 0 to return ASCII data, 1 to return compressed 
            /// data.  Default is compressed.
            /// </summary>
            public int format;

            /// <summary>
            /// Constructs an instance of this struct.
            /// </summary>
            /// <param name="startAddress">Start address.</param>
            /// <param name="endAddress">End address.</param>
            public Range_t(int startAddress, int endAddress)
            {
                this.startAddress = startAddress;
                this.endAddress = endAddress;
                // Compressed format is the default, matching the field's documented default.
                this.format = 1;
            }

            /// <summary>
            /// Implements the command string building given the struct info.
            /// </summary>
            /// <returns></returns>
            public String ConstructCommand()
            {
                // Addresses are not checked here against 0 or the documented upper limit.
                return String.Format("TABLEVALUES({0},{1},{2})", startAddress, endAddress, format);
            }
        }
    }
}
