using System;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.HMIComponents
{
	/// <summary>
	/// A numeric source picked by a number: the register, TABLE, digital I/O and system variable
	/// sources share its <see cref="Index"/>.
	/// </summary>
	public abstract class MCSourceIndexedBase : MCSourceBase
	{
		int _index;

		protected MCSourceIndexedBase()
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
	}
}
