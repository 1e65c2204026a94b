/*
 * Reads SETCOM(...) commands from program text into parameter arrays kept in Calls, keyed by the
 * port number in their fifth element, and writes them back with one port heading each.
 * GetParamListFromCommand matches and splits each line, and CheckParamListOK filters it.
 * LoadFromProgramCode then either replaces Calls or merges the new calls into it.
 * HasContentForPort and RemoveContentFor let callers query or drop the calls for one port.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Jalvador.MotionPerfect.StartupProgram.Generators;

namespace Jalvador.MotionPerfect.StartupProgram
{
    class SerialSettingsDump
    {
        public const string BeginTag = "Serial port section";

        /// <summary>
        /// This fifth parameter is read as the port number when merging, dumping, querying and
        /// removing.
        /// </summary>
        private const int portnameParamIndex = 4;

        public List<string[]> Calls = new List<string[]>();

        public SerialSettingsDump(IEnumerable<string> lines)
        {
            LoadFromProgramCode(lines, false);
        }

        /// <summary>
        /// With merge, each incoming call replaces every stored call whose element at index 4
        /// parses to the same int, so 02 and 2 count as the same port. An incoming call with no
        /// match is appended. Without merge, Calls is cleared and refilled, and null lines leave it
        /// empty.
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

                        // The count is taken again for each incoming call, so a second incoming
                        // call for the same port replaces the one added earlier in this merge.
                        int count = Calls.Count;
                        var currCalls = Calls;
                        for (int i = 0; i < count; ++i)
                        {
                            var localCall = currCalls[i];

                            if (localCall.Length >= portnameParamIndex && call.Length >= portnameParamIndex && int.TryParse(localCall[portnameParamIndex], out int localPortnameParamInt) && int.TryParse(call[portnameParamIndex], out int portnameParamInt) && portnameParamInt == localPortnameParamInt)
                            {
                                Calls[i] = call;
                                found = true;
                            }
                        }

                        if (!found)
                            Calls.Add(call);
                    }
                }
            }
        }

        /// <summary>
        /// Captures, ignoring case, the text up to the first closing parenthesis after SETCOM and
        /// optional leading whitespace.
        /// </summary>
        private static Regex s_CommandParser = new Regex(@"^\s*SETCOM\s*\((.*?)\)\s*['$]?", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

        /// <summary>
        /// The array needs at least five elements, and each must parse as an int. Unlike the
        /// ETHERNET check, the last element is included and no element must have a fixed value.
        /// </summary>
        public static bool CheckParamListOK(string[] paramList)
        {
            if (paramList == null || paramList.Length < 5)
                return false;

            bool valid = true;
            for (int i = 0; i < paramList.Length; ++i)
            {
                if (!int.TryParse(paramList[i], out int value))
                {
                    valid = false;
                    break;
                }
            }

            return valid;
        }

        public static string[] GetParamListFromCommand(string command)
        {
            Match m = s_CommandParser.Match(command);

            if (!m.Success)
                return null;

            return GetParamList(m.Groups[1].Value, false);
        }

        /// <summary>
        /// An empty argument list still gives one empty element. addExtraElement appends one more
        /// empty slot.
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

        private void BuildCommand(string[] p, StringBuilder sb)
        {
            sb.Clear();
            sb.Append("SETCOM(");
            BuildParamList(p, sb);
            sb.Append(')');
        }

        /// <summary>
        /// For each stored call in order, writes a "' Port n" heading and then the SETCOM line.
        /// Calls too short to have a port element are skipped, and no closing blank line is
        /// written.
        /// </summary>
        public void DumpCalls(DumpHelper.StoreLineHandler storeHandler)
        {
            if (Calls.Count == 0)
                return;

            StringBuilder sb = new StringBuilder(128);

            string[][] calls = Calls.ToArray();

            for (int i = 0; i < calls.Length; ++i)
            {
                string[] c = calls[i];
                string portname = GetPortnameFromCall(c);
                if (portname != null)
                {
                    storeHandler("' Port " + portname);
                    BuildCommand(c, sb);
                    storeHandler(sb.ToString());

                    // Take this call out of the list
                    calls[i] = null;
                }
            }
        }

        /// <summary>
        /// Returns the raw text at index 4, or null for a null or too-short call.
        /// </summary>
        private string GetPortnameFromCall(string[] call)
        {
            if (call == null || call.Length <= portnameParamIndex)
                return null;
            
            return call[portnameParamIndex];
        }

        public bool HasContent
        {
            get
            {
                return Calls.Count > 0;
            }
        }

        public bool HasContentForPort(int port)
        {
            return HasContent && Calls.Any(c => MatchPortNumber(c, port));
        }

        /// <summary>
        /// Ports are compared as numbers, so a port written as 01 matches port 1, and text that is
        /// not a number never matches.
        /// </summary>
        private bool MatchPortNumber(string[] call, int port)
        {
            string p = GetPortnameFromCall(call);
            return p != null && int.TryParse(p, out int callPort) && port == callPort;
        }

        public void RemoveContentFor(int port)
        {
            if (!HasContent)
                return;

            Calls.RemoveAll(c => MatchPortNumber(c, port));
        }
    }
}
