/*
 * Defines a numbered, named entry that raises change notifications and can be disposed, and a base
 * class that holds the number, display name and description. Derived classes override Dispose to
 * release their subscriptions.
 */
using System;
using System.ComponentModel;
using Jalvador.SharedLibrary;


namespace Jalvador.PlugIns.OscilloscopeTool
{
	public interface IValueAndName : INotifyPropertyChanged, IDisposable
	{
		int		Value { get; set; }
		string	Name { get; set; }
		string	Description { get; set; }
	}
	
	internal class ValueWithNameBase : NotifyPropertyChangedBase, IValueAndName, IDisposable
	{
		private int _value;
		public int Value 
		{ 
			get {return _value; }
			set
			{
				// PropertyChanged is raised only on a real change, so assigning the same value
				// again does not refresh bindings; the other setters follow the same rule.
				if (_value != value)
				{
					_value = value;
					NotifyPropertyChanged("Value");
				}
			}
		}

        private string _name;
		public string Name{ get { return _name; }
			set
			{
				if (_name != value)
				{
					_name = value;
					NotifyPropertyChanged("Name");
				}
			}
		}
        
        private string _description;
		public string Description { get { return _description; }
			set
			{
				if (_description != value)
				{
					_description = value;
					NotifyPropertyChanged("Description");
				}
			}
		}
		
		public ValueWithNameBase(int value, string name = null, string description = null)
		{
			_value = value;
			// A missing or blank name falls back to the number's text; e.g. value 3 with no name
			// displays "3".
			_name = string.IsNullOrWhiteSpace(name) ? value.ToString() : name;
			_description = description;

		}

		public virtual void Dispose()
		{
		}
	}
}
