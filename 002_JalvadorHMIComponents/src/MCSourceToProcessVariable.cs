using System;

namespace Jalvador.HMIComponents
{
	/// <summary>
	/// A process variable, written "SYSTEM:name:PROC(n)" in a TGD binding and "name PROC(n)" in exec code.
	/// </summary>
	public class MCSourceToProcessVariable : MCSourceToSystemVariable
	{
		public override string Modifier
		{
			get { return SystemVariableModifier.Process; }
		}

		public static new MCSourceBase CreateFromTGDBinding( string s )
		{
			return FromModifiedTGD( s, new MCSourceToProcessVariable() );
		}

		public static new MCSourceBase CreateFromExecExpression( string s )
		{
			return FromModifiedExec( s, new MCSourceToProcessVariable() );
		}

		protected override bool IsIndexValid( IBindingAndEventActionValidator validator )
		{
			return validator.IsProcessIDValid( Index );
		}
	}
}
