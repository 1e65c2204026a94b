using System;
using System.Globalization;
using System.Windows.Data;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Compares a bound value with the converter parameter and returns MatchResult or
    /// UnmatchResult, which default to boxed true and false.
    /// </summary>
    public class EnumValueCompareConverter : IValueConverter
    {
        public object MatchResult { get; set; }
        public object UnmatchResult { get; set; }

        public EnumValueCompareConverter()
        {
            MatchResult = BoxedBool.True;
            UnmatchResult = BoxedBool.False;
        }

        private bool MatchValues(object v1, object v2)
        {
            // Difficult to identify if both are null
            if (v1 == null || v2 == null)
                return v1 == v2;

            // Compare uses automatic equal check, risk of parameter being string being cast to an enum - when the result should be resolved to a string.
            var type1 = v1.GetType();
            // When both types are the same, Equals decides; otherwise both are turned into names
            // or text, so an enum value matches a string parameter holding its name.
            var type2 = v2.GetType();
            if (type1 == type2)
                return v1.Equals(v2);
            
            // Use string comparison        
            var s1 = type1.IsEnum ? Enum.GetName(type1, v1) : v1.ToString();
            // Enum.GetName returns null for an undefined numeric value, so such a value matches
            // only when the other side also has no name.
            var s2 = type2.IsEnum ? Enum.GetName(type2, v2) : v2.ToString();
            return string.CompareOrdinal(s1, s2) == 0;
        }

        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return Binding.DoNothing;

            var type = value as Type ?? value.GetType();
            if (type == null)
                return Binding.DoNothing;

            // Check for one being nothing
            if (parameter == null || value == null)
            {
                // One is null then, do nothing in this case.
                if (parameter != value)
                    return Binding.DoNothing;

                return MatchResult;
            }

            // Do default
            if (!MatchValues(value, parameter))
                return UnmatchResult;
            return MatchResult;
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Values and parameters that are not strings go through Enum.Parse via ToString, so
            // the parameter must name a member of targetType or Parse throws.
            if (parameter == null || value == null)
            {
                // Check for nothing
                if (parameter != value) return Binding.DoNothing;
                return MatchResult;
            }
            // Direct match with the parameter we will match, nothing to set
            if (MatchValues(value, MatchResult))
                return Enum.Parse(targetType, parameter.ToString(), true);
            // What was set didn't match the parameter we match.
            return Binding.DoNothing;
        }        
    }
}
