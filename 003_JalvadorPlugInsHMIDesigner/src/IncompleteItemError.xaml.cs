/*
 * A user control that shows an error message and an item string by binding to its own properties.
 */
namespace Jalvador.PlugIns.HMIDesigner
{
	using System.Windows.Controls;
	using System.ComponentModel;

	/// <summary>
	/// Interaction logic for IncompleteItemError.xaml
	/// </summary>
	public partial class IncompleteItemError : UserControl, INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		private void NotifyPropertyChanged(string propertyName)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// ctor
		/// </summary>
		/// <param name="message"></param>
		public IncompleteItemError(string message)
		{
			// The field is set directly, so the constructor's message raises no PropertyChanged.
			_message = message;
			// Making the control its own DataContext lets its bindings resolve against Message and
			// ItemString.
			this.DataContext = this;
			InitializeComponent();
		}
		
		private string _message;
		public string Message
		{
			get
			{
				return _message;
			}
			set
			{
				// Assigning an equal string raises no notification.
				if (_message != value)
				{
					_message = value;
					this.NotifyPropertyChanged("Message");
				}
			}
		}

		private string _itemStr;
		public string ItemString
		{
			get
			{
				return _itemStr;
			}
			set
			{
				if (_itemStr != value)
				{
					_itemStr = value;
					this.NotifyPropertyChanged("ItemString");
				}
			}
		}
	}
}
