using System.Globalization;
using System;
using System.Text;
using System.Text.RegularExpressions;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// <see cref="NameConverter"/> provides functions to convert an input string to an output string containing only XML valid characters (see http://www.w3.org/TR/xml-names/#NT-NCName).
    /// </summary>
    public class NameConverter
    {
        /// <summary>
        /// <see cref="Encode"/> converts the input string to an output string containing only XML valid characters (see http://www.w3.org/TR/xml-names/#NT-NCName).
        /// XML conventions takes precedence.
        /// </summary>
        public static string Encode(string input)
        {
            // Null and empty input are returned unchanged.
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }

            bool firstChar = true;
            StringBuilder sb = new StringBuilder();
            foreach (char c in input)
            {
                // Underscore is kept anywhere, letters at any position, and digits only after the
                // first character. Everything else is escaped.
                if (c == '_' || (firstChar && char.IsLetter(c)) || (!firstChar && char.IsLetterOrDigit(c)))
                {
                    sb.Append(c);
                }
                else
                {
                    // The escape is _x, four lowercase hex digits of the UTF-16 code unit, then _.
                    // A space gives _x0020_, and a leading '1' gives _x0031_. Surrogate pairs are
                    // escaped as two code units.
                    sb.AppendFormat(CultureInfo.InvariantCulture, "_x{0:x4}_", (ushort)c);
                }

                // Cleared after the first character, so only position zero rejects digits.
                firstChar = false;
            }

            return sb.ToString();
        }

        // Create the regex pattern once only because it is a static object.
        private static readonly Regex _regDecode = new Regex(@"^(?<c>_x[\da-fA-F]{4}_|.)*$", RegexOptions.Compiled | RegexOptions.Singleline);

        /// <summary>
        /// <see cref="Decode"/> converts an encoded input string by <see cref="Encode"/> to the relating output string containing all original characters.
        /// </summary>
        public static string Decode(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }

            // Group c gets one capture per unit, in input order. Each is either a whole _xHHHH_
            // escape, which is tried first, or a single literal character.
            Match match = _regDecode.Match(input);
            if (!match.Success)
            {
                throw new ArgumentException(Localizable.StrUnableToMatchInputStringToThePattern, "input");
            }

            StringBuilder sb = new StringBuilder();
            foreach (Capture capture in match.Groups["c"].Captures)
            {
                string s = capture.Value;
                // A one-character capture is a literal. Longer captures are escapes whose four hex
                // digits start at offset 2.
                if (s.Length == 1)
                {
                    sb.Append(s);
                }
                else
                {
                    ushort u;
                    if (!ushort.TryParse(s.Substring(2, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out u))
                    {
                        throw new ArgumentException(Localizable.StrInvalidEncodedSymbol, "input");
                    }

                    // Values are UTF-16 code units, so escaped surrogate halves recombine when
                    // appended in sequence.
                    sb.Append((char)u);
                }
            }

            return sb.ToString();
        }
    }
}
