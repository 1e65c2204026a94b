using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Converter for transferring text to a value (or a value to text) when using 
    /// a text box.  Note that this converter can cope with the situation where
    /// the value is not set: empty text or the not-set title maps to the not-set value.
    /// </summary>
    public abstract class MCConfigParameterValueConverterBase<T> : DependencyObject, IValueConverter
    {
        public bool DisplayTitle { get; set; }

        /// <summary>
        /// Returns false when the text cannot be parsed; ConvertBack then leaves the source
        /// unchanged.
        /// </summary>
        protected abstract bool ParseValue(string text, out T value);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a ParameterValue of the same T is ignored, leaving the target
            // as it was.
            TypedMCConfigParameter<T>.ParameterValue v = value as TypedMCConfigParameter<T>.ParameterValue;
            if (v == null)
                return Binding.DoNothing;
            if (DisplayTitle)
                return v.Title;
            // The not-set value is shared, so reference equality detects it and shows an empty box
            // unless DisplayTitle is set.
            if (ReferenceEquals(v, TypedMCConfigParameter<T>.NotSetValue))
                return null;
            return v.Value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object p, CultureInfo culture)
        {
            T ucValue; 
            // Check for null value
            string text = value.ToString();
            // Blank text or the not-set title, compared ignoring case in the current culture,
            // clears the parameter rather than failing to parse.
            if (string.IsNullOrWhiteSpace(text) || text.Equals(TypedMCConfigParameter<T>.NotSetValue.Title, StringComparison.CurrentCultureIgnoreCase))
            {
                return TypedMCConfigParameter<T>.NotSetValue;
            }

            if (ParseValue(text, out ucValue))
            {
                return new TypedMCConfigParameter<T>.ParameterValue(ucValue);
            }
            return Binding.DoNothing;
        }
    }

    public class MCConfigParameterValueConverter_Integer : MCConfigParameterValueConverterBase<int>
    {
        protected override bool ParseValue(string text, out int value)
        {
            // Parses with the current culture and decimal digits only.
            return int.TryParse(text, out value);
        }
    }

    /// <summary>
    /// Converts string to IP address
    /// </summary>
    public class MCConfigParameterValueConverter_IPAddress : MCConfigParameterValueConverterBase<System.Net.IPAddress>
    {
        protected override bool ParseValue(string text, out System.Net.IPAddress value)
        {
            return IPAddressValidationRule.TryParse(text, out value);
        }
    }
}
