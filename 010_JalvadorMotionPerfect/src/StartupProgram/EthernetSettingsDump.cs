/*
 * Reads ETHERNET(...) commands from program text into parameter arrays, keeps them in Calls, and
 * writes them back as commented command lines. Each line goes through GetParamListFromCommand,
 * which matches the command and splits its arguments, and then through CheckParamListOK, which
 * decides whether the array is kept. LoadFromProgramCode either replaces Calls or merges new calls
 * into it. DumpCalls later rebuilds each stored array with BuildCommand and passes the lines, with
 * headings, to a handler the caller supplies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Jalvador.MotionPerfect.StartupProgram.Generators;
using static Jalvador.CommunicationsLibrary.ETHERNET;

namespace Jalvador.MotionPerfect.StartupProgram
{
    class EthernetSettingsDump
    {
        public const string BeginTag = "Ethernet port section";

        public const string IP_PROTOCOL_CTRL = "IP_PROTOCOL_CTRL";

        /// <summary>
        /// These are positions in a parameter array. Index 2 holds the function number, and for
        /// protocol control calls index 3 holds the endpoint that DumpCalls groups by.
        /// </summary>
        private const int ETHERNETFunctionIndex = 2;

        private const int IPProtocolControlEndpointIndex = 3;

        /// <summary>
        /// CheckParamListOK accepts this function number even when Function_t does not define it,
        /// and DumpCalls groups calls with this number by endpoint.
        /// </summary>
        private const int IpProtocolControlFunction = 14;

        /// <summary>
        /// Each entry holds one command's trimmed parameters in written order. LoadFromProgramCode
        /// only adds arrays that passed CheckParamListOK, so those have at least four elements.
        /// </summary>
        public List<string[]> Calls = new List<string[]>();

        public EthernetSettingsDump(IEnumerable<string> lines)
        {
            LoadFromProgramCode(lines, false);
        }

        /// <summary>
        /// Without merge, Calls is cleared and refilled, so null lines leave it empty. With merge,
        /// an existing call of the same length whose elements match, except the last, gets only its
        /// last element overwritten; otherwise the new call is appended. For example, with Calls
        /// holding 1,-1,7,0, an incoming 1,-1,7,5 changes that entry's last element to 5, while an
        /// incoming 1,-1,7,0,3 is appended because the lengths differ.
        /// </summary>
        public void LoadFromProgramCode(IEnumerable<string> lines, bool merge)
        {
            List<string[]> calls = Calls;

            if (merge)
                calls = new List<string[]>();
            else
                calls.Clear();

            if (lines != null)
            {
                foreach (string l in lines)
                {
                    string[] paramList = GetParamListFromCommand(l);

                    if (paramList != null && CheckParamListOK(paramList))
                        calls.Add(paramList);
                }

                if (merge)
                {
                    foreach (string[] call in calls)
                    {
                        bool found = false;

                        // The count is read again for each incoming call, so calls appended
                        // earlier in this merge are also matched. A repeated incoming call
                        // therefore overwrites its earlier copy instead of being added twice.
                        int count = Calls.Count;
                        var currCalls = Calls;
                        for (int i = 0; i < count; ++i)
                        {
                            var localCall = currCalls[i];
                            if (localCall.Length == call.Length)
                            {
                                found = true;
                                for (int j = 0; j < localCall.Length - 1; ++j)
                                    if (localCall[j] != call[j])
                                    {
                                        found = false;
                                        break;
                                    }

                                if (found)
                                {
                                    localCall[localCall.Length - 1] = call[localCall.Length - 1];
                                    break;
                                }
                            }
                        }

                        if (!found)
                            Calls.Add(call);
                    }
                }
            }
        }

        /// <summary>
        /// The lazy group captures the text up to the first closing parenthesis. Matching ignores
        /// case and is anchored only at the start, so text after the parenthesis is ignored.
        /// </summary>
        private static Regex s_CommandParser = new Regex(@"^\s*ETHERNET\s*\((.*?)\)\s*['$]?", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

        /// <summary>
        /// The array must have at least four elements, with the text 1 first. Every element except
        /// the last must parse as an int, and the function at index 2 must be
        /// IpProtocolControlFunction or a value defined in Function_t. The last element is never
        /// checked.
        /// </summary>
        public static bool CheckParamListOK(string[] paramList)
        {
            if (paramList == null || paramList.Length < 4 || paramList[0] != "1")
                return false;

            int function = -1;

            bool valid = true;
            for (int i = 0; i < paramList.Length - 1; ++i)
            {
                int value;

                if (!int.TryParse(paramList[i], out value))
                {
                    valid = false;
                    break;
                }

                if (i == ETHERNETFunctionIndex)
                    function = value;
            }

            if (valid && function != IpProtocolControlFunction && !Enum.IsDefined(typeof(Function_t), function))
                valid = false;

            return valid;
        }

        /// <summary>
        /// Returns null for a line that is not an ETHERNET command, and LoadFromProgramCode skips
        /// such lines.
        /// </summary>
        public static string[] GetParamListFromCommand(string command)
        {
            Match m = s_CommandParser.Match(command);

            if (!m.Success)
                return null;

            return GetParamList(m.Groups[1].Value, false);
        }

        /// <summary>
        /// An empty list still yields one empty element, because Split returns the whole string.
        /// With addExtraElement, "1, 2" becomes 1, 2 and a trailing empty string.
        /// </summary>
        public static string[] GetParamList(string list, bool addExtraElement)
        {
            // Make the parse not care about spaces after commas. Also avoids
            // blank elements of the output array after each comma
            string[] res = list.Split(new char[] { ',' });
            for (int i = 0; i < res.Length; ++i)
                res[i] = res[i].Trim();

            if (addExtraElement)
            {
                Array.Resize(ref res, res.Length + 1);
                res[res.Length - 1] = string.Empty;
            }

            return res;
        }

        private void BuildParamList(string[] parameters, StringBuilder output)
        {
            for (int i = 0; i < parameters.Length; ++i)
            {
                if (i > 0)
                    output.Append(',');
                output.Append(parameters[i]);
            }

        }

        /// <summary>
        /// Clearing sb first lets one builder be reused for every call. Parameters are joined by
        /// commas with no spaces.
        /// </summary>
        private void BuildCommand(string[] p, StringBuilder sb)
        {
            sb.Clear();
            sb.Append("ETHERNET(");
            BuildParamList(p, sb);
            sb.Append(')');
        }

        /// <summary>
        /// Headings are looked up by the text at index 2. A function that is not listed gets a bare
        /// "' " line.
        /// </summary>
        private static KeyValuePair<string, string>[] functionNames = new KeyValuePair<string, string>[]
        {
            new KeyValuePair<string,string>("7", "Modbus TCP mode"),
            new KeyValuePair<string,string>("10", "Modbus TCP port number")
        };

        /// <summary>
        /// The order of this list sets the order of the endpoint groups in DumpCalls. Keys are
        /// compared with the text at index 3.
        /// </summary>
        private static KeyValuePair<string, string>[] endpointNames = new KeyValuePair<string, string>[]
        {
            new KeyValuePair<string,string>("0", "Modbus TCP"),
            new KeyValuePair<string,string>("1", "Ethernet IP Assembly Object, Instance 100 (input)"),
            new KeyValuePair<string,string>("2", "Ethernet IP Assembly Object, Instance 101 (output)")
        };

        /// <summary>
        /// Nothing is written for an empty list. Other functions come first, in stored order.
        /// Protocol control calls follow, grouped by endpoint in endpointNames order with one
        /// heading per group, then any with unlisted endpoints under bare "' " lines. A blank line
        /// closes the section.
        /// </summary>
        public void DumpCalls(DumpHelper.StoreLineHandler storeHandler)
        {
            if (Calls.Count == 0)
                return;

            StringBuilder sb = new StringBuilder(128);

            // DumpCalls works on a copy, so nulling entries to mark them as written leaves Calls
            // unchanged.
            string[][] calls = Calls.ToArray();

            if (calls.Any(x => x != null && x[ETHERNETFunctionIndex] != IpProtocolControlFunction.ToString()))
            {
                for (int i = 0; i < calls.Length; ++i)
                {
                    string[] c = calls[i];
                    if (c != null && c[ETHERNETFunctionIndex] != IpProtocolControlFunction.ToString())
                    {
                        var functionName = functionNames.FirstOrDefault(x=>x.Key == c[ETHERNETFunctionIndex]);
                        if(functionName.Value != null)
                            storeHandler("' " + functionName.Value);
                        else
                            storeHandler("' ");

                        BuildCommand(c, sb);
                        storeHandler(sb.ToString());

                        // Take this call out of the list for protocol control
                        calls[i] = null;
                    }
                }
            }

            if (calls.Any(x => x != null && x[ETHERNETFunctionIndex] == IpProtocolControlFunction.ToString()))
            {
                foreach (var endpointName in endpointNames)
                {
                    bool commentWritten = false;

                    for (int i = 0; i < calls.Length; ++i)
                    {
                        var c = calls[i];
                        if (c != null && c[ETHERNETFunctionIndex] == IpProtocolControlFunction.ToString() && c[IPProtocolControlEndpointIndex] == endpointName.Key)
                        {
                            if (!commentWritten)
                            {
                                commentWritten = true;
                                storeHandler("' " + endpointName.Value);
                            }

                            BuildCommand(c, sb);
                            storeHandler(sb.ToString());

                            // Remove this call from the list
                            calls[i] = null;
                        }
                    }
                }

                foreach (var c in calls)
                {
                    if (c != null && c[ETHERNETFunctionIndex] == IpProtocolControlFunction.ToString())
                    {
                        storeHandler("' ");
                        BuildCommand(c, sb);
                        storeHandler(sb.ToString());
                    }
                }
            }

            storeHandler(string.Empty);
        }

        public bool HasContent
        {
            get
            {
                return Calls.Count > 0;
            }
        }
    }
}
