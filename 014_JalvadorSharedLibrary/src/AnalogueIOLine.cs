/*
 * Wraps one analogue IIOLine with its raw reading and a 0..1 GradientValue for display. The range
 * comes from the bank's numBits, defaulting to 12 (max 4096, half 2048). Bipolar values are
 * shifted up by half the range, so zero maps to 0.5.
 */
using System;
using System.Linq;
using static Jalvador.CommunicationsLibrary.SystemVariable;
using System.Windows;

namespace Jalvador.SharedLibrary
{
	public class AnalogueIOLine : NotifyPropertyChangedBase
	{
		public AnalogIOContext Context { get; private set; }
		public bool IsVisible
		{
			get { return _isVisible; }
			set { if (_isVisible == value) return; _isVisible = value; NotifyPropertyChanged("IsVisible"); }
		}
		bool _isVisible = true;

		public int Index { get; private set; }
		public IIOLine IOLine { get; private set; }
		public bool IsBipolar { get; private set; }
		public bool IsNegative { get { return _rawValue < 0; } }
		public double GradientValue
		{
			get
			{
				// Example with 12 bits: a unipolar 1024 gives 0.25; a bipolar -1024 gives
				// (-1024+2048)/4096 = 0.25, and a bipolar 0 gives 0.5. The result is clamped to
				// [0,1].
				return Math.Min(1.0, Math.Max(0.0, IsBipolar ? ((double)_rawValue + (double)_halfMaxValue) / (double)_maxValue : (double)_rawValue / (double)_maxValue));
			}
		}
		public virtual int RawValue
		{
			get { return _rawValue; }
			set
			{
				if (_rawValue != value)
				{
					var oldValue = _rawValue;
					_rawValue = value;
					NotifyPropertyChanged("RawValue");
					NotifyPropertyChanged("GradientValue");
					// The product is zero or negative when the sign flips or either value is zero,
					// so IsNegative is announced only on those changes.
					if (IsBipolar && oldValue * value <= 0)
						NotifyPropertyChanged("IsNegative");
				}
			}
		}
		protected readonly int _maxValue; //typically 0x1000
		protected readonly int _halfMaxValue;//typically 0x800
		int _rawValue = 0;

		public AnalogueIOLine(AnalogIOContext context, IIOLine ioLine)
		{
			Context = context;
			IOLine = ioLine;
			Index = IOLine.Index;
			var info = IOLine.Bank.analogueInfo;
			IsBipolar = info?.isBipolar ?? false;
			var numBits = info?.numBits ?? 12;
			_maxValue = 1 << numBits;
			_halfMaxValue = _maxValue >> 1;
			// _rawValue is already 0, so this raises no notifications.
			RawValue = 0;
		}
	}
}
