using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// The file of the Import/Export values commands: one controller value a line, written as the
    /// BASIC assignment that sets it, e.g. "VR(10)=1.5" or "TABLE(200)=-3". Lines starting with a
    /// quote are comments; blank lines are skipped.
    /// </summary>
    public static class ValuesFile
    {
        public enum Kind { VR, TABLE }

        public struct Entry
        {
            public Kind Kind;
            public int Index;
            public double Value;

            public Entry(Kind kind, int index, double value)
            {
                Kind = kind;
                Index = index;
                Value = value;
            }

            public override string ToString()
            {
                return string.Format(CultureInfo.InvariantCulture, "{0}({1})={2}", Kind, Index, Value.ToString("R", CultureInfo.InvariantCulture));
            }
        }

        private static readonly Regex _line = new Regex(@"^\s*(VR|TABLE)\s*\(\s*(\d+)\s*\)\s*=\s*(\S+)\s*$", RegexOptions.IgnoreCase);

        public static void Write(TextWriter writer, IEnumerable<Entry> entries)
        {
            foreach (Entry entry in entries)
                writer.WriteLine(entry.ToString());
        }

        public static void Write(string fileName, IEnumerable<Entry> entries)
        {
            using (var writer = new StreamWriter(fileName, false, Encoding.ASCII))
                Write(writer, entries);
        }

        /// <summary>
        /// Reads every entry; a line that is neither an entry, a comment nor blank stops the read
        /// with a FormatException naming its line number.
        /// </summary>
        public static List<Entry> Read(TextReader reader)
        {
            var entries = new List<Entry>();
            string line;
            int lineNumber = 0;
            while ((line = reader.ReadLine()) != null)
            {
                lineNumber++;
                string trimmed = line.Trim();
                if (trimmed.Length == 0 || trimmed.StartsWith("'"))
                    continue;

                Match m = _line.Match(trimmed);
                double value;
                if (!m.Success || !double.TryParse(m.Groups[3].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                    throw new FormatException(string.Format(CultureInfo.InvariantCulture, "{0}: {1}", lineNumber, line));

                Kind kind = (Kind)Enum.Parse(typeof(Kind), m.Groups[1].Value, true);
                entries.Add(new Entry(kind, int.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture), value));
            }
            return entries;
        }

        public static List<Entry> Read(string fileName)
        {
            using (var reader = new StreamReader(fileName))
                return Read(reader);
        }

        /// <summary>
        /// TABLE entries grouped into runs of consecutive indices, so each run is written to the
        /// controller with one TABLE(start, v1, v2, ...) command.
        /// </summary>
        public static List<KeyValuePair<int, List<double>>> TableRuns(IEnumerable<Entry> entries)
        {
            var runs = new List<KeyValuePair<int, List<double>>>();
            foreach (Entry entry in entries)
            {
                if (entry.Kind != Kind.TABLE)
                    continue;
                if (runs.Count > 0)
                {
                    var last = runs[runs.Count - 1];
                    if (last.Key + last.Value.Count == entry.Index)
                    {
                        last.Value.Add(entry.Value);
                        continue;
                    }
                }
                runs.Add(new KeyValuePair<int, List<double>>(entry.Index, new List<double> { entry.Value }));
            }
            return runs;
        }
    }
}
