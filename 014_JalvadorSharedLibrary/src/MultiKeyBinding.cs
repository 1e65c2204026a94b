/*
 * Input binding whose gesture must be a MultiKeyGesture: the setter throws ArgumentException for
 * any other gesture, null included, and strings in XAML become gestures through
 * MultiKeyGestureConverter.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;

namespace Jalvador.SharedLibrary
{
    public class MultiKeyBinding : InputBinding
    {
        [TypeConverter(typeof(MultiKeyGestureConverter))]
        public override InputGesture Gesture
        {
            get
            {
                return base.Gesture as MultiKeyGesture;
            }
            set
            {
                if (!(value is MultiKeyGesture))
                {
                    throw new ArgumentException();
                }
                base.Gesture = value;
            }
        }
    }
}
