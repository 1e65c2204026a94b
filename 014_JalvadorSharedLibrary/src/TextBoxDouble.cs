using System.Windows;
using System.Windows.Controls;

namespace Jalvador.SharedLibrary
{
    /// In a XAML file create a namespace alias for the CLR namespace that contains the class, for example:
    ///
    ///     xmlns:MyNamespace="clr-namespace:Jalvador.SharedLibrary"
    ///
    ///... and give the new control definition in your markup, for example:
    ///
    ///     <MyNamespace:TextBoxDouble />
    public class TextBoxDouble : TextBox
    {
        public static readonly DependencyProperty ValueProperty =
                   DependencyProperty.Register("Value", typeof(double), typeof(TextBoxDouble),
             new FrameworkPropertyMetadata(0.0d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(OnValueChanged)));

        public TextBoxDouble() : base()
        {
            // Value starts at its registered default of 0.0, so a new box shows "0" until Value is
            // set or bound.
            this.Text = this.Value.ToString();
        }

        public double Value
        {
            get { return (double)GetValue(TextBoxDouble.ValueProperty); }
            set { SetValue(TextBoxDouble.ValueProperty, value); }
        }

        /// <summary>
        /// Synchronize <see cref="Text"/> to the <see cref="Value"/> property value.
        /// </summary>
        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TextBoxDouble tbd = d as TextBoxDouble;

            // Make sure we're synchronized
            double r;
            double v = (double)e.NewValue;
            // Compares the parsed text with the new value instead of always rewriting it, so typed
            // text such as "1.50" is kept while it still equals Value. Writing Text here re-enters
            // OnTextChanged, which then finds v equal to Value and stops the loop.
            if (!double.TryParse(tbd.Text, out r) || r != v)
                tbd.Text = v.ToString();
        }

        /// <summary>
        /// Called when the content of the text box changes.
        /// </summary>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            double v;
            double oldv = this.Value;
            // Text that does not parse (empty, "-", "1e") leaves Value at its last valid number,
            // so partial input can be typed without being reset.
            if (double.TryParse(this.Text, out v))
            {
                if (v != oldv)
                    this.Value = v;
            }
        }
    }
}
