/*
 * Draws an analog clock face whose hands follow the Time dependency property. The constructor
 * creates fixed sets of tick lines inside named drawings. DoDraw only moves the endpoints of those
 * lines and of the three hands. DoDraw runs again on each Time change and each resize, because
 * every position is computed from ActualWidth and ActualHeight.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;

namespace Jalvador.SharedLibrary
{
	/// <summary>
	/// Interaction logic for AnalogClockDisplay.xaml
	/// </summary>
	public partial class AnalogClockDisplay : UserControl
	{
		public static DependencyProperty TimeProperty = DependencyProperty.Register("Time", typeof(DateTime), typeof(AnalogClockDisplay), new PropertyMetadata(TimePropertyChanged));

		public DateTime Time
		{
			get { return (DateTime)GetValue(TimeProperty); }
			set { SetValue(TimeProperty, value); }
		}

		/// <summary>
		/// Minute marks that get the longest ticks; 60 is the top of the dial, the same angle as 0.
		/// </summary>
		private static double[] _minutes15 = new double[] { 15, 30, 45, 60 };
		private static double[] _minutes5 = new double[] { 5, 10, 20, 25, 35, 40, 50, 55 };

		private LineGeometry[] _ticks15;
		private LineGeometry[] _ticks5;
		private LineGeometry[] _ticks1;

		/// <summary>
		/// Creates count empty lines and puts them in one GeometryGroup on the target drawing. It
		/// returns the array so DoDraw can move these lines in place instead of rebuilding them.
		/// </summary>
		static LineGeometry[] GenerateTicks(GeometryDrawing target, int count)
		{
			LineGeometry[] result = new LineGeometry[count];

			GeometryGroup group = new GeometryGroup();
			for (int i = 0; i < result.Length; i++)
			{
				result[i] = new LineGeometry();
				group.Children.Add(result[i]);
			}

			target.Geometry = group;
			return result;
		}

		public AnalogClockDisplay()
		{
			InitializeComponent();

			_ticks15 = GenerateTicks(__ticks, _minutes15.Length);
			_ticks5 = GenerateTicks(__ticksSmall, _minutes5.Length);
			// 60 - 4 - 8 = 48, which must equal the number of minutes from 1 to 59 that DoDraw
			// keeps after skipping multiples of 5; otherwise the index there would run past the
			// array.
			_ticks1 = GenerateTicks(__ticksMinutes, 60 - _minutes15.Length - _minutes5.Length);
		}

		static void TimePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
		{
			var p = obj as AnalogClockDisplay;

			if (p != null)
				p.DoDraw();
		}

		private double RadiansFromTimeValue(double value, int mod)
		{
			return value * 2 * Math.PI / ((double)(mod));
		}

		private void DoDraw()
		{
			// Uses the smaller side as the diameter so the dial stays round and fits, while the
			// center stays at the middle of the whole area.
			var w = ActualWidth > ActualHeight ? ActualHeight : ActualWidth;
			var center = new Point(ActualWidth / 2.0, ActualHeight / 2.0);
			double x = 0, y = 0;

			__circle.Center = center;
			__circle.RadiusX = __circle.RadiusY = w / 2 * 1.05;

			for (int i = 0; i < _minutes15.Length; i++)
			{
				double radians = RadiansFromTimeValue(_minutes15[i], 60);

				// Angle 0 points up. For minute 15, radians is pi/2, so x = w/2 and y = 0, which
				// is the right edge. y is negated because screen y grows downward.
				x = Math.Sin(radians) * w / 2;
				y = -Math.Cos(radians) * w / 2;

				_ticks15[i].EndPoint = new Point(center.X + x, center.Y + y);
				_ticks15[i].StartPoint = new Point(center.X + (x * 0.8), center.Y + (y * 0.8));
			}

			for (int i = 0; i < _minutes5.Length; i++)
			{
				var radians = RadiansFromTimeValue(_minutes5[i], 60);

				x = Math.Sin(radians) * w / 2;
				y = -Math.Cos(radians) * w / 2;

				_ticks5[i].EndPoint = new Point(center.X + x, center.Y + y);
				_ticks5[i].StartPoint = new Point(center.X + (x * 0.9), center.Y + (y * 0.9));
			}

			int idx = 0;
			for (double i = 1; i < 60; i++)
			{
				if (i % 5 == 0)
					continue;

				var radians = RadiansFromTimeValue(i, 60);

				x = Math.Sin(radians) * w / 2;
				y = -Math.Cos(radians) * w / 2;

				_ticks1[idx].EndPoint = new Point(center.X + x, center.Y + y);
				_ticks1[idx].StartPoint = new Point(center.X + (x * 0.95), center.Y + (y * 0.95));

				++idx;
			}

			var r = 0.0;
			double secPcnt = 0.85, minPcnt = 0.8, hourPcnt = 0.6;

			{
				r = RadiansFromTimeValue(Time.Second, 60);
				x = Math.Sin(r) * (w * secPcnt) / 2;
				y = -Math.Cos(r) * (w * secPcnt) / 2;
				__arrowS.StartPoint = center;
				__arrowS.EndPoint = new Point(center.X + x, center.Y + y);
			}

			{
				r = RadiansFromTimeValue((Time.Minute + 60) % 60, 60);
				x = Math.Sin(r) * (w * minPcnt) / 2;
				y = -Math.Cos(r) * (w * minPcnt) / 2;
				__arrowW.StartPoint = center;
				__arrowW.EndPoint = new Point(center.X + x, center.Y + y);
			}

			{
				// Hour 15 gives (15 + 12) % 12 = 3, a quarter turn. Only the whole hour is used,
				// so the hand moves once an hour.
				r = RadiansFromTimeValue((Time.Hour + 12) % 12, 12);
				x = Math.Sin(r) * (w * hourPcnt) / 2;
				y = -Math.Cos(r) * (w * hourPcnt) / 2;
				__arrowH.StartPoint = center;
				__arrowH.EndPoint = new Point(center.X + x, center.Y + y);
			}

			InvalidateVisual();
		}

		private void __This_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			DoDraw();
		}
	}
}
