using System;
using System.Text.RegularExpressions;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.HMIComponents
{
	/// <summary>
	/// A TABLE entry, written "TABLE:n" (or "TABLE:n:bit") in a TGD binding. Exec code reads it as
	/// "TABLE(n)" and writes it as "TABLE(n,value)".
	/// </summary>
	public class MCSourceToTABLE : MCSourceBase
	{
		static Regex s_exec = new Regex( @"^TABLE\((?'index'\d+)\)$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant );

		int _index;
		int _bitIndex = -1;

		public MCSourceToTABLE()
		{
			ValueType = EDPROG.VariableType.Numeric;
		}

		public int Index
		{
			get { return _index; }
			set
			{
				if( _index != value )
				{
					_index = value;
					NotifyPropertyChanged( "Index" );
					FireValidationEvent();
				}
			}
		}

		public int BitIndex
		{
			get { return _bitIndex; }
			set
			{
				if( _bitIndex != value )
				{
					_bitIndex = value;
					NotifyPropertyChanged( "BitIndex" );
					NotifyPropertyChanged( "IsEditable" );
				}
			}
		}

		public static MCSourceBase CreateFromTGDBinding( string s )
		{
			int index, bit;
			if( !MCSourceToVR.TryParseIndexedTGD( s, "TABLE", out index, out bit ) )
				return null;
			return new MCSourceToTABLE() { Index = index, BitIndex = bit };
		}

		public static MCSourceBase CreateFromExecExpression( string s )
		{
			Match m = s_exec.Match( s ?? string.Empty );
			int index;
			if( !m.Success || !int.TryParse( m.Groups[ "index" ].Value, out index ) )
				return null;
			return new MCSourceToTABLE() { Index = index };
		}

		public override bool IsEditable
		{
			get { return _bitIndex < 0; }
		}

		public override string UIString
		{
			get { return _bitIndex < 0 ? string.Format( "TABLE({0})", _index ) : string.Format( "TABLE({0}).{1}", _index, _bitIndex ); }
		}

		public override string TGDString
		{
			get { return _bitIndex < 0 ? string.Format( "TABLE:{0}", _index ) : string.Format( "TABLE:{0}:{1}", _index, _bitIndex ); }
		}

		public override string ToExecRead()
		{
			return string.Format( "TABLE({0})", _index );
		}

		public override string ToExecWrite( string value )
		{
			return string.Format( "TABLE({0},{1})", _index, value );
		}

		protected override void ValidateCore( IBindingAndEventActionValidator validator )
		{
			HasValidValueType = validator.IsTABLEIndexValid( _index );
		}
	}
}
