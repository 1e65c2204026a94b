/*
 * Checks and normalises text typed into a field according to a TVBTextFormat. Free text passes
 * through unchanged, while real and integer formats are parsed with a culture, range-checked and
 * rewritten with a fixed number of decimals. CheckFormat handles empty input and picks the decimal
 * count, then passes numeric work to doFormat. doFormat reports the outcome through the
 * FormatResult out parameter and returns null whenever the text cannot be used.
 */
using System;
using System.Globalization;

namespace Jalvador.HMI.Controls
{
    public class TVBTextFormatter
    {

        //================
        //== CONSTANTS ==
        //================
        #region CONSTANTS

        public const string UNFORMATTED_STRING = "???";

        //==================
        //== ENUMERATIONS ==
        //==================
        #region PUBLIC ENUMERATIONS
        public enum FormatResult 
        {
            OK,
            OutOfRange,
            TooManyDP,
            Invalid
        }
        #endregion PUBLIC ENUMERATIONS
        #endregion CONSTANTS
 
        //===================
        //== STATIC METHODS ==
        //===================
        #region STATIC METHODS
        public static String CheckFormat(String z_Input, TVBTextFormat z_Format, int z_NumDP, double z_MinVal, 
            double z_MaxVal, bool z_TruncateToDPs, System.Globalization.CultureInfo z_Culture, out FormatResult Result)
        {
            // A null or empty input returns an empty string with OK before any parsing, so a
            // cleared field is never rejected.
            if (z_Input == null || z_Input.Length == 0)
            {
                Result = FormatResult.OK;
                return ""; // all empty strings are valid
            }

            switch (z_Format)
            {
                case TVBTextFormat.FORMAT_TEXT: 
                    Result = FormatResult.OK;
                    return z_Input; // all string are valid
                case TVBTextFormat.FORMAT_REAL: 
                    return doFormat(z_Input, z_NumDP, z_MinVal, z_MaxVal, z_TruncateToDPs, z_Culture, out Result);
                case TVBTextFormat.FORMAT_INTEGER: 
                    // Integers reuse the real path with zero decimals, so with truncation off a
                    // fractional input fails to parse and comes back Invalid.
                    return doFormat(z_Input, 0, z_MinVal, z_MaxVal, z_TruncateToDPs, z_Culture, out Result);
                default:
                    Result = FormatResult.OK;
                    return z_Input;
            }
        }

        static String doFormat(String z_Input, int z_NumDP, double z_MinVal, 
            double z_MaxVal, bool z_TruncateToDPs, CultureInfo z_Culture, out FormatResult Result)
        {
            double lVal = 0;
            Result = FormatResult.OK;
            // The decimal count is clamped to 0..20 before it is used as the allowed digit count
            // and in the "F" format string.
            if (z_NumDP < 0)
            {
                z_NumDP = 0;
            } 
            else if (z_NumDP > 20) 
            {
                z_NumDP = 20; 
            }

            try 
            {
                if (z_Culture == null) 
                {
                    z_Culture = CultureInfo.CurrentCulture;
                }
                // Float style accepts a decimal separator and an exponent, and Integer style does
                // not, so "1.5" parsed with no decimals and no truncation throws and ends as
                // Invalid.
                if (z_NumDP > 0 || z_TruncateToDPs)
                {
                    lVal = (double)Double.Parse(z_Input, System.Globalization.NumberStyles.Float, z_Culture);
                }
                else 
                {
                    lVal = (double)Double.Parse(z_Input, System.Globalization.NumberStyles.Integer, z_Culture);
                }
            }
            catch (FormatException)
            {
                Result = FormatResult.Invalid;
                return null;
            }

            // When both bounds are zero there is no range check. Otherwise OutOfRange is only
            // recorded, so the formatted string still comes back unless the decimal check below
            // returns null.
            if (z_MinVal != 0.0 || z_MaxVal != 0.0)
            {
                if (lVal > z_MaxVal || lVal < z_MinVal)
                {
                    Result = FormatResult.OutOfRange;
                }
            }

            if (!z_TruncateToDPs)
            {
                // Counts the digits after the culture's decimal separator in the trimmed input.
                // For "3.14159" with 2 decimals allowed, 5 > 2 gives TooManyDP and null.
                String lStr = z_Input.Trim();
                int lDPIndex = lStr.IndexOf(z_Culture.NumberFormat.NumberDecimalSeparator);
                if (lDPIndex != -1)
                {
                    int lDPs = lStr.Length - (lDPIndex + 1);
                    if (lDPs > z_NumDP)
                    {
                        Result = FormatResult.TooManyDP;
                        return null;
                    }
                }
            }

            // With truncation on, surplus digits are rounded by the "F" format: 2.567 at 2
            // decimals gives "2.57", and 5 gives "5.00".
            return lVal.ToString("F" + z_NumDP, z_Culture);                       
        }

        #endregion STATIC METHODS
    }
}
