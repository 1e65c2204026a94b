/*
 * Turns a bound double into a Thickness that carries that number only on the sides whose bool
 * flags are switched on. It works as a WPF binding converter in one direction only, since
 * ConvertBack leaves the source untouched.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Deriving from DependencyObject lets the four side flags be dependency properties, so XAML
    /// can set or bind them on the converter instance itself.
    /// </summary>
    public class ElementPropertyToPaddingConverter : DependencyObject, IValueConverter
    {
        public static DependencyProperty SetLeftProperty = DependencyProperty.Register("SetLeft", typeof(bool), typeof(ElementPropertyToPaddingConverter));
        public static DependencyProperty SetRightProperty = DependencyProperty.Register("SetRight", typeof(bool), typeof(ElementPropertyToPaddingConverter));
        public static DependencyProperty SetTopProperty = DependencyProperty.Register("SetTop", typeof(bool), typeof(ElementPropertyToPaddingConverter));
        public static DependencyProperty SetBottomProperty = DependencyProperty.Register("SetBottom", typeof(bool), typeof(ElementPropertyToPaddingConverter));

        public bool SetLeft
        {
            get { return (bool)GetValue(SetLeftProperty); }
            set { SetValue(SetLeftProperty, value); }
        }
        
        public bool SetRight
        {
            get { return (bool)GetValue(SetRightProperty); }
            set { SetValue(SetRightProperty, value); }
        }

        public bool SetTop
        {
            get { return (bool)GetValue(SetTopProperty); }
            set { SetValue(SetTopProperty, value); }
        }

        public bool SetBottom
        {
            get { return (bool)GetValue(SetBottomProperty); }
            set { SetValue(SetBottomProperty, value); }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed double gets through; null or any other numeric type, such as a boxed
            // int, leaves pos empty and gives a zero Thickness.
            double? pos = value as double?;

            if (!pos.HasValue)
            {
                return new Thickness(0);
            }
            
            // With value 8, SetLeft and SetTop true and the others false, the result is
            // Thickness(8, 8, 0, 0); the constructor takes left, top, right, bottom in that order.
            double left = SetLeft ? pos.Value : 0;
            double top = SetTop ? pos.Value : 0;
            double right = SetRight ? pos.Value : 0;
            double bottom = SetBottom ? pos.Value : 0;

            return new Thickness(left, top, right, bottom);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
