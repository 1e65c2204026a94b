/*
 * A contiguous run of integers, kept as a start and a count. Its text form is "a-b" or a single
 * "a", and lists of ranges use a comma-separated form. StringToRanges parses a list through
 * FromString, and RangesToString formats one through ToString; ParamBlockReader expands such lists
 * into the indexes it reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static Jalvador.CommunicationsLibrary.PRMBLK;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.LOOKUP;
using Jalvador.SharedLibrary;
using System.Diagnostics;
using System.Collections;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Contiguous range of ints
    /// </summary>
    public class IntRange
    {
        public int Start { get; set; }
        public int Count { get; set; }

        public IntRange() : this(0, 0) { }
        
        public IntRange(int start, int count)
        {
            Start = start;
            Count = count;
        }

        /// <summary>
        /// Grows the range if applicable.
        /// </summary>
        /// <param name="i"></param>
        public bool Add(int i)
        {
            // Only a value next to either end extends the range. For 5-7, Add(4) gives 4-7 and
            // Add(8) gives 5-8, while 6 or 10 return false and leave the range unchanged.
            if (i == Start - 1) { Start--; Count++; return true; }
            
            if (i == Start + Count) { Count++; return true; }
            
            return false;
        }

        /// <summary>
        /// Declared without override, so this text is produced only through an IntRange-typed
        /// reference, as in RangesToString. Start 3 with Count 4 gives "3-6".
        /// </summary>
        public string ToString()
        {
            if (Count == 0) return "Empty";
            if (Count > 1) return String.Format("{0}-{1}", Start, Start + Count - 1);

            {
                Debug.Assert(Count == 1);
                return Start.ToString();
            }
        }

        public static IntRange FromString(string str)
        {
            int val1;
            int val2;
            
            int iHyphen = str.IndexOf('-');
            if (iHyphen >= 0)
            {
                // A hyphen at index 0, as in "-5", leaves an empty start, so parsing fails. A
                // negative start, a reversed pair such as "6-3", or any non-number returns null;
                // "4-4" yields Count 1.
                if (!int.TryParse(str.Substring(0, iHyphen), out val1) || val1 < 0) return null;
                if (!int.TryParse(str.Substring(iHyphen + 1), out val2) || val2 < val1) return null;
                return new IntRange(val1, val2 - val1 + 1);
            }

            // Otherwise single value
            if (!int.TryParse(str, out val1) || val1 < 0) return null;
            return new IntRange(val1, 1);
        }

        public static string RangesToString(IEnumerable<IntRange> ranges)
        {
            if (ranges == null || !ranges.Any()) return string.Empty;

            StringBuilder sb = new StringBuilder(256);
            foreach (IntRange range in ranges)
            {
                if (sb.Length > 0) 
                    sb.Append(',');
                sb.Append(range.ToString());
            }

            return sb.ToString();
        }

        /// <summary>
        /// Fills the results
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        public static bool StringToRanges(string str, List<IntRange> result)
        {
            // The list is cleared on entry and again at the first bad piece, so it is empty
            // whenever false is returned. Blank pieces are skipped, so "" and "1,,3" succeed.
            // Ranges are neither sorted nor merged.
            result.Clear();
            string[] rangeStrings = str.Split(',');
            foreach (string rawString in rangeStrings)
            {
                string rangeString = rawString.Trim();
                if (rangeString.Length == 0) continue; // Ignored empty strings

                IntRange range = FromString(rangeString);
                if (range == null)
                {
                    result.Clear();
                    return false;
                }

                result.Add(range);
            }

            return true;
        }
    }
}
