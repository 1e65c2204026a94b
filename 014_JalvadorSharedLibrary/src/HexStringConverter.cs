/*
 * Formats integer values as fixed-width uppercase hex text behind a prefix and parses such text
 * back into a requested integer type, for two-way binding of numeric fields in text boxes. The
 * static helpers do the work: the interface methods pass in HexPrefix on the way out and the
 * binding's target type on the way back.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Jalvador.SharedLibrary
{
    public class HexStringConverter : Singleton<HexStringConverter>, IValueConverter
    {
        public const string DefaultHexPrefix = "$";

        public string HexPrefix { get; set; }

        public HexStringConverter()
        {
            HexPrefix = DefaultHexPrefix;
        }
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ConvertValueToString(value, HexPrefix);
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;
            // A value already of the target type is passed through unchanged; blank text and
            // non-string values yield DependencyProperty.UnsetValue, so no value is produced.
            if (value.GetType() == targetType)
                return value;
            string s = value as string;
            if (string.IsNullOrWhiteSpace(s))
                return DependencyProperty.UnsetValue;
            return ConvertStringToValue(s, targetType); 
        }

        /// <summary>
        /// The digit count follows the type's size: byte 10 gives "$0A", ushort 4660 gives "$1234",
        /// and int -1 gives "$FFFFFFFF", because X formatting shows the two's-complement bits of
        /// signed values. Any other type falls back to its ToString with no prefix.
        /// </summary>
        public static string ConvertValueToString(object value, string hexPrefix = "$")
        {
            if (value == null)
                return null;
            var type = value.GetType();
            if (type == typeof (byte))
                return hexPrefix + (((byte) value).ToString("X2"));
            if (type == typeof (sbyte))
                return hexPrefix + (((sbyte) value).ToString("X2"));
            if (type == typeof (ushort))
                return hexPrefix + (((ushort) value).ToString("X4"));
            if (type == typeof (short))
                return hexPrefix + (((short) value).ToString("X4"));
            if (type == typeof (uint))
                return hexPrefix + (((uint) value).ToString("X8"));
            if (type == typeof (int))
                return hexPrefix + (((int) value).ToString("X8"));
            if (type == typeof (ulong))
                return hexPrefix + (((ulong) value).ToString("X16"));
            if (type == typeof (long))
                return hexPrefix + (((long) value).ToString("X16"));
            return value.ToString();
        }

        public static object ConvertStringToValue(string sValue, Type targetType)
        {
            sValue = sValue.Trim();
            // Without a hex marker the text is read as a signed decimal. A leading "0x" or "$", or
            // a trailing "h", switches to hex and removes the marker, so "0x1F", "$1F" and "1Fh"
            // all become "1F" and parse as 31.
            var style = NumberStyles.Integer;
            if (sValue.StartsWith("0x", StringComparison.InvariantCultureIgnoreCase))
            {
                style = NumberStyles.HexNumber;
                sValue = sValue.Substring(2);
            }
            else if (sValue.StartsWith("$", StringComparison.InvariantCultureIgnoreCase))
            {
                style = NumberStyles.HexNumber;
                sValue = sValue.Substring(1);
            }
            else if (sValue.EndsWith("h", StringComparison.InvariantCultureIgnoreCase))
            {
                style = NumberStyles.HexNumber;
                sValue = sValue.Substring(0, sValue.Length - 1);
            }

            byte bValue;
            // Only the branch whose type equals targetType can return. With HexNumber, a signed
            // type reads the digits as two's complement, so "FF" gives -1 as sbyte and 255 as
            // byte. Text that is out of range or has bad digits falls through.
            if ((targetType == typeof(byte)) && (byte.TryParse(sValue, style, CultureInfo.InvariantCulture, out bValue)))
                return bValue;

            sbyte sbValue;
            if ((targetType == typeof(sbyte)) && (sbyte.TryParse(sValue, style, CultureInfo.InvariantCulture, out sbValue)))
                return sbValue;

            short sValue16;
            if ((targetType == typeof(short)) && (short.TryParse(sValue, style, CultureInfo.InvariantCulture, out sValue16)))
                return sValue16;

            ushort uValue16;
            if ((targetType == typeof(ushort)) && (ushort.TryParse(sValue, style, CultureInfo.InvariantCulture, out uValue16)))
                return uValue16;

            int value32;
            if ((targetType == typeof (int)) && (int.TryParse(sValue, style, CultureInfo.InvariantCulture, out value32)))
                return value32;

            uint uValue32;
            if ((targetType == typeof(uint)) && (uint.TryParse(sValue, style, CultureInfo.InvariantCulture, out uValue32)))
                return uValue32;

            long sValue64;
            if ((targetType == typeof(long)) && (long.TryParse(sValue, style, CultureInfo.InvariantCulture, out sValue64)))
                return sValue64;

            ulong uValue64;
            if ((targetType == typeof (ulong)) && (ulong.TryParse(sValue, style, CultureInfo.InvariantCulture, out uValue64)))
                return uValue64;

            // Reached when parsing failed or targetType is not one of the eight integer types.
            return DependencyProperty.UnsetValue;
        }
    }
}
