using System;
using System.Text.RegularExpressions;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.HMIComponents
{
	/// <summary>
	/// A VR register, written "VR:n" (or "VR:n:bit" for one bit of it) in a TGD binding and "VR(n)"
	/// in exec code. A single bit is read only.
	/// </summary>
	public class MCSourceToVR : MCSourceBase
	{
		static Regex s_exec = new Regex( @"^VR\((?'index'\d+)\)$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant );

		int _index;
		int _bitIndex = -1;

		public MCSourceToVR()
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

		/// <summary>
		/// Bit of the register, or -1 for the whole value.
		/// </summary>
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
			int index, bit = -1;
			if( !TryParseIndexedTGD( s, "VR", out index, out bit ) )
				return null;
			return new MCSourceToVR() { Index = index, BitIndex = bit };
		}

		public static MCSourceBase CreateFromExecExpression( string s )
		{
			Match m = s_exec.Match( s ?? string.Empty );
			int index;
			if( !m.Success || !int.TryParse( m.Groups[ "index" ].Value, out index ) )
				return null;
			return new MCSourceToVR() { Index = index };
		}

		/// <summary>
		/// Reads "KIND:n" or "KIND:n:bit"; shared with the TABLE source.
		/// </summary>
		internal static bool TryParseIndexedTGD( string s, string kind, out int index, out int bit )
		{
			index = 0;
			bit = -1;
			if( string.IsNullOrEmpty( s ) )
				return false;
			string[] parts = s.Split( ':' );
			if( parts[ 0 ] != kind || parts.Length < 2 || parts.Length > 3 )
				return false;
			if( !int.TryParse( parts[ 1 ], out index ) )
				return false;
			return parts.Length == 2 || int.TryParse( parts[ 2 ], out bit );
		}

		public override bool IsEditable
		{
			get { return _bitIndex < 0; }
		}

		public override string UIString
		{
			get { return _bitIndex < 0 ? string.Format( "VR({0})", _index ) : string.Format( "VR({0}).{1}", _index, _bitIndex ); }
		}

		public override string TGDString
		{
			get { return _bitIndex < 0 ? string.Format( "VR:{0}", _index ) : string.Format( "VR:{0}:{1}", _index, _bitIndex ); }
		}

		public override string ToExecRead()
		{
			return string.Format( "VR({0})", _index );
		}

		public override string ToExecWrite( string value )
		{
			return string.Format( FmtEqual, ToExecRead(), value );
		}

		protected override void ValidateCore( IBindingAndEventActionValidator validator )
		{
			HasValidValueType = validator.IsVRIndexValid( _index );
		}
	}
}
