/*
 * A time-of-day editor. Time is a dependency property, while Hour, Minute and Second are
 * change-notifying properties kept in step with it in both directions. A change to Time copies
 * each changed component into its field and raises notifications. Setting a component wraps
 * out-of-range values, then rebuilds Time from the old date and the new component. The increment
 * and decrement buttons adjust whichever text box last received focus, or the hour when none has.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace Jalvador.SharedLibrary
{
	/// <summary>
	/// Interaction logic for TimePicker.xaml
	/// </summary>
	public partial class TimePicker : UserControl, INotifyPropertyChanged
	{
		public TimePicker()
		{
			InitializeComponent();
		}

		/// <summary>
		/// No default value is given, so Time starts as default(DateTime) until set.
		/// </summary>
		public static DependencyProperty TimeProperty = DependencyProperty.Register(
			"Time", typeof(DateTime), typeof(TimePicker), new PropertyMetadata(new PropertyChangedCallback(TimePropertyChanged)));
		public DateTime Time
		{
			get { return (DateTime)GetValue(TimeProperty); }
			set { SetValue(TimeProperty, value); }
		}
		private static void TimePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
		{
			TimePicker picker = obj as TimePicker;
			if (picker != null)
			{
				picker.OnTimePropertyChanged();
			}
		}
		/// <summary>
		/// Notifications are raised only for components that differ. A component setter updates its
		/// field before writing Time, so the resulting callback finds the fields equal and does not
		/// re-notify.
		/// </summary>
		private void OnTimePropertyChanged()
		{
			if (_hour != Time.Hour)
			{
				_hour = Time.Hour;
				NotifyPropertyChanged("Hour");
			}
			if (_minute != Time.Minute)
			{
				_minute = Time.Minute;
				NotifyPropertyChanged("Minute");
			}
			if (_second != Time.Second)
			{
				_second = Time.Second;
				NotifyPropertyChanged("Second");
			}
		}

		private int _hour;
		public int Hour
		{
			get { return _hour; }
			// The wrap is a single step rather than a modulo: any negative value becomes 23 and
			// any value above 23 becomes 0, so 30 becomes 0, not 6.
			set
			{
				if (value != _hour)
				{
					if (value < 0)
					{
						value = 23;
					}
					if (value > 23)
					{
						value = 0;
					}
					_hour = value;
					NotifyPropertyChanged("Hour");

					// The date is kept unchanged, so stepping from 23 to 0 does not advance the
					// day.
					Time = new DateTime(Time.Year, Time.Month, Time.Day, _hour, Time.Minute, Time.Second);
				}
			}
		}

		private int _minute;
		public int Minute
		{
			get { return _minute; }
			set
			{
				if (value != _minute)
				{
					if (value < 0)
					{
						value = 59;
					}
					if (value > 59)
					{
						value = 0;
					}
					_minute = value;
					NotifyPropertyChanged("Minute");

					Time = new DateTime(Time.Year, Time.Month, Time.Day, Time.Hour, _minute, Time.Second);
				}
			}
		}

		private int _second;
		public int Second
		{
			get { return _second; }
			set
			{
				if (value != _second)
				{
					if (value < 0)
					{
						value = 59;
					}
					if (value > 59)
					{
						value = 0;
					}
					_second = value;
					NotifyPropertyChanged("Second");

					Time = new DateTime(Time.Year, Time.Month, Time.Day, Time.Hour, Time.Minute, _second);
				}
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;
		private void NotifyPropertyChanged(string propertyName)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		private TextBox _selectedTextBox;
		/// <summary>
		/// If the last-focused box is none of the three, for example after load or unload reset it
		/// to null, the hour is adjusted.
		/// </summary>
		private void UpdateFocusedTextBox(int change)
		{
			if (_selectedTextBox == __boxHour)
			{
				Hour += change;
			}
			else if (_selectedTextBox == __boxMinute)
			{
				Minute += change;
			}
			else if (_selectedTextBox == __boxSecond)
			{
				Second += change;
			}
			else
			{
				Hour += change;
			}
		}
		private void __buttonInc_Click(object sender, RoutedEventArgs e)
		{
			UpdateFocusedTextBox(1);
		}
		private void __buttonDec_Click(object sender, RoutedEventArgs e)
		{
			UpdateFocusedTextBox(-1);
		}
		private void __boxHour_GotFocus(object sender, RoutedEventArgs e)
		{
			// Selecting all text lets typing replace the whole field.
			_selectedTextBox = __boxHour;
			__boxHour.SelectAll();
		}
		private void __boxMinute_GotFocus(object sender, RoutedEventArgs e)
		{
			_selectedTextBox = __boxMinute;
			__boxMinute.SelectAll();
		}
		private void __boxSecond_GotFocus(object sender, RoutedEventArgs e)
		{
			_selectedTextBox = __boxSecond;
			__boxSecond.SelectAll();
		}

		/// <summary>
		/// Clearing on load makes the buttons adjust the hour until a box gets focus.
		/// </summary>
		private void __ThisTimePicker_Loaded(object sender, RoutedEventArgs e)
		{
			_selectedTextBox = null;
		}

		private void __ThisTimePicker_Unloaded(object sender, RoutedEventArgs e)
		{
			_selectedTextBox = null;
		}
	}
}
