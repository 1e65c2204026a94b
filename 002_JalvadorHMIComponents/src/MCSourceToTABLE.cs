using System;
using System.Text.RegularExpressions;

namespace Jalvador.HMIComponents
{
	/// <summary>
	/// A TABLE entry, written "TABLE:n" (or "TABLE:n:bit") in a TGD binding. Exec code reads it as
	/// "TABLE(n)" and writes it as "TABLE(n,value)".
	/// </summary>
	public class MCSourceToTABLE : MCSourceToRegisterBase
	{
		static Regex s_exec = new Regex( @"^TABLE\((?'index'\d+)\)$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant );

		protected override string Kind
		{
			get { return "TABLE"; }
		}

		public static MCSourceBase CreateFromTGDBinding( string s )
		{
			int index, bit;
			if( !TryParseIndexedTGD( s, "TABLE", out index, out bit ) )
				return null;
			return new MCSourceToTABLE() { Index = index, BitIndex = bit };
		}

		public static MCSourceBase CreateFromExecExpression( string s )
		{
			int index;
			if( !TryParseIndexedExec( s_exec, s, out index ) )
				return null;
			return new MCSourceToTABLE() { Index = index };
		}

		public override string ToExecWrite( string value )
		{
			return string.Format( "TABLE({0},{1})", Index, value );
		}

		protected override void ValidateCore( IBindingAndEventActionValidator validator )
		{
			HasValidValueType = validator.IsTABLEIndexValid( Index );
		}
	}
}
