/*
 * Reads and writes the axis parameter section of a controller startup program. The AxesDump
 * constructor scans program lines for BASE(n) headers and the NAME=value assignments after them,
 * giving the axes found and the parameter names in use. When no parameters are found it falls back
 * to a static default list. The static constructor loads that list from an XML file in the main
 * assembly folder, or from a built-in list if loading fails. DumpAxis writes one axis block back
 * through a line callback. DumpHelper formats numbers for the controller, writes NaN as zero with
 * a comment, and groups indexed lines into ranges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using System.Text.RegularExpressions;
using Jalvador.SharedLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.MotionPerfect.Editor.BASIC;
using __res = Jalvador.MotionPerfect.LocalResources.StringTable;

namespace Jalvador.MotionPerfect.StartupProgram.Generators
{
    /// <summary>
    /// Parsed view of an axis-parameter section: which axes appear and which parameter names are
    /// used.
    /// </summary>
    class AxesDump
    {
        public const string BeginTag = "Axis Parameters";
        private const string _xmlDataFile = "StartupProgramBuilder.xml";

        /// <summary>
        /// Shared by every instance and filled once by the static constructor; instances copy it,
        /// so changing an instance's Parameters does not touch it.
        /// </summary>
        private static List<string> _defaultParameters = new List<string>();
        public static IEnumerable<string> DefaultParameters { get { return _defaultParameters; } }
        /// <summary>
        /// The list is cleared first, so names added before a failed XML load are discarded. The
        /// names are added in alphabetical order, like the sorted XML list.
        /// </summary>
        private static void FillDefaultParameters()
        {
            _defaultParameters.Clear();
            _defaultParameters.Add("ACCEL");
            _defaultParameters.Add("CREEP");
            _defaultParameters.Add("DATUM_IN");
            _defaultParameters.Add("DECEL");
            _defaultParameters.Add("D_GAIN");
            _defaultParameters.Add("FE_LIMIT");
            _defaultParameters.Add("FHOLD_IN");
            _defaultParameters.Add("FS_LIMIT");
            _defaultParameters.Add("FWD_IN");
            _defaultParameters.Add("I_GAIN");
            _defaultParameters.Add("JOGSPEED");
            _defaultParameters.Add("OV_GAIN");
            _defaultParameters.Add("P_GAIN");
            _defaultParameters.Add("REP_DIST");
            _defaultParameters.Add("REV_IN");
            _defaultParameters.Add("RS_LIMIT");
            _defaultParameters.Add("SERVO");
            _defaultParameters.Add("SPEED");
            _defaultParameters.Add("UNITS");
            _defaultParameters.Add("VFF_GAIN");
        }

        /// <summary>
        /// The root element must be StartupProgramBuilder. Every Parameter child of each
        /// AxisParameters element is added. Any exception while loading, including the wrong root,
        /// switches to the built-in list.
        /// </summary>
        static AxesDump()
        {
            try
            {
                XmlDocument xdMain = new XmlDocument();
                xdMain.Load(Path.Combine(AppFolders.s_MainAssemblyFolder, _xmlDataFile));
                XmlElement elMain = xdMain.DocumentElement;
                if (elMain.Name != "StartupProgramBuilder")
                {
                    throw new ApplicationException(string.Format(__res.StrBadContentOf_0_, _xmlDataFile));
                }
                foreach (XmlElement el in elMain.ChildNodes)
                {
                    switch(el.Name)
                    {
                        case "AxisParameters":
                            foreach (XmlElement ell in el.ChildNodes)
                            {
                                if (ell.Name == "Parameter")
                                {
                                    string s = ell.InnerText.Trim();
                                    _defaultParameters.Add(s);
                                }
                            }
                            // Uses the culture-sensitive string.Compare; the list is sorted again
                            // after each AxisParameters element.
                            _defaultParameters.Sort(delegate(string x, string y) { return string.Compare(x, y); });
                            break;
                    }
                }
            }
            catch (Exception )
            {
                FillDefaultParameters();
            }
        }

        public int[] Axes { get; set; }
        public bool HasContent { get { return Axes != null && Axes.Length > 0; } }
        public List<string> Parameters { get; set; }
        /// <summary>
        /// Lines before the first BASE header are ignored because currentAxis starts at -1.
        /// Example: "BASE(2)", "UNITS=1000", "SPEED=5" gives Axes [2] and Parameters UNITS and
        /// SPEED.
        /// </summary>
        public AxesDump(IEnumerable<string> lines)
        {
            List<int> axesRead = null;
            HashSet<string> parametersRead = null;
            if (lines != null && lines.Any())
            {
                Regex rxBase = new Regex(@"\s*BASE\(\s*(\d+)\s*\)");
                // Group 1 is the run of non-space characters just before '='; for "  ACCEL=250" it
                // captures "ACCEL".
                Regex rxUnits = new Regex(@"\s*(\S+)=\.*");
                int currentAxis = -1;
                Match m;
                foreach (string l in lines)
                {
                    m = rxBase.Match(l);
                    if (m.Success)
                    {
                        if (int.TryParse(m.Groups[1].Value, out currentAxis))
                        {
                            if (axesRead == null)
                            {
                                axesRead = new List<int>();
                            }
                            axesRead.Add(currentAxis);
                        }
                    }
                    else
                    {
                        m = rxUnits.Match(l);
                        if (currentAxis >= 0 && m.Success)
                        {
                            if (parametersRead == null)
                            {
                                parametersRead = new HashSet<string>();
                            }
                            // A HashSet keeps each name once, even when every axis lists it. The
                            // resulting list is not sorted.
                            parametersRead.Add(m.Groups[1].Value);
                        }
                    }
                }
            }
            // If no assignment is found, the defaults are used, so Parameters is never null; Axes
            // stays null when no BASE line exists, and HasContent is then false.
            Parameters = parametersRead != null && parametersRead.Count > 0
                        ? parametersRead.ToList() : DefaultParameters.ToList();
            if (axesRead != null)
            {
                Axes = axesRead.ToArray();
            }
        }

        /// <summary>
        /// Values are matched to parameters by index. UNITS is written first if present, by any
        /// letter case, and the rest keep their order. Example: [accel, UNITS, speed] with [10,
        /// 1000, 5] writes BASE(0), UNITS=1000, ACCEL=10, SPEED=5, then an empty line.
        /// </summary>
        public static void DumpAxis(DumpHelper.StoreLineHandler handler, int axis, List<string> parameters, double[] parameterValues)
        {
            var pc = parameterValues.Length;
            var nc = parameters.Count;
            var parametersUC = parameters.Select(p => p.ToUpper()).ToList();
            handler(string.Format("BASE({0})", axis));
            int unitsIndex = parametersUC.IndexOf("UNITS");
            if (unitsIndex >= 0)
            {
                handler(DumpHelper.GenerateLineFromValue(parameterValues[unitsIndex], "UNITS={0}"));
            }
            int i = 0;
            foreach (var p in parametersUC)
            {
                // Skips the UNITS slot, which was already written, while still moving the shared
                // index i forward so later values stay aligned.
                if (i == unitsIndex)
                {
                    ++i;
                    continue;
                }

                handler(DumpHelper.GenerateLineFromValue(parameterValues[i++], p+"={0}"));
            }
            handler(string.Empty);
        }
    }

    class DumpHelper
    {
        public static readonly string StartupProgramName = "STARTUP";

        public delegate void StoreLineHandler(string line);
        /// <summary>
        /// Writes a BASIC comment naming an index range: start 4 with count 3 gives "' [4-6]", and
        /// count 1 gives "' [4]". A count of zero or less throws.
        /// </summary>
        public static void DumpRangeComment(int start, int count, StoreLineHandler handler)
        {
            if (count <= 0)
            {
                throw new ArgumentException(__res.StrCountShouldBeGreaterThanZero);
            }
            if (count == 1)
            {
                handler(string.Format("' [{0}]", start));
            }
            else
            {
                handler(string.Format("' [{0}-{1}]", start, start + count - 1));
            }
        }

        /// <summary>
        /// Uses the "g" format with the invariant culture, so the decimal separator is always '.'
        /// whatever the user's locale.
        /// </summary>
        protected static string DoubleToStringForController(double value)
        {
            return value.ToString("g", System.Globalization.CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// isValid is false only for NaN, in which case "0" is returned.
        /// </summary>
        public static string DoubleToStringForController(double value, out bool isValid)
        {
            return DoubleToStringForController((isValid = !double.IsNaN(value)) ? value : 0.0);
        }

        /// <summary>
        /// A NaN still produces a usable line with value 0, wrapped in the string table's NaN
        /// comment format, so the line can be found and edited later.
        /// </summary>
        public static string GenerateLineFromValue(double value, string formatString)
        {
            if (double.IsNaN(value))
            {
                return string.Format(__res.StrNaNValueWithComment, string.Format(formatString, DoubleToStringForController(0.0)));
            }
            return string.Format(formatString, DoubleToStringForController(value));
        }

        /// <summary>
        /// Groups consecutive matching lines into index ranges. A line that does not match ends the
        /// current range. When curRange.Add refuses the new index, a new one-item range starts at
        /// that index. It returns true on every path that does not throw.
        /// </summary>
        internal static bool BuildRangeList(
            IEnumerable<string> lines, 
            Regex regex, 
            int regexIndexGroup, 
            int regexValueGroup, 
            List<IntRange> dataIndices, 
            List<double> values)
        {
            dataIndices.Clear();
            if (values != null)
            {
                values.Clear();
            }

            IntRange curRange = null;
            foreach (var line in lines)
            {
                Match m = regex.Match(line);
                if (m.Success)
                {
                    int myIndex;
                    if (int.TryParse(m.Groups[regexIndexGroup].Value, out myIndex))
                    {
                        if (curRange == null || !curRange.Add(myIndex))
                        {
                            curRange = new IntRange(myIndex, 1);
                            dataIndices.Add(curRange);
                        }
                    }
                    // A value group can capture several values on one line. Each capture adds one
                    // slot, minus the one already counted for the index, so an index of 10 with
                    // three captures gives a range of count 3.
                    if (regexValueGroup > 0)
                    {
                        int added = m.Groups[regexValueGroup].Captures.Count;
                        curRange.Count += added - 1; // We already count one in the add above
                        if (values != null)
                        {
                            foreach (Capture c in m.Groups[regexValueGroup].Captures)
                            {
                                // Values are parsed with the invariant culture, matching the
                                // writer; text that is not a number throws.
                                double value = double.Parse(c.Value, System.Globalization.CultureInfo.InvariantCulture);
                                values.Add(value);
                            }
                        }
                    }
                }
                else
                {
                    curRange = null;
                }
            }

            return true;
        }

        /// <summary>
        /// Asks the user to confirm that NaN values will be written as zero. It returns true only
        /// if OK is chosen.
        /// </summary>
        public static bool WarnAboutMissingValues(System.Windows.Window parent)
        {
            var dialogResult = MPMessageBox.Show(
                MPMessageBox.Outlook.Warning,
                parent, 
                __res.TitleMissingValuesOnTheController, 
                __res.StrNaNsOnControllerWillBeReplacedByZeroes, 
                null, 
                string.Format(__res.StrPleaseOpenThe_0_ProgramInTheEditorAndEditItAfterConfirmingThisStep, StartupProgramName), 
                Sid.Windows.Controls.TaskDialogIcon.Warning, 
                Sid.Windows.Controls.TaskDialogButton.OK | Sid.Windows.Controls.TaskDialogButton.Cancel, 
                Sid.Windows.Controls.TaskDialogResult.OK);
            return (dialogResult == Sid.Windows.Controls.TaskDialogResult.OK);
        }

        /// <summary>
        /// A null list or an index outside it returns false; otherwise the BASIC parser decides
        /// whether the line produces code.
        /// </summary>
        public static bool LineNotCommentOrEmpty(int line, IList<string> lines)
        {
            if (lines == null || line >= lines.Count || line < 0)
            {
                return false;
            }
            return Parser_BAS.BasWillGenerateCode(lines[line]);
        }
    }
}
