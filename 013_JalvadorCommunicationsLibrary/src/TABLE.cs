/*
 * Writes and reads TABLE entries on the controller. RangeSet_t formats consecutive values from a
 * start address into one "TABLE(start,v1,v2,...)" write. RangeGet_t builds a query for count
 * entries spaced step apart, and ExecuteGet parses the comma-separated reply into a
 * caller-supplied double? array. Values cross the link through Command.ToStringForController and
 * Command.FromStringFromController.
 */
using System.Text;

namespace Jalvador.CommunicationsLibrary
{
    /// <summary>
    /// Handler for the TABLE sys var.
    /// </summary>
    public class TABLE : Command
    {
        #region Inner class(es) and struct(s)

        public struct RangeSet_t
        {
            public int startAddress;
            public double[] values;

            public RangeSet_t(int startAddress, params double[] values)
            {
                this.startAddress = startAddress;
                this.values = values;
            }

            /// <summary>
            /// With null values the text is just "TABLE(start)", and the capacity figure only
            /// presizes the buffer.
            /// </summary>
            public string FormatCommand()
            {
                var sb = new StringBuilder("TABLE(", 32 + 12 * (this.values == null ? 0 : this.values.Length));
                sb.Append(this.startAddress);
                if (this.values != null)
                {
                    foreach (double v in this.values)
                    {
                        sb.Append(',');
                        sb.Append(Command.ToStringForController(v));
                    }
                }
                sb.Append(')');
                return sb.ToString();
            }
        }

        public struct RangeGet_t
        {
            public int startAddress;
            public int count;
            public int step;
            public int numFractionalDigits;

            public RangeGet_t(int startAddress, int count, int step, int numFractionalDigits)
            {
                this.startAddress = startAddress;
                this.count = count;
                this.step = step;
                this.numFractionalDigits = numFractionalDigits;
            }

            public string FormatCommand()
            {
                // For one entry a negative digit count omits the brackets: start 10 with digits 3
                // gives "?TABLE(10)[3];", and with digits -1 gives "?TABLE(10);".
                if (this.count == 1)
                {
                    return string.Format(this.numFractionalDigits >= 0 ? "?TABLE({0})[{1}];" : "?TABLE({0});", this.startAddress, this.numFractionalDigits);
                }
                else
                {
                    // Each entry is read separately with a quoted comma between entries: start
                    // 100, count 3, step 2 and digits -1 give
                    // "?TABLE(100);\",\";TABLE(102);\",\";TABLE(104);".
                    var sb = new StringBuilder(2 + (22 * this.count));
                    bool first = true;
                    int limit = -1;
                    for (int i = 0; i < this.count; ++i)
                    {
                        if (first)
                        {
                            sb.Append('?');
                            // The limit is 80 characters past the current '?'; once it is
                            // exceeded, a ':' ends that statement and the next entry opens a new
                            // '?'. The separator is already appended by then, so the comma still
                            // falls between values.
                            limit = sb.Length + 80;
                            first = false;
                        }

                        sb.Append("TABLE(");
                        sb.Append(this.startAddress + (i * this.step));
                        sb.Append(')');

                        if (this.numFractionalDigits >= 0)
                        {
                            sb.Append('[');
                            sb.Append(this.numFractionalDigits);
                            sb.Append(']');
                        }

                        sb.Append(';');

                        if (i < this.count - 1)
                            sb.Append("\",\";");

                        if (sb.Length > limit)
                        {
                            sb.Append(':');
                            first = true;
                        }
                    }
                    return sb.ToString();
                }
            }
        }
        #endregion

        #region Commands
        public static bool ExecuteSet(CommandQueue commandQueue, RangeSet_t rangeInfo, ICommunicationsContext context)
        {
            return Command.Execute(commandQueue, rangeInfo.FormatCommand(), context);
        }

        public static bool ExecuteGet(CommandQueue commandQueue, RangeGet_t rangeInfo, double?[] values, ICommunicationsContext context)
        {
            // The array must already hold count slots; this is checked before anything is sent.
            if (values == null || values.Length < rangeInfo.count)
                return false;

            string response;
            if (!Command.Execute(commandQueue, rangeInfo.FormatCommand(), out response, context))
                return false;

            if (string.IsNullOrEmpty(response))
                return false;

            if (rangeInfo.count == 1)
            {
                // With one entry the whole reply is one value and is not split at commas.
                values[0] = Command.FromStringFromController(response);
            }
            else
            {
                string[] parts = response.Split(new char[] { ',' });
                int numParts = parts.Length;
                // Nothing is written unless the reply has exactly count parts.
                if (numParts != rangeInfo.count)
                    return false;
                if (values == null || values.Length < numParts)
                    System.Array.Resize(ref values, numParts);

                for (int i = 0; i < numParts; ++i)
                    values[i] = Command.FromStringFromController(parts[i]);
            }
            return true;
        }
        #endregion
    }
}
