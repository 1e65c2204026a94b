/*
 * Maps a value to MapMatchTo or MapDifferentTo depending on whether its runtime type matches the
 * converter parameter, given either as a type name string or as a Type. The results default to
 * boxed true and false, and a null value or parameter leaves the target alone.
 */
using System;
using System.Windows.Data;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Converts the input to the parameter value if there is a match, it supports sub-classes.
    /// </summary>
    public class TypeMatchConverter : IValueConverter
    {
        private bool _inheritanceCheck = true;
        public bool InheritanceCheck { get { return _inheritanceCheck; } set { _inheritanceCheck = value; } }
        public object MapMatchTo { get; set; }
        public object MapDifferentTo { get; set; }

        public TypeMatchConverter()
        {
            MapMatchTo = BoxedBool.True;
            MapDifferentTo = BoxedBool.False;
        }
        
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((value == null) || (parameter == null))
                return Binding.DoNothing;
            var valueType = value.GetType();
            var parameterString = parameter as string;
            if (parameterString != null)
            {
                // Walks the class chain from the runtime type up to object, comparing both the
                // short and the full name; with InheritanceCheck off it stops after the runtime
                // type. For a value of class Derived : Base, "Base" matches only when the check is
                // on, and interfaces are never reached.
                for (var matchType = valueType; matchType != null; matchType = matchType.BaseType)
                {
                    if ((string.CompareOrdinal(matchType.Name, parameterString) == 0) ||
                        (string.CompareOrdinal(matchType.FullName, parameterString) == 0))
                        return MapMatchTo;
                    if (!_inheritanceCheck)
                        break;
                }
                return MapDifferentTo;
            }

            // Assume type
            var typeParameter = parameter as Type;
            // With a Type parameter the inheritance check also counts implemented interfaces, as
            // IsInstanceOfType does; without it only exact type equality matches.
            if (_inheritanceCheck)
            {
                if (!typeParameter.IsInstanceOfType(value))
                    return MapDifferentTo;
                return MapMatchTo;
            }
            if (typeParameter != valueType)
                return MapDifferentTo;
            return MapMatchTo;
        }


        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Binding.DoNothing;
        }

        #endregion
    }
}
