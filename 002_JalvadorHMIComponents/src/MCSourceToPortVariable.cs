using System;

namespace Jalvador.HMIComponents
{
	/// <summary>
	/// A port variable, written "SYSTEM:name:PORT(n)" in a TGD binding and "name PORT(n)" in exec code.
	/// </summary>
	public class MCSourceToPortVariable : MCSourceToSystemVariable
	{
		public override string Modifier
		{
			get { return SystemVariableModifier.Port; }
		}

		public static new MCSourceBase CreateFromTGDBinding( string s )
		{
			return FromModifiedTGD( s, new MCSourceToPortVariable() );
		}

		public static new MCSourceBase CreateFromExecExpression( string s )
		{
			return FromModifiedExec( s, new MCSourceToPortVariable() );
		}

		protected override bool IsIndexValid( IBindingAndEventActionValidator validator )
		{
			return validator.IsPortValid( Index );
		}
	}
}
