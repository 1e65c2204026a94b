using System;
using System.Text.RegularExpressions;

namespace Jalvador.HMIComponents
{
	/// <summary>
	/// An entry of a numbered store (VR, TABLE), written "KIND:n" (or "KIND:n:bit" for one bit of
	/// it) in a TGD binding and read as "KIND(n)" (a bit as "(KIND(n) AND mask)/mask") in exec code.
	/// A single bit is read only.
	/// </summary>
	public abstract class MCSourceToRegisterBase : MCSourceIndexedBase
	{
		int _bitIndex = -1;

		/// <summary>
		/// "VR" or "TABLE": the name in every text form.
		/// </summary>
		protected abstract string Kind { get; }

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

		/// <summary>
		/// Reads "KIND:n" or "KIND:n:bit".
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

		/// <summary>
		/// Reads "KIND(n)" with the kind's <paramref name="exec"/> pattern.
		/// </summary>
		internal static bool TryParseIndexedExec( Regex exec, string s, out int index )
		{
			Match m = exec.Match( s ?? string.Empty );
			index = 0;
			return m.Success && int.TryParse( m.Groups[ "index" ].Value, out index );
		}

		public override bool IsEditable
		{
			get { return _bitIndex < 0; }
		}

		public override string UIString
		{
			get { return _bitIndex < 0 ? string.Format( "{0}({1})", Kind, Index ) : string.Format( "{0}({1}).{2}", Kind, Index, _bitIndex ); }
		}

		public override string TGDString
		{
			get { return _bitIndex < 0 ? string.Format( "{0}:{1}", Kind, Index ) : string.Format( "{0}:{1}:{2}", Kind, Index, _bitIndex ); }
		}

		public override string ToExecRead()
		{
			return _bitIndex < 0 ? string.Format( "{0}({1})", Kind, Index ) : string.Format( "({0}({1}) AND {2})/{2}", Kind, Index, 1L << _bitIndex );
		}
	}
}
