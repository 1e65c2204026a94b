/*
 * Steps a value up or down along the 1, 2, 5, 10, 20, 50 sequence of round numbers, clamped to a
 * range whose ends are themselves such steps. The constructor snaps the given range inward to
 * those steps, and Increase and Decrease then move between neighbouring steps.
 */
using System;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
    public class LogarithmicScaleHelper : IScaleHelper
    {
        public double Min { get; private set; }
        public double Max { get; private set; }

        /// <summary>
        /// Multiplying by _increaseFactor nudges an exact step just past itself so it advances:
        /// Increase(2) finds fractional slightly above log 2 and returns 5, Increase(3) returns 5,
        /// Increase(5) returns 10.
        /// </summary>
        public double Increase(double value)
        {
            if (value < Min)
            {
                return Min;
            }
            if (value >= Max)
            {
                return Max;
            }
            var logValue = Math.Log10(value * _increaseFactor);
            var integral = Math.Floor(logValue);
            var fractional = logValue - integral;
            if (fractional < _Log2)
            {
                return 2 * Math.Pow(10, integral);
            }
            if (fractional < _Log5)
            {
                return 5 * Math.Pow(10, integral);
            }
            return Math.Pow(10, integral + 1);
        }

        /// <summary>
        /// Dividing by the factor makes an exact step fall to the one below: Decrease(5) gives 2,
        /// and Decrease(1) takes integral -1 and gives 0.5.
        /// </summary>
        public double Decrease(double value)
        {
            if (value <= Min)
            {
                return Min;
            }
            if (value > Max)
            {
                return Max;
            }
            var logValue = Math.Log10(value / _increaseFactor);
            var integral = Math.Floor(logValue);
            var fractional = logValue - integral;
            if (fractional > _Log5)
            {
                return 5 * Math.Pow(10, integral);
            }
            if (fractional > _Log2)
            {
                return 2 * Math.Pow(10, integral);
            }
            return Math.Pow(10, integral);
        }

        public LogarithmicScaleHelper(double min, double max)
        {
            if (min < 0 || max < min)
            {
                throw new ApplicationException(string.Format(Localizable.StrLogarithmicScaleHelperInitializedWithWrongRange_0_1_, min, max));
            }
            // Both bounds are first widened past every argument used below, so neither call is
            // clamped; only then are both results stored. For min 3 and max 70 the range becomes 5
            // to 50.
            Min = min * Math.Pow(_increaseFactor, -3);
            Max = max * Math.Pow(_increaseFactor, 3);
            var newMin = Increase(min * Math.Pow(_increaseFactor, -2));
            var newMax = Decrease(max * Math.Pow(_increaseFactor, 2));
            Min = newMin;
            Max = newMax;
        }

        private static readonly double _Log2 = Math.Log10(2);
        private static readonly double _Log5 = Math.Log10(5);
        private static readonly double _increaseFactor = 1 + Math.Pow(2, -16);
    }
}
