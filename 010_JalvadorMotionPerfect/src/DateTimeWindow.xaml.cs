/*
 * A dialog window that holds a selected date and time, plus lower and upper bounds, as dependency
 * properties that its markup can bind to. The OK and Cancel buttons only set DialogResult, which
 * is the value a caller of ShowDialog receives.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.MotionPerfect
{
    public partial class DateTimeWindow : Window 
    {
        #region Dependency Properties
        /// <summary>
        /// Registered without metadata, so the default is DateTime.MinValue and no change callback
        /// runs. Bindings call SetValue directly and skip the equality check in the wrapper below.
        /// </summary>
        public static DependencyProperty DateTimeSelectedProperty = DependencyProperty.Register("DateTimeSelected", typeof(DateTime), typeof(DateTimeWindow));
        public DateTime DateTimeSelected
        {
            get{return (DateTime)GetValue(DateTimeSelectedProperty);}
            set { if (DateTimeSelected != value) SetValue(DateTimeSelectedProperty, value); }
        }
        
        #region MinDate Dependancy Property
        public static DependencyProperty MinDateProperty = DependencyProperty.Register("MinDate", typeof(DateTime), typeof(DateTimeWindow));
        public DateTime MinDate 
        {
            get { return (DateTime)GetValue(MinDateProperty); }
            set { if (MinDate != value) SetValue(MinDateProperty, value); }
        } 
        #endregion

        #region MaxDate Dependancy Property
        public static DependencyProperty MaxDateProperty = DependencyProperty.Register("MaxDate", typeof(DateTime), typeof(DateTimeWindow));
        public DateTime MaxDate 
        {
            get { return (DateTime)GetValue(MaxDateProperty); }
            set { if (MaxDate != value) SetValue(MaxDateProperty, value); }
        }
        #endregion    
        #endregion

        public DateTimeWindow()
        {
            InitializeComponent();
        }

        private void __buttonOK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window opened with ShowDialog also closes that window.
            this.DialogResult = true;
        }

        private void __buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
