using System;
using System.Text.RegularExpressions;

namespace Jalvador.HMIComponents
{
	/// <summary>
	/// A VR register, written "VR:n" (or "VR:n:bit" for one bit of it) in a TGD binding and "VR(n)"
	/// in exec code. A single bit is read only.
	/// </summary>
	public class MCSourceToVR : MCSourceToRegisterBase
	{
		static Regex s_exec = new Regex( @"^VR\((?'index'\d+)\)$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant );

		protected override string Kind
		{
			get { return "VR"; }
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
			int index;
			if( !TryParseIndexedExec( s_exec, s, out index ) )
				return null;
			return new MCSourceToVR() { Index = index };
		}

		public override string ToExecWrite( string value )
		{
			return string.Format( FmtEqual, ToExecRead(), value );
		}

		protected override void ValidateCore( IBindingAndEventActionValidator validator )
		{
			HasValidValueType = validator.IsVRIndexValid( Index );
		}
	}
}
