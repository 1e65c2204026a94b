/*
 * Converts property values to and from the strings stored in TGD files. SerializeValue and
 * ParseValue are counterparts. Both unwrap Nullable<T> in their type checks and branch on the
 * type's full name. A Color is written as "#" plus eight hex ARGB digits and a Font as
 * "name:size:style". A Control or Image is stored by its name or tag and resolved back through an
 * IControlContext. Other types go through their TypeDescriptor converter. The Try* parsers report
 * failure through their bool result and a fallback out value instead of throwing.
 */
using System;
using System.ComponentModel;
using System.Drawing;


namespace Jalvador.TGDLib
{
	public static class Serializers
	{
		public static string SerializeValue( object value )
		{
			if ( value == null )
				return null;

			// A control is reduced to its Name; ParseValue turns the name back into a control by
			// looking among siblings.
			var c = value as System.Windows.Forms.Control;
			if ( c != null )
				return c.Name;

			// An image is stored by its Tag; a Tag that is not a string yields null.
			var img = value as Image;
			if ( img != null )
				return img.Tag as string;

			Type type = value.GetType();
			if ( type.IsGenericType && type.GetGenericTypeDefinition().Equals( typeof(Nullable<>) ) )
			{
				//Nullable type.. determine the underlaying type for conversion
				var nc = new NullableConverter( type );
				type = nc.UnderlyingType;
			}

			switch ( type.FullName )
			{
				case "System.Drawing.Color":
					return SerializeColor( (Color)value );
				case "System.Drawing.Font":
					return SerializeFont( (Font)value );
				default:
					TypeConverter converter = TypeDescriptor.GetConverter( type );
					return converter.ConvertToString( value );
			}
		}

		public static string SerializeColor( Color c )
		{
			// X8 keeps leading zeros, so the result always has eight digits. Opaque red (ARGB
			// 0xFFFF0000) gives "#FFFF0000", which TryParseColor reads back through the '#' hex
			// path.
			return "#" + c.ToArgb().ToString( "X8" );
		}

		public static string SerializeFont( Font font )
		{
			// Style is cast to its flag value, so Bold|Italic is written as 3. Size uses
			// current-culture formatting, matching the float.Parse in TryParseFont.
			return string.Format( "{0}:{1}:{2}", font.Name, font.Size, (int)font.Style );
		}

		public static string SerializeSize( Size size )
		{
			// A 320 by 240 size gives "320 x 240", which TryParseSize accepts because it splits on
			// 'x' and trims both halves.
			return string.Format( "{0} x {1}", size.Width, size.Height );
		}

		public static string SerializeSize( Size size, char delimiter )
		{
			// The delimiter is padded with spaces; TryParseSize only splits on 'x', 'X', ',' and
			// '-'.
			return string.Format( "{0} {1} {2}", size.Width, delimiter, size.Height );
		}

		#region Deserializers

		/// <summary>
		/// Bad text for Int32 or Boolean throws, while Color falls back to Black and Font to null.
		/// Control and Image return null when the text is empty or there is no context, the latter
		/// by breaking out to the final return.
		/// </summary>
		public static object ParseValue( string value, Type type, IControlContext context )
		{
			if ( type.IsGenericType && type.GetGenericTypeDefinition().Equals( typeof(Nullable<>) ) )
			{
				//Nullable type.. determine the underlaying type for conversion
				var nc = new NullableConverter( type );
				type = nc.UnderlyingType;
			}

			switch ( type.FullName )
			{
				case "System.Int32":
					return int.Parse( value );
				case "System.Boolean":
					return bool.Parse( value );
				case "System.String":
					return value;
				case "System.Drawing.Color":
					Color c = Color.Black;
					// The bool result is ignored; on failure TryParseColor leaves c as Black.
					TryParseColor( value, out c );
					return c;
				case "System.Drawing.Font":
					Font f = null;
					TryParseFont( value, out f );
					return f;
				case "System.Windows.Forms.Control":
					//control is serialized as string name
					if ( string.IsNullOrEmpty( value ) )
						return null;
					if ( context != null )
						return context.FindSiblingControl( value ); //serialized control names are resolved on the same level (sibling)
					break;
				case "System.Drawing.Image":
					//here we expect the image tag as string
					if ( string.IsNullOrEmpty( value ) )
						return null;

					if ( context != null )
						return context.FindImage( value );

					break;

				default:
					//none of the known types.. fallback to default string converter
					TypeConverter converter = TypeDescriptor.GetConverter( type );
					// Any type without its own case, including Size, goes through its registered
					// converter, which may throw on bad text.
					return converter.ConvertFromString( value );
			}

			return null;
		}

		/// <summary>
		/// Leading whitespace is skipped first. A '#' then means the rest is hex, and "#FFFF0000"
		/// yields -65536 because the top bit becomes the sign. Without '#' the whole string is
		/// parsed as decimal. Empty, all-whitespace or unparsable input gives false and 0.
		/// </summary>
		public static bool TryParseInt32( string value, out int result )
		{
			if ( string.IsNullOrEmpty( value ) )
			{
				result = 0;
				return false;
			}

			//values starting with # are hexadecimal .. so we check this
			//at the beginning .. otherwise we parse decimal value
			int i;
			for ( i = 0; i < value.Length && char.IsWhiteSpace( value[i] ); i++ )
			{
				//eat whitespaces
			}

			if ( i >= value.Length )
			{
				result = 0;
				return false;
			}

			try
			{
				if ( value[i] == '#' )
				{
					//deserialize hexadecimal value
					i++;
					// AllowHexSpecifier alone does not allow trailing whitespace, so "#FF00 "
					// fails.
					result = int.Parse( value.Substring( i ), System.Globalization.NumberStyles.AllowHexSpecifier );
				}
				else
				{
					// The original string is parsed, and default integer parsing tolerates the
					// surrounding whitespace.
					result = int.Parse( value );
				}
				return true;
			}
			catch ( Exception )
			{
				result = 0;
			}
			return false;
		}

		public static bool TryParseColor( string value, out Color c )
		{
			int num = 0;
			if ( !TryParseInt32( value, out num ) )
			{
				//invalid color
				c = Color.Black;
				return false;
			}

			// FromArgb(int) takes alpha from the top byte, so a decimal 255 (0x000000FF) gives
			// blue with alpha 0.
			c = Color.FromArgb( num );
			return true;
		}

		#region Stock Font

		public static readonly string StockFontFamilyName = "Tahoma";
		public static readonly float StockFontSizeInPixels = 11;
		public static FontStyle StockFontStyle = FontStyle.Regular;
		/// <summary>
		/// Strings that match the stock settings get this one shared instance from TryParseFont
		/// instead of a new Font.
		/// </summary>
		public static readonly Font StockFont = new Font( StockFontFamilyName,
		                                                  StockFontSizeInPixels,
		                                                  StockFontStyle,
		                                                  GraphicsUnit.Pixel );

		#endregion

		public static bool TryParseFont( string value, out Font f )
		{
			if ( string.IsNullOrEmpty( value ) )
			{
				f = null;
				return false;
			}
			var familyName = StockFontFamilyName;
			var fontSize = StockFontSizeInPixels;
			FontStyle style = StockFontStyle;

			// Exactly the first three ':' parts are used and any extra parts are ignored.
			// "Tahoma:11:0" matches the stock settings and returns StockFont.
			var parts = value.Trim().Split( new char[] {':'} );
			if ( parts.Length >= 3 )
			{
				try
				{
					familyName = parts[0];
					fontSize = float.Parse( parts[1] );
					style = (FontStyle)int.Parse( parts[2] );
				}
				catch ( Exception )
				{
					f = null;
					return false;
				}
			}
			else
			{
				f = null;
				return false;
			}

			if ( familyName == StockFontFamilyName &&
			     fontSize == StockFontSizeInPixels &&
			     style == StockFontStyle )
			{
				f = StockFont;
			}
			else
			{
				// Sizes are always taken in pixels, matching the stock font's unit.
				f = new Font( familyName, fontSize, style, GraphicsUnit.Pixel );
			}
			return true;
		}

		/// <summary>
		/// On any failure size is left unchanged. "320 x 240" splits into "320 " and " 240".
		/// Because '-' is a separator, a negative number adds a part and the count check rejects
		/// it.
		/// </summary>
		public static bool TryParseSize( string value, ref Size size )
		{
			var parts = value.Split( new char[] {'x', ',', 'X', '-'} );

			if ( parts.Length != 2 )
				return false;


			int width;
			int height;
			if ( int.TryParse( parts[0].Trim(), out width ) &&
				 int.TryParse( parts[1].Trim(), out height ) ) 
			{
				size.Width = width;
				size.Height = height;
				return true; 
			}

			return false;
		}

		#endregion
	}
}
