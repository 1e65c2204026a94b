/*
 * Converts between text and MultiKeyGesture, one set of modifiers shared by a sequence of keys.
 * Parsing reads the modifiers and first key from the first comma-separated piece and one key from
 * each later piece. Formatting writes each key with the modifiers as a culture-specific KeyGesture
 * display string and joins them with commas. The static key and modifier converters parse the
 * single tokens.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Windows.Input;
using System.ComponentModel;
using System.Text;

namespace Jalvador.SharedLibrary
{
    public class MultiKeyGestureConverter : TypeConverter
    {
        #region Static fields

        private static readonly KeyConverter _keyConverter = new KeyConverter();
        private static readonly ModifierKeysConverter _modifierKeysConverter = new ModifierKeysConverter();

        #endregion

        #region Constructors

        public MultiKeyGestureConverter()
        {
        }

        #endregion

        #region Methods

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return (sourceType == typeof(string));
        }
        
        /// <summary>
        /// True for values from Key.None to Key.OemClear inclusive, so an integer cast to Key
        /// outside that span is rejected.
        /// </summary>
        public static bool IsDefinedKey(Key key)
        {
            return key >= Key.None && key <= Key.OemClear;
        }

        /// <summary>
        /// Conversion to string is offered only when the context holds a MultiKeyGesture whose
        /// modifiers are defined and whose every key passes IsDefinedKey; with no context or no
        /// instance the answer is false.
        /// </summary>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if ((destinationType == typeof(string)) && (context != null) && (context.Instance != null))
            {
                MultiKeyGesture keyGesture = context.Instance as MultiKeyGesture;
                if (keyGesture != null)
                {
                    if (!ModifierKeysConverter.IsDefinedModifierKeys(keyGesture.Modifiers))
                        return false;
                    foreach (Key key in keyGesture.Keys)
                        if (!IsDefinedKey(key))
                            return false;
                    return true;
                }
            }
            return false;
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, Object value)
        {
            // For "Ctrl+K,C" the first piece splits into "Ctrl" and "K", giving Ctrl with keys K
            // then C; the first piece must contain a '+' with a key after it, or indexing [1]
            // throws.
            string[] gestureStrings = (value as string).Split(',');
            string firstGestureString = gestureStrings[0];
            string[] firstGestureSubstrings = firstGestureString.Split('+');
            ModifierKeys modifierKeys = (ModifierKeys)_modifierKeysConverter.ConvertFrom(firstGestureSubstrings[0]);
            List<Key> keys = new List<Key>();
            keys.Add((Key)_keyConverter.ConvertFrom(firstGestureSubstrings[1]));
            for (int i = 1; i < gestureStrings.Length; i++)
            {
                keys.Add((Key)_keyConverter.ConvertFrom(gestureStrings[i]));
            }
            return new MultiKeyGesture(keys, modifierKeys);
        }

        /// <summary>
        /// Conversion of MultiKeyGesture to string for currently defined cultures.
        /// </summary>
        public static string ConvertToString(MultiKeyGesture gesture, CultureInfo culture)
        {
            // A missing or empty key list formats as an empty string before any KeyGesture is
            // built.
            if (gesture.Keys == null || gesture.Keys.Count == 0)
            {
                return string.Empty;
            }
            StringBuilder result = new StringBuilder();
            KeyGesture keyGesture;
            foreach (Key key in gesture.Keys)
            {
                // Every key reuses the same modifiers, so keys K and C with Ctrl come out as one
                // display string per key, such as "Ctrl+K,Ctrl+C".
                keyGesture = new KeyGesture(key, gesture.Modifiers);
                result.Append(keyGesture.GetDisplayStringForCulture(culture));
                result.Append(',');
            }
            if (result.Length > 0)
            {
                // Drops the comma appended after the last key.
                result.Length -= 1;
            }
            return result.ToString();
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, Object value, Type destinationType)
        {
            if (destinationType == null)
            {
                throw new ArgumentNullException("destinationType");
            }

            if (destinationType == typeof(string))
            {
                // A null value converts to an empty string; any other non-gesture value, or any
                // other destination type, falls through to GetConvertToException.
                if (value == null)
                {
                    return string.Empty;
                }
                MultiKeyGesture gesture = value as MultiKeyGesture;
                if (gesture != null)
                {
                    return ConvertToString(gesture, culture);
                }
            }
            throw GetConvertToException(value, destinationType);
        }

        #endregion
    }
}
