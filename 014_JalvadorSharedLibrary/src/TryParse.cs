/*
 * String extensions that parse enum names, optionally into a nullable enum, through the type's
 * TypeConverter, plus a Size parser that reports failure instead of throwing.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
	public static class ConverterExtensions
	{
		public static bool TryParse<T>( this string valueToParse, out T returnValue )
		{
			returnValue = default( T );

			Type enumOrNullableType = typeof(T);
			// For Nullable<TEnum> the underlying enum is used, so IsDefined and the converter work
			// on TEnum while the result is still cast to T.
			if( enumOrNullableType.IsGenericType &&
				enumOrNullableType.GetGenericTypeDefinition().Equals( typeof(Nullable<>)) )
			{
				var c = new NullableConverter( typeof(T) );
				enumOrNullableType = c.UnderlyingType;
			}
			// IsDefined matches only an exact, case-sensitive declared name, so numeric strings
			// and comma-joined flag names return false; a non-enum T makes IsDefined throw.
			if( Enum.IsDefined( enumOrNullableType, valueToParse ) )
			{
				var  typeConverter  = TypeDescriptor.GetConverter(enumOrNullableType);
				returnValue = (T)typeConverter.ConvertFromString( valueToParse );
				return true;
			}

			return false;
		}
		public static T Parse<T>( this string valueToParse )
		{
			Type enumOrNullableType = typeof(T);
			if ( enumOrNullableType.IsGenericType &&
				enumOrNullableType.GetGenericTypeDefinition().Equals( typeof(Nullable<>) ))
			{
				var c = new NullableConverter( typeof(T) );
				enumOrNullableType = c.UnderlyingType;
			}
			if( Enum.IsDefined( enumOrNullableType, valueToParse ) )
			{
				var  typeConverter  = TypeDescriptor.GetConverter(enumOrNullableType);
				return (T)typeConverter.ConvertFromString( valueToParse );
			}

			throw new FormatException( string.Format(Localizable.StrCannotParse_0_1_, typeof(T).ToString(),  valueToParse ) );
		}

        public static bool TryParse(this string valueToParse, out Size returnValue)
        {
            try
            {
                var tc = TypeDescriptor.GetConverter(typeof(Size));
                returnValue = (Size)tc.ConvertFromString(valueToParse);
                return true;
            }
            catch (Exception)	// D&C, you don't know what the TypeConverter may throw
            {
                // On any failure the result is an empty Size (0, 0).
                returnValue = new Size();
                return false;
            }
        }

	}
}
