using System;

namespace Jalvador.HMIComponents
{
	/// <summary>
	/// An axis parameter, written "AXIS:name:n" in a TGD binding and "name AXIS(n)" in exec code.
	/// </summary>
	public class MCSourceToAxis : MCSourceToSystemVariable
	{
		public override string Modifier
		{
			get { return SystemVariableModifier.Axis; }
		}

		public override string TGDString
		{
			get { return string.Format( "AXIS:{0}:{1}", SysVariableName, Index ); }
		}

		/// <summary>
		/// "AXIS:name:n", the form 001's ReadBinding reads.
		/// </summary>
		static MCSourceBase FromAxisTGD( string s )
		{
			if( string.IsNullOrEmpty( s ) )
				return null;
			string[] parts = s.Split( ':' );
			int index;
			if( parts.Length != 3 || parts[ 0 ] != "AXIS" || !int.TryParse( parts[ 2 ], out index ) )
				return null;
			return FromModifiedExec( string.Format( "{0} AXIS({1})", parts[ 1 ], index ), new MCSourceToAxis() );
		}

		public static new MCSourceBase CreateFromTGDBinding( string s )
		{
			return FromAxisTGD( s );
		}

		public static new MCSourceBase CreateFromExecExpression( string s )
		{
			return FromModifiedExec( s, new MCSourceToAxis() );
		}

		protected override bool IsIndexValid( IBindingAndEventActionValidator validator )
		{
			return validator.IsAxisIndexValid( Index );
		}
	}
}
