/*
 * Reports whether an enum value has every bit of a given flag set, for one-way WPF bindings.
 * Convert rejects a null value or parameter, a non-enum value, or a parameter that is not a
 * defined member of that enum, and returns DependencyProperty.UnsetValue so the binding falls
 * back. Otherwise BitwizeCheck parses the parameter and masks the value with it at the enum's own
 * integer width.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Jalvador.SharedLibrary
{
    public class BitwiseCheckToBoolConverter : Singleton<BitwiseCheckToBoolConverter>, IValueConverter
    {
        #region Implementation of IValueConverter

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if( value == null )
                return System.Windows.DependencyProperty.UnsetValue;

            if( parameter == null )
                return System.Windows.DependencyProperty.UnsetValue;

            var type = value.GetType();
            //
            // Only works with Enumerations
            //
            if( type.IsEnum == false )
                return System.Windows.DependencyProperty.UnsetValue;

            //
            // There must be a match for the input to be a valid value
            //
            if( Enum.IsDefined( type, parameter ) == false )
                return System.Windows.DependencyProperty.UnsetValue;

            return BitwizeCheck(value, parameter, type);
        }



        /// <summary>
        /// Returns true when all bits of the parameter are set in the value. Value 6 (0110) with
        /// parameter 2 (0010) gives 0110 &amp; 0010 = 0010, which equals 2, so true. With parameter
        /// 10 (1010) the mask gives 0010, so false. A parameter of 0 is always true.
        /// </summary>
        public static bool BitwizeCheck(object value, object parameter, Type type)
        {
            var sparameter = parameter as string;
            var v = sparameter != null 
                ? Enum.Parse( type, sparameter )
                : parameter;

            // For an enum type, GetTypeCode yields its underlying integer type, and a boxed enum
            // can be unboxed to that type; each case below relies on this.
            var num_type = Type.GetTypeCode(type);

            switch( num_type )
            {
            case TypeCode.UInt64:
                {
                    var v1 = (UInt64)value;
                    var v2 = (UInt64)v;
                    return (v1 & v2) == v2;
                }
            case TypeCode.Int64:
                {
                    var v1 = (Int64)value;
                    var v2 = (Int64)v;
                    return (v1 & v2) == v2;
                }
            case TypeCode.UInt32:
                {
                    var v1 = (UInt32)value;
                    var v2 = (UInt32)v;
                    return (v1 & v2) == v2;
                }
            case TypeCode.UInt16:
                {
                    var v1 = (UInt16)value;
                    var v2 = (UInt16)v;
                    return (v1 & v2) == v2;
                }
            case TypeCode.Int16:
                {
                    var v1 = (Int16)value;
                    var v2 = (Int16)v;
                    return (v1 & v2) == v2;
                }
            case TypeCode.Byte:
                {
                    var v1 = (Byte)value;
                    var v2 = (Byte)v;
                    return (v1 & v2) == v2;
                }
            case TypeCode.SByte:
                {
                    var v1 = (sbyte)value;
                    var v2 = (sbyte)v;
                    return (v1 & v2) == v2;
                }
            // Int32, the default enum underlying type, is handled here.
            default:
                {
                    var v1 = (Int32)value;
                    var v2 = (Int32)v;
                    return (v1 & v2) == v2;
                }
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return System.Windows.Data.Binding.DoNothing;
        }
        #endregion	// Implementation of IValueConverter
    }
}
