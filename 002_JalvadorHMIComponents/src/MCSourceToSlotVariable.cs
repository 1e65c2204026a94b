using System;

namespace Jalvador.HMIComponents
{
	/// <summary>
	/// A slot variable, written "SYSTEM:name:SLOT(n)" in a TGD binding and "name SLOT(n)" in exec code.
	/// </summary>
	public class MCSourceToSlotVariable : MCSourceToSystemVariable
	{
		public override string Modifier
		{
			get { return SystemVariableModifier.Slot; }
		}

		public static new MCSourceBase CreateFromTGDBinding( string s )
		{
			return FromModifiedTGD( s, new MCSourceToSlotVariable() );
		}

		public static new MCSourceBase CreateFromExecExpression( string s )
		{
			return FromModifiedExec( s, new MCSourceToSlotVariable() );
		}

		protected override bool IsIndexValid( IBindingAndEventActionValidator validator )
		{
			return validator.IsSlotValid( Index );
		}
	}
}
