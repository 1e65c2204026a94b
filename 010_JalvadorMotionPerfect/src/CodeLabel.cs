/*
 * Line element holding a label name; change notification fires only on an actual change.
 */
namespace Jalvador.MotionPerfect
{
	public class CodeLabel : CodeLineElement
	{
		private string _name;
		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				if (_name != value)
				{
					_name = value;
					NotifyPropertyChanged("Name");
				}
			}
		}


	}
}
